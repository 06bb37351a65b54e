/*
 * When the server gives its own id to a record that was created locally under a client id, this
 * code rewrites the dependent rows in the in-memory DataSets of GestorArchivos so they point at
 * the server id. pTabla names the parent table and picks which dependent tables to visit.
 * pGuiSincroRegistro is used only to find time-detail rows. Three passes run in order: the
 * revision dataset ArchivoDatRevision (whose cases also reach into ArchivoDat), then the general
 * dataset ArchivoDat, then the change datasets once the pending-changes file is loaded. Rows are
 * changed only when idCliente differs from idServidor, and most per-table failures are logged so
 * later tables still run.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Data {
    public sealed partial class DataService {
        #region Actualizar ids por otros cuando ya existía el del servidor
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted string literal of a
        /// DataTable.Select filter expression. For example a'b becomes a''b, which the expression
        /// parser reads back as a'b. A null value is returned as null.
        /// </summary>
        private static string EscaparFiltro(string valor) {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// idCliente is the id the dependent rows carry now, idServidor the id they must take, and
        /// pTabla the parent table whose id changed. A pTabla not named in any case, or the Zona
        /// case, changes no rows, but the pending-changes load further down still runs. Exceptions
        /// that get past the inner handlers are logged and rethrown to the caller. Rows changed
        /// before that point keep their new values, because nothing is rolled back.
        /// </summary>
        public static void ActualizarIdsRelacionados(int idCliente, int idServidor, string pGuiSincroRegistro, string pTabla) {
            try {
                // First pass, keyed on the revision dataset. Only ArchivoDatRevision.Ds is tested
                // here. The time-detail and ResultadoRevision cases also read ArchivoDat.Ds, and
                // an exception there is caught and logged by the try around that block.
                if (GestorArchivos.ArchivoDatRevision.Ds != null) {
                    // Only one case runs per call. A table name that is not listed falls through
                    // with no change in this pass.
                    switch (pTabla) {
                        case "ActividadTecnico":
                            try {
                                // RegistroTiempoTrabajoDetalle lives in the general dataset
                                // ArchivoDat, not in the revision dataset tested above. Indexing
                                // Tables by a name that is absent returns null, and the next check
                                // handles that.
                                var RegistrosTiempoTrabajoDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (RegistrosTiempoTrabajoDetalle != null) {
                                    // The detail row is found by the sync id passed in, not by the
                                    // old numeric id. tipoOrigenDato narrows the match to this
                                    // source kind. The three time-detail cases differ only in this
                                    // number and in their log text. Select returns a new array,
                                    // which is empty when nothing matches.
                                    var RegistrosTiempoTrabajoDetalleFiltra = RegistrosTiempoTrabajoDetalle.Select("tipoOrigenDato=1 and IdSincroOrigen='" + EscaparFiltro(pGuiSincroRegistro) + "'");
                                    if (idCliente != idServidor) {
                                        // Only the first matching row is rewritten. Any further
                                        // matches keep the old IdObjOrigenDato.
                                        if (RegistrosTiempoTrabajoDetalleFiltra.Length > 0) {
                                            // Keeps the row in the state it had. Writing the id
                                            // turns an Unchanged row into Modified, and
                                            // AcceptChanges then returns it to Unchanged with
                                            // idServidor as its original value, so the id swap
                                            // alone does not show up as a local edit. An Added or
                                            // Modified row stays that way, so its pending change
                                            // is kept.
                                            var estabaSinCambios = false;
                                            if (RegistrosTiempoTrabajoDetalleFiltra[0].RowState == DataRowState.Unchanged)
                                                estabaSinCambios = true;
                                            RegistrosTiempoTrabajoDetalleFiltra[0]["IdObjOrigenDato"] = idServidor;
                                            if (estabaSinCambios) RegistrosTiempoTrabajoDetalleFiltra[0].AcceptChanges();
                                            // The log line is written only after the value has
                                            // been set and the state restored.
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                // The exception is logged and swallowed, so a failure here does
                                // not stop the remaining passes of the method.
                                Datos.Consola.WriteLine("Error al actualizar ActividadTecnico " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            // Each case ends here, so the second pass starts with the same pTabla.
                            break;
                        case "AccionCorrectivaTiempo":
                            try {
                                var RegistrosTiempoTrabajoDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (RegistrosTiempoTrabajoDetalle != null) {
                                    // Same steps as the ActividadTecnico case, but for detail rows
                                    // whose tipoOrigenDato is 3.
                                    var RegistrosTiempoTrabajoDetalleFiltra = RegistrosTiempoTrabajoDetalle.Select("tipoOrigenDato=3 and IdSincroOrigen='" + EscaparFiltro(pGuiSincroRegistro) + "'");
                                    if (idCliente != idServidor) {
                                        if (RegistrosTiempoTrabajoDetalleFiltra.Length > 0) {
                                            var estabaSinCambios = false;
                                            if (RegistrosTiempoTrabajoDetalleFiltra[0].RowState == DataRowState.Unchanged)
                                                estabaSinCambios = true;
                                            // As above, only the first row is changed, and an
                                            // Unchanged row is returned to Unchanged.
                                            RegistrosTiempoTrabajoDetalleFiltra[0]["IdObjOrigenDato"] = idServidor;
                                            if (estabaSinCambios) RegistrosTiempoTrabajoDetalleFiltra[0].AcceptChanges();
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            break;
                        case "ParteDiarioAsistenciaTecnicoHorario":
                            try {
                                var RegistrosTiempoTrabajoDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (RegistrosTiempoTrabajoDetalle != null) {
                                    // Same steps again, for detail rows whose tipoOrigenDato is 2.
                                    var RegistrosTiempoTrabajoDetalleFiltra = RegistrosTiempoTrabajoDetalle.Select("tipoOrigenDato=2 and IdSincroOrigen='" + EscaparFiltro(pGuiSincroRegistro) + "'");
                                    if (idCliente != idServidor) {
                                        if (RegistrosTiempoTrabajoDetalleFiltra.Length > 0) {
                                            var estabaSinCambios = false;
                                            if (RegistrosTiempoTrabajoDetalleFiltra[0].RowState == DataRowState.Unchanged)
                                                estabaSinCambios = true;
                                            // As in the other two time-detail cases, only the
                                            // first match is changed and its earlier Unchanged
                                            // state is restored.
                                            RegistrosTiempoTrabajoDetalleFiltra[0]["IdObjOrigenDato"] = idServidor;
                                            if (estabaSinCambios) RegistrosTiempoTrabajoDetalleFiltra[0].AcceptChanges();
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            break;
                        case "ResultadoRevision":
                            // Up to five places refer to a ResultadoRevision: action links and
                            // predefined results in ArchivoDat, corrections in ArchivoDatRevision,
                            // and zone detail and anomaly rows for the current revision code. Each
                            // of the first three steps has its own try, so a failure in one is
                            // logged and the next one still runs.
                            try {
                                var RRACs = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAccionCorrectiva"];
                                if (RRACs != null) {
                                    // Matches on the integer foreign key. With idCliente 12, the
                                    // filter is IdObjResultadoRevision=12.
                                    var RRACFiltra = RRACs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                    if (idCliente != idServidor) {
                                        if (RRACFiltra.Length > 0) {
                                            // Only the first match is changed, and no
                                            // AcceptChanges follows, so the row is left Modified
                                            // or Added and still counts as a pending change.
                                            RRACFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjResultadoRevision ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            try {
                                // The name is checked first because the revision dataset may not
                                // contain this table.
                                if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("ResultadoRevisionCorreccion")) {
                                    var RRCs = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevisionCorreccion"];
                                    if (RRCs != null) {
                                        // The Select runs before the id comparison. When the ids
                                        // are equal, the matches are simply not used.
                                        var RRCFiltra = RRCs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                        if (idCliente != idServidor) {
                                            if (RRCFiltra.Length > 0) {
                                                // Only the first correction row is rewritten, and no
                                                // log line is written for it.
                                                RRCFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                            }
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionCorreccion " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            try {
                                // PredefinidoResultadoRevision is read from ArchivoDat, after the
                                // existence check.
                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("PredefinidoResultadoRevision")) {
                                    var PRRs = GestorArchivos.ArchivoDat.Ds.Tables["PredefinidoResultadoRevision"];
                                    if (PRRs != null) {
                                        var PRRFiltra = PRRs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                        if (idCliente != idServidor) {
                                            if (PRRFiltra.Length > 0) {
                                                // Only the first predefined row is changed, and it
                                                // stays Modified.
                                                PRRFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                            }
                                        }
                                    }
                                }
                            } catch (Exception error) {
                                Datos.Consola.WriteLine("Error al actualizar PredefinidoResultadoRevision " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                            }
                            // From here to the end of this case there is no local try. An
                            // exception in the zone or anomaly updates goes to the outer handler,
                            // which logs it and rethrows, so the second and third passes are
                            // skipped.
                            if (GestorArchivos.ArchivoDat.Ds != null) {
                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia")) {
                                    // Zone-detail rows are matched on the current
                                    // GestorArchivos.CodigoRevision as well as the id, so rows of
                                    // other revisions keep their values.
                                    if (GestorArchivos.CodigoRevision != "") {
                                        var ZDAs = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];
                                        if (ZDAs != null) {
                                            if (idCliente != idServidor) {
                                                var CodigoRevision = GestorArchivos.CodigoRevision;
                                                // The revision code is escaped because it is placed
                                                // inside quotes in the filter. The id is placed in
                                                // the filter as a number.
                                                var ZDA = ZDAs.Select("CodigoRevision='" + EscaparFiltro(CodigoRevision) + "' and IdObjResultadoRevision=" + idCliente.ToString());

                                                if (ZDA.Length > 0) {
                                                    ZDA[0]["IdObjResultadoRevision"] = idServidor;
                                                    // Rows.Contains looks up the primary key. The row's
                                                    // own id columns are set to idServidor only when no
                                                    // row is already keyed by it; otherwise only the
                                                    // foreign key changes. Example: with ids 12 and 350,
                                                    // the first match gets IdObjResultadoRevision 350,
                                                    // and IdObjeto, IdCliente and IdServer become 350
                                                    // only if no row already has key 350.
                                                    if (!ZDAs.Rows.Contains(idServidor)) {
                                                        ZDA[0]["IdObjeto"] = idServidor;
                                                        ZDA[0]["IdCliente"] = idServidor;
                                                        ZDA[0]["IdServer"] = idServidor;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (GestorArchivos.ArchivoDat.Ds != null) {
                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia")) {
                                    if (GestorArchivos.CodigoRevision != "") {
                                        var RRAs = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                                        if (RRAs != null) {
                                            if (idCliente != idServidor) {
                                                var CodigoRevision = GestorArchivos.CodigoRevision;
                                                // Here the anomaly row is matched on its own
                                                // IdCliente, not on a foreign key. An anomaly row
                                                // that shares the result's client id under the
                                                // current revision code is given the server id in
                                                // all three id columns.
                                                var RRA = RRAs.Select("CodigoRevision='" + EscaparFiltro(CodigoRevision) + "' and IdCliente=" + idCliente.ToString());

                                                // Requires exactly one match. With no rows, or with
                                                // several, for this revision code and id, nothing is
                                                // changed and nothing is logged.
                                                if (RRA.Length == 1) {
                                                    try {
                                                      // A failure while setting the columns is logged here
                                                      // and the case goes on. Columns set before the
                                                      // failure keep their new values.
                                                      RRA[0]["IdObjeto"] = idServidor;
                                                        RRA[0]["IdCliente"] = idServidor;
                                                        RRA[0]["IdServer"] = idServidor;
                                                        Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjeto ResultadoRevisionAnomalia " + idCliente.ToString() + " por el " + idServidor.ToString());
                                                    } catch (Exception error) {
                                                        Datos.Consola.WriteLine("Error actualizar ResultadoRevisionAnomalia " + error.Message);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The ResultadoRevision case ends; any tables of the second pass are
                            // visited next.
                            break;
                        case "Equipamiento":
                            // Equipment ids are referenced widely. The revision-dataset tables
                            // come first. This ResultadoRevision block has no try of its own, so
                            // an exception here goes to the outer handler and ends the call.
                            var RRs = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"];
                            if (RRs != null) {
                                if (idCliente != idServidor) {
                                    var RRFiltra = RRs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                    // Select returns an array, so changing the filtered column
                                    // inside the loop does not disturb the iteration. Every
                                    // matching row is updated, not just the first.
                                    foreach (var RR in RRFiltra) {
                                        RR["IdObjEquipamiento"] = idServidor;
                                        try {
                                            // oDicValoresRevisionEquipo indexes result rows by
                                            // attribute id, equipment id and revision id joined as
                                            // text with no separator. Example: attribute 7, client
                                            // id 12 and revision 40 give the old key 71240; with
                                            // server id 350 the new key is 735040. The old key is
                                            // dropped, and the new key is removed before Add so an
                                            // existing entry is replaced. Any exception is ignored
                                            // for that row, and the loop moves on.
                                            var pIdObjAtributoRevision = RR["IdObjAtributoRevision"].ToString() + idCliente.ToString() + RR["IdObjRevision"].ToString();
                                            oDicValoresRevisionEquipo.Remove(pIdObjAtributoRevision);
                                            var pIdNuevoAtributoRevision = RR["IdObjAtributoRevision"].ToString() + idServidor.ToString() + RR["IdObjRevision"].ToString();
                                            oDicValoresRevisionEquipo.Remove(pIdNuevoAtributoRevision);
                                            oDicValoresRevisionEquipo.Add(pIdNuevoAtributoRevision, RR);
                                        } catch (Exception) {
                                        }
                                    }
                                }
                            }
                            // Everything from here to the end of the case sits in one try whose
                            // catch is empty. An exception that no inner try handles silently
                            // skips every table after it, including the ArchivoDat ones.
                            try {
                                var ERs = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                                if (ERs != null) {
                                    if (idCliente != idServidor) {
                                        // Equipment still to be reviewed refers to the equipment
                                        // through IdObjEquipamiento; every match is updated.
                                        var RRFiltra = ERs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                        foreach (var RR in RRFiltra) {
                                            RR["IdObjEquipamiento"] = idServidor;
                                            RR["IdObjEquipamiento"] = idServidor;
                                            RR["IdObjEquipamiento"] = idServidor;
                                        }
                                    }
                                }

                                // Retired-equipment rows use the equipment's id as their own
                                // identity. They are matched on IdObjeto, and all three id columns
                                // are rewritten.
                                var ERets = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRetirado"];
                                if (ERets != null) {
                                    if (idCliente != idServidor) {
                                        var RRFiltra = ERets.Select("IdObjeto=" + idCliente.ToString());
                                        foreach (var RR in RRFiltra) {
                                            RR["IdObjeto"] = idServidor;
                                            RR["IdCliente"] = idServidor;
                                            RR["IdServer"] = idServidor;
                                        }
                                    }
                                }


                                // Technician observations refer to the equipment through
                                // IdObjEquipamiento; each matching row gets the server id.
                                var ORT = GestorArchivos.ArchivoDatRevision.Ds.Tables["ObservacionRevisionTecnico"];
                                if (ORT != null) {
                                    if (idCliente != idServidor) {
                                        var RRFiltra = ORT.Select("IdObjEquipamiento=" + idCliente.ToString());
                                        foreach (var RR in RRFiltra) {
                                            RR["IdObjEquipamiento"] = idServidor;
                                        }
                                    }
                                }

                                // Captures are rewritten the same way. A missing table is read as
                                // null and skipped.
                                var CR = GestorArchivos.ArchivoDatRevision.Ds.Tables["CapturaRevision"];
                                if (CR != null) {
                                    if (idCliente != idServidor) {
                                        var RRFiltra = CR.Select("IdObjEquipamiento=" + idCliente.ToString());
                                        foreach (var RR in RRFiltra) {
                                            RR["IdObjEquipamiento"] = idServidor;
                                        }
                                    }
                                }

                                // The rest of this case works on the general dataset ArchivoDat
                                // and runs only when that dataset is loaded.
                                if (GestorArchivos.ArchivoDat.Ds != null) {
                                    var EG = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                                    if (EG != null) {
                                        if (idCliente != idServidor) {
                                            try {
                                                // Finds the equipment in the revision dataset by its
                                                // server id, which it already carries, and reads its
                                                // IdObjZona_Centro. If no row has that key, Find
                                                // returns null and the indexer throws, and the empty
                                                // catch skips only this zone update; a DBNull zone
                                                // makes the cast throw the same way.
                                                var EquipamientosEnRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                                                var EquipoActual = EquipamientosEnRevision.Rows.Find(idServidor);
                                                var idZona_Centro = (int)EquipoActual["IdObjZona_Centro"];

                                                // Example: equipment 350 in zone centre 5 with old
                                                // id 12 rekeys the first EquipamientoGeneral row
                                                // with IdObjZona_Centro=5 and IdCliente=12. Its
                                                // IdObjeto, IdCliente and IdServer all become 350.
                                                var Zonas = EG.Select("IdObjZona_Centro=" + idZona_Centro.ToString() + " and IdCliente=" + idCliente.ToString());
                                                if (Zonas.Length > 0) {
                                                    var Zona = Zonas[0];
                                                    Zona["IdObjeto"] = idServidor;
                                                    Zona["IdCliente"] = idServidor;
                                                    Zona["IdServer"] = idServidor;
                                                }
                                            } catch (Exception) {
                                            }
                                        }
                                    }

                                    // Each ArchivoDat table below that has its own try logs its
                                    // failure and lets the next table run. In all of them, every
                                    // matching row is rewritten, not just the first.
                                    try {
                                        var ACEs = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];
                                        if (ACEs != null) {
                                            if (idCliente != idServidor) {
                                                var ACEFiltra = ACEs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var ACE in ACEFiltra) {
                                                    ACE["IdObjEquipamiento"] = idServidor;
                                                    Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjEquipamiento AccionCorrectivaEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString());
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento AccionCorrectivaEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    // Zone-detail and anomaly rows are limited to the current
                                    // revision code. These two blocks have no try of their own, so
                                    // a failure falls to the empty catch above and skips the
                                    // tables after them.
                                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia")) {
                                        var ZDAs = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];
                                        if (ZDAs != null) {
                                            if (GestorArchivos.CodigoRevision != "") {
                                                if (idCliente != idServidor) {
                                                    var CodigoRevision = GestorArchivos.CodigoRevision;
                                                    var ZDAFiltra = ZDAs.Select("CodigoRevision='" + EscaparFiltro(CodigoRevision) + "' and IdObjEquipamiento=" + idCliente.ToString());
                                                    foreach (var ZDA in ZDAFiltra) {
                                                        ZDA["IdObjEquipamiento"] = idServidor;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Anomaly rows are matched here on their IdObjEquipamiento,
                                    // unlike the ResultadoRevision case, which matches on the
                                    // row's own IdCliente.
                                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia")) {
                                        var RRAs = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                                        if (RRAs != null) {
                                            if (GestorArchivos.CodigoRevision != "") {
                                                if (idCliente != idServidor) {
                                                    var CodigoRevision = GestorArchivos.CodigoRevision;
                                                    var RRAFiltra = RRAs.Select("CodigoRevision='" + EscaparFiltro(CodigoRevision) + "' and IdObjEquipamiento=" + idCliente.ToString());
                                                    foreach (var RRA in RRAFiltra) {
                                                        RRA["IdObjEquipamiento"] = idServidor;
                                                    }
                                                }
                                            }
                                        }
                                    }



                                    // Tracking, pick-up, delivery and workshop tables all store
                                    // the equipment as IdObjEquipamiento and are updated the same
                                    // way, one try per table.
                                    try {
                                        var TrackingEquipamientos = GestorArchivos.ArchivoDat.Ds.Tables["TrackingEquipamiento"];
                                        if (TrackingEquipamientos != null) {
                                            if (idCliente != idServidor) {
                                                var TEFiltra = TrackingEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var TE in TEFiltra) {
                                                    TE["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento TrackingEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    try {
                                        var RecogidaEquipamientos = GestorArchivos.ArchivoDat.Ds.Tables["RecogidaEquipamiento"];
                                        if (RecogidaEquipamientos != null) {
                                            if (idCliente != idServidor) {
                                                var RecogidaEquipamientosFiltra = RecogidaEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var RecogidaEquipamiento in RecogidaEquipamientosFiltra) {
                                                    RecogidaEquipamiento["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento RecogidaEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    // The Propio variants are separate tables and get the same
                                    // rewrite as their plain counterparts.
                                    try {
                                        var RecogidaEquipamientosPropios = GestorArchivos.ArchivoDat.Ds.Tables["RecogidaEquipamientoPropio"];
                                        if (RecogidaEquipamientosPropios != null) {
                                            if (idCliente != idServidor) {
                                                var RecogidaEquipamientoPropiosFiltra = RecogidaEquipamientosPropios.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var RecogidaEquipamientoPropio in RecogidaEquipamientoPropiosFiltra) {
                                                    RecogidaEquipamientoPropio["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento RecogidaEquipamientoPropio " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    // Delivery rows are updated the same way; a missing table is
                                    // read as null and skipped.
                                    try {
                                        var EntregaEquipamientos = GestorArchivos.ArchivoDat.Ds.Tables["EntregaEquipamiento"];
                                        if (EntregaEquipamientos != null) {
                                            if (idCliente != idServidor) {
                                                var EntregaEquipamientosFiltra = EntregaEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var EntregaEquipamiento in EntregaEquipamientosFiltra) {
                                                    EntregaEquipamiento["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento EntregaEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    try {
                                        var EntregaEquipamientosPropios = GestorArchivos.ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"];
                                        if (EntregaEquipamientosPropios != null) {
                                            if (idCliente != idServidor) {
                                                var EntregaEquipamientoPropiosFiltra = EntregaEquipamientosPropios.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var EntregaEquipamientoPropio in EntregaEquipamientoPropiosFiltra) {
                                                    EntregaEquipamientoPropio["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento EntregaEquipamientoPropio " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }

                                    // Workshop rows are the last ArchivoDat table visited for an
                                    // equipment id in the first pass.
                                    try {
                                        var TallerEquipamientos = GestorArchivos.ArchivoDat.Ds.Tables["TallerEquipamiento"];
                                        if (TallerEquipamientos != null) {
                                            if (idCliente != idServidor) {
                                                var TallerEquipamientosFiltra = TallerEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var TallerEquipamiento in TallerEquipamientosFiltra) {
                                                    TallerEquipamiento["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }
                                    } catch (Exception error) {
                                        Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento TallerEquipamiento " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                    }
                                }
                            } catch (Exception) {
                            }
                            break;
                        case "ProgRevisionEq":
                            // A ProgRevisionEq id is referenced only by Revision rows in the
                            // revision dataset. Every match is rewritten. There is no try here, so
                            // errors go to the outer handler.
                            var Revisiones = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"];
                            if (Revisiones != null) {
                                if (idCliente != idServidor) {
                                    var Revision = Revisiones.Select("IdObjProgRevisionEq=" + idCliente.ToString());
                                    foreach (var rev in Revision) {
                                        rev["IdObjProgRevisionEq"] = idServidor;
                                    }
                                }
                            }
                            break;
                        case "Revision":
                            // A Revision id is referenced by six revision-dataset tables, which
                            // are rewritten in turn with no local try. The first exception
                            // therefore ends the call through the outer handler.
                            var ARs = GestorArchivos.ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                            if (ARs != null) {
                                if (idCliente != idServidor) {
                                    var ARFiltra = ARs.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var AR in ARFiltra) {
                                        AR["IdObjRevision"] = idServidor;
                                        // AcceptChanges runs on every AtributoTipoRevision row
                                        // changed here, whatever its earlier state. The rows end
                                        // as Unchanged, and any other pending edit on them is
                                        // accepted too. The other tables in this case keep the
                                        // change as a pending modification.
                                        AR.AcceptChanges();
                                    }
                                }
                            }
                            // Results, client and technician observations, captures and equipment
                            // still to be reviewed all carry IdObjRevision and are rewritten the
                            // same way.
                            var RRsRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"];
                            if (RRsRevision != null) {
                                if (idCliente != idServidor) {
                                    var RRFiltra = RRsRevision.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var RR in RRFiltra) {
                                        RR["IdObjRevision"] = idServidor;
                                    }
                                }
                            }

                            var OCR = GestorArchivos.ArchivoDatRevision.Ds.Tables["ObservacionRevisionCliente"];
                            if (OCR != null) {
                                if (idCliente != idServidor) {
                                    var RRFiltra = OCR.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var RR in RRFiltra) {
                                        RR["IdObjRevision"] = idServidor;
                                    }
                                }
                            }

                            var ORTRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["ObservacionRevisionTecnico"];
                            if (ORTRevision != null) {
                                if (idCliente != idServidor) {
                                    var RRFiltra = ORTRevision.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var RR in RRFiltra) {
                                        RR["IdObjRevision"] = idServidor;
                                    }
                                }
                            }

                            var CRRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["CapturaRevision"];
                            if (CRRevision != null) {
                                if (idCliente != idServidor) {
                                    var RRFiltra = CRRevision.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var RR in RRFiltra) {
                                        RR["IdObjRevision"] = idServidor;
                                    }
                                }
                            }

                            // Equipment still to be reviewed is the last revision-dataset table
                            // updated for a Revision id.
                            var ER = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                            if (ER != null) {
                                if (idCliente != idServidor) {
                                    var ERFiltra = ER.Select("IdObjRevision=" + idCliente.ToString());
                                    foreach (var RR in ERFiltra) {
                                        RR["IdObjRevision"] = idServidor;
                                    }
                                }
                            }
                            break;
                    }
                }
                // Second pass, over the general dataset. It runs after the first switch whatever
                // that one did, and uses the same pTabla.
                if (GestorArchivos.ArchivoDat.Ds != null) {
                    switch (pTabla) {
                        case "Equipamiento":
                            // Runs even when the revision dataset was missing and the first pass
                            // was skipped. When the first pass has already rewritten
                            // AccionCorrectivaEquipamiento, this Select normally finds no rows
                            // left with the old id.
                            var ACs = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];
                            if (ACs != null) {
                                if (idCliente != idServidor) {
                                    var ACFiltra = ACs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                    foreach (var AC in ACFiltra) {
                                        AC["IdObjEquipamiento"] = idServidor;
                                    }
                                }
                            }
                            break;
                        case "AccionCorrectiva":
                            // A corrective-action id is the parent of time, material, equipment
                            // and image rows. Every matching row in each of these tables gets the
                            // server id, and a table that is absent is read as null and skipped.
                            var ACTIEMPOs = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaTiempo"];
                            if (ACTIEMPOs != null) {
                                if (idCliente != idServidor) {
                                    var ACTIEMPOFiltra = ACTIEMPOs.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (var ACTIEMPO in ACTIEMPOFiltra) {
                                        ACTIEMPO["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }

                            var ACMs = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaMaterial"];
                            if (ACMs != null) {
                                if (idCliente != idServidor) {
                                    var ACEFiltra = ACMs.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (var ACE in ACEFiltra) {
                                        ACE["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }

                            // The equipment link table is filtered here on IdObjAccionCorrectiva,
                            // its second foreign key; the Equipamiento case above uses
                            // IdObjEquipamiento.
                            var ACEQs = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];
                            if (ACEQs != null) {
                                if (idCliente != idServidor) {
                                    var ACEQFiltra = ACEQs.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (var ACEQ in ACEQFiltra) {
                                        ACEQ["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }

                            var ACImagens = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaImagen"];
                            if (ACImagens != null) {
                                if (idCliente != idServidor) {
                                    var ACImagenFiltra = ACImagens.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (var ACImagen in ACImagenFiltra) {
                                        ACImagen["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            break;
                        case "Aviso":
                            // An Aviso id is referenced by activity and document rows, and every
                            // match in both tables is rewritten.
                            var AVAs = GestorArchivos.ArchivoDat.Ds.Tables["AvisoActividad"];
                            if (AVAs != null) {
                                if (idCliente != idServidor) {
                                    var AVAFiltra = AVAs.Select("IdObjAviso=" + idCliente.ToString());
                                    foreach (var AVA in AVAFiltra) {
                                        AVA["IdObjAviso"] = idServidor;
                                    }
                                }
                            }
                            var AVDs = GestorArchivos.ArchivoDat.Ds.Tables["AvisoDocumento"];
                            if (AVDs != null) {
                                if (idCliente != idServidor) {
                                    var AVDFiltra = AVDs.Select("IdObjAviso=" + idCliente.ToString());
                                    foreach (var AVD in AVDFiltra) {
                                        AVD["IdObjAviso"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // Zona matches a case but rewrites no rows.
                        case "Zona":
                            break;
                    }
                }
                // Before the third pass, CargarArchivoCambiosPendientes is called for the current
                // technician when IntIdTecnico is non-zero. The Equipamiento branch below reads
                // ArchivoCambiosPendientes.Ds. This call runs for every pTabla, even one with no
                // dependent tables.
                if (GestorArchivos.IntIdTecnico != 0) {
                    GestorArchivos.CargarArchivoCambiosPendientes(GestorArchivos.IntIdTecnico, false);
                }
                // Third pass, over the change datasets. Each level is checked for null, and the
                // switch runs only when ArchivoCambiosRevision holds a table named pTabla. A
                // parent table that is absent from that dataset skips the whole pass.
                if (GestorArchivos.ArchivoCambiosRevision != null) {
                    if (GestorArchivos.ArchivoCambiosRevision.Ds != null) {
                        if (GestorArchivos.ArchivoCambiosRevision.Ds.Tables.Contains(pTabla)) {
                            switch (pTabla) {
                                case "ResultadoRevision":
                                    // The whole ResultadoRevision branch depends on ArchivoCambios
                                    // being loaded, including the correction step that reads
                                    // ArchivoCambiosRevision. As in the first pass, only the first
                                    // matching row of each table is changed.
                                    if (GestorArchivos.ArchivoCambios.Ds != null) {
                                        if (GestorArchivos.ArchivoCambios.Ds.Tables.Contains("ResultadoRevisionAccionCorrectiva")) {
                                            var RRACs = GestorArchivos.ArchivoCambios.Ds.Tables["ResultadoRevisionAccionCorrectiva"];
                                            if (RRACs != null) {
                                                if (idCliente != idServidor) {
                                                    var RRACFiltra = RRACs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                                    if (RRACFiltra.Length > 0) {
                                                        RRACFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                                    }
                                                }
                                            }
                                        }
                                        try {
                                            // Corrections are read from ArchivoCambiosRevision,
                                            // and a failure is logged without stopping the
                                            // predefined step.
                                            if (GestorArchivos.ArchivoCambiosRevision.Ds.Tables.Contains("ResultadoRevisionCorreccion")) {
                                                var RRCs = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ResultadoRevisionCorreccion"];
                                                if (RRCs != null) {
                                                    var RRCFiltra = RRCs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                                    if (idCliente != idServidor) {
                                                        if (RRCFiltra.Length > 0) {
                                                            RRCFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                                        }
                                                    }
                                                }
                                            }
                                        } catch (Exception error) {
                                            Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionCorreccion " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                        }
                                        try {
                                            // ArchivoCambios is checked again inside the try, so
                                            // an exception from reading it is logged rather than
                                            // passed to the outer handler.
                                            if (GestorArchivos.ArchivoCambios.Ds != null) {
                                                if (GestorArchivos.ArchivoCambios.Ds.Tables.Contains("PredefinidoResultadoRevision")) {
                                                    var PRRs = GestorArchivos.ArchivoCambios.Ds.Tables["PredefinidoResultadoRevision"];
                                                    if (PRRs != null) {
                                                        var PRRFiltra = PRRs.Select("IdObjResultadoRevision=" + idCliente.ToString());
                                                        if (idCliente != idServidor) {
                                                            if (PRRFiltra.Length > 0) {
                                                                PRRFiltra[0]["IdObjResultadoRevision"] = idServidor;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        } catch (Exception error) {
                                            Datos.Consola.WriteLine("Error al actualizar PredefinidoResultadoRevision " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                        }
                                    }
                                    break;
                                case "Equipamiento":
                                    // Mirrors the first pass on the change datasets. If a result
                                    // row's composite key was already added during the first pass,
                                    // this loop removes that entry and adds the row from
                                    // ArchivoCambiosRevision in its place, so the last row
                                    // processed wins. This block has no try, so its errors reach
                                    // the outer handler.
                                    var RRs = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ResultadoRevision"];
                                    if (RRs != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = RRs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjEquipamiento"] = idServidor;
                                                try {
                                                    var pIdObjAtributoRevision = RR["IdObjAtributoRevision"].ToString() + idCliente.ToString() + RR["IdObjRevision"].ToString();
                                                    oDicValoresRevisionEquipo.Remove(pIdObjAtributoRevision);
                                                    var pIdNuevoAtributoRevision = RR["IdObjAtributoRevision"].ToString() + idServidor.ToString() + RR["IdObjRevision"].ToString();
                                                    oDicValoresRevisionEquipo.Remove(pIdNuevoAtributoRevision);
                                                    oDicValoresRevisionEquipo.Add(pIdNuevoAtributoRevision, RR);
                                                } catch (Exception) {
                                                }
                                            }
                                        }
                                    }
                                    // As in the first pass, one try with an empty catch covers the
                                    // rest of the case. An unhandled exception skips the later
                                    // tables without a log line.
                                    try {
                                        var ERs = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["EquipamientoRevisar"];
                                        if (ERs != null) {
                                            if (idCliente != idServidor) {
                                                var RRFiltra = ERs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var RR in RRFiltra) {
                                                    RR["IdObjEquipamiento"] = idServidor;
                                                    RR["IdObjEquipamiento"] = idServidor;
                                                    RR["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }

                                        // Retired-equipment rows are again matched on their own
                                        // IdObjeto, and all three id columns are rewritten.
                                        var ERets = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["EquipamientoRetirado"];
                                        if (ERets != null) {
                                            if (idCliente != idServidor) {
                                                var RRFiltra = ERets.Select("IdObjeto=" + idCliente.ToString());
                                                foreach (var RR in RRFiltra) {
                                                    RR["IdObjeto"] = idServidor;
                                                    RR["IdCliente"] = idServidor;
                                                    RR["IdServer"] = idServidor;
                                                }
                                            }
                                        }


                                        var ORT = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ObservacionRevisionTecnico"];
                                        if (ORT != null) {
                                            if (idCliente != idServidor) {
                                                var RRFiltra = ORT.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var RR in RRFiltra) {
                                                    RR["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }

                                        var CR = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["CapturaRevision"];
                                        if (CR != null) {
                                            if (idCliente != idServidor) {
                                                var RRFiltra = CR.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                foreach (var RR in RRFiltra) {
                                                    RR["IdObjEquipamiento"] = idServidor;
                                                }
                                            }
                                        }

                                        // AccionCorrectivaEquipamiento in ArchivoCambios is
                                        // changed only after the name check, with no try of its
                                        // own.
                                        if (GestorArchivos.ArchivoCambios.Ds != null) {
                                            if (GestorArchivos.ArchivoCambios.Ds.Tables.Contains("AccionCorrectivaEquipamiento")) {
                                                var ACs = GestorArchivos.ArchivoCambios.Ds.Tables["AccionCorrectivaEquipamiento"];
                                                if (ACs != null) {
                                                    if (idCliente != idServidor) {
                                                        var ACFiltra = ACs.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                        foreach (var AC in ACFiltra) {
                                                            AC["IdObjEquipamiento"] = idServidor;
                                                        }
                                                    }
                                                }
                                            }
                                        }


                                        // RecogidaEquipamiento is rewritten in ArchivoCambios here
                                        // and in ArchivoCambiosPendientes in the next block.
                                        try {
                                            if (GestorArchivos.ArchivoCambios.Ds != null) {
                                                var RecogidaEquipamientos = GestorArchivos.ArchivoCambios.Ds.Tables["RecogidaEquipamiento"];
                                                if (RecogidaEquipamientos != null) {
                                                    if (idCliente != idServidor) {
                                                        var RecogidaEquipamientosFiltra = RecogidaEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                        foreach (var RecogidaEquipamiento in RecogidaEquipamientosFiltra) {
                                                            RecogidaEquipamiento["IdObjEquipamiento"] = idServidor;
                                                        }
                                                    }
                                                }
                                            }
                                        } catch (Exception error) {
                                            Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento RecogidaEquipamientoPropio " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                        }

                                        try {
                                            // GuardarArchivoCambiosPendientesForzar is called for
                                            // the current technician with this dataset and its Gui
                                            // whenever the table exists and the ids differ, even
                                            // if no row matched. If saving throws,
                                            // EliminarArchivoCambiosPendientes is called for the
                                            // same technician and Gui, and the error is not
                                            // logged.
                                            if (GestorArchivos.ArchivoCambiosPendientes.Ds != null) {
                                                var RecogidaEquipamientos = GestorArchivos.ArchivoCambiosPendientes.Ds.Tables["RecogidaEquipamiento"];
                                                if (RecogidaEquipamientos != null) {
                                                    if (idCliente != idServidor) {
                                                        var RecogidaEquipamientosFiltra = RecogidaEquipamientos.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                        foreach (var RecogidaEquipamiento in RecogidaEquipamientosFiltra) {
                                                            RecogidaEquipamiento["IdObjEquipamiento"] = idServidor;
                                                        }
                                                        if (GestorArchivos.IntIdTecnico != 0) {
                                                            if (GestorArchivos.ArchivoCambiosPendientes.Ds != null) {
                                                                try {
                                                                    GestorArchivos.GuardarArchivoCambiosPendientesForzar(GestorArchivos.ArchivoCambiosPendientes.Ds, GestorArchivos.IntIdTecnico, GestorArchivos.ArchivoCambiosPendientes.Gui);
                                                                } catch (Exception) {
                                                                    GestorArchivos.EliminarArchivoCambiosPendientes(GestorArchivos.IntIdTecnico, GestorArchivos.ArchivoCambiosPendientes.Gui, true);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        } catch (Exception error) {
                                            Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento RecogidaEquipamientoPropio " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                        }



                                        // The Propio pick-up table is rewritten only in
                                        // ArchivoCambios, and nothing is saved afterwards.
                                        try {
                                            if (GestorArchivos.ArchivoCambios.Ds != null) {
                                                var RecogidaEquipamientoPropios = GestorArchivos.ArchivoCambios.Ds.Tables["RecogidaEquipamientoPropio"];
                                                if (RecogidaEquipamientoPropios != null) {
                                                    if (idCliente != idServidor) {
                                                        var RecogidaEquipamientoPropiosFiltra = RecogidaEquipamientoPropios.Select("IdObjEquipamiento=" + idCliente.ToString());
                                                        foreach (var RecogidaEquipamientoPropio in RecogidaEquipamientoPropiosFiltra) {
                                                            RecogidaEquipamientoPropio["IdObjEquipamiento"] = idServidor;
                                                        }
                                                    }
                                                }
                                            }
                                        } catch (Exception error) {
                                            Datos.Consola.WriteLine("Error al actualizar el IdObjEquipamiento RecogidaEquipamientoPropio " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + error.Message);
                                        }
                                    } catch (Exception) {
                                    }
                                    break;
                                case "Revision":
                                    // Same rewrites as the first-pass Revision case, applied to
                                    // ArchivoCambiosRevision. Here too, AtributoTipoRevision rows
                                    // are accepted right after the change, while the other tables
                                    // keep it pending.
                                    var ARs = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["AtributoTipoRevision"];
                                    if (ARs != null) {
                                        if (idCliente != idServidor) {
                                            var ARFiltra = ARs.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var AR in ARFiltra) {
                                                AR["IdObjRevision"] = idServidor;
                                                AR.AcceptChanges();
                                            }
                                        }
                                    }

                                    // Results, observations, captures and equipment still to be
                                    // reviewed in the change dataset follow, with every match
                                    // rewritten and no local try.
                                    var RRsRevision = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ResultadoRevision"];
                                    if (RRsRevision != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = RRsRevision.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjRevision"] = idServidor;
                                            }
                                        }
                                    }

                                    var OCR = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ObservacionRevisionCliente"];
                                    if (OCR != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = OCR.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjRevision"] = idServidor;
                                            }
                                        }
                                    }

                                    var ORTRevision = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["ObservacionRevisionTecnico"];
                                    if (ORTRevision != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = ORTRevision.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjRevision"] = idServidor;
                                            }
                                        }
                                    }

                                    var CRRevision = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["CapturaRevision"];
                                    if (CRRevision != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = CRRevision.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjRevision"] = idServidor;
                                            }
                                        }
                                    }

                                    var ER = GestorArchivos.ArchivoCambiosRevision.Ds.Tables["EquipamientoRevisar"];
                                    if (ER != null) {
                                        if (idCliente != idServidor) {
                                            var RRFiltra = ER.Select("IdObjRevision=" + idCliente.ToString());
                                            foreach (var RR in RRFiltra) {
                                                RR["IdObjRevision"] = idServidor;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception error) {
                // Any exception that reaches this handler is logged and then thrown again to the
                // caller. Rows already rewritten keep their new ids, and the steps after the
                // failing one do not run.
                Datos.Consola.WriteLine("Error al actualizar ids vinculados Error:" + error.Message);
                throw error;
            }
        }
        #endregion
    }
}
