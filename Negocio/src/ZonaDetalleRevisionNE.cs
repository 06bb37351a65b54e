/*
 * Queries and updates the zone detail rows of a revision, which live in the table that the base
 * GetDataTable returns. The existence checks skip deleted and detached rows, compare FechaPrevista
 * as the text that ToShortDateString2 produces (the same form AgregarZonaVacia stores) and return
 * false when the table is null. GetRegistrosEstado picks the rows whose status is in progress or
 * completed, and GetCantidadEstadoZonaRevision counts those rows for one revision code.
 * AgregarZonaVacia adds a placeholder row for a zone when the revision has none and, for a new
 * zone, builds and saves an empty revision file through GestorArchivos.
 */
using BaseNegocio;
using Data;
using Datos;
using Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Negocio
{
    public class ZonaDetalleRevisionNE : BaseNE<ZonaDetalleRevision>
    {
        public ZonaDetalleRevisionNE()
            : base()
        {
            this.Iniciar();
        }

        public ZonaDetalleRevision GetByID(string strID)
        {
            ZonaDetalleRevision obj = base.GetByID(strID);
            return obj;
        }

        /// <summary>
        /// Forwards to the base GetAll with intTop 0.
        /// </summary>
        public List<ZonaDetalleRevision> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                List<ZonaDetalleRevision> objLst = base.GetAll(filtro, orden ,0);
                return objLst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona solicitada con los parámetros respectivos
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="pIdZona">Zona de la revisión </param>
        /// <param name="idTipoEquipamiento">Tipo de equipamiento </param>
        public bool ExisteZonaDetalleTipoEquipamiento(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int pIdZona, int idTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // Matches live rows on date text, centre, zone, child equipment type and
                    // revision code, and Any stops at the first match. Each column is read with
                    // Field and compared with Equals, so a null FechaPrevista or CodigoRevision,
                    // or a DBNull in an Int32 column, throws; the exception is rethrown.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>

                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjZona").Equals(pIdZona) &&
                                                                 dz.Field<Int32>("IdObjTipoEquipamientoHijo").Equals(idTipoEquipamiento) &&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)
                                                                 ).Any();
                   
                    return existeZona;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona solicitada con los parámetros respectivos
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="pIdZona">Zona de la revisión </param>
        /// <param name="pListaIdsTiposEquipamientos">Tipos de equipamiento </param>
        public bool ExisteZonaDetalleTipoEquipamientos(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int pIdZona, 
                                                       List<int> pListaIdsTiposEquipamientos, string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // Same test as ExisteZonaDetalleTipoEquipamiento, except that the child
                    // equipment type only has to be in pListaIdsTiposEquipamientos. An empty list
                    // gives false, and List.Contains scans the list for each row that passes the
                    // earlier conditions.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>

                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjZona").Equals(pIdZona) &&
                                                                 pListaIdsTiposEquipamientos.Contains(dz.Field<Int32>("IdObjTipoEquipamientoHijo")) &&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)
                                                                 ).Any();
                    return existeZona;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona solicitada con los parámetros respectivos
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="idTipoEquipamiento">Tipo de equipamiento </param>
        public bool ExisteRevisionDetalleTipoEquipamiento(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int idTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // Same test without the zone column, so a matching row in any zone of the
                    // centre counts.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>
                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjTipoEquipamientoHijo").Equals(idTipoEquipamiento) &&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)
                                                                 ).Any();
                    return existeZona;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona solicitada con los parámetros respectivos
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="pIdZona">Zona de la revisión </param>
        public bool ExisteZonaDetalleSistema(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int pIdZona, int idTipoEquipamientoSistema, 
                                             string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // Matches on the system equipment type column, IdObjTipoEquipamientoSistema,
                    // instead of the child type, within one zone.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>
                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjZona").Equals(pIdZona) &&
                                                                 dz.Field<Int32>("IdObjTipoEquipamientoSistema").Equals(idTipoEquipamientoSistema) &&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)
                                                                 ).Any();
                    return existeZona;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona solicitada con los parámetros respectivos
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="idTipoEquipamientoSistema">Tipo de equipamiento del sistema </param>
        public bool ExisteZonaDetalleSistemaCentro(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int idTipoEquipamientoSistema,
                                             string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // Looks for the system equipment type across every zone of the centre, with no
                    // zone condition.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>
                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjTipoEquipamientoSistema").Equals(idTipoEquipamientoSistema) &&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)
                                                                 ).Any();
                    return existeZona;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> 
        /// Comprueba si la zona solicitada es una zona vacía creada en el dispositivo
        /// </summary>
        /// <param name="pFechaPrevista"> Fecha de la revisión </param> 
        /// <param name="pIdCentro">Centro de la revisión </param>
        /// <param name="pIdPeriodicidad">Periodicidad de la revisión </param>
        /// <param name="pIdZona">Zona de la revisión </param> 
        public bool EsZonaVaciaCreadaEnDispositivo(DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, int pIdZona, string pCodigoRevision)
                  
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                if (dtZonaDetalle != null)
                {
                    // A row counts only if EsZona is esZona.Vacio and IdObjGrupoEquipamiento is
                    // -1. AgregarZonaVacia writes -1 only when called with pNuevaZona true and 0
                    // otherwise, so placeholders added without that flag give false here.
                    var existeZona = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                                 .Where(dz =>
                                                                 dz.Field<String>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                                 dz.Field<Int32>("IdObjCentro").Equals(pIdCentro) &&
                                                                 dz.Field<Int32>("IdObjZona").Equals(pIdZona)&&
                                                                 dz.Field<String>("CodigoRevision").Equals(pCodigoRevision)&&
                                                                 dz.Field<Int32>("EsZona").Equals((Int32)ZonaDetalleRevision.esZona.Vacio) &&
                                                                 dz.Field<Int32>("IdObjGrupoEquipamiento").Equals(-1)
                                                                 ).Any();
                    return existeZona;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene los datos específicos para el resumen de zona.
        /// </summary> 
        public IEnumerable<DataRow> GetRegistrosEstado()
        {
            try
            {
                DataTable dtZonaDetalle = GetDataTable();
                // Unlike the existence checks, this does not guard against a null table or a
                // null TipoEstadoItem; the comparison is case-insensitive via ToLower.
                List<DataRow> filas = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached).Where(dt => 
                                            dt.Field<String>("TipoEstadoItem").ToLower().Equals("en proceso")  ||
                                            dt.Field<String>("TipoEstadoItem").ToLower().Equals("completada")
                                            ).ToList();
                // The filtered rows are copied into a List, so the result does not change when
                // rows are later added to or removed from the table, although it holds the same
                // DataRow objects.
                return filas;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Obtiene el número de procesos en estado de revisión para la zona seleccionada
        /// </summary>  
        public int GetCantidadEstadoZonaRevision(RevisionPlanificadaTecnico pRevision ,IEnumerable<DataRow> pFilas)
        {
            // Counts the rows in pFilas whose CodigoRevision equals pRevision.Codigo; for example,
            // three rows of which two carry the revision's code give 2. Rows that have become
            // deleted or detached since pFilas was built, for instance by GetRegistrosEstado, are
            // dropped again here, and a null pFilas gives 0.
            try
            {
                if (pFilas!=null)
                {
                    int cantidad = pFilas.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached)
                                                    .Where(fd => 
                                                           fd.Field<String>("CodigoRevision").Equals(pRevision.Codigo)).Count();
                    return cantidad;
                }
                return 0;
            }
            catch (Exception e)
            {
                // The message is written to Consola before rethrowing, so the failure is logged
                // even if a caller catches it silently.
                Consola.WriteLine("Error GetCantidadEstadoZonaRevision:" + e.Message);
                throw e;
            }
        }

        /// <summary> 
        /// Comprueba si existe el registro de la zona vacía y si no lo crea
        /// </summary>
        /// <param name="pRevisionPlanificada"> Datos básicos de la revisión </param>
        /// <param name="idZona"> IdObjZona de la revisión </param>
        /// <param name="idZonaDetalleRevision"> Id de la zona detalle creada </param>
        public int AgregarZonaVacia(RevisionPlanificadaTecnico pRevisionPlanificada, Int32 idZona, ref Int64 idZonaDetalleRevision,
                                           string pCodigoRevision, bool reintentar = false, bool pNuevaZona = false)
        {
            try
            {
                // Used only for the ExisteRevision check further down.
                RevisionNE oRevisionNe = new Negocio.RevisionNE();
                DataTable dtZonaDetalle = GetDataTable(); 
                // Counts the live rows for this revision code and zone. Date, centre and
                // periodicity are not compared here, so a row with the same code and zone from any
                // date prevents the insert. Rows whose CodigoRevision is DBNull are excluded
                // before the Equals test.
                var filaZonaVacia = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached).Where(dataRow => !dataRow["CodigoRevision"].Equals(DBNull.Value)).Where(dataRow => dataRow["CodigoRevision"].Equals(pCodigoRevision)).Where(zd => 
                                                                       (zd.Field<Int32>("IdObjZona").Equals(idZona))).Count();
                // A row is inserted only when none exists; otherwise idZonaDetalleRevision keeps
                // the value the caller passed in.
                if (filaZonaVacia == 0)
                {
                    // NewRow takes the table's schema, but the row does not belong to the table
                    // until Rows.Add below.
                    DataRow nuevaZonaVacia = dtZonaDetalle.NewRow();
                    Int64 idObjeto = 1;

                    if (dtZonaDetalle.Rows.Count > 0)
                    {
                        // The new id is one more than the largest IdObjeto among rows not marked
                        // deleted: ids 4 and 9 give 10, and an empty table gives 1.
                        idObjeto = dtZonaDetalle.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Max(t => t.Field<Int64>("IdObjeto")) + 1;
                    }

                    nuevaZonaVacia.SetField<Int64>("IdObjeto", idObjeto);
                    nuevaZonaVacia.SetField<Int64>("IdCliente", idObjeto);
                    nuevaZonaVacia.SetField<Int64>("IdServer", idObjeto);
                    nuevaZonaVacia.SetField<Int32>("IdObjZona", idZona);
                    nuevaZonaVacia.SetField<String>("Sistema", "");
                    nuevaZonaVacia.SetField<Int32>("IdObjTipoEquipamientoSistema", 0);
                    nuevaZonaVacia.SetField<String>("TipoEquipamientoHijo", "");
                    nuevaZonaVacia.SetField<Int32>("IdObjTipoEquipamientoHijo", 0);
                    nuevaZonaVacia.SetField<Int32>("IdObjCentro", pRevisionPlanificada.IdObjCentro);
                    // Marks the row as an empty zone with zero counts and no equipment type or
                    // system; FechaPrevista is stored with ToShortDateString2, the same text the
                    // existence checks compare against.
                    nuevaZonaVacia.SetField<Int32>("EsZona", (Int32)ZonaDetalleRevision.esZona.Vacio);
                    nuevaZonaVacia.SetField<String>("EstadoItem", "Total: 0   Revisados: 0   Anomalias: 0");
                    nuevaZonaVacia.SetField<String>("FechaPrevista", pRevisionPlanificada.FechaPrevista.ToShortDateString2());
                    nuevaZonaVacia.SetField<Int32>("IdObjPeriodicidad", pRevisionPlanificada.IdObjPeriodicidad);
                    nuevaZonaVacia.SetField<String>("Periodicidad", "");

                    // -1 is the group id that EsZonaVaciaCreadaEnDispositivo looks for, so only
                    // rows added with pNuevaZona true are recognised there.
                    if (!pNuevaZona)
                    {
                        nuevaZonaVacia.SetField<Int32>("IdObjGrupoEquipamiento", 0);
                    }
                    else
                    {
                        nuevaZonaVacia.SetField<Int32>("IdObjGrupoEquipamiento", -1);
                    }

                    // Sin Comenzar is neither en proceso nor completada, so GetRegistrosEstado
                    // leaves this row out until its status changes.
                    nuevaZonaVacia.SetField<String>("TipoEstadoItem", "Sin Comenzar");
                    nuevaZonaVacia.SetField<String>("EstadoItemConjunto", "Total: 0   Revisados: 0   Anomalias: 0");
                    nuevaZonaVacia.SetField<String>("TipoEstadoItemConjunto", "Sin Comenzar");
                    nuevaZonaVacia.SetField<String>("DetalleSistema", "");
                    nuevaZonaVacia.SetField<String>("CodigoRevision", pCodigoRevision);
                    // Adding the row puts it in the Added state, so the existence checks, which
                    // skip only deleted and detached rows, see it at once.
                    dtZonaDetalle.Rows.Add(nuevaZonaVacia);
                    // PermitirGuardar is raised just before the save. It is set back to false at
                    // the end of the method, or in the branch where the empty revision data set is
                    // null.
                    DataService.PermitirGuardar = true;
                    GestorArchivos.GuardarArchivoCambiosGeneral();
                    // The caller receives the new id only when a row was inserted here.
                    idZonaDetalleRevision = idObjeto;

                    //crear la revisión al agregar una nueva zona en caso de que no exista
                }

                // Runs whether or not a row was inserted. For a new zone that has no revision yet
                // for this centre, date, periodicity, zone and code, it builds and saves an empty
                // revision data set. This part uses pRevisionPlanificada.Codigo, while the zone
                // row above uses pCodigoRevision.
                if (pNuevaZona && !oRevisionNe.ExisteRevision(pRevisionPlanificada.IdObjCentro, pRevisionPlanificada.FechaPrevista, pRevisionPlanificada.IdObjPeriodicidad, idZona, pRevisionPlanificada.Codigo))
                {
                    // GetDataSetRevisionVacio receives the same centre, periodicity, date text,
                    // zone and code that GenerateIDArchivoRevision later uses for the file id, so
                    // the stored data set and its id describe the same revision.
                    DataSet tempDs = GestorArchivos.GetDataSetRevisionVacio(pRevisionPlanificada.IdObjCentro, pRevisionPlanificada.IdObjPeriodicidad,
                                        pRevisionPlanificada.FechaPrevista.ToShortDateString2(), idZona, pRevisionPlanificada.Codigo);
                    if (tempDs != null)
                    {
                        // The binary remoting format makes the data set serialize in binary form;
                        // the main data set and the new one are both passed to SetReadOnlyColumns
                        // with false before the new one is stored.
                        tempDs.RemotingFormat = SerializationFormat.Binary;
                        DataService.SetReadOnlyColumns(false, GestorArchivos.ArchivoDat.Ds);
                        DataService.SetReadOnlyColumns(false, tempDs);
                        String strFecha = pRevisionPlanificada.FechaPrevista.ToShortDateString2();
                        String idArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(pRevisionPlanificada.IdObjCentro, pRevisionPlanificada.IdObjPeriodicidad, strFecha, idZona, pRevisionPlanificada.Codigo, true);
                        // The new data set becomes the current revision file in GestorArchivos and
                        // is registered in dicArchivosRevision under its generated id.
                        GestorArchivos.ArchivoDatRevision.Ds = tempDs;
                        GestorArchivos.ArchivoDatRevision.IdArchivoRevision = idArchivoRevision;
                        // AcceptChanges sets every row of the new data set to Unchanged, so it
                        // starts with no pending edits.
                        GestorArchivos.ArchivoDatRevision.Ds.AcceptChanges();
                        // Remove comes first because Dictionary.Add throws on an existing key,
                        // while Remove does nothing when the key is absent; together they replace
                        // any earlier entry for this revision file.
                        GestorArchivos.dicArchivosRevision.Remove(idArchivoRevision);
                        GestorArchivos.dicArchivosRevision.Add(idArchivoRevision, GestorArchivos.ArchivoDatRevision.Ds);
                        DataService.PermitirGuardar = true;
                        GestorArchivos.GuardarArchivoDatRevision(false);
                        GestorArchivos.CloseZonaRevision();
                    }
                    else
                    {
                        // No empty revision could be built. Without reintentar, an Exception with
                        // the message descargar_zonas is thrown; with reintentar, the method
                        // returns 0. In both cases a placeholder row inserted above stays in the
                        // table and has already been saved.
                        DataService.PermitirGuardar = false;
                        if (!reintentar)
                        {
                          throw new Exception("descargar_zonas");
                        }
                        else 
                        {
                            return 0;
                        }
                    }
                }

                DataService.PermitirGuardar = false;
                // 1 means the method finished, including when the row already existed and nothing
                // was added or built; 0 comes only from the retry branch.
                return 1;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }        

    }
}
