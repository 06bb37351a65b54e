/*
 * Keeps notices ("aviso" rows) and their activities, messages and documents in tables of the
 * shared dataset held by GestorArchivos.ArchivoDat.Ds. The constructor caches three tables; every
 * query and write then reads or changes those DataRows in place, skipping rows in Deleted state.
 * New activities, messages and documents point at their notice through IdObjAviso, and adding or
 * removing them refreshes the notice's fechaUltimaModificacion, which orders GetAll.
 * GenerarCodigoSiguiente numbers a notice within its series and registration year and writes
 * Numero, Codigo and sometimes IdObjSerie into the caller's row. A static lock serializes code
 * generation, closing, and the adding or editing of documents and the adding of activities and
 * messages across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Negocio
{
    /// <summary>
    /// Business object for notices; the generic base supplies the notice table through
    /// GetDataTable, and the other two tables are read straight from the dataset.
    /// </summary>
    public class AvisoNE : BaseNegocio.BaseNE<Entidades.Aviso>
    {        
        /// <summary>
        /// Filled only when the dataset exists at construction time; every query and write
        /// dereferences these tables, so the dataset has to be loaded before an instance is
        /// created.
        /// </summary>
        DataTable dtAviso;
        DataTable dtAvisoActividad;
        DataTable dtAvisoDocumento;

        #region Constructores y Destructores
        public AvisoNE()
            : base()
        {
            try
            {
                // With no dataset the three fields stay null, and Iniciar still runs.
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    dtAviso = base.GetDataTable();
                    dtAvisoActividad = GestorArchivos.ArchivoDat.Ds.Tables["AvisoActividad"];
                    dtAvisoDocumento = GestorArchivos.ArchivoDat.Ds.Tables["AvisoDocumento"];
                }   
                Iniciar();
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region enums

        public enum EstadoAviso : byte
        {
            Pendiente = 1,
            EnTramite = 2,
            PreCerrado = 3,
            Cerrado = 4,
            Desestimado = 5
        }
        
        /// <summary>
        /// Stored as an int in the tipoAviso column of AvisoActividad, so one table holds both
        /// internal activities and messages and the getters split them by this value.
        /// </summary>
        public enum TipoAviso : byte
        {
            ActividadInterna = 1,
            Mensaje = 2
        }
        #endregion

        #region atributos y variables locales
        /// <summary>
        /// Static, so one lock is shared by every instance and two instances cannot both compute
        /// the next number from the same rows.
        /// </summary>
        private static object lockObject = new object();
        #endregion

        #region Metodos get
        /// <summary>
        /// Scans the notice table in order and returns the first non-deleted row whose Codigo
        /// equals the argument with an ordinal, case-sensitive comparison, or null when none
        /// matches.
        /// </summary>
        public DataRow GetByCodigo(string pCodigoAviso)
        {
            try
            {
                DataRow drAviso = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(a => a.Field<string>("Codigo").Equals(pCodigoAviso)).FirstOrDefault();
                return drAviso;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Picks the series for the notice, finds the next number for that series in the
        /// registration year and builds the code; it writes IdObjSerie (when a series is found),
        /// Numero and Codigo into drAviso and returns the code. Returns an empty string and leaves
        /// the row untouched when the dataset has no Serie table.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drAviso, int idCentro, DateTime pFechaRegistro)
        {
            lock (lockObject)
            {
                try
                {
                    DataTable dtSerie = null;
                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("Serie"))
                    {
                        dtSerie = GestorArchivos.ArchivoDat.Ds.Tables["Serie"];
                        DateTime dFechaRegistro = pFechaRegistro;
                        string serie = "";

                        // The centre decides the series first; GetByID takes the id as a string.
                        Negocio.CentroNE centroNE = new CentroNE();
                        Entidades.Centro oCentro = centroNE.GetByID(idCentro.ToString());

                        // Code prefix used when no series row supplies one, for example when the
                        // centre's series id is not found in the Serie table.
                        string sCodigoDetectado = "ACC";
                        int idSerieAsignada = oCentro.idObjSerie_Correctivo;

                        //primero chequeo que esta en el centro
                        if (oCentro.idObjSerie_Correctivo != 0)//si tiene definido correctivo
                        {
                            // The centre's series id is written to the row even if the Serie table
                            // has no row with that key; then the prefix keeps its default.
                            drAviso.SetField<int>("IdObjSerie", oCentro.idObjSerie_Correctivo);
                            DataRow row = dtSerie.Rows.Find(oCentro.idObjSerie_Correctivo);
                            if (row != null)
                            {
                                sCodigoDetectado = row.Field<string>("Codigo");
                            }
                        }
                        else if (dtSerie.Rows.Count > 0)
                        {
                            //chequeo aviso
                            var filters = dtSerie.AsEnumerable().Where(se => se.Field<Byte>("predefinido").Equals(1) && se.Field<int>("tipo").Equals((int)Entidades.Serie.TipoSerie.Aviso));
                            // Only reached when the centre has no series (id 0); the first row
                            // flagged predefinido = 1 with tipo equal to TipoSerie.Aviso is used.
                            // If none matches, idSerieAsignada stays 0 and IdObjSerie is not set
                            // on the row.
                            if (filters != null && filters.FirstOrDefault() != null)
                            {
                                sCodigoDetectado = filters.FirstOrDefault().Field<string>("Codigo");
                                drAviso.SetField<int>("IdObjSerie", filters.FirstOrDefault().Field<int>("IdObjeto"));
                                idSerieAsignada = filters.FirstOrDefault().Field<int>("IdObjeto");
                            }
                        }

                        // Stays 0 for an empty table or a year and series with no numbered
                        // notices, so the first code in each series and year gets number 1.
                        int secuenciaNew = 0;

                        if (dtAviso.Rows.Count > 0)
                        {
                            // Counts notices registered in the same calendar year whose IdObjSerie
                            // equals the series assigned to this notice. Deleted rows and rows with
                            // a null FechaRegistro are skipped. The count is needed because Max
                            // throws on an empty sequence.
                            int cant = dtAviso.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value).Cast<DataRow>().Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && ac.Field<int>("IdObjSerie").Equals(idSerieAsignada)).Select(ac => ac.Field<int>("Numero")).Count();
                            if (cant > 0)
                            {
                                // Same filter as the count above; the highest Numero found is the
                                // last one used. Example: numbers 3, 7 and 5 in the year and
                                // series give 7, so the new notice gets 8.
                                secuenciaNew = dtAviso.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != DBNull.Value).Cast<DataRow>().Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && ac.Field<int>("IdObjSerie").Equals(idSerieAsignada)).Select(ac => ac.Field<int>("Numero")).Max();
                            }
                            else
                            {
                                secuenciaNew = 0;
                            }
                        }

                        // Numbering restarts each calendar year because only rows of the
                        // registration year were counted.
                        secuenciaNew++;

                        drAviso.SetField<int>("Numero", secuenciaNew);

                        // Prefix, then the two-digit year of the registration date from the "yy"
                        // format, each followed by a slash.
                        serie = sCodigoDetectado + "/" + string.Format("{0:yy}", dFechaRegistro) + "/";
                        if (secuenciaNew.ToString().Length < 5)
                        {
                            // Pads the number to five digits: for 8 the length is 1 and i runs 4,
                            // 3, 2, 1, adding four zeros for "00008"; for 123 it adds two zeros;
                            // numbers of five or more digits get none.
                            for (int i = 4; i >= secuenciaNew.ToString().Length; i--)
                                serie += "0";
                        }
                        serie += secuenciaNew;
                        // Example result with the default prefix: "ACC/" + two-digit year +
                        // "/00008/T".
                        serie += "/T";

                        // The code is written to the caller's row as well as returned; drAviso is
                        // passed by ref but never replaced.
                        drAviso.SetField<string>("Codigo", serie);
                        return serie;
                    }
                    else
                     return "";   
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Returns non-deleted notices that have a last-modification date, newest first when orden
        /// is 0 and oldest first for any other value; notices with a null date are left out
        /// entirely.
        /// </summary>
        public List<DataRow> GetAll(int orden=0)
        {
            if (orden == 0)
            {
                var result = from order in dtAviso.AsEnumerable()
                         where order["fechaUltimaModificacion"] != DBNull.Value
                         where order.RowState != DataRowState.Deleted
                         orderby order.Field<DateTime>("fechaUltimaModificacion") descending
                         select order;

                List<DataRow> enumerable = result.ToList();

                return enumerable;
            }
            else
            {
                var result = from order in dtAviso.AsEnumerable()
                             where order["fechaUltimaModificacion"] != DBNull.Value
                             where order.RowState != DataRowState.Deleted
                             orderby order.Field<DateTime>("fechaUltimaModificacion")
                             select order;

                List<DataRow> enumerable = result.ToList();

                return enumerable;
            }
            
        }
        /// <summary>
        /// Same filter and ordering as GetAll. The method has no await, so the whole query runs on
        /// the caller's thread before the completed task is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DataRow>> GetAllAsync(int orden=0)
        {
            if (orden == 0)
            {
                var result = from order in dtAviso.AsEnumerable()
                             where order["fechaUltimaModificacion"] != DBNull.Value
                             where order.RowState != DataRowState.Deleted
                             orderby order.Field<DateTime>("fechaUltimaModificacion") descending
                             select order;

                List<DataRow> enumerable = result.ToList();

                return enumerable;
            }
            else
            {
                var result = from order in dtAviso.AsEnumerable()
                             where order["fechaUltimaModificacion"] != DBNull.Value
                             where order.RowState != DataRowState.Deleted
                             orderby order.Field<DateTime>("fechaUltimaModificacion")
                             select order;

                List<DataRow> enumerable = result.ToList();

                return enumerable;
            }
        }

        /// <summary>
        /// Joins notices to AvisoActividad rows on notice IdObjeto = idObjAviso and keeps only
        /// internal-activity rows of the given notice. If the notice row is missing or deleted, the
        /// join yields nothing and the list is empty.
        /// </summary>
        public List<DataRow> GetAvisoActividades(int pIdAviso)
        {
            try
            {
                var actividadesporAviso = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoActividad.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted), 
                                                              a => a.Field<int>("IdObjeto"),
                                                              aa => aa.Field<int>("idObjAviso"),
                                                              (a, aa) => new { a, aa })
                                           .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAviso) && a.aa.Field<int>("tipoAviso").Equals((int)TipoAviso.ActividadInterna))
                                           .Select(a => a.aa);
                return actividadesporAviso.ToList<DataRow>();

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Same join as GetAvisoActividades, but keeps rows whose tipoAviso is Mensaje.
        /// </summary>
        public List<DataRow> GetAvisoMensajes(int pIdAviso)
        {
            try
            {
                var mensajesporAviso = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoActividad.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted),
                                                              a => a.Field<int>("IdObjeto"),
                                                              aa => aa.Field<int>("idObjAviso"),
                                                              (a, aa) => new { a, aa })
                                           .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAviso) && a.aa.Field<int>("tipoAviso").Equals((int)TipoAviso.Mensaje))
                                           .Select(a => a.aa);
                return mensajesporAviso.ToList<DataRow>();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the one AvisoActividad row with the given id that belongs to the given notice
        /// and is an internal activity, or null; a message with the same id is not returned.
        /// </summary>
        public DataRow GetAvisoActividad(int pIdAviso, int pIdActividad)
        {
            try
            {
                var actividaddeAviso = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoActividad.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted),
                                                           a => a.Field<int>("IdObjeto"),
                                                           aa => aa.Field<int>("IdObjAviso"),
                                                           (a, aa) => new { a, aa })
                                                        .Where(a =>
                                                        {
                                                            // Both ids have to match before the type is checked;
                                                            // any other pair is rejected.
                                                            if ((a.a.Field<int>("IdObjeto").Equals(pIdAviso) && a.aa.Field<int>("IdObjeto").Equals(pIdActividad)))
                                                                return (a.aa.Field<int>("tipoAviso").Equals((int)TipoAviso.ActividadInterna));
                                                            else
                                                                return false;
                                                        })
                                                        .Select(a => a.aa).FirstOrDefault();
                return actividaddeAviso;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Mirror of GetAvisoActividad for rows of type Mensaje; pIdActividad is the message's own
        /// IdObjeto.
        /// </summary>
        public DataRow GetAvisoMensaje(int pIdAviso, int pIdActividad)
        {
            try
            {
                var mensajedeAviso = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoActividad.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted),
                                                           a => a.Field<int>("IdObjeto"),
                                                           aa => aa.Field<int>("IdObjAviso"),
                                                           (a, aa) => new { a, aa })
                                                        .Where(a =>
                                                        {
                                                            if ((a.a.Field<int>("IdObjeto").Equals(pIdAviso) && a.aa.Field<int>("IdObjeto").Equals(pIdActividad)))
                                                                return (a.aa.Field<int>("tipoAviso").Equals((int)TipoAviso.Mensaje));
                                                            else
                                                                return false;
                                                        })
                                                        .Select(a => a.aa).FirstOrDefault();
                return mensajedeAviso;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists the non-deleted documents attached to a notice through IdObjAviso; documents have
        /// no type column, so no further filter applies.
        /// </summary>
        public List<DataRow> GetAvisoDocumentos(int pIdAviso)
        {
            try
            {
                var documentos = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoDocumento.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted),
                                                                             a => a.Field<int>("IdObjeto"),
                                                                             ae => ae.Field<int>("IdObjAviso"),
                                                                             (a, ae) => new { a, ae })
                                                            .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAviso))
                                                            .Select(a => a.ae);
                return documentos.ToList<DataRow>();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the document with the given id only if it belongs to the given notice, otherwise
        /// null.
        /// </summary>
        public DataRow GetDocumento(int pIdAviso, int pIdDocumento)
        {
            try
            {
                var documento = dtAviso.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Join(dtAvisoDocumento.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted),
                                                           a => a.Field<int>("IdObjeto"),
                                                           ae => ae.Field<int>("IdObjAviso"),
                                                           (a, ae) => new { a, ae })
                                                        .Where(a => (a.a.Field<int>("IdObjeto").Equals(pIdAviso) && a.ae.Field<int>("IdObjeto").Equals(pIdDocumento)))
                                                        .Select(a => a.ae).FirstOrDefault();
                return documento;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Looks the notice up by the table's primary key and returns null when no row has that
        /// key.
        /// </summary>
        public DataRow GetAviso(int idAviso) 
        {
            try
            {
                DataRow aviso = dtAviso.Rows.Find(idAviso);
                return aviso;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region Metodos concretos
        
        /// <summary>
        /// Creates a document row for a notice, stamped with the current technician and the current
        /// date, adds it to the table and then refreshes the notice's modification date.
        /// </summary>
        public void AgregarDocumento(int pIdObjAviso, string pObservacion, byte[] pDocumento = null)
        {
            DataRow drDocumento = null;

            lock (lockObject)
            {
                try
                {
                    int idTecnico = DataProvider.IdObjTecnico;

                    drDocumento = dtAvisoDocumento.NewRow();
                    int nId = 0;
                    // The same new id fills IdObjeto, IdCliente and IdServer.
                    nId = dtAvisoDocumento.NewId();
                    drDocumento.SetField<int>("IdObjeto", nId);
                    drDocumento.SetField<int>("IdCliente", nId);
                    drDocumento.SetField<int>("IdServer", nId);
                    drDocumento.SetField<int>("IdObjAviso", pIdObjAviso);
                    drDocumento.SetField<int>("IdObjTecnico", idTecnico);
                    drDocumento.SetField<DateTime>("fecha", DateTime.Now.ToDMY());
                    drDocumento.SetField<string>("observacion", pObservacion);
                    drDocumento.SetField<byte[]>("documento", pDocumento);
                    drDocumento.SetField<string>("extension","");

                    // Runs on the detached row, before Rows.Add puts it into the table.
                    Global.GenerarIDSincroAlta(drDocumento);
                    dtAvisoDocumento.Rows.Add(drDocumento);
                    // Called after the row is in the table; the modification date is what GetAll
                    // sorts by.
                    this.EstablecerFechaModificacion(pIdObjAviso);   
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Overwrites the date, observation and content of an existing document; omitted arguments
        /// replace the stored values with their defaults, so a call without pDocumento stores null.
        /// An id not in the table does nothing.
        /// </summary>
        public void EditarDocumento(int pIdDocumento, int pIdObjAviso,string pObservacion="", byte[] pDocumento = null)
        {
            lock (lockObject)
            {               
                DataRow drDocumento = null;
                try
                {
                    int idTecnico = DataProvider.IdObjTecnico;   
                    // Contains and Find both use the primary key, so Find here always returns a
                    // row.
                    if (dtAvisoDocumento.Rows.Contains(pIdDocumento))
                    {
                        drDocumento = dtAvisoDocumento.Rows.Find(pIdDocumento);
                        // Called before BeginEdit, so it acts on the row outside the edit that
                        // CancelEdit would undo.
                        Global.GenerarIDSincroModificacion(drDocumento);
                        drDocumento.BeginEdit();
                        drDocumento.SetField<DateTime>("fecha", DateTime.Now.ToDMY());
                        drDocumento.SetField<string>("observacion", pObservacion);
                        drDocumento.SetField<byte[]>("documento", pDocumento);
                        drDocumento.SetField<string>("extension", "");

                        drDocumento.EndEdit();
                    }    
                   
                }
                catch (Exception e)
                {
                    drDocumento.CancelEdit();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Adds an internal activity or a message to a notice depending on pTipoRegistro, then
        /// refreshes the notice's modification date.
        /// </summary>
        public void AgregarActividadMensaje(int pIdObjAviso, string pNombre,string pDescripcion, TipoAviso pTipoRegistro)
        {
            lock (lockObject)
            {               
                DataRow drActividadMensaje=null;

                try
                {
                    int idTecnico = DataProvider.IdObjTecnico;
                    
                    Negocio.TecnicoNE tecNE = new TecnicoNE();
                    // The technician record of DataProvider.IdObjTecnico supplies the value for
                    // the nombre column.
                    Entidades.Tecnico oTecnico = tecNE.GetByID(idTecnico.ToString());

                    drActividadMensaje = dtAvisoActividad.NewRow();
                    int nId = 0;
                    nId = dtAvisoActividad.NewId();
                    // The row is still detached here, so BeginEdit and EndEdit only group the
                    // field writes before the row is added.
                    drActividadMensaje.BeginEdit();
                    drActividadMensaje.SetField<int>("IdObjeto", nId);
                    drActividadMensaje.SetField<int>("IdCliente", nId);
                    drActividadMensaje.SetField<int>("IdServer", nId);                    
                    drActividadMensaje.SetField<DateTime>("fecha", DateTime.Now.ToDMY());
                    drActividadMensaje.SetField<int>("IdObjAviso", pIdObjAviso);
                    drActividadMensaje.SetField<string>("nombre", oTecnico.NombreApellido);
                    drActividadMensaje.SetField<string>("descripcion", pDescripcion);
                    // The enum is cast to byte and stored as int, the form that the getters
                    // compare against.
                    drActividadMensaje.SetField<int>("tipoAviso", ((byte)pTipoRegistro));
                    drActividadMensaje.EndEdit();

                    // Called after the fields are set and before the row joins the table, as in
                    // AgregarDocumento.
                    Global.GenerarIDSincroAlta(drActividadMensaje);

                    dtAvisoActividad.Rows.Add(drActividadMensaje);
                    this.EstablecerFechaModificacion(pIdObjAviso);
                }
                catch (Exception e)
                {
                    drActividadMensaje.CancelEdit();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Rewrites nombre from the current technician's record and sets the new description on an
        /// existing activity or message; the type, notice and date are left as they were. Unknown
        /// ids are ignored.
        /// </summary>
        public void EditarActividadMensaje(int pIdAvisoActividad, string pNombre, string pDescripcion)
        {
            DataRow dr = null;
            try
            {
                int idTecnico = DataProvider.IdObjTecnico;

                Negocio.TecnicoNE tecNE = new TecnicoNE();
                Entidades.Tecnico oTecnico = tecNE.GetByID(idTecnico.ToString());

                if (dtAvisoActividad.Rows.Contains(pIdAvisoActividad))
                {
                    dr = dtAvisoActividad.Rows.Find(pIdAvisoActividad);
                    if (dr != null)
                    {
                        // Called before the edit begins, as in EditarDocumento.
                        Global.GenerarIDSincroModificacion(dr);
                        dr.BeginEdit();
                        dr.SetField<string>("nombre", oTecnico.NombreApellido);
                        dr.SetField<string>("descripcion", pDescripcion);
                        dr.EndEdit();
                    }
                }


            }
            catch (Exception e)
            {
                dr.CancelEdit();
                throw e;
            }
        }

        /// <summary>
        /// Deletes an activity or message by its id and refreshes its notice's modification date;
        /// unknown ids do nothing.
        /// </summary>
        public void QuitarActividadMensaje(int pIdObjAvisoActividad)
        {
            try
            {
                if (dtAvisoActividad.Rows.Contains(pIdObjAvisoActividad))
                {
                    DataRow dr = dtAvisoActividad.Rows.Find(pIdObjAvisoActividad);
                    if (dr != null)
                    {
                        // Values are read before Delete because a row in Deleted state throws on
                        // reading its current values; a row added since the last AcceptChanges is
                        // taken out of the table by Delete instead.
                        int idAviso = dr.Field<int>("IdObjeto");
                        int idObjAviso = dr.Field<int>("IdObjAviso");
                        dr.Delete();
                        this.EstablecerFechaModificacion(idObjAviso);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Deletes a document by id and refreshes its notice's modification date, with the same
        /// read-before-delete order as QuitarActividadMensaje.
        /// </summary>
        public void QuitarDocumento(int pIdObjAvisoDocumento)
        {
            try
            {
                if (dtAvisoDocumento.Rows.Contains(pIdObjAvisoDocumento))
                {
                    DataRow dr = dtAvisoDocumento.Rows.Find(pIdObjAvisoDocumento);
                    if (dr != null)
                    {
                        int idAviso = dr.Field<int>("IdObjeto");
                        int idObjAviso = dr.Field<int>("IdObjAviso");
                        dr.Delete();
                        this.EstablecerFechaModificacion(idObjAviso);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets the closing date, the new state and the current technician on a notice; pEstado is
        /// written as given, and the EstadoAviso values are the numbers this column can take.
        /// </summary>
        public void CerrarAviso(int pIdAviso, DateTime pFechaCierre, int pEstado)
        {
            lock (lockObject)
            {               
                DataRow drAviso = null;
                try
                {
                    int idTecnico = DataProvider.IdObjTecnico;   
                    drAviso = this.GetAviso(pIdAviso);
                    if (drAviso != null)
                    {
                        // Called before BeginEdit, so a later CancelEdit does not reverse it.
                        Global.GenerarIDSincroModificacion(drAviso);
                        drAviso.BeginEdit();   
                        drAviso.SetField<int>("IdObjTecnico", idTecnico);
                        drAviso.SetField<DateTime>("fechacierre", pFechaCierre);
                        drAviso.SetField<int>("IdObjEstadoAviso", pEstado);
                        drAviso.EndEdit();
                    }
                    else
                    {
                        // Passes through the catch below with drAviso still null, so no edit is
                        // cancelled and the exception reaches the caller.
                        throw new Exception("No se encontro un aviso para el id: " + pIdAviso.ToString());
                    }
                }
                catch (Exception e)
                {
                    // Only a row that was found can have an open edit to cancel.
                    if(drAviso!=null)
                        drAviso.CancelEdit();
                    throw e;
                }   
            }
        }

        /// <summary>
        /// Takes a notice out of the table by its code. Rows.Remove detaches the row instead of
        /// marking it Deleted, so no change is left for the dataset to track. A code with no
        /// matching row does nothing.
        /// </summary>
        public void RollBackAviso(string codigo)
        {
            try
            {
                DataRow drAviso = this.GetByCodigo(codigo);
                if (drAviso != null)
                {
                    dtAviso.Rows.Remove(drAviso);
                }
            }
            catch (Exception e) { }
        }
        #endregion

        /// <summary>
        /// Stamps the notice's fechaUltimaModificacion with the current date; the add and remove
        /// methods call this to move the notice in GetAll's ordering.
        /// </summary>
        public void EstablecerFechaModificacion(int idAviso)
        {
            try
            {
                // An id of 0 is treated as no notice and nothing is changed.
                if(idAviso!=0)
                {
                    DataRow drAviso = this.GetAviso(idAviso);
                    drAviso.SetField<DateTime>("fechaUltimaModificacion", DateTime.Now.ToDMY());
                }
            }
            catch (Exception e) 
            {
                
            }
        }
    }
}

namespace Entidades
{
    public static class Serie
    {
        /// <summary>
        /// Kinds of code series (Serie.tipo). The other business classes read 1 (corrective),
        /// 6 (workshop) and 7 (service); notices take 5, a value those leave free.
        /// </summary>
        public enum TipoSerie
        {
            /// <summary>
            /// Compared with the int tipo column of Serie when the centre has no series of its own.
            /// </summary>
            Aviso = 5
        }
    }
}
