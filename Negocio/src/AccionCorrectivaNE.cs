/*
 * Answers business queries about corrective actions, and numbers new ones, from DataTables held in
 * memory. The constructor loads the action table and related tables from the loaded data-file
 * datasets once. The lookups then run LINQ over those cached tables, skipping deleted rows.
 * GenerarCodigoSiguiente numbers a new action within its series and year and writes Numero,
 * IdObjSerie and Codigo onto the caller's row. GetAll and GetAllAsync list open orders of one
 * work-order type and recompute each row's TotalEquipos first. The file also holds the state codes
 * the queries compare against and an extension that builds a small per-client table of orders.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using BaseNegocio;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Entidades;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<Entidades.AccionCorrectiva>
    {
        /// <summary>
        /// One business object per related table; the constructor fills the DataTable fields below
        /// by calling GetDataTable on these.
        /// </summary>
        private AccionCorrectivaEquipamientoNE oAccionCorrectivaEquipamientoNE = new AccionCorrectivaEquipamientoNE();
        private AccionCorrectivaEquipamientoImagenNE oAccionCorrectivaEquipamientoImagenNE = new AccionCorrectivaEquipamientoImagenNE();
        private AccionCorrectivaMaterialNE oAccionCorrectivaMaterialNE = new AccionCorrectivaMaterialNE();
        private AccionCorrectivaTiempoNE oAccionCorrectivaTiempoNE = new AccionCorrectivaTiempoNE();
        private ProductoNE oProductoNE = new ProductoNE();
        private TipoFalloNE oTipoFalloNE = new TipoFalloNE();
        private TipoAccionIncidenciaNE oTipoAccionIncidenciaNE = new TipoAccionIncidenciaNE();
        private SeveridadNE oSeveridadNE = new SeveridadNE();
        private ResultadoRevisionAccionCorrectivaNE oResultadoRevisionAccionCorrectivaNE = new ResultadoRevisionAccionCorrectivaNE();
        private AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
        private ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        private EquipamientoNE oEquipamientoNE = new EquipamientoNE();
        private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        private AccionCorrectivaImagenNE oAccionCorrectivaImagenNE = new AccionCorrectivaImagenNE();
        private RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
        private TipoTrabajoRegistroTiempoTrabajoNE oTipoTrabajoTiemposNE = new TipoTrabajoRegistroTiempoTrabajoNE();

        /// <summary>
        /// Main corrective-action table that every query here reads; refreshDataSource replaces
        /// only this reference, so the other tables keep what was loaded at construction.
        /// </summary>
        DataTable dtAccionCorrectiva;
        DataTable dtAccionCorrectivaEquipamientos;
        DataTable dtAccionCorrectivaEquipamientosImagen;
        DataTable dtAccionCorrectivaMaterial;
        DataTable dtAccionCorrectivaTiempo;
        /// <summary>
        /// Loaded from the revision dataset rather than the main one, so it is set independently of
        /// the other tables.
        /// </summary>
        DataTable dtEquipos;
        DataTable dtProducto;
        DataTable dtSeveridad;
        DataTable dtTipoFallo;
        DataTable dtTipoAccionincidencia;
        System.Data.DataTable dtResultadoRevisionAccionCorrectiva;
        DataTable dtAtributoRevision;
        DataTable dtResultadoRevisionAnomalia;
        DataTable dtEquipamientosGeneral;
        System.Data.DataTable dtAccionCorrectivaImagen;
        ConfigApp oConfig;
        private ConfigNE oConfigNE = new ConfigNE();



        /// <summary>
        /// Each table field stays null when its dataset is not loaded, and later calls that read a
        /// null table throw.
        /// </summary>
        public AccionCorrectivaNE()
        {
            try
            {
                // Everything except dtEquipos depends on the main data file's DataSet being
                // loaded.
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    dtAccionCorrectiva = GetDataTable();

                    dtAccionCorrectivaEquipamientos = oAccionCorrectivaEquipamientoNE.GetDataTable();

                    dtAccionCorrectivaEquipamientosImagen = oAccionCorrectivaEquipamientoImagenNE.GetDataTable();

                    dtAccionCorrectivaMaterial = oAccionCorrectivaMaterialNE.GetDataTable();

                    dtAccionCorrectivaTiempo = oAccionCorrectivaTiempoNE.GetDataTable();

                    dtProducto = oProductoNE.GetDataTable();

                    dtSeveridad = oSeveridadNE.GetDataTable();

                    dtTipoFallo = oTipoFalloNE.GetDataTable();

                    dtTipoAccionincidencia = oTipoAccionIncidenciaNE.GetDataTable();

                  

                    dtResultadoRevisionAccionCorrectiva = oResultadoRevisionAccionCorrectivaNE.GetDataTable();

                    dtAtributoRevision = oAtributoRevisionNE.GetDataTable();

                    // Read straight from the DataSet by name; the DataTableCollection indexer
                    // gives null when no table has that name.
                    dtResultadoRevisionAnomalia = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];

                    dtEquipamientosGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    dtAccionCorrectivaImagen = oAccionCorrectivaImagenNE.GetDataTable();

                    oConfig = oConfigNE.Get();

                }
                // dtEquipos comes from the revision file, which is checked separately from the
                // main file.
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    dtEquipos = oEquipamientoNE.GetDataTable();
                }
                // Runs after both loading blocks, so it sees whichever tables could be filled.
                Iniciar();
            }
            catch (Exception ex)
            {
               
            }
        }
        /// <summary>
        /// Looks the image up by the table's primary key; Contains and Find both need a primary key
        /// on the table, and a missing id returns null instead of throwing.
        /// </summary>
        public System.Data.DataRow GetImagen(int idCorrectivoImagen)
        {
            try
            {
                if (dtAccionCorrectivaImagen.Rows.Contains(idCorrectivoImagen))
                    return dtAccionCorrectivaImagen.Rows.Find(idCorrectivoImagen);
                else return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Call after rows are added or removed elsewhere so the queries here see the current
        /// action table.
        /// </summary>
        public void refreshDataSource()
        {
            try
            {
                dtAccionCorrectiva = GetDataTable();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Primary-key lookup in the general equipment table read by name in the constructor;
        /// returns null when the id is absent.
        /// </summary>
        public System.Data.DataRow GetEquipamiento(int idEquipo)
        {
            try
            {
                if (dtEquipamientosGeneral.Rows.Contains(idEquipo))
                    return dtEquipamientosGeneral.Rows.Find(idEquipo);
                else return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataRow GetByCodigo(string pCodigoAccion)
        {
            try
            {
                // Exact, case-sensitive match on Codigo among rows that are not deleted; gives
                // null when nothing matches.
                DataRow dr = dtAccionCorrectiva.AsEnumerable()
                   .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                   .Where(a => a.Field<string>("Codigo").Equals(pCodigoAccion))
                   .FirstOrDefault();
                return dr;
            }
            catch (Exception ex) { throw ex; }
        }

        public DataRow GetByAviso(int pIdObjAviso)
        {
            try
            {

                DataRow dr = null;


                // The first filter keeps only rows with an IdObjAviso value, so the int cast in
                // the loop has a value to read.
                List<DataRow> oColAccion = dtAccionCorrectiva.AsEnumerable()
                      .Where(dataRow => dataRow["IdObjAviso"] != DBNull.Value && dataRow["IdObjAviso"] != null)
                      .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                      .Select(a => { return a; }).ToList();

                // Every match overwrites dr, so when several actions share one notice the last one
                // in table order is returned.
                foreach (var oAccion in oColAccion)
                {
                    if (oAccion["IdObjAviso"] != DBNull.Value)
                    {
                        if ((int)oAccion["IdObjAviso"] == pIdObjAviso)
                        {
                            dr = oAccion;
                        }
                    }
                }

                return dr;

            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Reads the series and the existing numbers and then writes the new number inside one
        /// lock, so two callers sharing lockObject cannot be given the same Numero. Only fields of
        /// the passed row are set; the reference itself is never reassigned.
        /// </summary>
        public string GenerarCodigoSiguiente(ref System.Data.DataRow drAccionCorrectiva, int idCentro, DateTime pFechaRegistro)
        {
            lock (lockObject)
            {
                try
                {
                    System.Data.DataTable dtSerie = null;

                    // Without a Serie table the method returns an empty code and leaves the row
                    // untouched.
                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("Serie"))
                        dtSerie = GestorArchivos.ArchivoDat.Ds.Tables["Serie"];
                    else
                        return "";

                    DateTime dFechaRegistro = pFechaRegistro;
                    string codigoSiguiente = "";
                    CentroNE oCentroNE = new CentroNE();
                    Entidades.Centro oCentro = oCentroNE.GetByID(idCentro.ToString());

                    // Prefix used when neither the centre's series row nor a default series is
                    // found.
                    string serie = "ACC";
                    // idObjSerie selects which existing actions count toward the sequence; it
                    // stays 0 when the centre has no series and no default series matches.
                    int idObjSerie = oCentro.idObjSerie_Correctivo;
                    // Asignar el Id de la Serie de Correctivo del centro
                    if (oCentro.idObjSerie_Correctivo != 0)
                    {
                        drAccionCorrectiva.SetField("IdObjSerie", oCentro.idObjSerie_Correctivo);
                        DataRow drSerie = dtSerie.Rows.Find(oCentro.idObjSerie_Correctivo);
                        if (drSerie != null)
                            serie = drSerie.Field<string>("Codigo");
                    }
                    else if (dtSerie.Rows.Count > 0)
                    {
                        // The default series is the first row flagged predefinido = 1 with tipo =
                        // 1; predefinido is read as a byte column.
                        DataRow drSeriePorDefecto = dtSerie.AsEnumerable()
                             .Where(se => se.Field<byte>("predefinido").Equals((Byte)1) && se.Field<int>("tipo").Equals(1))
                             .FirstOrDefault();
                        if (drSeriePorDefecto != null)
                        {
                            serie = drSeriePorDefecto.Field<string>("Codigo");
                            drAccionCorrectiva.SetField("IdObjSerie", drSeriePorDefecto.Field<int>("IdObjeto"));
                            idObjSerie = drSeriePorDefecto.Field<int>("IdObjeto");
                        }

                    }


                    // si existen acciones del año y de la Serie del centro, codigoSiguiente es el incremento del max Numero.


                    int iNumero = 0;
                    // Numbering restarts each calendar year of the registration date and is
                    // separate for each series.
                    if (dtAccionCorrectiva.Rows.Count > 0)
                    {
                        // Rows are matched on the series chosen above, either the centre's
                        // correctivo series or the default series; deleted rows are skipped.
                        int iCantidadRegistros = dtAccionCorrectiva.Rows.Cast<DataRow>().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value)
                                                 .Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year)
                                                  && ac.Field<int>("IdObjSerie").Equals(idObjSerie)).Select(ac => ac.Field<int>("Numero")).Count();

                        if (iCantidadRegistros > 0)
                        {

                            iNumero = dtAccionCorrectiva.Rows.Cast<DataRow>().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value)
                                                .Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year)
                                                 && ac.Field<int>("IdObjSerie").Equals(idObjSerie)).Select(ac => ac.Field<int>("Numero")).Max();
                        }
                        else
                            iNumero = 0;
                    }

                    // The first action of a series in a year therefore gets 1, and otherwise the
                    // highest existing Numero plus one.
                    iNumero++;

                    drAccionCorrectiva.SetField("Numero", iNumero);

                    // The {0:yy} format inserts the two-digit year between the series prefix and
                    // the number.
                    codigoSiguiente = serie + "/" + string.Format("{0:yy}", dFechaRegistro) + "/";

                    // Pads the number to five digits: for 7 (length 1) the loop runs for i = 4, 3,
                    // 2, 1 and adds four zeros, giving SER/yy/00007/T. Numbers of five or more
                    // digits are not padded.
                    if (iNumero.ToString().Length < 5)
                    {
                        for (int i = 4; i >= iNumero.ToString().Length; i--)
                        {
                            codigoSiguiente += "0";
                        }
                    }

                    codigoSiguiente += iNumero.ToString();
                    codigoSiguiente += "/T";
                    drAccionCorrectiva.SetField("Codigo", codigoSiguiente);
                    return codigoSiguiente;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns open orders (state not 4) of the given work-order type. Dated orders come first,
        /// sorted by planned date, and orders with no planned date follow in table order. Rows that
        /// have a planned date but no IdObjCentro appear in neither part.
        /// </summary>
        public List<DataRow> GetAll(int pTipoOrdenTrabajo, bool pNoIniciada = false)
        {
            var query = (from dataRow in dtAccionCorrectiva.AsEnumerable()
                         where dataRow.RowState != DataRowState.Deleted &&
                         dataRow["FechaPrevista"] != DBNull.Value &&
                         dataRow["IdObjCentro"] != DBNull.Value
                         where (dataRow.Field<int>("IdObjEstadoCorrectivo") != (int)Entidades.Enumerados.EstadosCorrectivo.Cerrado && dataRow.Field<int>("tipoOrdenTrabajo").Equals(pTipoOrdenTrabajo))
                         orderby dataRow.Field<DateTime>("FechaPrevista").Date, dataRow.Field<DateTime>("FechaPrevista").ToFullDateHHMMString()
                         select dataRow);

            List<DataRow> oColAccion = query.ToList();
            //Este código lo que hace es recalcular el campo en tiempo real para el caso de que se quite o se añada Equipamientos
            foreach (DataRow drAccion in oColAccion)
            {
                // Locks on the table itself, so only code that also locks dtAccionCorrectiva waits
                // on this write.
                lock (dtAccionCorrectiva)
                {
                    // For an Unchanged row, AcceptChanges right after the recount keeps the row
                    // Unchanged, so the refreshed TotalEquipos does not look like a pending edit.
                    // A Modified row keeps its Modified state, and Added rows are not recounted
                    // here.
                    if (drAccion.RowState == DataRowState.Unchanged)
                    {
                        drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                        drAccion.AcceptChanges();
                    }
                    else if (drAccion.RowState == DataRowState.Modified)
                    {
                        drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                    }
                }
            }
            // Second pass over all open orders of the type, used only to pick up those with no
            // planned date.
            var query2 = (from dataRow in dtAccionCorrectiva.AsEnumerable()
                          where dataRow.RowState != DataRowState.Deleted
                         where (dataRow.Field<int>("IdObjEstadoCorrectivo") != (int)Entidades.Enumerados.EstadosCorrectivo.Cerrado && dataRow.Field<int>("tipoOrdenTrabajo").Equals(pTipoOrdenTrabajo))
                          select dataRow);

            List<DataRow> oColAccionSinFechaPlanificacion = query2.ToList();

            foreach (DataRow drAccion in oColAccionSinFechaPlanificacion)
            {
                if (drAccion["FechaPrevista"] == DBNull.Value || drAccion["FechaPrevista"] == null )
                {
                    lock (dtAccionCorrectiva)
                    {
                        if (drAccion.RowState == DataRowState.Unchanged)
                        {
                                drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                                drAccion.AcceptChanges();
                        }
                        else if (drAccion.RowState == DataRowState.Modified)
                        {
                               drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                     }
                        // Undated orders are appended after the sorted dated ones.
                        oColAccion.Add(drAccion);
                    }
                }

            }
            try
            {
                // With pNoIniciada only orders still in state 1 are kept; the catch below covers
                // only this final filtering.
                if (pNoIniciada)
                {
                    oColAccion = oColAccion.AsEnumerable().Where(a => a.Field<int>("IdObjEstadoCorrectivo").Equals((int)Entidades.Enumerados.EstadosCorrectivo.Iniciado_sin_comenzar)).ToList();
                    return oColAccion;
                }
                else
                    return oColAccion;

            }
            catch (Exception)
            {
                return new List<DataRow>();
            }
        }

        /// <summary>
        /// Contains no await, so the whole body runs on the caller's thread before the task is
        /// returned. Unlike GetAll it takes no lock on the table.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DataRow>> GetAllAsync(int pTipoOrdenTrabajo, bool pNoIniciada = false)
        {
            // Differs from GetAll in not requiring IdObjCentro, so dated orders without a centre
            // are included here.
            var query = (from dataRow in dtAccionCorrectiva.AsEnumerable()
                         where dataRow.RowState != DataRowState.Deleted && dataRow["FechaPrevista"] != DBNull.Value
                         where (dataRow.Field<int>("IdObjEstadoCorrectivo") != (int)Entidades.Enumerados.EstadosCorrectivo.Cerrado && dataRow.Field<int>("tipoOrdenTrabajo").Equals(pTipoOrdenTrabajo))
                         orderby dataRow.Field<DateTime>("FechaPrevista").Date, dataRow.Field<DateTime>("FechaPrevista").ToFullDateHHMMString()
                         select dataRow);

            List<DataRow> oColAccion = query.ToList();
            //Este código lo que hace es recalcular el campo en tiempo real para el caso de que se quite o se añada Equipamientos
            foreach (DataRow drAccion in oColAccion)
            {
                if (drAccion.RowState == DataRowState.Unchanged)
                {
                        drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                        drAccion.AcceptChanges();
                }
                else if (drAccion.RowState == DataRowState.Modified)
                {
                    drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                }
              
            }
            var query2 = (from dataRow in dtAccionCorrectiva.AsEnumerable()
                          where dataRow.RowState != DataRowState.Deleted
                         where (dataRow.Field<int>("IdObjEstadoCorrectivo") != (int)Entidades.Enumerados.EstadosCorrectivo.Cerrado && dataRow.Field<int>("tipoOrdenTrabajo").Equals(pTipoOrdenTrabajo))
                          select dataRow);

            List<DataRow> oColAccionSinFechaPlanificacion = query2.ToList();

            foreach (DataRow drAccion in oColAccionSinFechaPlanificacion)
            {
                if (drAccion["FechaPrevista"] == DBNull.Value || drAccion["FechaPrevista"] == null)
                {
                        if (drAccion.RowState == DataRowState.Unchanged)
                        {
                                drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                                drAccion.AcceptChanges();
                        }
                        else if (drAccion.RowState == DataRowState.Modified)
                        {
                               drAccion.SetField("TotalEquipos", this.GetCantidadEquipamientos(drAccion.Field<int>("IdObjeto")));
                        }
                        oColAccion.Add(drAccion);
                }

            }
            try
            {
                if (pNoIniciada)
                {
                    oColAccion = oColAccion.AsEnumerable().Where(a => a.Field<int>("IdObjEstadoCorrectivo").Equals((int)Entidades.Enumerados.EstadosCorrectivo.Iniciado_sin_comenzar)).ToList();
                    return oColAccion;
                }
                else
                    return oColAccion;

            }
            catch (Exception)
            {
                return new List<DataRow>();
            }
        }

        /// <summary>
        /// Finds the review attributes that have anomaly results linked to the action. It skips
        /// result rows that are Added, so links not yet accepted are left out.
        /// </summary>
        public List<DataRow> GetAtributosConAnomaliasAccionCorrectiva(int pIdAccionCorrectiva)
        {
            try
            {
                // Result rows are joined to attributes on IdObjAtributoRevision = IdObjeto.
                // Distinct compares DataRow references, so an attribute with several linked
                // results appears once.
                var oColAvisoCorrectivoPadre = (from rra in dtResultadoRevisionAccionCorrectiva.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(dataRow => dataRow.RowState != DataRowState.Added)
                                                join a in dtAtributoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted) on rra.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                where rra.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva)
                                                select a).Distinct();

                return oColAvisoCorrectivoPadre.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the action's linked review-result rows, leaving out Added rows in the same way
        /// as the attribute lookup.
        /// </summary>
        public List<DataRow> GetAnomaliasAccionCorrectiva(int pIdAccionCorrectiva)
        {
            try
            {

                var oColAnomaliaAvisoCorrectivo = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                                                        .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                                        .Where(dataRow => dataRow.RowState != DataRowState.Added)
                                                                        .Where(rrac => rrac.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva));


                return oColAnomaliaAvisoCorrectivo.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool TieneAnomaliaAccionCorrectiva(int pIdAccionCorrectiva, int pIdResultadoRevision)
        {
            try
            {
                // True when at least one committed link joins this action to this review result.
                int iCantidadRegistros = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                .Where(dataRow => dataRow.RowState != DataRowState.Added)
                .Where(rrac => rrac.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva) && rrac.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision)).Count();

                if (iCantidadRegistros > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other anomaly lookups this one includes Added links. Only the first match is
        /// used.
        /// </summary>
        public Entidades.AccionCorrectiva GetAccionCorrectivaAnomalia(int pIdResultadoRevision)
        {
            try
            {
                int iIdAccionCorrectiva = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                    .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                    .Where(rrac => rrac.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision))
                     .Select(rrac => rrac.Field<int>("IdObjAccionCorrectiva"))
                     .FirstOrDefault();
                // FirstOrDefault on an int gives 0 when no link matches, and that case returns
                // null instead of calling GetByID.
                if (iIdAccionCorrectiva > 0)
                {
                    Entidades.AccionCorrectiva oAccionCorrectiva = GetByID(iIdAccionCorrectiva.ToString());
                    return oAccionCorrectiva;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

namespace Entidades
{
    /// <summary>
    /// Holds the state codes that the queries above cast to int and compare against
    /// IdObjEstadoCorrectivo.
    /// </summary>
    public static class Enumerados
    {
        /// <summary>
        /// States of a corrective action (IdObjEstadoCorrectivo): a new order starts at 1, a
        /// started one is 2, one the technician completes is 3 and one closed in the office is 4.
        /// </summary>
        public enum EstadosCorrectivo
        {
            /// <summary>
            /// Kept by GetAll and GetAllAsync when pNoIniciada is true.
            /// </summary>
            Iniciado_sin_comenzar = 1,
            /// <summary>
            /// Excluded from both order lists.
            /// </summary>
            Cerrado = 4
        }
    }
}

namespace Negocio
{
    /// <summary>The corrective-order lookups the corrective form makes through the base class.</summary>
    public static class AccionCorrectivaNEExtensiones
    {
        /// <summary>The orders of either client, one row each: Id, Codigo and FDate (the notification date).</summary>
        public static System.Data.DataTable GetCorrectivosPorClienteCentro(this BaseNegocio.BaseNE<Entidades.AccionCorrectiva> pNE, int pIdCliente, int pIdClienteAux)
        {
            // Codigo and FDate are added without a type and so are string columns; FDate holds an
            // already formatted date.
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Codigo");
            dt.Columns.Add("FDate");
            // When the base object gives no table, the empty three-column table is returned.
            System.Data.DataTable dtAcciones = pNE.GetDataTable();
            // Both ids are ints joined into a DataTable.Select IN filter. Select returns current
            // rows only, so deleted rows are skipped, and passing the same id twice just matches
            // that one client.
            if (dtAcciones != null)
                foreach (System.Data.DataRow dr in dtAcciones.Select("IdObjCliente IN (" + pIdCliente + ", " + pIdClienteAux + ")"))
                    dt.Rows.Add(dr["IdObjeto"], dr["Codigo"], dr["FechaNotificacion"] is DateTime ? ((DateTime)dr["FechaNotificacion"]).ToShortDateString() : "");
            // Rows whose FechaNotificacion is not a DateTime, such as DBNull, get an empty FDate.
            // Otherwise FDate uses the current culture's short date format.
            return dt;
        }
    }
}
