/*
 * Keeps service records in an in-memory DataSet table and links them, through a separate
 * service-work table, to revisions, pickups, deliveries and workshop jobs identified by an
 * activity code. The lookups first collect service ids from the work rows that match a code and
 * work type, then filter this instance's service table by centre. GetActividad goes the other way,
 * from a service to the first matching activity row of the right table. The generators create a
 * service row with a negative local id and a yearly series code from GenerarCodigoSiguiente, add
 * it, link it through CrearServicioTrabajo, and create or extend a pickup on the way. One static
 * lock serialises all of these writers, and because C# locks are re-entrant, their nested calls on
 * the same thread do not block.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Datos;
using Entidades;

namespace Negocio
{
    using static GestorArchivos;
    /*
     * Esta es la clase General de contacto con las bases de datos
     */
    public class ServicioNE : BaseNegocio.BaseNE<Entidades.Servicio>
    {

        /// <summary>
        /// Static, so one monitor is shared by every ServicioNE instance. The generators build a
        /// second ServicioNE and still hold this same lock while it re-enters
        /// GenerarCodigoSiguiente and CrearServicioTrabajo on the same thread.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// These values are stored as IdTipoTrabajo in service-work rows. GetActividad maps its own
        /// codes 2, 3 and 4 onto Recogida (6), Entrega (8) and TrabajoTaller (7); code 1 passes
        /// through unchanged and equals Revisión.
        /// </summary>
        public enum eTipoServicio
        {
            Centro_NA = 0,
            Revisión = 1,
            Correctivo = 2,
            NA_Texto_Libre = 3,
            Instalación = 4,
            Avisos = 5,
            Recogida = 6,
            TrabajoTaller=7,
            Entrega=8
        }
        /// <summary>
        /// The service table is loaded once in the constructor and is null when ArchivoDat.Ds was
        /// null at that moment. The lookups and GenerarCodigoSiguiente read it directly, so they
        /// need an instance built after the DataSet was loaded.
        /// </summary>
        private DataTable dtServicio;
        public ServicioNE()
        {
            // Any exception from loading the table or from Iniciar is caught and dropped, so
            // construction does not fail. The caller cannot tell from the constructor alone
            // whether dtServicio was set.
            try
            {
                if (ArchivoDat.Ds != null)
            {
                dtServicio = GetDataTable();
                }
                // Iniciar runs whether or not the service table was loaded.
                Iniciar();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns a service row by primary key from the table loaded in the constructor.
        /// </summary>
        public DataRow GetServicio(int idServicio)
        {
            try
            {
                DataRow drServicio;
                // Rows.Find searches the table's primary key and returns null when no row has that
                // key. A table without a primary key makes Find throw, and the catch below
                // rethrows that exception.
                drServicio = dtServicio.Rows.Find(idServicio);
                return drServicio;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene un servicio de trabajo existente
        /// </summary>
        /// <param name="pIdCentro"></param>
        /// <param name="pCodigoActividad"></param>
        /// <param name="pIdTipo"></param>
        /// <returns></returns>
        public DataRow GetServicioPorActividad(int pIdCentro, string pCodigoActividad, int pIdTipo)
        {
            try
            {
                DataRow drService = null;
                // Step one collects the IdObjServicio of every work row whose codigo and
                // IdTipoTrabajo both match. The list can hold several services for one activity
                // code.
                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                DataTable dtServicioTrabajo = oServicioTrabajoNE.GetDataTable();
                var servicios = (from dst in dtServicioTrabajo.AsEnumerable()
                                 where dst.Field<string>("codigo").Equals(pCodigoActividad) && dst.Field<int>("IdTipoTrabajo").Equals(pIdTipo)
                                 select dst.Field<int>("IdObjServicio")).ToList();


                if (servicios != null)
                {
                    // Step two takes, among this centre's services whose IdObjeto is in that list,
                    // the row with the highest IdObjeto. For example, matches with ids 12 and -3
                    // return 12, so a positive id wins over the negative ids assigned locally by
                    // the creation code below. The result is null when nothing matches.
                    drService = (from ds in dtServicio.AsEnumerable()
                                 where ds.Field<int>("IdObjCentro").Equals(pIdCentro) && servicios.Contains(ds.Field<int>("IdObjeto"))
                                 orderby ds.Field<int>("IdObjeto") descending
                                 select ds).FirstOrDefault();
                }
                return drService;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds the activity row behind a service, trying the service's work rows one at a time
        /// until one of their codes matches a row in the activity table chosen by pIdTipo.
        /// </summary>
        public DataRow? GetActividad(int pIdServicio, int pIdTipo, int pIdTipoEquipamiento)
        {
            try
            {

                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                DataTable dtServicioTrabajo = oServicioTrabajoNE.GetDataTable();
                // Translates the caller's type code into the stored work type: 2 becomes 6, 3
                // becomes 8, 4 becomes 7, and any other value, including 1 for revisions, is used
                // as given.
                int idTipoTrabajo = pIdTipo == 2 ? (int)eTipoServicio.Recogida : pIdTipo == 3 ? (int)eTipoServicio.Entrega : pIdTipo == 4 ? (int)eTipoServicio.TrabajoTaller : pIdTipo;
                // Selects the work rows of that type belonging to the service, ordered so that the
                // highest IdObjeto is tried first.
                List<DataRow> rows = (from dst in dtServicioTrabajo.AsEnumerable()
                                      where dst.Field<int>("IdTipoTrabajo").Equals(idTipoTrabajo) && dst.Field<int>("IdObjServicio").Equals(pIdServicio)
                                      orderby dst.Field<int>("IdObjeto") descending
                                      select dst)
                           .ToList();
                DataRow? result = null;
                if (rows != null)
                {
                    foreach (DataRow item in rows)
                    {
                        string codigo_actividad = item.Field<string>("codigo");
                        // The switch uses pIdTipo, not the mapped value. Code 1 searches
                        // RevisionPlanificadaTecnico by code alone. Codes 2, 3 and 4 search
                        // Recogida, Entrega and Taller, also skip rows whose state id is 3 or 4,
                        // and require pIdTipoEquipamiento. Any other pIdTipo matches no case, so
                        // every row is visited and null is returned.
                        switch (pIdTipo)
                        {
                            case 1:
                                DataTable oTareaTecnico = GestorArchivos.ArchivoDat.Ds.Tables["RevisionPlanificadaTecnico"];
                                result = (from a in oTareaTecnico.AsEnumerable()
                                          where a.Field<string>("codigo").Equals(codigo_actividad)
                                          select a).FirstOrDefault();
                                break;
                            case 2:
                                DataTable oRecogida = GestorArchivos.ArchivoDat.Ds.Tables["Recogida"];
                                result = (from a in oRecogida.AsEnumerable()
                                          where a.Field<string>("codigo").Equals(codigo_actividad) && a.Field<int>("IdObjEstadoRecogida").Equals(3) == false && a.Field<int>("IdObjEstadoRecogida").Equals(4) == false && a.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipamiento)
                                          select a).FirstOrDefault();
                                break;
                            case 3:
                                DataTable oEntrega = GestorArchivos.ArchivoDat.Ds.Tables["Entrega"];
                                result = (from a in oEntrega.AsEnumerable()
                                          where a.Field<string>("codigo").Equals(codigo_actividad) && a.Field<int>("IdObjEstadoEntrega").Equals(3) == false && a.Field<int>("IdObjEstadoEntrega").Equals(4) == false && a.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipamiento)
                                          select a).FirstOrDefault();
                                break;
                            case 4:
                                DataTable oTaller = GestorArchivos.ArchivoDat.Ds.Tables["Taller"];
                                result = (from a in oTaller.AsEnumerable()
                                          where a.Field<string>("codigo").Equals(codigo_actividad) && a.Field<int>("IdObjEstadoTaller").Equals(3) == false && a.Field<int>("IdObjEstadoTaller").Equals(4) == false && a.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipamiento)
                                          select a).FirstOrDefault();
                                break;
                        }

                        // Stops at the first work row whose code finds an activity. Otherwise the
                        // next row's lookup overwrites result, so result stays null only when
                        // every code misses.
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
                
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Comprueba si existen ya servicios para estos trabajos
        /// </summary>
        /// <param name="pIdCentro"></param>
        /// <param name="pCodigoActividad"></param>
        /// <param name="pIdTipo"></param>
        /// <returns></returns>
        public bool ExisteServicioTrabajoPorActividad(int pIdCentro, string pCodigoActividad, int pIdTipo)
        {
            try
            {
                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                DataTable dtServicioTrabajo = oServicioTrabajoNE.GetDataTable();
                // Applies the same two-step filter as GetServicioPorActividad but only asks
                // whether any centre service matches, so no ordering is needed.
                var servicios = (from dst in dtServicioTrabajo.AsEnumerable()
                             where dst.Field<string>("codigo").Equals(pCodigoActividad) && dst.Field<int>("IdTipoTrabajo").Equals(pIdTipo)
                             select dst.Field<int>("IdObjServicio")).ToList();

       
                bool Existe = false;
                
                    Existe = (from ds in dtServicio.AsEnumerable()
                                   where ds.Field<int>("IdObjCentro").Equals(pIdCentro) && servicios.Contains(ds.Field<int>("IdObjeto"))
                              select ds).Any();
              

                return Existe;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Comprueba si existe ya el servicio de trabajo para el servicio dado
        /// </summary>
        /// <param name="pIdServicio"></param>
        /// <param name="pIdCentro"></param>
        /// <param name="pIdTipo"></param>
        /// <returns></returns>
        public bool ExisteServicioTrabajoPorActividad(int pIdServicio, int pIdCentro, int pIdTipo)
        {
            try
            {
                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                DataTable dtServicioTrabajo = oServicioTrabajoNE.GetDataTable();
                // This overload ignores the activity code: the list holds every service id that
                // has at least one work row of type pIdTipo.
                var servicios = (from dst in dtServicioTrabajo.AsEnumerable()
                                 where dst.Field<int>("IdTipoTrabajo").Equals(pIdTipo)
                                 select dst.Field<int>("IdObjServicio")).ToList();


                bool Existe = false;

                // The membership test uses pIdServicio rather than each row's own id. The result
                // is therefore true exactly when pIdServicio is in the list and the centre has at
                // least one service row.
                Existe = (from ds in dtServicio.AsEnumerable()
                          where ds.Field<int>("IdObjCentro").Equals(pIdCentro) && servicios.Contains(pIdServicio)
                          select ds).Any();


                return Existe;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Genera un nuevo servicio de revision
        /// </summary>
        /// <param name="pCodigoRevision"></param>
        /// <param name="pCentro"></param>
        /// <param name="pTipoEquipamiento"></param>
        /// <param name="pListaEquipos"></param>
        /// <param name="pListaEquiposPropios"></param>
        /// <param name="generar_entrega_taller"></param>
        /// <param name="crea_recogida_parcial"></param>
        /// <param name="marcar_completos"></param>
        /// <param name="pRecogida"></param>
        /// <param name="pIdGrupoTecnico"></param>
        /// <returns></returns>
        public DataRow? GenerarServicioRevision(string pCodigoRevision, Entidades.Centro pCentro, TipoEquipamiento pTipoEquipamiento, IList<string> pListaEquipos, IList<string> pListaEquiposPropios, bool generar_entrega_taller, bool crea_recogida_parcial, bool marcar_completos, ref DataRow? pRecogida, int pIdGrupoTecnico=0)
        {
            // The whole generation runs under the shared lock, so two callers cannot read the same
            // lowest id or the same highest Numero before either row is added.
            lock (lockObject)
            {
                
                

                string stValor = "";
                int IDServicio = 0;
                DataRow? drServicio = null;

                // These objects and the configuration are created before the try. An exception
                // raised here reaches the caller unchanged rather than wrapped with the "Error:"
                // prefix.
                RecogidaNE oRecogidaNE = new RecogidaNE();
                EntregaNE oEntregaNE = new EntregaNE();
                TallerNE oTallerNE = new TallerNE();
                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                TecnicoGrupoTecnicoNE oClasifNE = new TecnicoGrupoTecnicoNE();
                DataTable dtClas = oClasifNE.GetDataTable();
                ConfigNE oConfigNE = new ConfigNE();

                // Supplies the day offsets used for the planned dates below.
                var ConfigApp = oConfigNE.Get();

                try
                {
                    // A null or empty revision code returns null without creating any row and
                    // leaves pRecogida unchanged.
                    if (!String.IsNullOrEmpty(pCodigoRevision))
                    {

                        //Obtener el id del grupo
                        int idGrupInc = 0;
                        // Takes the group from the first classification row of the current
                        // technician (DataProvider.IdObjTecnico). idGrupInc stays 0 when the table
                        // is null or has no row for that technician.
                        if (dtClas != null)
                        {
                            int idTecnico = DataProvider.IdObjTecnico;
                            var rw = (from g in dtClas.AsEnumerable()
                                      where (g.Field<int>("IdObjTecnico").Equals(idTecnico))
                                      select g).FirstOrDefault();
                            if (rw != null)
                            {
                                idGrupInc = rw.Field<int>("IdObjGrupoTecnico");
                            }

                        }

                        //Comprobar si ya existe una recogida para esta revision
                        DataRow? rowExtst = null;
                        // A pickup passed in by the caller is reused as it is. Only when none is
                        // passed is one searched by revision code, equipment type and centre.
                        // Whether rowExtst is null decides every later branch: either create the
                        // service, pickup and links, or add equipment to the existing pickup.
                        if (pRecogida == null)
                            rowExtst = oRecogidaNE.GetByCodigoRevision(pCodigoRevision, pTipoEquipamiento.IdObjeto, pCentro.IdObjeto);
                        else
                            rowExtst = pRecogida;

                        // A fresh instance, so its constructor reloads the service table. The new
                        // row is built on oServicioNE's table and numbered against its dtServicio.
                        ServicioNE oServicioNE = new ServicioNE();
                        if (rowExtst == null)
                        {
                            //Si no exite lo creamos
                            drServicio = oServicioNE.GetServicioPorActividad(pCentro.IdObjeto, pCodigoRevision, (int)eTipoServicio.Revisión);
                            if (drServicio == null)
                            {


                                DataTable dtServicio = oServicioNE.GetDataTable();
                                string st_codigo_generado = "";

                                drServicio = dtServicio.NewRow();
                                // New local ids count down from the smallest existing id and never
                                // start above zero. Ids {-3, 7} give -4, ids {5, 9} give -1, and
                                // an empty table keeps the starting value 1. Setting
                                // DefaultView.Sort also changes the table's shared default view
                                // for any other code that uses it.
                                int unIdObjeto1 = 1;
                                if (dtServicio.Rows.Count > 0)
                                {
                                    dtServicio.DefaultView.Sort = "IdObjeto ASC";
                                    // DefaultView.Count can be 0 while rows exist if the view's
                                    // filter hides them all. The id then becomes -1.
                                    if (dtServicio.DefaultView.Count > 0)
                                    {
                                        unIdObjeto1 = (int)dtServicio.DefaultView[0]["IdObjeto"];
                                    }
                                    else
                                    {
                                        unIdObjeto1 = 0;
                                    }
                                    if (unIdObjeto1 > 0)
                                    {
                                        unIdObjeto1 = 0;
                                    }
                                    unIdObjeto1--;
                                }
                                IDServicio = unIdObjeto1;

                                // Called before BeginEdit. It writes IdObjSerie, Numero and Codigo
                                // into the detached row and takes its number from rows already in
                                // the table, which do not yet include this one.
                                st_codigo_generado = oServicioNE.GenerarCodigoSiguiente(ref drServicio, pCentro.IdObjeto, DateTime.Now);

                                //editamos los valores de la fila

                                drServicio.BeginEdit();

                                // IdObjeto, IdCliente and IdServer all start with the same local
                                // id.
                                drServicio.SetField<int>("IdObjeto", unIdObjeto1);
                                drServicio.SetField<int>("IdCliente", unIdObjeto1);
                                drServicio.SetField<int>("IdServer", unIdObjeto1);
                                // Rewrites the code GenerarCodigoSiguiente already stored. An
                                // empty string here means the Serie table was absent.
                                drServicio.SetField<string>("Codigo", st_codigo_generado);
                                drServicio.SetField<string>("codigoRevision", pCodigoRevision);
                                drServicio.SetField<DateTime>("FechaRegistro", DateTime.Now);
                                drServicio.SetField<DateTime>("fechacierre", DateTime.MinValue);
                                if (pCodigoRevision != "")
                                    drServicio.SetField<string>("Descripcion", "Preventivo " + pCodigoRevision);
                                else
                                    drServicio.SetField<string>("Descripcion", "");
                                drServicio.SetField<int>("IdObjCentro", pCentro.IdObjeto);
                                drServicio.EndEdit();

                                // Runs on the finished row after EndEdit and before the row joins
                                // the table.
                                Global.GenerarIDSincroAlta(drServicio);
                                // Once added, the row is linked by CrearServicioTrabajo to the
                                // revision code with work type Revisión (1). That link is what
                                // GetServicioPorActividad matches on in later calls.
                                dtServicio.Rows.Add(drServicio);
                                //añadir servicio de trabajo

                                DataRow oServicioTrabajo = CrearServicioTrabajo(pCodigoRevision, (int)eTipoServicio.Revisión, drServicio.Field<int>("IdObjeto"));

                            }
                        }
                        else
                        {
                            // With an existing pickup no service is created. The result is
                            // whatever service is already linked to this revision, possibly null,
                            // and that is what the method returns.
                            drServicio = oServicioNE.GetServicioPorActividad(pCentro.IdObjeto, pCodigoRevision, (int)eTipoServicio.Revisión);

                        }

                        //Fechas Recogida
                        var date_recogida_inicio_prevista = DateTimeExtensions.ToDMY(DateTime.Now);
                        // The planned dates default to today via ToDMY and change only in the
                        // branch below.
                        var date_recogida_fin_prevista = DateTimeExtensions.ToDMY(DateTime.Now);

                        //Fechas entrega taller
                        var date_entrega_taller_inicio_prevista = DateTimeExtensions.ToDMY(DateTime.Now);
                        var date_entrega_taller_fin_prevista = DateTimeExtensions.ToDMY(DateTime.Now);

                        // Dates are derived only when generar_entrega_taller is set and the caller
                        // passed a pickup. pRecogida still holds the caller's value here because
                        // it is overwritten only at the end.
                        if (generar_entrega_taller)
                        {
                            if (pRecogida!=null)
                            {
                                // Each planned date is the pickup's close day plus
                                // diferenciaDiasEntregaAutoPlan days, keeping the time of day from
                                // FechaPrevista for the start and FechaPrevistaFin for the end.
                                // For example, a close on day D, an offset of 2 and a start at
                                // 09:30 give D+2 at 09:30. A DBNull FechaCierre makes
                                // Field<DateTime> throw, and that lands in the catch below.
                                DateTime FechaCierreRecogida = pRecogida.Field<DateTime>("FechaCierre");
                                //Calcular fechas de la entrega automaticamente segun la recogida
                                date_recogida_inicio_prevista = new DateTime(FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Year, FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Month, FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Day, pRecogida.Field<DateTime>("FechaPrevista").Hour, pRecogida.Field<DateTime>("FechaPrevista").Minute, pRecogida.Field<DateTime>("FechaPrevista").Second);
                                date_recogida_fin_prevista = new DateTime(FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Year, FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Month, FechaCierreRecogida.AddDays(ConfigApp.diferenciaDiasEntregaAutoPlan).Day, pRecogida.Field<DateTime>("FechaPrevistaFin").Hour, pRecogida.Field<DateTime>("FechaPrevistaFin").Minute, pRecogida.Field<DateTime>("FechaPrevistaFin").Second);

                                // The workshop dates add diferenciaDiasTallerAutoPlan more days on
                                // top; with an offset of 3, the example start becomes D+5 at
                                // 09:30.
                                date_entrega_taller_inicio_prevista = date_recogida_inicio_prevista.AddDays(ConfigApp.diferenciaDiasTallerAutoPlan);
                                date_entrega_taller_fin_prevista = date_recogida_fin_prevista.AddDays(ConfigApp.diferenciaDiasTallerAutoPlan);
                            }

                        }

                        // No pickup existed, so GenerarRecogida creates one for the listed
                        // equipment, and its code is linked to the service as a Recogida (6) work
                        // row. drServicio is non-null here because the first branch either found
                        // or created it.
                        if (rowExtst == null)
                        {

                            rowExtst = oRecogidaNE.GenerarRecogida(pCentro, pTipoEquipamiento, pListaEquipos, pCodigoRevision, "Generada desde revision " + pCodigoRevision, false, crea_recogida_parcial, pIdGrupoTecnico);
                            DataRow oServicioTrabajo = CrearServicioTrabajo(rowExtst.Field<string>("codigo"), (int)eTipoServicio.Recogida, drServicio.Field<int>("IdObjeto"));

                        }
                        else
                        {
                            // For an existing pickup, each equipment id string is parsed with
                            // Convert.ToInt32, which throws FormatException for non-numeric text,
                            // and added with marcar_completos passed through. An unknown id
                            // throws, and the catch wraps that error after any earlier equipment
                            // has already been added.
                            foreach (var item in pListaEquipos)
                            {
                                //añadimos a la recogida para cada equipo los camporevisionplanificada=1 y incidenciatecnico=0 y la fecha prevista de incidencia

                                DataRow oEquiposTrabajo = oRecogidaNE.GetEquipamiento(Convert.ToInt32(item));
                                if (oEquiposTrabajo != null)
                                    oRecogidaNE.AgregarEquipo(rowExtst.Field<int>("IdObjeto"), oEquiposTrabajo, true, false, marcar_completos);
                                else
                                    throw new Exception("No se pudo agregar el equipo a la recogida. intente nuevamente desde dentro de la recogida");

                            }

                        }

                        if (generar_entrega_taller)
                        {
                            int idEntregaAsociada = oRecogidaNE.GetIdObjEntregaTallerRecogida(rowExtst);
                        }

                        // Hands the pickup that was used or created back through the ref
                        // parameter, so a following call with the same variable reuses it instead
                        // of searching by revision code.
                        pRecogida = rowExtst;
                        return drServicio;
                    }
                    else
                    {
                        return null;
                    }

                }
                catch (Exception ex)
                {
                    // Only an open edit is cancelled; rows added to the service, work or pickup
                    // tables before the failure stay where they are. The new exception carries
                    // "Error:" plus the original message and has no inner exception.
                    drServicio?.CancelEdit();
                    stValor = "Error:" + ex.Message;
                    throw new Exception(stValor);
                }

            }
        }

        /// <summary>
        /// Creamos un servio de trabajo asocioado a un tipo de servicio
        /// </summary>
        /// <param name="pCodigoActividad"></param>
        /// <param name="pTipoTrabajo"></param>
        /// <param name="pIdServicio"></param>
        /// <returns></returns>
        public DataRow CrearServicioTrabajo(string pCodigoActividad, int pTipoTrabajo, int pIdServicio)
        {
            string stValor = "";
            // The work table is fetched before the lock is taken; the id calculation and the Add
            // both happen inside the lock.
            ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
            DataRow? drServicio = null;
            DataTable dtServicioTrabajo = oServicioTrabajoNE.GetDataTable();
            lock (lockObject)
            {

                try
                {
                    bool existe = false;
                    if (existe == false)
                    {

                        drServicio = dtServicioTrabajo.NewRow();
                        // Uses the same countdown id scheme as services: existing ids {-1, 4} give
                        // -2, and an empty table gives 1.
                        int unIdObjeto1 = 1;
                        if (dtServicioTrabajo.Rows.Count > 0)
                        {
                            dtServicioTrabajo.DefaultView.Sort = "IdObjeto ASC";
                            if (dtServicioTrabajo.DefaultView.Count > 0)
                            {
                                unIdObjeto1 = (int)dtServicioTrabajo.DefaultView[0]["IdObjeto"];
                            }
                            else
                            {
                                unIdObjeto1 = 0;
                            }
                            if (unIdObjeto1 > 0)
                            {
                                unIdObjeto1 = 0;
                            }
                            unIdObjeto1--;
                        }

                        //editamos los valores de la fila

                        drServicio.BeginEdit();

                        drServicio.SetField<int>("IdObjeto", unIdObjeto1);
                        drServicio.SetField<int>("IdCliente", unIdObjeto1);
                        drServicio.SetField<int>("IdServer", unIdObjeto1);
                        // Codigo holds the activity code, IdTipoTrabajo an eTipoServicio value,
                        // and IdObjServicio the owning service's id. GetServicioPorActividad,
                        // GetActividad and both ExisteServicioTrabajoPorActividad overloads filter
                        // on these columns.
                        drServicio.SetField<string>("Codigo", pCodigoActividad);
                        drServicio.SetField<int>("IdTipoTrabajo", pTipoTrabajo);
                        drServicio.SetField<int>("IdObjServicio", pIdServicio);
                        // Records the technician currently set in DataProvider.
                        drServicio.SetField<int>("IdObjTecnicoSincroniza", DataProvider.IdObjTecnico);

                        drServicio.EndEdit();

                        // As with services, GenerarIDSincroAlta runs on the finished row before it
                        // is added.
                        Global.GenerarIDSincroAlta(drServicio);
                        dtServicioTrabajo.Rows.Add(drServicio);
                        return drServicio;
                    }
                    return drServicio;
                }
                catch (Exception ex)
                {
                    // On failure the message is prefixed with "Error:" and rethrown as a plain
                    // Exception; a row that was not yet added stays out of the table.
                    drServicio?.CancelEdit();
                    stValor = "Error:" + ex.Message;
                    throw new Exception(stValor);

                }

            }
        }

        /// <summary>
        /// Genera un nuevo servicio de texto libre
        /// </summary>
        /// <param name="pCentro"></param>
        /// <param name="pTipoEquipamiento"></param>
        /// <param name="pCodigoRecogida"></param>
        /// <param name="pDescripcion"></param>
        /// <param name="pListaEquipos"></param>
        /// <param name="idAlmacen"></param>
        /// <param name="generar_entrega_taller"></param>
        /// <param name="pPrecierre"></param>
        /// <param name="pRecogida"></param>
        /// <returns></returns>
        public DataRow? GenerarServicioLibre(Entidades.Centro pCentro, TipoEquipamiento pTipoEquipamiento, string pCodigoRecogida, string pDescripcion, List<string> pListaEquipos, int idAlmacen, bool generar_entrega_taller, bool pPrecierre, ref DataRow? pRecogida)
        {
            // Runs under the same static lock as the revision generator, so its id and number
            // calculations cannot interleave with those of other generators.
            lock (lockObject)
            {
                string stValor = "";
                int IDServicio = 0;
                DataRow drServicio = null;
                List<string> pListaEquiposLocal = new List<string>();
                RecogidaNE oRecogidaNE = new RecogidaNE();
                EntregaNE oEntregaNE = new EntregaNE();
                TallerNE oTallerNE = new TallerNE();
                ServicioTrabajoNE oServicioTrabajoNE = new ServicioTrabajoNE();
                TecnicoGrupoTecnicoNE oClasifNE = new TecnicoGrupoTecnicoNE();
                DataTable dtClas = oClasifNE.GetDataTable();
                try
                {
                    ConfigNE oConfigNE = new ConfigNE();
                    ConfigApp oConfig = oConfigNE.Get();

                    //Obtener el id del grupo
                    int idGrupInc = 0;
                    if (dtClas != null)
                    {
                        int idTecnico = DataProvider.IdObjTecnico;
                        var rw = (from g in dtClas.AsEnumerable()
                                  where (g.Field<int>("IdObjTecnico").Equals(idTecnico))
                                  select g).FirstOrDefault();
                        if (rw != null)
                        {
                            idGrupInc = rw.Field<int>("IdObjGrupoTecnico");
                        }

                    }

                    ServicioNE oServicioNE = new ServicioNE();
                    // drServicio is still null at this point, so a service is created exactly when
                    // pPrecierre is false. With pPrecierre true, the method creates no service or
                    // work row and returns null.
                    if (drServicio == null && pPrecierre == false)
                    {

                        DataTable dtServicio = oServicioNE.GetDataTable();
                        string st_codigo_generado = "";
                        drServicio = dtServicio.NewRow();
                        int unIdObjeto1 = 1;
                        if (dtServicio.Rows.Count > 0)
                        {
                            dtServicio.DefaultView.Sort = "IdObjeto ASC";
                            if (dtServicio.DefaultView.Count > 0)
                            {
                                unIdObjeto1 = (int)dtServicio.DefaultView[0]["IdObjeto"];
                            }
                            else
                            {
                                unIdObjeto1 = 0;
                            }
                            if (unIdObjeto1 > 0)
                            {
                                unIdObjeto1 = 0;
                            }
                            unIdObjeto1--;
                        }
                        IDServicio = unIdObjeto1;





                        // Numbers the detached row against oServicioNE's table before the row is
                        // added, as in the revision path.
                        st_codigo_generado = oServicioNE.GenerarCodigoSiguiente(ref drServicio, pCentro.IdObjeto, DateTime.Now);

                        //editamos los valores de la fila

                        drServicio.BeginEdit();

                        drServicio.SetField<int>("IdObjeto", unIdObjeto1);
                        drServicio.SetField<int>("IdCliente", unIdObjeto1);
                        drServicio.SetField<int>("IdServer", unIdObjeto1);
                        drServicio.SetField<string>("Codigo", st_codigo_generado);
                        drServicio.SetField<DateTime>("FechaRegistro", DateTime.Now);
                        drServicio.SetField<DateTime>("fechacierre", DateTime.MinValue);
                        // The description is copied from the caller's pickup, or left empty when
                        // there is none.
                        if (pRecogida != null)
                            drServicio.SetField<string>("Descripcion", pRecogida.Field<string>("Descripcion"));
                        else
                            drServicio.SetField<string>("Descripcion", "");

                        drServicio.SetField<int>("IdObjCentro", pCentro.IdObjeto);
                        drServicio.EndEdit();

                        Global.GenerarIDSincroAlta(drServicio);
                        dtServicio.Rows.Add(drServicio);
                    }

                    // Equipment and delivery handling need both the flag and a pickup. Without a
                    // pickup, the flag only suppresses the work-row link further down.
                    if (generar_entrega_taller && pRecogida != null)
                    {
                        pListaEquiposLocal = pListaEquipos;
                        //Fechas recogida
                        var date_recogida_inicio_prevista = DateTimeExtensions.ToDMY(DateTime.Now);
                        var date_recogida_fin_prevista = DateTimeExtensions.ToDMY(DateTime.Now);

                        //Fechas entrega taller
                        var date_entrega_taller_inicio_prevista = DateTimeExtensions.ToDMY(DateTime.Now);
                        var date_entrega_taller_fin_prevista = DateTimeExtensions.ToDMY(DateTime.Now);

                        // Uses the same date derivation as the revision path: close day plus
                        // diferenciaDiasEntregaAutoPlan with the planned times of day, then
                        // diferenciaDiasTallerAutoPlan more days for the workshop.
                        if (pRecogida != null)
                        {
                            DateTime FechaCierreRecogida = pRecogida.Field<DateTime>("FechaCierre");
                            //Calcular fechas de la entrega automaticamente segun la recogida
                            date_recogida_inicio_prevista = new DateTime(FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Year, FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Month, FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Day, pRecogida.Field<DateTime>("FechaPrevista").Hour, pRecogida.Field<DateTime>("FechaPrevista").Minute, pRecogida.Field<DateTime>("FechaPrevista").Second);
                            date_recogida_fin_prevista = new DateTime(FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Year, FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Month, FechaCierreRecogida.AddDays(oConfig.diferenciaDiasEntregaAutoPlan).Day, pRecogida.Field<DateTime>("FechaPrevistaFin").Hour, pRecogida.Field<DateTime>("FechaPrevistaFin").Minute, pRecogida.Field<DateTime>("FechaPrevistaFin").Second);

                            date_entrega_taller_inicio_prevista = date_recogida_inicio_prevista.AddDays(oConfig.diferenciaDiasTallerAutoPlan);
                            date_entrega_taller_fin_prevista = date_recogida_fin_prevista.AddDays(oConfig.diferenciaDiasTallerAutoPlan);
                        }

                        // A non-zero delivery id returned for the pickup is written into its
                        // IdObjEntrega; 0 leaves the field as it was.
                        int idEntregaAsociada = oRecogidaNE.GetIdObjEntregaTallerRecogida(pRecogida);
                        if (idEntregaAsociada != 0)
                        {
                            pRecogida.SetField<int>("IdObjEntrega", idEntregaAsociada);
                        }


                        // Each equipment id string is parsed and added to the pickup with
                        // marcar_completos fixed to false.
                        foreach (var item in pListaEquiposLocal)
                        {
                            DataRow oEquiposTrabajo2 = oRecogidaNE.GetEquipamiento(Convert.ToInt32(item));
                            oRecogidaNE.AgregarEquipo(pRecogida.Field<int>("IdObjeto"), oEquiposTrabajo2, true, false, false);

                        }

                    }


                    // The pickup code is linked to the new service as a Recogida work row only
                    // when neither the workshop flag nor precierre is set. With the workshop flag
                    // set and pPrecierre false, the service is created but not linked here.
                    if (generar_entrega_taller == false && pPrecierre ==false)
                    {
                        DataRow oServicioTrabajo = CrearServicioTrabajo(pCodigoRecogida, (int)eTipoServicio.Recogida, drServicio.Field<int>("IdObjeto"));
                    }

                    return drServicio;
                }
                catch (Exception ex)
                {
                    // Same failure handling as the revision generator: an open edit is cancelled
                    // and the message is rethrown with the "Error:" prefix.
                    drServicio?.CancelEdit();
                    stValor = "Error:" + ex.Message;
                    throw new Exception(stValor);
                }

            }
        }

        /// <summary>
        /// Numbers a service row within its series and year. It writes IdObjSerie, Numero and
        /// Codigo into the passed row and also returns the code. Without a Serie table in
        /// ArchivoDat.Ds it returns an empty string and leaves the row unchanged.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drRecogida, int idCentro, DateTime pFechaRegistro)
        {
            lock (lockObject)
            {
                try
                {
                    DataTable dtSeries = null;

                    if (ArchivoDat.Ds.Tables.Contains("Serie"))
                    {
                        dtSeries = ArchivoDat.Ds.Tables["Serie"];

                        DateTime dFechaRegistro = pFechaRegistro;
                        string codigoGenerado = "";

                        CentroNE oCentroNE = new CentroNE();
                        // The centre is fetched by its id as a string, and its idObjSerie_Servicio
                        // chooses the series.
                        Entidades.Centro oCentro = oCentroNE.GetByID(idCentro.ToString());

                        // "ACC" stays as the prefix when the centre's series row is not found or
                        // no default series exists.
                        string st_abrev = "ACC";
                        int idSerie = oCentro.idObjSerie_Servicio;
                        // A centre series id that is missing from the Serie table still sets
                        // IdObjSerie and is still used for numbering; only the prefix falls back.
                        if (oCentro.idObjSerie_Servicio != 0)
                        {
                            //aqui se le pone la serie con la que este centro trabaja (capturar en el drecogida la serie con la que esta sincronizando)
                            drRecogida.SetField<int>("IdObjSerie", oCentro.idObjSerie_Servicio);
                            DataRow drTempSerie = dtSeries.Rows.Find(oCentro.idObjSerie_Servicio);
                            if (drTempSerie != null)
                                st_abrev = drTempSerie.Field<string>("Codigo");

                        }
                        else if (dtSeries.Rows.Count > 0)//Puede que no tengamos nigun centro predeterminado por lo que capturaremos el predeterminado de las series
                        {
                            // Without a centre series, the first series row with predefinido equal
                            // to 1 and tipo equal to 7 supplies the prefix and series id. If none
                            // matches, idSerie stays 0 and IdObjSerie is not written.
                            DataRow? drTempSerie = (from se in dtSeries.AsEnumerable()
                                                    where se.Field<byte>("predefinido").Equals((byte)1) && se.Field<int>("tipo").Equals(7)
                                                    select se).FirstOrDefault();

                            if (drTempSerie != null)
                            {
                                st_abrev = drTempSerie.Field<string>("Codigo");
                                drRecogida.SetField<int>("IdObjSerie", drTempSerie.Field<int>("IdObjeto"));
                                idSerie = drTempSerie.Field<int>("IdObjeto");
                            }
                        }

                        int NumeroGenerado = 0;

                        // The number restarts each calendar year: it is the highest Numero of this
                        // year and the row's series, plus one. Rows without a registration date
                        // are ignored. The Count check avoids calling Max on an empty sequence,
                        // which would throw.
                        if (dtServicio.Rows.Count > 0)
                        {
                            //Obtenemos el numero máximo unicamente del año presente y serie
                            int Cantidad = (from e in dtServicio.AsEnumerable()
                                            where e.RowState != DataRowState.Deleted && !e["FechaRegistro"].Equals(DBNull.Value)
                                            where e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year)
                                            && e.Field<int>("IdObjSerie").Equals(idSerie)
                                            select e.Field<int>("Numero")).Count();
                            // Both queries read this instance's dtServicio rather than the row's
                            // own table, and both skip deleted rows, whose fields cannot be read.
                            // For example, numbers 7 and 12 in the same year and series give 13.
                            if(Cantidad > 0)
                            {
                                NumeroGenerado = (from e in dtServicio.AsEnumerable()
                                                  where e.RowState != DataRowState.Deleted && !e["FechaRegistro"].Equals(DBNull.Value)
                                                  where e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year)
                                                  && e.Field<int>("IdObjSerie").Equals(idSerie)
                                                  select e.Field<int>("Numero")).Max();
                            }
                            else
                            {
                                NumeroGenerado = 0;
                            }
                        }

                        // NumeroGenerado is 0 when no row qualifies or the table is empty, so the
                        // first number of a year and series is 1.
                        NumeroGenerado++;

                        drRecogida.SetField<int>("Numero", NumeroGenerado);



                        // The code is built from the prefix, the two-digit year of pFechaRegistro,
                        // and the number zero-padded to five digits.
                        codigoGenerado = st_abrev + "/" + string.Format("{0:yy}", dFechaRegistro) + "/";

                        // The loop adds one zero for each position from 4 down to the digit count.
                        // For 42, which has 2 digits, i runs 4, 3, 2 and gives 00042, making
                        // ACC/YY/00042/T with YY the year. Numbers of five or more digits are
                        // written unpadded.
                        if (NumeroGenerado.ToString().Length < 5)
                        {
                            for (int i = 4; i >= NumeroGenerado.ToString().Length; i--)
                            {
                                codigoGenerado += "0";
                            }
                        }
                        codigoGenerado += NumeroGenerado.ToString();

                        //añadimos la T para distinguirlo de las recogidas
                        codigoGenerado += "/T";

                        // The same value is written to the row and returned, and both generators
                        // then set Codigo again from the returned string.
                        drRecogida.SetField<string>("Codigo", codigoGenerado);

                        return codigoGenerado;


                    }

                    return "";

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }



    }
}
