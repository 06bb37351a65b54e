/*
 * Mediates between callers and GestorArchivos, which holds a main data file (ArchivoDat) and a
 * revision data file (ArchivoDatRevision), each with a companion change file. The open methods and
 * the DataSource properties look at each file's Ds, Guardado and Cargado state and then load, save
 * or return what is already in memory; the open methods report the outcome as an integer status
 * code. The Get methods build DataSets of pending changes for sending, and stamp modified rows
 * with a fresh id_sincro GUID first. The CheckErrors methods look for rows carrying a RowError,
 * remove rows whose IdObjeto is repeated, and clear unique-constraint errors. The public static
 * collections are process-wide state shared with the rest of DataService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks; 
using System.Reflection;
using System.Data;
using System.Xml.XPath;
using Entidades;

namespace Data
{
    public sealed partial class DataService
    {
       
        #region Private Methods

        //Tabla de conversión de tipos C#--SQlServerCE
        public static bool TypeVerify(Type pType)
        {
            // Returns true only for the listed names. The match uses Type.Name in lower case, so
            // Int32 matches "int32" and a byte array, whose Name is "Byte[]", matches "byte[]".
            // Nullable types have the Name "Nullable`1" and are rejected.
            var isValid = true;
            switch (pType.Name.ToLower())
            {
                case "int16":
                case "int32":
                case "int64":
                case "string":
                case "datetime":
                case "boolean":
                case "single":
                case "double":
                case "bitmap":
                case "byte[]":
                case "byte":
                    break;
                default:
                    isValid = false;
                    break;
            }
            return isValid;
        }
        
        /// <summary>
        /// Builds the SQL literal text for one field, read by reflection from pEntidad. The branch
        /// is chosen by the lower-cased FieldType.Name. Types with no branch, including byte and
        /// bitmap (both accepted by TypeVerify), produce an empty string.
        /// </summary>
        private static string FormatSQL(FieldInfo pField, object pEntidad)
        {
            string pValueSql = "";
            switch (pField.FieldType.Name.ToLower())
            {
                // Strings are wrapped in single quotes, and any embedded quote is doubled, so
                // O'Neil becomes 'O''Neil'. A null reference becomes NULL.
                case "string":
                    if(pField.GetValue(pEntidad) == null)
                        pValueSql = "NULL";
                    else
                        pValueSql = "'" + pField.GetValue(pEntidad).ToString().Replace("'", "''") + "'";
                    break;
                case "datetime":
                    string dfecha = "";
                    // The value is unboxed to DateTime, so the field must be a non-nullable
                    // DateTime. The default DateTime counts as empty and becomes NULL. Any other
                    // value is formatted with the current culture, has every period removed, and
                    // is then quoted.
                    if (!IsDateNull(((DateTime)pField.GetValue(pEntidad))))
                    {
                        dfecha = pField.GetValue(pEntidad).ToString();
                        dfecha = dfecha.Replace(".", "");
                        pValueSql = "'" + dfecha + "'";
                    }
                    else
                        pValueSql = "NULL";

                    break;
                case "int64":
                case "int32":
                case "int16":
                    // The integer is written with its ToString text and no quotes.
                    if (pField.GetValue(pEntidad) == null)
                        pValueSql = "NULL";
                    else
                        pValueSql = pField.GetValue(pEntidad).ToString();
                    break;
                case "single":
                case "double":
                    // Commas are replaced with periods, so a culture that uses a decimal comma
                    // still produces a SQL decimal point: 3,5 becomes 3.5.
                    if (pField.GetValue(pEntidad) == null)
                        pValueSql = "NULL";
                    else
                        pValueSql = pField.GetValue(pEntidad).ToString().Replace(",", ".");
                    break;
                case "boolean":
                    // Booleans are written as the bit literals 1 and 0.
                    if (pField.GetValue(pEntidad) == null)
                        pValueSql = "NULL";
                    else if ((bool)pField.GetValue(pEntidad))
                        pValueSql = "1";
                    else
                        pValueSql = "0";
                    break;
                default:
                    break;
            }
            return pValueSql;
        }
        
        /// <summary>
        /// Treats the default DateTime (midnight, the first day of year 1) as empty. pDate must
        /// have a value, because the cast to DateTime throws InvalidOperationException when it is
        /// null.
        /// </summary>
        public static bool IsDateNull(DateTime? pDate)
        { 
            DateTime? valor = new DateTime();
            if (DateTime.Compare((DateTime)pDate, (DateTime)valor) != 0)
                return false;
            else
                return true;
        }

        

        #endregion

        private static bool mUsarClavesAutogeneradas = true;
        /// <summary>
        /// Public static collections shared by every caller in the process. They are filled and
        /// read outside this part of the class.
        /// </summary>
        public static Dictionary<string, DataRow> oDicValoresRevisionEquipo = new Dictionary<string, DataRow>();
        public static Dictionary<int, DataRow> oDicEquipos = new Dictionary<int, DataRow>();
        /// <summary>
        /// GetChangesRevision reads the count of this list.
        /// </summary>
        public static List<DataRow> oListFilas = new List<DataRow>();
        private static object LOCK = new object();
        private static bool mPermitirGuardar = true;
        private static Dictionary<string, int> oDicTablaUltimoIdActualizado = new Dictionary<string, int>();
        public static Dictionary<string, DataRow> DicFilasAlta = new Dictionary<string, DataRow>();
        /// <summary>
        /// Serializable plain holder describing one table to synchronize: the table and parent
        /// table names, the id and foreign-key values, a custom name with a parameter name and
        /// value, and a flag for the single-record case.
        /// </summary>
        [Serializable]
        public class SyncroTable
        {
            public string _tabla = "";
            public string _tablapadre = "";
            public object _idvalue;
            public object _idvaluefk;
            public string _customsp = "";
            public string _customparameter = "";
            public object _customparametervalue;
            public bool _unregistro;
        }

        /// <summary>
        /// Outside a revision, returns the cached change set if there is one. Otherwise it calls
        /// SaveDataSourceChanges, which is expected to create it, and reads it again. The result is
        /// null if no change file exists afterwards. During a revision it delegates to
        /// GetChangesRevision.
        /// </summary>
        public static DataSet GetChanges()
        {
            try
            {
                if (!GestorArchivos.InRevision())
                {
                    if (GestorArchivos.ArchivoCambios != null)
                    {
                        if (GestorArchivos.ArchivoCambios.Ds != null)
                            return GestorArchivos.ArchivoCambios.Ds;
                        else
                        {
                            // SaveDataSourceChanges swallows every exception and returns false, so
                            // a failed save shows up here only as a null result.
                            SaveDataSourceChanges();
                            return GestorArchivos.ArchivoCambios != null ? GestorArchivos.ArchivoCambios.Ds : null;
                        }
                    }
                    else
                    {
                        SaveDataSourceChanges();
                        return GestorArchivos.ArchivoCambios != null ? GestorArchivos.ArchivoCambios.Ds : null;
                    }
                }
                else
                    return GetChangesRevision();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the non-revision path of GetChanges, without checking GestorArchivos.InRevision.
        /// </summary>
        public static DataSet GetChangesGeneral()
        {
            try
            {
                if (GestorArchivos.ArchivoCambios != null)
                {
                    if (GestorArchivos.ArchivoCambios.Ds != null)
                        return GestorArchivos.ArchivoCambios.Ds;
                    else
                    {
                        SaveDataSourceChanges();
                        return GestorArchivos.ArchivoCambios != null ? GestorArchivos.ArchivoCambios.Ds : null;
                    }
                }
                else
                {
                    SaveDataSourceChanges();
                    return GestorArchivos.ArchivoCambios != null ? GestorArchivos.ArchivoCambios.Ds : null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the pending changes of the revision file. A forced save runs first, so the
        /// change file reflects what is in memory. If that change set has no rows in any table, the
        /// DataSet returned by GetChanges on the revision data file is used instead.
        /// </summary>
        public static DataSet GetChangesRevision()
        {
            try
            {
                string mensaje = "";
                //Guarda la info en memoria
                if (GestorArchivos.ArchivoCambiosRevision != null)
                {
                    // The save is forced (forzar true) with state 0 before the change set is
                    // inspected.
                    SaveDataSourceChangesRevision(ref mensaje, 0, true);  
                    //Si el archivo se guardo en memoria correctamente
                    if (GestorArchivos.ArchivoCambiosRevision.Ds != null)
                    {
                        bool hayCambios = false;
                        // Stops at the first table that has any rows. If every table is empty,
                        // hayCambios stays false.
                        foreach (DataTable t in GestorArchivos.ArchivoCambiosRevision.Ds.Tables)
                        {
                            if(t.Rows.Count > 0)
                            {
                                hayCambios = true;
                                break;
                            }
                        }
                        if (!hayCambios)
                        {
                            // DataSet.GetChanges returns null when nothing is pending, so in that
                            // case this method returns null.
                            GestorArchivos.ArchivoCambiosRevision.Ds = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();
                        } 
                        bool guardarRegistroCero = false;
                        DataSet oResultadoBack = GestorArchivos.ArchivoCambiosRevision.Ds;
                        try
                        {
                            if (oListFilas.Count > 0 && guardarRegistroCero)
                            {
                                SaveDataSourceChangesRevision(ref mensaje, 0, true);
                            } 
                        }
                        catch(Exception ex) { }
                        return GestorArchivos.ArchivoCambiosRevision.Ds;
                    }
                    else
                    {
                        // This branch runs when the save left the changes DataSet null. It
                        // returns the pending changes of the revision data file, or null when
                        // there are none.
                        SaveDataSourceChangesRevision(ref mensaje, 0, true);
                        if (GestorArchivos.ArchivoCambiosRevision != null)
                        {
                            if (GestorArchivos.ArchivoDatRevision.Ds != null)
                            { 
                                DataSet oResultado = GestorArchivos.ArchivoDatRevision.Ds;
                                DataSet oResultadoBack = oResultado.GetChanges();
                                if(oResultadoBack != null)
                                {
                                    if (oListFilas.Count > 0)
                                        return oResultadoBack;
                                    else
                                        return oResultadoBack;
                                }
                                else
                                    return null; 
                            }
                            else
                                return null;
                        }
                        else
                            return null;
                    }
                }
                else
                {
                    // With no revision change file object, the save uses the default state and no
                    // forcing. The result is read only if the save created the file object.
                    SaveDataSourceChangesRevision(ref mensaje);
                    return GestorArchivos.ArchivoCambiosRevision != null ? GestorArchivos.ArchivoCambiosRevision.Ds : null;
                } 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Envia los resultados de la revision junto con los precierres
        public static DataSet GetAllData()
        {
            // Any exception is logged and the method returns null. For example, a missing
            // ResultadoRevision or Revision table ends up here.
            try
            {
                //Copia el resultado
                DataTable pDtResultadoRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"].Copy();
                // Both tables are copies, so the id_sincro stamping and GetChanges do not touch
                // the stored data. DataTable.Copy keeps row states, so Modified rows stay
                // Modified.
                DataTable pDtRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"].Copy();


                //Scamos el id_sincro modificados
                foreach (DataRow r in pDtResultadoRevision.Rows)
                {
                    // Every modified result row gets a new id_sincro, so each send carries a fresh
                    // key for its modifications.
                    if(r.RowState == DataRowState.Modified)
                    {
                        GenerarIDSincroModificacion(r);
                    }
                }
                //Busca si hay precierres
                bool sePudoPrecerrar = false;
                foreach (DataRow r in pDtRevision.Rows)
                {  
                    if (r.RowState == DataRowState.Modified)
                    { 
                        // A Revision row qualifies when it is Modified, PreCerrado is not null,
                        // and it has either a Firma or a FirmaCliente. PreCerrado must be stored
                        // as a byte, or the cast throws and the whole method returns null.
                        if (r["PreCerrado"] != DBNull.Value && (r["Firma"] != DBNull.Value || (r["FirmaCliente"] != DBNull.Value)))
                        {
                            byte preCerrado = (byte)r["PreCerrado"];
                            if (preCerrado == 1)
                            {
                                GenerarIDSincroModificacion(r);
                                sePudoPrecerrar = true;
                                // Only the first qualifying row is stamped; the loop stops at that
                                // match.
                                break;
                            } 
                        }
                    }
                }

                DataSet pResultado = new DataSet();
                // The result table is always included, even when it has no changes. Revision
                // changes are added only when a precierre was found. GetChanges then brings every
                // changed Revision row, not only the stamped one.
                pResultado.Tables.Add(pDtResultadoRevision);
                if (sePudoPrecerrar)
                {
                    DataTable changes = pDtRevision.GetChanges();
                    if(changes != null)
                        pResultado.Tables.Add(changes);
                }                 
                return pResultado;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al obtener datos getalldata " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the same search as GetAllData on a copy of the Revision table. It returns null when
        /// no row is precerrada, and otherwise a DataSet holding the changed Revision rows.
        /// </summary>
        public static DataSet GetPreCierre()
        {
            try
            {
                //Copia el resultado 
                DataTable pDtRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"].Copy();


                //Busca si hay precierres
                bool sePudoPrecerrar = false;
                List<DataRow> oFilas = new List<DataRow>();
                foreach (DataRow r in pDtRevision.Rows)
                {
                    if (r.RowState == DataRowState.Modified)
                    { 
                        if (r["PreCerrado"] != DBNull.Value && (r["Firma"] != DBNull.Value || (r["FirmaCliente"] != DBNull.Value)))
                        {
                            byte preCerrado = (byte)r["PreCerrado"];
                            if (preCerrado == 1)
                            {
                                // Only the first qualifying row gets a new id_sincro before the
                                // loop stops.
                                GenerarIDSincroModificacion(r);
                                oFilas.Add(r);
                                sePudoPrecerrar = true;
                                break;
                            }
                        }
                    }
                }

                DataSet pResultado = null;
                if (sePudoPrecerrar)
                {
                    pResultado = new DataSet();
                    DataTable changes = pDtRevision.GetChanges();
                    if (changes != null)
                        pResultado.Tables.Add(changes);
                }
                return pResultado;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al obtener datos precierre: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same idea as GetPreCierre, but on a copy of AccionCorrectiva from the main file. There
        /// is no break here, so every qualifying row is stamped.
        /// </summary>
        public static DataSet GetPreCierreGeneral()
        {
            try
            {
                //Copia el resultado 
                DataTable pDtRevision = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"].Copy();


                //Busca si hay precierres
                bool sePudoPrecerrar = false;
                List<DataRow> oFilas = new List<DataRow>();
                foreach (DataRow r in pDtRevision.Rows)
                {
                    // Rows that carry an error are skipped entirely, so they are never stamped.
                    if (r.RowError == "")
                    {
                        if (r.RowState == DataRowState.Modified)
                        {
                            // The column names here are lower case (firma, firmacliente, cerrada).
                            // DataTable lookup by name falls back to a case-insensitive match when
                            // there is no exact match.
                            if (r["IdObjEstadoCorrectivo"] != DBNull.Value && (r["firma"] != DBNull.Value || (r["firmacliente"] != DBNull.Value)))
                            {
                                // IdObjEstadoCorrectivo must be stored as an int for this cast. A
                                // row qualifies only with state 3 and cerrada 1.
                                int IdObjetoCorrectivo = (int)r["IdObjEstadoCorrectivo"];
                                // A null cerrada value is treated as not closed.
                                byte cerrada = r["cerrada"] != DBNull.Value ? (byte)r["cerrada"] : (byte)0;
                                if (IdObjetoCorrectivo == 3 && cerrada == 1)
                                {
                                    GenerarIDSincroModificacion(r);
                                    oFilas.Add(r);
                                    sePudoPrecerrar = true;
                                }
                            }
                        } 
                    }
                }

                DataSet pResultado = null;
                if (sePudoPrecerrar)
                {
                    pResultado = new DataSet();
                    DataTable changes = null;
                    // If GetChanges fails, the error is logged and an empty DataSet is returned
                    // instead of null.
                    try
                    {
                        changes = pDtRevision.GetChanges();
                        if (changes != null)
                            pResultado.Tables.Add(changes);
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al obtener datos precierre general en metodo GetChanges: " + ex.Message);
                    }
                    
                }
                return pResultado;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al obtener datos precierre general: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes a new GUID string to id_sincro, only on Modified rows that have that column.
        /// Added and Unchanged rows are left alone. Any exception, such as a read-only column, is
        /// swallowed and leaves the row as it was.
        /// </summary>
        public static void GenerarIDSincroModificacion(DataRow pFila)
        {
            try
            {
                if (pFila.RowState == DataRowState.Modified)
                {
                    if(pFila.Table.Columns.Contains("id_sincro"))
                        pFila["id_sincro"] = Guid.NewGuid().ToString();
                }
            }
            catch (Exception ex)
            { 
            }
        }

        /// <summary>
        /// Writes the main data file through GestorArchivos, only when it has a DataSet loaded.
        /// Exceptions are rethrown to the caller.
        /// </summary>
        public static void SaveDataSource(Type pTypeDataSyncro)
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    GestorArchivos.GuardarArchivoDat();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Any exception becomes a false return, so callers cannot tell a thrown failure from a
        /// save that returned false.
        /// </summary>
        public static bool SaveDataSourceChanges(int pEstado = 0)
        {
            try
            {
                return GestorArchivos.GuardarArchivoCambios(pEstado);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike SaveDataSourceChanges, this one lets exceptions from GestorArchivos reach the
        /// caller.
        /// </summary>
        public static bool SaveDataSourceChangesRevision(ref string mensaje, int pEstado = 0, bool forzar = false)
        {
            try
            {
                return GestorArchivos.GuardarArchivoCambiosRevision(pEstado, forzar);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            { 
            }
        }

        public static bool SaveDataSourceChangesGeneral(int pEstado = 0)
        {
            try
            {
                return GestorArchivos.GuardarArchivoCambiosGeneral(pEstado);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The method contains no await. The save therefore runs synchronously on the caller's
        /// thread, and the returned task is already complete. An exception is stored in the task
        /// rather than thrown at the call.
        /// </summary>
        public async static Task<bool> SaveDataSourceChangesGeneralAsync(int pEstado = 0)
        {
            try
            {
                return GestorArchivos.GuardarArchivoCambiosGeneral(pEstado);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ensures the revision file is open and reports a status code. 1 means it was loaded, was
        /// already loaded, or was saved. 0 means the save failed or the file was not found. 2 means
        /// FileLoadException. 3 means any other error.
        /// </summary>
        public static int AbrirModoOffLine(int pIdCentro, int pIdPeriodicidad, DateTime pFechaPrevista, int pIdZona, string pCodigoRevision, bool pCargarDiccionariosEquipos = true)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    if (GestorArchivos.ArchivoDatRevision.Guardado)
                    {
                        if (!GestorArchivos.ArchivoDatRevision.Cargado)
                        { 
                            // The read-attempt counter is reset before each fresh load.
                            GestorArchivos._intentosLectura = 0;
                            //Cargar archivo
                            string pFecha = pFechaPrevista.ToUniversalTime().ToShortDateString2();
                            // The file identifier is built from the centre, periodicity,
                            // UTC-converted date string, zone and code. The last argument is true
                            // here and false in AbrirModoOffLineParalell.
                            string pNombreCompartido = GestorArchivos.GenerateIDArchivoRevision(pIdCentro, pIdPeriodicidad, pFecha, pIdZona, pCodigoRevision, true);
                            GestorArchivos.CargarArchivoDatRevision(pNombreCompartido, false, "", pCargarDiccionariosEquipos);
                            return 1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        // A DataSet that is present but not yet saved is written instead of
                        // reloaded. The save result picks 1 or 0.
                        if (GestorArchivos.GuardarArchivoDatRevision())
                        {
                            return 1;
                        }
                        return 0;
                    }
                }
                else
                {
                    // No DataSet in memory yet, so the file is loaded directly.
                    GestorArchivos._intentosLectura = 0;
                    //Cargar archivo
                    string pFecha = pFechaPrevista.ToUniversalTime().ToShortDateString2();
                    string pNombreCompartido = GestorArchivos.GenerateIDArchivoRevision(pIdCentro, pIdPeriodicidad, pFecha, pIdZona, pCodigoRevision, true);
                    GestorArchivos.CargarArchivoDatRevision(pNombreCompartido, false, "", pCargarDiccionariosEquipos);
                    return 1;
                }
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 1: " + fnfe.ToString());
                return 0;
            }
            catch (System.IO.FileLoadException fle)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 2: " + fle.ToString());
                return 2;
            }
            //Error general
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 3: " + ex.ToString()); 
                return 3;
            }
        }

        //Abre revision en paralelo si existe en el lector
        public static int AbrirModoOffLineParalell(int pIdCentro, int pIdPeriodicidad, DateTime pFechaPrevista, int pIdZona, string pCodigoRevision)
        {
            // Loads unconditionally, with no checks on Ds, Guardado or Cargado, through
            // CargarArchivoDatRevisionParalell. It returns the same codes as AbrirModoOffLine.
            try
            {
                GestorArchivos._intentosLectura = 0;
                //Cargar archivo
                string pFecha = pFechaPrevista.ToUniversalTime().ToShortDateString2();
                string pNombreCompartido = GestorArchivos.GenerateIDArchivoRevision(pIdCentro, pIdPeriodicidad, pFecha, pIdZona, pCodigoRevision, false);
                GestorArchivos.CargarArchivoDatRevisionParalell(pNombreCompartido, false, "");
                return 1;
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 1: " + fnfe.ToString());
                return 0;
            }
            catch (System.IO.FileLoadException fle)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 2: " + fle.ToString());
                return 2;
            }
            //Error general
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLine 3: " + ex.ToString());
                return 3;
            }
        }

        /// <summary>
        /// Main-file version of the open logic. Unlike AbrirModoOffLine, a general exception
        /// returns 2, so 2 covers both FileLoadException and other errors. In the
        /// saved-but-not-loaded branch, the result of CargarArchivoDat is ignored and 1 is
        /// returned.
        /// </summary>
        public static int AbrirModoOffLineGeneral()
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    if (GestorArchivos.ArchivoDat.Guardado)
                    {
                        if (!GestorArchivos.ArchivoDat.Cargado)
                        {
                            GestorArchivos._intentosLectura = 0;
                            Datos.Consola.WriteLine("Abriendo repositorio principal  1");
                            GestorArchivos.CargarArchivoDat();
                            return 1;
                        }
                        else
                        {
                            Datos.Consola.WriteLine("Repositorio ya cargado 1");
                            return 1;
                        }
                    }
                    else
                    {
                        if (GestorArchivos.GuardarArchivoDat())
                        {
                            Datos.Consola.WriteLine("Guardado repositorio principal 2");
                            return 1;
                        }
                        else
                        {
                            Datos.Consola.WriteLine("No se pudo abrir gemeral 2");
                            return 0;
                        }

                    }
                }
                else
                {
                    GestorArchivos._intentosLectura = 0;
                    Datos.Consola.WriteLine("Abriendo repositorio principal  2");
                    // When nothing is in memory yet, the bool from CargarArchivoDat decides
                    // between 1 and 0.
                    if (GestorArchivos.CargarArchivoDat())
                    {
                        return 1;
                    }
                    Datos.Consola.WriteLine("No se pudo abrir gemeral 2");
                    return 0;
                }
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 1: " + fnfe.ToString() + " Origen:" + fnfe.Source.ToString());
                return 0;
            }
            catch (System.IO.FileLoadException fle)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 2: " + fle.ToString() + " Origen:" + fle.Source.ToString());
                return 2;
            }
            //Error general
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 3: " + ex.ToString() + " Origen:" + ex.Source.ToString());
                return 2;
            }
        }

        /// <summary>
        /// Mirrors AbrirModoOffLineGeneral but awaits the asynchronous load. The save branch stays
        /// synchronous.
        /// </summary>
        public async static Task<int> AbrirModoOffLineGeneralAsync()
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    if (GestorArchivos.ArchivoDat.Guardado)
                    {
                        if (!GestorArchivos.ArchivoDat.Cargado)
                        {
                            GestorArchivos._intentosLectura = 0;
                            Datos.Consola.WriteLine("Abriendo repositorio principal  1");
                            await GestorArchivos.CargarArchivoDatAsync();
                            return 1;
                        }
                        else
                        {
                            Datos.Consola.WriteLine("Repositorio ya cargado 1");
                            return 1;
                        }
                    }
                    else
                    {
                        if (GestorArchivos.GuardarArchivoDat())
                        {
                            Datos.Consola.WriteLine("Guardado repositorio principal 2");
                            return 1;
                        }
                        else
                        {
                            Datos.Consola.WriteLine("No se pudo abrir gemeral 2");
                            return 0;
                        }

                    }
                }
                else
                {
                    GestorArchivos._intentosLectura = 0;
                    Datos.Consola.WriteLine("Abriendo repositorio principal  2");
                    if (await GestorArchivos.CargarArchivoDatAsync())
                    {
                        return 1;
                    }
                    Datos.Consola.WriteLine("No se pudo abrir gemeral 2");
                    return 0;
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 1: " + ex.ToString() + " Origen:" + ex.Source.ToString());
                return 0;
            }
            catch (System.IO.FileLoadException ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 2: " + ex.ToString() + " Origen:" + ex.Source.ToString());
                return 2;
            }
            //Error general
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en AbrirModoOffLineGeneral 3: " + ex.ToString() + " Origen:" + ex.Source.ToString());
                return 2;
            }
        }

        /// <summary>
        /// The getter makes sure the main file is loaded or saved before returning its DataSet. It
        /// loads when the file is saved but not loaded, and saves when it is not yet saved. The
        /// returned value can be null if loading did not set Ds.
        /// </summary>
        public static DataSet DataSource
        {
            get
            {
                //Archivo principal
                try
                {
                    if (GestorArchivos.ArchivoDat.Ds != null)
                    {
                        if (GestorArchivos.ArchivoDat.Guardado)
                        {
                            if (!GestorArchivos.ArchivoDat.Cargado)
                            {
                                GestorArchivos.CargarArchivoDat();
                            }
                            else
                            {
                                return GestorArchivos.ArchivoDat.Ds;
                            }
                        }
                        else
                        {
                            GestorArchivos.GuardarArchivoDat();
                        }
                        return GestorArchivos.ArchivoDat.Ds;
                    }
                    else
                    {
                        GestorArchivos.CargarArchivoDat();
                        return GestorArchivos.ArchivoDat.Ds;
                    }

                }
                catch (System.OutOfMemoryException ex)
                {
                    // Exceptions, including OutOfMemoryException, are rethrown to the caller.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                // Replaces the in-memory DataSet without saving it or changing the Guardado and
                // Cargado flags.
                GestorArchivos.ArchivoDat.Ds = value;
            }
        }

        /// <summary>
        /// Same load-or-save pattern as DataSource, for the revision file. It returns null when the
        /// file object or its DataSet is missing, and also on any exception.
        /// </summary>
        public static DataSet DataSourceRevision
        {
            //Archivo de datos revsion
            get
            {
                try
                {
                    //Archivo de datos revision
                    if (GestorArchivos.ArchivoDatRevision != null)
                    {
                        if (GestorArchivos.ArchivoDatRevision.Ds != null)
                        {
                            if (GestorArchivos.ArchivoDatRevision.Guardado)
                            {
                                if (!GestorArchivos.ArchivoDatRevision.Cargado)
                                {
                                    GestorArchivos.CargarArchivoDatRevision();
                                }
                                else
                                {
                                    return GestorArchivos.ArchivoDatRevision.Ds;
                                }
                            }
                            else
                            {
                                GestorArchivos.GuardarArchivoDatRevision();
                            }
                            return GestorArchivos.ArchivoDatRevision.Ds;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {
                // Replaces the revision DataSet in memory only, with no save.
                GestorArchivos.ArchivoDatRevision.Ds = value;
            }
            
        }

        /// <summary>
        /// Returns true when the main file has a TablaSincronizar table with at least one row. Only
        /// row existence is checked. Exceptions, such as a null Ds, are rethrown.
        /// </summary>
        public static bool UseLocaStore(string pNombreTabla)
        {
            try
            {
                var synctoload = false;
                DataTable pTabla = GestorArchivos.ArchivoDat.Ds.Tables["TablaSincronizar"];
                if (pTabla != null)
                {
                    foreach (DataRow dr in pTabla.Rows)
                    {
                        synctoload = true;
                        break;
                    }
                }
                return synctoload;
            }
            catch (Exception e)
            {
               throw e;
            }
        }


        public static void CheckErrorsGeneral()
        {
            try
            {
                // Problem rows are gathered first and changed afterwards, because removing rows
                // while enumerating a table would break the enumeration.
                List<DataRow> filasProblema = new List<DataRow>();
                foreach (DataTable table in GestorArchivos.ArchivoDat.Ds.Tables)
                {
                    if (table.HasErrors)
                    {
                        if (table.Rows.Count > 0)
                        {
                            // Only rows with an error that are neither Deleted nor Added are kept.
                            var r = (from dr in table.AsEnumerable()
                                     where dr.RowError != "" && dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Added
                                     select dr).ToArray();
                            if (r != null)
                            {
                                foreach (DataRow dr in r)
                                {
                                    filasProblema.Add(dr);
                                }
                            }
                        }
                    }
                }
                foreach (DataRow dr in filasProblema)
                {
                    try
                    {
                        // A row whose IdObjeto appears more than once is removed. Example: two
                        // erroneous rows with IdObjeto=7. The first one processed is removed, so
                        // for the second, Select finds one row; it is kept, and its error is
                        // cleared if the error is a unique-constraint error.
                        DataRow[] ocolDrsDuplicados = dr.Table.Select("IdObjeto=" + dr["IdObjeto"].ToString());
                        if (ocolDrsDuplicados.Length > 1)
                        {
                            GestorArchivos.ArchivoDat.Ds.Tables[dr.Table.TableName].Rows.Remove(dr);
                        }
                        else
                        {
                            // Matches the English message text of a unique-constraint error.
                            if (dr.RowError.Contains("is constrained to be unique"))
                            {
                                dr.ClearErrors();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If anything above fails, for example a table without an IdObjeto column,
                        // the row's error is cleared instead.
                        try
                        {
                            dr.ClearErrors();
                        }
                        catch (Exception ex2)
                        { }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Passes each revision table that has errors to CheckErrorsTable. The ref argument is a
        /// local copy, and the table reference is not replaced. All exceptions are swallowed.
        /// </summary>
        public static void CheckErrorsRevision()
        {
            try
            {
                List<DataRow> filasProblema = new List<DataRow>();
                foreach (DataTable table in GestorArchivos.ArchivoDatRevision.Ds.Tables)
                {
                    if (table.HasErrors)
                    {
                        if (table.Rows.Count > 0)
                        {
                            DataTable pTable = table;
                            CheckErrorsTable(ref pTable);
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Passes every table to CheckErrorsTable, which checks HasErrors itself.
        /// </summary>
        public static void CheckErrorsDataSet(ref DataSet pDataSet)
        {
            try
            {
                List<DataRow> filasProblema = new List<DataRow>();
                foreach (DataTable table in pDataSet.Tables)
                {
                    DataTable pTable = table;
                    CheckErrorsTable(ref pTable);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Errors on Added and Deleted rows are only cleared, never removed. Other error rows go
        /// through the duplicate check used in CheckErrorsGeneral. Failures are logged to
        /// Datos.Consola.
        /// </summary>
        public static void CheckErrorsTable(ref DataTable pTable)
        {
            try
            {
                if(pTable.HasErrors)
                {
                    List<DataRow> filasProblema = new List<DataRow>();
                    if (pTable.Rows.Count > 0)
                    {
                        var r = (from dr in pTable.AsEnumerable()
                                 select dr).Where(x => x.RowError != "").ToArray();
                        foreach(DataRow dr in r)
                        {
                            // A Modified or Unchanged row with an error passes both this check and
                            // the final one, so it is listed twice.
                            if (dr.RowError != "" && dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Added)
                            {
                                filasProblema.Add(dr);
                            }
                            if (dr.RowError != "" && dr.RowState == DataRowState.Added)
                            {
                                dr.ClearErrors();
                            }
                            if (dr.RowError != "" && dr.RowState == DataRowState.Deleted)
                            {
                                dr.ClearErrors();
                            }
                            if(dr.RowError != "")
                            {
                                filasProblema.Add(dr);
                            }
                        }
                    }

                    foreach (DataRow dr in filasProblema)
                    {
                        try
                        {
                            // Field<int> needs a non-null int in IdObjeto. Otherwise it throws,
                            // and the catch clears the row's error.
                            DataRow[] ocolDrsDuplicados = dr.Table.Select("IdObjeto=" + dr.Field<int>("IdObjeto").ToString());
                            if (ocolDrsDuplicados.Length > 1)
                            {
                                Console.WriteLine("Se intenta quitar id duplicado de equipo: " + dr.Field<int>("IdObjeto").ToString());
                                // The row is removed from the table it belongs to.
                                dr.Table.Rows.Remove(dr);
                                Console.WriteLine("Se elimino la fila con error en tabla EquipamientoGeneral");
                            }
                            else
                            {
                                // A single, non-duplicated row keeps any error other than a
                                // unique-constraint error.
                                if (dr.RowError.Contains("is constrained to be unique"))
                                {
                                    dr.ClearErrors();
                                    Console.WriteLine("Se limpia errores para tabla " + dr.Table.TableName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                dr.ClearErrors();
                                Console.WriteLine("Se limpia errores para tabla " + dr.Table.TableName);
                            }
                            catch(Exception ex2)
                            {
                                Datos.Consola.WriteLine("Error en CheckErrorsTable 1  " + ex2.Message);
                            }
                        }
                    }
                } 
            }
            catch(Exception ex)
            {
                // Outer failures are logged and not rethrown, so callers always continue.
                Datos.Consola.WriteLine("Error en CheckErrorsTable 2  " + ex.Message);
            }
        }

    }
}
