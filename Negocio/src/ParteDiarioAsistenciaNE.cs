/*
 * Manages daily attendance reports held as four related DataTables: the reports, the technicians
 * on each report, each technician's time periods and the materials used. Most public methods first
 * call RefreshDataSource, which reloads all four tables into shared fields, and then filter rows
 * with LINQ, skipping Deleted and Detached rows. The read methods build detached display tables
 * whose rows give technician names, start and end times and accumulated time as hours:minutes. The
 * delete methods cascade from report to technicians to periods and also remove linked time-record
 * details through RegistroTiempoTrabajoNE. ValidarPeriodo checks a proposed period against the
 * technician's other periods for overlap.
 */
using BaseNegocio;
using Datos;
using Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio
{
    public class ParteDiarioAsistenciaNE : BaseNE<ParteDiarioAsistencia>
    {
        /// <summary>
        /// Working copies of the four tables that every method reads. Technician rows link to a
        /// report through IdObjParteDiarioAsistencia, periods link to a technician row through
        /// IdObjParteDiarioAsistenciaTecnico, and materials link to a report. RefreshDataSource
        /// reassigns all four fields, so a DataRow obtained earlier may belong to a table these
        /// fields no longer point at.
        /// </summary>
        private System.Data.DataTable dtParteDiarioAsistencia;
        private System.Data.DataTable dtParteDiarioAsistenciaTecnico;
        private System.Data.DataTable dtParteDiarioAsistenciaTecnicoHorario;
        private System.Data.DataTable dtParteDiarioAsistenciaMaterial;
        /// <summary>
        /// Helper objects created once per instance. The first three supply the child tables.
        /// RegistroTiempoTrabajoNE is used only when periods are deleted, TecnicoNE resolves
        /// technician names, and TipoHorarioNE supplies the descriptions of period types.
        /// </summary>
        private ParteDiarioAsistenciaTecnicoNE oParteDiarioAsistenciaTecnicoNE = new ParteDiarioAsistenciaTecnicoNE();
        private ParteDiarioAsistenciaTecnicoHorarioNE oParteDiarioAsistenciaTecnicoHorarioNE = new ParteDiarioAsistenciaTecnicoHorarioNE();
        private ParteDiarioAsistenciaMaterialNE oParteDiarioAsistenciaMaterialNE = new ParteDiarioAsistenciaMaterialNE();
        private RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
        private TecnicoNE oTecnicoNE = new TecnicoNE();
        private TipoHorarioNE oTipoHorarioNE = new TipoHorarioNE();

        /// <summary>
        /// Loads all four tables once, in the same order RefreshDataSource uses. Unlike the
        /// refresh, a failure here is not caught and reaches the code that creates the object.
        /// </summary>
        public ParteDiarioAsistenciaNE() : base()
        {
            Iniciar();

            this.dtParteDiarioAsistencia = this.GetDataTable();
            this.dtParteDiarioAsistenciaTecnico = this.oParteDiarioAsistenciaTecnicoNE.GetDataTable();
            this.dtParteDiarioAsistenciaTecnicoHorario = this.oParteDiarioAsistenciaTecnicoHorarioNE.GetDataTable();
            this.dtParteDiarioAsistenciaMaterial = this.oParteDiarioAsistenciaMaterialNE.GetDataTable();
        }
        
        public void RefreshDataSource ()
        {
            // If one of the loads throws, only the message is written to Consola and the method
            // returns normally. Fields assigned before the failure hold the new tables and the
            // rest keep their previous ones, so callers carry on with whatever is loaded.
            try
            {
                this.dtParteDiarioAsistencia = this.GetDataTable();
                this.dtParteDiarioAsistenciaTecnico = this.oParteDiarioAsistenciaTecnicoNE.GetDataTable();
                this.dtParteDiarioAsistenciaTecnicoHorario = this.oParteDiarioAsistenciaTecnicoHorarioNE.GetDataTable();
                this.dtParteDiarioAsistenciaMaterial = this.oParteDiarioAsistenciaMaterialNE.GetDataTable();
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }

        }
                
        public ParteDiarioAsistencia GetByID(string strID)
        {
            ParteDiarioAsistencia parteAsistencia = base.GetByID(strID);
            return parteAsistencia;
        }

        public List<ParteDiarioAsistencia> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                List<ParteDiarioAsistencia> objRegistros = base.GetAll(filtro, orden, 0);
                return objRegistros;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tells whether another report exists for the same day and the same linked document. A row
        /// matches when the ToShortDateString2 strings of fechaRegistro and pFecha are equal,
        /// codigoDocumentoVinculado equals pIdTrabajo and IdObjTipoDocumentoVinculado equals
        /// pIdTipoTrabajo. The report whose IdObjeto is pIdParte is excluded, so a report being
        /// edited does not match itself. Any exception makes the method return false, the same
        /// answer as "no duplicate".
        /// </summary>
        public bool ExisteParteTrabajoFecha(DateTime pFecha, string pIdTrabajo,int pIdTipoTrabajo,int pIdParte)
        {
            try
            {
                RefreshDataSource();

                var result = this.dtParteDiarioAsistencia.Select()
                  .AsEnumerable()
                  .Where(x => x.RowState != DataRowState.Deleted)
                  .Where(x => x.RowState != DataRowState.Detached)
                  .Where(x => (x.Field<DateTime>("fechaRegistro").ToShortDateString2().Equals(pFecha.ToShortDateString2()) && x.Field<string>("codigoDocumentoVinculado").Equals(pIdTrabajo) && x.Field<int>("IdObjTipoDocumentoVinculado").Equals(pIdTipoTrabajo))&&(!x.Field<int>("IdObjeto").Equals(pIdParte)))
                  .ToList();

                return result.Count > 0;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
                
        /// <summary>
        /// filtro uses DataTable.Select expression syntax, for example "IdObjeto = 5", and an empty
        /// string selects every row. The list holds live rows of the current report table, so edits
        /// made through them change that table.
        /// </summary>
        public List<DataRow> GetAllDataRows(string filtro)
        {                        
            RefreshDataSource();

            List<DataRow> resultado = dtParteDiarioAsistencia.Select(filtro)
                  .AsEnumerable()
                  .Where(x => x.RowState != DataRowState.Deleted)
                  .Where(x => x.RowState != DataRowState.Detached)
                  .ToList();

            return resultado;
        }

        /// <summary>
        /// Builds one summary display row per report. When pIdTipoTrabajo is 0, both filters are
        /// ignored and every report is listed. Any other value requires both the document code and
        /// the type to match.
        /// </summary>
        public List<DataRow> GetPartesTrabajo(string pIdTrabajo, int pIdTipoTrabajo)
        {
            RefreshDataSource();

            List<DataRow> objRegistros = new List<DataRow>();
            

            if (pIdTipoTrabajo != 0)
            {
                objRegistros = dtParteDiarioAsistencia.Select()
                  .AsEnumerable()
                  .Where(x => x.RowState != DataRowState.Deleted)
                  .Where(x => x.RowState != DataRowState.Detached)
                  .Where(x => x.Field<string>("codigoDocumentoVinculado").Equals(pIdTrabajo)&& x.Field<int>("IdObjTipoDocumentoVinculado").Equals(pIdTipoTrabajo))
                  .ToList();
            }
            else
            {
                objRegistros = dtParteDiarioAsistencia.Select()
                  .AsEnumerable()
                  .Where(x => x.RowState != DataRowState.Deleted)
                  .Where(x => x.RowState != DataRowState.Detached)
                  .ToList();
            }

            //ordenar fecha
            try
            {
                // Sorts newest first by fechaRegistro. If sorting throws, the empty catch keeps
                // the filtered order.
                objRegistros = (from DataRow t in objRegistros.AsEnumerable() orderby t.Field<DateTime> ("fechaRegistro") descending select t).ToList () ;
            }
            catch (Exception ex)
            {
            }
            

            // Loaded once for all reports, so names are resolved in memory instead of with one
            // lookup per technician.
            List<Tecnico> oTecnicos = oTecnicoNE.GetAll("");

            // A detached table used only as the schema of the returned rows. Every column except
            // IdObjeto holds text already formatted for display.
            DataTable dtpartes_diario_tecnicos_x = new DataTable();
            dtpartes_diario_tecnicos_x.Columns.Add("IdObjeto", typeof(int));
            dtpartes_diario_tecnicos_x.Columns.Add("FechaRegistro", typeof(string));
            dtpartes_diario_tecnicos_x.Columns.Add("Trabajadores", typeof(string));
            dtpartes_diario_tecnicos_x.Columns.Add("HorasTotales", typeof(string));
            dtpartes_diario_tecnicos_x.Columns.Add("Observaciones", typeof(string));
            dtpartes_diario_tecnicos_x.Columns.Add("FirmadoCliente", typeof(string));

            List<DataRow> result = new List<DataRow>();

            foreach (DataRow oParte in objRegistros)
            {
                DataRow dr = dtpartes_diario_tecnicos_x.NewRow();
                dr.SetField<int>("IdObjeto", oParte.Field<int>("IdObjeto"));
                dr.SetField<string>("FechaRegistro",oParte.Field<DateTime>("fechaRegistro").ToShortDateString2() );


                // Distinct technician ids on this report, so a technician who appears twice on one
                // report is counted once.
                var id_tecnicos = (from tn
                                   in dtParteDiarioAsistenciaTecnico.AsEnumerable()
                                   where tn.RowState != DataRowState.Deleted
                                   where tn.RowState != DataRowState.Detached
                                   where tn.Field<int>("IdObjParteDiarioAsistencia").Equals(oParte.Field<int>("IdObjeto"))
                                   select tn.Field<int>("IdObjTecnico")).Distinct().ToArray ();


                // Names come out in oTecnicos order, not id order. Ids with no matching Tecnico
                // are dropped, so the count added below counts the names found, not the ids.
                var nom = (from tt 
                           in oTecnicos
                           where id_tecnicos.Contains (tt.IdObjeto)
                           select tt.NombreApellido).ToArray ();

                string trabajadores = "";

                if (nom != null)
                {
                    trabajadores = string.Join(",", nom);

                    // The count prefix is added only when at least one name was found. Example:
                    // two matching technicians give "(2) " followed by their two names joined by a
                    // comma, and none gives "".
                    if ((trabajadores != null) && (trabajadores != ""))
                    {
                        trabajadores = "(" + nom.Length.ToString() + ") " + trabajadores;
                    }
                }                


                // Total time of every period of every technician on this report, for example
                // "3:45". See GetHorasTotales for how it is computed.
                String horatotalparte = GetHorasTotales(oParte.Field<int>("IdObjeto"));

                dr.SetField<string>("Trabajadores",trabajadores);
                dr.SetField<string>("HorasTotales",horatotalparte);
                dr.SetField<string>("Observaciones", oParte.Field<string>("observaciones"));
                
                // The report counts as signed when firma holds a value. Null or DBNull is shown as
                // "No".
                if ((oParte["firma"]==null)||(oParte["firma"] == System.DBNull.Value))
                {
                    dr.SetField<string>("FirmadoCliente", "No");
                }
                else
                {
                    dr.SetField<string>("FirmadoCliente", "Sí");
                }

                dtpartes_diario_tecnicos_x.Rows.Add(dr);
                // The row is added and then accepted, so each returned row is Unchanged and
                // attached to the schema table. The result holds these display rows, not the
                // source report rows.
                dr.AcceptChanges();
                result.Add(dr);
            }

            return result;
        }

        /// <summary>
        /// Builds one display row per technician on the report, with first start, last end,
        /// accumulated time and signature. The extra Periodos and Horarios columns exist only when
        /// usa_privolor is true.
        /// </summary>
        public List<DataRow> GetPartesTrabajoTecnicoDetalle(int pIdParteDiario, ref string pTiempoAcumulado, bool usa_privolor = false)
        {
            RefreshDataSource();

            // Technician rows of the report in table order, with no sort applied.
            List<DataRow> dtos = GetPartesDiarioTecnicos(pIdParteDiario);

            

            DataTable dtpartes_diario_tecnicos_horarios_x = new DataTable();
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("IdObjeto", typeof(int));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("Trabajador", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("HoraInicio", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("HoraFin", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("TiempoAcu", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("Firmado", typeof(string));
            if (usa_privolor)
            {
                dtpartes_diario_tecnicos_horarios_x.Columns.Add("Periodos", typeof(string));
                dtpartes_diario_tecnicos_horarios_x.Columns.Add("Horarios", typeof(string));
            }



            List<DataRow> result = new List<DataRow>();

            String TiempoAcumulado = "";

            //comprobaciones tiempo acumulado
            DateTime day = DateTime.Today;
            DateTime dayx = DateTime.Today;

            foreach (DataRow oParteTecnico in dtos)
            {
                DataRow dr = dtpartes_diario_tecnicos_horarios_x.NewRow();
                dr.SetField<int> ("IdObjeto", oParteTecnico.Field<int>("IdObjeto"));

                // Looked up per row through TecnicoNE.GetByID, unlike GetPartesTrabajo, which
                // loads every technician once.
                Tecnico oTecnico = oTecnicoNE.GetByID(oParteTecnico.Field<int>("IdObjTecnico").ToString());
                dr.SetField<string>("Trabajador", oTecnico.NombreApellido);

                // Earliest HoraInicio and latest HoraFin across this technician's periods on the
                // report. With no periods, both come back as DateTime.MinValue and are formatted
                // like any other value.
                DateTime hinicio = GetHoraInicio (pIdParteDiario, oParteTecnico.Field<int>("IdObjeto"));
                DateTime hfin = GetHoraFin(pIdParteDiario, oParteTecnico.Field<int>("IdObjeto"));

                dr.SetField<string>("HoraInicio", hinicio.ToHHMMString () + " hs");
                dr.SetField<string>("HoraFin", hfin.ToHHMMString () + " hs");

                try
                {
                    if (usa_privolor)
                    {
                        // An empty description list is replaced by a single space, so the column
                        // holds " " rather than "" when no period of this technician has a type.
                        string horarios = GetHorariosParte(pIdParteDiario, oParteTecnico.Field<int>("IdObjeto"));
                        if (horarios == "")
                        {
                            horarios = " ";
                        }
                        dr.SetField<string>("Horarios", horarios);
                    }

                    // The Periodos column exists only when usa_privolor is true. Otherwise
                    // SetField throws and the empty catch skips it, so the count is shown only in
                    // that mode.
                    int cantidad_periodos = GetPeriodosParte(pIdParteDiario, oParteTecnico.Field<int>("IdObjeto"));
                    dr.SetField<string>("Periodos", cantidad_periodos.ToString());
                }
                catch (Exception ex)
                { 
                }
                

                // Empty when the technician row has no periods, and "00:00" is written in that
                // case.
                String dtiempoacu = GetTiempoAcumuladoTecnicoHorario(oParteTecnico.Field<int>("IdObjeto"));
                if (dtiempoacu != "")
                {
                    dr.SetField<string>("TiempoAcu", dtiempoacu);
                }
                else
                {
                    dr.SetField<string>("TiempoAcu", "00:00");
                }


                if ((oParteTecnico["firma"]==null) || (oParteTecnico["firma"] == System.DBNull.Value))
                {
                    dr.SetField<string>("Firmado", "No");
                }
                else
                {
                    dr.SetField<string>("Firmado", "Sí");
                }

                dtpartes_diario_tecnicos_horarios_x.Rows.Add(dr);
                dr.AcceptChanges();
                result.Add(dr);

                TiempoAcumulado = dtiempoacu;

            }

            pTiempoAcumulado = TiempoAcumulado;

            // The caller receives the report-wide total over every technician's periods, which
            // replaces the last technician's figure assigned just above. It is "" when the report
            // has no periods.
            pTiempoAcumulado = GetTiempoAcumuladoParteAsistencia(pIdParteDiario);

            return result;
            
        }

        

        /// <summary>
        /// Returns the comma-separated descriptions of the period types used by one technician row.
        /// The query walks the type table and tests membership, so each type appears once and in
        /// type-table order, not period order. Periods whose IdObjTipoHorario is DBNull are left
        /// out. Example: three periods with types 4, 4 and 9 give two descriptions.
        /// </summary>
        public string GetHorariosParte (int pIdParteAsistencia,int pIdParteTecnico)
        {
            try
            {
                RefreshDataSource();

                List<DataRow> oHorarios = GetHorariosTecnicos(pIdParteAsistencia, pIdParteTecnico);


                var id_tipos_horarios = (from oH
                                   in oHorarios
                                   where (oH["IdObjTipoHorario"] != System.DBNull.Value)
                                   select oH.Field<int>("IdObjTipoHorario")).ToArray();

                DataTable dtTipoHorarios = oTipoHorarioNE.GetDataTable();


                List<String> horarios = (from ht
                in dtTipoHorarios.AsEnumerable()

                                         where ht.RowState != DataRowState.Deleted
                                         where ht.RowState != DataRowState.Detached

                                         where id_tipos_horarios.Contains (ht.Field<int>("IdObjeto"))

                select ht.Field<string>("Descripcion")).ToList () ;


                return string.Join(",", horarios.ToArray());

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Number of periods of the technician row, untyped ones included, and 0 when it has none.
        /// </summary>
        public int GetPeriodosParte(int pIdParteAsistencia, int pIdParteTecnico)
        {
            try
            {
                List<DataRow> oHorarios = GetHorariosTecnicos(pIdParteAsistencia, pIdParteTecnico);

                if (oHorarios != null)
                {
                    int cantidad_periodos = oHorarios.Count();
                    return cantidad_periodos;
                }

                return 0;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Min is called only when there is at least one period, because Min on an empty sequence
        /// throws InvalidOperationException. Otherwise DateTime.MinValue is returned.
        /// </summary>
        public DateTime GetHoraInicio (int pIdParteAsistencia,int pIdParteTecnico)
        {
            try
            {
                RefreshDataSource();
                DateTime res = DateTime.MinValue;

                List<DataRow> oHorarios = GetHorariosTecnicos(pIdParteAsistencia, pIdParteTecnico);

                if (oHorarios.Count > 0)
                {
                    DateTime fhora = (from hh in oHorarios.AsEnumerable()
                                      where hh.RowState != DataRowState.Deleted
                                      where hh.RowState != DataRowState.Detached
                                      select hh.Field<DateTime>("HoraInicio")).Min();

                    res = fhora;
                }

                return res;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern with the Max of HoraFin, so an empty set also yields DateTime.MinValue.
        /// </summary>
        public DateTime GetHoraFin(int pIdParteAsistencia, int pIdParteTecnico)
        {
            try
            {
                RefreshDataSource();
                DateTime res = DateTime.MinValue;

                List<DataRow> oHorarios = GetHorariosTecnicos(pIdParteAsistencia, pIdParteTecnico);

                if(oHorarios.Count>0)
                {
                    DateTime fhora = (from hh in oHorarios.AsEnumerable()
                                      where hh.RowState != DataRowState.Deleted
                                      where hh.RowState != DataRowState.Detached
                                    select hh.Field<DateTime>("HoraFin")).Max();

                    res = fhora;
                }

                return res;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sums the durations in hours of all periods of all technician rows on the report. It adds
        /// the sum to today's date and subtracts today again to get a TimeSpan, then formats the
        /// whole hours (with a group separator from 1,000) and the minutes part. Example:
        /// 08:00–10:30 plus 11:00–12:15 is 2.5 + 1.25 = 3.75 h, shown as "3:45". A total of 27.5 h
        /// shows "27:30", and no periods give "0:00".
        /// </summary>
        public string GetHorasTotales(int pIdParteAsistencia)
        {
            try
            {
                RefreshDataSource();
                string res = "";

                DateTime day = DateTime.Today;
                DateTime dayx = DateTime.Today;

                double horas_totales = 0;

                List<DataRow> oHorarios = GetHorariosTecnicos(pIdParteAsistencia);

                foreach (DataRow oH in oHorarios)
                {
                    DateTime hinicio = oH.Field<DateTime> ("HoraInicio");
                    DateTime hfin = oH.Field<DateTime>("HoraFin"); ;
                    double tiempo = (hfin - hinicio).TotalHours;
                    horas_totales = horas_totales + tiempo;
                }


                dayx = dayx.AddHours(horas_totales);

                TimeSpan ts = dayx - day;
                res = String.Format("{0:#,##0}:{1:mm}", Math.Truncate(ts.TotalHours), ts);

                return res;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When pIdParteTecnico is 0, every technician row of the report is used. Otherwise only
        /// the row with that IdObjeto is used, and only if it belongs to pIdParteAsistencia.
        /// Periods are grouped by technician row in ascending IdObjeto, and within a group they are
        /// ordered by the period's IdObjeto, not by start time.
        /// </summary>
        public List<DataRow> GetHorariosTecnicos(int pIdParteAsistencia,int pIdParteTecnico = 0)
        {
            try
            {
                RefreshDataSource();

                List<DataRow> result = new List<DataRow>();

                List<DataRow> dtos = new List<DataRow>();

                if (pIdParteTecnico!=0)
                {
                    dtos = (from pt
                            in this.dtParteDiarioAsistenciaTecnico.AsEnumerable()
                                .Where(x => x.RowState != DataRowState.Deleted)
                                .Where(x => x.RowState != DataRowState.Detached)
                            where pt.Field<int>("IdObjParteDiarioAsistencia").Equals(pIdParteAsistencia) && pt.Field<int>("IdObjeto").Equals(pIdParteTecnico)
                            select pt).OrderBy(pt => pt.Field<int>("IdObjeto")).ToList();
                }
                else
                {
                    dtos = (from pt
                            in this.dtParteDiarioAsistenciaTecnico.AsEnumerable()
                                .Where(x => x.RowState != DataRowState.Deleted)
                                .Where(x => x.RowState != DataRowState.Detached)
                            where pt.Field<int>("IdObjParteDiarioAsistencia").Equals(pIdParteAsistencia)
                            select pt).OrderBy(pt => pt.Field<int>("IdObjeto")).ToList();
                }




                // Periods are appended one technician row at a time, so the result keeps the
                // grouping and order chosen above.
                foreach (DataRow drParteTecnico in dtos)
                {
                    int idParteTecnico = drParteTecnico.Field<int>("IdObjeto");

                    List<DataRow> dtots = (from pt
                        in this.dtParteDiarioAsistenciaTecnicoHorario.AsEnumerable()
                            .Where(x => x.RowState != DataRowState.Deleted)
                            .Where(x => x.RowState != DataRowState.Detached)
                                           

                                           where pt.Field<int>("IdObjParteDiarioAsistenciaTecnico").Equals(idParteTecnico)
                                           select pt).OrderBy(pt => pt.Field<int>("IdObjeto")).ToList();

                    result.AddRange(dtots);

                }

                
                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Display rows for one technician's periods. Horarios is filled only in usa_privolor mode,
        /// and only when the period has a type.
        /// </summary>
        public List<DataRow> GetPartesTrabajoTecnicoHorario(int pIdParteDiarioTecnico,ref string pTiempoAcumulado, bool usa_privolor = false)
        {
            RefreshDataSource();

            // Periods come ordered by HoraInicio (see GetPartesDiarioTecnicosHorarios), so the
            // display rows are chronological.
            List<DataRow> dtos = GetPartesDiarioTecnicosHorarios(pIdParteDiarioTecnico);
                        

            DataTable dtpartes_diario_tecnicos_horarios_x = new DataTable();
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("IdObjeto", typeof(int));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("HoraInicio", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("HoraFin", typeof(string));
            dtpartes_diario_tecnicos_horarios_x.Columns.Add("TiempoAcumulado", typeof(string));
            if (usa_privolor)
            {
                dtpartes_diario_tecnicos_horarios_x.Columns.Add("Horarios", typeof(string));
            }

            
            String TiempoAcumulado = "";            

            DateTime day = DateTime.Today;
            DateTime dayx = DateTime.Today;

            List<DataRow> result = new List<DataRow>();

            foreach(DataRow oParteDiario in dtos)
            {
                //comprobaciones tiempo acumulado
                DateTime day1 = DateTime.Today;
                DateTime dayx1 = DateTime.Today;


                DataRow dr= dtpartes_diario_tecnicos_horarios_x.NewRow();
                dr.SetField<int>("IdObjeto", oParteDiario.Field<int>("IdObjeto"));
                DateTime horaInicio = oParteDiario.Field<DateTime>("horaInicio");
                DateTime horaFin = oParteDiario.Field<DateTime>("horaFin");
                dr.SetField<string>("HoraInicio", horaInicio.ToHHMMString () ) ;
                dr.SetField<string>("HoraFin", horaFin.ToHHMMString ());


                double totaltiempo = (horaFin - horaInicio).TotalHours;
                // dayx is never reset inside the loop, so it adds up every period. After the last
                // pass, TiempoAcumulado holds the sum handed back through pTiempoAcumulado. It
                // stays "" when there are no periods.
                dayx = dayx.AddHours(totaltiempo);
                TimeSpan ts = dayx - day;
                TiempoAcumulado = String.Format("{0:#,##0}:{1:mm}", Math.Truncate(ts.TotalHours), ts);
                

                // dayx1 is reset to today on each pass, so the row's TiempoAcumulado column shows
                // only this period's own duration. Example: periods of 1.5 h and 0.75 h give rows
                // "1:30" and "0:45", while pTiempoAcumulado ends as "2:15".
                double totaltiempo1 = (horaFin - horaInicio).TotalHours;
                dayx1 = dayx1.AddHours(totaltiempo1);
                TimeSpan tsb1 = dayx1 - day1;
                string TiempoAcumuladoCal = String.Format("{0:#,##0}:{1:mm}", Math.Truncate(tsb1.TotalHours), tsb1);
                dr.SetField<string>("TiempoAcumulado", TiempoAcumuladoCal);

                if (usa_privolor)
                {
                    // Untyped periods leave Horarios as DBNull. Each typed period triggers its own
                    // TipoHorarioNE.GetByID lookup.
                    if (oParteDiario["IdObjTipoHorario"] != System.DBNull.Value)
                    {
                        int id_tipo_horario = oParteDiario.Field<int>("IdObjTipoHorario");
                        TipoHorario oTipoHorario = oTipoHorarioNE.GetByID(id_tipo_horario.ToString ());
                        string horario_txt = oTipoHorario.Descripcion;
                        dr.SetField<string>("Horarios", horario_txt);
                    }
                }
                

                dtpartes_diario_tecnicos_horarios_x.Rows.Add(dr);
                dr.AcceptChanges();
                result.Add(dr);
            }


            pTiempoAcumulado = TiempoAcumulado;

            return result;
            
        }

        /// <summary>
        /// Sums the durations of one technician row's periods, formatted as in GetHorasTotales.
        /// Only the value after the last period is kept. It returns "" when there are no periods
        /// and also when any exception occurs.
        /// </summary>
        public string GetTiempoAcumuladoTecnicoHorario(int pIdParteDiarioTecnico)
        {
            try
            {
                RefreshDataSource();
                List<DataRow> dtos = GetPartesDiarioTecnicosHorarios(pIdParteDiarioTecnico);

                string TiempoAcumulado = "";

                DateTime day = DateTime.Today;
                DateTime dayx = DateTime.Today;
                
                foreach (DataRow oParteDiario in dtos)
                {

                    DateTime horaInicio = oParteDiario.Field<DateTime>("horaInicio");
                    DateTime horaFin = oParteDiario.Field<DateTime>("horaFin");


                    

                    double totaltiempo = (horaFin - horaInicio).TotalHours;
                    dayx = dayx.AddHours(totaltiempo);
                    TimeSpan ts = dayx - day;
                    string TiempoAcumuladoCal = String.Format("{0:#,##0}:{1:mm}", Math.Truncate(ts.TotalHours), ts);


                    TiempoAcumulado = TiempoAcumuladoCal;
                }

                return TiempoAcumulado;

            }
            catch (Exception ex)
            {
                return "";
            }
           
        }

        /// <summary>
        /// Accumulates over every period of every technician row on the report, using
        /// GetPartesDiarioTecnicos and then GetPartesDiarioTecnicosHorarios for each row. It covers
        /// the same periods as GetHorasTotales, but yields "" instead of "0:00" when there are
        /// none, and "" when an exception occurs.
        /// </summary>
        public string GetTiempoAcumuladoParteAsistencia(int pIdParteDiario)
        {
            try
            {
                RefreshDataSource();
                List<DataRow> dtos = GetPartesDiarioTecnicos(pIdParteDiario);

                DateTime day = DateTime.Today;
                DateTime dayx = DateTime.Today;

                string TiempoAcumulado = "";


                foreach (DataRow oParteDiario in dtos)
                {
                    List<DataRow> dtots = GetPartesDiarioTecnicosHorarios(oParteDiario.Field<int>("IdObjeto"));


                    foreach (DataRow drParteTecnicoHorario in dtots)
                    {

                        DateTime horaInicio = drParteTecnicoHorario.Field<DateTime>("horaInicio");
                        DateTime horaFin = drParteTecnicoHorario.Field<DateTime>("horaFin");

                        double totaltiempo = (horaFin - horaInicio).TotalHours;
                        dayx = dayx.AddHours(totaltiempo);
                        TimeSpan ts = dayx - day;
                        string TiempoAcumuladoCal = String.Format("{0:#,##0}:{1:mm}", Math.Truncate(ts.TotalHours), ts);


                        TiempoAcumulado = TiempoAcumuladoCal;
                    }

                    
                }


                return TiempoAcumulado;
            }
            catch (Exception ex)
            {
                return "";
            }

        }

        /// <summary>
        /// The row has the report table's schema and defaults but is not yet in the table, so pass
        /// it to AddRow to insert it. AddRow does not refresh and adds to whatever table the field
        /// holds at that moment. If another method of this class runs in between and GetDataTable
        /// returns a different table, Rows.Add rejects the row because it belongs to another table.
        /// </summary>
        public DataRow NewRow()
        {
            RefreshDataSource();
            DataRow drVacia = this.dtParteDiarioAsistencia.NewRow();
            return drVacia;
        }

        public void AddRow(DataRow dr)
        {
            this.dtParteDiarioAsistencia.Rows.Add(dr);
        }

        /// <summary>
        /// Looks up a row by primary key and returns null when the key is absent. Rows.Contains and
        /// Find need the table to have a primary key and throw MissingPrimaryKeyException without
        /// one. The three lookups below follow the same pattern on their own tables.
        /// </summary>
        public DataRow GetParteDiario(int ID)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistencia.Rows.Contains(ID))
                {
                    drSalida = dtParteDiarioAsistencia.Rows.Find(ID);
                }
                return drSalida;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public DataRow GetParteDiarioTecnico(int ID)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistenciaTecnico.Rows.Contains(ID))
                {
                    drSalida = dtParteDiarioAsistenciaTecnico.Rows.Find(ID);
                }
                return drSalida;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public DataRow GetParteDiarioMaterial(int ID)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistenciaMaterial.Rows.Contains(ID))
                {
                    drSalida = dtParteDiarioAsistenciaMaterial.Rows.Find(ID);
                }
                return drSalida;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public DataRow GetParteDiarioTecnicoHorario(int ID)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistenciaTecnicoHorario.Rows.Contains(ID))
                {
                    drSalida = dtParteDiarioAsistenciaTecnicoHorario.Rows.Find(ID);
                }
                return drSalida;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Deletes a report and everything under it, in this order: each technician row's periods
        /// with their linked time-record details, then the technician row, then the report's
        /// materials, and the report row last. It returns true even when ID is not found, in which
        /// case nothing is touched.
        /// </summary>
        public bool EliminarParteDiario(int ID)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistencia.Rows.Contains(ID))
                {


                    //eliminar tecnicos
                    var result = this.dtParteDiarioAsistenciaTecnico.Select()
                      .AsEnumerable()
                      .Where(x => x.RowState != DataRowState.Deleted)
                      .Where(x => x.RowState != DataRowState.Detached)
                      .Where(x => x.Field<int>("IdObjParteDiarioAsistencia").Equals(ID))
                      .ToList();

                    foreach(DataRow drParteTecnico in result)
                    {
                        // eliminar tiempos por técnicos
                        var resulttecnico = this.dtParteDiarioAsistenciaTecnicoHorario.Select()
                                .AsEnumerable()
                                .Where(x => x.RowState != DataRowState.Deleted)
                                .Where(x => x.RowState != DataRowState.Detached)
                                .Where(x => x.Field<int>("IdObjParteDiarioAsistenciaTecnico").Equals(drParteTecnico.Field<int>("IdObjeto")))
                                .ToList();

                        foreach (DataRow drPartetecnicoHorario in resulttecnico)
                        {
                            // For a row not in the Added state, a new Guid goes into id_sincro
                            // when that column exists, and AcceptChanges commits it. After Delete,
                            // the row's Original version then carries the new id_sincro. An Added
                            // row skips this, because Delete on an Added row removes it from the
                            // table outright.
                            if (drPartetecnicoHorario.RowState != DataRowState.Added)
                            {
                                if (this.dtParteDiarioAsistenciaTecnicoHorario.Columns.Contains("id_sincro"))
                                    drPartetecnicoHorario["id_sincro"] = Guid.NewGuid();

                                drPartetecnicoHorario.AcceptChanges();

                            }

                            // The id is read before Delete, because reading a field from the
                            // current version of a Deleted row throws
                            // DeletedRowInaccessibleException.
                            int id_parte_tecnico_horario = drPartetecnicoHorario.Field<int>("IdObjeto");


                            drPartetecnicoHorario.Delete();

                            // The linked time-record details are found by the period id, with the
                            // same fixed arguments used in the other delete methods, and each one
                            // is removed through QuitarDetalle.
                            List<int> ids_registros = this.oRegistroTiempoTrabajoNE.GetIdsDetalleRegistroTiempo(id_parte_tecnico_horario, 2, 0);
                            foreach (int id_registro_tiempo in ids_registros)
                                this.oRegistroTiempoTrabajoNE.QuitarDetalle(id_registro_tiempo);
                        }

                        if (drParteTecnico.RowState != DataRowState.Added)
                        {
                            if (this.dtParteDiarioAsistenciaTecnico.Columns.Contains("id_sincro"))
                                drParteTecnico["id_sincro"] = Guid.NewGuid();

                            drParteTecnico.AcceptChanges();

                        }

                        drParteTecnico.Delete();
                    }



                    // Material rows are collected only after every technician row of the report
                    // has been marked. Each one not in the Added state gets AcceptChanges before
                    // Delete, as above.
                    var resultmateriales = this.dtParteDiarioAsistenciaMaterial.Select()
                              .AsEnumerable()
                              .Where(x => x.RowState != DataRowState.Deleted)
                              .Where(x => x.RowState != DataRowState.Detached)
                              .Where(x => x.Field<int>("IdObjParteDiarioAsistencia").Equals(ID))
                              .ToList();


                    foreach (DataRow drParteMaterial in resultmateriales)
                    {
                        if (drParteMaterial.RowState != DataRowState.Added)
                        {
                            if (this.dtParteDiarioAsistenciaTecnico.Columns.Contains("id_sincro"))
                                drParteMaterial["id_sincro"] = Guid.NewGuid();

                            drParteMaterial.AcceptChanges();

                        }

                        drParteMaterial.Delete();
                    }
                    
                    // The report row is fetched by key only after all its children are marked, so
                    // it is deleted last.
                    drSalida = dtParteDiarioAsistencia.Rows.Find(ID);

                    if (drSalida.RowState != DataRowState.Added)
                    {
                        if (this.dtParteDiarioAsistencia.Columns.Contains("id_sincro"))
                            drSalida["id_sincro"] = Guid.NewGuid();

                        drSalida.AcceptChanges();
                    }

                    drSalida.Delete();
                }


                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Deletes the periods of one technician row, with their time-record details as in
        /// EliminarParteDiario, and then the technician row itself if it exists. The periods are
        /// removed even when no technician row has that id. The method returns true whenever it
        /// does not throw.
        /// </summary>
        public bool EliminarParteDiarioTecnico(int pIdParteDiarioTecnico)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;

                var result = this.dtParteDiarioAsistenciaTecnicoHorario.Select()
                    .AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(x => x.Field<int>("IdObjParteDiarioAsistenciaTecnico").Equals(pIdParteDiarioTecnico))
                    .ToList();


                
                foreach (DataRow drPartetecnicoHorario in result)
                {
                    if (drPartetecnicoHorario.RowState != DataRowState.Added)
                    {
                        if (this.dtParteDiarioAsistenciaTecnicoHorario.Columns.Contains("id_sincro"))
                            drPartetecnicoHorario["id_sincro"] = Guid.NewGuid();

                        drPartetecnicoHorario.AcceptChanges();

                    }

                    int id_parte_tecnico_horario = drPartetecnicoHorario.Field<int>("IdObjeto");


                    drPartetecnicoHorario.Delete();

                    List<int> ids_registros = this.oRegistroTiempoTrabajoNE.GetIdsDetalleRegistroTiempo(id_parte_tecnico_horario, 2, 0);
                    foreach (int id_registro_tiempo in ids_registros)
                        this.oRegistroTiempoTrabajoNE.QuitarDetalle(id_registro_tiempo);
                }


                if (dtParteDiarioAsistenciaTecnico.Rows.Contains(pIdParteDiarioTecnico))
                {
                    drSalida = dtParteDiarioAsistenciaTecnico.Rows.Find(pIdParteDiarioTecnico);

                    if (drSalida.RowState != DataRowState.Added)
                    {
                        if (this.dtParteDiarioAsistenciaTecnico.Columns.Contains("id_sincro"))
                            drSalida["id_sincro"] = Guid.NewGuid();

                        drSalida.AcceptChanges();

                    }

                    drSalida.Delete();
                }


                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Deletes a single period by key and then its linked time-record details. There is no
        /// id_sincro stamp or AcceptChanges here, so a row not in the Added state goes straight to
        /// Deleted with its loaded original values. The details use the parameter id, so nothing is
        /// read from the deleted row. Nothing happens for an unknown id.
        /// </summary>
        public bool EliminarParteDiarioTecnicoHorario(int pIdParteDiarioTecnicoHorario)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistenciaTecnicoHorario.Rows.Contains(pIdParteDiarioTecnicoHorario))
                {
                    drSalida = dtParteDiarioAsistenciaTecnicoHorario.Rows.Find(pIdParteDiarioTecnicoHorario);

                    drSalida.Delete();

                    List<int> ids_registros = this.oRegistroTiempoTrabajoNE.GetIdsDetalleRegistroTiempo(pIdParteDiarioTecnicoHorario,2,0);
                    foreach (int id_registro_tiempo in ids_registros)
                        this.oRegistroTiempoTrabajoNE.QuitarDetalle(id_registro_tiempo);

                }


                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Deletes one material row by key, with the id_sincro stamp and AcceptChanges step for
        /// rows not in the Added state. An unknown id changes nothing and still returns true.
        /// </summary>
        public bool EliminarParteDiarioMaterial(int pIdParteDiarioMaterial)
        {
            try
            {
                RefreshDataSource();
                DataRow drSalida = null;
                if (dtParteDiarioAsistenciaMaterial.Rows.Contains(pIdParteDiarioMaterial))
                {
                    drSalida = dtParteDiarioAsistenciaMaterial.Rows.Find(pIdParteDiarioMaterial);


                    if (drSalida.RowState != DataRowState.Added)
                    {
                        if (this.dtParteDiarioAsistenciaMaterial.Columns.Contains("id_sincro"))
                            drSalida["id_sincro"] = Guid.NewGuid();

                        drSalida.AcceptChanges();

                    }

                    drSalida.Delete();
                }


                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Stops at the first technician row that has at least one period. A report with no
        /// technician rows gives false.
        /// </summary>
        public bool TieneHorariosParte(int pIdParteDiario)
        {
            RefreshDataSource();

            List<DataRow> dtos = GetPartesDiarioTecnicos(pIdParteDiario);

            foreach (DataRow oParteDiario in dtos)
            {
                List<DataRow> horarios = GetPartesDiarioTecnicosHorarios (oParteDiario.Field<int>("IdObjeto"));
                if (horarios.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Live technician rows of the report from the current table, in table order.
        /// </summary>
        public List<DataRow> GetPartesDiarioTecnicos (int pIdParteDiario)
        {
            RefreshDataSource();

            List<DataRow> dtos = this.dtParteDiarioAsistenciaTecnico.Select()
                 .AsEnumerable()
                 .Where(x => x.RowState != DataRowState.Deleted)
                 .Where(x => x.RowState != DataRowState.Detached)
                 .Where(x => x.Field<int>("IdObjParteDiarioAsistencia").Equals(pIdParteDiario))
                 .ToList();

            return dtos;

        }

        /// <summary>
        /// Periods of one technician row ordered by HoraInicio. GetHorariosTecnicos orders by
        /// IdObjeto instead, so the two can list the same periods differently.
        /// </summary>
        public List<DataRow> GetPartesDiarioTecnicosHorarios(int pIdParteDiarioTecnico)
        {
            RefreshDataSource();

            List<DataRow> dtos = this.dtParteDiarioAsistenciaTecnicoHorario.Select()
                .AsEnumerable()
                .Where(x => x.RowState != DataRowState.Deleted)
                .Where(x => x.RowState != DataRowState.Detached)
                .Where(x => x.Field<int>("IdObjParteDiarioAsistenciaTecnico").Equals(pIdParteDiarioTecnico))
                .OrderBy (x=> x.Field<DateTime>("HoraInicio"))
                .ToList();


            return dtos;
        }

        /// <summary>
        /// Live material rows of the report from the current table, in table order.
        /// </summary>
        public List<DataRow> GetPartesDiarioMateriales(int pIdParteDiario)
        {
            RefreshDataSource();

            List<DataRow> dtos = this.dtParteDiarioAsistenciaMaterial.Select()
                 .AsEnumerable()
                 .Where(x => x.RowState != DataRowState.Deleted)
                 .Where(x => x.RowState != DataRowState.Detached)
                 .Where(x => x.Field<int>("IdObjParteDiarioAsistencia").Equals(pIdParteDiario))
                 .ToList();

            return dtos;

        }

        
        /// <summary>
        /// Checks whether the interval pInicio to pFin may be saved as a period for technician
        /// pIdTecnico. A start after the end fails at once and sets mensaje, while an equal start
        /// and end pass this check. Otherwise the candidate is compared with that technician's
        /// periods on every report. The period whose IdObjeto is pIdHorario is excluded, so an
        /// edited period is not compared with itself. mensaje and mensaje_trabajo are written only
        /// on failure and keep the caller's values on success.
        /// </summary>
        public bool ValidarPeriodo (int pIdParteDiarioTecnico, DateTime pInicio, DateTime pFin,int pIdHorario,int pIdTecnico,ref string mensaje,ref string mensaje_trabajo)
		{
			try
			{
                string mensaje_trabajo_aux = "";
                RefreshDataSource();
				
                bool valido = true;

                if (pInicio > pFin)
                {
                    mensaje = "La hora de inicio no puede ser superior a la hora de fin";
                    return false;
                }


                // All periods except the one being edited. The join below keeps those whose
                // technician row has IdObjTecnico equal to pIdTecnico, so the check spans every
                // report of that technician.
                List<DataRow> dtHorarios_old = this.dtParteDiarioAsistenciaTecnicoHorario.Select()
                     .AsEnumerable()
                     .Where(x => x.RowState != DataRowState.Deleted)
                     .Where(x => x.RowState != DataRowState.Detached)
                     .Where(x => x.Field<int>("IdObjeto") != pIdHorario).ToList();


                List<DataRow> dtHorarios = (from pt
                              in dtHorarios_old.AsEnumerable()
                              join tn
                              in dtParteDiarioAsistenciaTecnico.AsEnumerable()
                                .Where(x => x.RowState != DataRowState.Deleted)
                                .Where(x => x.RowState != DataRowState.Detached)
                              on pt.Field<int>("IdObjParteDiarioAsistenciaTecnico")
                              equals tn.Field<int>("IdObjeto")
                              where tn.Field<int>("IdObjTecnico").Equals(pIdTecnico)
                              select pt).ToList();


                var result = (from a in dtHorarios
                                where a.RowState != DataRowState.Deleted
                                where a.RowState != DataRowState.Detached
                                orderby a.Field<DateTime>("horaInicio")
                              select a).ToList();

                // Job codes already written into the message. Each code is listed once, even when
                // several of the tests below match the same period.
                Dictionary<string, int> lDoc = new Dictionary<string, int>();
                foreach (DataRow drHorariotecnico_parte in result)
                {
                    DateTime finicio_periodo = drHorariotecnico_parte.Field<DateTime>("HoraInicio");
                    DateTime ffin_periodo = drHorariotecnico_parte.Field<DateTime>("HoraFin");


                    int idParteTecnico = drHorariotecnico_parte.Field<int>("IdObjParteDiarioAsistenciaTecnico");
                    // Finds the conflicting period's report, then that report's linked document
                    // code and type. These are used only to build mensaje_trabajo.
                    int idParte = (from pt
                                   in this.dtParteDiarioAsistenciaTecnico.AsEnumerable()
                                       .Where(x => x.RowState != DataRowState.Deleted)
                                       .Where(x => x.RowState != DataRowState.Detached)
                                   where pt.Field<int>("IdObjeto").Equals(idParteTecnico)
                                   select pt.Field<int>("idObjParteDiarioAsistencia")).FirstOrDefault();

                    string idTrabajo = (from pt
                                        in this.dtParteDiarioAsistencia.AsEnumerable()
                                        .Where(x => x.RowState != DataRowState.Deleted)
                                        .Where(x => x.RowState != DataRowState.Detached)
                                        where pt.Field<int>("IdObjeto").Equals(idParte)
                                        select pt.Field<string>("codigoDocumentoVinculado")).FirstOrDefault();

                    int sIdTrabajo = (from pt
                                        in this.dtParteDiarioAsistencia.AsEnumerable()
                                      .Where(x => x.RowState != DataRowState.Deleted)
                                      .Where(x => x.RowState != DataRowState.Detached)
                                        where pt.Field<int>("IdObjeto").Equals(idParte)
                                      select pt.Field<int>("IdObjTipoDocumentoVinculado")).FirstOrDefault();


                    // The first test catches a candidate strictly inside an existing period.
                    // Together the four tests reject any overlap but allow periods that only
                    // touch, and they compare the whole DateTime, date included. Example: against
                    // an existing 08:00–10:00 period, a candidate of 09:00–11:00 fails the second
                    // test. A candidate of 10:00–11:00 passes all four, because 10:00 is not
                    // strictly inside 08:00–10:00 and neither of its ends equals the matching
                    // existing end.
                    if ((pInicio > finicio_periodo && pFin < ffin_periodo))
                    {                        
                        if (!lDoc.ContainsKey(idTrabajo))
                        {
                            // Document types 100, 101, 102, 105 and 107 add a line with the label
                            // in their case. Any other type adds no line, but its code is still
                            // recorded in lDoc.
                            switch (sIdTrabajo)
                            {
                                case 100:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Preventivo: " + idTrabajo.ToString();
                                    break;
                                case 101:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Acción correctiva: " + idTrabajo.ToString();
                                    break;
                                case 102:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Instalación: " + idTrabajo.ToString();
                                    break;
                                case 105:                                    
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Recogida: " + idTrabajo.ToString();
                                    break;
                                case 107:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Entrega: " + idTrabajo.ToString();
                                    break;
                            }

                            lDoc.Add(idTrabajo, 1);

                        }

                        valido = false;
                    }
                    


                    // The second test catches a partial overlap: the candidate's start or end lies
                    // strictly inside an existing period.
                    if ((pInicio > finicio_periodo && pInicio < ffin_periodo) || (pFin > finicio_periodo && pFin < ffin_periodo))
                    {
                        if (!lDoc.ContainsKey(idTrabajo))
                        {
                            switch (sIdTrabajo)
                            {
                                case 100:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Preventivo: " + idTrabajo.ToString();
                                    break;
                                case 101:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Acción correctiva: " + idTrabajo.ToString();
                                    break;
                                case 102:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Instalación: " + idTrabajo.ToString();
                                    break;
                                case 105:                                    
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Recogida: " + idTrabajo.ToString();
                                    break;
                                case 107:
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Entrega: " + idTrabajo.ToString();
                                    break;
                            }

                            lDoc.Add(idTrabajo, 1);

                        }

                        valido = false;
                    }

                    // The third test catches a shared start or a shared end, which the strict
                    // comparisons miss. An identical period is caught here.
                    if ((pInicio == finicio_periodo || pFin == ffin_periodo))
                    {
                        if (!lDoc.ContainsKey(idTrabajo))
                        {
                            switch (sIdTrabajo)
                            {
                                case 100:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Preventivo: " + idTrabajo.ToString();
                                    break;
                                case 101:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Acción correctiva: " + idTrabajo.ToString();
                                    break;
                                case 102:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Instalación: " + idTrabajo.ToString();
                                    break;
                                case 105:                                  
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Recogida: " + idTrabajo.ToString();
                                    break;
                                case 107:
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Entrega: " + idTrabajo.ToString();
                                    break;
                            }

                            lDoc.Add(idTrabajo, 1);

                        }

                        valido = false;
                    }

                    // The fourth test catches an existing period lying strictly inside the
                    // candidate.
                    if ((finicio_periodo > pInicio && ffin_periodo < pFin))
                    {
                        if (!lDoc.ContainsKey(idTrabajo))
                        {
                            switch (sIdTrabajo)
                            {
                                case 100:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Preventivo: " + idTrabajo.ToString();
                                    break;
                                case 101:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Acción correctiva: " + idTrabajo.ToString();
                                    break;
                                case 102:
                                    mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Instalación: " + idTrabajo.ToString();
                                    break;
                                case 105:                                   
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Recogida: " + idTrabajo.ToString();
                                    break;
                                case 107:
                                        mensaje_trabajo_aux = mensaje_trabajo_aux + Environment.NewLine + "- Entrega: " + idTrabajo.ToString();
                                    break;
                            }

                            lDoc.Add(idTrabajo, 1);

                        }
                        valido = false;
                    }

                    // The loop stops at the first conflicting period in start order, so
                    // mensaje_trabajo names at most the document of that one period.
                    if (!valido)
                    {
                        break;
                    }


                }


                // On failure, the job list gets a leading line break when it is not empty, and
                // mensaje receives the fixed overlap text.
                if (valido == false)
                {
                    mensaje_trabajo = mensaje_trabajo_aux;

                    if (mensaje_trabajo != "")
                    {
                        mensaje_trabajo = Environment.NewLine + mensaje_trabajo;
                    }

                    mensaje = "El periodo especificado no es valido porque se superpone con otros horarios del técnico";
                }


				return valido;			
			}
			catch ( System.Exception ex)
			{
				throw ex;
			}
		}
    }


}
