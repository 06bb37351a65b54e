/*
 * Equipment and anomaly lookups, plus catalogue defaults, for corrective actions, all run as LINQ
 * queries over in-memory DataTables held by the class. Most queries skip rows whose RowState is
 * Deleted or Detached, so rows pending deletion or not yet added are ignored. When an equipment
 * type has a non-zero SistemaHeredable, the equipment queries match its direct child types instead
 * of the type itself. GuardarNuevaCapturaEquipo is the only method that writes: it adds an image
 * row while holding lockObject. Each default getter finds the first catalogue row flagged
 * pordefecto = 1 and reloads that entity through the matching NE object's GetByID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<AccionCorrectiva>
    {
        /// <summary>
        /// Returns the equipment rows in the given centre and zone that have at least one
        /// anomaly-detail row for the revision code with Resuelta equal to 0 and an empty
        /// CodigoCorrectivo. Equipment is joined to anomalies on IdObjeto = IdObjEquipamiento, so
        /// an item with three such anomalies yields three joined results. Distinct reduces these to
        /// one because they are the same DataRow instance.
        /// </summary>
        public List<DataRow> GetEquipamientosConAnomalias(int idTipoEquipamiento, int idCentro, int idZona, string pCodigoRevision)
        {
            try
            {
                ZonaDetalleAnomaliaNE zonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();
                // The anomaly detail table is fetched from ZonaDetalleAnomaliaNE on every call,
                // while the equipment rows come from the class field dtEquipamientosGeneral.
                DataTable dtZonaDetalleAnomalias = zonaDetalleAnomaliaNE.GetDataTable();

                // The type id is passed to GetByID as a string. The result is dereferenced on the
                // next line without a null check.
                TipoEquipamiento tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString());

                IEnumerable<DataRow> dataRows = null;
                // When SistemaHeredable is 0, rows must carry exactly this type id. Otherwise only
                // direct children count: for parent type 5 with children 7 and 9, equipment of
                // type 7 or 9 matches and type 5 does not.
                if (tipoEquipamiento.SistemaHeredable == 0)  //SISTEMAOHEREDABLE
                {
                    try
                    {
                        // This first attempt reads Resuelta as byte. ToList forces the query to
                        // run inside this try, so an InvalidCastException from Field<byte> lands
                        // in the catch below. The catch repeats the same query reading Resuelta as
                        // double.
                        dataRows = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                    join ra in dtZonaDetalleAnomalias.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached) on e.Field<int>("IdObjeto") equals ra.Field<int>("IdObjEquipamiento")
                                    where e.Field<int>("IdObjCentro").Equals(idCentro) &&
                                    e.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) &&
                                    ra.Field<string>("CodigoRevision").Equals(pCodigoRevision) &&
                                    ra.Field<byte>("Resuelta").Equals((byte)0) &&
                                    ra.Field<string>("CodigoCorrectivo").Equals("") &&
                                    ra.Field<int>("IdObjZona").Equals(idZona)
                                    select e).Distinct().ToList();
                    }
                    catch (Exception ex)
                    {
                        // Fallback that reads Resuelta as double. It is left deferred, so it only
                        // runs at the ToList near the end of the method, and any error then goes
                        // to the outer catch.
                        dataRows = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                    join ra in dtZonaDetalleAnomalias.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached) on e.Field<int>("IdObjeto") equals ra.Field<int>("IdObjEquipamiento")
                                    where e.Field<int>("IdObjCentro").Equals(idCentro) &&
                                    e.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) &&
                                    ra.Field<string>("CodigoRevision").Equals(pCodigoRevision) &&
                                    ra.Field<double>("Resuelta").Equals(0d) &&
                                    ra.Field<string>("CodigoCorrectivo").Equals("") &&
                                    ra.Field<int>("IdObjZona").Equals(idZona)
                                    select e).Distinct();
                    }
                }
                else
                {
                    DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();
                    // Collects the ids of every type whose IdObjTipoEquipamiento_Padre equals this
                    // type's IdObjeto. Rows with DBNull are filtered out first, because Field<int>
                    // cannot read a null into a non-nullable int.
                    int[] idTipoEquipamientoHijos = (from r in dtTipoEquipamiento.AsEnumerable().Where(r => r["IdObjTipoEquipamiento_Padre"] != DBNull.Value)
                                                     where r.Field<int>("IdObjTipoEquipamiento_Padre").Equals(tipoEquipamiento.IdObjeto)
                                                     select r.Field<int>("IdObjeto")).ToArray();
                    // Same byte-then-double retry as the non-inheritable branch. Here the type
                    // test is membership in the child id array.
                    try
                    {
                        dataRows = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                    join ra in dtZonaDetalleAnomalias.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached) on e.Field<int>("IdObjeto") equals ra.Field<int>("IdObjEquipamiento")
                                    where e.Field<int>("IdObjCentro").Equals(idCentro) && (idTipoEquipamientoHijos.Contains(e.Field<int>("IdObjTipoEquipamiento"))) &&
                                    ra.Field<string>("CodigoRevision").Equals(pCodigoRevision) &&
                                    ra.Field<byte>("Resuelta").Equals((byte)0) &&
                                    ra.Field<int>("IdObjZona").Equals(idZona) &&
                                    ra.Field<string>("CodigoCorrectivo").Equals("")
                                    select e).Distinct().ToList();
                    }
                    catch (Exception ex)
                    {
                        dataRows = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                    join ra in dtZonaDetalleAnomalias.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached) on e.Field<int>("IdObjeto") equals ra.Field<int>("IdObjEquipamiento")
                                    where e.Field<int>("IdObjCentro").Equals(idCentro) && (idTipoEquipamientoHijos.Contains(e.Field<int>("IdObjTipoEquipamiento"))) &&
                                    ra.Field<string>("CodigoRevision").Equals(pCodigoRevision) &&
                                    ra.Field<double>("Resuelta").Equals(0d) &&
                                    ra.Field<int>("IdObjZona").Equals(idZona) &&
                                    ra.Field<string>("CodigoCorrectivo").Equals("")
                                    select e).Distinct();
                    }
                }
                // Materializes whichever query was chosen. For the double fallback, this is where
                // the query actually executes.
                return dataRows.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns equipment rows in the given centre whose zone column IdObjZona_Centro equals
        /// idZona, with Activo = 1 and ExcluirRevision = 0, whether or not they have anomalies.
        /// Only Deleted rows are excluded here; Detached rows are not filtered.
        /// </summary>
        public List<DataRow> GetEquipamientosGeneral(int idTipoEquipamiento, int idCentro, int idZona)
        {
            try
            {
                TipoEquipamiento tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString());

                IEnumerable<DataRow> dataRows = null;
                // Same type selection as above: an exact type match when SistemaHeredable is 0,
                // otherwise the direct child types of this type.
                if (tipoEquipamiento.SistemaHeredable == 0)  //SISTEMAOHEREDABLE
                {
                    dataRows = from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                               where e.Field<int>("IdObjCentro").Equals(idCentro) &&
                               e.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) &&
                               e.Field<byte>("Activo").Equals((byte)1) &&
                               e.Field<byte>("ExcluirRevision").Equals((byte)0) &&
                               e.Field<int>("IdObjZona_Centro").Equals(idZona)
                               select e;
                }
                else
                {
                    DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();
                    // Child type ids are derived exactly as in GetEquipamientosConAnomalias. The
                    // parent type is not included, so an inheritable type with no children yields
                    // an empty list.
                    int[] idTipoEquipamientoHijos = (from r in dtTipoEquipamiento.AsEnumerable().Where(r => r["IdObjTipoEquipamiento_Padre"] != DBNull.Value)
                                                     where r.Field<int>("IdObjTipoEquipamiento_Padre").Equals(tipoEquipamiento.IdObjeto)
                                                     select r.Field<int>("IdObjeto")).ToArray();

                    dataRows = from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                               where e.Field<int>("IdObjCentro").Equals(idCentro) && (idTipoEquipamientoHijos.Contains(e.Field<int>("IdObjTipoEquipamiento"))) &&
                               e.Field<byte>("Activo").Equals((byte)1) &&
                               e.Field<byte>("ExcluirRevision").Equals((byte)0) && e.Field<int>("IdObjZona_Centro").Equals(idZona)
                               select e;
                }

                // The query is deferred until this point, so a cast error on Activo or
                // ExcluirRevision is raised here and reaches the catch.
                return dataRows.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds one image row under the corrective-action equipment row for this equipment and
        /// action pair, and returns true. Returns false and adds nothing when no such link row
        /// exists. Only pCaptura is written to the new row.
        /// </summary>
        public bool GuardarNuevaCapturaEquipo(int idEquipo, int pIdAccionCorrectiva, string pObservaciones, byte[] pCaptura)
        {
            // The lock covers the lookup, the id generation and Rows.Add together, so callers
            // sharing lockObject cannot interleave these steps.
            lock (lockObject)
            {
                try
                {
                    DataRow drAccionCorrectivaEquipamiento = (from acm in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                              where acm.Field<int>("IdObjEquipamiento").Equals(idEquipo) && acm.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva)
                                                              select acm).FirstOrDefault();

                    if (drAccionCorrectivaEquipamiento != null)
                    {
                        //Nuevo registro de imagen capturado

                        DataRow drAccionCorrectivaEquipamientoImagen = dtAccionCorrectivaEquipamientosImagen.NewRow();
                        int idObjeto = 0;
                        // The value from NewId is written to IdObjeto, IdCliente and IdServer
                        // alike.
                        idObjeto = dtAccionCorrectivaEquipamientosImagen.NewId();

                        drAccionCorrectivaEquipamientoImagen.SetField<int>("IdObjeto", idObjeto);
                        drAccionCorrectivaEquipamientoImagen.SetField<int>("IdCliente", idObjeto);
                        drAccionCorrectivaEquipamientoImagen.SetField<int>("IdServer", idObjeto);

                        // The image links to the link row's own IdObjeto, not to the equipment id.
                        drAccionCorrectivaEquipamientoImagen.SetField<int>("IdObjAccionCorrectivaEquipamiento", drAccionCorrectivaEquipamiento.Field<int>("IdObjeto"));
                        drAccionCorrectivaEquipamientoImagen.SetField<byte[]>("imagen", pCaptura);

                        // The sync id is generated while the row is still detached, before it is
                        // added to the table.
                        Global.GenerarIDSincroAlta(drAccionCorrectivaEquipamientoImagen);

                        // After Rows.Add the row has RowState Added and becomes visible to queries
                        // that filter out Detached rows.
                        dtAccionCorrectivaEquipamientosImagen.Rows.Add(drAccionCorrectivaEquipamientoImagen);

                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns the first non-deleted, attached link row for the equipment and action, or null
        /// when none matches. The if/else gives the same result as returning the FirstOrDefault
        /// value directly.
        /// </summary>
        public DataRow GetAccionCorrectivaEquipamiento(int idEquipo, int pIdAccionCorrectiva)
        {
            try
            {
                //Datos accion correctiva equipamiento
                DataRow drAccionCorrectivaEquipamiento = (from acm in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                                          where acm.Field<int>("IdObjEquipamiento").Equals(idEquipo) && acm.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva)
                                                          select acm).FirstOrDefault();

                if (drAccionCorrectivaEquipamiento != null)
                {
                    return drAccionCorrectivaEquipamiento;
                }
                else
                    return null;


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the revision result for one equipment, attribute and revision code, and returns
        /// its valorrevision. Returns "" when no row matches. If a row matches but its value is
        /// DBNull, Field&lt;string&gt; returns null, so callers may get null as well as "".
        /// </summary>
        public string GetValorAnomalia(int idEquipo, int idAtributoRevision, string CodigoRevision)
        {
            try
            {
                string valorrevision = "";

                // The two chained Where calls filter the same way as one combined condition would:
                // Deleted and Detached rows are both excluded.
                DataRow drResultadoRevisionAnomalia = (from rra in dtResultadoRevisionAnomalia.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached)
                                                       where
                              rra.Field<int>("IdObjEquipamiento").Equals(idEquipo) &&
                              rra.Field<int>("idObjAtributoRevision").Equals(idAtributoRevision) &&
                              rra.Field<string>("CodigoRevision").Equals(CodigoRevision)

                                                       select rra).FirstOrDefault();
                if (drResultadoRevisionAnomalia != null)
                {
                    valorrevision = drResultadoRevisionAnomalia.Field<string>("valorrevision");

                }
                return valorrevision;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same lookup as GetValorAnomalia, but returns the row's IdObjeto, with 0 standing for no
        /// matching row.
        /// </summary>
        public int GetIdResultadoRevisionAnomalia(int idEquipo, int idAtributoRevision, string CodigoRevision)
        {
            try
            {
                int IdObjeto = 0;

                DataRow drResultadoRevisionAnomalia = (from rra in dtResultadoRevisionAnomalia.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached)
                                                       where
                              rra.Field<int>("IdObjEquipamiento").Equals(idEquipo) &&
                              rra.Field<int>("idObjAtributoRevision").Equals(idAtributoRevision) &&
                              rra.Field<string>("CodigoRevision").Equals(CodigoRevision)
                                                       select rra).FirstOrDefault();
                if (drResultadoRevisionAnomalia != null)
                {
                    IdObjeto = drResultadoRevisionAnomalia.Field<int>("IdObjeto");

                }
                return IdObjeto;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same filter again; returns the whole matching row, or null when none exists.
        /// </summary>
        public DataRow GetResultadoRevisionAnomalia(int idEquipo, int idAtributoRevision, string CodigoRevision)
        {
            try
            {

                DataRow drResultadoRevisionAnomalia = (from rra in dtResultadoRevisionAnomalia.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.RowState != DataRowState.Detached)
                                                       where
                              rra.Field<int>("IdObjEquipamiento").Equals(idEquipo) &&
                              rra.Field<int>("idObjAtributoRevision").Equals(idAtributoRevision) &&
                              rra.Field<string>("CodigoRevision").Equals(CodigoRevision)
                                                       select rra).FirstOrDefault();

                return drResultadoRevisionAnomalia;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Picks the first product row with pordefecto = 1 in table order, so if several rows are
        /// flagged only the first counts. Returns null when none is flagged. Unlike the queries
        /// above, no RowState filter is applied to dtProducto.
        /// </summary>
        public Producto GetMaterialPorDefecto()
        {
            try
            {
                DataRow dataRow = (from m in dtProducto.AsEnumerable()
                                   where m.Field<byte>("pordefecto").Equals((byte)1)
                                   select m).FirstOrDefault();

                if (dataRow != null)
                {
                    // The flagged row supplies only its id; the Producto entity itself is loaded
                    // through oProductoNE.GetByID.
                    Producto material = oProductoNE.GetByID(dataRow.Field<int>("IdObjeto").ToString());
                    return material;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }



        }

        /// <summary>
        /// Same default pattern over dtTipoAccionincidencia: the first row with pordefecto = 1 is
        /// loaded through oTipoAccionIncidenciaNE, or null is returned.
        /// </summary>
        public TipoAccionIncidencia GetTipoAccionIncidenciaPorDefecto()
        {
            try
            {
                DataRow dataRow = (from tf in dtTipoAccionincidencia.AsEnumerable()
                                   where tf.Field<byte>("pordefecto").Equals((byte)1)
                                   select tf).FirstOrDefault();

                if (dataRow != null)
                {
                    TipoAccionIncidencia tipoFallo = oTipoAccionIncidenciaNE.GetByID(dataRow.Field<int>("IdObjeto").ToString());
                    return tipoFallo;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Same default pattern over dtTipoFallo, with the entity loaded through
        /// oTipoFalloNE.GetByID. Returns null when no row is flagged.
        /// </summary>
        public TipoFallo GetTipoFalloPorDefecto()
        {
            try
            {
                DataRow dataRow = (from tf in dtTipoFallo.AsEnumerable()
                                   where tf.Field<byte>("pordefecto").Equals((byte)1)
                                   select tf).FirstOrDefault();

                if (dataRow != null)
                {
                    TipoFallo tipoFallo = oTipoFalloNE.GetByID(dataRow.Field<int>("IdObjeto").ToString());
                    return tipoFallo;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// The default urgency is read from the severity catalogue dtSeveridad and returned as a
        /// Severidad loaded through oSeveridadNE. Returns null when no row has pordefecto = 1.
        /// </summary>
        public Severidad GetUrgenciaPorDefecto()
        {
            try
            {
                DataRow dataRow = (from s in dtSeveridad.AsEnumerable()
                                   where s.Field<byte>("pordefecto").Equals((byte)1)
                                   select s).FirstOrDefault();
                if (dataRow != null)
                {
                    Severidad severidad = oSeveridadNE.GetByID(dataRow.Field<int>("IdObjeto").ToString());
                    return severidad;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }



        }




    }

}
