/*
 * Manages workshop jobs (Taller rows) in the in-memory ArchivoDat dataset. It lists jobs for
 * display, builds a new job (code, negative provisional id, planned dates, linked equipment) and
 * answers lookups on job–equipment links and revision codes. The constructor caches three tables
 * and the app configuration in fields, and most methods work on those cached tables directly, so
 * an instance built before ArchivoDat.Ds is loaded has null tables. GenerarTaller works through a
 * second TallerNE instance: that instance supplies the next code and the table, and its
 * AgregarEquipo adds each equipment link.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Entidades;
using System.Linq;
using Datos;
using BaseNegocio;

namespace Negocio {
    using static GestorArchivos;
    public class TallerNE : BaseNE<Taller> {

        /// <summary>
        /// dtTaller is the job table from the base class, dtTallerEquipamiento holds
        /// job-to-equipment links (IdObjTaller, IdObjEquipamiento) and dtEquipamientosGeneral is
        /// the equipment catalogue; all three stay null when no dataset is loaded.
        /// </summary>
        private DataTable dtTaller, dtTallerEquipamiento,dtEquipamientosGeneral;
        private TallerEquipamientoNE oTallerEquipamientoNE = new TallerEquipamientoNE();
        private ConfigNE oConfigNE = new ConfigNE();
        /// <summary>
        /// Starts as a default ConfigApp and is replaced by the stored configuration only when the
        /// dataset is present; GenerarTaller reads requierePlanificarTrabajosTaller from it.
        /// </summary>
        private ConfigApp oConfig = new ConfigApp();


        public TallerNE() {
            // Any exception here is discarded, so a failed load leaves the fields as they were at
            // that point, and Iniciar is skipped when the failure comes before it.
            try {
                if (ArchivoDat.Ds != null) {
                    dtTaller = GetDataTable();
                    dtTallerEquipamiento = oTallerEquipamientoNE.GetDataTable();
                    dtEquipamientosGeneral = ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    oConfig = oConfigNE.Get();
                }
                Iniciar();
            } catch (System.Exception) { }
        }

        #region Metodos para RecyclerView

        /// <summary>
        /// Returns the non-deleted jobs whose IdObjEstadoTaller is not 4. Jobs with a FechaPrevista
        /// come first, sorted by day and then by time text, followed by jobs without one in table
        /// order. As a side effect it writes the current equipment count into TotalEquipos on each
        /// returned row.
        /// </summary>
        public List<System.Data.DataRow> GetAllDataRow() {
            var query = from dataRow in dtTaller.AsEnumerable()
                        where dataRow.RowState != DataRowState.Deleted &&
                        dataRow["FechaPrevista"] != DBNull.Value &&
                        (dataRow.Field<int>("IdObjEstadoTaller") != 4)
                        orderby dataRow.Field<DateTime>("FechaPrevista").Date, dataRow.Field<DateTime>("FechaPrevista").ToFullDateHHMMString()
                        select dataRow;

            List<System.Data.DataRow> dataRowList = query.ToList();

            foreach (DataRow drTaller in dataRowList) {
                int totalEquipos = GetCantidadEquipamientos(drTaller.Field<int>("IdObjeto"));
                // A Modified row gets the count written and then all its pending changes accepted,
                // so it becomes Unchanged; an Unchanged row only gets the field set, which leaves
                // it Modified; Added rows are not updated.
                if (drTaller.RowState == DataRowState.Modified) {
                    drTaller.SetField("TotalEquipos", totalEquipos);
                    drTaller.AcceptChanges();
                } else if (drTaller.RowState == DataRowState.Unchanged) {
                    drTaller.SetField("TotalEquipos", totalEquipos);
                }
            }

            // This second pass picks up the rows the first query dropped for having no
            // FechaPrevista, applies the same TotalEquipos update and appends them after the
            // sorted rows.
            var query2 = from dataRow in dtTaller.AsEnumerable()
                         where dataRow.RowState != DataRowState.Deleted &&
                        (dataRow.Field<int>("IdObjEstadoTaller") != 4)
                         select dataRow;
            List<System.Data.DataRow> dataRowList2 = query2.ToList();
            foreach (DataRow dataRow in dataRowList2) {
                if (dataRow["FechaPrevista"] == DBNull.Value || dataRow["FechaPrevista"] == null) {
                    int totalEquipos = GetCantidadEquipamientos(dataRow.Field<int>("IdObjeto"));
                    if (dataRow.RowState == DataRowState.Modified) {
                        dataRow.SetField("TotalEquipos", totalEquipos);
                        dataRow.AcceptChanges();
                    } else if (dataRow.RowState == DataRowState.Unchanged) {
                        dataRow.SetField("TotalEquipos", totalEquipos);
                    }
                    dataRowList.Add(dataRow);
                }

            }

            return dataRowList;
        }

        #endregion

        /// <summary>
        /// Chooses a series prefix and the next number, then writes IdObjSerie (when a series is
        /// found), Numero and Codigo into drTaller and returns the code. When the dataset has no
        /// Serie table it returns an empty string and changes nothing.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drTaller, int idCentro, DateTime pFechaRegistro) {
            try {
                DataTable dtSerie = null;
                if (ArchivoDat.Ds.Tables.Contains("Serie")) {
                    dtSerie = ArchivoDat.Ds.Tables["Serie"];
                    DateTime dFechaRegistro = pFechaRegistro;
                    string sCodigoTaller = "";
                    CentroNE oCentroNE = new CentroNE();

                    Centro oCentro = oCentroNE.GetByID(idCentro.ToString());

                    // default autogenerate with ACC
                    var sCodigoPrefijo = "ACC";
                    // idObjSerie is the series used when counting existing numbers; if the centre
                    // has no series and no predefined one is found, it stays 0, so numbering
                    // continues among jobs whose IdObjSerie is 0.
                    var idObjSerie = oCentro.idObjSerie_TrabajoTaller;

                    // escenario normal
                    if (oCentro.idObjSerie_TrabajoTaller != 0) {
                        // save new idObjSerie Taller
                        drTaller.SetField("IdObjSerie", oCentro.idObjSerie_TrabajoTaller);
                        // Rows.Find looks the series up by the Serie table's primary key; if no
                        // row matches, IdObjSerie is still written but the prefix stays ACC.
                        var drSerie = dtSerie.Rows.Find(oCentro.idObjSerie_TrabajoTaller);
                        // save new serie code
                        if (drSerie != null) {
                            sCodigoPrefijo = drSerie.Field<string>("Codigo");
                        }
                    }
                    // escenario que existen series pero el taller no tiene su idObjSerie
                    else if (dtSerie.Rows.Count > 0) {
                        // Fallback: the first Serie row with predefinido 1 and tipo 6 supplies
                        // both the prefix and the series id.
                        var drSerie = dtSerie.AsEnumerable().Where(se => se.Field<byte>("predefinido").Equals(1) && se.Field<int>("tipo").Equals(6)).FirstOrDefault();
                        if (drSerie != null) {
                            sCodigoPrefijo = drSerie.Field<string>("Codigo");
                            drTaller.SetField("IdObjSerie", drSerie.Field<int>("IdObjeto"));
                            idObjSerie = drSerie.Field<int>("IdObjeto");
                        }
                    }

                    var iNuevoNumero = 0;
                    if (dtTaller.Rows.Count > 0) {
                        // The next number is the highest Numero among jobs registered in the same
                        // year under the series chosen above, plus one; deleted rows are skipped
                        // and the first job of a year gets 1.
                        var existCant = dtTaller.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value)
                        .Where(e => e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && e.Field<int>("IdObjSerie").Equals(idObjSerie)).Select(e => e.Field<int>("Numero")).Count();
                        // Counting first avoids calling Max on an empty sequence, which would
                        // throw InvalidOperationException.
                        if(existCant > 0) {
                            iNuevoNumero = dtTaller.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value)
                            .Where(e => e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && e.Field<int>("IdObjSerie").Equals(idObjSerie)).Select(e => e.Field<int>("Numero")).Max();
                        } else {
                            iNuevoNumero = 0;
                        }
                        
                    }

                    iNuevoNumero++;

                    drTaller.SetField("Numero", iNuevoNumero);
                    // The code reads prefix/yy/number/T, where yy is the two-digit registration
                    // year, so prefix ACC and number 7 give ACC/yy/00007/T.
                    sCodigoTaller = sCodigoPrefijo + "/" + string.Format("{0:yy}", dFechaRegistro) + "/";
                    // The loop runs from 4 down to the digit count and adds 5 minus that count
                    // zeros: 7 gives 00007 and 123 gives 00123, while numbers of five or more
                    // digits get no padding.
                    if (iNuevoNumero.ToString().Length < 5) {
                        for (int i = 4; i >= iNuevoNumero.ToString().Length; i--)
                            sCodigoTaller += "0";
                    }
                    sCodigoTaller += iNuevoNumero.ToString();

                    sCodigoTaller += "/T";
                    drTaller.SetField("Codigo", sCodigoTaller);
                    return sCodigoTaller;
                }
                return "";
            } catch (System.Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Counts the equipment linked to job pIdTaller. It joins the job with its non-deleted link
        /// rows, then counts only the links whose IdObjEquipamiento matches a non-deleted catalogue
        /// row. A missing or deleted job, a null catalogue table or links to equipment absent from
        /// the catalogue contribute 0; duplicate link rows are each counted.
        /// </summary>
        public int GetCantidadEquipamientos(int pIdTaller) {
            try {
                var enumearableEquipamientos = (from a in dtTaller.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                join ae in dtTallerEquipamiento.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted) on
                                             a.Field<int>("IdObjeto") equals ae.Field<int>("IdObjTaller")
                                             select new { a, ae }).Where(a => a.a.Field<int>("IdObjeto").Equals(pIdTaller)).Select(a => a.ae);
                int numItems = 0;
                if(dtEquipamientosGeneral != null) {
                    numItems = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                join ae in enumearableEquipamientos.AsEnumerable() on
                   e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento") select e).Count();
                }
                
                return numItems;
            } catch (System.Exception e) {

                throw e;
            }
        }

        /// <summary>
        /// Builds, adds and returns a new job for pCentro: it gets the next code and a provisional
        /// id, moves planned dates off weekends and links each listed equipment id found in
        /// EquipamientoGeneral. Errors are rethrown as a new Exception that carries only "Error:"
        /// plus the original message.
        /// </summary>
        public DataRow GenerarTaller(Centro pCentro, TipoEquipamiento pTipoEquipamiento, IList<string> pListaEquipos, string pCodigoRevision, string pDescripcionPorDefecto = "", bool crear_tracking = true, DateTime pFechaPrevista = new DateTime(),DateTime pFechaPrevistaFin = new DateTime()) {
            string sDescripcionError = "";
            int idTaller = 0;
            DataRow drTallerNew = null;
            TecnicoGrupoTecnicoNE oGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();
            DataTable dtTecnicoGrupo = oGrupoTecnicoNE.GetDataTable();
            var idGrupoTecnico = 0;

            try {
                #region grupo-tecnico

                // The job's technician group is taken from the first TecnicoGrupo row for the
                // current DataProvider.IdObjTecnico, or is 0 when there is none.
                if (dtTecnicoGrupo != null) {
                    var idTecnico = DataProvider.IdObjTecnico;
                    var drTecnicoGrupo = dtTecnicoGrupo.AsEnumerable().Where(g => g.Field<int>("IdObjTecnico").Equals(idTecnico)).FirstOrDefault();
                    if (drTecnicoGrupo != null) {
                        idGrupoTecnico = drTecnicoGrupo.Field<int>("IdObjGrupoTecnico");
                    }
                }
                #endregion
                // A separate TallerNE instance supplies the table, the code and the equipment
                // links, so the new row goes into that instance's table.
                TallerNE oTallerNE = new TallerNE();
                DataTable dtTaller = oTallerNE.GetDataTable();

                drTallerNew = dtTaller.NewRow();

                #region generarCodigo
                string sNuevoCodigoTaller = oTallerNE.GenerarCodigoSiguiente(ref drTallerNew, pCentro.IdObjeto, DateTime.Now);
                #endregion
                #region calcularID 
                int iTallerNuevoId = 1;


                // Provisional ids count downward below the lowest existing id, which is capped at
                // 0 before decrementing: ids {-3, 5, 8} give -4 and ids {5, 8} give -1. An empty
                // table yields 1, and a table holding only deleted rows yields -1 because
                // DefaultView hides deleted rows.
                if (dtTaller.Rows.Count > 0) {
                    dtTaller.DefaultView.Sort = "IdObjeto ASC";
                    if (dtTaller.DefaultView.Count > 0)
                        iTallerNuevoId = int.Parse(dtTaller.DefaultView[0]["IdObjeto"].ToString());
                    else
                        iTallerNuevoId = 0;
                    if (iTallerNuevoId > 0)
                        iTallerNuevoId = 0;
                    iTallerNuevoId--;
                }
                idTaller = iTallerNuevoId;
                #endregion

                drTallerNew.BeginEdit();

                // The same provisional id is written to IdObjeto, IdCliente and IdServer.
                drTallerNew.SetField("IdObjeto", iTallerNuevoId);
                drTallerNew.SetField("IdCliente", iTallerNuevoId);
                drTallerNew.SetField("IdServer", iTallerNuevoId);
                drTallerNew.SetField("Codigo", sNuevoCodigoTaller);
                drTallerNew.SetField("FechaRegistro", DateTime.Now);
                // This MinValue is overwritten below by the chosen FechaPrevista.
                drTallerNew.SetField("FechaPrevista", DateTime.MinValue);
                drTallerNew.SetField("IdObjGrupoTecnico", idGrupoTecnico);
                drTallerNew.SetField("IdObjEstadoTaller", 1);
                drTallerNew.SetField("fechacierre", DateTime.MinValue);

                // si no se pasan las fechas por parametro
                if (pFechaPrevista == new DateTime()) {
                    pFechaPrevista = DateTime.Now.ToDMY();
                    pFechaPrevistaFin = DateTime.Now.ToDMY();
                }

                drTallerNew.SetField("FechaPrevista", pFechaPrevista);
                drTallerNew.SetField("FechaPrevistaFin", pFechaPrevistaFin);

                /* Controlar si la fecha por defecto es Domingo o Sabado */
                if (pFechaPrevista.DayOfWeek == DayOfWeek.Saturday) {
                    pFechaPrevista = pFechaPrevista.AddDays(-1);
                    pFechaPrevistaFin = pFechaPrevistaFin.AddDays(-1);
                    drTallerNew.SetField("FechaPrevista", pFechaPrevista);
                    drTallerNew.SetField("FechaPrevistaFin", pFechaPrevistaFin);
                }
                if (pFechaPrevista.DayOfWeek == DayOfWeek.Sunday) {
                    pFechaPrevista = pFechaPrevista.AddDays(-2);
                    pFechaPrevistaFin = pFechaPrevistaFin.AddDays(-2);
                    drTallerNew.SetField("FechaPrevista", pFechaPrevista);
                    drTallerNew.SetField("FechaPrevistaFin", pFechaPrevistaFin);
                }
                drTallerNew.SetField("Descripcion", pDescripcionPorDefecto);
                drTallerNew.SetField("IdObjCentro", pCentro.IdObjeto);
                drTallerNew.SetField("IdObjTipoEquipamiento", pTipoEquipamiento.IdObjeto);
                drTallerNew.SetField("planificada", oConfig.requierePlanificarTrabajosTaller);
                drTallerNew.SetField("codigorevision", pCodigoRevision);
                drTallerNew.EndEdit();
                // The sync id is generated while the row is still detached, before it is added to
                // the table.
                Global.GenerarIDSincroAlta(drTallerNew);
                dtTaller.Rows.Add(drTallerNew);

                var dtEquipamientoGeneral = ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                //Agregar los equipamientos
                foreach (var item in pListaEquipos) {
                    DataRow drEquipo = null;
                    var idEquipo = Convert.ToInt32(item);
                    //Buscar el equipamiento mediante el PK 'IDOBJETO'
                    if (dtEquipamientoGeneral.Rows.Contains(idEquipo))
                        drEquipo = dtEquipamientoGeneral.Rows.Find(idEquipo);
                    if (drEquipo != null)
                        oTallerNE.AgregarEquipo(idTaller, drEquipo.Field<int>("IdObjeto"), crear_tracking);
                }
                return drTallerNew;
            }
            catch (Exception ex) {
                // Cancels any edit still open on the new row before the error is rethrown.
                drTallerNew.CancelEdit();
                sDescripcionError = "Error:" + ex.Message;
                throw new System.Exception(sDescripcionError);
            }
        }

        /// <summary>
        /// Adds a link row between job pIdTaller and equipment pIdEquipo unless that pair already
        /// exists; a job id of 0 adds nothing. The link gets a fresh id from NewId, written to
        /// IdObjeto, IdCliente and IdServer. Negative provisional job ids from GenerarTaller are
        /// stored as they are.
        /// </summary>
        public void AgregarEquipo(int pIdTaller, int pIdEquipo, bool crear_tracking = true) {
            DataRow drTallerEquipamiento = null;
            try {
                if (pIdTaller != 0) {
                    var idEquipo = pIdEquipo;
                    bool existe = false;
                    if (dtTallerEquipamiento.Rows.Count > 0) {
                        // The filter is built by concatenating the two integers, for example
                        // IdObjEquipamiento=12 AND IdObjTaller=-1.
                        DataRow[] rows = dtTallerEquipamiento.Select("IdObjEquipamiento=" + idEquipo + " AND IdObjTaller=" + pIdTaller);
                        if (rows.Length > 0) {
                            existe = true;
                        }
                    }
                    if (!existe) {
                        drTallerEquipamiento = dtTallerEquipamiento.NewRow();
                        int iNewId = 0;
                        iNewId = dtTallerEquipamiento.NewId();
                        drTallerEquipamiento.SetField("IdObjeto", iNewId);
                        drTallerEquipamiento.SetField("IdCliente", iNewId);
                        drTallerEquipamiento.SetField("IdServer", iNewId);
                        drTallerEquipamiento.SetField("IdObjTaller", pIdTaller);
                        drTallerEquipamiento.SetField("IdObjEquipamiento", idEquipo);
                        Global.GenerarIDSincroAlta(drTallerEquipamiento);
                        dtTallerEquipamiento.Rows.Add(drTallerEquipamiento);
                    }

                }
            }
            catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Returns true when at least one link row for the pair exists, using the same filter as
        /// AgregarEquipo; an empty link table gives false.
        /// </summary>
        public bool ExisteEquipo(int pIdTaller, int pIdEquipo) {
            try {
                bool existe = false;
                if (dtTallerEquipamiento.Rows.Count > 0) {
                    DataRow[] rows = dtTallerEquipamiento.Select("IdObjEquipamiento=" + pIdEquipo + " AND IdObjTaller=" + pIdTaller);
                    if (rows.Length > 0) {
                        existe = true;
                    }
                }
                return existe;
            } catch (System.Exception e) {

                throw e;
            }
        }

        /// <summary>
        /// Returns the most recently registered non-deleted job with the given revision code,
        /// equipment type and centre whose IdObjEstadoTaller is not 3, or null when none matches.
        /// Rows with no codigorevision are excluded before the comparison.
        /// </summary>
        public DataRow GetByCodigoRevision(string pCodigoRevision, int idTipoEquipamiento, int idCentro) {
            try {
                var drTalleres = dtTaller.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                        .Where(datarow => datarow["codigorevision"] != DBNull.Value).
                        Where(a => a.Field<string>("codigorevision").Equals(pCodigoRevision) &&
                    a.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) 
                    && a.Field<int>("IdObjCentro").Equals(idCentro) 
                    && !a.Field<int>("IdObjEstadoTaller").Equals(3)).
                            OrderByDescending(a => a.Field<DateTime>("fecharegistro")).FirstOrDefault();
                return drTalleres;
            } catch (System.Exception e) {

                throw e;
            }
        }
    }
}
