/*
 * Keeps the local DataSets held by GestorArchivos consistent once the server has sent back its own
 * ids for rows that were created locally. AgregarCambiosAClienteUpdateGeneral walks the tables in
 * the returned DataSet and finds the matching row in GestorArchivos.ArchivoDat.Ds by IdCliente or
 * IdObjeto. Where the conditions hold, it rewrites that row's IdObjeto, IdCliente and IdServer to
 * the server id and accepts the row. It then calls ActualizarIdsRelacionadosGeneral with the old
 * and new ids, which replaces the old id in the foreign-key columns of dependent tables in
 * ArchivoDat.Ds and, for some parents, in GestorArchivos.ArchivoDatRevision.Ds. Both methods read
 * and write these shared static DataSets directly, so the files must already be loaded; a null
 * DataSet makes the part that uses it do nothing.
 */
using Datos;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace Data
{
    public sealed partial class DataService
    {

        #region Nuevos metodos extra por rediseño

        /// <summary>
        /// Moves the child rows of one parent record from its client id to its server id. pTabla
        /// names the parent table, and the switch below maps it to the child tables and columns to
        /// rewrite. For example, pTabla "Aviso" with idCliente -4 and idServidor 210 sets
        /// IdObjAviso from -4 to 210 in AvisoActividad and AvisoDocumento. pGuiSincroRegistro is
        /// used only by the three cases that find RegistroTiempoTrabajoDetalle rows by sync guid
        /// instead of by id. An unknown pTabla changes nothing. When idCliente equals idServidor no
        /// row is modified, because every branch checks that first.
        /// </summary>
        public static void ActualizarIdsRelacionadosGeneral(int idCliente, int idServidor, string pGuiSincroRegistro, string pTabla)
        {
            try
            {
                // The revision DataSet is handled first and on its own, so the "Zona" changes here
                // still happen when ArchivoDat.Ds is null.
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    DataTable dtProgramacionRevision;
                    DataTable dtEquipamiento;
                    switch (pTabla)
                    {
                        // A zone's new id has to reach both the scheduled revisions
                        // (ProgRevisionEq.IdObjZona) and the equipment whose centre zone it is
                        // (Equipamiento.IdObjZona_Centro). The "Zona" case of the second switch
                        // further down then updates ArchivoDat.Ds as well.
                        case "Zona":
                            dtProgramacionRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["ProgRevisionEq"];
                            if (dtProgramacionRevision != null)
                            {
                                // This equality guard appears in every branch. When both ids are
                                // equal the Select is skipped and nothing is touched.
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    // The id goes into the filter as a bare number, so a negative
                                    // client id gives an expression such as "IdObjZona=-5", which
                                    // DataTable.Select reads as a unary minus.
                                    rowsSelect = dtProgramacionRevision.Select("IdObjZona=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        // Assigning a value to an Unchanged row marks it Modified,
                                        // and an Added row stays Added. Unlike the
                                        // RegistroTiempoTrabajoDetalle cases below, these rewrites
                                        // are left as pending changes.
                                        rowSel["IdObjZona"] = idServidor;
                                    }
                                }
                            }

                            // Same id replacement for equipment, matched by its centre zone
                            // column.
                            dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                            if (dtEquipamiento != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtEquipamiento.Select("IdObjZona_Centro=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjZona_Centro"] = idServidor;
                                    }
                                }
                            }
                            break;
                    }
                }

                // The remaining cases use ArchivoDat.Ds. If it is null, only the revision "Zona"
                // update above can have run.
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    #region GENERAL

                    DataTable dtEquipamientoLocal2;
                    switch (pTabla)
                    {
                        // An equipment group's id is referenced from two places: the revision
                        // file's Equipamiento table and the main file's EquipamientoGeneral table.
                        // Both are rewritten here.
                        case "GrupoEquipamiento":
                            // This case is inside the ArchivoDat block but also reads the revision
                            // DataSet, so it checks that DataSet separately before using it.
                            if (GestorArchivos.ArchivoDatRevision.Ds != null)
                            {
                                dtEquipamientoLocal2 = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                                if (dtEquipamientoLocal2 != null)
                                {
                                    if (idCliente != idServidor)
                                    {
                                        DataRow[] rowsSelect;
                                        rowsSelect = dtEquipamientoLocal2.Select("IdObjGrupoEquipamiento=" + idCliente.ToString());
                                        foreach (DataRow rowSel in rowsSelect)
                                        {
                                            rowSel["IdObjGrupoEquipamiento"] = idServidor;
                                        }
                                    }
                                }
                            }

                            DataTable dtEquipamientoBPlanta;
                            // EquipamientoGeneral is the main file's copy of equipment, and it
                            // carries the same IdObjGrupoEquipamiento column.
                            dtEquipamientoBPlanta = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                            if (dtEquipamientoBPlanta != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtEquipamientoBPlanta.Select("IdObjGrupoEquipamiento=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjGrupoEquipamiento"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // Time-log detail rows point to their source through tipoOrigenDato plus
                        // IdSincroOrigen, which is the source record's sync guid. The row is found
                        // by guid, not by the old id, and only IdObjOrigenDato is replaced. Tipo 1
                        // is used for this parent, 3 for AccionCorrectivaTiempo and 2 for
                        // ParteDiarioAsistenciaTecnicoHorario.
                        case "ActividadTecnico":
                            try
                            {
                                DataTable dtRTTDetalle;
                                dtRTTDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (dtRTTDetalle != null)
                                {
                                    DataRow[] rowsSelect;
                                    // The guid is placed between single quotes in the filter. The
                                    // Select runs before the id comparison, so it also runs when
                                    // the ids are equal, but its result is then unused.
                                    rowsSelect = dtRTTDetalle.Select("tipoOrigenDato=1 and IdSincroOrigen='" + pGuiSincroRegistro + "'");
                                    if (idCliente != idServidor)
                                    {
                                        // Only the first matching detail row is updated. Any
                                        // further rows with the same type and guid keep their old
                                        // IdObjOrigenDato.
                                        if (rowsSelect.Length > 0)
                                        {

                                            bool bEstabaSinCambios = false;
                                            // If the row was Unchanged, the id edit is accepted
                                            // so the row stays Unchanged. If the row already had
                                            // pending changes, they stay pending with the new id.
                                            if (rowsSelect[0].RowState == DataRowState.Unchanged) bEstabaSinCambios = true;
                                            rowsSelect[0]["IdObjOrigenDato"] = idServidor;
                                            if (bEstabaSinCambios) rowsSelect[0].AcceptChanges();
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure in this case is written to the console and
                                // swallowed, so the caller carries on and the remaining work of
                                // the sync loop still runs.
                                Datos.Consola.WriteLine("Error al actualizar ActividadTecnico " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + e.Message.ToString());
                            }
                            break;
                        // Same guid-based update as the ActividadTecnico case, but for origin type
                        // 3, with the same handling of Unchanged rows.
                        case "AccionCorrectivaTiempo":
                            try
                            {
                                DataTable dtRTTDetalle;
                                dtRTTDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (dtRTTDetalle != null)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRTTDetalle.Select("tipoOrigenDato=3 and IdSincroOrigen='" + pGuiSincroRegistro + "'");
                                    if (idCliente != idServidor)
                                    {
                                        if (rowsSelect.Length > 0)
                                        {

                                            bool bEstabaSinCambios = false;
                                            // The row's state is captured before the assignment,
                                            // because after the assignment an Unchanged row
                                            // already reports Modified.
                                            if (rowsSelect[0].RowState == DataRowState.Unchanged) bEstabaSinCambios = true;
                                            rowsSelect[0]["IdObjOrigenDato"] = idServidor;
                                            if (bEstabaSinCambios) rowsSelect[0].AcceptChanges();
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle de gui de registro:" + pGuiSincroRegistro + " e idcliente: " + idCliente.ToString() + " por el Id:" + idServidor.ToString());
                                        }
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + e.Message.ToString());
                            }
                            break;
                        // Same guid-based update for origin type 2. A failure is logged and
                        // swallowed as in the two cases above.
                        case "ParteDiarioAsistenciaTecnicoHorario":
                            try
                            {
                                DataTable dtRTTDetalle;
                                dtRTTDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                                if (dtRTTDetalle != null)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRTTDetalle.Select("tipoOrigenDato=2 and IdSincroOrigen='" + pGuiSincroRegistro + "'");
                                    if (idCliente != idServidor)
                                    {
                                        if (rowsSelect.Length > 0)
                                        {

                                            bool bEstabaSinCambios = false;
                                            if (rowsSelect[0].RowState == DataRowState.Unchanged) bEstabaSinCambios = true;
                                            rowsSelect[0]["IdObjOrigenDato"] = idServidor;
                                            if (bEstabaSinCambios) rowsSelect[0].AcceptChanges();
                                            Datos.Consola.WriteLine("SE ACTUALIZO EL IdObjOrigenDato RegistroTiempoTrabajoDetalle " + idCliente.ToString() + " por el " + idServidor.ToString());
                                        }
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                Datos.Consola.WriteLine("Error al actualizar ResultadoRevisionAccionCorrectiva " + idCliente.ToString() + " por el " + idServidor.ToString() + " Error:" + e.Message.ToString());
                            }
                            break;
                        // This label is matched against the incoming table name "Equipamiento",
                        // even though the caller looks the local rows up in EquipamientoGeneral.
                        // Only the AccionCorrectivaEquipamiento references are moved here.
                        case "Equipamiento":
                            DataTable dtAccionCorrectivaEquipamientoLocal;
                            dtAccionCorrectivaEquipamientoLocal = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];
                            if (dtAccionCorrectivaEquipamientoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaEquipamientoLocal.Select("IdObjEquipamiento=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjEquipamiento"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // A corrective action is referenced from seven tables. The first two are
                        // updated inside their own try blocks that discard any error. Failures in
                        // the other five propagate to the outer catch, which rethrows them to the
                        // caller and skips the steps still pending.
                        case "AccionCorrectiva":
                            DataTable dtPrevisionMaterialEntidad;
                            // A missing column or a failing filter in the material forecast table
                            // is ignored, so the zone detail update below still runs.
                            try
                            {
                                dtPrevisionMaterialEntidad = GestorArchivos.ArchivoDat.Ds.Tables["MaterialPrevisionEntidadListado"];
                                if (dtPrevisionMaterialEntidad != null)
                                {
                                    if (idCliente != idServidor)
                                    {
                                        DataRow[] rowsSelect;
                                        rowsSelect = dtPrevisionMaterialEntidad.Select("IdEntidad=" + idCliente.ToString());
                                        foreach (DataRow rowSel in rowsSelect)
                                        {
                                            rowSel["IdEntidad"] = idServidor;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }

                            DataTable dtZonaDetalleRevision;
                            try
                            {
                                dtZonaDetalleRevision = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                                if (dtZonaDetalleRevision != null)
                                {
                                    if (idCliente != idServidor)
                                    {
                                        DataRow[] rowsSelect;
                                        // Zone revision details refer to a corrective action
                                        // through a text code rather than an id column. With
                                        // idCliente -12 and idServidor 340, CodigoRevision
                                        // "ACC_-12" becomes "ACC_340". Codes for other ids are
                                        // left alone.
                                        rowsSelect = dtZonaDetalleRevision.Select("CodigoRevision='ACC_" + idCliente.ToString() + "'");
                                        foreach (DataRow rowSel in rowsSelect)
                                        {
                                            rowSel["CodigoRevision"] = "ACC_" + idServidor.ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }

                            // From here on nothing has its own try, so the first exception ends
                            // this case.
                            DataTable dtAccionCorrectivaTiempoLocal;
                            dtAccionCorrectivaTiempoLocal = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaTiempo"];
                            if (dtAccionCorrectivaTiempoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaTiempoLocal.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            DataTable dtAccionCorrectivaMaterial;
                            dtAccionCorrectivaMaterial = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaMaterial"];
                            if (dtAccionCorrectivaMaterial != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaMaterial.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            DataTable dtAccionCorrectivaEquipamiento;
                            dtAccionCorrectivaEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];
                            if (dtAccionCorrectivaEquipamiento != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaEquipamiento.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            DataTable dtResultadoRevisionAccionCorrectiva;
                            dtResultadoRevisionAccionCorrectiva = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAccionCorrectiva"];
                            if (dtResultadoRevisionAccionCorrectiva != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtResultadoRevisionAccionCorrectiva.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            DataTable dtAccionCorrectivaImagen;
                            dtAccionCorrectivaImagen = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaImagen"];
                            if (dtAccionCorrectivaImagen != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaImagen.Select("IdObjAccionCorrectiva=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectiva"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // A pickup's id is referenced by both the equipment lists
                        // RecogidaEquipamiento and RecogidaEquipamientoPropio, matched on
                        // IdObjRecogida.
                        case "Recogida":
                            DataTable dtRecogidaObjetoLocal;
                            dtRecogidaObjetoLocal = GestorArchivos.ArchivoDat.Ds.Tables["RecogidaEquipamiento"];
                            if (dtRecogidaObjetoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRecogidaObjetoLocal.Select("IdObjRecogida=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjRecogida"] = idServidor;
                                    }
                                }
                            }

                            DataTable dtRecogidaObjetoPropioLocal;
                            dtRecogidaObjetoPropioLocal = GestorArchivos.ArchivoDat.Ds.Tables["RecogidaEquipamientoPropio"];
                            if (dtRecogidaObjetoPropioLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRecogidaObjetoPropioLocal.Select("IdObjRecogida=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjRecogida"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // A delivery's new id is applied to its two equipment lists and also to
                        // Taller, which links back to the delivery through IdObjEntrega.
                        case "Entrega":

                            DataTable dtEntregaObjetoLocal;
                            dtEntregaObjetoLocal = GestorArchivos.ArchivoDat.Ds.Tables["EntregaEquipamiento"];
                            if (dtEntregaObjetoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtEntregaObjetoLocal.Select("IdObjEntrega=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjEntrega"] = idServidor;
                                    }
                                }
                            }

                            DataTable dtEntregaObjetoPropioLocal;
                            dtEntregaObjetoPropioLocal = GestorArchivos.ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"];

                            if (dtEntregaObjetoPropioLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtEntregaObjetoPropioLocal.Select("IdObjEntrega=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjEntrega"] = idServidor;
                                    }
                                }
                            }

                            // Declared and assigned in one step here, but handled exactly like the
                            // two tables above.
                            DataTable dtTaller = GestorArchivos.ArchivoDat.Ds.Tables["Taller"];

                            if (dtTaller != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtTaller.Select("IdObjEntrega=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjEntrega"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // A workshop's new id goes to its equipment list and to Recogida. Each
                        // Recogida row points at a workshop through IdObjTaller, so pickups follow
                        // the workshop's renumbering.
                        case "Taller":


                            DataTable dtTallerObjetoLocal;
                            dtTallerObjetoLocal = GestorArchivos.ArchivoDat.Ds.Tables["TallerEquipamiento"];
                            if (dtTallerObjetoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtTallerObjetoLocal.Select("IdObjTaller=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjTaller"] = idServidor;
                                    }
                                }
                            }
                            



                            DataTable dtRecogidaTallerLocal;
                            // This is the Recogida parent table itself, not a child list. It is
                            // filtered by the workshop column, not by its own id.
                            dtRecogidaTallerLocal = GestorArchivos.ArchivoDat.Ds.Tables["Recogida"];
                            if (dtRecogidaTallerLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRecogidaTallerLocal.Select("IdObjTaller=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjTaller"] = idServidor;
                                    }
                                }
                            }

                            break;

                        // Work lines of a service, matched by IdObjServicio.
                        case "Servicio":

                            DataTable dtServicioTrabajoLocal;
                            dtServicioTrabajoLocal = GestorArchivos.ArchivoDat.Ds.Tables["ServicioTrabajo"];
                            if (dtServicioTrabajoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtServicioTrabajoLocal.Select("IdObjServicio=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjServicio"] = idServidor;
                                    }
                                }
                            }
                            break;

                        // Images attached to a corrective action's equipment line. This only works
                        // if the caller passes the incoming table name
                        // "AccionCorrectivaEquipamiento" as pTabla.
                        case "AccionCorrectivaEquipamiento":

                            DataTable dtAccionCorrectivaEquipamientoImagen;
                            dtAccionCorrectivaEquipamientoImagen = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamientoImagen"];
                            if (dtAccionCorrectivaEquipamientoImagen != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAccionCorrectivaEquipamientoImagen.Select("IdObjAccionCorrectivaEquipamiento=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAccionCorrectivaEquipamiento"] = idServidor;
                                    }
                                }
                            }

                            break;

                        // A second "Zona" label is allowed because it belongs to a separate
                        // switch. When both DataSets are loaded, a zone renumbering updates the
                        // revision tables above and ZonaDetalleRevision here.
                        case "Zona":
                            
                        DataTable dtZonaDetalleRevisionLocal;
                        dtZonaDetalleRevisionLocal = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                        if (dtZonaDetalleRevisionLocal != null)
                        {
                            if (idCliente != idServidor)
                            {
                                DataRow[] rowsSelect;
                                rowsSelect = dtZonaDetalleRevisionLocal.Select("IdObjZona=" + idCliente.ToString());
                                foreach (DataRow rowSel in rowsSelect)
                                {
                                    rowSel["IdObjZona"] = idServidor;
                                }
                            }
                        }


                        break;
                        // Activities and documents of a notice are both keyed by IdObjAviso.
                        case "Aviso":

                            DataTable dtAvisoActividadLocal;
                            dtAvisoActividadLocal = GestorArchivos.ArchivoDat.Ds.Tables["AvisoActividad"];
                            if (dtAvisoActividadLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAvisoActividadLocal.Select("IdObjAviso=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAviso"] = idServidor;
                                    }
                                }
                            }

                            DataTable dtAvisoDocumentoLocal;
                            dtAvisoDocumentoLocal = GestorArchivos.ArchivoDat.Ds.Tables["AvisoDocumento"];
                            if (dtAvisoDocumentoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtAvisoDocumentoLocal.Select("IdObjAviso=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjAviso"] = idServidor;
                                    }
                                }
                            }

                            break;
                        // Documents attached to an expense activity.
                        case "GastoActividad":

                            DataTable dtGastoActividadDocumentoLocal;
                            dtGastoActividadDocumentoLocal = GestorArchivos.ArchivoDat.Ds.Tables["GastoActividadDocumento"];
                            if (dtGastoActividadDocumentoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtGastoActividadDocumentoLocal.Select("IdObjGastoActividad=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjGastoActividad"] = idServidor;
                                    }
                                }
                            }

                            break;
                        // A daily attendance report has two child tables, technicians and
                        // materials. Time-slot rows sit one level lower and are handled by the
                        // ParteDiarioAsistenciaTecnico case, which runs only when that technician
                        // row itself gets a server id.
                        case "ParteDiarioAsistencia":

                            DataTable dtParteDiarioAsistenciaTecnicoLocal;
                            dtParteDiarioAsistenciaTecnicoLocal = GestorArchivos.ArchivoDat.Ds.Tables["ParteDiarioAsistenciaTecnico"];
                            if (dtParteDiarioAsistenciaTecnicoLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtParteDiarioAsistenciaTecnicoLocal.Select("IdObjParteDiarioAsistencia=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjParteDiarioAsistencia"] = idServidor;
                                    }
                                }
                            }

                            
                            DataTable dtParteDiarioAsistenciaMaterial;
                            dtParteDiarioAsistenciaMaterial = GestorArchivos.ArchivoDat.Ds.Tables["ParteDiarioAsistenciaMaterial"];
                            if (dtParteDiarioAsistenciaMaterial != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtParteDiarioAsistenciaMaterial.Select("IdObjParteDiarioAsistencia=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjParteDiarioAsistencia"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // Technician time slots follow the technician row's new id. The time-log
                        // details that point at a slot are matched by guid in the
                        // ParteDiarioAsistenciaTecnicoHorario case instead.
                        case "ParteDiarioAsistenciaTecnico":

                            DataTable dtParteDiarioAsistenciaTecnicoHorarioLocal;
                            dtParteDiarioAsistenciaTecnicoHorarioLocal = GestorArchivos.ArchivoDat.Ds.Tables["ParteDiarioAsistenciaTecnicoHorario"];
                            if (dtParteDiarioAsistenciaTecnicoHorarioLocal != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtParteDiarioAsistenciaTecnicoHorarioLocal.Select("IdObjParteDiarioAsistenciaTecnico=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["IdObjParteDiarioAsistenciaTecnico"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // Detail rows of a time log are matched here by the parent id column. In
                        // the ActividadTecnico-style cases above, they are matched by the origin
                        // guid instead.
                        case "RegistroTiempoTrabajo":

                            DataTable dtRegistroTiempoTrabajoDetalle;
                            dtRegistroTiempoTrabajoDetalle = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajoDetalle"];
                            if (dtRegistroTiempoTrabajoDetalle != null)
                            {
                                if (idCliente != idServidor)
                                {
                                    DataRow[] rowsSelect;
                                    rowsSelect = dtRegistroTiempoTrabajoDetalle.Select("idObjRegistroTiempoTrabajo=" + idCliente.ToString());
                                    foreach (DataRow rowSel in rowsSelect)
                                    {
                                        rowSel["idObjRegistroTiempoTrabajo"] = idServidor;
                                    }
                                }
                            }
                            break;
                        case "InformeAsistencia":
                            // The actions and materials of a new attendance report follow it to
                            // the server's id.
                            foreach (string strTablaHija in new[] { "AccionIncidencia", "MaterialAsistencia" })
                            {
                                DataTable dtHija = GestorArchivos.ArchivoDat.Ds.Tables[strTablaHija];
                                // Both guards are combined in one condition. A missing child
                                // table, or equal ids, skips that child and moves on to the next
                                // name.
                                if (dtHija != null && idCliente != idServidor)
                                {
                                    foreach (DataRow rowSel in dtHija.Select("IdObjInformeAsistencia=" + idCliente.ToString()))
                                    {
                                        rowSel["IdObjInformeAsistencia"] = idServidor;
                                    }
                                }
                            }
                            break;
                        // Tables with no dependants, or with unknown names, need no follow-up.
                        default:
                            break;
                    }
                    #endregion GENERAL

                }




            }
            catch (Exception e)
            {
                // Errors not caught by the inner handlers reach the caller from here. In that
                // case, rows already rewritten stay rewritten.
                throw e;
            }
        }


        #endregion



        #region Antiguo Batalla Planta




        /// <summary>
        /// Applies the server's id assignments to the local file after an upload. With the default
        /// bSincroCompleta true, or with a null pDataSet or ArchivoDat.Ds, the method does nothing.
        /// Example: local row IdObjeto -7 in state Added and an incoming row with IdCliente -7 and
        /// IdServer 152. The local row becomes 152 in IdObjeto, IdCliente and IdServer and is
        /// accepted, and children pointing at -7 are moved to 152. pDataSetRetorno, when given, is
        /// passed on to ActualizarRetornos together with the local row.
        /// </summary>
        public static void AgregarCambiosAClienteUpdateGeneral(DataSet pDataSet, bool bSincroCompleta = true, DataSet pDataSetRetorno = null)
        {
            try
            {
                string sTabla;
                sTabla = "";
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    // Only the partial-sync path matches and renumbers rows.
                    if (bSincroCompleta == false)
                    {
                        if (pDataSet != null)
                        {
                            // Constraints are switched off so that a key can change while related
                            // rows still hold the old value, and so that the child tables can be
                            // fixed one at a time. They are switched back on at the end of the
                            // loop, which re-checks the whole DataSet.
                            GestorArchivos.ArchivoDat.Ds.EnforceConstraints = false;
                            foreach (DataTable pTabla in pDataSet.Tables)
                            {
                                // The server's table name is mapped to the local one. Incoming
                                // "Equipamiento" rows are matched against EquipamientoGeneral;
                                // every other name is looked up as it is.
                                string pNombreTablaLocal = pTabla.TableName;
                                if (pNombreTablaLocal == "Equipamiento")
                                {
                                    pNombreTablaLocal = "EquipamientoGeneral";
                                }
                                
                                DataTable dtTablaLocal = GestorArchivos.ArchivoDat.Ds.Tables[pNombreTablaLocal];

                                DataTable dtTablaJournals = null;
                                if (GestorArchivos.ArchivoCambios.Ds != null)
                                {
                                    if (GestorArchivos.ArchivoCambios.Ds.Tables.Contains(pTabla.TableName))
                                    {
                                        dtTablaJournals = GestorArchivos.ArchivoCambios.Ds.Tables[pTabla.TableName];
                                    }
                                }
                                // sTabla keeps the server's name, not the mapped one. That is the
                                // name ActualizarIdsRelacionadosGeneral switches on, so
                                // "Equipamiento" selects the case of that name.
                                sTabla = pTabla.TableName;
                                if (dtTablaLocal != null)
                                {
                                    // IdObjeto is made writable because the renumbering below
                                    // assigns to it. A local table without an IdObjeto column
                                    // throws here, and that exception is not caught inside the
                                    // loop.
                                    dtTablaLocal.Columns["IdObjeto"].ReadOnly = false;
                                    foreach (DataRow r in pTabla.Rows)
                                    {
                                        // Deleted and detached incoming rows have no readable
                                        // current values, so they are not used for matching.
                                        if (r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                        {
                                            DataRow[] resultRows = null;
                                            // The incoming row's IdCliente, when present, is the
                                            // id the row had on this device. It is preferred for
                                            // the lookup, and IdObjeto is the fallback. If both
                                            // are null, resultRows stays null and the row is
                                            // skipped.
                                            if (r["IdCliente"] != System.DBNull.Value)
                                            {
                                                resultRows = dtTablaLocal.Select("IdObjeto=" + r["IdCliente"]?.ToString()
                                               );
                                            }
                                            else
                                            {
                                                if (r["IdObjeto"] != System.DBNull.Value)
                                                {
                                                    resultRows = dtTablaLocal.Select("IdObjeto=" + r["IdObjeto"]?.ToString()
                                                );
                                                }
                                            }


                                            // No matching local row means nothing to renumber.
                                            // Only the first match is used.
                                            if (resultRows != null)
                                            {
                                                if (resultRows.Length > 0)
                                                {

                                                    // The local id is kept before any change because it
                                                    // is the "old id" passed on to the children. The
                                                    // casts here and below expect Int32 columns.
                                                    int IdObjComparaRows = (int)resultRows[0]["IdObjeto"];
                                                    if (r["IdServer"] != System.DBNull.Value)
                                                    {
                                                        // A zero IdServer skips renumbering and goes to the
                                                        // branch at the end. A null IdServer leaves the row
                                                        // untouched.
                                                        if ((int)r["IdServer"] != 0)
                                                        {
                                                            
                                                                // Renumbering is considered for rows still in state
                                                                // Added, and for rows with a negative local id that
                                                                // receive a positive server id, whatever their
                                                                // state. A row that is Modified with a positive id
                                                                // is not accepted here and keeps its pending
                                                                // changes.
                                                                if (resultRows[0].RowState == DataRowState.Added  ||  ((IdObjComparaRows) < 0 && (int)r["IdServer"] > 0))
                                                                {
                                                                    try
                                                                    {
                                                                    // Only a differing id needs moving. For example, -7
                                                                    // against 152 goes on to the collision check, while
                                                                    // 152 against 152 goes to the else branch.
                                                                    if (IdObjComparaRows != (int)r["IdServer"])
                                                                    {
                                                                        // The collision check looks for another local row
                                                                        // that already holds the server id, for example one
                                                                        // downloaded earlier. Writing the same id into a
                                                                        // second row would duplicate the key once
                                                                        // constraints are back on.
                                                                        DataRow[] resultRowsIdObjeto = dtTablaLocal.Select("IdObjeto=" + r["IdServer"].ToString()
                                                                           );

                                                                        if (resultRowsIdObjeto.Length == 0)
                                                                        {
                                                                            // All three id columns take the server value, so
                                                                            // later lookups by IdCliente or by IdObjeto find the
                                                                            // row under the new id.
                                                                            resultRows[0]["IdServer"] = r["IdServer"];
                                                                            resultRows[0]["IdObjeto"] = r["IdServer"];
                                                                            resultRows[0]["IdCliente"] = r["IdServer"];
                                                                            if (pNombreTablaLocal == "EquipamientoGeneral")
                                                                            {
                                                                                // For EquipamientoGeneral rows the aux column is
                                                                                // cleared as part of the same renumbering.
                                                                                resultRows[0]["aux"] = "";
                                                                            }
                                                                            // Accepting the row makes it Unchanged, so the row
                                                                            // is not reported again as a new or modified record.
                                                                            // The child rewrites made by the next call remain
                                                                            // pending changes.
                                                                            resultRows[0].AcceptChanges();
                                                                            string s = "";
                                                                            // A null id_sincro is passed on as an empty string.
                                                                            // Only the guid-based RegistroTiempoTrabajoDetalle
                                                                            // cases use it.
                                                                            if (r["id_sincro"] != System.DBNull.Value) s = (string)r["id_sincro"];
                                                                            // The stored old id and the incoming table name are
                                                                            // passed here. With the example values this becomes
                                                                            // (-7, 152, guid, "table name"), moving every child
                                                                            // that still points at -7.
                                                                            ActualizarIdsRelacionadosGeneral(IdObjComparaRows, (int)r["IdServer"], s, sTabla);
                                                                        }
                                                                        else
                                                                        {
                                                                            // When the server id is already taken, the row is
                                                                            // accepted without renumbering. It keeps its old
                                                                            // IdObjeto, and its children are not moved.
                                                                            resultRows[0].AcceptChanges();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The ids already match. A positive id is accepted,
                                                                        // while a negative one, such as -3 against an
                                                                        // incoming IdServer of -3, is only logged and keeps
                                                                        // its pending state.
                                                                        if (resultRows[0].Field<int>("IdObjeto") > 0)
                                                                        {
                                                                            resultRows[0].AcceptChanges();
                                                                        }
                                                                        else
                                                                        {
                                                                            Datos.Consola.WriteLine("El Id es negativo");
                                                                        }

                                                                    }


                                                                    // ActualizarRetornos is called with the local row
                                                                    // and the server id on every path through this block
                                                                    // that raises no exception, whether or not the row
                                                                    // was renumbered.
                                                                    if (pDataSetRetorno != null)
                                                                    {
                                                                        ActualizarRetornos(pDataSetRetorno, resultRows[0], pTabla.TableName, (int)r["IdServer"]);
                                                                    }

                                                                }
                                                                    catch (Exception e)
                                                                    {
                                                                    // A failure here affects only this row. The message
                                                                    // records both ids, and the loop goes on with the
                                                                    // next incoming row.
                                                                    Datos.Consola.WriteLine("No se pudo actualizar id cliente:" + IdObjComparaRows.ToString() + " a " + r["IdServer"].ToString() + " - " + e.ToString());
                                                                    }
                                                                }

                                                        }
                                                        else
                                                        {
                                                            // An IdServer of 0 accepts the local row only when
                                                            // its own id is also 0. Any other pairing, such as
                                                            // local -7 against 0, leaves the row as it is.
                                                            if (IdObjComparaRows == 0 && (int)r["IdServer"] == 0)
                                                            {
                                                                resultRows[0].AcceptChanges();
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }

                                }

                            }

                            // Rows with errors are passed to CheckErrorsGeneral before constraints
                            // are restored. Re-enabling constraints on a DataSet whose data breaks
                            // them throws a ConstraintException.
                            if (GestorArchivos.ArchivoDat.Ds.HasErrors)
                            {
                                 CheckErrorsGeneral();
                            }
                            // Re-enabling here validates all the renumbered parents and their
                            // rewritten children together.
                            GestorArchivos.ArchivoDat.Ds.EnforceConstraints = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions not handled per row, such as a missing column or a failing Select,
                // end the whole pass here and reach the caller.
                throw e;
            }


            #endregion

        }
    }
}
