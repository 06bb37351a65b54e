/*
 * Keeps work-time records in two in-memory DataTables: a header row for each linked job, found by
 * its code and type, and detail rows that hold stretches of time in minutes. Callers either create
 * a bare header from a job code or drag time in with ArrastrarTiemposTrabajoInicioFin or
 * ArrastrarTiemposTrabajoDuracion. Those two find or create the header, then add one detail per
 * source (origin type plus origin id) or update it if it already exists. Adding or editing a
 * detail can reset the header's TiempoEjecutado to the sum of its details. Most methods reload the
 * cached tables from GetDataTable before reading, and GetDetalleRegistroTiempos turns a header's
 * details into display rows with HH:MM text and a source label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Datos;
using Entidades;

namespace Negocio
{
    public partial class RegistroTiempoTrabajoNE : BaseNE<RegistroTiempoTrabajo>
    {
        /// <summary>
        /// Header table, reassigned from GetDataTable at the start of most methods rather than
        /// relied on from the constructor.
        /// </summary>
        DataTable dtRegistroTiempoTrabajo;
        /// <summary>
        /// Detail table, likewise reloaded through the detail business object before each use.
        /// </summary>
        DataTable dtRegistroTiempoTrabajoDetalle;
        /// <summary>
        /// Configuration loaded once in the constructor; ArrastrarTiemposTrabajoInicioFin reads its
        /// own fresh copy instead of this one.
        /// </summary>
        ConfigApp oConfig;
        RegistroTiempoTrabajoDetalleNE oRegistroTiempoTrabajoDetalleNE = new RegistroTiempoTrabajoDetalleNE();
        TecnicoNE oTecnicoNE = new TecnicoNE();
        ConfigNE oConfigNE = new ConfigNE();


        /// <summary>
        /// Loads the tables and config only when the data file's DataSet exists, then calls Iniciar
        /// in either case. Any exception is caught, so the object is still built, and the fields
        /// may stay null until a method reloads them.
        /// </summary>
        public RegistroTiempoTrabajoNE()
        {
            try
            {
                if(GestorArchivos.ArchivoDat.Ds != null)
                {
                    dtRegistroTiempoTrabajo = GetDataTable();
                    dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                    oConfig = oConfigNE.Get();
                }
                Iniciar();
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Metodo para guardar registro tiempo trabajo
        /// </summary>
        /// <param name="pCodigoTrabajo">codigo del trabajo ( RC.- , AC.-, QUE TIPO DE CODIGO)</param>
        /// <param name="pTipoTrabajo">elegir del config</param>
        /// <returns></returns>
        public bool GuardarCabeceraRegistroTiempos(string pCodigoTrabajo, int pTipoTrabajo, int pIdCentro)
        {
            // Creates the header for a job only when no header with this code and type exists yet;
            // the switch only works out the equipment type to store. Returns true whether or not a
            // header was added, and false, after logging the message, if any step throws.
            try
            {
                //obtener datos de la accion correctiva por codigo.
                AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
                RecogidaNE oRecogidaNE = new RecogidaNE();
                EntregaNE oEntregaNE = new EntregaNE();
                TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
                // Stays 0 when the type has no case here (REVISION) or the code finds no row, so
                // the header is then stored with equipment type 0.
                int pIdObjTipoEquipamiento = 0;
                int pIdObjetoCentro = 0;
                DataRow pAccionCorrectiva = null;
                TipoEquipamiento pTipoEquipamiento = null;
                DateTime fechaHoy = DateTime.Now;


                switch (Convert.ToInt32(pTipoTrabajo))
                {
                    case (int)TipoRegistroTiempo.ACCION_CORRECTIVA:
                        pAccionCorrectiva = oAccionCorrectivaNE.GetByCodigo(pCodigoTrabajo);
                        if (pAccionCorrectiva != null)
                        {
                            pIdObjetoCentro = pAccionCorrectiva.Field<int>("IdObjCentro");
                            pIdObjTipoEquipamiento = pAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                            pTipoEquipamiento = oTipoEquipamientoNE.GetByID(pIdObjTipoEquipamiento.ToString(), true);
                            // Climbs at most two parent links to reach a top-level equipment type.
                            // With type 40 whose parent 12 has parent 0, 12 is stored; with 40 →
                            // 12 → 5 → 0, 5 is stored. A root type keeps its own id, and a deeper
                            // chain such as 40 → 12 → 5 → 3 → 0 also keeps 40.
                            if (pTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                            {
                                TipoEquipamiento pTipoEquipamiento2 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                if (pTipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                {
                                    pIdObjTipoEquipamiento = pTipoEquipamiento2.IdObjeto;
                                }
                                else
                                {
                                    TipoEquipamiento pTipoEquipamiento3 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                    if (pTipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                    {
                                        pIdObjTipoEquipamiento = pTipoEquipamiento3.IdObjeto;
                                    }
                                }
                            }
                        }
                        break;
                    case (int)TipoRegistroTiempo.INSTALACIONES:

                        // Installations read the corrective-action table by code but keep the
                        // job's own equipment type, with no climb up the parents.
                        pAccionCorrectiva = oAccionCorrectivaNE.GetByCodigo(pCodigoTrabajo);
                        if (pAccionCorrectiva != null)
                        {
                            pIdObjetoCentro = pAccionCorrectiva.Field<int>("IdObjCentro");
                            pIdObjTipoEquipamiento = pAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                        }
                        break;
                    case (int)TipoRegistroTiempo.RECOGIDA:
                        // Pickups and deliveries read their own tables by code, then climb the
                        // equipment-type parents exactly as corrective actions do.
                        DataRow pRecogida = oRecogidaNE.GetByCodigo(pCodigoTrabajo);
                        if (pRecogida != null)
                        {
                            pIdObjetoCentro = pRecogida.Field<int>("IdObjCentro");
                            pIdObjTipoEquipamiento = pRecogida.Field<int>("IdObjTipoEquipamiento");
                            pTipoEquipamiento = oTipoEquipamientoNE.GetByID(pIdObjTipoEquipamiento.ToString(), true);
                            if (pTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                            {
                                TipoEquipamiento pTipoEquipamiento2 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                if (pTipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                {
                                    pIdObjTipoEquipamiento = pTipoEquipamiento2.IdObjeto;
                                }
                                else
                                {
                                    TipoEquipamiento pTipoEquipamiento3 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                    if (pTipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                    {
                                        pIdObjTipoEquipamiento = pTipoEquipamiento3.IdObjeto;
                                    }
                                }
                            }
                        }
                        break;
                    case (int)TipoRegistroTiempo.ENTREGA:
                        DataRow pEntrega = oEntregaNE.GetByCodigo(pCodigoTrabajo);
                        if (pEntrega != null)
                        {
                            pIdObjetoCentro = pEntrega.Field<int>("IdObjCentro");
                            pIdObjTipoEquipamiento = pEntrega.Field<int>("IdObjTipoEquipamiento");
                            pTipoEquipamiento = oTipoEquipamientoNE.GetByID(pIdObjTipoEquipamiento.ToString(), true);
                            if (pTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                            {
                                TipoEquipamiento pTipoEquipamiento2 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                if (pTipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                {
                                    pIdObjTipoEquipamiento = pTipoEquipamiento2.IdObjeto;
                                }
                                else
                                {
                                    TipoEquipamiento pTipoEquipamiento3 = oTipoEquipamientoNE.GetByID(pTipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                    if (pTipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                    {
                                        pIdObjTipoEquipamiento = pTipoEquipamiento3.IdObjeto;
                                    }
                                }
                            }
                        }
                        break;
                }

                // The header is assigned to the current technician from DataProvider, and the
                // contract is left empty.
                int pIdObjTecnico = DataProvider.IdObjTecnico;
                string Contrato = "";
                int idHuecoSoloConsulta = 0;
                //guardar registro.
                if (!ExisteRegistroTiempos(pCodigoTrabajo, pTipoTrabajo))
                {
                    idHuecoSoloConsulta = AgregarCabecera(pIdCentro, Contrato, pCodigoTrabajo, pTipoTrabajo, pIdObjTecnico, fechaHoy, pIdObjTipoEquipamiento);
                }

                return true;
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns the ids of every live detail fed by one source (origin id and origin type),
        /// across all headers. An origin id of 0 gives an empty list, since details added without a
        /// source store 0 in that column.
        /// </summary>
        public List<int> GetIdsDetalleRegistroTiempo(int pIdOrigenDato, int pTipoOrigenDato, int pIdTipoTrabajo = 0)
        {
            try
            {
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();

                List<int> pListaAux = new List<int>();
                if (pIdOrigenDato != 0)
                {
                    // A work type of 0 means any work type; otherwise it must match as well.
                    if (pIdTipoTrabajo != 0)
                    {
                        // The RowState filters come first because reading a field of a deleted row
                        // throws. Rows with a null IdObjOrigenDato are dropped before Field<int>
                        // reads that column, since it would throw on DBNull.
                        pListaAux = dtRegistroTiempoTrabajoDetalle.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached).Where(x => x["IdObjOrigenDato"] != DBNull.Value).Where(rt => rt.Field<int>("IdObjTipoTrabajoRegistroTiempoTrabajo").Equals(pIdTipoTrabajo) && rt.Field<int>("IdObjOrigenDato").Equals(pIdOrigenDato) && rt.Field<int>("tipoOrigenDato").Equals(pTipoOrigenDato)).Select(rt => rt.Field<int>("IdObjeto")).ToList<int>();
                    }
                    else
                    {
                        pListaAux = dtRegistroTiempoTrabajoDetalle.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached).Where(x => x["IdObjOrigenDato"] != DBNull.Value).Where(rt => rt.Field<int>("IdObjOrigenDato").Equals(pIdOrigenDato) && rt.Field<int>("tipoOrigenDato").Equals(pTipoOrigenDato)).Select(rt => rt.Field<int>("IdObjeto")).ToList<int>();
                    }
                    return pListaAux;
                }
                else
                {
                    return pListaAux;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Metodo para devolver registro tiempo trabajo
        /// </summary>
        /// <param name="codigo_trabajo">codigo del trabajo ( RC.- , AC.-, QUE TIPO DE CODIGO)</param>
        /// <param name="tipo_trabajo">elegir del config</param>
        /// <returns></returns>
        public DataRow GetRegistroTiempos(string codigo_trabajo, int tipo_trabajo, int pIdObjTecnico = 0)
        {
            try
            {
                // Reloads the header table so that headers added since construction are seen.
                dtRegistroTiempoTrabajo = GetDataTable();
                DataRow pRetorno = null;
                // Returns the first matching header, or null if none matches. Without a
                // technician, the match is on the linked document code (plain string equality, so
                // case matters) and the type. With a technician id, code and type are not checked:
                // the first header whose IdObjTecnico equals that id is returned, after skipping
                // headers with a null technician.
                if (pIdObjTecnico == 0)
                {
                    pRetorno = dtRegistroTiempoTrabajo.AsEnumerable().Where(rt => rt.Field<string>("codigoDocumentoVinculado") == codigo_trabajo && rt.Field<int>("idObjTipoDocumentoVinculado").Equals(tipo_trabajo)).FirstOrDefault();
                }
                else
                {
                    pRetorno = dtRegistroTiempoTrabajo.AsEnumerable().Where(x => x["IdObjTecnico"] != DBNull.Value).Where(rt => rt.Field<int>("IdObjTecnico").Equals(pIdObjTecnico)).FirstOrDefault();
                }

                return pRetorno;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Metodo para devolver el registro del detalle.
        /// </summary>
        /// <param name="pIdRegistroDetalle"></param>
        /// <returns></returns>
        public DataRow GetRegistroDetalle(int pIdRegistroDetalle)
        {
            try
            {
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                // Rows.Find searches on the detail table's primary key and gives null when no row
                // has this id.
                DataRow pRetorno =  dtRegistroTiempoTrabajoDetalle.Rows.Find(pIdRegistroDetalle);
                return pRetorno;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds and adds a new header and returns its id. It does not look for an existing
        /// header, so callers test ExisteRegistroTiempos first. All three time columns start at 0;
        /// TiempoEjecutado changes later only through detail recomputation.
        /// </summary>
        public int AgregarCabecera(int pIdObjCentro, string pContrato, string pCodigoDocumentoVinculado, int pTipoDocumentoVinculado, int pIdTecnico, DateTime pFecha, int pIdTipoEquipamiento = 0)
        {
            try
            {
                dtRegistroTiempoTrabajo = GetDataTable();
                DataRow pRegistroCabecera = dtRegistroTiempoTrabajo.NewRow();

                // The same new id fills IdObjeto, IdCliente and IdServer.
                int maxid = dtRegistroTiempoTrabajo.NewId();
                pRegistroCabecera.SetField<int>("IdObjeto", maxid);
                pRegistroCabecera.SetField<int>("IdCliente", maxid);
                pRegistroCabecera.SetField<int>("IdServer", maxid);
                pRegistroCabecera["idObjTecnico"] = pIdTecnico;
                pRegistroCabecera["fechaRegistro"] = pFecha;
                pRegistroCabecera["IdObjCentro"] = pIdObjCentro;
                pRegistroCabecera["Contrato"] = pContrato;
                pRegistroCabecera["CodigoDocumentoVinculado"] = pCodigoDocumentoVinculado;
                pRegistroCabecera["idObjTipoDocumentoVinculado"] = pTipoDocumentoVinculado;
                pRegistroCabecera["idObjTipoEquipamiento"] = pIdTipoEquipamiento;
                pRegistroCabecera["TiempoEjecutado"] = 0;
                pRegistroCabecera["TiempoPrevisto"] = 0;
                pRegistroCabecera["TiempoPrevistoPrecalculado"] = 0;
                // Stays 0 when the type has no case (REVISION) or no live row has this code,
                // because FirstOrDefault over ints yields 0.
                int pIdObjDocumentoVinculado = 0;
                // Any failure while finding the linked document, such as a missing table, is
                // caught here, so the header is still added without that id.
                try
                {
                    switch (pTipoDocumentoVinculado)
                    {
                        case (int)TipoRegistroTiempo.ACCION_CORRECTIVA:
                            DataTable dtAcciones = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"];
                            // Detached and deleted rows are skipped before codigo is read, since
                            // reading a deleted row's fields throws.
                            pIdObjDocumentoVinculado = dtAcciones.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached).Where(x => x.RowState != DataRowState.Deleted).Where(c => c.Field<string>("codigo").Equals(pCodigoDocumentoVinculado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                            break;
                        case (int)TipoRegistroTiempo.INSTALACIONES:
                            DataTable dtacciones2 = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"];
                            pIdObjDocumentoVinculado = dtacciones2.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached).Where(x => x.RowState != DataRowState.Deleted).Where(c => c.Field<string>("codigo").Equals(pCodigoDocumentoVinculado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                            break;
                        case (int)TipoRegistroTiempo.RECOGIDA:
                            DataTable dtRecogida = GestorArchivos.ArchivoDat.Ds.Tables["Recogida"];
                            pIdObjDocumentoVinculado = dtRecogida.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached).Where(x => x.RowState != DataRowState.Deleted).Where(c => c.Field<string>("codigo").Equals(pCodigoDocumentoVinculado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                            break;
                        case (int)TipoRegistroTiempo.ENTREGA:
                            DataTable dtEntrega = GestorArchivos.ArchivoDat.Ds.Tables["Entrega"];
                            // Deliveries are matched on their Entrega column rather than on
                            // codigo.
                            pIdObjDocumentoVinculado = dtEntrega.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached).Where(x => x.RowState != DataRowState.Deleted).Where(c => c.Field<string>("Entrega").Equals(pCodigoDocumentoVinculado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                            break;
                    }
                    // The linked document id is written only when the header table has that
                    // column.
                    if(pRegistroCabecera.Table.Columns.Contains("IdObjDocumentoVinculado"))
                    {
                        pRegistroCabecera["IdObjDocumentoVinculado"] = pIdObjDocumentoVinculado;
                    }

                }
                catch (Exception)
                {
                }
                // Global.GenerarIDSincroAlta receives the row before it joins the table.
                Global.GenerarIDSincroAlta(pRegistroCabecera);
                dtRegistroTiempoTrabajo.Rows.Add(pRegistroCabecera);
                return maxid;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Metodo para agregar el detalle de un registro cabecera
        /// </summary>
        /// <param name="pFecha">Se refiere a la fecha que se esta guardando</param>
        /// <param name="pInicio">se refiere a la hora inicio para calcular la duracion</param>
        /// <param name="pFin">se refiere a la hora de fin de la tarea realizada, por el cual se calcula la duracion</param>
        /// <param name="pIdRegistroCabecera">indica a que cabecera pertenece este detalle</param>
        /// <param name="pIdTipoTrabajo">Tipo de trabajo a detallar</param>
        /// <param name="pIdSubTipoTrabajo">Subtipo de trabajo a detallar</param>
        /// <returns></returns>
        public bool AgregarDetalleTiempo(DateTime pFecha, DateTime pInicio, DateTime pFin, double pDuracion, int pIdRegistroCabecera, int pIdTecnico, int pIdTipoTrabajo, int pIdSubTipoTrabajo, bool pPorDuracion = false, int pIdTipoHorario = 0, int pIdOrigenDato = 0, string pIdSincroOrigen = "", int pTipoOrigenDato = (int)OrigenDatoTrabajoRT.Manual, bool pRecalcularTiempo = false)
        {
            // Adds a detail row to a header and returns true. When the source is known and already
            // has a detail on this header, that detail is edited instead, so sending the same
            // source again updates it rather than adding a second row. pPorDuracion chooses
            // between storing the given minutes and computing them from inicio and fin;
            // pRecalcularTiempo then resets the header's TiempoEjecutado.
            try
            {
                dtRegistroTiempoTrabajo = GetDataTable();
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                // The new row is created up front but joins the table only on the add path; when
                // an existing detail is edited instead, it is left unattached.
                DataRow pRegistroDetalle = dtRegistroTiempoTrabajoDetalle.NewRow();
                if (pIdOrigenDato != 0)
                {
                    int pRegistroTiempoDetalle = 0;
                    // The existing detail must match on header, origin id and origin type, and
                    // also on work type when that is not 0.
                    if (pIdTipoTrabajo != 0)

                    {
                        pRegistroTiempoDetalle = dtRegistroTiempoTrabajoDetalle.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached).Where(x => x["IdObjOrigenDato"] != DBNull.Value).Where(rt => rt.Field<int>("IdObjRegistroTiempoTrabajo").Equals(pIdRegistroCabecera) && rt.Field<int>("IdObjTipoTrabajoRegistroTiempoTrabajo").Equals(pIdTipoTrabajo) && rt.Field<int>("IdObjOrigenDato").Equals(pIdOrigenDato) && rt.Field<int>("tipoOrigenDato").Equals(pTipoOrigenDato)).Select(rt => rt.Field<int>("IdObjeto")).FirstOrDefault();
                    }
                    else
                    {
                        pRegistroTiempoDetalle = dtRegistroTiempoTrabajoDetalle.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached).Where(x => x["IdObjOrigenDato"] != DBNull.Value).Where(rt => rt.Field<int>("IdObjRegistroTiempoTrabajo").Equals(pIdRegistroCabecera) && rt.Field<int>("IdObjOrigenDato").Equals(pIdOrigenDato) && rt.Field<int>("tipoOrigenDato").Equals(pTipoOrigenDato)).Select(rt => rt.Field<int>("IdObjeto")).FirstOrDefault();
                    }
                    if(pRegistroTiempoDetalle != 0)
                    {
                        // The edit path keeps the row's origin fields and IdSincroOrigen as they
                        // were.
                        EditarDetalleTiempo(pRegistroTiempoDetalle, pFecha, pInicio, pFin, pDuracion, pIdTecnico, pIdTipoTrabajo, pIdSubTipoTrabajo, pPorDuracion, pIdTipoHorario, pRecalcularTiempo);

                        return true;
                    }
                }


                // The id comes from the detail table's NewId and fills IdObjeto, IdCliente and
                // IdServer alike.
                int maxid = dtRegistroTiempoTrabajoDetalle.NewId();
                pRegistroDetalle.SetField<int>("IdObjeto", maxid);
                pRegistroDetalle.SetField<int>("IdCliente", maxid);
                pRegistroDetalle.SetField<int>("IdServer", maxid);
                pRegistroDetalle["fecha"] = pFecha;
                pRegistroDetalle["IdObjTecnico"] = pIdTecnico;
                // If the technician lookup fails, the exception is ignored: the tecnico name stays
                // empty while IdObjTecnico is still stored.
                try
                {
                    Tecnico pTecnico = oTecnicoNE.GetByID(pIdTecnico.ToString());
                    pRegistroDetalle["tecnico"] = pTecnico.NombreApellido;
                }
                catch (Exception)
                {

                }
                pRegistroDetalle["idObjTipoTrabajoRegistroTiempoTrabajo"] = pIdTipoTrabajo;
                pRegistroDetalle["IdObjSubTipoTrabajoRegistroTiempoTrabajo"] = pIdSubTipoTrabajo;
                //calcular duracion.

                if (!pPorDuracion)
                {
                    pRegistroDetalle["inicio"] = pInicio;
                    pRegistroDetalle["fin"] = pFin;
                    // Duration is stored in minutes: inicio 09:15 and fin 10:45 give 90.
                    TimeSpan pDurationTime = pFin - pInicio;
                    pRegistroDetalle["duracion"] = pDurationTime.TotalMinutes;
                }
                else
                {
                    // Only the given minutes are stored; inicio and fin stay empty for this row.
                    pRegistroDetalle["duracion"] = pDuracion;
                }

                pRegistroDetalle["tipoorigendato"] = pTipoOrigenDato;
                // Origin id, origin type and header are the keys that later calls match on to find
                // this detail again.
                pRegistroDetalle["IdObjOrigenDato"] = pIdOrigenDato;
                pRegistroDetalle["IdSincroOrigen"] = pIdSincroOrigen;
                pRegistroDetalle["FechaOperacion"] = DateTime.Now;
                pRegistroDetalle["idObjRegistroTiempoTrabajo"] = pIdRegistroCabecera;
                // A schedule type of 0 leaves IdObjTipoHorario unset.
                if (pIdTipoHorario != 0)
                {
                    pRegistroDetalle.SetField<int>("IdObjTipoHorario", pIdTipoHorario);
                }

                if (dtRegistroTiempoTrabajoDetalle.Columns.Contains("id_sincro"))
                {
                    // A fresh id_sincro is set only when the column exists; edits and deletions
                    // replace it the same way.
                    pRegistroDetalle["id_sincro"] = Guid.NewGuid();
                }
                dtRegistroTiempoTrabajoDetalle.Rows.Add(pRegistroDetalle);

                // The total is recomputed only after the row has been added to the detail table.
                if (pRecalcularTiempo)
                {
                    DataRow pRegistroCabecera = dtRegistroTiempoTrabajo.Rows.Find(pIdRegistroCabecera);
                    // Worked: a header whose details hold 90 and 30 minutes gets TiempoEjecutado
                    // 120.
                    double pDuracionTotal = GetDuracionTotal(pIdRegistroCabecera);
                    pRegistroCabecera.SetField<double>("TiempoEjecutado", pDuracionTotal);
                    if (dtRegistroTiempoTrabajo.Columns.Contains("id_sincro"))
                    {
                        pRegistroCabecera["id_sincro"] = Guid.NewGuid();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Metodo para editar el detalle de un registro cabecera
        /// </summary>
        /// <param name="pIdDetalle">id del detalle a editar</param>
        /// <param name="pFecha">Se refiere a la fecha que se esta guardando</param>
        /// <param name="pInicio">se refiere a la hora de inicio de la tarea realizada, por el cual se calcula la duracion</param>
        /// <param name="pFin">se refiere a la hora de fin de la tarea realizada, por el cual se calcula la duracion</param>
        /// <param name="pIdTipoTrabajo">Tipo de trabajo a detallar</param>
        /// <param name="pIdSubTipoTrabajo">Subtipo de trabajo a detallar</param>
        /// <returns></returns>
        public bool EditarDetalleTiempo(int pIdDetalle, DateTime pFecha, DateTime pInicio, DateTime pFin, double pDuracion, int pIdTecnico, int pIdTipoTrabajo, int pIdSubTipoTrabajo, bool pPorDuracion = false, int pIdTipoHorario = 0, bool pRecalcularTiempo = false)
        {
            // Updates an existing detail in place and returns true. An id with no row changes
            // nothing and still returns true.
            try
            {
                dtRegistroTiempoTrabajo = GetDataTable();
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                DataRow pRegistroDetalle = dtRegistroTiempoTrabajoDetalle.Rows.Find(pIdDetalle);

                if (pRegistroDetalle != null)
                {
                    pRegistroDetalle["fecha"] = pFecha;
                    pRegistroDetalle["IdObjTecnico"] = pIdTecnico;
                    pRegistroDetalle["idObjTipoTrabajoRegistroTiempoTrabajo"] = pIdTipoTrabajo;
                    pRegistroDetalle["IdObjSubTipoTrabajoRegistroTiempoTrabajo"] = pIdSubTipoTrabajo;
                    //calcular duracion.
                    pRegistroDetalle["FechaOperacion"] = DateTime.Now;
                    if (!pPorDuracion)
                    {
                        // As when adding, inicio and fin are kept and the duration is taken from
                        // them unless pPorDuracion is set; a duration row has no inicio or fin.
                        pRegistroDetalle["inicio"] = pInicio;
                        pRegistroDetalle["fin"] = pFin;
                        TimeSpan pDurationTime = pFin - pInicio;
                        pRegistroDetalle["duracion"] = pDurationTime.TotalMinutes;
                    }
                    else
                    {
                        pRegistroDetalle["inicio"] = DBNull.Value;
                        pRegistroDetalle["fin"] = DBNull.Value;
                        pRegistroDetalle["duracion"] = pDuracion;
                    }
                    if (dtRegistroTiempoTrabajoDetalle.Columns.Contains("id_sincro"))
                    {
                        pRegistroDetalle["id_sincro"] = Guid.NewGuid();
                    }

                    if (pIdTipoHorario != 0)
                    {
                        pRegistroDetalle.SetField<int>("IdObjTipoHorario", pIdTipoHorario);
                    }

                    if (pRecalcularTiempo)
                    {
                        // The header is found through the detail's own idObjRegistroTiempoTrabajo,
                        // so callers never pass it.
                        DataRow pRegistroCabecera = dtRegistroTiempoTrabajo.Rows.Find(pRegistroDetalle["idObjRegistroTiempoTrabajo"]);
                        double pDuracionTotal = GetDuracionTotal(pRegistroCabecera.Field<int>("IdObjeto"));
                        pRegistroCabecera.SetField<double>("TiempoEjecutado", pDuracionTotal);
                        if (dtRegistroTiempoTrabajo.Columns.Contains("id_sincro"))
                        {
                            pRegistroCabecera["id_sincro"] = Guid.NewGuid();
                        }
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Marks a detail as deleted and returns true; an unknown id is ignored. The header's
        /// TiempoEjecutado is not recomputed here.
        /// </summary>
        public bool QuitarDetalle(int pIdRegistroDetalle)
        {
            try
            {


                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                DataRow pRegistroDetalle = dtRegistroTiempoTrabajoDetalle.Rows.Find(pIdRegistroDetalle);

                if (pRegistroDetalle != null)
                {
                    int pIdObjeto = pRegistroDetalle.Field<int>("IdObjeto");
                    // Delete removes a row that exists only in memory (Added) outright. For any
                    // other row, the new id_sincro is first committed with AcceptChanges, because
                    // a deleted row keeps only its original values; without that step the deleted
                    // row would still carry the old id_sincro.
                    if (pRegistroDetalle.RowState != DataRowState.Added)
                    {
                        if (dtRegistroTiempoTrabajoDetalle.Columns.Contains("id_sincro"))
                        {
                            pRegistroDetalle["id_sincro"] = Guid.NewGuid();
                        }
                        pRegistroDetalle.AcceptChanges();
                    }
                    pRegistroDetalle.Delete();
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Metodo para comprobar si ya existe algun registro de tiempo de trabajo
        /// </summary>
        /// <param name="codigo_trabajo"></param>
        /// <param name="tipo_trabajo"></param>
        /// <returns></returns>
        public bool ExisteRegistroTiempos(string codigo_trabajo, int tipo_trabajo, int pIdObjTecnico = 0)
        {
            try
            {
                // Uses the same matching as GetRegistroTiempos, so a non-zero technician id makes
                // the answer depend on that technician alone.
                DataRow pRegistroTiempos = GetRegistroTiempos(codigo_trabajo, tipo_trabajo, pIdObjTecnico);
                if (pRegistroTiempos != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Metodo para extraer el detalle de un registro cabecera (relacion uno a muchos)
        /// </summary>
        /// <param name="idRegistroTrabajo"></param>
        /// <returns></returns>
        public List<DataRow> GetDetalleRegistroTiempos(int idRegistroTrabajo, DateTime pFechaDesde = default(DateTime), DateTime pFechaHasta = default(DateTime))
        {
            // Returns display rows for one header's details, oldest first. With pFechaDesde at its
            // default, no date filter applies and pFechaHasta is ignored. Otherwise both bounds
            // are inclusive and compare only dates, so a detail at 23:30 on the last day is kept.
            // Passing only pFechaDesde keeps no rows, since the upper bound is then the minimum
            // date.
            try
            {
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                List<DataRow> pListaDetalle = new List<DataRow>();
                if(pFechaDesde == default(DateTime))
                {
                    // DataTable.Select returns only current rows, so deleted details are left out;
                    // the LINQ sort by fecha then orders them again.
                    pListaDetalle = dtRegistroTiempoTrabajoDetalle.Select("IdObjRegistroTiempoTrabajo=" + idRegistroTrabajo.ToString(), "fecha asc").ToList();
                    pListaDetalle = pListaDetalle.AsEnumerable().OrderBy(x => x.Field<DateTime>("fecha")).Select(r => r).ToList();
                }
                else
                {
                    pListaDetalle = dtRegistroTiempoTrabajoDetalle.Select("IdObjRegistroTiempoTrabajo=" + idRegistroTrabajo.ToString(), "fecha asc").ToList();
                    pListaDetalle = pListaDetalle.AsEnumerable().OrderBy(x => x.Field<DateTime>("fecha")).ThenBy(x => x.Field<int>("IdObjeto")).Where(r => r.Field<DateTime>("fecha").Date >= pFechaDesde.Date && r.Field<DateTime>("fecha").Date <= pFechaHasta.Date).ToList();
                }
                // The returned rows belong to this new local table, not to the detail table, so
                // changing them changes no stored data.
                DataTable dtSalida = new DataTable();
                dtSalida.Columns.Add("IdObjeto", typeof(int));
                dtSalida.Columns.Add("fecha", typeof(DateTime));
                dtSalida.Columns.Add("tecnico", typeof(string));
                dtSalida.Columns.Add("inicio", typeof(string));
                dtSalida.Columns.Add("fin", typeof(string));
                dtSalida.Columns.Add("tiempo_acumulado", typeof(string));
                dtSalida.Columns.Add("fuente", typeof(string));



                List<DataRow> pListaSalidaComentado = new List<DataRow>();

                int pContadorIndex = 1;
                int pContador = 1;
                foreach (DataRow pRegistroDetalle in pListaDetalle)
                {
                    int pTipoOrigen = pRegistroDetalle.Field<int>("tipoOrigenDato");
                    DataRow row = dtSalida.NewRow();



                    DateTime pFechaAux = pRegistroDetalle.Field<DateTime>("fecha");
                    int pIdObjeto = pRegistroDetalle.Field<int>("IdObjeto");
                    // For ids below zero, the shown fecha moves forward by the row's 1-based
                    // position in seconds, counting every row in the list, so the third row gains
                    // three seconds. The final sort uses this shifted value.
                    if(pIdObjeto < 0)
                    {
                        pFechaAux = pFechaAux.AddSeconds(pContador);
                        row.SetField<DateTime>("fecha", pFechaAux);
                    }
                    else
                    {
                        row.SetField<DateTime>("fecha", pRegistroDetalle.Field<DateTime>("fecha"));
                    }

                    row.SetField<int>("IdObjeto", pRegistroDetalle.Field<int>("IdObjeto"));
                    row.SetField<string>("tecnico", pRegistroDetalle.Field<string>("tecnico"));
                    // inicio and fin stay empty in the output when the detail has none, as with
                    // duration-only rows.
                    if (pRegistroDetalle["inicio"] != DBNull.Value)
                    {
                        DateTime pHoraInicio = pRegistroDetalle.Field<DateTime>("inicio");
                        row.SetField<string>("inicio", pHoraInicio.ToHHMMString());
                    }
                    if (pRegistroDetalle["fin"] != DBNull.Value)
                    {
                        DateTime pHoraFin = pRegistroDetalle.Field<DateTime>("fin");
                        row.SetField<string>("fin", pHoraFin.ToHHMMString());
                    }
                    TimeSpan time = TimeSpan.FromMinutes(pRegistroDetalle.Field<double>("duracion"));
                    // Hours include whole days, so 1530 minutes show as "25:30"; seconds are
                    // dropped, so 90.5 minutes show as "01:30".
                    string timeStr = string.Format("{0:00}:{1:00}", time.Days * 24 + time.Hours, time.Minutes);
                    row.SetField<string>("tiempo_acumulado", timeStr);
                    string pFuenteString = "";
                    // An origin type outside the enum leaves fuente empty.
                    switch (pTipoOrigen)
                    {
                        case (int)OrigenDatoTrabajoRT.Programa360:
                            pFuenteString = "Seguimiento de Actividad";
                            break;
                        case (int)OrigenDatoTrabajoRT.PC:
                            pFuenteString = "Partes Diarios de Asistencia";
                            break;
                        case (int)OrigenDatoTrabajoRT.App:
                            pFuenteString = "Acciones";
                            break;
                        case (int)OrigenDatoTrabajoRT.Manual:
                            pFuenteString = "Entrada Manual";
                            break;
                    } 
                    row.SetField<string>("fuente", pFuenteString);
                    dtSalida.Rows.Add(row);
                    // AcceptChanges leaves each output row in the Unchanged state.
                    row.AcceptChanges();
                    pListaSalidaComentado.Add(row);
                    pContadorIndex++;
                    pContador++;
                }
                // Sorted by the shown fecha, with ties broken by IdObjeto.
                pListaSalidaComentado = pListaSalidaComentado.AsEnumerable().OrderBy(x => x.Field<DateTime>("fecha")).ThenBy(x => x.Field<int>("IdObjeto")).Select(r => r).ToList();
                return pListaSalidaComentado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sums the duracion minutes of one header's current details. Select leaves out deleted
        /// rows and null durations are skipped, so 90, 30 and a null give 120, and a header with no
        /// details gives 0.
        /// </summary>
        public double GetDuracionTotal(int idRegistroTrabajo)
        {
            try
            {
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
                List<DataRow> pListaDetalle = new List<DataRow>();
                pListaDetalle = dtRegistroTiempoTrabajoDetalle.Select("IdObjRegistroTiempoTrabajo=" + idRegistroTrabajo.ToString(), "IdObjeto asc").ToList();
                double pTiempoAcumulado = 0;
                foreach (DataRow pRegistroDetalle in pListaDetalle)
                {
                    if (pRegistroDetalle["duracion"] != DBNull.Value)
                    {
                        pTiempoAcumulado += pRegistroDetalle.Field<double>("duracion");
                    }
                }
                return pTiempoAcumulado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reloads both cached tables without changing any rows.
        /// </summary>
        public void refreshDataSource()
        {
            try
            {
                dtRegistroTiempoTrabajo = GetDataTable();
                dtRegistroTiempoTrabajoDetalle = oRegistroTiempoTrabajoDetalleNE.GetDataTable();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Records a start-to-end stretch from an outside source against a job, but only when the
        /// configuration names that source for the job's type. Returns true when the source is not
        /// the configured one (nothing is stored). Otherwise it returns AgregarDetalleTiempo's
        /// result for a positive stretch, and false for a zero or negative stretch or after logging
        /// any exception.
        /// </summary>
        public bool ArrastrarTiemposTrabajoInicioFin(string pCodigoTrabajo, int pTipoTrabajo, int pIdCentro, DateTime pHoraInicio, DateTime pHoraFin, int pTipoOrigenDato, int pIdOrigenDato, string pIdSincroOrigen, DateTime pFecha, int pTipoHorario = 0, int pIdTecnico = 0, int pIdTipoEquipamiento = 0, bool pGuardarCambios = true)
        {
            try
            {
                //preguntamos en base al tipo de origen.
                ConfigApp pConfig = oConfigNE.Get();



                // A technician id of 0 means the current technician from DataProvider.
                if (pIdTecnico == 0)
                {
                    pIdTecnico = DataProvider.IdObjTecnico;
                }
                bool pPermitirEntrada = false;
                switch (pTipoTrabajo)
                {
                    case (int)TipoRegistroTiempo.REVISION:
                        // Example: if tipoRegistroTiempoTrabajoCorrectivo holds 3 (App), a
                        // corrective action sent with origin 2 (PC) is skipped, while one sent
                        // with origin 3 goes on. A type with no case here is never allowed.
                        if(pConfig.tipoRegistroTiempoTrabajoRevision == pTipoOrigenDato)
                        {
                            pPermitirEntrada = true;
                        }
                        break;
                    case (int)TipoRegistroTiempo.ACCION_CORRECTIVA:
                        if (pConfig.tipoRegistroTiempoTrabajoCorrectivo == pTipoOrigenDato)
                        {
                            pPermitirEntrada = true;
                        }
                        break;
                    case (int)TipoRegistroTiempo.INSTALACIONES:
                        if (pConfig.tipoRegistroTiempoTrabajoInstalacion == pTipoOrigenDato)
                        {
                            pPermitirEntrada = true;
                        }
                        break;
                    case (int)TipoRegistroTiempo.RECOGIDA:
                        if (pConfig.tipoRegistroTiempoTrabajoRecogida == pTipoOrigenDato)
                        {
                            pPermitirEntrada = true;
                        }
                        break;
                    case (int)TipoRegistroTiempo.ENTREGA:
                        if (pConfig.tipoRegistroTiempoTrabajoEntrega == pTipoOrigenDato)
                        {
                            pPermitirEntrada = true;
                        }
                        break;
                }
                if (pPermitirEntrada)
                {
                    TimeSpan pTimeSpan = pHoraFin - pHoraInicio;
                    string pContrato = "";
                    int pIdRegistroCabecera = 0;
                    // The header is found or created before the stretch is checked, so a job gets
                    // a header even when no time is added.
                    if (!ExisteRegistroTiempos(pCodigoTrabajo, pTipoTrabajo))
                    {
                        pIdRegistroCabecera = AgregarCabecera(pIdCentro, pContrato, pCodigoTrabajo, pTipoTrabajo, pIdTecnico, pFecha, pIdTipoEquipamiento);
                    }
                    else
                    {
                        DataRow pRegistro = GetRegistroTiempos(pCodigoTrabajo, pTipoTrabajo);
                        pIdRegistroCabecera = pRegistro.Field<int>("IdObjeto");
                    }
                    if (pTimeSpan.TotalMinutes > 0)
                    {
                        // Passes work type 0 and pRecalcularTiempo true, so an existing detail
                        // with the same origin id and type on this header is overwritten and
                        // TiempoEjecutado is recomputed. The 0 duration goes unused, because the
                        // minutes come from the two times.
                        bool pGuardado = AgregarDetalleTiempo(pFecha, pHoraInicio, pHoraFin, 0, pIdRegistroCabecera, pIdTecnico, 0, 0, false, pTipoHorario, pIdOrigenDato, pIdSincroOrigen, pTipoOrigenDato, true);
                        // Changes are saved through Global.GuardarCambiosLocalesGeneralDirecto
                        // only when pGuardarCambios is set; otherwise the caller has to save them.
                        if (pGuardarCambios)
                        {
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }
                        return pGuardado;
                    }
                    else
                    {
                        if(pGuardarCambios)
                        {
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Records a given number of minutes from a source against a job, with no configuration
        /// check, and creates the header if it is missing. Unlike the start-to-end variant, it
        /// never saves the changes itself. It returns true for a positive duration whatever
        /// AgregarDetalleTiempo returns, and false otherwise or after logging an exception.
        /// </summary>
        public bool ArrastrarTiemposTrabajoDuracion(string pCodigoTrabajo, int pTipoTrabajo, int pIdCentro, double pDuracion, int pTipoOrigenDato, int pIdOrigenDato, string pIdSincroOrigen, DateTime pFecha, int pTipoHorario = 0, int pIdTipoTrabajo = 0, int pIdTipoSubTrabajo = 0, int pIdTipoEquipamiento = 0, int pIdTecnico = 0)
        {
            try
            {
                string pContrato = "";
                int pIdRegistroCabecera = 0;
                if (pIdTecnico == 0)
                {
                    pIdTecnico = DataProvider.IdObjTecnico;
                }
                if (!ExisteRegistroTiempos(pCodigoTrabajo, pTipoTrabajo))
                {
                    pIdRegistroCabecera = AgregarCabecera(pIdCentro, pContrato, pCodigoTrabajo, pTipoTrabajo, pIdTecnico, pFecha, pIdTipoEquipamiento);

                }
                else
                {
                    DataRow pRegistro = GetRegistroTiempos(pCodigoTrabajo, pTipoTrabajo);
                    pIdRegistroCabecera = pRegistro.Field<int>("IdObjeto");
                }
                // The header already exists at this point, even when pDuracion is 0 or less.
                if (pDuracion > 0)
                {
                    // The day's start is passed as inicio and fin, but duration mode ignores them
                    // for a new row; if an existing detail from the same source is matched,
                    // EditarDetalleTiempo clears both.
                    bool pGuardado = AgregarDetalleTiempo(pFecha, pFecha.Date, pFecha.Date, pDuracion, pIdRegistroCabecera, pIdTecnico, pIdTipoTrabajo, pIdTipoSubTrabajo, true, pTipoHorario, pIdOrigenDato, pIdSincroOrigen, pTipoOrigenDato, true);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                return false;
            }
        }


    }

    /// <summary>
    /// Where a time detail came from (tipoOrigenDato): activity tracking, daily attendance sheets
    /// (ParteDiarioAsistenciaGestion passes 2), work actions (AccionCorrectivaNE passes 3) or
    /// typed in by hand.
    /// </summary>
    public enum OrigenDatoTrabajoRT
    {
        /// <summary>
        /// These values are stored in tipoOrigenDato, compared with the per-type settings in
        /// ArrastrarTiemposTrabajoInicioFin and mapped to the fuente labels in
        /// GetDetalleRegistroTiempos.
        /// </summary>
        Programa360 = 1,
        PC = 2,
        App = 3,
        Manual = 4
    }

    /// <summary>
    /// Kind of work a time register belongs to: the linked document types (revision 100,
    /// corrective 101, installation 102, pickup 105, delivery 107).
    /// </summary>
    public enum TipoRegistroTiempo
    {
        /// <summary>
        /// REVISION is handled only in ArrastrarTiemposTrabajoInicioFin. The lookups in
        /// GuardarCabeceraRegistroTiempos and AgregarCabecera have no case for it, so its header
        /// there gets equipment type 0 and no linked document id.
        /// </summary>
        REVISION = 100,
        ACCION_CORRECTIVA = 101,
        INSTALACIONES = 102,
        RECOGIDA = 105,
        ENTREGA = 107
    }
}
