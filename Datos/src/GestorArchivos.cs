/*
 * Keeps a technician's offline data as binary files: a general repository and its accumulated
 * changes, per-revision-zone repositories and change files named by a composite revision id,
 * pending upload snapshots, and XML files for config, login, notifications and data version. All
 * state is static and shared, with most file work serialized on one LOCK. Saving merges the
 * repository diff into the changes set, flattens the DataSet with AdoNetHelper, serializes its
 * wrapper and writes a main and a -bak copy. Loading reverses this, falls back to -bak after
 * repeated IOExceptions, and merges the changes back. Revision methods need the id from
 * GenerateIDArchivoRevision.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using System.Linq;

using System.Threading;

using Android.Content.Res;

using Android.OS;

using Datos;
using BribeTo.Utils.Data;
using Environment = Android.OS.Environment;
using System.Threading.Tasks;
using Serializacion;
using Negocio;

/// <summary>
/// Every member but the constructor is static, so all callers share one set of repositories, ids,
/// retry counters and the LOCK; the constructor only points the general repository's Ds at
/// Data.DataService.DataSource.
/// </summary>
public sealed class GestorArchivos
{
    #region MÉTODOS

    /// <summary>
    /// Path.Combine with an empty second part returns the Personal folder itself, with no trailing
    /// separator. Names appended with a leading "/" (the XML files) land inside that folder, while
    /// names appended without one, such as "Data"+id+".dat", join onto the folder's last path
    /// segment and land beside it in the parent; the .dat scans below accordingly look in the path
    /// with "/files" removed.
    /// </summary>
    private static string strRutaArchivos = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "");
    /// <summary>
    /// Public Pictures folder plus a fixed subfolder, ending in "/" so GuardarArchivoPdf can append
    /// a bare file name; it is worked out once, when the class is first used.
    /// </summary>
    private static string strRutaArchivosPdf = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures).Path + "/Telrator/";
    /// <summary>
    /// One BinarySerializer is shared by every save and load; it turns the file wrapper objects
    /// (ArchivoDat, ArchivoCambios and the rest) into a stream and back. ResetValues replaces it
    /// with a new one.
    /// </summary>
    static BinarySerializer oSerializacion = new BinarySerializer();
    #region VARIABLES DE CLASE

    /// <summary>
    /// General repository of the signed-in user: its Ds is the working DataSet, stored as
    /// Data&lt;user&gt;.dat; on disk the set travels as DS_bytes inside the serialized wrapper.
    /// </summary>
    private static ArchivoDat _archivodat = new ArchivoDat();
    /// <summary>
    /// Repository of the open revision zone, file Data&lt;revision id&gt;.dat; CloseZonaRevision
    /// detaches its Ds and clears its flags without replacing the object.
    /// </summary>
    private static ArchivoDatRevision _archivodatrevision = new ArchivoDatRevision();
    /// <summary>
    /// Flag object written as DataFlag&lt;user&gt;.dat; CambiosGuardados is set true after a
    /// successful changes save and false after a changes file is deleted.
    /// </summary>
    private static ArchivoBandera _archivobandera = new ArchivoBandera();
    /// <summary>
    /// Snapshot of revision changes handed out for upload, file DataChangesPending&lt;revision
    /// id&gt;&lt;technician&gt;.dat; its Gui ties the file to one snapshot, and the file is deleted
    /// only when a matching Gui comes back or the delete is forced.
    /// </summary>
    private static ArchivoCambiosPendientes _archivocambiosrevisionpendientes = new ArchivoCambiosPendientes();
    /// <summary>
    /// Same kind of snapshot for general changes, file DataChangesPending&lt;technician&gt;.dat.
    /// </summary>
    private static ArchivoCambiosPendientes _archivocambiospendientes = new ArchivoCambiosPendientes();
    /// <summary>
    /// Full id of the open revision (centre, periodicity, planned date, zone and code joined as
    /// text); it names every revision file, and the empty string means no revision is open.
    /// </summary>
    private static string _idarchivorevision = "";
    /// <summary>
    /// Same id without the planned date. Revision change files are also written under it, and the
    /// change-file loaders fall back to it when the dated file is missing.
    /// </summary>
    private static string _idarchivorevision_new = "";
    /// <summary>
    /// Counts IOException retries inside EscribirArchivo, up to three; besides ResetValues, only
    /// GuardarArchivoDat and GuardarArchivoDatRevision set it back to zero.
    /// </summary>
    private static int _intentosEscritura = 0;
    /// <summary>
    /// In-memory general changes set, accumulated from the repository diffs of each save, written
    /// as DataChanges&lt;user&gt;.dat and merged back into the repository when loaded.
    /// </summary>
    public static ArchivoCambios _archivocambios = new ArchivoCambios();
    /// <summary>
    /// In-memory changes of the open revision zone, written as DataChanges&lt;revision id&gt;.dat;
    /// its IdArchivoRevision records which revision they belong to, and saves refuse to run when it
    /// differs from the open id.
    /// </summary>
    public static ArchivoCambiosRevision _archivocambiosrevision = new ArchivoCambiosRevision();

    /// <summary>
    /// User key used in general file names; the IdTecnico setter stores it lowercased, and loaders
    /// and savers fill it from _idtecnicoAux or the stored login when it is empty.
    /// </summary>
    private static string _idtecnico = "";
    /// <summary>
    /// Fallback user key, copied into _idtecnico by CargarArchivoDat, CargarArchivoDatAsync and
    /// GuardarArchivoDat when _idtecnico is empty.
    /// </summary>
    private static string _idtecnicoAux = "";
    private static int _Intidtecnico = 0;
    /// <summary>
    /// Counts IOException retries of repository loads; after three nested retries the load switches
    /// to the -bak file.
    /// </summary>
    public static int _intentosLectura = 0;
    /// <summary>
    /// Same retry count for the change-file loaders, shared by the general and revision ones.
    /// </summary>
    public static int _intentosLecturacambios = 0;
    /// <summary>
    /// Single monitor for file reads, writes and repository loads and saves. EscribirArchivo and
    /// LeerArchivo take it again inside callers that already hold it, which works because a C# lock
    /// is re-entrant on the same thread.
    /// </summary>
    private static object LOCK = new object();
    /// <summary>
    /// Config table cached from config.xml; GetConfig loads it on first use and the config writers
    /// refresh it.
    /// </summary>
    private static System.Data.DataTable oConfig = null;
    /// <summary>
    /// Notifications table; every notification method reloads it from its XML before use.
    /// </summary>
    private static System.Data.DataTable oNotifications = null;
    /// <summary>
    /// Downloaded-equipment list; each method reloads it from its XML before use.
    /// </summary>
    private static System.Data.DataTable oEquipos = null;
    /// <summary>
    /// Maps a revision id to that zone's repository DataSet. Loaders replace the entry for their
    /// id, CloseZonaRevision and GuardarArchivoDatRevision drop it, and an OutOfMemoryException
    /// during any load clears the whole map.
    /// </summary>
    public static Dictionary<string, DataSet> dicArchivosRevision = new Dictionary<string, DataSet>();
    /// <summary>
    /// True while a load is reading a -bak file; an IOException inside that nested load then
    /// rethrows instead of starting another backup attempt, which keeps the retries from looping.
    /// </summary>
    static bool cargando_backup = false;
    /// <summary>
    /// Revision code last passed to GenerateIDArchivoRevision or GetIDArchivoRevision;
    /// CloseZonaRevision empties it.
    /// </summary>
    static string _codigo_revision = "";
    static int _id_zona_revision = 0;
    /// <summary>
    /// Bytes of the general changes set as last written by GuardarArchivoCambiosGeneral; null
    /// before the first such write and after ResetValues.
    /// </summary>
    static byte[] arrUltimosCambios = null;
    /// <summary>
    /// Data version and code held in memory and written to current_data_version.xml by
    /// GuardarVersionDatos after each general repository save.
    /// </summary>
    private static string _data_version = "";
    private static int _data_versionCode = 0;
    #endregion

    /// <summary>
    /// Returns every static field to its start value, including new repository, changes and flag
    /// objects, a new serializer and a new LOCK. The new LOCK does not exclude a thread still
    /// inside a section locked on the old one, so no load or save should be running when this is
    /// called. ConIndexados_Dat, RutasSeleccionActual and the file paths are left as they are.
    /// </summary>
    public static void ResetValues()
    {
        oSerializacion = new BinarySerializer();
        _archivodat = new ArchivoDat();
        _archivodatrevision = new ArchivoDatRevision();
        _archivobandera = new ArchivoBandera();
        _archivocambiosrevisionpendientes = new ArchivoCambiosPendientes();
        _archivocambiospendientes = new ArchivoCambiosPendientes();
        _idarchivorevision = "";
        _idarchivorevision_new = "";
        _archivocambios = new ArchivoCambios();
        _archivocambiosrevision = new ArchivoCambiosRevision();
        _intentosEscritura = 0;
        _idtecnico = "";
        _idtecnicoAux = "";
        _data_version = "";
        _data_versionCode = 0;
        _Intidtecnico = 0;
        _intentosLectura = 0;
        _intentosLecturacambios = 0;
        LOCK = new object();
        oConfig = null;
        oNotifications = null;
        oEquipos = null;
        dicArchivosRevision = new Dictionary<string, DataSet>();
        cargando_backup = false;
        _codigo_revision = "";
        _id_zona_revision = 0;
        arrUltimosCambios = null;

    }

    /// <summary>
    /// Drops the revision cache and both pending snapshots. Until ResetValues builds them again,
    /// methods that dereference them, such as CargarArchivoDatRevision's cache update or the
    /// pending-snapshot savers, fail; CloseZonaRevision, GuardarVariablesDePath and
    /// EliminarArchivosRevision check for null.
    /// </summary>
    public static void Dispose()
    {
        try
        {
            dicArchivosRevision = null;
            _archivocambiosrevisionpendientes = null;
            _archivocambiospendientes = null;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Hands out the array itself, not a copy, so a caller changing its bytes changes what later
    /// calls return.
    /// </summary>
    public static byte[] getUltimosCambios()
    {
        return arrUltimosCambios;
    }

    /// <summary>
    /// Writes the bytes to the public PDF folder and returns the full path; any failure, including
    /// EscribirArchivo giving up after its retries, returns an empty string instead of throwing.
    /// </summary>
    public static string GuardarArchivoPdf( string archivo, byte [] pContenido)
    {
        try
        {
            EscribirArchivo(pContenido, strRutaArchivosPdf + archivo);
            return strRutaArchivosPdf + archivo;
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// True while a revision id is set, through GenerateIDArchivoRevision or the IDArchivoRevision
    /// setter, and false once CloseZonaRevision empties it; the revision-file methods test the same
    /// id.
    /// </summary>
    public static bool InRevision()
    {
        if (_idarchivorevision == "")
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static string DataVersion
    {
        get
        {
            return _data_version;
        }
        set
        {
            _data_version = value;
        }
    }

    public static int DataVersionCode
    {
        get
        {
            return _data_versionCode;
        }
        set
        {
            _data_versionCode = value;
        }
    }

    public static string IdTecnicoaAux
    {
        get
        {
            return _idtecnicoAux;
        }
        set
        {
            _idtecnicoAux = value;
        }
    }

    /// <summary>
    /// Both getter and setter lowercase the key and turn null into "", so file names stay
    /// case-stable: setting "ABC" stores "abc". Code that writes _idtecnico directly from the
    /// stored login bypasses the setter, but the getter still lowercases on read.
    /// </summary>
    public static string IdTecnico
    {
        get
        {
            if (!string.IsNullOrEmpty(_idtecnico))
            {
                return _idtecnico.ToLower();
            }
            else
            {
                return "";
            }
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                _idtecnico = value.ToLower();
            }
            else
            {
                _idtecnico = "";
            }
        }
    }

    public static string CodigoRevision
    {
        get
        {
            return _codigo_revision;
        }
        set
        {
            _codigo_revision = value;
        }
    }

    public static int IntIdTecnico
    {
        get
        {
            return _Intidtecnico;
        }
        set
        {
            _Intidtecnico = value;
        }
    }

    /// <summary>
    /// Reading the property reloads DataFlag&lt;user&gt;.dat from disk first, so each read reflects
    /// the file when it exists; with no file it returns the object last set or saved. A read
    /// failure is rethrown from the getter.
    /// </summary>
    public static ArchivoBandera ArchivoBandera
    {
        get
        {
            CargarArchivoBandera();
            return _archivobandera;
        }
        set
        {
            _archivobandera = value;
        }
    }

    public static ArchivoCambiosPendientes ArchivoCambiosPendientes
    {
        get
        {
            return _archivocambiospendientes;
        }
        set
        {
            _archivocambiospendientes = value;
        }
    }

    public static ArchivoDat ArchivoDat
    {
        get
        {
            return _archivodat;
        }
        set
        {
            _archivodat = value;
        }
    }

    public static ArchivoDatRevision ArchivoDatRevision
    {
        get
        {
            return _archivodatrevision;
        }
        set
        {
            _archivodatrevision = value;
        }
    }

    public static ArchivoCambios ArchivoCambios
    {
        get
        {
            return _archivocambios;
        }
        set
        {
            _archivocambios = value;
        }
    }

    public static ArchivoCambiosRevision ArchivoCambiosRevision
    {
        get
        {
            return _archivocambiosrevision;
        }
        set
        {
            _archivocambiosrevision = value;
        }
    }

    public static string IDArchivoRevision
    {
        get
        {
            return _idarchivorevision;
        }
        set
        {
            _idarchivorevision = value;
        }
    }

    public static string IDArchivoRevisionNew
    {
        get
        {
            return _idarchivorevision_new;
        }
        set
        {
            _idarchivorevision_new = value;
        }
    }

    /// <summary>
    /// Opens a revision: closes the previous one unless cerrar_zona is false, stores the code, and
    /// builds the full id and the dateless id by joining the parts as text with "/" and "-"
    /// removed. Example: centre 12, periodicity 3, zone 7 and code "R-9" give the dateless id
    /// "1237R9"; the full id puts the stripped planned date between "123" and "7R9". A null date or
    /// code makes Replace throw, and "" is returned although the close and the code assignment have
    /// already happened.
    /// </summary>
    public static string GenerateIDArchivoRevision(int pIdCentro, int pIdPeriodicidad, string pFechaPrevista, int pIdZona, string pCodigoRevision, bool cerrar_zona = true)
    {
        try
        {
            // Closing first unloads the old id's cached DataSet and detaches the revision objects,
            // so nothing of the previous zone stays attached once the new id is set.
            if (cerrar_zona)
            {
                CloseZonaRevision();
            }
            _codigo_revision = pCodigoRevision;
            string pCodigoRevisionAux = pCodigoRevision.Replace("/", "").Replace("-", "");

            _idarchivorevision = pIdCentro.ToString() + pIdPeriodicidad.ToString() + pFechaPrevista.Replace("/", "").Replace("-", "") + pIdZona.ToString() + pCodigoRevisionAux;
            // ExisteArchivoCambiosRevision and the change-file loaders try this dateless id when
            // the dated DataChanges file is missing, and GuardarArchivoCambiosRevision also writes
            // a copy under it.
            _idarchivorevision_new = pIdCentro.ToString() + pIdPeriodicidad.ToString() + pIdZona.ToString() + pCodigoRevisionAux;

            return _idarchivorevision;
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Computes the same full id as GenerateIDArchivoRevision for any revision without opening it,
    /// so the stored ids are untouched; it does overwrite _codigo_revision. Returns "" when the
    /// date or code is null.
    /// </summary>
    public static string GetIDArchivoRevision(int pIdCentro, int pIdPeriodicidad, string pFechaPrevista, int pIdZona, string pCodigoRevision)
    {
        try
        {
            _codigo_revision = pCodigoRevision;
            string pCodigoRevisionAux = pCodigoRevision.Replace("/", "").Replace("-", "");

            return pIdCentro.ToString() + pIdPeriodicidad.ToString() + pFechaPrevista.Replace("/", "").Replace("-", "") + pIdZona.ToString() + pCodigoRevisionAux;
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Detaches the open revision: empties the code, optionally drops the id's DataSet from the
    /// cache, blanks both ids and clears the revision repository and changes objects. The cache
    /// removal must come before the id is blanked, since that id is its key. The objects are
    /// cleared in place rather than replaced, so any reference held to them sees them emptied.
    /// </summary>
    public static void CloseZonaRevision(bool pDescargarMemoria = true)
    {
        _codigo_revision = "";
        if (pDescargarMemoria && dicArchivosRevision != null && dicArchivosRevision.ContainsKey(_idarchivorevision) ) 
        {
            dicArchivosRevision.Remove(_idarchivorevision);
        }

        _idarchivorevision = "";
        _idarchivorevision_new = "";
        _archivodatrevision.Ds = null;
        _archivodatrevision.Guardado = false;
        _archivodatrevision.Cargado = false;
        _archivodatrevision.IdArchivoRevision = null;
       
        _archivocambiosrevision.Ds = null;
        _archivocambiosrevision.IdArchivoRevision = null;
       

    }

    /// <summary>
    /// Stores pEstado in the flag object and writes it to DataFlag&lt;user&gt;.dat. Every error is
    /// swallowed, so a failed flag write leaves no trace; with no user key set the file name
    /// becomes DataFlag.dat.
    /// </summary>
    public static void GuardarArchivoBandera(bool pEstado)
    {
        try
        {
            _archivobandera.CambiosGuardados = pEstado;
            // The serializer fills this stream and ConvertirStreamABinario turns it into the byte
            // array that EscribirArchivo writes; the same three steps recur in every saver.
            System.IO.Stream memoryTributary = new MemoryTributary();
            oSerializacion.Serializar(_archivobandera, ref memoryTributary, true);
            byte[] values = oSerializacion.ConvertirStreamABinario(memoryTributary);
            EscribirArchivo(values, strRutaArchivos + "DataFlag" + _idtecnico + ".dat");
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Builds the general upload snapshot. When a pending file already exists, its stored set and
    /// Gui replace pCambios and pGui, so the earlier unconfirmed snapshot is handed out again
    /// before newer changes; otherwise the given set is null-filled, tagged with a fresh Gui and
    /// written. Every failure is swallowed, including the "CP00" CargarArchivoCambiosPendientes
    /// throws after deleting an unreadable file, and pCambios then stays as given.
    /// </summary>
    public static void GuardarArchivoCambiosPendientes(ref DataSet pCambios, int pIdTecnico, ref string pGui)

    {
        try
        {
            if (File.Exists(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat"))
            {
                // Loaded lazily: a snapshot read at an earlier call is reused while it is still in
                // memory.
                if (_archivocambiospendientes.Ds == null)
                {
                    CargarArchivoCambiosPendientes(pIdTecnico);
                }

                if (_archivocambiospendientes.Ds != null)
                {
                    pCambios = _archivocambiospendientes.Ds;
                    pGui = _archivocambiospendientes.Gui;
                }
            }
            else
            {
                // ComprobarNulos changes the set in place, so the caller's DataSet also receives
                // the defaults before it is stored as the snapshot.
                pCambios = ComprobarNulos(pCambios, false);
               

                _archivocambiospendientes.Ds = pCambios;
                Guid instancedGui = Guid.NewGuid();
                // The Gui is a new Guid string followed by "general" and the technician id, such
                // as "<guid>general42" for technician 42; the revision variant puts the revision
                // id in place of "general".
                _archivocambiospendientes.Gui = instancedGui.ToString() + "general" + pIdTecnico;



                System.IO.Stream memoryTributary = new MemoryTributary();
                oSerializacion.Serializar(_archivocambiospendientes, ref memoryTributary, true);
                byte[] values = oSerializacion.ConvertirStreamABinario( memoryTributary);
                EscribirArchivo(values, strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat");
                pGui = _archivocambiospendientes.Gui;
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Replaces an existing general snapshot with pCambios under a new Gui, stored both in the file
    /// and in _archivocambiospendientes.Gui; when no pending file exists it does nothing. Errors
    /// are swallowed.
    /// </summary>
    public static void GuardarArchivoCambiosPendientesForzar(DataSet pCambios, int pIdTecnico, string pGui)

    {
        try
        {
            if (File.Exists(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat"))
            {

                pCambios = ComprobarNulos(pCambios, false);
                
                _archivocambiospendientes.Ds = pCambios;
                Guid instancedGui = Guid.NewGuid();
                _archivocambiospendientes.Gui = instancedGui.ToString() + "general" + pIdTecnico;

                


                System.IO.Stream memoryTributary = new MemoryTributary();
                oSerializacion.Serializar(_archivocambiospendientes, ref memoryTributary, true);
                byte[] values = oSerializacion.ConvertirStreamABinario(memoryTributary);
                EscribirArchivo(values, strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat");
                pGui = _archivocambiospendientes.Gui;
            }

        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Revision counterpart of GuardarArchivoCambiosPendientes, keyed by the open revision id and
    /// the technician id; with no revision open it does nothing. When the file exists but its set
    /// can't be obtained, the internal "CP00" is turned into an Exception with an empty message so
    /// the caller sees a failure; every other error is swallowed.
    /// </summary>
    public static void GuardarArchivoCambiosRevisionPendientes(ref DataSet pCambios, int pIdTecnico, ref string pGui)
    {
        try
        {
            if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {
                    if (_archivocambiosrevisionpendientes.Ds == null)
                    {
                        CargarArchivoCambiosRevisionPendientes(pIdTecnico);
                    }

                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        pCambios = _archivocambiosrevisionpendientes.Ds;
                        pGui = _archivocambiosrevisionpendientes.Gui;
                    }
                    else
                    {
                        throw new Exception("CP00");
                    }
                }
                else
                {
                    pCambios = ComprobarNulos(pCambios, false);
                   

                    _archivocambiosrevisionpendientes.Ds = pCambios;
                    Guid instancedGui = Guid.NewGuid();
                    _archivocambiosrevisionpendientes.Gui = instancedGui.ToString() + _idarchivorevision + pIdTecnico;

                    System.IO.Stream memoryTributary = new MemoryTributary();
                    oSerializacion.Serializar(_archivocambiosrevisionpendientes, ref memoryTributary, true);
                    byte[] values = oSerializacion.ConvertirStreamABinario(memoryTributary);
                    EscribirArchivo(values, strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat");
                    pGui = _archivocambiosrevisionpendientes.Gui;
                }
            }
        }
        catch (Exception ex)
        {
            if (ex.Message == "CP00")
            {
                throw new Exception("");
            }
        }
    }

    /// <summary>
    /// Merges dtCambios into the revision snapshot already in memory and rewrites the file under
    /// the same Gui, so a later delete with that Gui still matches. It never reads from disk: with
    /// no revision open, no file or no snapshot in memory it does nothing.
    /// </summary>
    public static void GuardarArchivoCambiosRevisionPendientes(int pIdTecnico,  DataTable dtCambios)
    {
        try
        {
             DataSet pCambios = null;

            if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {
                   

                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        pCambios = _archivocambiosrevisionpendientes.Ds;
                        String pGui = _archivocambiosrevisionpendientes.Gui;

                        // When the table has a primary key, Merge updates rows whose key is
                        // already in the snapshot and adds the others; a table the snapshot lacks
                        // is added whole.
                        pCambios.Merge(dtCambios);
                        pCambios = ComprobarNulos(pCambios, false);

                        _archivocambiosrevisionpendientes.Ds = pCambios;
                        _archivocambiosrevisionpendientes.Gui = pGui;

                        System.IO.Stream memoryTributary = new MemoryTributary();
                        oSerializacion.Serializar(_archivocambiosrevisionpendientes, ref memoryTributary, true);
                        byte[] values = oSerializacion.ConvertirStreamABinario(memoryTributary);
                        EscribirArchivo(values, strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat");
                    }
                    
                }
               
              
            }
        }
        catch (Exception ex)
        {
            if (ex.Message == "CP00")
            {
                throw new Exception("");
            }
        }
    }

    /// <summary>
    /// Removes from the in-memory revision snapshot the row whose IdObjeto matches drFilaQuitar, in
    /// the table of the same name, then rewrites the file under the same Gui. Rows.Contains and
    /// Find need a primary key on that table and IdObjeto must hold an int; otherwise the error is
    /// logged and swallowed. Like the merge overload, it never loads from disk.
    /// </summary>
    public static void QuitarRegistroCambiosRevisionPendientes(int pIdTecnico, DataRow drFilaQuitar)
    {
        try
        {
            DataSet pCambios = null;

            if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {


                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        pCambios = _archivocambiosrevisionpendientes.Ds;
                        String pGui = _archivocambiosrevisionpendientes.Gui;
                        if (pCambios.Tables.Contains(drFilaQuitar.Table.TableName))
                        {
                            if (pCambios.Tables[drFilaQuitar.Table.TableName].Rows.Contains((int)drFilaQuitar["IdObjeto"]))
                            {
                                pCambios.Tables[drFilaQuitar.Table.TableName].Rows.Remove(pCambios.Tables[drFilaQuitar.Table.TableName].Rows.Find((int)drFilaQuitar["IdObjeto"]));

                                Consola.WriteLine("Se quito el registro de revision previamente modificado");
                            }

                        }
                        pCambios = ComprobarNulos(pCambios, false);

                        _archivocambiosrevisionpendientes.Ds = pCambios;
                        _archivocambiosrevisionpendientes.Gui = pGui;

                        System.IO.Stream memoryTributary = new MemoryTributary();
                        oSerializacion.Serializar(_archivocambiosrevisionpendientes, ref memoryTributary, true);
                        byte[] values = oSerializacion.ConvertirStreamABinario(memoryTributary);
                        EscribirArchivo(values, strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat");
                    }

                }


            }
        }
        catch (Exception ex)
        {
            Consola.WriteLine("No se pudo quitar el registro de cambios del servidor");
            if (ex.Message == "CP00")
            {
                throw new Exception("");
            }
        }
    }

    /// <summary>
    /// Returns the open revision's pending snapshot, loading it from disk on first use; null when
    /// no revision is open, the file is missing or loading fails. The set returned is the live one,
    /// so changes made to it are written by the next save of the snapshot.
    /// </summary>
    public static DataSet GetCambiosRevisionPendientes(int pIdTecnico)
    {
        try
        {
           DataSet pCambios = null;

           if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {
                    if (_archivocambiosrevisionpendientes.Ds == null)
                    {
                        CargarArchivoCambiosRevisionPendientes(pIdTecnico);
                    }

                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        pCambios = _archivocambiosrevisionpendientes.Ds;
                      
                    }
                }
            }

            return pCambios;
        }
        catch (Exception ex)
        {

            return null;
        }
    }

    /// <summary>
    /// Same lookup narrowed to one table by name; null when there is no snapshot or it lacks that
    /// table.
    /// </summary>
    public static DataTable GetTablaCambiosRevisionPendientes(int pIdTecnico, string pTabla)
    {
        try
        {
            DataSet pCambios = null;

            if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {
                    if (_archivocambiosrevisionpendientes.Ds == null)
                    {
                        CargarArchivoCambiosRevisionPendientes(pIdTecnico);
                    }

                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        pCambios = _archivocambiosrevisionpendientes.Ds;

                    }
                }
            }

            DataTable oTabla=null ;
            if (pCambios != null)
            {
                if (pCambios.Tables.Contains(pTabla))
                {
                    oTabla = pCambios.Tables[pTabla];
                }
            }
            return oTabla;
        }
        catch (Exception ex)
        {

            return null;
        }
    }

    /// <summary>
    /// Looks only in memory: returns a table of the open revision's changes set, or null when no
    /// revision is open, the set isn't loaded or it has no such table.
    /// </summary>
    public static DataTable GetTablaCambiosRevision(string pTabla)
    {
        try
        {
            DataSet pCambios = null;

            if (_idarchivorevision != "")
            {
                    if (_archivocambiosrevision.Ds != null)
                    {
                        pCambios = _archivocambiosrevision.Ds;

                    }
              
            }

            DataTable oTabla = null;
            if (pCambios != null)
            {
                if (pCambios.Tables.Contains(pTabla))
                {
                    oTabla = pCambios.Tables[pTabla];
                }
            }
            return oTabla;
        }
        catch (Exception ex)
        {

            return null;
        }
    }

    /// <summary>
    /// Saves the general changes file by merging the repository diff row by row. It runs only while
    /// Data.DataService.PermitirGuardar is true and sets that flag to false without restoring it,
    /// so a second call returns false until other code allows saving again. Returns false when
    /// saving isn't allowed or there is no repository; with no user key it throws
    /// ERROR_APP_PROCESS, and any error is rethrown after Guardado is cleared.
    /// </summary>
    public static bool GuardarArchivoCambios(int pEstado = 0)
    {
        try
        {
            if (Data.DataService.PermitirGuardar)
            {
                if (_archivodat.Ds != null)
                {
                Data.DataService.PermitirGuardar = false;
                    lock (LOCK)
                    {
                        System.IO.Stream memoryTributary = new MemoryTributary();
                        // The Contains checks let this run when either table is absent; the
                        // revision saver indexes the same two tables directly and needs both.
                        if (_archivodat.Ds.Tables.Contains("ResultadoRevision")) _archivodat.Ds.Tables["ResultadoRevision"].Columns["IdObjeto"].ReadOnly = false;
                        if (_archivodat.Ds.Tables.Contains("Equipamiento")) _archivodat.Ds.Tables["Equipamiento"].Columns["IdObjeto"].ReadOnly = false;
                        if (_archivocambios.Ds != null)
                        {
                           
                                // Result is null when the repository has nothing to send; the
                                // changes set is then written as it already stands.
                                var valueDiff = _archivodat.GetChanges();

                                if (valueDiff != null)
                                {
                                    foreach (DataTable table in valueDiff.Tables)
                                    {
                                        DataTable dtActual = null;
                                        if (_archivocambios.Ds.Tables.Contains(table.TableName))
                                        {
                                            dtActual = _archivocambios.Ds.Tables[table.TableName];
                                        }
                                        foreach (DataRow row in table.Rows)
                                        {
                                            // Rows carrying a RowError are logged and left out, so
                                            // they remain pending in the repository and never
                                            // reach the changes file.
                                            if (row.RowError == "")
                                            {
                                                try
                                                {
                                                    var oListFilas = new List<DataRow>();
                                                    var oListRemove = new List<DataRow>();

                                                    // Each row goes through its own Merge call, so a row
                                                    // that breaks a constraint only loses itself; the
                                                    // catch logs it and the loop goes on.
                                                    if (row.RowState != DataRowState.Deleted)
                                                    {
                                                        oListFilas.Add(row);
                                                        DataRow[] oRows = oListFilas.ToArray();

                                                        _archivocambios.Ds.Merge(oRows);

                                                    }
                                                    else
                                                    {
                                                        oListRemove.Add(row);
                                                        DataRow[] oRows = oListRemove.ToArray();
                                                        if (oRows.Length > 0)
                                                        {
                                                            // Deleted rows are merged with preserveChanges true
                                                            // and MissingSchemaAction.Ignore, so columns the
                                                            // changes set lacks are dropped instead of being
                                                            // added to it.
                                                            _archivocambios.Ds.Merge(oRows, true, MissingSchemaAction.Ignore);
                                                        }

                                                    }
                                                }
                                                catch (Exception EX1)
                                                {
                                                    Datos.Consola.WriteLine(EX1.Message + " - TABLA: " + table.TableName + " - FILA: " + row["IdObjeto"].ToString());
                                                }
                                            }
                                            else
                                            {
                                                Datos.Consola.WriteLine("LA FILA TIENE EL ERROR:" + row.RowError + " - Tabla:" + table.TableName);
                                            }

                                        }
                                    }
                                }
                            

                        }
                        else
                        {
                            // With no changes set yet, the diff itself becomes the set; it is null
                            // when nothing changed.
                            _archivocambios.Ds = _archivodat.GetChanges();
                        }
                        _archivocambios.Guardado = true;

                        if (_archivocambios.Ds != null)
                        {
                            // Constraints stay off while the set is flattened and written and are
                            // switched back on only after the main file is on disk.
                            _archivocambios.Ds.EnforceConstraints = false;
                        }
                                  // The live set is parked in ds, Ds is nulled so the serializer
                                  // stores only DS_bytes, then the set is put back; the file thus
                                  // holds the AdoNetHelper byte form of the DataSet rather than
                                  // the DataSet object.
                                  var ds = _archivocambios.Ds;
                            if (_archivocambios.Ds != null) {
                            var dataSetBytes = AdoNetHelper.SerializeDataSet(_archivocambios.Ds);
                            _archivocambios.DS_bytes = dataSetBytes;
                            _archivocambios.Ds = null;
                        }
                        oSerializacion.Serializar(_archivocambios, ref memoryTributary, true);
                        _archivocambios.Ds = ds;
                        byte[] serializeResult = oSerializacion.ConvertirStreamABinario(memoryTributary);

                        try {
                            // File names need the user key; when it is empty, the stored login's
                            // usuario is used. A missing or unreadable login is ignored here and
                            // caught by the empty-key check that follows.
                            if (String.IsNullOrEmpty(_idtecnico))
                            {
                                DataRow oLogin = GetCurrenLogin();
                                if (oLogin != null) {
                                    int idTecnico = (int)oLogin["idTecnico"];
                                    string sUsuario = (string)oLogin["usuario"];
                                    _idtecnico = sUsuario;

                                }
                            }
                        }
                        catch (Exception ex) {
                        }
                    
                        
                        // With a key the main file is written first, then the flag, then the -bak
                        // copy; a failure of the -bak write alone is ignored and the method still
                        // returns true.
                        if (!String.IsNullOrEmpty(_idtecnico))
                        {
                            
                            EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idtecnico + ".dat");

                            if (_archivocambios.Ds != null) {
                                _archivocambios.Ds.EnforceConstraints = true;
                            }

                            GuardarArchivoBandera(true);



                            try
                            {
                                EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idtecnico + "-bak.dat");
                            }
                            catch (Exception)
                            {
                            }
                            return true;
                        }
                        else
                        {
                            _archivocambios.Guardado = false;
                            Consola.WriteLine("No se pudieron guardar los cambios por problema con la ejecución de la App. Reinicie la misma y verifique los ultimos datos guardados");
                            throw new Exception("ERROR_APP_PROCESS");
                        }
                    }
                }
                else { return false; }
            }
            else { return false; }
        }
        catch (Exception ex)
        {
            _archivocambios.Guardado = false;
            Consola.WriteLine("Error al guardar archivo de cambios general: " + ex.ToString());
            throw ex;
        }
        finally
        {

        }
    }

    /// <summary>
    /// Saves the open revision's changes file, while PermitirGuardar is true or forzar is set, and
    /// sets PermitirGuardar false. With an existing changes set it prunes unsent Added rows, merges
    /// the diff table by table with a row-by-row fallback, removes rows with errors and re-enables
    /// constraints; with none, the cleaned diff becomes the set. An empty diff deletes the change
    /// files instead. The result goes to the full-id file, a -bak copy and a dateless-id copy, and
    /// the flag is set.
    /// </summary>
    public static bool GuardarArchivoCambiosRevision(int pEstado = 0, bool forzar = false)
    {
        try
        {
            if (Data.DataService.PermitirGuardar || forzar)
            {
                if (_archivodatrevision.Ds != null)
                {
                    bool error = false;
                    Data.DataService.PermitirGuardar = false;
                    lock (LOCK)
                    {
                        System.IO.Stream memoryTributary = new MemoryTributary();
                        // These indexers assume both tables exist; if either is missing the
                        // Columns access throws and the save fails through the outer catch.
                        _archivodatrevision.Ds.Tables["ResultadoRevision"].Columns["IdObjeto"].ReadOnly = false;
                        _archivodatrevision.Ds.Tables["Equipamiento"].Columns["IdObjeto"].ReadOnly = false;
                        if (_archivocambiosrevision.Ds != null)
                        {
                            // A changes set tagged with another revision id belongs to a different
                            // zone; writing it under the current id would mix zones, so the save
                            // stops with an error.
                            if (_archivocambiosrevision.IdArchivoRevision != null && _archivocambiosrevision.IdArchivoRevision != "" && _archivocambiosrevision.IdArchivoRevision != _idarchivorevision)
                            {
                                throw new Exception("No es posible guardar los cambios. Cierre la revision y vuelva abrirla e intente nuevamente");
                            }
                            // This first diff only tests whether anything changed; the set
                            // actually merged is valueDiff2, which is cleaned of errors and nulls
                            // first.
                            var valueDiff = _archivodatrevision.GetChanges();

                            if (valueDiff != null)
                            {
                                var valueDiff2 = _archivodatrevision.GetChanges();

                                if (valueDiff2.HasErrors)
                                {
                                    Data.DataService.CheckErrorsDataSet(ref valueDiff2);
                                }

                                valueDiff2 = ComprobarNulos(valueDiff2, false);

                                if (_archivocambiosrevision != null)
                                {
                                    // Pruning only runs when there is a diff; with no diff the
                                    // whole changes file is deleted instead, in the else branch
                                    // below.
                                    QuitarAltasEliminadas(_archivocambiosrevision.Ds, _archivodatrevision.Ds);
                                }

                                foreach (DataTable table in valueDiff2.Tables)
                                {
                                    try
                                    {


                                        DataTable dt = null;
                                        if (_archivocambiosrevision.Ds.Tables.Contains(table.TableName))
                                            dt = _archivocambiosrevision.Ds.Tables[table.TableName];
                                        var oListFilas = new List<DataRow>();
                                        foreach (DataRow row in table.Rows)
                                        {
                                            if (row.RowError == "")
                                            {
                                                oListFilas.Add(row);
                                            }
                                            else
                                            {

                                                Consola.WriteLine("LA FILA TIENE EL ERROR:" + row.RowError + " - Tabla:" + table.TableName);

                                            }
                                        }
                                        DataRow[] oRows = oListFilas.ToArray();


                                        // All error-free rows of one table go through a single
                                        // Merge; if it throws, the catch retries that table one
                                        // row at a time so only the offending rows are lost.
                                        if (oRows.Length > 0)
                                            _archivocambiosrevision.Ds.Merge(oRows);
                                    }
                                    catch (Exception)
                                    {
                                        // Before the row-by-row retry, the changes set is passed
                                        // by ref to CheckErrorsDataSet, and its result replaces
                                        // the set only when it is not null.
                                        if (valueDiff2.HasErrors)
                                        {
                                            DataSet ds = _archivocambiosrevision.Ds;
                                            Data.DataService.CheckErrorsDataSet(ref ds);
                                            if (ds != null)
                                            {
                                                _archivocambiosrevision.Ds = ds;
                                            }
                                        }

                                        foreach (DataRow row in table.Rows)
                                        {
                                            if (row.RowError == "")
                                            {

                                                try
                                                {
                                                    bool Continue = true;

                                                    var oListFilas = new List<DataRow>();
                                                    var oListRemove = new List<DataRow>();

                                                    if (row.RowState != DataRowState.Deleted)
                                                    {
                                                        if (Continue)
                                                        {
                                                            oListFilas.Add(row);
                                                            DataRow[] oRows = oListFilas.ToArray();

                                                            _archivocambiosrevision.Ds.Merge(oRows);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        oListRemove.Add(row);
                                                        DataRow[] oRows = oListRemove.ToArray();
                                                        if (oRows.Length > 0)
                                                        {
                                                            _archivocambiosrevision.Ds.Merge(oRows);
                                                        }

                                                    }
                                                }
                                                catch (Exception EX1)
                                                {
                                                    Datos.Consola.WriteLine(EX1.Message + " - TABLA: " + table.TableName + " - FILA: " + row["IdObjeto"].ToString());
                                                }
                                            }
                                            else
                                            {
                                                Consola.WriteLine("LA FILA TIENE EL ERROR:" + row.RowError + " - Tabla:" + table.TableName);

                                            }

                                        }
                                    }
                                }

                                // ComprobarErrores removes rows still carrying a RowError;
                                // enabling constraints then validates the merged set, and a
                                // violation sets error so nothing is written.
                                if (_archivocambiosrevision.Ds != null)
                                {
                                    try
                                    {
                                        _archivocambiosrevision.Ds = ComprobarErrores(_archivocambiosrevision.Ds);
                                    }
                                    catch (Exception) { }
                                    try
                                    {
                                        _archivocambiosrevision.Ds.EnforceConstraints = true;
                                    }
                                    catch (Exception)
                                    {

                                        error = true;
                                    }


                                }



                            }
                            else
                            {
                                // No diff means no pending revision changes: the set is dropped
                                // and EliminarArchivoCambiosRevision deletes the dated and
                                // dateless change files, unless the repository still reports
                                // changes or the two objects carry different revision ids.
                                _archivocambiosrevision.Ds = null;
                                EliminarArchivoCambiosRevision();
                                if (_idarchivorevision != null) System.Console.WriteLine("Se elimino el fichero de cambios de la zona de revision para el id: " + _idarchivorevision + " porque no habia mas cambios pendientes");
                            }

                        }
                        else
                        {

                            // First save in this zone: the cleaned diff becomes the changes set,
                            // and a constraint violation sets error, which blocks the write below.
                            var valueDiff = _archivodatrevision.GetChanges();
                            if (valueDiff != null)
                            {
                                try
                                {
                                    valueDiff = ComprobarErrores(valueDiff);
                                }
                                catch (Exception) { }
                                valueDiff = ComprobarNulos(valueDiff, false);
                                try
                                {
                                    valueDiff.EnforceConstraints = true;
                                }
                                catch (Exception)
                                {

                                    error = true;
                                }

                            }

                            _archivocambiosrevision.Ds = valueDiff;


                        }


                        if (_archivocambiosrevision.Ds != null)
                        {
                            // With error set nothing is written and an exception is thrown; when
                            // the set is null, true is returned with nothing written.
                            if (!error)
                            {
                                _archivocambiosrevision.Guardado = true;
                                // Constraints are off while the set is flattened; the id stamped
                                // into the wrapper is what later saves compare against the open
                                // revision.
                                _archivocambiosrevision.Ds.EnforceConstraints = false;
                                DataSet dsbackup = _archivocambiosrevision.Ds;
                                byte[] dataSetBytes = null;
                                bool error_serializado = false;
                                try
                                {
                                    dataSetBytes = AdoNetHelper.SerializeDataSet(_archivocambiosrevision.Ds);

                                    _archivocambiosrevision.IdArchivoRevision = _idarchivorevision;
                                    _archivocambiosrevision.DS_bytes = dataSetBytes;
                                    // Ds is taken off the wrapper so only DS_bytes is serialized,
                                    // then restored from dsbackup; if flattening throws, Ds stays
                                    // attached and the serializer stores the wrapper as it is.
                                    _archivocambiosrevision.Ds = null;
                                }
                                catch (Exception ex) {
                                    error_serializado = true;
                                }

                                oSerializacion.Serializar(_archivocambiosrevision, ref memoryTributary, true);

                                _archivocambiosrevision.Ds = dsbackup;
                                byte[] serializeResult = oSerializacion.ConvertirStreamABinario(memoryTributary);

                                // Main copy under the full id; the flag and the two extra copies
                                // follow only if this write succeeds.
                                EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idarchivorevision + ".dat");

                                // The stream just serialized is deserialized again; if it can't be
                                // read back, the exception stops the save before the flag and the
                                // extra copies are written.
                                ArchivoCambiosRevision result = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                                if (!error_serializado) {
                                    dataSetBytes = result.DS_bytes;
                                    dsbackup = AdoNetHelper.DeserializeDataSet(dataSetBytes);
                                }

                                _archivocambiosrevision.Ds.EnforceConstraints = true;

                                GuardarArchivoBandera(true);
                                try {
                                // Unlike the general save, a failure writing the -bak copy or the
                                // dateless-id copy is rethrown and fails the whole save, although
                                // the main file is already on disk.
                                EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idarchivorevision + "-bak.dat");
                                EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idarchivorevision_new + ".dat");
                                }
                                catch (Exception ex) {
                                        throw ex;
                                }

                            }
                            else
                            {
                                throw new Exception("No se pudo guardar el archivo  de cambios en la revision por problemas con constraints");
                            }
                            return true;
                        }
                        else {
                            return true;
                        }
                    }
                }
                else { return false; }
            }
            else { return false; }
        }
        catch (Exception ex)
        {
            _archivocambios.Guardado = false;
            Consola.WriteLine("Error al guardar el archivo de cambios de revision: " + ex.Message);
            throw ex;
        }
    }

    /// <summary>
    /// Takes out of a changes file the Added rows its data set no longer holds (removed before
    /// they were uploaded); true when it took any out.
    /// </summary>
    private static bool QuitarAltasEliminadas(DataSet pCambios, DataSet pDatos)
    {
        bool quitadas = false;
        foreach (DataTable tabla in pCambios.Tables)
        {


            if (tabla.Rows.Count > 0)
            {
                // Tables with no Added rows are skipped; only Added rows are candidates for
                // removal.
                bool poseeRowsActualizados = tabla.AsEnumerable2().Where(x => x.RowState == DataRowState.Added).Select(r => r).Any();
                if (poseeRowsActualizados)
                {
                    if (pDatos.Tables.Contains(tabla.TableName))
                    {
                        DataTable dtActualizar = pDatos.Tables[tabla.TableName];

                        // The Added rows are copied to an array first, so removing rows from the
                        // table does not disturb the enumeration.
                        var modifyRow = tabla.AsEnumerable2().Where(x => x.RowState == DataRowState.Added).ToArray();
                        foreach (var row in modifyRow)
                        {
                            var IdObjeto = row["IdObjeto"];
                            // Rows with a null IdObjeto can't be matched against the repository
                            // and are kept.
                            if (IdObjeto != System.DBNull.Value)
                            {
                                // Rows.Contains and Find need a primary key on both tables.
                                // Example: a changes table holds Added rows 10 and 11 but the
                                // repository table only row 10; row 11 is removed and the method
                                // returns true.
                                if (!dtActualizar.Rows.Contains(IdObjeto))
                                {

                                    DataRow r = tabla.Rows.Find(IdObjeto);
                                    // Rows.Remove drops the row outright instead of marking it
                                    // Deleted, so it won't reappear in the file as a deletion
                                    // either.
                                    tabla.Rows.Remove(r);
                                    quitadas = true;

                                }

                            }
                        }
                    }
                }
            }
        }
        return quitadas;
    }

    /// <summary>
    /// Replaces DBNull in every table with a default for the column type, changing the set in place
    /// and returning the same instance. Only rows that are neither Deleted nor Detached and carry
    /// no RowError are touched. id_sincro and SincronizaDocumento get "" and 0 first; numeric
    /// columns then get 0, strings "", DateTime DateTime.MinValue, byte[] stays DBNull and other
    /// types try 0. Example: a row with a null Int32 and a null string column ends with 0 and "".
    /// An unexpected error returns the set as far as it got.
    /// </summary>
    public static DataSet ComprobarNulos(DataSet pDataSetOrigen, bool pUsarParalell = true)
    {
        try
        {
            if (pDataSetOrigen != null)
            {

                var oListTablaProcesar = new List<DataTable>();


                foreach (DataTable oTabla in pDataSetOrigen.Tables)
                {


                    List<DataColumn> oListColumns = new List<DataColumn>();
                    foreach (DataColumn oColumna in oTabla.Columns)
                    {

                        oListColumns.Add(oColumna);

                    }

                    // Only tables with at least one null cell are queued; the query is lazy, so
                    // Any() runs the scan here.
                    var oListColumnsExecute = oListColumns.Where(c => oTabla.Rows.OfType<DataRow>().Any(r => r.IsNull(c)));
                    if (oListColumnsExecute.Any())
                    {
                        if (oTabla.Columns.Contains("id_sincro"))
                        {
                            // The trailing ToList calls force the lazy Select to run, which is
                            // what actually writes the values.
                            oTabla.AsEnumerable2().Where(r => r.IsNull(oTabla.Columns["id_sincro"]) && r.RowError == "" && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList().Select(r => { r.SetField2<string>("id_sincro", ""); return r; }).ToList();
                        }
                        if (oTabla.Columns.Contains("SincronizaDocumento"))
                        {
                            oTabla.AsEnumerable2().Where(r => r.IsNull(oTabla.Columns["SincronizaDocumento"]) && r.RowError == "" && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList().Select(r => { r.SetField2<int>("SincronizaDocumento",0); return r; }).ToList();
                        }
                        oListTablaProcesar.Add(oTabla);
                    }
                }




                // The parallel branch runs one task per table, each writing only to its own table.
                // Every call in this class passes false and takes the sequential branch.
                if (pUsarParalell)
                {

                    Parallel.ForEach(oListTablaProcesar.AsEnumerable().AsParallel().AsOrdered(), oTabla =>
                    {

                        try
                        {
                            List<int> oListFilasError = new List<int>();
                            foreach (DataColumn oColumna in oTabla.Columns)
                            {
                                if (!String.IsNullOrEmpty(oColumna.ColumnName))
                                {
                                    var varNull = oTabla.AsEnumerable2().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached && (x[oColumna.ColumnName] == System.DBNull.Value || x[oColumna.ColumnName] == null)).Select(dt => dt).ToList().ToArray();

                                    foreach (DataRow dr in varNull)
                                    {
                                        if (dr.RowError == "")
                                        {
                                            // The switch keys on DataType.Name lowercased, so
                                            // Int32 matches "int32", Single "single" and Byte[]
                                            // "byte[]"; a type with no case falls to default,
                                            // which tries 0 and ignores the error when 0 can't be
                                            // stored.
                                            switch (oColumna.DataType.Name.ToLower())
                                            {
                                                case "int16":
                                                    dr.SetField2<int>(oColumna.ColumnName, 0);
                                                    break;
                                                case "int32":
                                                    dr.SetField2<int>(oColumna.ColumnName, 0);
                                                    break;
                                                case "int64":
                                                    dr.SetField2<int>(oColumna.ColumnName, 0);
                                                    break;
                                                case "string":
                                                    dr.SetField2<string>(oColumna.ColumnName, "");
                                                    break;
                                                case "float":
                                                    dr.SetField2<float>(oColumna.ColumnName, 0);
                                                    break;
                                                case "double":
                                                    dr.SetField2<double>(oColumna.ColumnName, 0);
                                                    break;
                                                case "decimal":
                                                    dr.SetField2<decimal>(oColumna.ColumnName, 0);
                                                    break;
                                                case "single":
                                                    dr[oColumna.ColumnName] = 0;
                                                    break;
                                                case "byte":
                                                    dr.SetField2<Byte>(oColumna.ColumnName, Convert.ToByte(0));
                                                    break;
                                                case "byte[]":
                                                    dr[oColumna.ColumnName] = System.DBNull.Value;
                                                    break;
                                                case "sbyte":
                                                    dr[oColumna.ColumnName] = Convert.ToSByte(0);
                                                    break;
                                                case "datetime":
                                                    dr.SetField2<DateTime>(oColumna.ColumnName, DateTime.MinValue);
                                                    break;
                                                case "char":
                                                    try
                                                    {
                                                        dr[oColumna.ColumnName] = "";
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }

                                                    break;

                                                default:
                                                    try
                                                    {
                                                        dr[oColumna.ColumnName] = 0;
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }

                                                    break;
                                            }
                                        }


                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine(ex.Message);
                        }
                    });

                }
                else
                {
                    // Sequential pass: for each column that holds nulls, the error-free live rows
                    // with a null in that column receive the default.
                    foreach (DataTable oTabla in oListTablaProcesar)
                    {

                        try
                        {

                            var FilasError = new List<int>();
                            List<DataColumn> oListColumns = new List<DataColumn>();
                            foreach (DataColumn oColumna in oTabla.Columns)
                            {

                                oListColumns.Add(oColumna);

                            }

                            var oListColumnsExecute = oListColumns.Where(c => oTabla.Rows.OfType<DataRow>().Any(r => r.IsNull(c)));

                            foreach (DataColumn oColumna in oListColumnsExecute)
                            {
                                if (!String.IsNullOrEmpty(oColumna.ColumnName))
                                {
                                    // The query is lazy and the loop only changes cell values,
                                    // never adds or removes rows, so writing inside the foreach
                                    // leaves the enumeration intact.
                                    var varNull = oTabla.AsEnumerable2().Where(r => r.IsNull(oColumna) && r.RowError == "" && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).Select(dt => dt);

                                    foreach (DataRow dr in varNull)
                                    {
                                        switch (oColumna.DataType.Name.ToLower())
                                        {
                                            case "int16":
                                                dr.SetField2<int>(oColumna.ColumnName, 0);
                                                break;
                                            case "int32":
                                                dr.SetField2<int>(oColumna.ColumnName, 0);
                                                break;
                                            case "int64":
                                                dr.SetField2<int>(oColumna.ColumnName, 0);
                                                break;
                                            case "string":
                                                dr.SetField2<string>(oColumna.ColumnName, "");
                                                break;
                                            case "float":
                                                dr.SetField2<float>(oColumna.ColumnName, 0);
                                                break;
                                            case "double":
                                                dr.SetField2<double>(oColumna.ColumnName, 0);
                                                break;
                                            case "decimal":
                                                dr.SetField2<decimal>(oColumna.ColumnName, 0);
                                                break;
                                            case "single":
                                                dr[oColumna.ColumnName] = 0;
                                                break;
                                            case "byte":
                                                dr.SetField2<Byte>(oColumna.ColumnName, Convert.ToByte(0));
                                                break;
                                            case "byte[]":
                                                dr[oColumna.ColumnName] = System.DBNull.Value;
                                                break;
                                            case "sbyte":
                                                dr[oColumna.ColumnName] = Convert.ToSByte(0);
                                                break;
                                            case "datetime":
                                                dr.SetField2<DateTime>(oColumna.ColumnName, DateTime.MinValue);
                                                break;

                                            case "char":
                                                try
                                                {
                                                    dr[oColumna.ColumnName] = "";
                                                }
                                                catch (Exception)
                                                {

                                                }
                                                break;
                                             
                                            default:
                                                try
                                                {
                                                    dr[oColumna.ColumnName] = 0;
                                                }
                                                catch (Exception)
                                                {

                                                }
                                                break;
                                        }


                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine(ex.Message);

                        }

                    }



                }


                // Rows still flagged with errors afterwards are passed by ref to
                // CheckErrorsDataSet.
                if (pDataSetOrigen.HasErrors)
                {
                    Data.DataService.CheckErrorsDataSet(ref pDataSetOrigen);
                }

            }

            return pDataSetOrigen;
        }
        catch (Exception ex)
        {
            return pDataSetOrigen;
        }

    }

    /// <summary>
    /// True when any of the given columns holds DBNull or null in dr.
    /// </summary>
    public static bool CheckColumnsNull(List<DataColumn> pColumnas, DataRow dr)
    {
        return pColumnas.AsEnumerable().Where(c => dr[c.ColumnName] == System.DBNull.Value || dr[c.ColumnName] == null).Any();
    }

    /// <summary>
    /// True when any of the given rows holds DBNull or null in column c.
    /// </summary>
    public static bool CheckRowNull(DataColumn c, List<DataRow> pRows)
    {
        return pRows.AsEnumerable().Where(dr => dr[c.ColumnName] == System.DBNull.Value || dr[c.ColumnName] == null).Select(r => r).Any();
    }

    /// <summary>
    /// Removes from each table the rows that carry a RowError, identified by their Int32 IdObjeto,
    /// and returns the same set. Rows are collected first and removed afterwards, so no table is
    /// changed while its rows are enumerated. Find needs a primary key; an error during removal is
    /// logged and ends the removal pass.
    /// </summary>
    public static DataSet ComprobarErrores(DataSet pDataSetOrigen)
    {
        try
        {
            if (pDataSetOrigen != null)
            {

                Dictionary<string, List<int>> FilasError = new Dictionary<string, List<int>>();

                foreach (DataTable oTabla in pDataSetOrigen.Tables)
                {
                    List<int> oListFilasError = new List<int>();
                    foreach (DataRow dr in oTabla.Rows)
                    {
                        if (dr.RowError != "")
                        {
                            // Example: Equipamiento rows with IdObjeto 5 and 9 in error give the
                            // entry "Equipamiento" with [5, 9]; the Remove and Add pair just
                            // stores the same list again each time an id is added.
                            if (!oListFilasError.Contains(((Int32)dr["IdObjeto"])))
                            {
                                oListFilasError.Add(((Int32)dr["IdObjeto"]));
                                FilasError.Remove(oTabla.TableName);
                                FilasError.Add(oTabla.TableName, oListFilasError);

                            }
                        }

                    }
                }
                 try
                {
                    foreach (KeyValuePair<string, List<int>> itemKey in FilasError)
                    {
                        List<int> oError = itemKey.Value;

                        if (pDataSetOrigen.Tables.Contains(itemKey.Key))
                        {
                            DataTable oTablaEliminar = pDataSetOrigen.Tables[itemKey.Key];
                            foreach (int item in oError)
                            {
                                DataRow dr = oTablaEliminar.Rows.Find(item);
                                oTablaEliminar.Rows.Remove(dr);
                            }
                        }
                    }

                }
                catch (Exception EX1)
                {
                    Datos.Consola.WriteLine(EX1.Message);
                }

            }
            return pDataSetOrigen;
        }
        catch (Exception 
            EX)
        {
            return pDataSetOrigen;
        }
    }

    /// <summary>
    /// Null-fills a single table, used on EquipamientoGeneral before the general save. With
    /// pAceptarCambios each filled row is accepted, so the default is committed and the row no
    /// longer appears as changed in a later diff; this commits any other pending edit of that row
    /// too. Afterwards EquipamientoGeneral alone is checked for errors, and finally closes the
    /// timing log.
    /// </summary>
    public static DataTable ComprobarNulosTabla(DataTable pTablaOrigen, bool pAceptarCambios = false, bool pUsarParalell = true)
    {


        List<DataRow> FilasError = new List<DataRow>();
        try
        {
            if (pTablaOrigen != null)
            {

                Dictionary<string, List<int>> oDictRemover = new Dictionary<string, List<int>>();
                List<int> oListFilasError = new List<int>();
                List<DataColumn> oListColumns = new List<DataColumn>();
                foreach (DataColumn oColumna in pTablaOrigen.Columns)
                {

                    oListColumns.Add(oColumna);

                }
                if (pTablaOrigen.Columns.Contains("id_sincro"))
                {
                    // id_sincro is handled first for every matching row, each one accepted when
                    // pAceptarCambios is true.
                    pTablaOrigen.AsEnumerable2().Where(r => r.IsNull(pTablaOrigen.Columns["id_sincro"]) && r.RowError == "" && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList().Select(r => { r.SetField2<string>("id_sincro", ""); if (pAceptarCambios) { r.AcceptChanges(); } return r; }).ToList();
                }
                // The parallel branch has no "int16", "char" or default case, so columns of those
                // types keep their nulls there; GuardarArchivoDat passes false and uses the
                // sequential branch.
                if (pUsarParalell)
                {
                    List<DataRow> oListCambiar = new List<DataRow>();

                    Parallel.ForEach(oListColumns.AsParallel(), oColumna =>
                    {
                        if (!String.IsNullOrEmpty(oColumna.ColumnName))
                        {
                            var varNull = pTablaOrigen.AsEnumerable2().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached && x.RowError == "" && (x[oColumna.ColumnName] == System.DBNull.Value || x[oColumna.ColumnName] == null)).Select(dt => dt);

                            foreach (DataRow dr in varNull)
                            {
                                switch (oColumna.DataType.Name.ToLower())
                                {
                                    case "int32":
                                        dr.SetField2<int>(oColumna.ColumnName, 0);
                                        break;
                                    case "int64":
                                        dr.SetField2<int>(oColumna.ColumnName, 0);
                                        break;

                                    case "string":
                                        dr.SetField2<string>(oColumna.ColumnName, "");
                                        break;
                                    case "float":
                                        dr.SetField2<float>(oColumna.ColumnName, 0);
                                        break;
                                    case "double":
                                        dr.SetField2<double>(oColumna.ColumnName, 0);
                                        break;
                                    case "decimal":
                                        dr.SetField2<decimal>(oColumna.ColumnName, 0);
                                        break;
                                    case "single":
                                        dr[oColumna.ColumnName] = 0;
                                        break;
                                    case "byte":
                                        dr.SetField2<Byte>(oColumna.ColumnName, Convert.ToByte(0));
                                        break;

                                    case "datetime":
                                        dr.SetField2<DateTime>(oColumna.ColumnName, DateTime.MinValue);
                                        break;
                                }
                                if (pAceptarCambios)
                                {
                                    dr.AcceptChanges();
                                }


                            }
                        }
                    });
                    if (pAceptarCambios)
                    {
                        foreach (DataRow item in oListCambiar)
                        {
                            try
                            {
                                item.AcceptChanges();
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                }
                else
                {
                    // Sequential branch: the same lazy query as in ComprobarNulos, plus an
                    // optional AcceptChanges per filled row whose errors are ignored.
                    var oListColumnsExecute = oListColumns.Where(c => pTablaOrigen.Rows.OfType<DataRow>().Any(r => r.IsNull(c)));

                    foreach (DataColumn oColumna in oListColumnsExecute)
                    {
                        var varNull = pTablaOrigen.AsEnumerable2().Where(r => r.IsNull(oColumna) && r.RowError == "" && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).Select(dt => dt);

                        foreach (DataRow dr in varNull)
                        {
                            switch (oColumna.DataType.Name.ToLower())
                            {
                                case "int32":
                                    dr.SetField2<int>(oColumna.ColumnName, 0);
                                    break;
                                case "int64":
                                    dr.SetField2<int>(oColumna.ColumnName, 0);
                                    break;

                                case "string":
                                    dr.SetField2<string>(oColumna.ColumnName, "");
                                    break;
                                case "float":
                                    dr.SetField2<float>(oColumna.ColumnName, 0);
                                    break;
                                case "double":
                                    dr.SetField2<double>(oColumna.ColumnName, 0);
                                    break;
                                case "decimal":
                                    dr.SetField2<decimal>(oColumna.ColumnName, 0);
                                    break;
                                case "single":
                                    dr[oColumna.ColumnName] = 0;
                                    break;
                                case "byte":
                                    dr.SetField2<Byte>(oColumna.ColumnName, Convert.ToByte(0));
                                    break;

                                case "datetime":
                                    dr.SetField2<DateTime>(oColumna.ColumnName, DateTime.MinValue);
                                    break;
                                case "char":
                                    try
                                    {
                                        dr[oColumna.ColumnName] = "";
                                    }
                                    catch (Exception ex1)
                                    {

                                    }

                                    break;

                                default:
                                    try
                                    {
                                        dr[oColumna.ColumnName] = 0;
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    break;
                            }
                            try
                            {
                                if (pAceptarCambios)
                                {
                                    dr.AcceptChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }


                        }
                    }
                }
                try
                {
                    // Error checking is limited to EquipamientoGeneral; CheckErrorsTable receives
                    // the table by ref.
                    if (pTablaOrigen.TableName == "EquipamientoGeneral")
                    {
                        if (pTablaOrigen.HasErrors)
                        {
                            Data.DataService.CheckErrorsTable(ref pTablaOrigen);
                        }
                    }
                }
                catch (Exception ex1)
                {
                }


            }

            return pTablaOrigen;
        }
        catch (Exception ex)
        {
            // On failure the table is still passed to CheckErrorsTable and returned as far as it
            // got.
            try
            {
                Data.DataService.CheckErrorsTable(ref pTablaOrigen);

            }
            catch (Exception ex1)
            {

            }
            return pTablaOrigen;
        }
        finally
        {
            // finally runs on every path, so the timing entry is logged even when the method
            // fails.
            Datos.Global.StopClock("Fin comprobar nulos en tabla equipamientos", true);
        }



    }

    /// <summary>
    /// Main general changes save. It copies the changes set as a rollback point, prunes Added rows
    /// the repository dropped, merges the null-filled diff in one Merge and falls back to
    /// row-by-row merging when that throws. Enabling constraints then validates the result, and a
    /// violation restores the copy. The set is written as DataChanges&lt;user&gt;.dat plus a -bak
    /// copy, the flag is set and the bytes kept for getUltimosCambios. Unlike
    /// GuardarArchivoCambios, it leaves PermitirGuardar unchanged.
    /// </summary>
    public static bool GuardarArchivoCambiosGeneral(int pEstado = 0, bool forzado = false)
    {
        try
        {
            {


                if (Data.DataService.PermitirGuardar || forzado)
                {

                    bool conError = false;

                    if (_archivodat.Ds != null)
                    {
                        lock (LOCK)
                        {
                            bool bMergeFilaPorFila = false;
                            System.IO.Stream memoryTributary = new MemoryTributary();
                            if (_archivocambios.Ds != null)
                            {

                                DataSet ds = null;
                                try
                                {
                                    // The copy is the rollback point for a failed constraint check
                                    // below; if copying fails, ds stays null and no rollback
                                    // happens.
                                    ds = _archivocambios.Ds.Copy();
                                }
                                catch (Exception)
                                {
                                }


                                DataSet valueDiff = _archivodat.GetChanges();
                                // An Added row removed before it was uploaded leaves the changes file.
                                bool quitadas = QuitarAltasEliminadas(_archivocambios.Ds, _archivodat.Ds);

                                if (valueDiff != null)
                                {
                                    if (valueDiff.HasErrors)
                                    {
                                        Data.DataService.CheckErrorsDataSet(ref valueDiff);
                                    }
                                    valueDiff = ComprobarNulos(valueDiff, false);

                                    try
                                    {


                                        if (valueDiff != null)
                                        {
                                            Consola.WriteLine("Realizando merge de cambios con metodo 1");

                                            // Method 1: one Merge of the whole diff, matching rows
                                            // by primary key.
                                            if (_archivocambios.Ds != null) { _archivocambios.Ds.Merge(valueDiff); }

                                        }
                                    }
                                    catch (Exception EX)
                                    {
                                        try
                                        {
                                            // This flag makes the method reload the repository and
                                            // its changes from disk after a successful write, so
                                            // memory ends up matching what was stored.
                                            bMergeFilaPorFila = true;
                                            Consola.WriteLine("Realizando merge de cambios con metodo 2 fila por fila por problema encontrado: " + EX.Message );
                                            foreach (DataTable table in valueDiff.Tables)
                                            {

                                                DataTable dc = null;

                                                if (_archivocambios.Ds.Tables.Contains(table.TableName))
                                                {
                                                    dc = _archivocambios.Ds.Tables[table.TableName];
                                                }
                                                foreach (DataRow row in table.Rows)
                                                {
                                                    if (row.RowError == "")
                                                    {
                                                        try
                                                        {
                                                            var oListFilas = new List<DataRow>();
                                                            var oListRemove = new List<DataRow>();

                                                            if (row.RowState != DataRowState.Deleted)
                                                            {
                                                                oListFilas.Add(row);
                                                                DataRow[] oRows = oListFilas.ToArray();

                                                                _archivocambios.Ds.Merge(oRows);

                                                            }
                                                            else
                                                            {
                                                                oListRemove.Add(row);
                                                                DataRow[] oRows = oListRemove.ToArray();
                                                                if (oRows.Length > 0)
                                                                {
                                                                    _archivocambios.Ds.Merge(oRows);
                                                                }

                                                            }
                                                        }
                                                        catch (Exception EX1)
                                                        {

                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Rows with errors are only logged; a Deleted row's
                                                        // key must be read through DataRowVersion.Original,
                                                        // as its current values are no longer accessible.
                                                        int idobjeto = 0;
                                                        if (row.RowState == DataRowState.Deleted)
                                                        {
                                                            idobjeto = (int)row["IdObjeto", DataRowVersion.Original];
                                                        }
                                                        else
                                                        {
                                                            idobjeto = (int)row["IdObjeto"];
                                                        }
                                                        Datos.Consola.WriteLine("Error al guardar fila de tabla: " + table.TableName + " con IdObjeto:" + idobjeto + " al guardar cambios: " + row.RowError);
                                                    }
                                                }
                                            }

                                        }
                                        catch (Exception EX1)
                                        {
                                            Datos.Consola.WriteLine("Error al realizar el merge fila por fila:" + EX1.Message);
                                        }

                                    }

                                    try
                                    {
                                        // Enabling constraints validates the merged set; if that
                                        // fails, the copy taken at the start replaces it,
                                        // discarding this merge.
                                        _archivocambios.Ds.EnforceConstraints = true;
                                    }
                                    catch (Exception)
                                    {
                                        if (ds != null)
                                        {
                                            _archivocambios.Ds = ds;
                                        }

                                    }
                                }
                                else
                                {
                                    // No diff: conError is true unless pruning removed something.
                                    // Example: nothing changed and nothing was pruned gives
                                    // conError true, so the write below is skipped and true
                                    // returned; one pruned row gives false, so the smaller set is
                                    // written.
                                    conError = !quitadas;
                                }
                            }
                            else
                            {
                                var valueDiff = _archivodat.GetChanges();
                              
                                if (valueDiff != null)
                                {

                                    if (valueDiff.HasErrors)
                                    {
                                        Data.DataService.CheckErrorsDataSet(ref valueDiff);
                                    }
                                    valueDiff = ComprobarNulos(valueDiff, false);
                                    
                                }
                                // With no changes set yet, the cleaned diff becomes the set, or
                                // null when nothing changed, in which case nothing is written and
                                // true is returned.
                                _archivocambios.Ds = valueDiff;

                            }
                            _archivocambios.Guardado = true;
                            // Constraints stay off while the set is flattened and written and are
                            // turned back on after the main file is on disk.
                            if (_archivocambios.Ds != null) _archivocambios.Ds.EnforceConstraints = false;
                            var ds2 = _archivocambios.Ds;
                            if (_archivocambios.Ds != null && !conError)
                            {

                                // Only DS_bytes goes into the serialized wrapper; Ds is reattached
                                // from ds2 right after.
                                var dataSetBytes = AdoNetHelper.SerializeDataSet(_archivocambios.Ds);
                                _archivocambios.DS_bytes = dataSetBytes;
                                _archivocambios.Ds = null;

                         
                            oSerializacion.Serializar(_archivocambios, ref memoryTributary, true);

                            _archivocambios.Ds = ds2;
                            byte[] serializeResult = oSerializacion.ConvertirStreamABinario(memoryTributary);

                            try
                            {
                                if (String.IsNullOrEmpty(_idtecnico))
                                {
                                    DataRow oLogin = GetCurrenLogin();
                                    if (oLogin != null)
                                    {
                                        int idTecnico = (int)oLogin["idTecnico"];
                                        string sUsuario = (string)oLogin["usuario"];
                                        _idtecnico = sUsuario;

                                    }
                                }
                            }
                            catch (Exception EX1)
                            {
                            }


                            if (!String.IsNullOrEmpty(_idtecnico))
                            {
                                EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idtecnico + ".dat");
                                if (_archivocambios.Ds != null) _archivocambios.Ds.EnforceConstraints = true;
                                GuardarArchivoBandera(true);

                                // getUltimosCambios returns these bytes, the flattened set just
                                // written.
                                arrUltimosCambios = _archivocambios.DS_bytes;



                                try
                                {
                                    EscribirArchivo(serializeResult, strRutaArchivos + "DataChanges" + _idtecnico + "-bak.dat");
                                }
                                catch (Exception EX)
                                {
                                    Consola.WriteLine("Error al escribir el fichero de cambios: " + EX.Message);
                                }
                                Consola.WriteLine("Cambios generales guardados correctamente...");

                                if (bMergeFilaPorFila)
                                {
                                    // CargarArchivoDat reloads both the repository and this
                                    // changes file and merges them; after a row-by-row merge that
                                    // may have dropped rows, this replaces the in-memory state
                                    // with what is on disk.
                                    if (CargarArchivoDat(false,"")) Consola.WriteLine("Se volvio a cargar el repositorio principal en memoria debido a los problemas encontrados");
                                }
                                
                                return true;
                            }
                            else
                            {
                                _archivocambios.Guardado = false;
                                Consola.WriteLine("No se pudieron guardar los cambios por problema con la ejecución de la App. Reinicie la misma y verifique los ultimos datos guardados");
                                throw new Exception("ERROR_APP_PROCESS");
                            }
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else { return false; }
            }

        }
        catch (Exception ex)
        {
            _archivocambios.Guardado = false;
            Consola.WriteLine("Error al guardar el archivo de cambios general: " + ex.ToString());
            throw ex;
        }
        finally
        {
        }
    }

    /// <summary>
    /// True when DataFlag&lt;user&gt;.dat exists for the current user key.
    /// </summary>
    public static bool ExisteArchivoBandera()
    {
        if (System.IO.File.Exists(strRutaArchivos + "DataFlag" + _idtecnico + ".dat"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks for the open revision's repository file; with no revision open the name checked is
    /// just "Data.dat".
    /// </summary>
    public static bool ExisteArchivoRevision()
    {
        if (File.Exists(strRutaArchivos + "Data" + _idarchivorevision + ".dat"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same check for any revision id; a miss is logged with the full path through
    /// Global.StopClock.
    /// </summary>
    public static bool ExisteArchivoRevisionByID(String pIDArchivoRevision)
    {
        if (File.Exists(strRutaArchivos + "Data" + pIDArchivoRevision + ".dat"))
        {
            return true;
        }
        else
        {
            Datos.Global.StopClock("No se encontro la ruta completa de fichero: " + strRutaArchivos + "Data" + pIDArchivoRevision + ".dat", true);
            return false;
        }
    }

    /// <summary>
    /// True when Data&lt;user&gt;.dat exists for the current user key.
    /// </summary>
    public static bool ExisteArchivoPrincipal()
    {
        if (File.Exists(strRutaArchivos + "Data" + _idtecnico + ".dat"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True when DataChanges&lt;user&gt;.dat exists for the current user key.
    /// </summary>
    public static bool ExisteArchivoCambios()
    {
        if (File.Exists(strRutaArchivos + "DataChanges" + _idtecnico + ".dat"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// With a dateless id set, either the dated or the dateless change file counts; otherwise only
    /// the dated one is checked.
    /// </summary>
    public static bool ExisteArchivoCambiosRevision()
    {
        if (_idarchivorevision_new != "")
        {
            if (File.Exists(strRutaArchivos + "DataChanges" + _idarchivorevision + ".dat") || File.Exists(strRutaArchivos + "DataChanges" + _idarchivorevision_new + ".dat"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (File.Exists(strRutaArchivos + "DataChanges" + _idarchivorevision + ".dat"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Checks for a change file under any given id, such as a dateless id or another zone's full
    /// id.
    /// </summary>
    public static bool TieneCambiosRevision(String pIdFichero)
    {
        if (File.Exists(strRutaArchivos + "DataChanges" + pIdFichero + ".dat"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Reads DataFlag&lt;user&gt;.dat under LOCK and replaces the flag object; with no file the
    /// current object stays. LeerArchivo closes the FileStream. Errors are rethrown to the
    /// ArchivoBandera getter.
    /// </summary>
    private static void CargarArchivoBandera()
    {
        try
        {
            lock (LOCK)
            {
                if (File.Exists(strRutaArchivos + "DataFlag" + _idtecnico + ".dat"))
                {
                    FileStream file = new FileStream(strRutaArchivos + "DataFlag" + _idtecnico + ".dat", FileMode.Open);
                    MemoryTributary memoryTributary = LeerArchivo(file);
                    _archivobandera = (ArchivoBandera)oSerializacion.Deserializar(memoryTributary, true);
                    memoryTributary.Flush();
                    memoryTributary.Close();
                    memoryTributary = null;
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Loads the general pending snapshot; a missing file leaves Ds null and still returns true.
    /// Any read or deserialize failure is logged, the file deleted through a forced
    /// EliminarArchivoCambiosPendientes, and "CP00" thrown. desde_eliminacion is set when
    /// EliminarArchivoCambiosPendientes itself is the caller; the delete step is then skipped,
    /// which keeps the two methods from calling each other in a loop.
    /// </summary>
    public static bool CargarArchivoCambiosPendientes(int pIdTecnico, bool desde_eliminacion = false)
    {
        try
        {
            string archivoprincipal = "";
            archivoprincipal = "DataChangesPending" + pIdTecnico + ".dat";
            lock (LOCK)
            {

                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    var file = new FileStream(strRutaArchivos + archivoprincipal, FileMode.Open, FileAccess.ReadWrite);
                    MemoryTributary result = LeerArchivo(file);
                    _archivocambiospendientes = (ArchivoCambiosPendientes)oSerializacion.Deserializar(result,true);
                    result.Flush();
                    result.Close();
                    result = null;
                    if (_archivocambiospendientes.Ds != null)
                    {
                        // Binary RemotingFormat makes later serialization of the set use binary
                        // rather than XML form; enabling constraints makes a set that violates
                        // them throw here and take the CP00 path.
                        _archivocambiospendientes.Ds.RemotingFormat = SerializationFormat.Binary;

                        _archivocambiospendientes.Ds.EnforceConstraints = true;
                    }
                }
                else
                {
                    _archivocambiospendientes.Ds = null;
                }
                return true;
            }
        }
        catch (IOException ex)
        {
            if (!desde_eliminacion)
            {
                Consola.WriteLine("Error al cargar los cambios pendientes de enviar: " + ex.ToString());
                EliminarArchivoCambiosPendientes(pIdTecnico, "", true);
            }
            throw new Exception("CP00");
        }
        catch (Exception ex)
        {
            if (!desde_eliminacion)
            {
                Consola.WriteLine("Error al cargar los cambios pendientes de enviar generales: " + ex.ToString());
                EliminarArchivoCambiosPendientes(pIdTecnico, "", true);
            }
            throw new Exception("CP00");
        }
    }

    /// <summary>
    /// Revision counterpart: clears the in-memory snapshot first, so a failed read never leaves an
    /// older snapshot in place, then loads DataChangesPending&lt;revision
    /// id&gt;&lt;technician&gt;.dat. Failures are logged, the file deleted through a forced
    /// EliminarArchivoCambiosRevisionPendientes, and "CP00" thrown.
    /// </summary>
    public static bool CargarArchivoCambiosRevisionPendientes(int pIdTecnico)
    {
        try
        {
            _archivocambiosrevisionpendientes.Ds = null;
            string archivoprincipal = "";
            archivoprincipal = "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat";
            lock (LOCK)
            {

                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    var file = new FileStream(strRutaArchivos + archivoprincipal, FileMode.Open, FileAccess.ReadWrite);
                    MemoryTributary result = LeerArchivo(file);
                    _archivocambiosrevisionpendientes = (ArchivoCambiosPendientes)oSerializacion.Deserializar(result, true);
                    result.Flush();
                    result.Close();
                    result = null;
                    if (_archivocambiosrevisionpendientes.Ds != null)
                    {
                        _archivocambiosrevisionpendientes.Ds.RemotingFormat = SerializationFormat.Binary;

                        _archivocambiosrevisionpendientes.Ds.EnforceConstraints = true;
                    }
                }
                else
                {
                    _archivocambiospendientes.Ds = null;
                }
                return true;
            }
        }
        catch (IOException ex)
        {
            Consola.WriteLine("Error al cargar los cambios pendientes de enviar: " + ex.ToString());
            Consola.WriteLine("Se elimino cambios pendientes en CargarArchivoCambiosRevisionPendientes");

            EliminarArchivoCambiosRevisionPendientes(pIdTecnico, "", true);
            throw new Exception("CP00");
        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al cargar los cambios pendientes de enviar: " + ex.ToString());
            Consola.WriteLine("Se elimino cambios pendientes en CargarArchivoCambiosRevisionPendientes");

            EliminarArchivoCambiosRevisionPendientes(pIdTecnico, "", true);
            throw new Exception("CP00");
        }
    }

    /// <summary>
    /// Loads the general changes file, or its -bak copy when backup is set, into _archivocambios
    /// and, when combinar is set, applies it to the general repository. A file that can't be
    /// deserialized is replaced by the -bak copy when one exists. IOExceptions are retried up to
    /// three nested times, then read from -bak; other errors mark the repository not loaded and
    /// return false. A missing file leaves the changes set null and returns true.
    /// </summary>
    public static bool CargarArchivoCambios(bool backup = false, string error = "", bool combinar = true)
    {
        try
        {
            string archivoprincipal = "";
            if (!backup)
            {
                archivoprincipal = "DataChanges" + _idtecnico + ".dat";
            }
            else
            {
                archivoprincipal = "DataChanges" + _idtecnico + "-bak.dat";
            }
            Consola.WriteLine("Cargando " + archivoprincipal + "...");

            string archivocambiosbackup = "";

            archivocambiosbackup = "DataChanges" + _idtecnico + "-bak.dat";


            lock (LOCK)
            {

                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    FileStream archivoPrincipalDat = null;
                    MemoryTributary memoryTributary = null;
                    try
                    {
                        archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal, FileMode.Open, FileAccess.ReadWrite);
                        memoryTributary = LeerArchivo(archivoPrincipalDat);
                        Consola.WriteLine("Desarializando c...");
                        _archivocambios = (ArchivoCambios)oSerializacion.Deserializar(memoryTributary, true);
                        if (_archivocambios.DS_bytes != null)
                        {
                            // The wrapper carries the set as DS_bytes, and the DataSet is rebuilt
                            // from those bytes; a wrapper without bytes keeps whatever Ds it was
                            // deserialized with.
                            DataSet ds_aux = AdoNetHelper.DeserializeDataSet(_archivocambios.DS_bytes);
                            _archivocambios.Ds = ds_aux;
                            Consola.WriteLine("Desarializando c correcto");
                        }

                    }
                    catch (Exception ex)
                    {
                        // When the main file can't be read, the -bak copy is tried; if that fails
                        // too the error escapes, and with no -bak file the error is only logged
                        // and loading goes on with whatever _archivocambios holds.
                        if (File.Exists(strRutaArchivos + archivocambiosbackup))
                        {
                            try
                            {

                                Consola.WriteLine("Intentando cargar respaldo c...");
                                archivoPrincipalDat = new FileStream(strRutaArchivos + archivocambiosbackup, FileMode.Open, FileAccess.ReadWrite);
                                memoryTributary = LeerArchivo(archivoPrincipalDat);
                                _archivocambios = (ArchivoCambios)oSerializacion.Deserializar(memoryTributary, true);
                                if (_archivocambios.DS_bytes != null)
                                {
                                    DataSet ds_aux = AdoNetHelper.DeserializeDataSet(_archivocambios.DS_bytes);
                                    _archivocambios.Ds = ds_aux;
                                }
                            }
                            catch (Exception ex1)
                            {
                                Consola.WriteLine("Error al cargar archivo de cambios respaldo general: " + ex1.ToString());
                                throw ex1;
                            }
                        }
                        else
                        {
                            Consola.WriteLine("Error al cargar archivo de cambios general 0: " + ex.ToString());
                        }

                    }
                    if (memoryTributary != null)
                    {

                        memoryTributary.Flush();
                        memoryTributary.Close();
                    }

                    memoryTributary = null;

                    if (_archivocambios.Ds != null)
                    {
                        if (_archivocambios.Ds.HasErrors)
                        {
                            DataSet dsResult = _archivocambios.Ds;
                            Data.DataService.CheckErrorsDataSet(ref dsResult);
                            _archivocambios.Ds = dsResult;
                        }
                        _archivocambios.Ds.RemotingFormat = SerializationFormat.Binary;


                        // A constraint violation here reaches the general catch, which marks the
                        // repository not loaded and returns false.
                        _archivocambios.Ds.EnforceConstraints = true;

                        try
                        {
                            if (_archivocambios.Ds != null)
                            {
                                if (_archivocambios.Ds.Tables.Count > 0)
                                {
                                    Consola.WriteLine("Tablas en repositorio cambios general:" + _archivocambios.Ds.Tables.Count);
                                    foreach (DataTable item in _archivocambios.Ds.Tables)
                                    {
                                        if (item.Rows.Count > 0)
                                        {
                                            Consola.WriteLine("Tabla: " + item.TableName + " Rows: " + item.Rows.Count);

                                        }
                                    }
                                }
                            }


                            Data.DataService.SetReadOnlyColumns(false, _archivodat.Ds);

                            if (combinar)
                            {
                                if (_archivodat != null)
                                {
                                    if (_archivodat.Ds != null)
                                    {
                                        DataSet dsCambios = _archivocambios.Ds;
                                        try
                                        {


                                            Consola.WriteLine("Utilizando merge c metodo 1");
                                            if (dsCambios != null)
                                            {

                                                try
                                                {
                                                    //IDs que deben ser eliminados primero
                                                    var oListInsertarAlFinal = new List<DataRow>();
                                                    // Deletions go first: for each Deleted change row
                                                    // whose IdObjeto is still in the repository, the
                                                    // repository row is deleted and the change row
                                                    // removed from the changes set. The deletion then
                                                    // lives in the repository as a pending Deleted row,
                                                    // which the next diff picks up again, and the Merge
                                                    // below carries only edits and additions. Errors in
                                                    // this step are ignored.
                                                    foreach (DataTable item in dsCambios.Tables)
                                                    {
                                                        foreach (DataRow item2 in item.Rows)
                                                        {
                                                            if (item2.RowState == DataRowState.Deleted)
                                                            {
                                                                // A Deleted row exposes its key only through the
                                                                // Original version.
                                                                Int32 IdObjeto = (Int32)item2["IdObjeto", DataRowVersion.Original];
                                                                if (_archivodat.Ds.Tables.Contains(item.TableName))
                                                                {
                                                                    if (_archivodat.Ds.Tables[item.TableName].Rows.Contains(IdObjeto))
                                                                    {
                                                                        DataRow dr_eliminar = _archivodat.Ds.Tables[item.TableName].Rows.Find(IdObjeto);
                                                                        dr_eliminar.Delete();
                                                                        oListInsertarAlFinal.Add(item2);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        foreach (var item3 in oListInsertarAlFinal)
                                                        {
                                                            item3.Table.Rows.Remove(item3);
                                                        }

                                                    }
                                                }
                                                catch (Exception ex)
                                                {

                                                }
                                                    // Method 1: one Merge of the whole changes set into
                                                    // the repository.
                                                    _archivodat.Ds.Merge(dsCambios);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Method 2 after a failed Merge: repository errors are
                                            // checked, then each error-free change row is merged
                                            // on its own; Detached rows are skipped and single-row
                                            // failures ignored.
                                            if (_archivodat.Ds.HasErrors)
                                            {
                                                Data.DataService.CheckErrorsGeneral();
                                            }

                                            Consola.WriteLine("Utilizando merge c metodo 2 por problema: " + ex.Message);
                                            foreach (DataTable table in dsCambios.Tables)
                                            {
                                                foreach (DataRow row in table.Rows)
                                                {
                                                    if (row.RowError == "")
                                                    {
                                                        try
                                                        {
                                                            var oListFilas = new List<DataRow>();
                                                            var oListRemove = new List<DataRow>();

                                                            if (row.RowState != DataRowState.Deleted)
                                                            {
                                                                if (row.RowState != DataRowState.Detached)
                                                                {
                                                                    oListFilas.Add(row);
                                                                    DataRow[] oRows = oListFilas.ToArray();
                                                                    _archivodat.Ds.Merge(oRows);
                                                                }

                                                            }
                                                            else
                                                            {
                                                                oListRemove.Add(row);
                                                                DataRow[] oRows = oListRemove.ToArray();
                                                                if (oRows.Length > 0)
                                                                {
                                                                    _archivodat.Ds.Merge(oRows);
                                                                }

                                                            }
                                                        }
                                                        catch (Exception ex1)
                                                        {

                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        Consola.WriteLine("No se puede combinar el archivo de cambios porque _archivodat.ds es nulo");
                                    }

                                }
                                else
                                {
                                    Consola.WriteLine("No se puede combinar el archivo de cambios porque archivodatrevision es nulo");
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine("Error en bloque merge:" + ex.Message);
                        }
                    }

                }
                else
                {
                    _archivocambios.Ds = null;
                }
                return true;
            }
        }
        catch (IOException ex)
        {
            // Trace for a persistent IOException: the first failure sets the count to 1 and
            // reloads without merging; nested failures raise it to 2, 3 and 4, and at 4 the count
            // resets, cargando_backup is set and the -bak file is loaded, also without merging.
            // Each returning level sets the count to 0 and returns true. If the -bak load also
            // hits an IOException, cargando_backup makes it rethrow.
            _intentosLecturacambios++;
            if (_intentosLecturacambios <= 3 && !cargando_backup)
            {
                if (!backup)
                {
                    Consola.WriteLine("Error al cargar el archivo de cambios general 1: " + ex.ToString());
                }
                else
                {
                    Consola.WriteLine("Error al cargar el archivo de cambios de backup general 1: " + ex.ToString());
                }
                CargarArchivoCambios(false, "",false);
                _intentosLecturacambios = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLecturacambios = 0;
                    cargando_backup = true;
                    CargarArchivoCambios(true, "",false);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo de cambios general 1: " + ex.ToString());
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo de cambios de backup general 1: " + ex.ToString());
                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (System.Threading.ThreadAbortException ex)
        {
            // ThreadAbortException is logged and reported as success.
            Consola.WriteLine("Error ThreadAbortException: " + ex.ToString());

            return true;
        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al cargar archivo de cambios general 2: " + ex.ToString());
            string strExcepcion = "";
            strExcepcion = ex.ToString();
            // Other errors mark the general repository as not loaded and return false instead of
            // throwing.
            _archivodat.Cargado = false;
            return false;
        }
        finally
        {
        }
    }

    /// <summary>
    /// Loads the revision changes file into _archivocambiosrevision and, when combinar is set,
    /// applies it to the open revision repository: deletions first, then one Merge with a
    /// row-by-row fallback. The name comes from idarchivo or, when empty, the open revision id,
    /// with the -bak name when backup is set, and a missing dated file falls back to the dateless
    /// id's file. A file that fails to deserialize or breaks constraints is replaced by the -bak
    /// copy. IOExceptions follow CargarArchivoCambios.
    /// </summary>
    public static bool CargarArchivoCambiosRevision(string idarchivo = "", bool backup = false, string error = "", bool combinar = true)
    {
        try
        {


            string archivoprincipal = "";
            string archivoprincipal1 = "";
            if (idarchivo == "")
            {
                if (!backup)
                {
                    archivoprincipal = "DataChanges" + _idarchivorevision + ".dat";
                    if (_idarchivorevision_new != "") { 
                        archivoprincipal1 = "DataChanges" +_idarchivorevision_new + ".dat";
                    }
                }
                else
                {
                    archivoprincipal = "DataChanges" + _idarchivorevision + "-bak.dat";
                }
            }
            else
            {
                if (!backup)
                {
                    archivoprincipal = "DataChanges" + idarchivo + ".dat";
                    if (_idarchivorevision_new != "")
                    {
                        archivoprincipal1 = "DataChanges" + _idarchivorevision_new + ".dat";
                    }
                }
                else
                {
                    archivoprincipal = "DataChanges" + idarchivo + "-bak.dat";
                }
            }

            string archivocambiosbackup = "";
            if (idarchivo == "")
            {
                archivocambiosbackup = "DataChanges" + _idarchivorevision + "-bak.dat";
            }
            else
            {
                archivocambiosbackup = "DataChanges" + idarchivo + "-bak.dat";
            }




            lock (LOCK)
            {

                Consola.WriteLine("Cargando  fichero de cambios para  zona de revision: " + archivoprincipal);
                try
                {
                    // The dateless name is used only when the dated file is missing and a dateless
                    // name was built; with backup set none is built.
                    if (!File.Exists(strRutaArchivos + archivoprincipal))
                    {
                        if (File.Exists(strRutaArchivos + archivoprincipal1))
                        {
                            if (archivoprincipal1 != "")
                            {
                                archivoprincipal = archivoprincipal1;
                            }
                        }
                    }
                }
                catch (Exception EX1)
                {

                }

                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    FileStream archivoPrincipalDat = null;
                    MemoryTributary memoryTributary = null;
                    try
                    {
                        // error is appended to the name only when opening; the File.Exists check
                        // above uses the name without it, and with the default "" the two agree.
                        archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.ReadWrite);
                        Consola.WriteLine("Leyendo fichero de cambios de zona de revision: " + archivoprincipal);
                        memoryTributary = LeerArchivo(archivoPrincipalDat);
                        Consola.WriteLine("Deserializando fichero de cambios de zona de revision: " + archivoprincipal);
                        _archivocambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                        if (_archivocambiosrevision.DS_bytes != null)
                        {
                            Consola.WriteLine("Deserializando dataset de cambios de zona de revision: " + archivoprincipal);
                            DataSet ds_aux = AdoNetHelper.DeserializeDataSet(_archivocambiosrevision.DS_bytes);
                            Consola.WriteLine("Deserializacion completada de dataset de cambios de zona de revision: " + archivoprincipal);
                            _archivocambiosrevision.Ds = ds_aux;
                        }

                    }
                    catch (Exception ex)
                    {
                        if (File.Exists(strRutaArchivos + archivocambiosbackup))
                        {
                            try
                            {
                                archivoPrincipalDat = new FileStream(strRutaArchivos + archivocambiosbackup, FileMode.Open, FileAccess.ReadWrite);
                                memoryTributary = LeerArchivo(archivoPrincipalDat);
                                _archivocambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                                if (_archivocambiosrevision.DS_bytes != null)
                                {
                                    DataSet ds_aux = AdoNetHelper.DeserializeDataSet(_archivocambiosrevision.DS_bytes);
                                    _archivocambiosrevision.Ds = ds_aux;
                                }
                            }
                            catch (Exception ex1)
                            {
                                throw ex1;
                            }


                        }
                    }
                    if (memoryTributary != null)
                    {
                        try
                        {
                            memoryTributary.Flush();
                            memoryTributary.Close();
                            memoryTributary = null;
                        }
                        catch (Exception ex3)
                        {
                        }
                    }

                    if (_archivocambiosrevision.Ds != null)
                    {
                        _archivocambiosrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                        try
                        {
                            if (_archivocambiosrevision.Ds.HasErrors)
                            {
                                DataSet dsResult = _archivocambiosrevision.Ds;
                                Data.DataService.CheckErrorsDataSet(ref dsResult);
                                _archivocambiosrevision.Ds = dsResult;
                            }
                            _archivocambiosrevision.Ds.EnforceConstraints = true;
                        }
                        catch (Exception ex)
                        {
                            // A set that breaks constraints or fails the error check is thrown
                            // away and the -bak copy loaded instead; if that fails too, the error
                            // propagates.
                            try
                            {
                                archivoPrincipalDat = new FileStream(strRutaArchivos + archivocambiosbackup, FileMode.Open, FileAccess.ReadWrite);
                                memoryTributary = LeerArchivo(archivoPrincipalDat);
                                _archivocambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                                if (_archivocambiosrevision.DS_bytes != null)
                                {
                                    _archivocambiosrevision.Ds = AdoNetHelper.DeserializeDataSet(_archivocambiosrevision.DS_bytes);
                                }
                                _archivocambiosrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                                _archivocambiosrevision.Ds.EnforceConstraints = true;
                            }
                            catch (Exception ex1)
                            {
                                throw ex1;
                            }

                        }

                        Consola.WriteLine("Intentando cargar cambios en dataet principal de zona de revision: " + archivoprincipal);
                        Data.DataService.SetReadOnlyColumns(false, _archivocambiosrevision.Ds);
                        if (_archivodatrevision.Ds != null)
                        {

                            if (combinar)
                            {
                                DataSet dsCambios = _archivocambiosrevision.Ds;
                                try
                                {
                                    if (dsCambios != null)
                                    {


                                        try
                                        {
                                            //IDs que deben ser eliminados primero
                                            var oListInsertarAlFinal = new List<DataRow>();
                                            foreach (DataTable item in dsCambios.Tables)
                                            {
                                                foreach (DataRow item2 in item.Rows)
                                                {
                                                    if (item2.RowState == DataRowState.Deleted)
                                                    {
                                                        Int32 IdObjeto = (Int32)item2["IdObjeto", DataRowVersion.Original];
                                                        if (_archivodatrevision.Ds.Tables.Contains(item.TableName))
                                                        {
                                                            if (_archivodatrevision.Ds.Tables[item.TableName].Rows.Contains(IdObjeto))
                                                            {
                                                                DataRow dr_eliminar = _archivodatrevision.Ds.Tables[item.TableName].Rows.Find(IdObjeto);
                                                                dr_eliminar.Delete();
                                                                oListInsertarAlFinal.Add(item2);
                                                            }
                                                        }

                                                    }
                                                }
                                                foreach (var item3 in oListInsertarAlFinal)
                                                {
                                                    item3.Table.Rows.Remove(item3);
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }


                                        _archivodatrevision.Ds.Merge(dsCambios);
                                        Consola.WriteLine("Cambios cargados en dataet principal de zona de revision: " + archivoprincipal);

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine("Error en filas al cargar dataset de cambios de revision: " + archivoprincipal);
                                    foreach (DataTable table in dsCambios.Tables)
                                    {
                                        foreach (DataRow row in table.Rows)
                                        {
                                              if (row.RowError == "")
                                                {
                                                    try
                                                    {
                                                        var oListFilas = new List<DataRow>();
                                                        var oListRemove = new List<DataRow>();
                                                        bool inicio = true;
                                                        if (row.RowState != DataRowState.Deleted)
                                                        {
                                                            oListFilas.Add(row);
                                                            DataRow[] oRows = oListFilas.ToArray();

                                                            _archivodatrevision.Ds.Merge(oRows);

                                                        }
                                                        else
                                                        {

                                                            oListRemove.Add(row);
                                                            DataRow[] oRows = oListRemove.ToArray();
                                                            if (oRows.Length > 0)
                                                            {
                                                                _archivodatrevision.Ds.Merge(oRows);
                                                            }

                                                        }
                                                    }
                                                    catch (Exception EX1)
                                                    {
                                                    }
                                                }

                                        }
                                    }
                                }



                            }
                        }
                        // Cargado is set whenever a changes set was loaded, even when combinar is
                        // false or the repository has no Ds.
                        _archivodatrevision.Cargado = true;
                    }
                }
                else
                {
                    _archivocambiosrevision.Ds = null;
                }
                return true;
            }
        }
        catch (IOException ex)

        {
             
            _intentosLecturacambios++;
            if (_intentosLecturacambios <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar el archivo de cambios de la revision: " + ex.ToString());
                CargarArchivoCambiosRevision("", false, error);
                _intentosLecturacambios = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLecturacambios = 0;
                    cargando_backup = true;
                    CargarArchivoCambiosRevision("", true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo de cambios de la revision: " + ex.ToString());
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo de cambios de la revision de backup: " + ex.ToString());
                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (Exception ex)
        {
            // Non-IO errors mark the revision repository not loaded and return false.
            Consola.WriteLine("Error al cargar archivo de cambios de la revision: " + ex.ToString());
            string strExcepcion = "";
            strExcepcion = ex.ToString();
            _archivodatrevision.Cargado = false;
            return false;
        }
        finally
        {
        }
    }

    /// <summary>
    /// Same loading as CargarArchivoCambiosRevision, but into a local changes object and the
    /// caller's pArchivoDatRevision, leaving the open revision's statics alone. It shares LOCK, the
    /// retry counters and cargando_backup with the other loaders, so calls still run one at a time
    /// inside the lock. There is no deletions-first step: the whole set is merged at once, with the
    /// row-by-row fallback. A missing file returns true with nothing loaded.
    /// </summary>
    public static bool CargarArchivoCambiosRevisionParalell(ref ArchivoDatRevision pArchivoDatRevision, string idarchivo = "", bool backup = false, string error = "", bool combinar = true)
    {
        try
        {


            string archivoprincipal = "";
            string archivoprincipal1 = "";
            ArchivoCambiosRevision oArchivoCambiosrevision = new ArchivoCambiosRevision();
            if (idarchivo == "")
            {
                if (!backup)
                {
                    archivoprincipal = "DataChanges" + _idarchivorevision + ".dat";
                    if (_idarchivorevision_new != "")
                    {
                        archivoprincipal1 = "DataChanges" + _idarchivorevision_new + ".dat";
                    }
                }
                else
                {
                    archivoprincipal = "DataChanges" + _idarchivorevision + "-bak.dat";
                }
            }
            else
            {
                if (!backup)
                {
                    archivoprincipal = "DataChanges" + idarchivo + ".dat";
                    if (_idarchivorevision_new != "")
                    {
                        archivoprincipal1 = "DataChanges" + _idarchivorevision_new + ".dat";
                    }
                }
                else
                {
                    archivoprincipal = "DataChanges" + idarchivo + "-bak.dat";
                }
            }

            string archivocambiosbackup = "";
            if (idarchivo == "")
            {
                archivocambiosbackup = "DataChanges" + _idarchivorevision + "-bak.dat";
            }
            else
            {
                archivocambiosbackup = "DataChanges" + idarchivo + "-bak.dat";
            }




            lock (LOCK)
            {

                Consola.WriteLine("Cargando  fichero de cambios para  zona de revision: " + archivoprincipal);
                try
                {
                    if (!File.Exists(strRutaArchivos + archivoprincipal))
                    {
                        if (File.Exists(strRutaArchivos + archivoprincipal1))
                        {
                            if (archivoprincipal1 != "")
                            {
                                archivoprincipal = archivoprincipal1;
                            }
                        }
                    }
                }
                catch (Exception EX1)
                {

                }

                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    FileStream archivoPrincipalDat = null;
                    MemoryTributary memoryTributary = null;
                    try
                    {
                        archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.ReadWrite);
                        Consola.WriteLine("Leyendo fichero de cambios de zona de revision: " + archivoprincipal);
                        memoryTributary = LeerArchivo(archivoPrincipalDat);
                        Consola.WriteLine("Deserializando fichero de cambios de zona de revision: " + archivoprincipal);
                        oArchivoCambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                        if (oArchivoCambiosrevision.DS_bytes != null)
                        {
                            Consola.WriteLine("Deserializando dataset de cambios de zona de revision: " + archivoprincipal);
                            DataSet ds_aux = AdoNetHelper.DeserializeDataSet(oArchivoCambiosrevision.DS_bytes);
                            Consola.WriteLine("Deserializacion completada de dataset de cambios de zona de revision: " + archivoprincipal);
                            oArchivoCambiosrevision.Ds = ds_aux;
                        }

                    }
                    catch (Exception ex)
                    {
                        if (File.Exists(strRutaArchivos + archivocambiosbackup))
                        {
                            try
                            {
                                archivoPrincipalDat = new FileStream(strRutaArchivos + archivocambiosbackup, FileMode.Open, FileAccess.ReadWrite);
                                memoryTributary = LeerArchivo(archivoPrincipalDat);
                                oArchivoCambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                                if (oArchivoCambiosrevision.DS_bytes != null)
                                {
                                    DataSet ds_aux = AdoNetHelper.DeserializeDataSet(oArchivoCambiosrevision.DS_bytes);
                                    oArchivoCambiosrevision.Ds = ds_aux;
                                }
                            }
                            catch (Exception ex1)
                            {
                                throw ex1;
                            }


                        }
                    }
                    if (memoryTributary != null)
                    {
                        try
                        {
                            memoryTributary.Flush();
                            memoryTributary.Close();
                            memoryTributary = null;
                        }
                        catch (Exception ex3)
                        {
                        }
                    }

                    if (oArchivoCambiosrevision.Ds != null)
                    {
                        oArchivoCambiosrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                        try
                        {
                            if (oArchivoCambiosrevision.Ds.HasErrors)
                            {
                                DataSet dsResult = oArchivoCambiosrevision.Ds;
                                Data.DataService.CheckErrorsDataSet(ref dsResult);
                                oArchivoCambiosrevision.Ds = dsResult;
                            }
                            oArchivoCambiosrevision.Ds.EnforceConstraints = true;
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                archivoPrincipalDat = new FileStream(strRutaArchivos + archivocambiosbackup, FileMode.Open, FileAccess.ReadWrite);
                                memoryTributary = LeerArchivo(archivoPrincipalDat);
                                oArchivoCambiosrevision = (ArchivoCambiosRevision)oSerializacion.Deserializar(memoryTributary, true);
                                oArchivoCambiosrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                                oArchivoCambiosrevision.Ds.EnforceConstraints = true;
                            }
                            catch (Exception ex1)
                            {
                                throw ex1;
                            }

                        }

                        Consola.WriteLine("Intentando cargar cambios en dataet principal de zona de revision: " + archivoprincipal);
                        Data.DataService.SetReadOnlyColumns(false, oArchivoCambiosrevision.Ds);
                        if (pArchivoDatRevision.Ds != null)
                        {

                            if (combinar)
                            {
                                DataSet dsCambios = oArchivoCambiosrevision.Ds;
                                try
                                {
                                    pArchivoDatRevision.Ds.Merge(dsCambios);
                                    Consola.WriteLine("Cambios cargados en dataet principal de zona de revision: " + archivoprincipal);
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine("Error en filas al cargar dataset de cambios de revision: " + archivoprincipal);
                                    foreach (DataTable table in dsCambios.Tables)
                                    {
                                        foreach (DataRow row in table.Rows)
                                        {
                                            if (row.RowError == "")
                                            {
                                                try
                                                {
                                                    var oListFilas = new List<DataRow>();
                                                    var oListRemove = new List<DataRow>();
                                                    bool inicio = true;
                                                    if (row.RowState != DataRowState.Deleted)
                                                    {
                                                        oListFilas.Add(row);
                                                        DataRow[] oRows = oListFilas.ToArray();

                                                        pArchivoDatRevision.Ds.Merge(oRows);

                                                    }
                                                    else
                                                    {

                                                        oListRemove.Add(row);
                                                        DataRow[] oRows = oListRemove.ToArray();
                                                        if (oRows.Length > 0)
                                                        {
                                                            pArchivoDatRevision.Ds.Merge(oRows);
                                                        }

                                                    }
                                                }
                                                catch (Exception EX1)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }



                            }
                        }
                        // pArchivoDatRevision is marked loaded even when combinar is false or its
                        // Ds is null.
                        pArchivoDatRevision.Cargado = true;
                    }
                }
                return true;
            }
        }
        catch (IOException ex)
        {

            _intentosLecturacambios++;
            if (_intentosLecturacambios <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar el archivo de cambios de la revision: " + ex.ToString());
                CargarArchivoCambiosRevisionParalell(ref pArchivoDatRevision, "", false, error);
                _intentosLecturacambios = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLecturacambios = 0;
                    cargando_backup = true;
                    CargarArchivoCambiosRevisionParalell(ref pArchivoDatRevision, "", true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo de cambios de la revision: " + ex.ToString());
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo de cambios de la revision de backup: " + ex.ToString());
                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al cargar archivo de cambios de la revision: " + ex.ToString());
            string strExcepcion = "";
            strExcepcion = ex.ToString();
            _archivodatrevision.Cargado = false;
            return false;
        }

    }

    /// <summary>
    /// Deletes Data&lt;user&gt;.dat and clears the in-memory changes set; the -bak copy and the
    /// repository held in memory are left as they are.
    /// </summary>
    public static void EliminarArchivoPrincipal()
    {
        try
        {

            if (File.Exists(strRutaArchivos + "Data" + _idtecnico + ".dat"))
            {
                File.Delete(strRutaArchivos + "Data" + _idtecnico + ".dat");
                _archivocambios.Ds = null;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Deletes every file in the Personal folder and in its parent except config.xml and
    /// configesquema.xml, then the marker text file in the public pictures subfolder, the
    /// downloaded-equipment XMLs and the data-version XMLs. GetFiles is not recursive, so
    /// subfolders and their contents stay. Returns true when any file was deleted; an uncaught
    /// failure is logged and returns false. The parent-folder pass ignores per-file delete errors.
    /// </summary>
    public static bool EliminarArchivos(bool pEliminarConfig = false)
    {
        try
        {
            bool archivosEliminados = false;
            DirectoryInfo directorio = new DirectoryInfo(strRutaArchivos);
            foreach (System.IO.FileInfo fichero in directorio.GetFiles())
            {
                if (fichero.Name != "config.xml" && fichero.Name != "configesquema.xml")
                {
                    fichero.Delete();
                    archivosEliminados = true;
                    Consola.WriteLine("Fichero eliminado:" + fichero.Name);
                }


            }
            // The parent folder is where names appended without a separator, such as the .dat
            // files, end up.
            directorio = new DirectoryInfo(strRutaArchivos.Replace("/files", ""));
            foreach (System.IO.FileInfo fichero in directorio.GetFiles())
            {
                if (fichero.Name != "config.xml" && fichero.Name != "configesquema.xml")
                {
                    try
                    {
                        fichero.Delete();
                    }
                    catch (Exception EX1)
                    {

                    }

                    archivosEliminados = true;
                    Consola.WriteLine("Fichero eliminado:" + fichero.Name);
                }


            }



            try
            {
                Java.IO.File photoDirectory = new Java.IO.File(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures), "Telrator");
                if (File.Exists(photoDirectory.Path + "/telrator.txt"))
                {
                    File.Delete(photoDirectory.Path + "/telrator.txt");
                }
            }
            catch (Exception ex1)
            {
            }


            EliminarArchivoEquiposDescargados();
            if (File.Exists(strRutaArchivos + "/current_data_version.xml"))
            {
                File.Delete(strRutaArchivos + "/current_data_version.xml");
            }
            if (File.Exists(strRutaArchivos + "/current_data_version_esquema.xml"))
            {
                File.Delete(strRutaArchivos + "/current_data_version_esquema.xml");
            }
            return archivosEliminados;
        }
        catch (Exception ex)
        {
            Datos.Log.RegisterException(ex);
            return false;
        }
    }

    /// <summary>
    /// Copies the app's .dat files from /data/data/&lt;package&gt;/ to the public pictures
    /// subfolder, or to a subfolder of it named by dirDestino, creating that when needed and
    /// overwriting earlier copies. pRutaDestinoCompleta is set to that subfolder only when
    /// dirDestino is given. Returns true when at least one file was copied; a copy failure returns
    /// false even if earlier files were copied.
    /// </summary>
    public static bool CopiarArchivos(ref string pRutaDestinoCompleta, string mensaje = "", string dirDestino = "")
    {
        try
        {
            string rutaDestino = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "");
            string packageName = Android.App.Application.Context.ApplicationContext.PackageName;
            string[] files = System.IO.Directory.GetFiles("/data/data/" + packageName + "/", "*.dat");

            bool resultado = false;

            Java.IO.File photoDirectory = new Java.IO.File(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures), "Telrator");
            try
            {
                foreach (var item in files)
                {
                    if (System.IO.File.Exists(item))
                    {
                        // Backups are left out except for change files: a name ending
                        // "Data7-bak.dat" is skipped, one ending "DataChanges7-bak.dat" is copied,
                        // and every non-backup .dat is copied.
                        if (!item.EndsWith("-bak.dat") || item.Contains("Changes"))
                        {
                            var file = Path.GetFileName(item);
                            if (string.IsNullOrEmpty(dirDestino))
                            {
                                System.IO.File.Copy(item, photoDirectory.Path + "/" + file, true);
                            }
                            else
                            {
                                Java.IO.File photoDirectoryD = new Java.IO.File(photoDirectory.Path + "/" + dirDestino);
                                if (!photoDirectoryD.Exists())
                                {
                                    photoDirectoryD.Mkdirs();
                                }
                                System.IO.File.Copy(item, photoDirectory.Path + "/" + dirDestino + "/" + file, true);
                                pRutaDestinoCompleta = photoDirectory.Path + "/" + dirDestino;
                            }


                            resultado = true;
                        }
                    }
                }
            }
            catch (Exception ex3)
            {
                mensaje = "Error al copiar ficheros: " + ex3.Message;
                resultado = false;
            }

            return resultado;
        }
        catch (Exception ex)
        {
            Datos.Log.RegisterException(ex);
            return false;
        }
    }

    /// <summary>
    /// True when the parent of the Personal folder holds any .dat file, which is where the
    /// repository and change files are written.
    /// </summary>
    public static bool ExistenArchivosDatos()
    {
        try
        {
            bool resultado = false;


            DirectoryInfo directorio = new DirectoryInfo(strRutaArchivos.Replace("/files", ""));

            foreach (System.IO.FileInfo fichero in directorio.GetFiles())
            {
                if (fichero.Name.EndsWith(".dat"))
                {
                    resultado = true;
                    break;
                }
            }
            return resultado;
        }
        catch (Exception ex)
        {
            Datos.Log.RegisterException(ex);
            return false;
        }
    }

    /// <summary>
    /// True when the parent folder holds a .dat whose name contains "changes" in any case; pending
    /// snapshots and -bak copies count as well as the main change files.
    /// </summary>
    public static bool ExistenFicherosCambios()
    {
        try
        {
            DirectoryInfo directorio = new DirectoryInfo(strRutaArchivos);
            directorio = new DirectoryInfo(strRutaArchivos.Replace("/files", ""));
            foreach (System.IO.FileInfo fichero in directorio.GetFiles())
            {
                if (fichero.Name.ToLower().Contains("changes") && fichero.Name.EndsWith(".dat"))
                {

                    return true;
                }

            }
            return false;
        }
        catch (Exception ex)
        {
            Datos.Log.RegisterException(ex);
            return false;
        }
    }

    /// <summary>
    /// Deletes the open revision's repository file and detaches its Ds; the -bak copy and the cache
    /// entry remain.
    /// </summary>
    public static void EliminarArchivoRevision()
    {
        try
        {

            if (File.Exists(strRutaArchivos + "Data" + _idarchivorevision + ".dat"))
            {
                File.Delete(strRutaArchivos + "Data" + _idarchivorevision + ".dat");
                _archivodatrevision.Ds = null;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>Deletes every data file of the revision (all its zones) of the centre and forgets them in memory.</summary>
    public static void EliminarArchivosRevision(int pIdCentro, string pCodigoRevision)
    {
        string sufijo = pCodigoRevision.Replace("/", "").Replace("-", "");
        // The pattern puts a wildcard between centre and code, so it matches every periodicity,
        // date and zone of that revision: centre 12 and code "R-9" give "Data12*R9.dat".
        foreach (string archivo in Directory.GetFiles(strRutaArchivos, "Data" + pIdCentro + "*" + sufijo + ".dat"))
        {
            // Dropping the four-character "Data" prefix leaves the id used as the cache key.
            string id = Path.GetFileNameWithoutExtension(archivo).Substring(4);
            dicArchivosRevision?.Remove(id);
            File.Delete(archivo);
        }
    }

    /// <summary>Closes the revision file in use (as CloseZonaRevision; pDescargarMemoria also drops its data from memory).</summary>
    public static void Close(bool pDescargarMemoria = true)
    {
        CloseZonaRevision(pDescargarMemoria);
    }

    /// <summary>Whether revision data files are kept indexed; then a finished revision leaves a local file of its own.</summary>
    public static bool ConIndexados_Dat;

    /// <summary>Ids of the revision files the open revision screen works on (GuardarVariablesDePath keeps them,
    /// LimpiarRutasSeleccionActual empties them).</summary>
    public static List<string> RutasSeleccionActual = new List<string>();
    public static void GuardarVariablesDePath(System.Collections.IEnumerable pZonas)
    {
        // Copies the cache's current keys into a new list, so later cache changes don't alter it;
        // with no cache the list is empty.
        RutasSeleccionActual = dicArchivosRevision?.Keys.ToList() ?? new List<string>();
    }

    public static void LimpiarRutasSeleccionActual()
    {
        // Clears the list in place, so any code holding the same list instance sees it empty.
        RutasSeleccionActual.Clear();
    }

    /// <summary>Writes the open revision's file and returns a copy of its data as the finished revision's dataset.</summary>
    public static dsSincronizacion CrearArchivoLocalDatFinalizado(object pZona)
    {
        dsSincronizacion ds = new dsSincronizacion();
        if (_archivodatrevision.Ds != null)
        {
            // GuardarArchivoDatRevision obeys PermitirGuardar and may write nothing or throw; when
            // it returns, the merge copies the repository rows into the new dsSincronizacion, and
            // with no repository the result is empty.
            GuardarArchivoDatRevision();
            ds.Merge(_archivodatrevision.Ds);
        }
        return ds;
    }

    /// <summary>
    /// Deletes DataChanges&lt;user&gt;.dat and clears the in-memory changes set, then writes the
    /// flag as false whether or not a file was there; the -bak copy stays. Errors are rethrown.
    /// </summary>
    public static void EliminarArchivoCambios()
    {
        try
        {
            if (File.Exists(strRutaArchivos + "DataChanges" + _idtecnico + ".dat"))
            {
                File.Delete(strRutaArchivos + "DataChanges" + _idtecnico + ".dat");
                _archivocambios.Ds = null;
                Consola.WriteLine("Vaciado repositorio cambios general");
            }
            GuardarArchivoBandera(false);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Deletes the open revision's dated and dateless change files and clears the in-memory set,
    /// but keeps everything while the revision repository still has pending changes, and keeps the
    /// files when the repository and changes objects carry different non-empty revision ids. The
    /// flag is written as false on every path that doesn't throw.
    /// </summary>
    public static void EliminarArchivoCambiosRevision()
    {
        try
        {
            bool poseeCambiosPendientes = false;
            if (ArchivoDatRevision.Ds != null)
            {
                poseeCambiosPendientes = ArchivoDatRevision.Ds.HasChanges();
            }
            if (File.Exists(strRutaArchivos + "DataChanges" + _idarchivorevision + ".dat") &&   !poseeCambiosPendientes)
            {
                bool eliminarAchivo = true;


                String idFichero1 = ArchivoDatRevision.IdArchivoRevision;
                String idFichero2 = ArchivoCambiosRevision.IdArchivoRevision;
                if (idFichero1 != null && idFichero2 != null)
                {
                    if (idFichero1 != "" && idFichero2 != "")
                    {
                        if (idFichero1 != idFichero2)
                        {
                            eliminarAchivo = false;
                        }

                    }
                }



                if (eliminarAchivo)
                {
                    File.Delete(strRutaArchivos + "DataChanges" + _idarchivorevision + ".dat");
                    try
                    {
                        if (File.Exists(strRutaArchivos + "DataChanges" + _idarchivorevision_new + ".dat"))
                        {
                            File.Delete(strRutaArchivos + "DataChanges" + _idarchivorevision_new + ".dat");
                        }
                    }
                    catch (Exception EX1)
                    {

                    }


                }
                _archivocambiosrevision.Ds = null;
            }
            GuardarArchivoBandera(false);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Deletes the general pending snapshot: the file goes when pForzado is set, or when the stored
    /// Gui equals a non-empty pGUI. Example: stored Gui G and pGUI G delete it; stored G and pGUI H
    /// keep it, since a different snapshot is waiting. The in-memory set is cleared in every case.
    /// </summary>
    public static void EliminarArchivoCambiosPendientes(int pIdTecnico, string pGUI, bool pForzado = false)
    {
        try
        {
            if (File.Exists(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat"))
            {
                try {
                    // Loaded with desde_eliminacion set, so a bad file isn't deleted through
                    // another round of this method; it is deleted here instead, and the Gui check
                    // below uses the Gui still in memory.
                    CargarArchivoCambiosPendientes(pIdTecnico, true);
                }
                catch (Exception EX) {
                    File.Delete(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat");
                }
               
                string sGui1 = _archivocambiospendientes.Gui;
                if (sGui1 == pGUI || pForzado)
                {
                    if (pGUI == "")
                    {
                        if (pForzado)
                        {
                            File.Delete(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat");
                            _archivocambiospendientes.Ds = null;
                        }
                    }
                    else
                    {
                        File.Delete(strRutaArchivos + "DataChangesPending" + pIdTecnico + ".dat");
                        _archivocambiospendientes.Ds = null;
                    }

                }
            }
            _archivocambiospendientes.Ds = null;
        }
        catch (Exception)
        {
            _archivocambiospendientes.Ds = null;
        }
    }

    /// <summary>
    /// Revision counterpart with the same Gui rules, applied to DataChangesPending&lt;revision
    /// id&gt;&lt;technician&gt;.dat; with no revision open it does nothing, and every error is
    /// swallowed.
    /// </summary>
    public static void EliminarArchivoCambiosRevisionPendientes(int pIdTecnico, string pGUI, bool pForzado = false)
    {
        try
        {
            if (_idarchivorevision != "")
            {
                if (File.Exists(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat"))
                {
                    CargarArchivoCambiosRevisionPendientes(pIdTecnico);
                    string sGui1 = _archivocambiosrevisionpendientes.Gui;
                    if (sGui1 == pGUI || pForzado)
                    {
                        if (pGUI == "")
                        {
                            if (pForzado)
                            {
                                File.Delete(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat");
                                _archivocambiosrevisionpendientes.Ds = null;
                                Consola.WriteLine("Se ha eliminado el registro de cambios pendientes revision forzadamente");
                            }
                        }
                        else
                        {
                            File.Delete(strRutaArchivos + "DataChangesPending" + _idarchivorevision + pIdTecnico + ".dat");
                            _archivocambiosrevisionpendientes.Ds = null;
                            if (pForzado)
                            {
                                Consola.WriteLine("Se ha eliminado el registro de cambios pendientes revision forzadamente");
                            }
                        }

                    }
                }
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Writes the open revision's repository Data&lt;revision id&gt;.dat and its -bak copy, while
    /// PermitirGuardar is true or forzar_guardado is set. It writes only when the set has no
    /// pending changes; otherwise nothing is written and true is returned. Before writing, the
    /// header on disk is compared with the one in memory and a mismatch throws, so one revision's
    /// file is never overwritten with another's data. solobackup writes only the -bak copy.
    /// </summary>
    public static bool GuardarArchivoDatRevision(bool solobackup = false, DataSet pDatosEnviados = null, bool forzar_guardado = false)
    {
        try
        {
            bool ok = true;
            Datos.Global.StopClock("Inicia guardar fichero de repositorio de revision", true);


            if (Data.DataService.PermitirGuardar || forzar_guardado)
            {
                if (_archivodatrevision != null)
                {
                    if (_archivodatrevision.Ds != null)
                    {
                        // The id is read once, before the lock, and used for both file names,
                        // while the checks inside read _idarchivorevision again.
                        String sIdArchivoRevision = _idarchivorevision;
                        lock (LOCK)
                        {
                            _archivodatrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                            Data.DataService.oListFilas.Clear();
                            if (!_archivodatrevision.Ds.HasChanges())
                            {

                                if (_archivodatrevision.Ds.EnforceConstraints)
                                {
                                    _archivodatrevision.Ds.EnforceConstraints = false;
                                }

                                // The repository object remembers the id it was last saved under;
                                // a different one means it belongs to another revision.
                                if (_archivodatrevision.IdArchivoRevision != null && _archivodatrevision.IdArchivoRevision != "" && _archivodatrevision.IdArchivoRevision != _idarchivorevision)
                                {
                                    throw new Exception("No es posible guardar los datos. Cierre la revision y vuelva abrirla e intente nuevamente");
                                }

                                System.IO.Stream memoryTributary = new MemoryTributary();


                                try
                                {
                                    try
                                    {

                                    // Header check: the first CabeceraRevision row on disk and in
                                    // memory must agree on zone, centre, periodicity and planned
                                    // date, or ok turns false and the save is refused. Errors
                                    // while checking are only logged and leave ok true.
                                    if (File.Exists(strRutaArchivos + "Data" + _idarchivorevision + ".dat"))
                                    {
                                        FileStream archivoPrincipalDat;
                                        archivoPrincipalDat = new FileStream(strRutaArchivos + "Data" + _idarchivorevision + ".dat", FileMode.Open, FileAccess.Read);
                                        MemoryTributary memoryTributaryDisco = LeerArchivo(archivoPrincipalDat);


                                        DataSet ds_aux = null;
                                        ArchivoDatRevision archivoDatRevisionDisco = (ArchivoDatRevision)oSerializacion.Deserializar(memoryTributaryDisco, true);
                                        if (archivoDatRevisionDisco.DS_bytes != null)
                                        {
                                            ds_aux = AdoNetHelper.DeserializeDataSet(archivoDatRevisionDisco.DS_bytes);
                                            if (ds_aux != null)
                                            {
                                                if (ds_aux.Tables.Contains("CabeceraRevision"))
                                                {
                                                        DataTable CabeceraRevisionDS = ds_aux.Tables["CabeceraRevision"];
                                                        if (CabeceraRevisionDS.Rows.Count > 0)
                                                        {
                                                            DataRow DrCabeceraRevisionDS = CabeceraRevisionDS.Rows[0];
                                                            Int32 IdObjetoDS = (Int32)DrCabeceraRevisionDS["IdObjZona"];
                                                            Int32 IdObjetoCentroDS = (Int32)DrCabeceraRevisionDS["IdObjCentro"];
                                                            Int32 IdObjetoCPeriodicidad = (Int32)DrCabeceraRevisionDS["IdObjPeriodicidad"];
                                                            String sFechaPrevistaDS = (String)DrCabeceraRevisionDS["FechaPrevista"];

                                                            if (_archivodatrevision.Ds.Tables.Contains("CabeceraRevision"))
                                                            {
                                                                DataTable CabeceraRevisionMem = _archivodatrevision.Ds.Tables["CabeceraRevision"];
                                                                if (CabeceraRevisionMem.Rows.Count > 0)
                                                                {
                                                                    DataRow DrCabeceraRevisionMem = CabeceraRevisionMem.Rows[0];
                                                                    Int32 IdObjetoMem = (Int32)DrCabeceraRevisionMem["IdObjZona"];
                                                                    Int32 IdObjetoCentroMem = (Int32)DrCabeceraRevisionMem["IdObjCentro"];
                                                                    Int32 IdObjetoPeridicidadMem = (Int32)DrCabeceraRevisionMem["IdObjPeriodicidad"];
                                                                    String sFechaPrevistaMem = (String)DrCabeceraRevisionMem["FechaPrevista"];

                                                                    if ((IdObjetoDS != IdObjetoMem) || (IdObjetoCentroDS != IdObjetoCentroMem) || (IdObjetoCPeriodicidad != IdObjetoPeridicidadMem) || (sFechaPrevistaDS != sFechaPrevistaMem))
                                                                    {
                                                                        ok = false;
                                                                    }
                                                                }

                                                            }


                                                        }
                                                    }
                                            }
                                        }
                                    }
                                }
                                catch (Exception EX1)
                                {
                                    Datos.Consola.WriteLine("Error al verificar datasource revision " + EX1.Message);
                                }

                                finally
                                {
                                    Datos.Global.StopClock("Fin realizar verificación de datasource de revision para asegurar que es correcto", true);
                                }
                                if (ok)
                                {
                                    // The DataSet is flattened to bytes and wrapped in a fresh
                                    // ArchivoDatRevision with Ds null and the flags copied, so the
                                    // serializer stores only the bytes and the live object keeps
                                    // its set.
                                    byte[] dataSetBytes = AdoNetHelper.SerializeDataSet(_archivodatrevision.Ds);
                                    Datos.Global.StopClock("Fin serializar el dataset de repositorio de zona de revision", true);
                                    _archivodatrevision.IdArchivoRevision = _idarchivorevision;
                                    ArchivoDatRevision oArchivoDatRevision = new ArchivoDatRevision();
                                    oArchivoDatRevision.IdArchivoRevision = _idarchivorevision;
                                    oArchivoDatRevision.Ds = null;
                                    oArchivoDatRevision.DS_bytes = dataSetBytes;
                                    oArchivoDatRevision.Cargado = _archivodatrevision.Cargado;
                                    oArchivoDatRevision.Codigo = _archivodatrevision.Codigo;
                                    oArchivoDatRevision.Guardado = _archivodatrevision.Guardado;
                                    oArchivoDatRevision.IdLogCambios = _archivodatrevision.IdLogCambios;
                                    oArchivoDatRevision.Cerrada = _archivodatrevision.Cerrada;

                                    oSerializacion.Serializar(oArchivoDatRevision, ref memoryTributary, true);

                                    Datos.Global.StopClock("Fin serializar el objeto ArchivoDatRevision para poder almacenar el fichero de repositorio de zona", true);
                                    // Reading the stream back checks that it deserializes; a
                                    // failure lands in the catch below, which serializes the live
                                    // object instead, with DS_bytes null.
                                    ArchivoDatRevision result = (ArchivoDatRevision)oSerializacion.Deserializar(memoryTributary, true);
                                }
                            }

                                catch (Exception ex)
                                {
                                    _archivodatrevision.DS_bytes = null;
                                    oSerializacion.Serializar(_archivodatrevision, ref memoryTributary, true);
                                }
                                if (ok) {
                                    byte[] serializeResult = oSerializacion.ConvertirStreamABinario(memoryTributary);
                                    memoryTributary.Flush();
                                    memoryTributary.Close();
                                    memoryTributary = null;

                                    // The write retry counter is reset here, so this save's writes
                                    // start with three retries available.
                                    _intentosEscritura = 0;
                                    if (!solobackup)
                                    {
                                        EscribirArchivo(serializeResult, strRutaArchivos + "Data" + sIdArchivoRevision + ".dat");
                                        Datos.Global.StopClock("Fin escribir en disco el fichero Data" + sIdArchivoRevision + ".dat", true);
                                    }

                                    _archivodatrevision.Guardado = true;

                                    if (!_archivodatrevision.Ds.EnforceConstraints)
                                    {
                                        _archivodatrevision.Ds.EnforceConstraints = true;
                                    }

                                    try
                                    {
                                        // The -bak write and the cache removal share one try: if
                                        // the -bak write fails, the cache entry for the id is kept
                                        // and the error ignored.
                                        EscribirArchivo(serializeResult, strRutaArchivos + "Data" + sIdArchivoRevision + "-bak.dat");
                                        Datos.Global.StopClock("Fin escribir en disco el fichero backup Data" + sIdArchivoRevision + "-bak.dat", true);
                                        String idArchivoRevision = IDArchivoRevision;
                                        if (dicArchivosRevision.ContainsKey(idArchivoRevision))
                                        {
                                            dicArchivosRevision.Remove(idArchivoRevision);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            
                               else
                                {
                                    throw new Exception("No se pudo guardar el fichero de revision - datos de servidor incorrectos para este datasource");
                                }
                            }


                        }
                        return true;



                    }

                    return false;
                }

                return false;
            }
            else { return false; }
        }
        catch (Exception ex)
        {
            _archivodatrevision.Guardado = false;

            throw ex;
        }
    }

    /// <summary>
    /// Returns the cached config table, loading it on first use: with an empty url
    /// GuardarArchivoConfig only reads config.xml and its schema, and the other arguments go
    /// unused. With no config file the cache stays null and null is returned.
    /// </summary>
    public static DataTable GetConfig(String empresa)
    {
        try
        {
            if (oConfig == null)
            {

                GuardarArchivoConfig("", 5, empresa, 1, 1, 1, 1, 0);

            }

            return oConfig;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Creates or updates config.xml and configesquema.xml with one row of settings when url is a
    /// real address (neither empty nor the fixed placeholder); otherwise it only loads an existing
    /// file, returning false when there is none. Updating adds any settings columns the stored file
    /// lacks. On an error the fallback writes a new table with url, empresa, autosincro,
    /// sincro_salir_revision and seguimiento_automatico only, returning false if that fails too.
    /// </summary>
    public static bool GuardarArchivoConfig(string url, int autosincro, string empresa, Byte sincro_salir_revision, Byte sincro_auto_login, Byte seguimiento_automatico, Byte preguntar_seguimiento, byte mostrar_recogidas_vinculada_revision)
    {
        try
        {
            if (url != "" && url != "http://0.0.0.0/")
            {
                if (!File.Exists(strRutaArchivos + "/config.xml"))
                {
                    oConfig = new System.Data.DataTable();
                    oConfig.TableName = "config";
                    oConfig.Columns.Add("url", typeof(string));
                    oConfig.Columns.Add("empresa", typeof(string));
                    oConfig.Columns.Add("autosincro", typeof(int));
                    oConfig.Columns.Add("sincro_salir_revision", typeof(Byte));
                    oConfig.Columns.Add("sincro_auto_login", typeof(Byte));
                    oConfig.Columns.Add("seguimiento_automatico", typeof(Byte));
                    oConfig.Columns.Add("preguntar_seguimiento", typeof(Byte));
                    oConfig.Columns.Add("mostrar_recogidas_vinculadas_revision", typeof(Byte));
                    DataRow dr = oConfig.NewRow();
                    dr["url"] = url;
                    dr["autosincro"] = autosincro;
                    dr["empresa"] = empresa;
                    dr["sincro_salir_revision"] = sincro_salir_revision;
                    dr["sincro_auto_login"] = sincro_auto_login;
                    dr["seguimiento_automatico"] = seguimiento_automatico;
                    dr["preguntar_seguimiento"] = preguntar_seguimiento;
                    dr["mostrar_recogidas_vinculadas_revision"] = mostrar_recogidas_vinculada_revision;
                    oConfig.Rows.Add(dr);
                    oConfig.WriteXmlSchema(strRutaArchivos + "/configesquema.xml");

                    oConfig.WriteXml(strRutaArchivos + "/config.xml");
                    return true;
                }
                else
                {
                    oConfig = new DataTable();
                    oConfig.ReadXmlSchema(strRutaArchivos + "/configesquema.xml");
                    oConfig.ReadXml(strRutaArchivos + "/config.xml");
                    if ((url != ""))
                    {
                        oConfig.Rows[0]["url"] = url;
                        oConfig.Rows[0]["autosincro"] = autosincro;
                        oConfig.Rows[0]["empresa"] = empresa;
                        // A stored file may lack these columns; adding them lets the assignments
                        // below succeed.
                        if (!oConfig.Columns.Contains("sincro_salir_revision"))
                        {
                            oConfig.Columns.Add("sincro_salir_revision", typeof(Byte));
                        }
                        if (!oConfig.Columns.Contains("sincro_auto_login"))
                        {
                            oConfig.Columns.Add("sincro_auto_login", typeof(Byte));
                        }
                        if (!oConfig.Columns.Contains("seguimiento_automatico"))
                        {
                            oConfig.Columns.Add("seguimiento_automatico", typeof(Byte));
                        }
                        if (!oConfig.Columns.Contains("preguntar_seguimiento"))
                        {
                            oConfig.Columns.Add("preguntar_seguimiento", typeof(Byte));
                        }
                        if (!oConfig.Columns.Contains("mostrar_recogidas_vinculadas_revision"))
                        {
                            oConfig.Columns.Add("mostrar_recogidas_vinculadas_revision", typeof(Byte));
                        }
                        oConfig.Rows[0]["sincro_salir_revision"] = sincro_salir_revision;
                        oConfig.Rows[0]["sincro_auto_login"] = sincro_auto_login;
                        oConfig.Rows[0]["seguimiento_automatico"] = seguimiento_automatico;
                        oConfig.Rows[0]["preguntar_seguimiento"] = preguntar_seguimiento;
                        oConfig.Rows[0]["mostrar_recogidas_vinculadas_revision"] = mostrar_recogidas_vinculada_revision;
                    }
                    oConfig.WriteXmlSchema(strRutaArchivos + "/configesquema.xml");
                    oConfig.WriteXml(strRutaArchivos + "/config.xml");
                    return true;
                }


            }
            else
            {
                if (File.Exists(strRutaArchivos + "/config.xml"))
                {
                    oConfig = new DataTable();
                    oConfig.ReadXmlSchema(strRutaArchivos + "/configesquema.xml");
                    oConfig.ReadXml(strRutaArchivos + "/config.xml");

                    return true;
                }

            }
            return false;
        }
        catch (Exception ex)
        {
            try
            {
                Consola.WriteLine("Error al guardar el archivo de configuración: " + ex.ToString());
                oConfig = new System.Data.DataTable();
                oConfig.TableName = "config";
                oConfig.Columns.Add("url", typeof(string));
                oConfig.Columns.Add("empresa", typeof(string));
                oConfig.Columns.Add("autosincro", typeof(int));
                oConfig.Columns.Add("sincro_salir_revision", typeof(Byte));
                oConfig.Columns.Add("seguimiento_automatico", typeof(Byte));

                DataRow dr = oConfig.NewRow();
                dr["url"] = url;
                dr["autosincro"] = autosincro;
                dr["empresa"] = empresa;
                dr["sincro_salir_revision"] = sincro_salir_revision;
                dr["seguimiento_automatico"] = seguimiento_automatico;
                oConfig.Rows.Add(dr);
                oConfig.WriteXmlSchema(strRutaArchivos + "/configesquema.xml");
                oConfig.WriteXml(strRutaArchivos + "/config.xml");
                return true;
            }
            catch (Exception EX1)
            {
                return false;
            }

        }
    }

    /// <summary>
    /// Sets one byte setting on the first config row, adding the column as byte when it is missing,
    /// and rewrites schema and data. Returns false when config.xml doesn't exist or on any error.
    /// </summary>
    public static bool GuardarArchivoConfigValor(string columna, byte valor)
    {
        try
        {
            if (File.Exists(strRutaArchivos + "/config.xml"))
            {
                oConfig = new DataTable();
                oConfig.ReadXmlSchema(strRutaArchivos + "/configesquema.xml");
                oConfig.ReadXml(strRutaArchivos + "/config.xml");
                if (!oConfig.Columns.Contains(columna))
                {
                    oConfig.Columns.Add(columna, typeof(byte));
                }

                oConfig.Rows[0][columna] = valor;
                oConfig.WriteXmlSchema(strRutaArchivos + "/configesquema.xml");
                oConfig.WriteXml(strRutaArchivos + "/config.xml");
                return true;
            }
            else
            {
                Consola.WriteLine("No se encontro el archivo de configuracion");
                return false;
            }

        }
        catch (Exception ex1)
        {
            try
            {
                Consola.WriteLine("Error al guardar un valor en el archivo de configuracion: " + ex1.ToString());
                return false;
            }
            catch (Exception EX1)
            {
                return false;
            }

        }
    }

    public static bool ExisteArchivoConfig()
    {
        try
        {
            return File.Exists(strRutaArchivos + "/config.xml");
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes both files of the downloaded-equipment list; errors are logged, not thrown.
    /// </summary>
    public static void EliminarArchivoEquiposDescargados()
    {
        try
        {
            if (File.Exists(strRutaArchivos + "/equiposdescargados.xml"))
            {
                File.Delete(strRutaArchivos + "/equiposdescargados.xml");
            }
            if (File.Exists(strRutaArchivos + "/equiposdescargadosesquema.xml"))
            {
                File.Delete(strRutaArchivos + "/equiposdescargadosesquema.xml");
            }
        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al eliminar el archivo de equipos descargados: " + ex.ToString());
        }

    }

    /// <summary>
    /// Records that equipment of a zone and centre was downloaded: creates the list on first use,
    /// otherwise adds the pair only when it's not there yet, so each pair appears once. The files
    /// are rewritten only when a row is added; errors are logged.
    /// </summary>
    public static void GuardarArchivoBanderaEquipos(int idZona, int idCentro)
    {
        try
        {
            if (!File.Exists(strRutaArchivos + "/equiposdescargados.xml"))
            {
                oEquipos = new System.Data.DataTable();
                oEquipos.TableName = "equipos";
                oEquipos.Columns.Add("idZona", typeof(int));
                oEquipos.Columns.Add("idCentro", typeof(int));
                DataRow dr = oEquipos.NewRow();
                dr["idZona"] = idZona;
                dr["idCentro"] = idCentro;
                oEquipos.Rows.Add(dr);
                oEquipos.WriteXmlSchema(strRutaArchivos + "/equiposdescargadosesquema.xml");
                oEquipos.WriteXml(strRutaArchivos + "/equiposdescargados.xml");
            }
            else
            {
                oEquipos = new DataTable();
                oEquipos.ReadXmlSchema(strRutaArchivos + "/equiposdescargadosesquema.xml");
                oEquipos.ReadXml(strRutaArchivos + "/equiposdescargados.xml");
                // The filter is built from two ints, so the expression is always a plain numeric
                // comparison.
                DataRow[] oRows = oEquipos.Select("idZona=" + idZona + " AND idCentro=" + idCentro);
                if (oRows.Length == 0)
                {
                    DataRow dr = oEquipos.NewRow();
                    dr["idZona"] = idZona;
                    dr["idCentro"] = idCentro;
                    oEquipos.Rows.Add(dr);
                    oEquipos.WriteXmlSchema(strRutaArchivos + "/equiposdescargadosesquema.xml");
                    oEquipos.WriteXml(strRutaArchivos + "/equiposdescargados.xml");
                }
            }

        }
        catch (Exception EX)
        {
            Consola.WriteLine("Error al guardar el archivo de equipos: " + EX.ToString());
        }
    }

    /// <summary>
    /// True when the list holds the given zone and centre pair; false with no list or on error.
    /// </summary>
    public static bool ExisteBanderaEquipos(int idZona, int idCentro)
    {
        try
        {
            if (File.Exists(strRutaArchivos + "/equiposdescargados.xml"))
            {
                oEquipos = new DataTable();
                oEquipos.ReadXmlSchema(strRutaArchivos + "/equiposdescargadosesquema.xml");
                oEquipos.ReadXml(strRutaArchivos + "/equiposdescargados.xml");
                DataRow[] oRows = oEquipos.Select("idZona=" + idZona + " AND idCentro=" + idCentro);
                if (oRows.Length > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al guardar el archivo de equipos: " + ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Keeps a template of a revision's structure: the schema is written once, and the data file
    /// holds a copy of the set with the per-revision tables emptied, so only the other tables' rows
    /// stay. The id joins centre, periodicity, date and code with "/" removed and has no zone, so
    /// all zones of a revision share one template. When a schema exists and Equipamiento column
    /// counts differ, the stored schema's extra columns are added to pDataSetRevision itself; the
    /// stored schema isn't rewritten.
    /// </summary>
    public static void GuardarArchivoModeloRevision(DataSet pDataSetRevision, int idZona, String strFecha, int idCentro, int idPeriodicidad, string codigo_revision)
    {
        try
        {
            String idCompleto = idCentro.ToString() + idPeriodicidad.ToString() + strFecha.Replace("/", "") + codigo_revision.Replace("/", "");
            if (!File.Exists(strRutaArchivos + "/modelorevision" + idCompleto + "_esquema.xml"))
            {
                pDataSetRevision.WriteXmlSchema(strRutaArchivos + "/modelorevision" + idCompleto + "_esquema.xml");
            }
            else
            {
                DataSet ds1 = new DataSet();
                ds1.ReadXmlSchema(strRutaArchivos + "/modelorevision" + idCompleto + "_esquema.xml");
                DataTable dtOriginal = ds1.Tables["Equipamiento"];
                DataTable dtNuevo = pDataSetRevision.Tables["Equipamiento"];
                if (dtOriginal.Columns.Count != dtNuevo.Columns.Count)
                {
                    foreach (DataColumn column in dtOriginal.Columns)
                    {
                        if (!dtNuevo.Columns.Contains(column.ColumnName))
                        {
                            dtNuevo.Columns.Add(column.ColumnName, column.DataType);
                        }
                    }
                }
            }
            if (!File.Exists(strRutaArchivos + "/modelorevision" + idCompleto + ".xml"))
            {
                DataSet dsDatosVacios = pDataSetRevision.Copy();
                // All nine tables must exist in the set; a missing one makes the indexer return
                // null, and the resulting error is rethrown to the caller.
                dsDatosVacios.Tables["ProgRevisionEq"].Rows.Clear();
                dsDatosVacios.Tables["Revision"].Rows.Clear();
                dsDatosVacios.Tables["ResultadoRevision"].Rows.Clear();
                dsDatosVacios.Tables["Equipamiento"].Rows.Clear();
                dsDatosVacios.Tables["EquipamientoRetirado"].Rows.Clear();
                dsDatosVacios.Tables["EquipamientoRevisar"].Rows.Clear();
                dsDatosVacios.Tables["ObservacionRevisionTecnico"].Rows.Clear();
                dsDatosVacios.Tables["ObservacionRevisionCliente"].Rows.Clear();
                dsDatosVacios.Tables["CapturaRevision"].Rows.Clear();
                dsDatosVacios.WriteXml(strRutaArchivos + "/modelorevision" + idCompleto + ".xml");
            }
        }
        catch (Exception ex) { throw ex; }
    }

    /// <summary>
    /// Rebuilds the template written by GuardarArchivoModeloRevision; it needs both the schema and
    /// the data file and returns null if either is missing. The id is built the same way, so idZona
    /// plays no part.
    /// </summary>
    public static DataSet GetDataSetRevisionVacio(int idCentro, int idPeriodicidad, String strFecha, int idZona, string codigo_revision)
    {
        try
        {
            String idCompleto = idCentro.ToString() + idPeriodicidad.ToString() + strFecha.Replace("/", "") + codigo_revision.Replace("/", "");

            if (File.Exists(strRutaArchivos + "/modelorevision" + idCompleto + "_esquema.xml"))
            {
                if (File.Exists(strRutaArchivos + "/modelorevision" + idCompleto + ".xml"))
                {
                    DataSet ds = new DataSet();
                    ds.ReadXmlSchema(strRutaArchivos + "/modelorevision" + idCompleto + "_esquema.xml");
                    ds.ReadXml(strRutaArchivos + "/modelorevision" + idCompleto + ".xml");
                    return ds;
                }
                else { return null; }
            }
            else { return null; }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Writes the general repository Data&lt;user&gt;.dat and its -bak copy, while PermitirGuardar
    /// is true or forzar is set. Pending changes go through Commit, EquipamientoGeneral is
    /// null-filled with filled rows accepted, and the set is flattened and wrapped; then the main
    /// file, the -bak copy and the data version are written. solobackup skips the main file and
    /// no_backup the -bak copy. Without solobackup, a missing user key throws ERROR_APP_PROCESS
    /// before anything is written.
    /// </summary>
    public static bool GuardarArchivoDat(bool solobackup = false, bool forzar = false, bool no_backup = false)
    {
        try
        {
            if (Data.DataService.PermitirGuardar || forzar)
            {
                if (_archivodat != null)
                {
                    if (_archivodat.Ds != null)
                    {
                        String idtecnico = "";
                        if (!String.IsNullOrEmpty(_idtecnico))
                        {
                            idtecnico = _idtecnico.ToLower();
                        }
                        else
                        {
                            // An empty key is filled from _idtecnicoAux; if that is empty too, the
                            // stored login is tried before the main file is written.
                            _idtecnico = _idtecnicoAux;
                            idtecnico = _idtecnico.ToLower();
                        }


                        lock (LOCK)
                        {

                            _archivodat.Ds.RemotingFormat = SerializationFormat.Binary;
                            if (_archivodat.Ds.HasChanges())
                            {
                                _archivodat.Commit(null);
                                Datos.Global.StopClock("Fin Commit()", true);
                            }
                            if (_archivodat.Ds.EnforceConstraints)
                            {
                                _archivodat.Ds.EnforceConstraints = false;
                            }

                            try
                            {
                                 
                                if (_archivodat.Ds.Tables.Contains("EquipamientoGeneral")) {
                                    // ComprobarNulosTabla returns the table it was given, so the
                                    // Remove and Add only move it to the end of the Tables
                                    // collection; an error here, such as a relation that blocks
                                    // the removal, is ignored.
                                    DataTable oDtEquipos = ComprobarNulosTabla(_archivodat.Ds.Tables["EquipamientoGeneral"], true, false);
                                        if (oDtEquipos != null)
                                        {
                                            _archivodat.Ds.Tables.Remove("EquipamientoGeneral");
                                            _archivodat.Ds.Tables.Add(oDtEquipos);
                                        }
                                }

                            }
                            catch (Exception ex1)
                            {
                            }


                            System.IO.Stream memoryTributary = new MemoryTributary();
                                
                            try
                            {

                                byte[] dataSetBytes = AdoNetHelper.SerializeDataSet(_archivodat.Ds);
                                Datos.Global.StopClock("Fin serializar dataset de repositorio general", true);
                                ArchivoDat oArchivoData = new ArchivoDat();
                                oArchivoData.Ds = null;
                                oArchivoData.DS_bytes = dataSetBytes;
                                oArchivoData.Cargado = _archivodat.Cargado;
                                oArchivoData.Codigo = _archivodat.Codigo;
                                oArchivoData.Guardado = _archivodat.Guardado;
                                oArchivoData.IdLogCambios = _archivodat.IdLogCambios;
                                oSerializacion.Serializar(oArchivoData, ref memoryTributary, true);
                                Datos.Global.StopClock("Fin serializar en binario el objeto ArchivoDat para poder guardar en disco", true);
                            }
                            catch (Exception ex)
                            {
                                // If flattening fails, the live object is serialized with DS_bytes
                                // null, which the loaders handle by taking the deserialized object
                                // whole.
                                _archivodat.DS_bytes = null;
                                oSerializacion.Serializar(_archivodat, ref memoryTributary, true);
                            }
                            byte[] serializeResult = oSerializacion.ConvertirStreamABinario(memoryTributary);
                            memoryTributary.Flush();
                            memoryTributary.Close();
                            memoryTributary = null;

                            Datos.Global.StopClock("Fin convertir stream a binario para almacenar datos", true);
                            _intentosEscritura = 0;

                            if (!solobackup)
                            {
                                try
                                {
                                    if (String.IsNullOrEmpty(_idtecnico))
                                    {
                                        DataRow oLogin = GetCurrenLogin();
                                        if (oLogin != null)
                                        {
                                            int idTecnico = (int)oLogin["idTecnico"];
                                            string sUsuario = (string)oLogin["usuario"];
                                            _idtecnico = sUsuario;
                                            idtecnico = _idtecnico;
                                        }
                                    }
                                }
                                catch (Exception EX1)
                                {
                                }

                                if (!String.IsNullOrEmpty(idtecnico))
                                {
                                    EscribirArchivo(serializeResult, strRutaArchivos + "Data" + idtecnico + ".dat");
                                    Datos.Global.StopClock("Fin escribir el fichero backup Data" + idtecnico + ".dat en disco", true);
                                }
                                else
                                {
                                    try
                                    {
                                        if (!_archivodat.Ds.EnforceConstraints) _archivodat.Ds.EnforceConstraints = true;
                                    }
                                    catch (Exception) { }
                                    Consola.WriteLine("No se pudieron guardar los cambios por problema con la ejecución de la App. Reinicie la misma y verifique los ultimos datos guardados");
                                    throw new Exception("ERROR_APP_PROCESS");
                                }
                            }


                            _archivodat.Guardado = true;
                            if (!_archivodat.Ds.EnforceConstraints)
                            {
                                _archivodat.Ds.EnforceConstraints = true;
                            }
                            try
                            {
                                if (!no_backup)
                                {
                                    // The -bak name uses the local idtecnico; failures are logged,
                                    // not thrown.
                                    EscribirArchivo(serializeResult, strRutaArchivos + "Data" + idtecnico + "-bak.dat");
                                    Datos.Global.StopClock("Fin escribir el fichero Data" + idtecnico + "-bak.dat en disco", true);
                                }

                            }
                            catch (Exception EX)
                            {
                                Consola.WriteLine("Error al guardar el archivo de backup principal: " + EX.ToString());
                            }
                            // The data version file is rewritten after every successful general
                            // save.
                            GuardarVersionDatos();
                        }
                        return true;

                    }

                    return false;
                }

                return false;
            }
            else { return false; }
        }
        catch (Exception ex)
        {
            _archivodat.Guardado = false;
            Consola.WriteLine("Error al guardar el archivo principal: " + ex.ToString());
            throw ex;
        }
    }

    public static void Open()

    {
        // Marks the general repository as loaded and saved without reading anything.
        _archivodat.Cargado = true;
        _archivodat.Guardado = true;
    }

    /// <summary>
    /// Loads a revision repository, Data&lt;id&gt;.dat or its -bak copy, into _archivodatrevision,
    /// caches the set under the open revision id, loads and merges its change file, and by default
    /// fills the shared lookup dictionaries. A missing file returns false. IOExceptions follow the
    /// nested-retry-then-backup pattern and, after a backup load, rewrite the -bak copy; an
    /// OutOfMemoryException empties the cache before rethrowing; other errors rethrow.
    /// </summary>
    public static bool CargarArchivoDatRevision(string idarchivo = "", bool backup = false, string error = "", bool pCargarDiccionarios = true)
    {
        try
        {
            Datos.Global.StopClock("Inicia lectura y deserializado de fichero  de zona", true);
            string archivoprincipal = "";
            if (idarchivo == "")
            {
                if (!backup)
                {
                    archivoprincipal = "Data" + _idarchivorevision + ".dat";
                }
                else
                {
                    archivoprincipal = "Data" + _idarchivorevision + "-bak.dat";
                }
            }
            else
            {
                if (!backup)
                {
                    archivoprincipal = "Data" + idarchivo + ".dat";
                }
                else
                {
                    archivoprincipal = "Data" + idarchivo + "-bak.dat";
                }
            }

            if (File.Exists(strRutaArchivos + archivoprincipal))
            {
                Consola.WriteLine("Se encontro para cargar el fichero de zona: " + archivoprincipal);
                using (FileStream archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.Read))
                {
                    Consola.WriteLine("Leyendo fichero de zona: " + archivoprincipal);
                    using (MemoryTributary memoryTributary = LeerArchivo(archivoPrincipalDat))

                    {
                        Consola.WriteLine("Deserializando fichero: " + archivoprincipal);
                        var result = (ArchivoDatRevision)oSerializacion.Deserializar(memoryTributary, true);
                        Datos.Global.StopClock("Fin deserializado de fichero de zona", true);
                        // Wrappers with DS_bytes have their set rebuilt and only the flags copied;
                        // a wrapper without bytes is taken whole and replaces _archivodatrevision.
                        if (result.DS_bytes != null)
                        {
                            Consola.WriteLine("Deserializacion inicial correcta. Deserializando dataset: " + archivoprincipal);
                            _archivodatrevision.Ds = AdoNetHelper.DeserializeDataSet(result.DS_bytes);
                            Datos.Global.StopClock("Fin deserializado de dataset de zona", true);
                            Consola.WriteLine("Deserializacion de dataset correcta: " + archivoprincipal);
                            _archivodatrevision.Cargado = result.Cargado;
                            _archivodatrevision.IdLogCambios = result.IdLogCambios;
                            _archivodatrevision.Guardado = result.Guardado;
                            _archivodatrevision.Codigo = result.Codigo;
                            _archivodatrevision.Cerrada = result.Cerrada;
                        }
                        else
                        {
                            _archivodatrevision = result;
                        }


                        result = null;
                        _archivodatrevision.Ds.RemotingFormat = SerializationFormat.Binary;
                        _archivodatrevision.Ds.EnforceConstraints = true;
                        _archivodatrevision.Cargado = true;
                        _archivodatrevision.Guardado = true;
                        Consola.WriteLine("Liberando memoria para: " + archivoprincipal);
                        memoryTributary.Flush();
                        memoryTributary.Close();


                    }

                }
                // Remove before Add replaces any earlier entry for the id, since Add throws on a
                // duplicate key.
                dicArchivosRevision.Remove(_idarchivorevision);
                dicArchivosRevision.Add(_idarchivorevision, _archivodatrevision.Ds);
                Consola.WriteLine("Cargando fichero de cambios de zona de revision: " + archivoprincipal);

                // The change file is always merged here; a false result from it is not checked.
                CargarArchivoCambiosRevision(idarchivo, false, "", true);
                Datos.Global.StopClock("Fin cargar cambios de repostirio de zona", true);
                if (pCargarDiccionarios)
                {
                    Consola.WriteLine("Cargando diccionarios para fichero de zona de revision: " + archivoprincipal);
                    CargarDiccionarios(_archivodatrevision.Ds);
                }

                _intentosLectura = 0;
                return true;
            }
            else
            {
                Consola.WriteLine("No se encontro para cargar  el fichero de zona: " + archivoprincipal);
                return false;
            }
        }
        catch (IOException ex)
        {
            _intentosLectura++;
            if (_intentosLectura <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar el archivo de revision: " + ex.ToString());
                CargarArchivoDatRevision(idarchivo, false, error);
                _intentosLectura = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLectura = 0;
                    cargando_backup = true;
                    CargarArchivoDatRevision(idarchivo, true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo de revision: " + ex.ToString());
                    // After recovering from the -bak file, that copy is rewritten with solobackup;
                    // the write obeys PermitirGuardar.
                    GuardarArchivoDatRevision(true, null,false);
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo de revision de backup: " + ex.ToString());
                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (OutOfMemoryException ex)
        {
            // Clearing the cache drops the references to other zones' DataSets so GC.Collect can
            // reclaim them before the error is rethrown.
            if (dicArchivosRevision != null)
            {

                dicArchivosRevision.Clear();
                System.GC.Collect();
            }
            Consola.WriteLine("Error al cargar archivo de revision: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }
        catch (Exception ex)
        {

            Consola.WriteLine("Error al cargar archivo de revision: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }
        finally
        {
            Datos.Global.StopClock("Fin lectura y deserializado de fichero de zona", true);
        }
    }

    /// <summary>
    /// Loads a revision repository into a new object and caches it under idarchivo, or the open id
    /// when empty, without touching _archivodatrevision or the lookup dictionaries. The cache
    /// update locks the dictionary itself, since loads for several zones can run at once. Missing
    /// files, IOExceptions and memory errors are handled as in CargarArchivoDatRevision.
    /// </summary>
    public static bool CargarArchivoDatRevisionParalell(string idarchivo = "", bool backup = false, string error = "")
    {
        try
        {
            string archivoprincipal = "";
            if (idarchivo == "")
            {
                if (!backup)
                {
                    archivoprincipal = "Data" + _idarchivorevision + ".dat";
                }
                else
                {
                    archivoprincipal = "Data" + _idarchivorevision + "-bak.dat";
                }
            }
            else
            {
                if (!backup)
                {
                    archivoprincipal = "Data" + idarchivo + ".dat";
                }
                else
                {
                    archivoprincipal = "Data" + idarchivo + "-bak.dat";
                }
            }

            if (File.Exists(strRutaArchivos + archivoprincipal))
            {
                ArchivoDatRevision oArchivoDatRevision = new ArchivoDatRevision();
                using (FileStream archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryTributary memoryTributary = LeerArchivo(archivoPrincipalDat))

                    {
                        var result = (ArchivoDatRevision)oSerializacion.Deserializar(memoryTributary, true);
                        if (result.DS_bytes != null)
                        {
                            oArchivoDatRevision.Ds = AdoNetHelper.DeserializeDataSet(result.DS_bytes);
                            oArchivoDatRevision.Cargado = result.Cargado;
                            oArchivoDatRevision.IdLogCambios = result.IdLogCambios;
                            oArchivoDatRevision.Guardado = result.Guardado;
                            oArchivoDatRevision.Codigo = result.Codigo;
                            oArchivoDatRevision.Cerrada = result.Cerrada;
                        }
                        else
                        {
                            oArchivoDatRevision = result;
                        }


                        result = null;
                        oArchivoDatRevision.Ds.RemotingFormat = SerializationFormat.Binary;
                        oArchivoDatRevision.Ds.EnforceConstraints = true;
                        oArchivoDatRevision.Cargado = true;
                        oArchivoDatRevision.Guardado = true;
                        memoryTributary.Flush();
                        memoryTributary.Close();


                    }

                }

                CargarArchivoCambiosRevisionParalell(ref oArchivoDatRevision, idarchivo, false, "", true);
                if (oArchivoDatRevision.Ds != null)
                {
                    lock (dicArchivosRevision)
                    {
                        // The key falls back to the open revision id when no idarchivo was passed,
                        // matching the file name chosen above.
                        string claveRevision = idarchivo == "" ? _idarchivorevision : idarchivo;
                        dicArchivosRevision.Remove(claveRevision);
                        dicArchivosRevision.Add(claveRevision, oArchivoDatRevision.Ds);
                    }

                }


                _intentosLectura = 0;
                return true;
            }
            else
            {
                Consola.WriteLine("No se encontro para cargar  el fichero de zona: " + archivoprincipal);
                return false;
            }
        }
        catch (IOException ex)
        {
            _intentosLectura++;
            if (_intentosLectura <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar el archivo de revision: " + ex.ToString());
                CargarArchivoDatRevisionParalell(idarchivo, false, error);
                _intentosLectura = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLectura = 0;
                    cargando_backup = true;
                    CargarArchivoDatRevisionParalell(idarchivo, true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo de revision: " + ex.ToString());
                    GuardarArchivoDatRevision(true, null, false);
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo de revision de backup: " + ex.ToString());
                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (OutOfMemoryException ex)
        {
            if (dicArchivosRevision != null)
            {

                dicArchivosRevision.Clear();
                System.GC.Collect();
            }
            Consola.WriteLine("Error al cargar archivo de revision: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }
        catch (Exception ex)
        {

            Consola.WriteLine("Error al cargar archivo de revision: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }
    }


    /// <summary>
    /// Loads the general repository Data&lt;user&gt;.dat, or its -bak copy, into _archivodat under
    /// LOCK, checks it for errors, enables constraints, then loads and merges the general changes
    /// file. With no user key after _idtecnicoAux and the stored login it throws ERROR_APP_PROCESS;
    /// a missing file returns false. IOExceptions retry and then fall back to -bak, after which the
    /// -bak copy is rewritten; OutOfMemoryException clears the revision cache; other errors mark
    /// the repository not loaded and rethrow.
    /// </summary>
    public static bool CargarArchivoDat(bool backup = false, string error = "")
    {
        bool bCambiosCargado = false;
        Datos.Global.StopClock("Inicia CargarArchivoDat()", true);
        String idtecnico = "";

        if (!String.IsNullOrEmpty(_idtecnico))
        {
            idtecnico = _idtecnico.ToLower();
        }
        else
        {
            _idtecnico = _idtecnicoAux;
            idtecnico = _idtecnico.ToLower();
        }
        try
        {

            try
            {
                if (String.IsNullOrEmpty(_idtecnico))
                {
                    // The stored login's usuario becomes the key; errors reading it are ignored
                    // and handled by the empty-key check below.
                    DataRow oLogin = GetCurrenLogin();
                    if (oLogin != null)
                    {
                        int idTecnico = (int)oLogin["idTecnico"];
                        string sUsuario = (string)oLogin["usuario"];
                        _idtecnico = sUsuario;
                        idtecnico = _idtecnico.ToLower();
                    }
                }
            }
            catch (Exception EX1)
            {

            }



            string archivoprincipal = "";
            if (!backup)
            {
                archivoprincipal = "Data" + idtecnico + ".dat";
            }
            else
            {
                archivoprincipal = "Data" + idtecnico + "-bak.dat";
            }
            Consola.WriteLine("Cargando " + archivoprincipal + "...");

            lock (LOCK)
            {

                if (!string.IsNullOrEmpty(_idtecnico))
                {
                    if (File.Exists(strRutaArchivos + archivoprincipal))
                    {
                        Consola.WriteLine("Se encontro el fichero general: " + archivoprincipal);
                        using (FileStream archivoPrincipalDat = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.Read))
                        {
                            Consola.WriteLine("Leyendo ficheor general: " + archivoprincipal);
                            using (MemoryTributary memoryTributary = LeerArchivo(archivoPrincipalDat))
                            {
                                Consola.WriteLine("Fichero general leido con exito: " + archivoprincipal);
                                Consola.WriteLine("Desarializando general...");

                                ArchivoDat _archivodat_tmp = (ArchivoDat)oSerializacion.Deserializar(memoryTributary, true);
                                Datos.Global.StopClock("Fin Deserializar repositorio general", true);
                                if (_archivodat_tmp.DS_bytes != null)
                                {
                                    Consola.WriteLine("Deserializando dataset general: " + archivoprincipal);
                                    _archivodat.Ds = AdoNetHelper.DeserializeDataSet(_archivodat_tmp.DS_bytes);
                                    Datos.Global.StopClock("Fin Deserializar dataset general", true);
                                    _archivodat.Cargado = _archivodat_tmp.Cargado;
                                    _archivodat.IdLogCambios = _archivodat_tmp.IdLogCambios;
                                    _archivodat.Guardado = _archivodat_tmp.Guardado;
                                    _archivodat.Codigo = _archivodat_tmp.Codigo;
                                    Consola.WriteLine("Desarializando general correcto");
                                }
                                else
                                {
                                    Consola.WriteLine("Desarializando general caso 2");
                                    _archivodat = _archivodat_tmp;
                                }
                                // Errors in the loaded set are repaired through CheckErrorsGeneral
                                // before constraints are enabled, so a set with flagged rows
                                // doesn't fail the load at that step.
                                _archivodat.Ds.RemotingFormat = SerializationFormat.Binary;
                                if (_archivodat.Ds.HasErrors)
                                {

                                    Consola.WriteLine("El fichero principal tiene errores, tratando de corregir: " + archivoprincipal);
                                    Data.DataService.CheckErrorsGeneral();
                                    Datos.Global.StopClock("Fin CheckErrorsGeneral()", true);
                                }

                                _archivodat.Ds.EnforceConstraints = true;
                                _archivodat.Cargado = true;
                                _archivodat.Guardado = true;
                                Consola.WriteLine("Liberando memoria fichero general: " + archivoprincipal);
                                memoryTributary.Flush();
                                memoryTributary.Close();

                            }

                        }
                        Datos.Global.StopClock("Fin lectura de fichero de respositorio general", true);
                        try
                        {
                            Consola.WriteLine("Cargando cambios generales: " + archivoprincipal);
                            // A failure loading the changes is only logged; the repository is
                            // still reported as loaded.
                            bCambiosCargado = CargarArchivoCambios(false, "", true);
                            Datos.Global.StopClock("Fin CargarArchivoCambios()", true);
                            if (bCambiosCargado)
                            {
                                Consola.WriteLine("Cambios cargandos exitosamente: " + archivoprincipal);
                            }

                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine("Error al abrir cambios general:" + ex.Message);
                        }


                        _intentosLectura = 0;
                        return true;
                    }
                    else
                    {
                        Consola.WriteLine("No esta creado aun el repositorio principal para el tecnico " + idtecnico);
                        return false;
                    }
                }
                else
                {
                    throw new Exception("ERROR_APP_PROCESS");
                }
            }
        }
        catch (OutOfMemoryException ex)
        {
            if (dicArchivosRevision != null)
            {

                dicArchivosRevision.Clear();
                System.GC.Collect();
            }
            Consola.WriteLine("Error al cargar archivo general: " + ex.ToString());
            Datos.Log.RegisterException(ex);
            _archivodat.Cargado = false;
            throw ex;
        }
        catch (IOException ex)
        {
            Datos.Log.RegisterException(ex);
            _intentosLectura++;
            if (_intentosLectura <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar archivo principal 1: " + ex.ToString());

                CargarArchivoDat(false, error);
                _intentosLectura = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLectura = 0;
                    cargando_backup = true;
                    CargarArchivoDat(true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo principal de backup: " + ex.ToString());
                    GuardarArchivoDat(true);
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo principal de backup: " + ex.ToString());

                    cargando_backup = false;
                    throw ex;
                }

            }


        }
        catch (System.Threading.ThreadAbortException ex)
        {
            Consola.WriteLine("Error ThreadAbortException: " + ex.ToString());

            return true;
        }
        catch (Exception ex)
        {

            Consola.WriteLine("Error al cargar archivo principal 2: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }

    }

    /// <summary>
    /// Async counterpart of CargarArchivoDat: deserializing the wrapper and the DataSet is awaited,
    /// but the file is read synchronously and no LOCK is taken. Its IOException retries call the
    /// synchronous CargarArchivoDat. ThreadAbortException and other errors are also recorded
    /// through Log.RegisterException.
    /// </summary>
    public static async Task<bool> CargarArchivoDatAsync(bool backup = false, string error = "")
    {
        bool bCambiosCargado = false;
        try
        {
            String idtecnico = "";

            if (!String.IsNullOrEmpty(_idtecnico))
            {
                idtecnico = _idtecnico.ToLower();
            }
            else
            {
                _idtecnico = _idtecnicoAux;
                idtecnico = _idtecnico.ToLower();
            }
            try
            {
                if (String.IsNullOrEmpty(_idtecnico))
                {
                    DataRow oLogin = GetCurrenLogin();
                    if (oLogin != null)
                    {
                        int idTecnico = (int)oLogin["idTecnico"];
                        string sUsuario = (string)oLogin["usuario"];
                        _idtecnico = sUsuario;
                        idtecnico = _idtecnico.ToLower();
                    }
                }
            }
            catch (Exception EX1)
            {

            }



            string archivoprincipal = "";
            if (!backup)
            {
                archivoprincipal = "Data" + idtecnico + ".dat";
            }
            else
            {
                archivoprincipal = "Data" + idtecnico + "-bak.dat";
            }
            Consola.WriteLine("Cargando " + archivoprincipal + "...");


            // This tests the lowercased local key, while the synchronous version tests _idtecnico.
            if (!string.IsNullOrEmpty(idtecnico))
            {
                if (File.Exists(strRutaArchivos + archivoprincipal))
                {
                    FileStream oStreamArchivoCliente = new FileStream(strRutaArchivos + archivoprincipal + error, FileMode.Open, FileAccess.Read);
                    var oMemory = LeerArchivo(oStreamArchivoCliente);
                    Consola.WriteLine("Desarializando general...");

                    ArchivoDat _archivodat_tmp = (ArchivoDat)await oSerializacion.DeserializarAsync(oMemory, true);
                    if (_archivodat_tmp.DS_bytes != null)
                    {
                        _archivodat.Ds = await AdoNetHelper.DeserializeDataSetAsync(_archivodat_tmp.DS_bytes);
                        _archivodat.Cargado = _archivodat_tmp.Cargado;
                        _archivodat.IdLogCambios = _archivodat_tmp.IdLogCambios;
                        _archivodat.Guardado = _archivodat_tmp.Guardado;
                        _archivodat.Codigo = _archivodat_tmp.Codigo;
                        Consola.WriteLine("Desarializando general correcto");
                    }
                    else
                    {
                        Consola.WriteLine("Desarializando general caso 2");
                        _archivodat = _archivodat_tmp;
                    }
                    _archivodat.Ds.RemotingFormat = SerializationFormat.Binary;
                    if (_archivodat.Ds.HasErrors)
                    {
                        Data.DataService.CheckErrorsGeneral();

                    }

                    _archivodat.Ds.EnforceConstraints = true;
                    _archivodat.Cargado = true;
                    _archivodat.Guardado = true;
                    oMemory.Flush();
                    oMemory.Close();
                    try
                    {
                        bCambiosCargado = CargarArchivoCambios(false, "", true);
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine("Error al abrir cambios general:" + ex.Message);

                    }


                    _intentosLectura = 0;
                    return true;
                }
                else
                {
                    Consola.WriteLine("No esta creado aun el repositorio principal para el tecnico " + idtecnico);
                    return false;
                }
            }
            else
            {
                throw new Exception("ERROR_APP_PROCESS");
            }
        }
        catch (IOException ex)
        {
            _intentosLectura++;
            if (_intentosLectura <= 3 && !cargando_backup)
            {
                Consola.WriteLine("Error al cargar archivo principal 1: " + ex.ToString());

                CargarArchivoDat(false, error);
                _intentosLectura = 0;

                return true;
            }
            else
            {
                if (!cargando_backup)
                {
                    _intentosLectura = 0;
                    cargando_backup = true;
                    CargarArchivoDat(true);
                    cargando_backup = false;
                    Consola.WriteLine("Se recupero el archivo principal de backup: " + ex.ToString());
                    GuardarArchivoDat(true);
                    return true;
                }
                else
                {
                    Consola.WriteLine("No se pudo recuperar el archivo principal de backup: " + ex.ToString());

                    cargando_backup = false;
                    throw ex;
                }

            }
        }
        catch (System.Threading.ThreadAbortException ex)
        {
            Datos.Log.RegisterException(ex);
            Consola.WriteLine("Error ThreadAbortException: " + ex.ToString());

            return true;
        }
        catch (Exception ex)
        {
            Datos.Log.RegisterException(ex);
            Consola.WriteLine("Error al cargar archivo principal 2: " + ex.ToString());
            _archivodat.Cargado = false;
            throw ex;
        }
        finally
        {
        }
    }

    #endregion

    #region MÉTODOS DE NOTIFICACIÓN

    /// <summary>
    /// Appends a notification with the next id to notifications.xml, creating the table with an
    /// Int32 primary key when no file exists. The next id is the highest stored id plus one, read
    /// from the default view sorted descending: stored ids 1, 2 and 5 give 6, and an empty table
    /// gives 1. Schema and data are rewritten on every call; errors are rethrown.
    /// </summary>
    public static bool GuardarNotificacion(string pTitle, string pBody, string pData)
    {
        bool result = false;
        try
        {
            if (!System.IO.File.Exists(strRutaArchivos + "/notifications.xml"))
            {

                oNotifications = new System.Data.DataTable();
                oNotifications.TableName = "notifications";
                oNotifications.Columns.Add("id", typeof(Int32));
                List<DataColumn> pCampos = new List<DataColumn>();
                pCampos.Add(oNotifications.Columns["id"]);
                oNotifications.PrimaryKey = pCampos.ToArray();
                oNotifications.Columns.Add("title", typeof(string));
                oNotifications.Columns.Add("body", typeof(string));
                oNotifications.Columns.Add("data", typeof(string));
            }
            else
            {
                oNotifications = new DataTable();
                oNotifications.ReadXmlSchema(strRutaArchivos + "/notificationsesquema.xml");
                oNotifications.ReadXml(strRutaArchivos + "/notifications.xml");

            }

            DataRow drNoti = oNotifications.NewRow();
            oNotifications.DefaultView.Sort = "id DESC";
            Int32 IdMax;
            if (oNotifications.DefaultView.Count > 0)
            {
                IdMax = (Int32)oNotifications.DefaultView[0]["id"];
            }
            else { IdMax = 0; }

            IdMax = IdMax + 1;

            drNoti["id"] = IdMax;
            drNoti["title"] = pTitle;
            drNoti["data"] = pData;
            drNoti["body"] = pBody;

            oNotifications.Rows.Add(drNoti);
            oNotifications.WriteXmlSchema(strRutaArchivos + "/notificationsesquema.xml");
            oNotifications.WriteXml(strRutaArchivos + "/notifications.xml");
            result = true;
            return result;
        }
        catch (Exception ex)
        {
            throw ex;
        }

    }

    /// <summary>
    /// Removes a notification by id and rewrites the files; a missing id or file leaves them alone
    /// and true is still returned. Rows.Contains relies on the primary key read back from the
    /// schema file.
    /// </summary>
    public static bool QuitarNotificacion(int pId)
    {
        bool result = false;
        try
        {
            if (System.IO.File.Exists(strRutaArchivos + "/notifications.xml"))
            {
                oNotifications = new DataTable();
                oNotifications.ReadXmlSchema(strRutaArchivos + "/notificationsesquema.xml");
                oNotifications.ReadXml(strRutaArchivos + "/notifications.xml");
                if (oNotifications.Rows.Contains(pId))
                {
                    DataRow dr = oNotifications.Rows.Find(pId);
                    oNotifications.Rows.Remove(dr);
                    oNotifications.WriteXmlSchema(strRutaArchivos + "/notificationsesquema.xml");
                    oNotifications.WriteXml(strRutaArchivos + "/notifications.xml");
                }

            }

            result = true;
            return result;
        }
        catch (Exception ex)
        {
            throw ex;
        }

    }

    /// <summary>
    /// Returns the stored rows, read fresh on each call, or an empty list when there is no file;
    /// errors are rethrown.
    /// </summary>
    public static List<DataRow> GetNotificaciones()
    {
        try
        {
            if (System.IO.File.Exists(strRutaArchivos + "/notifications.xml"))
            {
                oNotifications = new DataTable();
                oNotifications.ReadXmlSchema(strRutaArchivos + "/notificationsesquema.xml");
                oNotifications.ReadXml(strRutaArchivos + "/notifications.xml");
                return oNotifications.AsEnumerable2().ToList();

            }
            else { return new List<DataRow>(); }

        }
        catch (Exception ex)
        {
            throw ex;
        }

    }
    #endregion

    #region MÉTODOS DE LOGIN


    /// <summary>
    /// Writes the current login as a single-row table with idTecnico, usuario and password to
    /// current_login.xml and its schema, replacing any earlier content; returns false on any error.
    /// GetCurrenLogin reads it back, and the savers and loaders take usuario as the user key.
    /// </summary>
    public static bool GuardarLogin(int idTecnico, string sUsuario, string sPass)
    {
        try
        {
            if (!File.Exists(strRutaArchivos + "/current_login.xml"))
            {
                File.Delete(strRutaArchivos + "/current_login.xml");
            }
            DataTable login = new DataTable();
            login.TableName = "current_login";
            login.Columns.Add("idTecnico", typeof(int));
            login.Columns.Add("usuario", typeof(string));
            login.Columns.Add("password", typeof(string));
            DataRow dr = login.NewRow();
            dr["idTecnico"] = idTecnico;
            dr["usuario"] = sUsuario;
            dr["password"] = sPass;
            login.Rows.Add(dr);
            login.WriteXmlSchema(strRutaArchivos + "/current_login_esquema.xml");
            login.WriteXml(strRutaArchivos + "/current_login.xml");
            return true;

        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the stored login row, or null when there is no file; the path is rebuilt when empty.
    /// An empty table makes Rows[0] throw, and errors are rethrown; the callers in this class wrap
    /// the call in try blocks.
    /// </summary>
    public static DataRow GetCurrenLogin()
    {
        try
        {
            if (String.IsNullOrEmpty(strRutaArchivos)) strRutaArchivos = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "");
            if (File.Exists(strRutaArchivos + "/current_login.xml"))
            {
                DataTable login = new DataTable();
                login.ReadXmlSchema(strRutaArchivos + "/current_login_esquema.xml");
                login.ReadXml(strRutaArchivos + "/current_login.xml");
                return login.Rows[0];
            }
            else { return null; }

        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    #endregion

    #region version datos
    /// <summary>
    /// Replaces current_data_version.xml and its schema with one row holding DataVersion and
    /// DataVersionCode; with an empty version nothing is written and false is returned.
    /// </summary>
    public static bool GuardarVersionDatos()
    {
        try
        {
            if (!String.IsNullOrEmpty(_data_version))
            {
                if (File.Exists(strRutaArchivos + "/current_data_version.xml"))
                {
                    File.Delete(strRutaArchivos + "/current_data_version.xml");
                }
                if (File.Exists(strRutaArchivos + "/current_data_version_esquema.xml"))
                {
                    File.Delete(strRutaArchivos + "/current_data_version_esquema.xml");
                }
                DataTable version_data = new DataTable();
                version_data.TableName = "current_data_version";
                version_data.Columns.Add("version", typeof(string));
                version_data.Columns.Add("versionCode", typeof(Int32));

                DataRow dr = version_data.NewRow();
                dr["version"] = _data_version;
                dr["versionCode"] = _data_versionCode;
                version_data.Rows.Add(dr);
                version_data.WriteXmlSchema(strRutaArchivos + "/current_data_version_esquema.xml");
                version_data.WriteXml(strRutaArchivos + "/current_data_version.xml");
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al guardar version de datos" + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads the stored version string; "" when there is no file, no row or an error.
    /// </summary>
    public static string GetCurrentDataVersion()
    {
        try
        {
            if (File.Exists(strRutaArchivos + "/current_data_version.xml"))
            {
                DataTable version_data = new DataTable();
                version_data.ReadXmlSchema(strRutaArchivos + "/current_data_version_esquema.xml");
                version_data.ReadXml(strRutaArchivos + "/current_data_version.xml");
                if (version_data.Rows.Count > 0)
                {
                    return (string)version_data.Rows[0]["version"];
                }
                else { return ""; }

            }
            else { return ""; }

        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al obtener obtener version de datos" + ex.Message);
            return "";
        }
    }

    /// <summary>
    /// Reads the stored version code; 0 when there is no file, no row or an error.
    /// </summary>
    public static Int32 GetCurrentDataVersionCode()
    {
        try
        {
            if (File.Exists(strRutaArchivos + "/current_data_version.xml"))
            {
                DataTable version_data = new DataTable();
                version_data.ReadXmlSchema(strRutaArchivos + "/current_data_version_esquema.xml");
                version_data.ReadXml(strRutaArchivos + "/current_data_version.xml");
                if (version_data.Rows.Count > 0)
                {
                    return (Int32)version_data.Rows[0]["versionCode"];
                }
                else { return 0; }

            }
            else { return 0; }

        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al obtener obtener version de datos" + ex.Message);
            return 0;
        }
    }
    #endregion

    #region DICCIONARIOS
    /// <summary>
    /// Fills the shared lookup dictionaries from a revision set: ResultadoRevision rows keyed by
    /// attribute, equipment and revision ids joined as text, and Equipamiento rows keyed by
    /// IdObjeto, skipping Deleted and Detached rows. Keys already present keep their first row, so
    /// loading another zone only adds new keys. Errors are logged, and entries added before the
    /// error remain.
    /// </summary>
    public static void CargarDiccionarios(System.Data.DataSet dsRevision)
    {
        try
        {
            if (Data.DataService.oDicEquipos == null)
            {
                Data.DataService.oDicEquipos = new Dictionary<int, DataRow>();

            }
            if (Data.DataService.oDicValoresRevisionEquipo == null)
            {
                Data.DataService.oDicValoresRevisionEquipo = new Dictionary<string, DataRow>();

            }
            if (dsRevision != null)
            {
                if (dsRevision.Tables.Contains("ResultadoRevision"))
                {
                    DataTable dtResultado = dsRevision.Tables["ResultadoRevision"];
                    // The ContainsKey filter is evaluated lazily, row by row during the foreach,
                    // so a key repeated within the same table is skipped instead of making Add
                    // throw. Example: attribute 4, equipment 15 and revision 9 give the key
                    // "4159".
                    var oListResultado =
                        dtResultado.AsEnumerable2().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached).Where(r => !Data.DataService.oDicValoresRevisionEquipo.ContainsKey(r.Field2<Int32>("IdObjAtributoRevision").ToString() + r.Field2<Int32>("IdObjEquipamiento").ToString() + r.Field2<Int32>("IdObjRevision").ToString()));
                    foreach (DataRow item in oListResultado)
                    {
                        string key = item.Field2<Int32>("IdObjAtributoRevision").ToString() + item.Field2<Int32>("IdObjEquipamiento").ToString() + item.Field2<Int32>("IdObjRevision").ToString();
                        Data.DataService.oDicValoresRevisionEquipo.Add(key, item);
                    }
                }
                if (dsRevision.Tables.Contains("Equipamiento"))
                {
                    DataTable dtEquipamiento = dsRevision.Tables["Equipamiento"];
                    var oListEquipamiento =
                        dtEquipamiento.AsEnumerable2().Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached).Where(eq => !Data.DataService.oDicEquipos.ContainsKey(eq.Field2<Int32>("IdObjeto")));
                    foreach (DataRow item in oListEquipamiento)
                    {
                        Data.DataService.oDicEquipos.Add((int)item["IdObjeto"], item);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error al cargar diccionarios: " + ex.ToString());
        }

    }
    #endregion

    #region MÉTODOS PRIVADOS

    /// <summary>
    /// Writes the bytes to pRuta under LOCK, creating or truncating the file; null bytes write
    /// nothing and raise no error. An IOException retries the whole write recursively while
    /// _intentosEscritura is below three, then rethrows; the counter is shared and reset only by
    /// ResetValues, GuardarArchivoDat and GuardarArchivoDatRevision, so retries are counted across
    /// writes rather than per call. Other errors are rethrown.
    /// </summary>
    public static void EscribirArchivo(byte[] pBytes, string pRuta)
    {
        try
        {
            lock (LOCK)
            {
                if (pBytes != null)
                {
                    var archivo = pBytes;

                    var file = new FileStream(pRuta, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    lock (file)
                    {
                        file.Write(archivo, 0, archivo.Length);

                        file.Flush();
                        file.Close();
                    }
                }
            }

        }
        catch (IOException ex)
        {
            if (_intentosEscritura < 3)
            {
                _intentosEscritura++;
                EscribirArchivo(pBytes, pRuta);
            }
            else
            {
                throw ex;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Purges closed revisions from Data.DataService.DataSource: for each Revision row with Cerrado
    /// 1 and a FechaRevision it deletes that revision's results, the revision, its ProgRevisionEq
    /// row and, when that row gave a centre, every Equipamiento row of the centre and the centre's
    /// RevisionPlanificadaTecnico rows with the same planned date. It then saves the general
    /// repository. Returns false on any error, keeping the deletions made so far.
    /// </summary>
    public static bool LimpiarDatosRevCerradas()
    {
        try
        {
            if (Data.DataService.DataSource != null)
            {
                DataTable dtRevision = Data.DataService.DataSource.Tables["Revision"];
                if (dtRevision != null)
                {
                    foreach (DataRow dr in dtRevision.Rows)
                    {
                        // Delete only marks rows, so looping over Rows while deleting is allowed;
                        // each AcceptChanges after a loop removes the marked rows for good, so
                        // these removals don't show up as pending changes in a later diff.
                        if ((byte)dr["Cerrado"] == 1 & dr["FechaRevision"] != System.DBNull.Value)
                        {
                            String strFecha = (String)dr["FechaPrevista"];
                            // Planned dates are compared as DateTime values parsed by
                            // StringExtensions.ToDateTime, so two strings that parse to the same
                            // date match even if written differently.
                            DateTime dtPKRevision = StringExtensions.ToDateTime(strFecha);
                            int ProgRevEqZona = (int)dr["IdObjProgRevisionEq"];

                            DataTable dtResultadoRevision = Data.DataService.DataSource.Tables["ResultadoRevision"];
                            if (dtResultadoRevision != null)
                            {
                                foreach (DataRow drR in dtResultadoRevision.Rows)
                                {
                                    if ((int)drR["IdObjRevision"] == (int)dr["IdObjeto"])
                                    {
                                        drR.Delete();
                                    }
                                }
                                dtResultadoRevision.AcceptChanges();
                            }

                            dr.Delete();
                            DataTable dtProgRevEq = Data.DataService.DataSource.Tables["ProgRevisionEq"];
                            int idCentro = 0;
                            foreach (DataRow drP in dtProgRevEq.Rows)
                            {
                                if ((int)drP["IdObjeto"] == ProgRevEqZona)
                                {
                                    // When several ProgRevisionEq rows match, the centre of the
                                    // last one is kept.
                                    idCentro = (int)drP["IdObjCentro"];
                                    drP.Delete();
                                }
                            }
                            dtProgRevEq.AcceptChanges();
                            if (idCentro != 0)
                            {
                                DataTable dtEquipamientos = Data.DataService.DataSource.Tables["Equipamiento"];
                                foreach (DataRow dre in dtEquipamientos.Rows)
                                {
                                    if ((int)dre["IdObjCentro"] == idCentro)
                                    {
                                        dre.Delete();
                                    }
                                }
                                dtEquipamientos.AcceptChanges();

                                DataTable dtRevisionesPlanificadas = Data.DataService.DataSource.Tables["RevisionPlanificadaTecnico"];
                                foreach (DataRow drrp in dtRevisionesPlanificadas.Rows)
                                {
                                    String strFechaRevPlanifi = (String)drrp["FechaPrevista"];
                                    DateTime dtFechaRevPlanif = StringExtensions.ToDateTime(strFechaRevPlanifi);
                                    if (dtFechaRevPlanif == dtPKRevision)
                                    {
                                        if ((int)drrp["IdObjCentro"] == idCentro)
                                        {
                                            drrp.Delete();
                                        }
                                    }
                                }
                                dtRevisionesPlanificadas.AcceptChanges();
                            }

                        }

                    }
                    dtRevision.AcceptChanges();
                }

            }
            // GuardarArchivoDat obeys PermitirGuardar, so the purge may stay in memory only; its
            // result is not checked.
            GuardarArchivoDat();
            return true;
        }
        catch (Exception ex)
        {
            Consola.WriteLine(ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Reads the whole stream into one byte array of its length, closes the stream and wraps the
    /// bytes in a MemoryTributary; null in gives null out. Callers hand over their FileStream and
    /// don't close it themselves. Taking LOCK keeps reads from interleaving with EscribirArchivo's
    /// writes.
    /// </summary>
    public static MemoryTributary LeerArchivo(System.IO.Stream pStream)
    {
        try
        {
            lock (LOCK)
            {
                if (pStream != null)
                {
                    byte[] returnBytes = new byte[pStream.Length];
                    pStream.Read(returnBytes, 0, (int)pStream.Length);
                    pStream.Flush();
                    pStream.Close();
                    pStream = null;
                    return new MemoryTributary(returnBytes);
                }
                else { return null; }
            }

        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Points the general repository at Data.DataService.DataSource: both then refer to the same
    /// DataSet object, so edits through one are seen through the other. Errors are only logged.
    /// </summary>
    public GestorArchivos()
    {
        try
        {
            _archivodat.Ds = Data.DataService.DataSource;

        }
        catch (Exception ex)
        {
            Consola.WriteLine("Error inesperado en  gestor de archivos: " + ex.Message);

        }



    }


    #endregion MÉTODOS PRIVADOS

    /// <summary>
    /// Kinds of work a material forecast belongs to, as linked document types: preventive 100,
    /// corrective 101, installation (general equipment) 102; documents and offer/demand take
    /// values no other work type uses.
    /// </summary>
    public enum EstadosAccCorrectiva
    {
        TipoTrabajoPreventivo = 100,
        TipoTrabajoAccionCorrectiva = 101,
        TipoTrabajoGeneralEquipamiento = 102,
        TipoTrabajoDocumento = 103,
        TipoTrabajoOfertaDemanda = 104
    }

    /// <summary>
    /// Technician activity types (IdObjTipoActividad): 2 is working on a job, the activity that
    /// carries the code of the linked action.
    /// </summary>
    public enum TiposActividad : byte
    {
        AccionCorrectiva = 2
    }
}
