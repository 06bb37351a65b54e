/*
 * Keeps the technician's current position and activity state in static fields and writes them as
 * rows into tables of the shared dataset ArchivoDat.Ds. Init should run first: it binds the
 * ActividadTecnico and GPS tables, takes the last activity row as the current one and, for
 * activity type 2, builds a label from the linked action code and its centre's description.
 * RegistrarGPS appends a GPS row when the coordinates change. RegistrarActividad appends an
 * activity row, plus a matching ActividadTecnicoTrabajando row, with a new negative id and then
 * asks DataProvider to send it; both methods run under the same lock. The time getters read
 * FechaInicio from the cached last row, and GetDeviceID derives an identifier string from
 * telephony and Android settings values.
 */
using System;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using BaseNegocio;
using Datos;
using Java.Lang;
using Entidades;

namespace Negocio
{
    using static GestorArchivos;
    /// <summary>
    /// Every member is static, so all callers in the process share one position, one cached current
    /// activity and one lock.
    /// </summary>
    public class GPSNE
    {
        /// <summary>
        /// Cached reference to the ActividadTecnico table; Init, the getters and RegistrarActividad
        /// reassign it from the dataset.
        /// </summary>
        private static DataTable dtActividadTecnico = null;
        /// <summary>
        /// Stays null until Init finds a GPS table, and while it is null RegistrarGPS records
        /// nothing.
        /// </summary>
        private static DataTable dtGPS = null;
        private static double _longitud = 0;
        private static double _latitud = 0;
        /// <summary>
        /// Coordinates last written by RegistrarGPS, used to skip repeated positions; both start at
        /// 0.
        /// </summary>
        private static double _longitud_anterior = 0;
        private static double _latitud_anterior = 0;
        /// <summary>
        /// Last row of ActividadTecnico, treated as the current activity; null until Init or one of
        /// the getters fills it.
        /// </summary>
        public static DataRow dUltimaFila = null;
        public static DataRow dUltimaFilaAntesSincro = null;
        /// <summary>
        /// Stays 99 until Init reads the type of an existing last activity row.
        /// </summary>
        public static byte intTipoActividad = 99;
        /// <summary>
        /// Label in the form "code - centre description", set only by Init when the last activity
        /// is type 2 and its centre is found.
        /// </summary>
        public static string oTrabajo = null;
        /// <summary>
        /// True while RegistrarActividad is inside DataProvider.UpdateActividadTecnico; finally
        /// blocks reset it to false.
        /// </summary>
        static bool registrando_actividad = false;
        /// <summary>
        /// Shared by RegistrarGPS and RegistrarActividad, so a GPS row and an activity row are
        /// never built at the same time.
        /// </summary>
        private static readonly object lockObject = new object();


        /// <summary>
        /// The setter only stores the value; RegistrarGPS decides later whether it is recorded.
        /// </summary>
        public static double Longitud
        {
            get { return _longitud; }
            set { _longitud = value; }
        }

        public static double Latitud
        {
            get { return _latitud; }
            set { _latitud = value; }
        }

        /// <summary>
        /// Any exception is caught and ignored, so on failure the fields keep whatever was assigned
        /// before the error.
        /// </summary>
        public static void Init()
        {
            try
            {
                if (ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                {
                    dtActividadTecnico = ArchivoDat.Ds.Tables["ActividadTecnico"];
                    if(dtActividadTecnico.Rows.Count > 0)
                    {
                        dUltimaFila = dtActividadTecnico.Rows[dtActividadTecnico.Rows.Count - 1];
                        // The cast requires the column to hold a byte; any other type throws, and
                        // the outer catch ends Init before the GPS table is bound.
                        intTipoActividad = (byte)dUltimaFila["IdObjTipoActividad"];
                        string accion = (string)dUltimaFila["CodigoAccionVinculada"];
                        // Only activity type 2 gets a work label in oTrabajo.
                        if (intTipoActividad == 2)
                        {
                            try
                            {
                                int idObjCentro = 0;
                                Centro centro = null;
                                RevisionPlanificadaTecnicoNE revNE = new RevisionPlanificadaTecnicoNE();
                                AccionCorrectivaNE accNE = new AccionCorrectivaNE();
                                RecogidaNE recNE = new RecogidaNE();
                                EntregaNE entNE = new EntregaNE();
                                AvisoNE avisNE = new AvisoNE();
                                CentroNE centNE = new CentroNE();

                                // Lookup order is revNE first; if it finds nothing, accNE, recNE,
                                // entNE and avisNE are tried in that order with the trimmed code,
                                // and the first non-null row supplies IdObjCentro.
                                RevisionPlanificadaTecnico rev = revNE.GetByCodigo(accion.Trim(), true);
                                if (rev == null)
                                {
                                    DataRow dRow = accNE.GetByCodigo(accion.Trim());
                                    if (dRow != null)
                                    {
                                        idObjCentro = dRow.Field<int>("IdObjCentro");
                                        centro = centNE.GetByID(idObjCentro.ToString());
                                    }
                                    else
                                    {
                                        dRow = recNE.GetByCodigo(accion.Trim());
                                        if (dRow != null)
                                        {
                                            idObjCentro = dRow.Field<int>("IdObjCentro");
                                            centro = centNE.GetByID(idObjCentro.ToString());
                                        }
                                        else
                                        {
                                            dRow = entNE.GetByCodigo(accion.Trim());
                                            if (dRow != null)
                                            {
                                                idObjCentro = dRow.Field<int>("IdObjCentro");
                                                centro = centNE.GetByID(idObjCentro.ToString());
                                            }
                                            else
                                            {
                                                dRow = avisNE.GetByCodigo(accion.Trim());
                                                if (dRow != null)
                                                {
                                                    idObjCentro = dRow.Field<int>("IdObjCentro");
                                                    centro = centNE.GetByID(idObjCentro.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A match in revNE takes the centre id from the entity rather
                                    // than from a DataRow.
                                    centro = centNE.GetByID(rev.IdObjCentro.ToString());
                                }

                                // If no lookup matches, centro stays null and oTrabajo keeps its
                                // earlier value. The label uses the untrimmed code.
                                if (centro != null)
                                {
                                    oTrabajo = accion + " - " + centro.Descripcion;
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                // The GPS table is bound independently of the activity table, so RegistrarGPS
                // works even when ActividadTecnico is absent.
                if (ArchivoDat.Ds.Tables.Contains("GPS"))
                {
                    dtGPS = ArchivoDat.Ds.Tables["GPS"];
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Formats FechaInicio of the cached row as hours and minutes, for example 9:05 gives
        /// "09:05". It does not refresh dUltimaFila, so it shows whatever row Init or the other
        /// getters cached last.
        /// </summary>
        public static string GetStartTime()
        {
            try
            {
                // An empty string means no current activity, or a row that was removed from its
                // table.
                if (dUltimaFila != null && dUltimaFila.RowState != DataRowState.Detached)
                {
                    string s = "";
                    DateTime dtFechaInicio;

                    dtFechaInicio = dUltimaFila.Field<DateTime>("FechaInicio");
                    s = dtFechaInicio.Hour.ToString("00") + ":" + dtFechaInicio.Minute.ToString("00");
                    return s;
                }
                else
                {
                    return "";
                }
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike GetTiempoActividad, this re-reads the table and moves dUltimaFila to the last row
        /// on every call. It requires the ActividadTecnico table to exist. An empty table keeps the
        /// previously cached row.
        /// </summary>
        public static string GetAccionVinculadaActual()
        {
            try
            {
                string s = "";
                dtActividadTecnico = ArchivoDat.Ds.Tables["ActividadTecnico"];
                if (dtActividadTecnico.Rows.Count > 0)
                {
                    dUltimaFila = dtActividadTecnico.Rows[dtActividadTecnico.Rows.Count - 1];
                }
                // Deleted rows are excluded because reading a field of a Deleted row throws.
                if (dUltimaFila != null && dUltimaFila.RowState != DataRowState.Detached && dUltimaFila.RowState != DataRowState.Deleted)
                {
                    s = dUltimaFila["CodigoAccionVinculada"].ToString();
                }
                return s;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the elapsed time since FechaInicio as hours:minutes:seconds. For example, a
        /// start of 08:30:00 and a current time of 10:45:07 give "02:15:07". TimeSpan.Hours drops
        /// whole days, so 26 hours shows as "02".
        /// </summary>
        public static string GetTiempoActividad()
        {
            try
            {
                dtActividadTecnico = ArchivoDat.Ds.Tables["ActividadTecnico"];
                // The row is taken from the table only when nothing is cached, so rows added later
                // do not replace an existing cached row here.
                if(dUltimaFila == null && dtActividadTecnico.Rows.Count > 0)
                {
                    dUltimaFila = dtActividadTecnico.Rows[dtActividadTecnico.Rows.Count - 1];
                }
                if (dUltimaFila != null && dUltimaFila.RowState != DataRowState.Detached && dUltimaFila.RowState != DataRowState.Deleted)
                {
                    string s = "";
                    DateTime dtAhora;
                    DateTime dtFechaInicio;
                    TimeSpan tsTranscurrido;

                    dtFechaInicio = dUltimaFila.Field<DateTime>("FechaInicio");
                    // FechaInicio is written with DateTime.Now.ToDMY() in RegistrarActividad, so
                    // the current time is taken the same way before subtracting.
                    dtAhora = DateTime.Now.ToDMY();
                    tsTranscurrido = dtAhora - dtFechaInicio;
                    s = tsTranscurrido.Hours.ToString("00") + ":" + tsTranscurrido.Minutes.ToString("00") + ":" + tsTranscurrido.Seconds.ToString("00");
                    return s;
                }
                else
                {
                    return "";
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds at most one GPS row per distinct position. It needs Init to have bound dtGPS, and
        /// it rethrows any error to the caller.
        /// </summary>
        public static void RegistrarGPS()
        {
            lock(lockObject)
            {
                try
                {
                    if (dtGPS != null)
                    {
                        // An unchanged position since the last recorded row is skipped entirely,
                        // including its log messages.
                        if (_longitud != _longitud_anterior || _latitud != _latitud_anterior)
                        {
                            // Both coordinates must be non-zero and a technician must be set, so a
                            // fix with exactly 0 latitude or 0 longitude is never stored.
                            if (_longitud != 0 && _latitud != 0 && DataProvider.IdObjTecnico > 0)
                            {
                                DataRow dRow = dtGPS.NewRow();
                                int IdObjeto = 1;
                                if (dtGPS.Rows.Count > 0)
                                {
                                    // The next id is the highest non-deleted IdObjeto plus one;
                                    // ids 3 and 7 give 8. If every row is Deleted, Max over the
                                    // empty sequence throws.
                                    IdObjeto = (from dataRow in dtGPS.AsEnumerable()
                                                where dataRow.RowState != DataRowState.Deleted
                                                select dataRow.Field<int>("IdObjeto")).Max() + 1;
                                }
                                dRow.SetField("IdObjeto", IdObjeto);
                                // The same value goes into IdObjeto, IdCliente and IdServer.
                                dRow.SetField("IdCliente", IdObjeto);
                                dRow.SetField("IdServer", IdObjeto);
                                dRow.SetField("Fecha", DateTime.Now.ToDMY());
                                dRow.SetField("Longitud", _longitud);
                                dRow.SetField("Latitud", _latitud);
                                dRow.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                                // Called on the detached row before it is added to the table.
                                Global.GenerarIDSincroAlta(dRow);
                                dtGPS.Rows.Add(dRow);
                                // Actualizo GPS
                                DataProvider.UpdateGPS();
                                // The previous values move only after UpdateGPS returns. If it
                                // throws, the row stays added but the same position is recorded
                                // again on the next call.
                                _longitud_anterior = _longitud;
                                _latitud_anterior = _latitud;
                            }
                            else
                            {
                                // Each failing condition is logged on its own line, so several
                                // messages can appear for one call.
                                if(DataProvider.IdObjTecnico == 0)
                                {
                                    Consola.WriteLine("No se pudo registrar la latitud y logintud porque el id del tecnico =0");
                                }
                                if(_latitud == 0)
                                {
                                    Consola.WriteLine("No se pudo registrar la latitud porque es 0");
                                }
                                if (_longitud == 0)
                                {
                                    Consola.WriteLine("No se pudo registrar la longitud porque es 0");
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Creates an activity row with a new negative local id and mirrors it into
        /// ActividadTecnicoTrabajando when that table exists. Unless solo_guardar_local is set, it
        /// then calls DataProvider.UpdateActividadTecnico. It returns the ActividadTecnico row, or
        /// null when no technician is set or the table is missing.
        /// </summary>
        public static DataRow RegistrarActividad(int idTipoActividad, byte pIdTipoAccionVinculada, string pDeviceID, string pCodigoAccionVinculada, string pObservaciones = "", bool solo_guardar_local = false, byte pAutomatico = 0)
        {
            lock(lockObject)
            {
                try
                {
                    if (DataProvider.IdObjTecnico > 0)
                    {
                        if (ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                        {
                            if(!solo_guardar_local)
                            {
                                while(registrando_actividad){}
                            }
                            DataRow dActividadActiva = null;
                            dtActividadTecnico = ArchivoDat.Ds.Tables["ActividadTecnico"];
                            if (dtActividadTecnico != null)
                            {
                                int idActividadTecnico = 0;
                                //es muy importante, que el idObjeto sea unico, tanto aqui como en el server, por eso cuando guarda en local
                                //para por ejemplo, tener los id negativos y no repetidos
                                if(dtActividadTecnico.Rows.Count > 0)
                                {
                                    // Picks the most negative non-deleted IdObjeto. With ids -1,
                                    // -4 and -2 it picks -4.
                                    dActividadActiva = (from dataRow in dtActividadTecnico.AsEnumerable()
                                                        where dataRow.RowState != DataRowState.Deleted
                                                        where dataRow.Field<int>("IdObjeto") < 0
                                                        select dataRow).OrderBy(x => x.Field<int>("IdObjeto"))
                                                        .FirstOrDefault();
                                    if (dActividadActiva != null)
                                    {
                                        idActividadTecnico = Convert.ToInt32(dActividadActiva.Field<int>("IdObjeto"));
                                    }
                                }
                                // Continues the example: -4 becomes -5. With no negative ids the
                                // value stays 0 and becomes -1.
                                idActividadTecnico--;
                                dtActividadTecnico = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                DataRow dRow = dtActividadTecnico.NewRow();
                                dRow.SetField("IdObjeto", idActividadTecnico);
                                dRow.SetField("IdCliente", idActividadTecnico);
                                dRow.SetField("IdServer", idActividadTecnico);
                                dRow.SetField("Fecha", DateTime.Now.ToDMY());
                                dRow.SetField("FechaInicio", DateTime.Now.ToDMY());
                                dRow.SetField("Longitud", _longitud);
                                dRow.SetField("Latitud", _latitud);
                                dRow.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                                dRow.SetField("IdObjTipoActividad", idTipoActividad);
                                dRow.SetField("CodigoAccionVinculada", pCodigoAccionVinculada);
                                dRow.SetField("automatico", pAutomatico);                                
                                // An empty linked-action type with a non-numeric code becomes type
                                // 2; "A123" gives 2, while "123" or an empty code leaves 0.
                                if (pIdTipoAccionVinculada == 0 && pCodigoAccionVinculada != "")
                                {
                                    int newid;
                                    bool isNum = Int32.TryParse(pCodigoAccionVinculada, out newid);
                                    if (!isNum)
                                    {
                                        pIdTipoAccionVinculada = 2;
                                    }
                                }
                                dRow.SetField("idObjTipoAccionVinculada", pIdTipoAccionVinculada);
                                dRow.SetField("CodigoAccionVinculada", pCodigoAccionVinculada);
                                // For an automatic type 2 activity, the fixed text replaces any
                                // observations the caller passed.
                                if (idTipoActividad == 2 && pAutomatico == 1)
                                {
                                    pObservaciones = "Registro automático";
                                }
                                dRow.SetField("Observaciones", pObservaciones);
                                Global.GenerarIDSincroAlta(dRow);
                                // Rows.Contains looks up the primary key, so the table must have
                                // one on IdObjeto. On a clash the id is lowered once more, with a
                                // single retry only.
                                if (dtActividadTecnico.Rows.Contains(idActividadTecnico))
                                {
                                    //si existe cambiamos el id identificador
                                    idActividadTecnico--;
                                    dRow.SetField("IdObjeto", idActividadTecnico);
                                    dRow.SetField("IdCliente", idActividadTecnico);
                                    dRow.SetField("IdServer", idActividadTecnico);
                                }
                                dtActividadTecnico.Rows.Add(dRow);

                                // The indexer returns null for a missing table, and then the
                                // mirror row is skipped.
                                DataTable tbActividadTecnicoTrabajando = ArchivoDat.Ds.Tables["ActividadTecnicoTrabajando"];
                                if (tbActividadTecnicoTrabajando != null)
                                {
                                    //es muy importante, que el idObjeto sea unico, tanto aqui como en el server, por eso cuando guarda en local
                                    //para por ejemplo, tener los id negativos y no repetidos
                                    int idActividadTecnicoTrabajando = 0;
                                    // This table has its own negative id sequence, computed in the
                                    // same way as the one above.
                                    if (tbActividadTecnicoTrabajando.Rows.Count > 0)
                                    {
                                        dActividadActiva = (from dataRow in tbActividadTecnicoTrabajando.AsEnumerable()
                                                            where dataRow.RowState != DataRowState.Deleted
                                                            where dataRow.Field<int>("IdObjeto") < 0
                                                            select dataRow).OrderBy(x => x.Field<int>("IdObjeto"))
                                                            .FirstOrDefault();
                                        if (dActividadActiva != null)
                                        {
                                            idActividadTecnicoTrabajando = Convert.ToInt32(dActividadActiva.Field<int>("IdObjeto"));
                                        }
                                    }
                                    idActividadTecnicoTrabajando--;

                                    DataRow oDataRowTrabajando = tbActividadTecnicoTrabajando.NewRow();

                                    oDataRowTrabajando.SetField("IdObjeto", idActividadTecnicoTrabajando);
                                    oDataRowTrabajando.SetField("IdCliente", idActividadTecnicoTrabajando);
                                    oDataRowTrabajando.SetField("IdServer", idActividadTecnicoTrabajando);
                                    oDataRowTrabajando.SetField("Fecha", DateTime.Now.ToDMY());
                                    oDataRowTrabajando.SetField("FechaInicio", DateTime.Now.ToDMY());
                                    oDataRowTrabajando.SetField("Longitud", _longitud);
                                    oDataRowTrabajando.SetField("Latitud", _latitud);
                                    oDataRowTrabajando.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                                    oDataRowTrabajando.SetField("IdObjTipoActividad", idTipoActividad);
                                    oDataRowTrabajando.SetField("CodigoAccionVinculada", pCodigoAccionVinculada);
                                    oDataRowTrabajando.SetField("automatico", pAutomatico);
                                    // pIdTipoAccionVinculada may already be 2 from the first row,
                                    // so this row gets the same type.
                                    if (pIdTipoAccionVinculada == 0 && pCodigoAccionVinculada != "")
                                    {
                                        int newid;
                                        bool isNum = Int32.TryParse(pCodigoAccionVinculada, out newid);
                                        if (!isNum)
                                        {
                                            pIdTipoAccionVinculada = 2;
                                        }
                                    }
                                    oDataRowTrabajando.SetField("idObjTipoAccionVinculada", pIdTipoAccionVinculada);
                                    oDataRowTrabajando.SetField("CodigoAccionVinculada", pCodigoAccionVinculada);
                                    if (idTipoActividad == 2 && pAutomatico == 1)
                                    {
                                        pObservaciones = "Registro automático";
                                    }
                                    oDataRowTrabajando.SetField("Observaciones", pObservaciones);
                                    Global.GenerarIDSincroAlta(oDataRowTrabajando);
                                    if (tbActividadTecnicoTrabajando.Rows.Contains(idActividadTecnicoTrabajando))
                                    {
                                        idActividadTecnicoTrabajando--;
                                        oDataRowTrabajando.SetField("IdObjeto", idActividadTecnicoTrabajando);
                                        oDataRowTrabajando.SetField("IdCliente", idActividadTecnicoTrabajando);
                                        oDataRowTrabajando.SetField("IdServer", idActividadTecnicoTrabajando);
                                    }
                                    tbActividadTecnicoTrabajando.Rows.Add(oDataRowTrabajando);
                                }
                                // Actualizo Actividad Tecnico
                                try
                                {
                                    // Only the remote send depends on solo_guardar_local; the
                                    // local rows are added either way.
                                    if (!solo_guardar_local)
                                    {
                                        if (!registrando_actividad)
                                        {
                                            registrando_actividad = true;
                                            DataProvider.UpdateActividadTecnico();
                                        }
                                        else
                                        {
                                            Consola.WriteLine("No se ha podido enviar la actividad");
                                        }
                                    }
                                }
                                catch (System.Exception) { }
                                finally
                                {
                                    registrando_actividad = false;
                                }
                                // The mirror row in ActividadTecnicoTrabajando is not returned.
                                return dRow;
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
                    else
                    {
                        return null;
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Runs on every exit path, including the early null returns, so the flag is
                    // always cleared when the lock is released.
                    registrando_actividad = false;
                }
            }
        }
        /// <summary>
        /// Builds a UUID string from hash codes. The high 64 bits come from the Android id hash,
        /// and the low 64 bits are the device id hash shifted left 32, ORed with the SIM serial
        /// hash.
        /// </summary>
        public static string GetDeviceID(Activity pActivity)
        {
            try
            {
                // Values the TelephonyManager cannot supply stay empty strings, whose hash codes
                // are still used.
                string deviceId = string.Empty;
                string simSerialNumber = string.Empty;
                var telephonyManager = pActivity.ApplicationContext.GetSystemService(Context.TelephonyService) as TelephonyManager;
                if (telephonyManager != null)
                {
                    if (!string.IsNullOrEmpty(telephonyManager.DeviceId))
                    {
                        deviceId = telephonyManager.DeviceId;
                    }
                    if (!string.IsNullOrEmpty(telephonyManager.SimSerialNumber))
                    {
                        simSerialNumber = telephonyManager.SimSerialNumber;
                    }
                }
                var androidId = Android.Provider.Settings.Secure.GetString(pActivity.ApplicationContext.ContentResolver, Settings.Secure.AndroidId);
                // The int hash of the SIM serial is sign-extended to long before the OR, so a
                // negative hash sets all of the upper 32 bits.
                var deviceUuid = new Java.Util.UUID(androidId.GetHashCode(), ((long)deviceId.GetHashCode() << 32) | simSerialNumber.GetHashCode());
                var deviceIdLocal = deviceUuid.ToString();
                return deviceIdLocal;
            }
            catch(System.Exception)
            {
                // Any exception, including one from a null androidId, yields the build id instead
                // of a UUID.
                return Android.OS.Build.Id;
            }
        }
    }
}
