/*
 * Runs the full synchronization of the open revision and what follows it (pre-close, return to the
 * list, or reopen), plus the confirmation dialogs for equipment found by a search, the reopen
 * confirmation, the barcode equipment download and the price lookup. Work leaves the UI thread
 * only through Task.Factory.StartNew with tokenTask; IniciarTarea must run first so the token
 * belongs to the new task, and continuations post back with RunOnUiThread. Static fields such as
 * oRevision, oListZonasFinal, tokenTask, oDicSource, guardando and oTipoEquipamientoSeleccionado
 * are shared by every instance of the screen. SincronizarRevision hands the sync to
 * ContinuarSincronizandoDeFormaParalela, which sets guardando, and its continuation reads that
 * flag to decide whether PreCerrarRevision still runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Entidades;
using System.Threading.Tasks;
using Sincronizacion;
using System.Threading;
using Datos;
using Negocio;
using Android.Util;
using Xamarin.Essentials;
using System.Data;
using System.Drawing;
using NAVISIONEnums;
using FlatUI;
using Sincronizacion.Model;
using Newtonsoft.Json;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        /// <summary>
        /// Business-layer helpers, one set per screen instance. In this part the equipment,
        /// equipment type, zone detail, revision and MasterMind config helpers serve the search
        /// confirmations, the pre-close and the reopen.
        /// </summary>
        Negocio.RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new Negocio.RevisionPlanificadaTecnicoNE();
        Negocio.ZonaNE oZonaNE = new Negocio.ZonaNE();
        Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
        Negocio.ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new Negocio.ZonaDetalleRevisionNE();
        Negocio.TipoEquipamientoNE oTipoEquipamientoNE = new Negocio.TipoEquipamientoNE();
        Negocio.EquipamientoNE oEquipamientoNE = new Negocio.EquipamientoNE();
        Negocio.ResultadoRevisionNE oResultadoRevisionNE = new Negocio.ResultadoRevisionNE();
        Negocio.RevisionNE oRevisionNE = new Negocio.RevisionNE();
        Negocio.GrupoEquipamientoNE oGrupoEquipamientoNE = new Negocio.GrupoEquipamientoNE();
        Negocio.CapturaRevisionNE oCapturaNE = new Negocio.CapturaRevisionNE();
        /// <summary>
        /// Whether Get() returns a config decides three things here: whether pre-close asks about a
        /// new visit, whether the reopen day limit is checked, and whether the MasterMind report
        /// flag counts toward the mail notice.
        /// </summary>
        Negocio.NAVISION_MasterMind_ConfigNE oNAVISION_MasterMind_ConfigME = new Negocio.NAVISION_MasterMind_ConfigNE();
        Negocio.NAVISION_MasterMind_PlanificacionNE oNAVISION_MasterMind_PlanificacionNE = new Negocio.NAVISION_MasterMind_PlanificacionNE();
        Negocio.ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new Negocio.ValorPredefinidoAtribNE();

        static Dictionary<int, GrupoZona> dictGroup = new Dictionary<int, GrupoZona>();

        /// <summary>
        /// The revision shown on screen. It is static, so it outlives a single activity instance.
        /// Its centre, periodicity, planned date and code build every file id, filter and intent
        /// extra in this part.
        /// </summary>
        static Entidades.RevisionPlanificadaTecnico oRevision = null;
        static List<Entidades.Zona> oListZonas = null;
        string mensaje = "";
        static string _imageUri = "";
        /// <summary>
        /// Static flag. ContinuarSincronizandoDeFormaParalela sets it to true only for
        /// sync-and-pre-close, and the sync check sets it to true when error actions exist. The
        /// pre-close case of the sync continuation reads it to skip PreCerrarRevision and then
        /// resets it to false.
        /// </summary>
        static bool guardando = false;
        private List<string> lstKeys = new List<string>();
        bool bEditable = true;
        string codigo_revision = "";
        /// <summary>
        /// Maps the hash code of a token to the source that produced it, so CancelarTareaPrevia can
        /// find and cancel the source behind the current tokenTask. IniciarTarea adds one entry and
        /// each cancel removes it.
        /// </summary>
        static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();

        public static int intCantSincCompletas = 0;
        /// <summary>
        /// Static adapter of the expandable zone list. It is used by the corrective-link
        /// confirmation and by the repaint continuation.
        /// </summary>
        static DetalleRevisionListViewAdapter oAdapter = null;
        List<Entidades.ZonaDetalleRevision> oListTodosItemsDetalle = new List<Entidades.ZonaDetalleRevision>();
        /// <summary>
        /// The revision's zones. The first entry is the reference zone for the pre-close file id
        /// and for the finalized local dat built on reopen. The count plus three sets the maximum
        /// of the sync progress bar.
        /// </summary>
        static List<Entidades.Zona> oListZonasFinal = new List<Entidades.Zona>();
        static string strAtributoBusqueda = "";
        /// <summary>
        /// The type used for the found-equipment dialogs. While it is null, the next dialog works
        /// it out from the candidate equipment. Moving to the next candidate sets it back to null:
        /// always in the corrective search, and in the other search only during a global search.
        /// </summary>
        static TipoEquipamiento oTipoEquipamientoSeleccionado = null;
        private static bool _bModoEquiposInstalacion = false;
        private static bool _bModoEquiposCorrectivo = false;
        Negocio.AccionCorrectivaNE oAccionCorrectivaNE = new Negocio.AccionCorrectivaNE();
        List<ConfTipoEq> oListCamposBusquedaCorrectivos = new List<ConfTipoEq>();

        /// <summary>
        /// Set to true when the price web viewer opens. While it stays true, further clicks on the
        /// price button do nothing.
        /// </summary>
        static bool bUsandoVisor = false;

        // Fields of DetalleRevision.
        static CancellationToken tokenTask;
        ExpandableListView lstDetalleRevision;
        ConfigApp oConfig;
        ProgressDialog _progressDialog;
        string mensaje_error = "";
        string mensaje_error_zona = "";
        TelratorDialog dialogTipoBusqueda;
        TelratorDialog dialogTexto;
        Dialog dialogConfirmacion;
        TelratorDialog pDialog;
        DataRow drAccionCorrectiva;
        int intZona;
        int intConjunto;
        /// <summary>
        /// Position in the array of found equipment that the current confirmation dialog shows.
        /// Pressing "No" increases it before the next dialog is built.
        /// </summary>
        int intIndiceEquipoBuscar;
        /// <summary>
        /// Same role as intIndiceEquipoBuscar, for the DataRow candidates of the corrective search.
        /// </summary>
        int intIndiceEquipoBuscarCorrectivo;
        int intRevision;
        int IdObjCentro;
        int IdObjZonaCorrectivo;
        int IdObjFamilia;
        int total_equipos_aux;
        /// <summary>
        /// Operation that runs after the sync, stored by ContinuarSincronizandoDeFormaParalela.
        /// SincronizarRevision has a parameter of the same name that hides this field inside its
        /// body.
        /// </summary>
        int operacion_al_finalizar;
        ConfigNE oConfigNE = new ConfigNE();
        /// <summary>
        /// Read-only view of oConfig. The sync paths rewrite its JsonVariables and persist it
        /// through oConfigNE.Save.
        /// </summary>
        ConfigApp oConfigApp
        {
            get { return oConfig; }
        }
        /// <summary>
        /// Menu whose item at index 1 gets its icon changed by ActividadCambiada.
        /// </summary>
        IMenu oMenuConfig;
        NAVISION_MasterMind_Config oMasterMindConfig;
        ImageView imgSincronizarRevision;
        ImageView imgReAbrir;
        ImageView imgFinalizarRevision;
        ImageView imgFiltrarConjunto;
        ImageView imgRevisionesAnteriores;
        ImageView imgAgregarZona;
        Java.IO.File _dir;
        bool cerrada;
        bool esta_precerrada;
        bool bBusquedaGlobal;
        bool bBloqueada;
        bool bBloqueadoInstalacionCorrectivo;
        bool descargando_zona;
        bool origen_no_cargado;
        bool bExisteZonaDescargada;
        bool bRequiereReiniciar;
        bool guardado;
        bool sincronizado;
        bool pForzarDescargaCompleta;
        /// <summary>
        /// Passed to SincronizadorRevision.SincronizarAsincrono when a revision is reopened.
        /// </summary>
        bool sincronización_sólo_campos_modificados;
        bool _bPasarAutomFirma;
        /// <summary>
        /// Together with _bPluginLocation: when neither is set, AccesoMinimoLock alone is enough to
        /// show the mail notice after the sync.
        /// </summary>
        bool _bPluginLocalDb;
        bool _bPluginLocation;
        /// <summary>
        /// System variables kept as JSON in the app config. They hold the signing message and the
        /// sync configuration checked after a full sync.
        /// </summary>
        VarConfSis oVarConfSis;
        /// <summary>
        /// When present, it receives a freshly read copy of the config after each sync start.
        /// </summary>
        GestorComunicaciones oGestorComunicaciones;
        /// <summary>
        /// Its CodServidorUltimoSincro is set to zero and saved when a full download is forced.
        /// </summary>
        NAVISIONNñ oNAVISIONNñ = new NAVISIONNñ();

        /// <summary>Switches the signing step off: clears the signing message of the system variables (read from
        /// the settings' JSON when not loaded yet).</summary>
        static void desactivarFirma(ConfigApp pConfig, ref VarConfSis pVars)
        {
            // The variables are loaded only when the caller's reference is null: an empty or null
            // JSON gives new defaults, otherwise the JSON is deserialized. Because the parameter
            // is passed by ref, the caller's field receives the loaded object.
            pVars ??= string.IsNullOrEmpty(pConfig?.JsonVariables) ? new VarConfSis() : JsonConvert.DeserializeObject<VarConfSis>(pConfig.JsonVariables);
            pVars.mensajeFirmaApp = "";
            // With the global flag cleared, the next SincronizarRevision takes the branch without
            // the signing prompt.
            Negocio.Global.ConFirmaALLALIO = false;
        }

        /// <summary>Marks the system variables as changed now.</summary>
        void ResetLastModified()
        {
            // DateTime.Now gives local time, not UTC.
            oVarConfSis.LastModified = DateTime.Now;
        }

        /// <summary>Runs the full sync of the revision (ProcesarSincronizacion) in the background, ending with pOperacion.
        /// The sync ends with the pre-close itself, so guardando is set for SincronizarRevision to skip its own.</summary>
        void ContinuarSincronizandoDeFormaParalela(TelratorDialog pDialogo, bool pForzar, bool pFlag, int pOperacion)
        {
            pDialog = pDialogo;
            // These fields keep the caller's choices for the sync that ProcesarSincronizacion
            // carries out.
            pForzarDescargaCompleta = pForzar;
            operacion_al_finalizar = pOperacion;
            // Any operation other than sync-and-pre-close sets the flag to false, overwriting a
            // value left by an earlier run.
            guardando = pOperacion == (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar;
            // The current local time is passed as a string formatted by the current culture.
            ProcesarSincronizacion(DateTime.Now.ToString());
        }

        /// <summary>Cancels the screen's pending work before its data is released.</summary>
        void ToDispose()
        {
            CancelarTareaPrevia();
        }

        /// <summary>Data sets no longer used, released once none of them is the open revision's.</summary>
        static readonly Queue<DataSet> colaDataSetsEliminar = new Queue<DataSet>();
        /// <summary>
        /// Disposes queued data sets from the head of the queue until it reaches the one open in
        /// GestorArchivos.ArchivoDatRevision. The loop stops there, so entries behind it wait even
        /// if they are not open. For example, with queue [A, B (open), C], A is disposed and B and
        /// C stay. A null argument only runs the drain.
        /// </summary>
        void EncolarDataSetAEliminarYEliminarSiEsPosible(DataSet pDs)
        {
            if (pDs != null)
                colaDataSetsEliminar.Enqueue(pDs);
            // Peek compares references, so only the very object held as the open revision's data
            // set stops the loop.
            while (colaDataSetsEliminar.Count > 0 && colaDataSetsEliminar.Peek() != GestorArchivos.ArchivoDatRevision.Ds)
                colaDataSetsEliminar.Dequeue().Dispose();
        }

        /// <summary>Downloads the centre's equipment, then opens the barcode scanner (DescargaEquiposFinalizada).</summary>
        void ClickAgregarEquiposCodigoBarras(object sender, EventArgs e)
        {
            // The progress bar stays up until DescargaEquiposFinalizada calls
            // FinalizarProgressBar.
            UIHelper.CrearProgressBar("Telrator", "Descargando equipos, por favor espere...", 0, false, false);
            // Cancels whatever task the screen was running and gives tokenTask a new source. The
            // same token is passed to both StartNew and ContinueWith, so a cancellation before the
            // continuation starts keeps DescargaEquiposFinalizada from running.
            IniciarTarea();
            Task.Factory.StartNew(() =>
            {
                // Saving is allowed only while the download runs. The finally block turns it off
                // again even if the download throws.
                Data.DataService.PermitirGuardar = true;
                // The result is stored in the mensaje field as well as returned, because
                // DescargaEquiposFinalizada reads the field, not task.Result.
                try { return mensaje = new RevisionHistoricoCentroNE().DescargarEquipos(oRevision.IdObjCentro, 0, "Equipamiento", true); }
                finally { Data.DataService.PermitirGuardar = false; }
            }, tokenTask).ContinueWith(DescargaEquiposFinalizada, tokenTask);
        }

        /// <summary>Puts the progress bar back at the step given.</summary>
        void UpdateProgressEventVuelveAHacerNPasos(NAVISION.StepProgressloseEventArgs e)
        {
            // Posted to the UI thread because the caller runs inside a background task. The null
            // check covers a progress dialog that is already closed.
            RunOnUiThread(() => { if (_progressDialog != null) _progressDialog.Progress = e.Pasos; });
        }

        /// <summary>On the last step, shows its message (if any) on the progress bar.</summary>
        void UpdateProgressEventAvisoUltimo(NAVISION.StepProgressloseEventArgs e)
        {
            // The text changes only on the last step and only with a non-empty message.
            RunOnUiThread(() => { if (_progressDialog != null && e.Ultimo && e.Mensaje != "") _progressDialog.SetMessage(e.Mensaje); });
        }

        /// <summary>Cancels the previous task of this screen and gives tokenTask a new source.</summary>
        public CancellationTokenSource IniciarTarea()
        {
            // Cancelling must come before tokenTask is replaced, because CancelarTareaPrevia looks
            // the source up by the current token. On any exception the method returns null, and
            // the callers in this part ignore the return value.
            try
            {
                CancelarTareaPrevia();
                CancellationTokenSource oSource = new CancellationTokenSource();
                tokenTask = oSource.Token;
                oDicSource.Add(tokenTask.GetHashCode(), oSource);
                return oSource;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// A default CancellationToken has CanBeCanceled false, so before the first IniciarTarea
        /// this does nothing. Cancel and then Remove ensure each source is cancelled only once. Any
        /// exception is swallowed.
        /// </summary>
        public void CancelarTareaPrevia()
        {
            try
            {
                if (tokenTask.CanBeCanceled)
                {
                    if (oDicSource.ContainsKey(tokenTask.GetHashCode()))
                    {
                        oDicSource[tokenTask.GetHashCode()].Cancel();
                        oDicSource.Remove(tokenTask.GetHashCode());
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows one confirmation for the candidate at intIndiceEquipoBuscar, which must be a valid
        /// index into pListaEquiposEncontrados. "Yes" opens RevisionEquipos on that equipment. "No"
        /// moves to the next candidate by building a new dialog recursively, or closes the zone
        /// revision after the last one. pCampoBuscar is only passed on to the recursive call.
        /// </summary>
        public void ConsultarEquipoEncontrado(int[] pListaEquiposEncontrados, string pCampoBuscar, Entidades.Zona oZonaResultado, bool pBusquedaQR = false)
        {
            try
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)NAVISIONEnums.Enums.Tema.AZUL); //pasamos por constructor el tema, sino casca
                dialogConfirmacion.SetTitle("Telrator");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogConfirmacion);

                // The equipment is read as a DataRow so its IdObjTipoEquipamiento can be taken
                // with Field<int>.
                var oEquipo = oEquipamientoNE.GetByID(pListaEquiposEncontrados[intIndiceEquipoBuscar].ToString(), true).GetDataRow();

                TextView texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textDialogConfirmacion);
                // The type is worked out only when none is selected yet. If the parent of the
                // equipment's type is a heritable system (SistemaHeredable SI), the parent becomes
                // the selected type, otherwise the equipment's own type does.
                if (oEquipo != null && oTipoEquipamientoSeleccionado == null)
                {
                    var TipoEq = oTipoEquipamientoNE.GetByID(oEquipo.Field<int>("IdObjTipoEquipamiento").ToString(), true);

                    var TipoEqPadre = oTipoEquipamientoNE.GetByID(TipoEq.IdObjTipoEquipamiento_Padre.ToString(), true);

                    if (TipoEqPadre.SistemaHeredable == (int)NAVISIONEnums.Enums.SiNo.SI)
                    {
                        oTipoEquipamientoSeleccionado = TipoEqPadre;
                    }
                    else
                    {
                        oTipoEquipamientoSeleccionado = TipoEq;
                    }
                }

                // A global search describes the selected type and its default search fields.
                // Otherwise the dialog shows the equipment's identifier value when one is
                // configured.
                if (bBusquedaGlobal)
                {
                    var ConfTipoEqNE = new Negocio.ConfTipoEqNE();
                    List<Entidades.ConfTipoEq> oCamposBuscar = new List<Entidades.ConfTipoEq>();

                    if (oTipoEquipamientoSeleccionado.SistemaHeredable == (int)NAVISIONEnums.Enums.SiNo.SI)
                    {
                        oCamposBuscar = ConfTipoEqNE.GetAll("idObjTipoEquipamiento=" + oTipoEquipamientoSeleccionado.IdObjeto + " and defectobusqueda=1", "");
                    }
                    else
                    {
                        oCamposBuscar = ConfTipoEqNE.GetAll("idObjTipoEquipamiento=" + oTipoEquipamientoSeleccionado.IdObjeto + " and defectobusqueda=1", "");
                    }

                    // Aliases are de-duplicated before joining. For example, aliases Serie, Marca,
                    // Serie give "Serie,Marca".
                    string[] camposBuscarAux = oCamposBuscar.AsEnumerable().Select(c => c.Alias).Distinct().ToArray();
                    string camposBuscar = String.Join(",", camposBuscarAux);

                    texto.Text = "Se encontro un equipo de tipo " + oTipoEquipamientoSeleccionado.Descripcion +
                        System.Environment.NewLine + System.Environment.NewLine +
                        "Caracteristicas definidas para la busqueda: " + camposBuscar + System.Environment.NewLine + System.Environment.NewLine + " Zona: " + oZonaResultado.Descripcion + "." +
                        System.Environment.NewLine + System.Environment.NewLine +
                        "¿Quiere entrar a la revision del equipo?";
                }
                else
                {
                    object atributoAMostrar = null;

                    //Buscar el nombre definido para el identificador:
                    Negocio.ConfTipoEqNE ConfTipoEqNE = new Negocio.ConfTipoEqNE();
                    Entidades.Equipamiento oEquipamiento = oEquipamientoNE.GetByID(pListaEquiposEncontrados[intIndiceEquipoBuscar].ToString(), false);
                    Entidades.ConfTipoEq oConfTipoEq = null;

                    if (oEquipamiento != null)
                    {
                        // The identifier attribute is first looked up on the equipment's own type
                        // and then, if none is set, on the parent of that type.
                        int IdObjTipoEquipamiento = (int)oEquipamiento.GetValor("IdObjTipoEquipamiento");

                        oConfTipoEq = ConfTipoEqNE.GetAtributoIdentificador(IdObjTipoEquipamiento);
                        if (oConfTipoEq == null)
                        {
                            var equipamientoPadre = oTipoEquipamientoNE.GetByID(IdObjTipoEquipamiento.ToString(), true);
                            oConfTipoEq = ConfTipoEqNE.GetAtributoIdentificador(equipamientoPadre.IdObjTipoEquipamiento_Padre);
                        }

                        if (oConfTipoEq != null)
                        {
                            // A missing value becomes an empty string before the message text is
                            // chosen.
                            atributoAMostrar = oEquipamiento.GetValor(oConfTipoEq.NombreAtributo);

                            if (atributoAMostrar == null)
                            {
                                atributoAMostrar = "";
                            }

                            if (atributoAMostrar != (object)"")
                            {
                                texto.Text = "Se encontro un equipo con identificador: " + atributoAMostrar + " en la zona " +
                                    oZonaResultado.Descripcion + ". ¿Quiere entrar a la revision del equipo?";
                            }
                            else
                            {
                                texto.Text = "Se encontro un equipo en la zona " + oZonaResultado.Descripcion + ". ¿Quiere entrar a la revision del equipo?";
                            }
                        }
                        else
                        {
                            texto.Text = "Se encontro un equipo en la zona " + oZonaResultado.Descripcion + ". ¿Quiere entrar a la revision del equipo?";
                        }
                    }
                    else
                    {
                        texto.Text = "Se encontro un equipo en la zona " + oZonaResultado.Descripcion + ". ¿Quiere entrar a la revision del equipo?";
                    }
                }

                Android.Widget.Button btnConfirmar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSi);
                // On "Yes", the zone detail row for the selected type and the result zone is
                // looked up. Its item count is parsed, and RevisionEquipos is opened with the
                // single confirmed equipment.
                btnConfirmar.Click += (a, b) =>
                {
                    try
                    {
                        string cant = "";
                        int IdZonaDetalle = 0;
                        Entidades.ZonaDetalleRevision zdr = null;
                        List<Entidades.ZonaDetalleRevision> lstZdr = null;

                        // Read fresh on each confirmation. A null result becomes a default
                        // ConfigApp so the presence-check test below always has an object to read.
                        var oCfg_temp = new Negocio.ConfigNE().Get();
                        if (oCfg_temp == null)
                        {
                            oCfg_temp = new Entidades.ConfigApp();
                        }

                        // The zone detail row is matched on the type (a heritable system on the
                        // row's system, any other type on its child type), zone, revision code, UTC
                        // planned date and centre. The code has its single quotes doubled so the
                        // filter stays valid. With several matches, only the first by IdObjZona
                        // ascending is used.
                        lstZdr = oZonaDetalleRevisionNE.GetAll((oTipoEquipamientoSeleccionado.SistemaHeredable == (int)NAVISIONEnums.Enums.SiNo.SI ? "IdObjTipoEquipamientoSistema=" : "IdObjTipoEquipamientoHijo=") + oTipoEquipamientoSeleccionado.IdObjeto
                                                                + " AND IdObjZona=" + oZonaResultado.IdObjeto
                                                                + " AND CodigoRevision='" + (oRevision.Codigo ?? "").Replace("'", "''") + "' AND IdObjZona > 0"
                                                                + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto, "IdObjZona ASC");

                        // With no matching row, zdr stays null and the handler ends without
                        // opening any screen.
                        if (lstZdr.Count > 0)
                        {
                            zdr = lstZdr[0];
                        }

                        if (zdr != null)
                        {
                            IdZonaDetalle = (int)zdr.IdObjeto;
                            try
                            {
                                // The count is read between the "l:" marker and a point before
                                // "Rev". The length works out to iFin − 6 characters. For example,
                                // with "l:" at index 4 and "Rev" at index 14, the substring starts
                                // at 6 and takes 8 characters. If a marker is missing or the range
                                // is invalid, the exception is swallowed and cant stays empty.
                                int iInicio = zdr.EstadoItem.IndexOf("l:");
                                int iFin = zdr.EstadoItem.IndexOf("Rev");
                                cant = zdr.EstadoItem.Substring(iInicio + 2, zdr.EstadoItem.ToString().Length - (zdr.EstadoItem.ToString().Length - iFin + 6)); //Aqui aprovechamos las 6 nuevas letras, letrasAccionesStandard

                            }
                            catch (Exception ex)
                            {

                            }

                            // The dialog is closed before the new screen starts.
                            if (dialogConfirmacion != null)
                            {
                                dialogConfirmacion.Dismiss();
                            }

                            // Records that the technician is working on codigo_revision before
                            // leaving for the equipment screen.
                            ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);
                            Intent GestionEquipo = new Intent(this, typeof(global::aaaaaaaaaaaaaa.RevisionEquipos));
                            GestionEquipo.PutExtra("IdZonaDetalle", IdZonaDetalle.ToString());
                            GestionEquipo.PutExtra("IdRevision", zdr.IdRevisionPlanificada);
                            GestionEquipo.PutExtra("CodigoRevision", oRevision.Codigo);
                            // cant must hold an integer after trimming. An empty or non-numeric
                            // value makes Convert.ToInt32 throw, and the outer catch only logs it,
                            // so the screen does not open.
                            GestionEquipo.PutExtra("CantEquipos", Convert.ToInt32(cant.Trim()));
                            GestionEquipo.PutExtra("IdConjunto", 0);
                            // Only the equipment currently being confirmed is passed, as a
                            // one-element array.
                            List<int> lstAux = new List<int>();
                            lstAux.Add(pListaEquiposEncontrados[intIndiceEquipoBuscar]);

                            // Presence verification is stored only for a QR search with
                            // VerificacionPresencial set to SI, and only when the centre revision
                            // lookup returns a non-zero id.
                            if (pBusquedaQR && oCfg_temp.VerificacionPresencial == (int)NAVISIONEnums.Enums.SiNo.SI)
                            {
                                //ACA SE ACTUALIZARIA LA VERIFICACION PRESENCIAL
                                //CENTRO,TIPOEQUIPO,FECHAPREVISTA,PERIODICIDAD,ZONA,EQUIPO,CODIGO
                                var oEquipamiento = oEquipamientoNE.GetByID(pListaEquiposEncontrados[intIndiceEquipoBuscar].ToString(), false);
                                int idObjRevision = oRevisionNE.GetIdRevisionCentroPorIds(oRevision.IdObjCentro, (int)oEquipamiento.GetValor("IdObjTipoEquipamiento"), oRevision.FechaPrevista, oRevision.IdObjPeriodicidad, zdr.IdObjZona, oEquipamiento.IdObjeto, oRevision.Codigo, true);
                                if (idObjRevision != 0)
                                {
                                    oEquipamientoNE.GuardarVerificacionPresencial(idObjRevision, oEquipamiento.IdObjeto, DataProvider.IdObjTecnico);
                                }
                            }

                            GestionEquipo.PutExtra("IdEquipoBuscar", lstAux.ToArray());//pasar array enteros
                            GestionEquipo.AddFlags(ActivityFlags.SingleTop);
                            GestionEquipo.AddFlags(ActivityFlags.ClearTop); //En vez de abrir varias actividades encima de ella misma, pondria CANtidad solo la ultima recogera datos y cuando vuelvas con 1 atras, iras a la anterior

                            // Request code 0 identifies the result coming back from the equipment
                            // screen.
                            StartActivityForResult(GestionEquipo, 0);
                            try
                            {
                                // Disables the transition animation. Any exception from it is
                                // ignored.
                                OverridePendingTransition(0, 0);
                            }
                            catch (Exception ex)
                            {
                                //ignoramos excepcion de transicion
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.ToString());
                    }

                };

                Button btnCancelar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNo);
                // On "No" with candidates left, the index moves on and a new dialog is built for
                // the next one. During a global search the selected type is cleared first so it is
                // worked out again from that equipment. After the last candidate, rotation is
                // unlocked and the zone revision closed. Only this dialog is dismissed, since it
                // is the captured local.
                btnCancelar.Click += (a, b) =>
                {
                    if (intIndiceEquipoBuscar < pListaEquiposEncontrados.Length - 1)
                    {
                        if (bBusquedaGlobal)
                        {
                            oTipoEquipamientoSeleccionado = null;
                        }

                        intIndiceEquipoBuscar++;
                        ConsultarEquipoEncontrado(pListaEquiposEncontrados, pCampoBuscar, oZonaResultado, pBusquedaQR);
                    }
                    else
                    {
                        Global.QuitarFijacionRotacion(this);
                        GestorArchivos.CloseZonaRevision(true);
                    }

                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same step-through confirmation as ConsultarEquipoEncontrado, over DataRow candidates
        /// from the corrective search. "Yes" asks the adapter to add the type and link the
        /// equipment to the corrective action IdAccionCorrectiva in the result zone.
        /// </summary>
        public void ConsultarEquipoEncontradoBusquedaCorrectivo(DataRow[] pListaEquiposEncontrados, List<ConfTipoEq> oCamposBuscar, Entidades.Zona oZonaResultado, TipoEquipamiento pTipoEquipoPadre, int IdAccionCorrectiva)
        {
            try
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)NAVISIONEnums.Enums.Tema.AZUL); //pasamos por constructor el tema, sino casca
                dialogConfirmacion.SetTitle("Telrator");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogConfirmacion);

                // The candidates are rows already, so no lookup is needed to read the equipment.
                var oEquipo = pListaEquiposEncontrados[intIndiceEquipoBuscarCorrectivo];

                // Same type rule as the other search: a heritable-system parent replaces the
                // equipment's own type.
                if (oEquipo != null && oTipoEquipamientoSeleccionado == null)
                {
                    var TipoEq = oTipoEquipamientoNE.GetByID(oEquipo.Field<int>("IdObjTipoEquipamiento").ToString(), true);

                    var TipoEqPadre = oTipoEquipamientoNE.GetByID(TipoEq.IdObjTipoEquipamiento_Padre.ToString(), true);

                    if (TipoEqPadre.SistemaHeredable == (int)NAVISIONEnums.Enums.SiNo.SI)
                    {
                        oTipoEquipamientoSeleccionado = TipoEqPadre;
                    }
                    else
                    {
                        oTipoEquipamientoSeleccionado = TipoEq;
                    }
                }


                TextView texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textDialogConfirmacion);

                var ConfTipoEqNE = new Negocio.ConfTipoEqNE();
                List<Entidades.ConfTipoEq> oCamposBuscarAux = new List<Entidades.ConfTipoEq>();

                if (oTipoEquipamientoSeleccionado.SistemaHeredable == (int)NAVISIONEnums.Enums.SiNo.SI)
                {
                    oCamposBuscarAux = ConfTipoEqNE.GetAll("idObjTipoEquipamiento=" + oTipoEquipamientoSeleccionado.IdObjeto + " and defectobusqueda=1", "");
                }
                else
                {
                    oCamposBuscarAux = ConfTipoEqNE.GetAll("idObjTipoEquipamiento=" + oTipoEquipamientoSeleccionado.IdObjeto + " and defectobusqueda=1", "");
                }

                // The aliases of the selected type's default search fields, de-duplicated and
                // comma-joined, as in the global search message.
                string[] camposBuscarAux = oCamposBuscarAux.AsEnumerable().Select(c => c.Alias).Distinct().ToArray();
                string camposBuscar = String.Join(",", camposBuscarAux);

                texto.Text = "Se encontro un equipo de tipo " + oTipoEquipamientoSeleccionado.Descripcion +
                    System.Environment.NewLine + System.Environment.NewLine +
                    "Caracteristicas definidas para la busqueda: " + camposBuscar + System.Environment.NewLine + System.Environment.NewLine + " Zona: " + oZonaResultado.Descripcion + "." +
                    System.Environment.NewLine + System.Environment.NewLine +
                    "¿Quiere vincular el equipo al trabajo actual?";

                Android.Widget.Button btnConfirmar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSi);
                btnConfirmar.Click += (a, b) =>
                {
                    try
                    {
                        // A failed link is only logged.
                        oAdapter.AgregarTipoEquipamientoYVincularEquipoInstalacionCorrectivo(oEquipo, IdAccionCorrectiva, pTipoEquipoPadre, oZonaResultado);
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.ToString());
                    }
                };

                Button btnCancelar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNo);
                btnCancelar.Click += (a, b) =>
                {
                    // Unlike the other search, the selected type is always cleared before the next
                    // candidate. After the last candidate, only rotation is unlocked.
                    if (intIndiceEquipoBuscarCorrectivo < pListaEquiposEncontrados.Length - 1)
                    {
                        oTipoEquipamientoSeleccionado = null;
                        intIndiceEquipoBuscarCorrectivo++;
                        ConsultarEquipoEncontradoBusquedaCorrectivo(pListaEquiposEncontrados, oCamposBuscarAux, oZonaResultado, pTipoEquipoPadre, IdAccionCorrectiva);
                    }
                    else
                    {
                        Global.QuitarFijacionRotacion(this);
                    }

                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens the revision file, then checks the server state. A closed revision only shows a
        /// message. A revision pre-closed from another device shows a message only when the local
        /// copy's PreCerrado is INICIADO. Otherwise CierreRevision opens with request code 3000,
        /// either directly or after asking about a new visit when a MasterMind config and an SAP
        /// order exist. pSincroCompletado travels to it as SincronizadoCompleto.
        /// </summary>
        public void PreCerrarRevision(bool pSincroCompletado = false)
        {
            try
            {
                // The first zone is the reference for the file id. An empty list throws here, and
                // the catch at the end only logs.
                Entidades.Zona oZonaAux = oListZonasFinal[0];

                // obtenemos el id del archivo de la revision para guardar los cambios que el tecnico a realizado hasta ahora, y poder preCerrarla
                string idArchivo = GestorArchivos.GenerateIDArchivoRevision(oZonaAux.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZonaAux.IdObjeto, oRevision.Codigo, true);
                // A data set already cached under this id is reused as the open revision's data
                // set. Otherwise DataProvider.Open loads it.
                if (GestorArchivos.dicArchivosRevision.ContainsKey(idArchivo))
                {
                    GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idArchivo];
                }
                else
                {
                    DataProvider.Open(oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista, oZonaAux.IdObjeto, oRevision.Codigo, false);
                }

                //controlamos si la revision planificada ya se cerro
                cerrada = oRevisionNE.EstaCerradaRevision(oRevision.FechaPrevista, oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.Codigo);
                // Pre-close state is queried only when the revision is not closed. Otherwise
                // esta_precerrada keeps its earlier value.
                if (!cerrada) esta_precerrada = oRevisionNE.EstaPreCerradaRevision(oRevision.FechaPrevista, oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.Codigo);


                if (!cerrada)
                {
                    //controlamos si la revision planificada ya se precerro desde otro dispositivo, sino, seguimos la accion
                    if (esta_precerrada)
                    {
                        if (oRevision.PreCerrado == (int)NAVISIONEnums.Enums.PrecerradoTrabajo.INICIADO)
                        {
                            Consola.MostrarMensaje("La revision ya se encuentra precerrada desde otro dispositivo. Si necesita volver a precerrarla, proceder a reabrirla e intentar de nuevo la operación");
                        }
                    }
                    else
                    {
                        ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                        // The visit question is skipped when there is no MasterMind config or the
                        // SAP order is empty or "0". For example, OrdenSAP "0" goes straight to
                        // CierreRevision.
                        if (oNAVISION_MasterMind_ConfigME.Get() == null || string.IsNullOrEmpty(oRevision.OrdenSAP) || oRevision.OrdenSAP == "0")
                        {
                            Intent intent = new Intent();

                            intent = new Intent(this.BaseContext, typeof(aaaaaaaaaaaaaa.CierreRevision));
                            intent.PutExtra("IdCentro", oRevision.IdObjCentro);
                            intent.PutExtra("FechaPrevista", oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2());
                            intent.PutExtra("IdPeriodicidad", oRevision.IdObjPeriodicidad);
                            intent.PutExtra("IdRevisionPlanificada", oRevision.IdObjeto);
                            intent.PutExtra("CodigoRevision", oRevision.Codigo);
                            intent.PutExtra("SincronizadoCompleto", pSincroCompletado);
                            intent.AddFlags(ActivityFlags.BroughtToFront);
                            intent.AddFlags(ActivityFlags.ClearTop);

                            // Request code 3000 marks the result coming back from the close
                            // screen.
                            StartActivityForResult(intent, 3000);
                            try
                            {
                                OverridePendingTransition(0, 0);
                            }
                            catch (Exception ex)
                            {
                                //ignoramos excepcion de transicion
                            }
                        }
                        else
                        {
                            Dialog dialogConfirmacionVisita = new TelratorDialog(this, (int)Enums.Tema.AZUL); //pasamos por constructor el tema, sino casca
                            dialogConfirmacionVisita.SetTitle("Nueva visita");
                            dialogConfirmacionVisita.SetCancelable(true);
                            dialogConfirmacionVisita.SetContentView(Resource.Layout.DialogConfirmacion);

                            TextView texto = (TextView)dialogConfirmacionVisita.FindViewById(Resource.Id.textDialogConfirmacion);
                            texto.Text = "¿Quiere realizar una nueva visita antes de precerrar este trabajo?";

                            Android.Widget.Button btnConfirmar = (Android.Widget.Button)dialogConfirmacionVisita.FindViewById(Resource.Id.btnDialogConfirmacionSi);
                            // "Yes" opens the same close screen, here with SingleTop instead of
                            // BroughtToFront. "No" only dismisses the question.
                            btnConfirmar.Click += (a, b) =>
                            {
                                Intent intent = new Intent();
                                intent = new Intent(this.BaseContext, typeof(aaaaaaaaaaaaaa.CierreRevision));
                                intent.PutExtra("IdCentro", oRevision.IdObjCentro);
                                intent.PutExtra("FechaPrevista", oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2());
                                intent.PutExtra("IdPeriodicidad", oRevision.IdObjPeriodicidad);
                                intent.PutExtra("IdRevisionPlanificada", oRevision.IdObjeto);
                                intent.PutExtra("CodigoRevision", oRevision.Codigo);
                                intent.PutExtra("SincronizadoCompleto", pSincroCompletado);
                                intent.AddFlags(ActivityFlags.SingleTop);
                                intent.AddFlags(ActivityFlags.ClearTop);

                                StartActivityForResult(intent, 3000);
                                try
                                {
                                    OverridePendingTransition(0, 0);
                                }
                                catch (Exception ex)
                                {
                                    //ignoramos excepcion de transicion
                                }
                            };

                            Android.Widget.Button btnCancelar = (Android.Widget.Button)dialogConfirmacionVisita.FindViewById(Resource.Id.btnDialogConfirmacionNo);
                            btnCancelar.Click += (a, b) =>
                            {
                                dialogConfirmacionVisita.Dismiss();
                            };

                            dialogConfirmacionVisita.Show();
                        }
                    }
                }
                else
                {
                    Consola.MostrarMensaje("La revision ya se encuentra cerrada", "Telrator");
                }
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al intentar precerrar revision:" + ex.Message);
            }

        }

        /// <summary>
        /// Static semaphore with one slot (initial and maximum count 1), shared by every instance
        /// of the screen, so it admits at most one holder at a time.
        /// </summary>
        static readonly SemaphoreSlim _semaphoreSlimSincronizarRevision = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Stops the GPS sync timer, closes the zone file, locks rotation and shows a progress bar.
        /// In a background task it clears the revision when a full download is forced, asks about
        /// signing when that is on, and starts the parallel sync. The continuation then runs the
        /// sync check and the action chosen by operacion_al_finalizar. The parameters hide the
        /// fields of the same names.
        /// </summary>
        public void SincronizarRevision(int operacion_al_finalizar, TelratorDialog pDialog = null, bool pForzarDescargaCompleta = false)
        {
            try
            {
                // These locals hide the fields of the same names, so this method never changes the
                // fields.
                string mensaje_error = "";
                string mensaje_error_zona = "";
                SincroTimerGPS.Activado = false;
                bool bRequiereReiniciar = false;

                // The zone file is closed before any work starts, so the sync does not find it
                // still open.
                GestorArchivos.CloseZonaRevision(true);
                // Rotation stays locked during the sync. Later paths release it with
                // Global.QuitarFijacionRotacion.
                Global.FijarRotacion(this);

                string sModoDescarga = "";
                // The extra text appears in the progress message only when a full download is
                // forced.
                if (pForzarDescargaCompleta)
                {
                    sModoDescarga = "en modo total";
                }

                Negocio.Global.StartClock("Iniciar sincronizacion completa de revision");
                // The progress maximum is the zone count plus three. For example, 4 zones give 7
                // steps. Only the message text depends on the operation.
                if (operacion_al_finalizar == (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar)
                {
                    CrearProgressBar("Telrator", "Sincronizando revision completa " + sModoDescarga + ". Espere un momento para poder realizar el precierre...", oListZonasFinal.Count + 3, true, false);
                }
                else if (operacion_al_finalizar != (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYReAbrir)
                {
                    CrearProgressBar("Telrator", "Sincronizando revision completa " + sModoDescarga + ". Espere un momento para poder reabrirla...", oListZonasFinal.Count + 3, true, false);
                }
                else
                {
                    CrearProgressBar("Telrator", "Sincronizando revision completa " + sModoDescarga + ". Espere un momento...", oListZonasFinal.Count + 3, true, false);
                }

                // Cancels the previous task of this screen. The new token guards both the task and
                // its continuation.
                IniciarTarea(); //ojo, no me termina de convencer, deberiamos igual de aprovecharlo global
                Task.Factory.StartNew(() =>
                {
                    //Con estos pasos se evitan los posibles errores de lectura o escritura de ficheros que se producen porque el mismo ya se esta utilizando por otra action con el mismo proposito
                    UpdateProgressEventVuelveAHacerNPasos(new NAVISION.StepProgressloseEventArgs(0, false));
                    // The flag marks this as the last step with an empty message, so the progress
                    // text stays as it is.
                    UpdateProgressEventAvisoUltimo(new NAVISION.StepProgressloseEventArgs(0, false, "", true));
                    GestorArchivos.CloseZonaRevision(true);

                    // Dialogs, toasts and file work need the UI thread, so the rest of the body is
                    // posted there. The task itself returns right after posting.
                    RunOnUiThread(() =>
                    {
                        //en primer lugar, si queremos pForzarDescargaCompleta, se borran los archivos para forzar de nuevo la descarga completa de datos
                        if (pForzarDescargaCompleta)
                        {
                            // A forced full download frees the KPI data sets, sets the last-sync
                            // server code to zero and saves it. It then closes the cached revision
                            // file if there is one and deletes the revision locally, so the sync
                            // has to fetch everything again.
                            Negocio.Global.LiberarMemoriaDataSetKPI();

                            oNAVISIONNñ.CodServidorUltimoSincro = 0; //ponemos el codigo de comprobacion de cambios en ultima sincronizacion a cero, para que descargue completa
                            oNAVISIONNñ.GrabarDatosEntrada();

                            // Zone 0 names the whole-revision file, unlike the first-zone id that
                            // PreCerrarRevision builds.
                            var idArchivo = GestorArchivos.GenerateIDArchivoRevision(oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), 0, oRevision.Codigo);

                            if (GestorArchivos.dicArchivosRevision.ContainsKey(idArchivo))
                            {
                                // The cached data set becomes the open one only long enough to
                                // check EsEditable and close it.
                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idArchivo];
                                var esEditable = GestorArchivos.ArchivoDatRevision.EsEditable;
                                if (!esEditable)
                                {
                                    Toast.MakeText(this, "Esta revisión está abierta para sólo lectura", ToastLength.Long).Show(); //no hace nada, solo es informativo
                                }
                                GestorArchivos.Close(true);
                            }

                            GestorArchivos.CloseZonaRevision(true);

                            // Deletes the revision's local data for its date, centre, code and
                            // remote id.
                            Negocio.Global.TerminarBorradoCompletamenteRevision(this, oRevision.FechaPrevista, oRevision.IdObjCentro, oRevision.Codigo, oRevision.RemoteId, true);
                        }

                        // With signing on, the user is asked whether to mark the signing box.
                        // "Yes" opens a dialog to type a comment. "No" clears the signing message,
                        // saves the config and starts the sync.
                        if (Negocio.Global.ConFirmaALLALIO)
                        {
                            AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                            alerta.SetTitle("Firmar");
                            alerta.SetMessage("¿Quieres marcar la casilla firmar?");
                            alerta.SetPositiveButton("Si", (senderAlert, args) =>
                            {
                                try
                                {
                                    Dialog dialogConfirmacion = new TelratorDialog(this, (int)Enums.Tema.AZUL);
                                    dialogConfirmacion.SetTitle("Firmar");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.DialogConfirmacionNFirmas);

                                    TextView texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textDialogConfirmacion);
                                    texto.Text = "¿Por qué es diferente firmar del documento original?";

                                    Button btnConfirmar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSi);
                                    // Stores the typed comment in oVarConfSis and updates
                                    // LastModified only when the text field exists and the
                                    // variables are loaded. Errors while storing are swallowed.
                                    btnConfirmar.Click += (c, d) =>
                                    {
                                        string comentarios = "";
                                        if (dialogConfirmacion.FindViewById<EditTextPreImeBackKey>(Resource.Id.editTextUsuario) != null)
                                        {
                                            comentarios = dialogConfirmacion.FindViewById<EditTextPreImeBackKey>(Resource.Id.editTextUsuario).Text;
                                            if (oVarConfSis != null)
                                            {
                                                try
                                                {
                                                    oVarConfSis.mensajeFirmaApp = comentarios;
                                                    ResetLastModified();
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                        }
                                        dialogConfirmacion.Dismiss();
                                    };

                                    Button btnCancelar = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNo);
                                    // Cancelling the comment dialog also closes the sync progress
                                    // bar.
                                    btnCancelar.Click += (c, d) =>
                                    {
                                        dialogConfirmacion.Dismiss();
                                        FinalizarProgressBar();
                                    };

                                    dialogConfirmacion.Show();
                                }
                                catch (System.Exception ex)
                                {
                                    throw ex;
                                }
                            });
                            alerta.SetNegativeButton("No", (senderAlert, args) =>
                            {
                                // Clears the signing message and saves the variables into the
                                // config before the sync starts.
                                oVarConfSis.mensajeFirmaApp = "";
                                ResetLastModified();
                                var jsonVars = Newtonsoft.Json.JsonConvert.SerializeObject(oVarConfSis);
                                oConfigApp.JsonVariables = jsonVars;
                                oConfigNE.Save(oConfigApp);

                                try
                                {
                                    int numeroParalelo = 3000;
                                    string msg = "Se esta ejecutando una nueva tarea en paralelo que tardara un tiempo en ser completada.";

                                    Consola.MostrarMensaje(msg);
                                    // Starts the full sync with the caller's dialog, force flag
                                    // and follow-up operation.
                                    ContinuarSincronizandoDeFormaParalela(pDialog, pForzarDescargaCompleta, false, operacion_al_finalizar);

                                    // Signing is switched off after the sync starts and the
                                    // variables are saved again, so the config keeps the cleared
                                    // message and the global flag stays off.
                                    desactivarFirma(oConfigApp, ref oVarConfSis);
                                    oConfigApp.JsonVariables = JsonConvert.SerializeObject(oVarConfSis);

                                    oConfigNE.Save(oConfigApp);

                                    // A copy read back from the store after saving is handed to
                                    // the communications manager when one exists.
                                    ConfigApp oConfigAppLocal = oConfigNE.Get();

                                    if (oGestorComunicaciones != null)
                                    {
                                        oGestorComunicaciones.ConfigApp = oConfigAppLocal;
                                    }

                                    NAVISION_MasterMind_Config oMMCfg = oNAVISION_MasterMind_ConfigME.Get();
                                    bool bReportMM = oMMCfg != null && oMMCfg.EnviarReportMasterMind == (int)NAVISIONEnums.Enums.SiNo.SI;
                                    // Without a config, defaults turn the report and capture flags
                                    // on and debug off. Location tracking is switched on only when
                                    // IdObjTecnico is greater than zero.
                                    var oCfg = oConfigApp;
                                    if (oCfg == null)
                                    {
                                        oCfg = new ConfigApp();
                                        oCfg.EnviarReportTelrator = (int)NAVISIONEnums.Enums.SiNo.SI;
                                        oCfg.EnviarCapturasBeta = (int)NAVISIONEnums.Enums.SiNo.SI;
                                        oCfg.AccesoMinimoLock = (int)NAVISIONEnums.Enums.SiNo.SI;
                                        oCfg.PeticionTelratorDebug = 0;

                                        if (DataProvider.IdObjTecnico > 0) //con esto nos aseguramos que a los que no son maestros se les respeta el parametro de la tabla ConfigApp
                                        {
                                            oCfg.SeguimientoPathUbicacion = (int)NAVISIONEnums.Enums.SiNo.SI;
                                        }
                                    }

                                    // The mail notice shows when any of these holds: Telrator
                                    // report, beta captures, MasterMind report, debug request
                                    // equal to 1, or AccesoMinimoLock SI while neither plugin flag
                                    // is set. For example, with only AccesoMinimoLock SI and
                                    // _bPluginLocation true, the plain message is shown instead.
                                    bool bMandarMail = oCfg.EnviarReportTelrator == (int)NAVISIONEnums.Enums.SiNo.SI || (oCfg.EnviarCapturasBeta == (int)NAVISIONEnums.Enums.SiNo.SI) ||
                                    (oCfg.AccesoMinimoLock == (int)NAVISIONEnums.Enums.SiNo.SI && !(_bPluginLocation || _bPluginLocalDb)) || //aqui lo dejamos hasta que podamos comprobar que si se esta forzando un restart o no tras deshabilitar el servicio gps y base de datos
                                    bReportMM ||
                                    oCfg.PeticionTelratorDebug == 1;

                                    if (bMandarMail)
                                    {
                                        Consola.MostrarMensaje("Se mandara un email al terminar la revision indicando la demora en la misma y las capturas de pantalla realizadas para el visionado del metodo de trabajo.", msg, numeroParalelo, true, false, false, false);
                                    }
                                    else
                                    {
                                        Consola.MostrarMensaje(msg, "", numeroParalelo, true, false, false, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is shown to the user, and the handler then
                                    // ends.
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                                }
                            });

                            // Shows the signing question. This code is already on the UI thread,
                            // so the posted show runs after the current UI work.
                            RunOnUiThread(() =>
                            {
                                alerta.Create().Show();
                            });
                        }
                        else
                        {
                            // Path without signing: the same sync start and notice as the "No"
                            // answer. It also saves the zones' path variables, and it switches
                            // signing off only after the notice, even if the notice part throws.
                            try
                            {
                                int numeroParalelo = 3000;
                                string msg = "Se esta ejecutando una nueva tarea en paralelo que tardara un tiempo en ser completada.";

                                Consola.MostrarMensaje(msg);
                                ContinuarSincronizandoDeFormaParalela(pDialog, pForzarDescargaCompleta, false, operacion_al_finalizar);

                                // Saves the path variables of every zone in oListZonasFinal.
                                GestorArchivos.GuardarVariablesDePath(oListZonasFinal);

                                ConfigApp oConfigAppLocal = oConfigNE.Get();

                                if (oGestorComunicaciones != null)
                                {
                                    oGestorComunicaciones.ConfigApp = oConfigAppLocal;
                                }

                                NAVISION_MasterMind_Config oMMCfg = oNAVISION_MasterMind_ConfigME.Get();
                                bool bReportMM = oMMCfg != null && oMMCfg.EnviarReportMasterMind == (int)NAVISIONEnums.Enums.SiNo.SI;
                                var oCfg = oConfigApp;
                                if (oCfg == null)
                                {
                                    oCfg = new ConfigApp();
                                    oCfg.EnviarReportTelrator = (int)NAVISIONEnums.Enums.SiNo.SI;
                                    oCfg.EnviarCapturasBeta = (int)NAVISIONEnums.Enums.SiNo.SI;
                                    oCfg.AccesoMinimoLock = (int)NAVISIONEnums.Enums.SiNo.SI;
                                    oCfg.PeticionTelratorDebug = 0;

                                    if (DataProvider.IdObjTecnico > 0) //con esto nos aseguramos que a los que no son maestros se les respeta el parametro de la tabla ConfigApp
                                    {
                                        oCfg.SeguimientoPathUbicacion = (int)NAVISIONEnums.Enums.SiNo.SI;
                                    }
                                }

                                bool bMandarMail = oCfg.EnviarReportTelrator == (int)NAVISIONEnums.Enums.SiNo.SI || (oCfg.EnviarCapturasBeta == (int)NAVISIONEnums.Enums.SiNo.SI) ||
                                (oCfg.AccesoMinimoLock == (int)NAVISIONEnums.Enums.SiNo.SI && !(_bPluginLocation || _bPluginLocalDb)) || //aqui lo dejamos hasta que podamos comprobar que si se esta forzando un restart o no tras deshabilitar el servicio gps y base de datos
                                bReportMM ||
                                oCfg.PeticionTelratorDebug == 1;

                                if (bMandarMail)
                                {
                                    Consola.MostrarMensaje("Se mandara un email al terminar la revision indicando la demora en la misma y las capturas de pantalla realizadas para el visionado del metodo de trabajo.", msg, numeroParalelo, true, false, false, false);
                                }
                                else
                                {
                                    Consola.MostrarMensaje(msg, "", numeroParalelo, true, false, false, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                            }

                            // Placed outside the try, so the signing message is cleared and the
                            // config saved even when the notice part fails.
                            desactivarFirma(oConfigApp, ref oVarConfSis);
                            oConfigApp.JsonVariables = JsonConvert.SerializeObject(oVarConfSis);

                            oConfigNE.Save(oConfigApp);
                        }
                    });
                }, tokenTask)
                .ContinueWith((task) =>
                {
                    // Runs once the task body has posted its UI work. Everything below runs on the
                    // UI thread.
                    RunOnUiThread(() =>
                    {
                        // Closes the progress bar and shows the timing collected since the clock
                        // started.
                        FinalizarProgressBar();
                        TimeSpan span = Negocio.Global.StopClock("Fin sincronizacion completa de revision", true);
                        Consola.MostrarMensaje(Negocio.Global.FinishClock());

                        // Error text is wrapped in a CErr with Resultado and Mno set to 0 and the
                        // text as StackTrace, then shown as a sync notification.
                        if (!string.IsNullOrEmpty(mensaje_error))
                        {
                            Sincronizacion.Model.Sincro.CErr e = new Sincronizacion.Model.Sincro.CErr();
                            e.Resultado = 0;
                            e.Mno = 0;
                            e.StackTrace = mensaje_error;

                            Consola.MostrarMensaje(e, "", (int)NAVISIONEnums.Enums.IDNotificaciones.SINCRONIZACION, true);
                        }

                        //lanzamos el popup de comprobar sincro, por si ha habido un fallo en esta, mostrar los errores y guardarlos en el email
                        if (oVarConfSis != null)
                        {
                            // The sync check runs only with sync settings present and no error
                            // text. It fills lst_tipos_acciones_error from those settings.
                            if (oVarConfSis.NAVISION_Conf_Sincro != null && string.IsNullOrEmpty(mensaje_error))
                            {
                                Negocio.Global.NAVISION_Conf_SincroNE.ObtenerLstAccioneErrorSincronizacion(oVarConfSis.NAVISION_Conf_Sincro);

                                // When error actions exist: guardando is set, the sync check is
                                // shown, the files are closed, pending tasks are cancelled and the
                                // provider is released. The open data set is queued for disposal,
                                // the selection paths are cleared and the revision sync runs
                                // again.
                                if (oVarConfSis.NAVISION_Conf_Sincro.lst_tipos_acciones_error.Count > 0)
                                {
                                    // With this flag set, the pre-close case below skips
                                    // PreCerrarRevision.
                                    guardando = true;

                                    Consola.ComprobarSincro(false, false);

                                    GestorArchivos.Close(true);
                                    GestorArchivos.Close(true);
                                    ToDispose();
                                    // Taken before Dispose2 so the queue can dispose this data set
                                    // once it is no longer the open one.
                                    var dataset = GestorArchivos.ArchivoDatRevision.Ds;
                                    DataProvider.Dispose2(true, this);
                                    EncolarDataSetAEliminarYEliminarSiEsPosible(dataset);

                                    GestorArchivos.LimpiarRutasSeleccionActual();
                                    // decimal.Parse("0") is 0m. The last argument is true only for
                                    // sync-and-pre-close.
                                    SincronizadorRevision.Sincronizar(decimal.Parse("0"), true, true, -9, true, decimal.Parse("0"), operacion_al_finalizar == (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar);
                                }
                            }
                        }

                        //tras la sincro completa, pasamos a realizar las tareas oportunas
                        switch (operacion_al_finalizar)
                        {
                            // Error text forces guardando back to false, so PreCerrarRevision
                            // still runs. For example, a sync-and-pre-close with no errors keeps
                            // guardando true from ContinuarSincronizandoDeFormaParalela and skips
                            // it. Either way the flag ends as false.
                            case ((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar): //Sincronizar completo y lanzamos actividad de cierre de revision
                                {
                                    if (!string.IsNullOrEmpty(mensaje_error))
                                    {
                                        guardando = false;
                                    }

                                    ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                                    if (!guardando)
                                    {
                                        // Clears the current selection paths before the pre-close
                                        // opens the revision file again.
                                        GestorArchivos.LimpiarRutasSeleccionActual();

                                        PreCerrarRevision(true);
                                    }

                                    guardando = false;
                                    Consola.WriteLine("PreCerrarRevision");
                                    break;
                                }
                            case (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYSalirAlListado: //Sincronizar completo y volvemos al listado de revisiones pendientes de cerrar
                                {
                                    // Saves the local changes and restarts the activity to return
                                    // to the list.
                                    Global.GuardarCambiosLocalesGeneralDirecto();
                                    RestartActivity();
                                    break;
                                }
                            // Before reopening, the server date is checked against the allowed
                            // days. Then ReAbrirRevision runs on the server, or the user is told
                            // why the revision cannot be reopened.
                            case (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYReAbrir: //Sincronizar completo y lanzamos proceso de reabrir revision
                                {
                                    try
                                    {
                                        string mensaje;
                                        Entidades.Mensaje msg;
                                        bool bRecuperar = true;
                                        int dias = 0;
                                        NAVISION_MasterMind_Config cfg = oNAVISION_MasterMind_ConfigME.Get();
                                        if (cfg != null)
                                        {
                                            // A non-positive day count triggers the limit check.
                                            // With no MasterMind config, the reopen is always
                                            // attempted.
                                            dias = DataProvider.GetDiasFechaHoraServidor();
                                            if (dias <= 0)
                                            {
                                                int diasPermitidos = IntExtensions.ToInt32(cfg.DiasPermitidosReAbrirRevision);
                                                if (diasPermitidos > 0)
                                                {
                                                    // The refusal compares the absolute day count with
                                                    // the limit. For example, dias −10 with 7 allowed
                                                    // gives 10 > 7, so the reopen is refused, while dias
                                                    // −5 passes.
                                                    if (dias * -1 > diasPermitidos)
                                                    {
                                                        bRecuperar = false;
                                                        msg = Negocio.RevisionNE.MensajesError(Enums.MensajesError.CERRADA_POR_MAESTRO.GetHashCode());
                                                        // #NUM# is replaced with dias as it stands, so the
                                                        // shown number carries its sign.
                                                        mensaje = msg.Texto.Replace("#NUM#", Convert.ToString(dias));
                                                        Consola.MostrarMensaje(mensaje, "", 0, true, false, false, false);
                                                    }
                                                }
                                                else
                                                {
                                                    // A limit of zero or less refuses every non-positive
                                                    // day count.
                                                    bRecuperar = false;
                                                    msg = Negocio.RevisionNE.MensajesError(Enums.MensajesError.CERRADA_POR_MAESTRO.GetHashCode());
                                                    mensaje = msg.Texto.Replace("#NUM#", Convert.ToString(dias));
                                                    Consola.MostrarMensaje(mensaje, "", 0, true, false, false, false);
                                                }
                                            }
                                        }
                                        // After a refusal, rotation is unlocked. A technician
                                        // (IdObjTecnico greater than zero) gets a message chosen
                                        // by whether the whole-revision file is editable.
                                        if (!bRecuperar)
                                        {
                                            Global.QuitarFijacionRotacion(this);
                                            if (DataProvider.IdObjTecnico > 0)
                                            {
                                                DataProvider.Open(oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista, 0, oRevision.Codigo, false);
                                                var editable = GestorArchivos.ArchivoDatRevision.EsEditable;
                                                if (editable)
                                                {
                                                    Consola.MostrarMensaje("La revisión ya se encuentra cerrada ¿desea reabrirla?", "", 0, true, true, true, true);
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("La revisión ya se encuentra cerrada, no la puede reabrir.", "", 0, true, false, false, false);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int idRevision = 0;
                                            //tras hacer la sincro completa, intentamos reabrir la revision
                                            msg = oRevisionNE.ReAbrirRevision(oRevision.IdObjeto, out idRevision);
                                            if (msg.Texto.Equals("OK"))
                                            {
                                                // With indexed dat files, a finalized local dat is
                                                // built from the first zone, and its data set is
                                                // queued for disposal.
                                                if (GestorArchivos.ConIndexados_Dat)
                                                {
                                                    var ds = GestorArchivos.CrearArchivoLocalDatFinalizado(oListZonasFinal[0]);
                                                    EncolarDataSetAEliminarYEliminarSiEsPosible(ds);
                                                }

                                                mensaje = "La revisión volverá a ser una revisión pendiente.";
                                                mensaje += System.Environment.NewLine;
                                                mensaje += "¿Desea continuar con la acción?";
                                                Consola.MostrarMensaje(mensaje, "", idRevision, true, true, true, false);
                                            }
                                            else
                                            {
                                                // On a server refusal, rotation is unlocked and the
                                                // returned text is shown with #NUM# replaced.
                                                Global.QuitarFijacionRotacion(this);
                                                mensaje = msg.Texto.Replace("#NUM#", Convert.ToString(dias));
                                                Consola.MostrarMensaje(mensaje, "", 0, true, false, false, false);
                                            }
                                        }

                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in the reopen case is logged, and the switch
                                        // then ends.
                                        Datos.Consola.WriteLine("PreCerrarRevision:" + ex.Message);
                                        break;
                                    }
                                }
                        }
                    });
                }, tokenTask);


            }
            catch (Exception ex)
            {
                // Only catches errors thrown while the task is being set up. Exceptions inside the
                // task or its continuation do not reach this block.
                Datos.Consola.WriteLine("Error al intentar sincronizar revision completa:" + ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation. With a fast connection, it syncs and finalizes the local dat when
        /// indexed files are in use, then starts the ReAbrirRevision screen and finishes this one.
        /// Without a connection it only shows a message.
        /// </summary>
        public void ReAbrirRevision()
        {
            try
            {
                bool guardado = false;

                Dialog dialogConfirmacion = new TelratorDialog(this, (int)NAVISIONEnums.Enums.Tema.AZUL); //pasamos por constructor el tema, sino casca
                dialogConfirmacion.SetTitle("Telrator");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogConfirmacionTwo);

                FlatButton btnConfirmar = (FlatButton)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSi);
                // Both buttons take the app's current FlatUI theme.
                btnConfirmar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                TextView texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textDialogConfirmacionTwo);
                // The text view is optional in this layout, so its text is set only when it is
                // found.
                if (texto != null)
                {
                    texto.Text = "¿Seguro quiere reabrir la revision actual?";
                }

                btnConfirmar.Click += (a, b) =>
                {
                    if (Negocio.Global.HayConexionInternetRapida())
                    {
                        try
                        {
                            // Replaced by the finalized dat's data set when indexed dat files are
                            // in use.
                            var ds = new dsSincronizacion();
                            if (GestorArchivos.ConIndexados_Dat)
                            {
                                bool bSeCierraRevision = true;
                                // Selection paths are cleared before the sync. The zone revision
                                // is closed before the finalized dat is built from the first zone.
                                GestorArchivos.LimpiarRutasSeleccionActual();
                                SincronizadorRevision.SincronizarAsincrono(bSeCierraRevision, sincronización_sólo_campos_modificados, true, false);
                                GestorArchivos.CloseZonaRevision();
                                ds = GestorArchivos.CrearArchivoLocalDatFinalizado(oListZonasFinal[0]);
                            }

                            dialogConfirmacion.Dismiss();

                            Intent intent = new Intent(this.BaseContext, typeof(aaaaaaaaaaaaaa.ReAbrirRevision));
                            intent.PutExtra("IdCentro", oRevision.IdObjCentro);
                            intent.PutExtra("FechaPrevista", oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2());
                            intent.PutExtra("IdPeriodicidad", oRevision.IdObjPeriodicidad);
                            intent.PutExtra("IdRevisionPlanificada", oRevision.IdObjeto);
                            intent.PutExtra("CodigoRevision", oRevision.Codigo);
                            intent.AddFlags(ActivityFlags.SingleTop);
                            intent.AddFlags(ActivityFlags.ClearTop);
                            // StartActivity asks for no result. Finish then removes this screen so
                            // the reopen screen replaces it.
                            StartActivity(intent);

                            try
                            {
                                OverridePendingTransition(0, 0);
                            }
                            catch (Exception ex)
                            {
                                //ignoramos excepcion de transicion
                            }

                            Finish();
                        }
                        catch (Exception ex)
                        {
                            // Any error during the reopen preparation is shown in an alert with
                            // the stack trace.
                            AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                            alerta.SetTitle("Error Descarga Revision");
                            alerta.SetMessage(ex.StackTrace);
                            alerta.SetPositiveButton("OK", (senderAlert, args) => { });
                            Dialog dialog = alerta.Create();
                            dialog.Show();
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet", "", 0, true, false, false, false);
                    }
                };

                FlatButton btnCancelar = (FlatButton)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNo);
                btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelar.Click += (a, b) =>
                {
                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al intentar reabrir revision:" + ex.Message);
            }
        }

        /// <summary>
        /// On an unhandled Java exception, local changes are saved and the activity restarted. Any
        /// failure here is ignored.
        /// </summary>
        private void ExcepcionNoControlada(object sender, Android.Runtime.RaiseThrowableEventArgs args)
        {
            try
            {
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                RestartActivity();
            }
            catch (Exception ex)
            {
                //es que ya quitaron la aplicacion... :S
            }
        }

        /// <summary>
        /// Switches the icon of the menu item at index 1 by activity type: "trabajando", "parada"
        /// or "desplazamiento". Other types leave the icon unchanged, and an invalid cast or
        /// missing item is swallowed.
        /// </summary>
        private void ActividadCambiada(object sender, EventArgs args)
        {
            try
            {
                ActivityChangeEventArgs actividad = (ActivityChangeEventArgs)args;
                if (oMenuConfig != null)
                {
                    IMenuItem item = oMenuConfig.GetItem(1);
                    switch (actividad.TipoActividad)
                    {
                        case "trabajando":
                            item.SetIcon(Resource.Drawable.icon_ganttA);
                            break;
                        case "parada":
                            item.SetIcon(Resource.Drawable.icon_gantt);
                            break;
                        case "desplazamiento":
                            item.SetIcon(Resource.Drawable.icon_gantt_car);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads the mensaje field left by the download. "OK", or any text containing "OK2", opens
        /// the ZXing SCAN intent with request code 8200. "NO" shows a failure message, and any
        /// other text is shown as it stands.
        /// </summary>
        private void DescargaEquiposFinalizada(Task<string> task)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    UIHelper.FinalizarProgressBar();
                    if (mensaje == "OK" || mensaje.Contains("OK2"))
                    {
                        try
                        {
                            Intent intent = null;
                            try
                            {
                                // The scanner package in PaqueteBarcode2 is tried first. If
                                // starting it throws, PaqueteBarcode is tried next.
                                intent = new Intent("com.google.zxing.client.android.SCAN");
                                intent.SetPackage(Global.PaqueteBarcode2);
                                StartActivityForResult(intent, 8200);
                            }
                            catch (Exception ex1)
                            {
                                try
                                {
                                    intent.SetPackage(Global.PaqueteBarcode);
                                    StartActivityForResult(intent, 8200);
                                }
                                catch (Exception ex2)
                                {
                                    // When both packages fail, the first error is rethrown so the
                                    // outer catch shows the install message.
                                    throw ex1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "");
                        }
                    }
                    else if (mensaje == "NO")
                    {
                        Consola.MostrarMensaje("No se pudieron descargar los datos de equipos", "Telrator");
                    }
                    else
                    {
                        Consola.MostrarMensaje(mensaje, "Telrator");
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// Unlocks rotation and closes the text dialog if there is one. Errors are shown to the
        /// user.
        /// </summary>
        private void CerrarDialogoTexto(object a, EventArgs b)
        {
            try
            {
                Global.QuitarFijacionRotacion(this);
                if (dialogTexto != null)
                {
                    dialogTexto.Dismiss();
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }

        }

        /// <summary>
        /// Refreshes the zone list, expands the group the adapter marks, closes the progress bar
        /// and shows the repaint timing when there is any.
        /// </summary>
        private void RepintarZonasFinalizado(Task task)
        {
            RunOnUiThread(() =>
            {
                oAdapter.NotifyDataSetChanged();
                lstDetalleRevision.Invalidate();

                do
                {
                    // si no terminamos no damos la opción de abrir los grupos de equipos
                }
                while (!oAdapter.AreAllItemsEnabled());

                // −1 means no group to expand.
                var grupoExpandir = DetalleRevisionListViewAdapter.GrupoExpandir;
                if (grupoExpandir != -1)
                {
                    lstDetalleRevision.ExpandGroup(grupoExpandir);
                }

                FinalizarProgressBar();

                // The timing message is shown only when FinishClock returns text.
                Negocio.Global.StopClock("Fin repintar datos en grupos de zonas de revision", true);
                string msgBD = Negocio.Global.FinishClock();
                if (!string.IsNullOrEmpty(msgBD))
                {
                    Consola.MostrarMensaje(msgBD);
                }
            });

        }

        bool bVisible = true;
        bool bRequiereSincronizarZona = true;

        /// <summary>
        /// Same action as the direct handler, with null sender and args. Errors are only logged.
        /// </summary>
        private void AgregarEquiposCodigoBarras_Click(object sender, EventArgs e)
        {
            try
            {
                ClickAgregarEquiposCodigoBarras(null, null);
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Opens the price lookup page in VisorWeb with request code 5000, once and only with a
        /// connection. The URL is built for the revision's client and centre, and the viewer keeps
        /// its cache.
        /// </summary>
        private void ConsultarPrecio_Click(object sender, EventArgs e)
        {
            try
            {
                if (!bUsandoVisor)
                {
                    if (!DataProvider.Desconectado)
                    {
                        bUsandoVisor = true;
                        string sUrl = SyncroServiceCliente.GetUrlprivoLor("", "", "ven_consulta_rapida_precios", 0, oRevision.Centro.IdObjCliente,oRevision.IdObjCentro.ToString());

                        Intent o_Browser_Activity = new Intent(this, typeof(aaaaaaaaaaaaaa.VisorWeb));
                        o_Browser_Activity.PutExtra("url", sUrl);
                        o_Browser_Activity.PutExtra("borrar_cache", false);
                        o_Browser_Activity.PutExtra("titulo", "TELRATOR - Consultar precio");
                        o_Browser_Activity.AddFlags(ActivityFlags.BroughtToFront);
                        this.StartActivityForResult(o_Browser_Activity, 5000);

                    }
                    else
                    {
                        Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet", "", 0, true, false, false, false);
                    }
                }

            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }
        static TelratorDialog dialogTextoFirmar = null;
        /// <summary>
        /// Public static, so these signature points and images can be read and set without an
        /// instance of this screen.
        /// </summary>
        public static PointF[] oPointsFirmaCliente = null;
        public static PointF[] oPointsFirmaTecnico = null;
        public static byte[] firma_cliente = null;
        public static byte[] firma_tecnico = null;
    }
}
