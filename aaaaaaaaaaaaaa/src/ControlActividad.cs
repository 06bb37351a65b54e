/*
 * Tracks a technician's activity state (end of day, travelling, working, stopped) and records each
 * change with its location, linked job and notes, either from a dialog or from automatic tracking.
 * The constructor builds the dialog: icon taps switch the shared static state at once, and the
 * Travelling and Working icons fill a job combo from CArgarDiccionarioCodigosTrabajo's
 * text-to-code map. The change button derives the code, link type and notes and calls
 * CambiarActividad, which writes the row through GPSNE and logs the time of the state being left
 * against its job. The static automatic methods reach CambiarActividadAutomatico without a dialog,
 * and all paths share LOCKActividadAutomatica, intActividadActual and oTrabajo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Entidades;
using Negocio;
using FlatUI;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// One instance exists per opened dialog and keeps that dialog's selection in instance fields.
    /// The static fields carry the current state between dialogs and to the automatic methods,
    /// which run without any instance.
    /// </summary>
    public class ControlActividad
    {
        /// <summary>
        /// Every handler finds its views through this dialog, so the FindViewById calls in the
        /// handlers work only while it exists.
        /// </summary>
        private Dialog oDialogActividad;
        private Activity oActivity;

        /// <summary>
        /// These are the display texts for the job combo. CArgarDiccionarioCodigosTrabajo clears
        /// and refills the list, and the Travelling and Working handlers hand it to the combo right
        /// after that refill.
        /// </summary>
        private List<string> oListaTrabajos = new List<string>();
        /// <summary>
        /// These are the sites passed by the caller. A null or empty list makes both
        /// CArgarDiccionarioCodigosTrabajo and BuscarCentro fall back to every stored site.
        /// </summary>
        private List<Centro> oListaCentros = new List<Centro>();

        /// <summary>
        /// Only the Travelling combo handler writes this work type. CambiarActividad reads it for
        /// link types outside its switch. It keeps the last value set on this instance and is 0
        /// until the first selection.
        /// </summary>
        private int intIdTipoTrabajo;
        /// <summary>
        /// The destination site. It is set by the Centro combo event, by a Travelling job
        /// selection, by BuscarCentro and, when the stored state is Travelling, by
        /// CargarDatosActividad.
        /// </summary>
        private Centro oCentro;
        /// <summary>
        /// The linked job, either a RevisionPlanificadaTecnico or a DataRow from one of the other
        /// job tables. When the stored state is Working and has a code, CargarDatosActividad
        /// replaces it with the looked-up object.
        /// </summary>
        private object oAccionVinculada;
        private object oAccionVinculadaAnterior;

        /// <summary>
        /// This dialog's menu item. CambiarActividad sets its icon once a row has been written.
        /// </summary>
        private IMenuItem oItemMenu;

        /// <summary>Test mode: screens show extra progress messages. Nothing in the code turns it on.</summary>
        public static bool ModoPruebas;

        public delegate void SelectItemComboHandler(object sender, SelectItemComboEventArgs e);
        /// <summary>
        /// Raised by CargarComboLista only when a real item, not the placeholder, is picked. The
        /// constructor subscribes a handler that reacts only to Centro items.
        /// </summary>
        public event SelectItemComboHandler SelectItemComboEvent;

        /// <summary>
        /// These numbers are stored as IdObjTipoActividad in the activity rows. The time-logging
        /// code compares the stored value with 1 and 2 directly, so it depends on Desplazamiento
        /// and Trabajando keeping these values.
        /// </summary>
        public enum eTipoActividad
        {
            FinJornada = 0,
            Desplazamiento = 1,
            Trabajando = 2,
            EnParada = 3,
        }

        /// <summary>
        /// This static event is raised by the automatic methods with a null sender and an
        /// ActivityChangeEventArgs that carries the state word and the job code or site
        /// description.
        /// </summary>
        public static event ActivityChangeEventHandler ActivityChangeEvent;

        public delegate void ActivityChangeEventHandler(object sender, EventArgs e);

        /// <summary>
        /// -1 means no state is known yet. The menu then shows the travelling icon with no title.
        /// </summary>
        private static int intActividadActual = -1;
        /// <summary>
        /// Holds a snapshot of the state taken when the last dialog opened. Cancel and the dialog's
        /// cancel event copy it back into intActividadActual.
        /// </summary>
        private static int intActividadAnterior = -1;

        /// <summary>
        /// Static site access. The constructor and the Travelling and Working icon handlers replace
        /// it with a new instance.
        /// </summary>
        private static CentroNE oCentroNE = new CentroNE();
        
        private bool bMismoEstado;

        /// <summary>
        /// The open-job lists passed by the caller, one per job kind. Any of them may be null, and
        /// a null list is then skipped when the combo texts are built.
        /// </summary>
        private List<RevisionPlanificadaTecnico> oListRevisiones = new List<RevisionPlanificadaTecnico>();
        private List<System.Data.DataRow> oListCorrectivos = new List<System.Data.DataRow>();
        private List<System.Data.DataRow> oListInstalaciones = new List<System.Data.DataRow>();
        private List<System.Data.DataRow> oListAvisos = new List<System.Data.DataRow>();
        private List<System.Data.DataRow> oListRecogidas = new List<System.Data.DataRow>();
        private List<System.Data.DataRow> oListEntregas = new List<System.Data.DataRow>();
        private List<Trabajo> oListaTrabajosFull = new List<Trabajo>();

        /// <summary>
        /// These static business objects are shared by every instance and by the automatic methods.
        /// Several methods assign fresh instances, and some call refreshDataSource, before doing
        /// lookups, so a reference copied elsewhere can point to an older instance.
        /// </summary>
        private static Negocio.RevisionPlanificadaTecnicoNE oRevisionNE = new RevisionPlanificadaTecnicoNE();
        private static Negocio.AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        private static Negocio.RecogidaNE oRecogidaNE = new RecogidaNE();
        private static Negocio.EntregaNE oEntregaNE = new EntregaNE();
        private static Negocio.ConfigNE oConfigNE = new Negocio.ConfigNE();
        private static Negocio.AvisoNE oAvisosNE = new Negocio.AvisoNE();
        private static Negocio.RegistroTiempoTrabajoNE oRegistroTiempoNE = new RegistroTiempoTrabajoNE();
        private static Negocio.NAVISION_MasterMind_PlanificacionNE oNAVISION_MasterMind_PlanificacionNE = new NAVISION_MasterMind_PlanificacionNE();
        private static Negocio.NAVISION_MasterMind_ConfigNE oNAVISION_MasterMind_ConfigME = new NAVISION_MasterMind_ConfigNE();

        /// <summary>
        /// Maps each combo display text to the bare job code, for example "R12 - &lt;site
        /// description&gt;" to "R12". The Travelling and Working handlers and the change button use
        /// it to turn a selection back into a code.
        /// </summary>
        private Dictionary<string,string> oDicCodigosTrabajos=new Dictionary<string,string>();
        private Dictionary<string,string> oDicTextoCodigoTrabajos = new Dictionary<string,string>();

        /// <summary>
        /// Static, so a job picked in one dialog is still set when the next dialog opens and when
        /// CambiarActividad or an automatic call reads it later.
        /// </summary>
        private static string oTrabajo = "";
        /// <summary>
        /// Holds the last menu item passed to a constructor, kept statically so the automatic
        /// methods can switch the icon without an instance. It stays null until a dialog has been
        /// built.
        /// </summary>
        private static IMenuItem oItemMenuIcono = null;

        /// <summary>
        /// Exposes the shared current state to other screens. Setting it does not change any menu
        /// icon.
        /// </summary>
        public static int ActividadActual { set { intActividadActual = value; } get { return intActividadActual; } }
        /// <summary>Set while the job list refreshes all its jobs (its refresh icon).</summary>
        public static bool bActualizandoTodo;
        /// <summary>
        /// Setting TrabajoActual from outside changes what the change button and CambiarActividad
        /// read as the selected job.
        /// </summary>
        public static string TrabajoActual { set { oTrabajo = value; } get { return oTrabajo; } }

        /// <summary>
        /// A C# lock can be re-entered by the thread that holds it, which lets the Directo methods
        /// keep it while CambiarActividadAutomatico takes it again.
        /// </summary>
        private static readonly object LOCKActividadAutomatica = new object();
        /// <summary>
        /// Re-entry guards, one for each automatic kind, checked before starting and cleared in
        /// finally blocks.
        /// </summary>
        private static bool bRegistrandoTrabajoRegistroAutomatico = false;
        private static bool bRegistrandoParadaRegistroAutomatico = false;
        private static bool bRegistrandoDesplazamientoRegistroAutomatico = false;
        /// <summary>
        /// A single-slot semaphore around the background automatic registrations, released in their
        /// UI continuations.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _semaphoreSlimRegistraActividadAutomatica = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Sets the menu icon from the static state. An unknown state (-1) shows the travelling
        /// icon, and errors leave the menu as it was.
        /// </summary>
        public static void ConfigurarEstadoInicial(IMenuItem oActividadMenu)
        {
            try
            {
                // The item is made visible first, so a state that matches no case still shows the
                // item with its previous icon.
                oActividadMenu.SetVisible(true);
                // A value outside -1 to 3 matches no case and leaves the icon unchanged.
                switch (intActividadActual)
                {
                    case (int)eTipoActividad.FinJornada:
                        oActividadMenu.SetIcon(Resource.Drawable.icono_fin_de_jornada_Menu);
                        break;
                    case (int)eTipoActividad.Desplazamiento:
                        oActividadMenu.SetIcon(Resource.Drawable.icono_menu_desplazamiento);
                        break;
                    case (int)eTipoActividad.Trabajando:
                        oActividadMenu.SetIcon(Resource.Drawable.icono_trabajando_menu);
                        break;
                    case (int)eTipoActividad.EnParada:
                        oActividadMenu.SetIcon(Resource.Drawable.icono_parada_menu);
                        break;
                    case -1:
                        oActividadMenu.SetIcon(Resource.Drawable.icono_menu_desplazamiento);
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds and shows the activity dialog. All list parameters are optional: when the site
        /// list is null or empty, sites are loaded from storage, and a null job list is skipped.
        /// </summary>
        public ControlActividad(Activity pActivity, IMenuItem pItemMenu, object pAccionVinculada = null, List<Centro> pListaCentros = null, List<RevisionPlanificadaTecnico> pListRevisiones = null, List<System.Data.DataRow> pListCorrectivos = null, List<System.Data.DataRow> pListInstalaciones = null, List<System.Data.DataRow> pListAvisos = null, List<System.Data.DataRow> pListRecogidas = null, List<System.Data.DataRow> pListEntregas = null, List<Trabajo> pListTrabajos = null)
        {
            // If any step fails, including CargarDatosActividad, which rethrows, the catch at the
            // end swallows the error. The rotation lock and Show are then never reached, so no
            // dialog appears.
            try
            {
                oItemMenu = pItemMenu;
                // Kept statically for the automatic methods, which have no instance and reach the
                // menu only through this field.
                oItemMenuIcono = pItemMenu;

                // The previous state is saved before the dialog opens, so that cancelling or
                // dismissing can restore it. Tapping an icon changes the static state straight
                // away, before the change is confirmed.
                intActividadAnterior = intActividadActual;
                // oAccionVinculada is still null here, because it is assigned from
                // pAccionVinculada only further down, so the first restore point is null. The
                // Travelling icon refreshes it later.
                oAccionVinculadaAnterior = oAccionVinculada;
                // The lists are stored by reference and not copied, so changes the caller makes to
                // them show up in the next CArgarDiccionarioCodigosTrabajo run.
                oListaCentros = pListaCentros;
                oListRevisiones = pListRevisiones;
                oListCorrectivos = pListCorrectivos;
                oListInstalaciones = pListInstalaciones;
                oListAvisos = pListAvisos;
                oListRecogidas = pListRecogidas;
                oListEntregas = pListEntregas;
                oListaTrabajosFull = pListTrabajos;

                // Combo handlers registered earlier on UIHelper are cleared, so each dialog starts
                // with no stale selection callbacks.
                UIHelper.ResetComboEvents();

                oCentroNE = new CentroNE();
                //Panel
                oDialogActividad = new TelratorDialog(pActivity, (int)DialogStyle.FullAd);
                oDialogActividad.SetTitle("Control de Actividad");
                // Cancelable, so the back key raises CancelEvent, and the handler below then
                // undoes the icon taps.
                oDialogActividad.SetCancelable(true);
                // The content view must be set before any FindViewById below. Without it, the
                // lookups find no views and the first dereference sends control to the final
                // catch.
                oDialogActividad.SetContentView(Resource.Layout.ActividadUI);
                // Cancelling through back or an outside tap restores the saved state, in the same
                // way as the Cancel button.
                oDialogActividad.CancelEvent += delegate
                {
                    try
                    {
                        // The state and the linked job both go back to their restore points, which
                        // undoes any icon taps made in this dialog.
                        intActividadActual = intActividadAnterior;
                        oAccionVinculada = oAccionVinculadaAnterior;
                        if (oDialogActividad != null)
                        {
                            oDialogActividad.Dismiss();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                };

                // Stored here so that the click handlers, which run later, can reach the activity
                // for toasts and combo adapters.
                oActivity = pActivity;

                // Control de la clase (AccionVinculada)
                oAccionVinculada = pAccionVinculada;
                // Local Opciones
                Spinner cmbActividad = (Spinner)oDialogActividad.FindViewById(Resource.Id.cmbActividad);
                // The combo stays hidden until Travelling or Working is tapped, because only those
                // states take a job.
                cmbActividad.Visibility = ViewStates.Invisible;
                ImageView img_finjornada = (ImageView)oDialogActividad.FindViewById(Resource.Id.img_finjornada);
                ImageView img_desplazamiento = (ImageView)oDialogActividad.FindViewById(Resource.Id.img_desplazamiento);
                ImageView img_trabajando = (ImageView)oDialogActividad.FindViewById(Resource.Id.img_trabajando);
                ImageView img_parada = (ImageView)oDialogActividad.FindViewById(Resource.Id.img_parada);

                // Highlights the icon of the stored state and sets the matching menu icon. For -1
                // no dialog icon is highlighted, and the icons keep the layout's images.
                switch (intActividadActual)
                {
                    case (int)eTipoActividad.FinJornada:
                        {
                            // The menu icon is reset to the stored state each time a dialog opens,
                            // whatever it showed before.
                            oItemMenu.SetIcon(Resource.Drawable.icono_fin_de_jornada_Menu);

                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_seleccionado));
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));
                            break;
                        }
                    case (int)eTipoActividad.Desplazamiento:
                        {
                            oItemMenu.SetIcon(Resource.Drawable.icono_menu_desplazamiento);

                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_desplazamiento_selecionado));
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));
                            break;
                        }

                    case (int)eTipoActividad.Trabajando:
                        {
                            oItemMenu.SetIcon(Resource.Drawable.icono_trabajando_menu);

                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_selecionado));
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));

                            // When the dialog opens in Working, the job list is loaded so that the
                            // display texts stored in later state can be resolved.
                            CArgarDiccionarioCodigosTrabajo();
                            break;
                        }
                    case (int)eTipoActividad.EnParada:
                        {
                            oItemMenu.SetIcon(Resource.Drawable.icono_parada_menu);

                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_selecionado));
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            break;
                        }

                    case -1:
                        {
                            oItemMenu.SetIcon(Resource.Drawable.icono_menu_desplazamiento);
                            break;
                        }
                }



                //Control desde pantalla
                SelectItemComboEvent += new SelectItemComboHandler(
                        (object sender, SelectItemComboEventArgs e) =>
                        {
                            // This handler listens to the instance's own combo event. Other
                            // parameter types are ignored and failures are swallowed, so a bad
                            // selection leaves the destination text as it was.
                            try
                            {
                                // The parameter type is matched by its simple class name, so only
                                // objects whose class is named Centro update the destination.
                                if (e.Parameter.GetType().Name.Equals("Centro"))
                                {
                                    oCentro = (Centro)e.Parameter;
                                    if (oCentro != null)
                                    {
                                        TextView txtDestino = (TextView)oDialogActividad.FindViewById(Resource.Id.txtDestino);
                                        // Only the site description is shown here. The Working
                                        // handler later writes a longer line with code, site and
                                        // address into the same view.
                                        txtDestino.Text = "Destino: " + oCentro.Descripcion;
                                    }


                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        });





                // Local Buscar centro
                {
                    // The site search icon starts hidden and every state handler hides it again,
                    // so no tap reveals it.
                    ImageView imgBuscarCentro = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgBuscarCentro);

                    imgBuscarCentro.Visibility = ViewStates.Gone;

                    // Local Título
                    TextView txtTitulo = (TextView)oDialogActividad.FindViewById(Resource.Id.txtActividad);
                    TextView txtCambiarA = (TextView)oDialogActividad.FindViewById(Resource.Id.txtCambiarA);
                    // The header shows the state saved at open time and does not change when icons
                    // are tapped. Only the "Cambiar a" text follows the taps.
                    switch (intActividadActual)
                    {
                        case (int)eTipoActividad.FinJornada:
                            ImageView imgActividadActual = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgActividadActual);
                            imgActividadActual.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            txtTitulo.Text = "Fin de Jornada";
                            break;

                        case (int)eTipoActividad.Desplazamiento:
                            ImageView imgActividadActual1 = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgActividadActual);
                            imgActividadActual1.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            txtTitulo.Text = "Desplazamiento";
                            break;

                        case (int)eTipoActividad.Trabajando:
                            ImageView imgActividadActual2 = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgActividadActual);
                            imgActividadActual2.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            txtTitulo.Text = "Trabajando";
                            break;

                        case (int)eTipoActividad.EnParada:
                            ImageView imgActividadActual3 = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgActividadActual);
                            imgActividadActual3.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));
                            txtTitulo.Text = "En Parada";
                            break;

                        case -1:
                            ImageView imgActividadActual4 = (ImageView)oDialogActividad.FindViewById(Resource.Id.imgActividadActual);
                            // With no known state, the current-state image and title are cleared.
                            imgActividadActual4.SetImageDrawable(null);
                            txtTitulo.Text = "";
                            break;
                    }

                    // Local Fin de Jornada
                    img_finjornada.Click += delegate
                    {
                        // End of day takes no job, so the combo is hidden and nothing is loaded.
                        // The change button then sends the chosen site, if there is one, or an
                        // empty code.
                        try
                        {
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_seleccionado));
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));

                            imgBuscarCentro.Visibility = ViewStates.Gone;

                            // bMismoEstado records whether the user tapped the state they were
                            // already in.
                            if (intActividadActual == (int)eTipoActividad.FinJornada)
                            {
                                bMismoEstado = true;
                            }
                            else
                            {
                                bMismoEstado = false;
                            }

                            intActividadActual = (int)eTipoActividad.FinJornada;
                            cmbActividad.Visibility = ViewStates.Invisible;
                            txtCambiarA.Text = "Cambiar a: Fin de Jornada";
                        }
                        catch (System.Exception)
                        {
                        }
                    };

                    // Local Desplazamiento
                    img_desplazamiento.Click += delegate
                    {
                        // Each Travelling tap rebuilds the job texts, so jobs added to the passed
                        // lists since the last tap appear.
                        try
                        {
                            // Earlier combo handlers are dropped before a new one is added, so
                            // only this state's selection handler reacts to the combo.
                            UIHelper.ResetComboEvents();

                            oCentroNE = new CentroNE();
                            // This image only marks the tap. The header image still shows the
                            // state from open time.
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_desplazamiento_selecionado));
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));
                            // The current link is saved as the restore point before the Travelling
                            // selection replaces it.
                            oAccionVinculadaAnterior = oAccionVinculada;

                            // The comparison reads intActividadActual before it is overwritten two
                            // steps later.
                            if (intActividadActual == (int)eTipoActividad.Desplazamiento)
                            {
                                bMismoEstado = true;
                            }
                            else
                            {
                                bMismoEstado = false;
                            }

                            intActividadActual = (int)eTipoActividad.Desplazamiento;
                            // The combo is shown because Travelling takes a job, and the
                            // destination site is derived from that job.
                            cmbActividad.Visibility = ViewStates.Visible;

                            // Must run before the combo is filled, because CargarComboListaString
                            // reads oListaTrabajos, which this call clears and refills.
                            CArgarDiccionarioCodigosTrabajo();

                            UIHelper.CargarComboListaString("Trabajo", cmbActividad, oListaTrabajos, true, oActivity);
                            // UIHelper's event is static. The handler added here stays subscribed
                            // until ResetComboEvents runs again, which happens on the next
                            // Travelling tap or after a successful change.
                            UIHelper.SelectItemComboEvent += new UIHelper.SelectItemComboHandler(
                                    (object combo, SelectItemComboEventArgs param) =>
                                    {
                                        try
                                        {
                                            // A fresh corrective object is created and refreshed
                                            // on every selection, so corrective codes written
                                            // since the dialog opened can be found.
                                            oAccionCorrectivaNE = new AccionCorrectivaNE();
                                            oAccionCorrectivaNE.refreshDataSource();
                                            // oTrabajo first receives the display text and is then
                                            // replaced with the bare job code through the
                                            // dictionary. A text that is not a key throws, and the
                                            // exception is swallowed.
                                            oTrabajo = param.Parameter.ToString();

                                            if (oTrabajo != null)
                                            {
                                                oTrabajo = oDicCodigosTrabajos[oTrabajo];

                                                // centro starts as null and is set only when a table
                                                // holds the code. The final null check relies on
                                                // this.
                                                Centro centro = null;
                                                int intIdCentro = 0;
                                                // A local AvisoNE shadows the static oAvisosNE for
                                                // this lookup only.
                                                AvisoNE oAvisosNE = new AvisoNE();
                                                // The lookup order is revision, corrective or
                                                // installation, pickup, delivery, notice. The first
                                                // table with the code gives the site and the work
                                                // type used for time logging.
                                                RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(oTrabajo.Trim(), true);
                                                // The revision lookup comes first, so a code that is
                                                // also present in another table is treated as a
                                                // revision.
                                                if (oRevision == null)
                                                {
                                                    System.Data.DataRow oCorrectivo = oAccionCorrectivaNE.GetByCodigo(oTrabajo.Trim());
                                                    if (oCorrectivo != null)
                                                    {
                                                        // Field<int> needs a non-null IdObjCentro. A null
                                                        // throws, and the catch then leaves the site and
                                                        // work type from the previous selection.
                                                        intIdCentro = oCorrectivo.Field<int>("IdObjCentro");
                                                        centro = oCentroNE.GetByID(intIdCentro.ToString());

                                                        // Any tipoOrdenTrabajo other than 1 counts as an
                                                        // installation here, so both 2 and 5 give
                                                        // P90_INSTALACION. The change button maps only 2 to
                                                        // the installation link type.
                                                        if (oCorrectivo.Field<int>("tipoOrdenTrabajo") == 1)
                                                        {
                                                            intIdTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_AVERIA;
                                                        }
                                                        else
                                                        {
                                                            intIdTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_INSTALACION;
                                                        }                                                        
                                                    }
                                                    else
                                                    {
                                                        // Pickups and deliveries are tried only after the
                                                        // corrective table returns nothing.
                                                        System.Data.DataRow oRecogida = oRecogidaNE.GetByCodigo(oTrabajo.Trim());
                                                        if (oRecogida != null)
                                                        {
                                                            intIdCentro = oRecogida.Field<int>("IdObjCentro");
                                                            centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                            intIdTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_RECOGIDA;
                                                        }
                                                        else
                                                        {
                                                            System.Data.DataRow oEntrega = oEntregaNE.GetByCodigo(oTrabajo.Trim());
                                                            if (oEntrega != null)
                                                            {
                                                                intIdCentro = oEntrega.Field<int>("IdObjCentro");
                                                                centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                                intIdTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_ENTREGA;
                                                            }
                                                            else
                                                            {
                                                                // A notice sets the site but leaves intIdTipoTrabajo
                                                                // unchanged from any earlier selection.
                                                                System.Data.DataRow oAvisos = oAvisosNE.GetByCodigo(oTrabajo.Trim());
                                                                if (oAvisos != null)
                                                                {
                                                                    intIdCentro = oAvisos.Field<int>("IdObjCentro");
                                                                    centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                                }
                                                            }
                                                        }
                                                    }                                                    
                                                }
                                                else
                                                {
                                                    // A revision takes its site straight from the
                                                    // revision object and logs as P90_TAREA.
                                                    centro = oCentroNE.GetByID(oRevision.IdObjCentro.ToString());
                                                    intIdTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_TAREA;
                                                }

                                                // A job whose site cannot be resolved keeps the
                                                // previously chosen site.
                                                if (centro != null)
                                                {
                                                    // Setting oCentro here lets the change button pass
                                                    // the Travelling site check without the separate
                                                    // site search.
                                                    oCentro = centro;
                                                }
                                            }
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    });


                            // Reached only if filling the combo did not throw. Otherwise the label
                            // keeps its previous text.
                            txtCambiarA.Text = "Cambiar a: Desplazamiento";
                        }
                        catch (System.Exception)
                        {
                        }
                    };


                    // Local Trabajando
                    img_trabajando.Click += delegate
                    {
                        try
                        {
                            oCentroNE = new CentroNE();
                            img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_selecionado));
                            img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                            img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                            img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_desseleccionado));



                            imgBuscarCentro.Visibility = ViewStates.Gone;

                            // Unlike the other icons, tapping Working again does not set
                            // bMismoEstado to true. It keeps whatever value it already had.
                            if (intActividadActual != (int)eTipoActividad.Trabajando)
                            {
                                bMismoEstado = false;
                            }
                            intActividadActual = (int)eTipoActividad.Trabajando;
                            txtCambiarA.Text = "Cambiar a: Trabajando";
                            // The combo is hidden and then shown a few lines later, so after this
                            // handler it is always visible.
                            cmbActividad.Visibility = ViewStates.Invisible;

                            // This lookup only declares the variable. The selection handler below
                            // finds the view again before writing to it.
                            TextView txtDestino = (TextView)oDialogActividad.FindViewById(Resource.Id.txtDestino);


                            cmbActividad.Visibility = ViewStates.Visible;

                            // Rebuilds the texts so that the dictionary holds every current job
                            // before the combo shows them.
                            CArgarDiccionarioCodigosTrabajo();
                            UIHelper.CargarComboListaString("Trabajo", cmbActividad, oListaTrabajos, true, oActivity);

                            // Added to UIHelper's static event, where it stays subscribed until
                            // ResetComboEvents is called.
                            UIHelper.SelectItemComboEvent += new UIHelper.SelectItemComboHandler(
                            (object combo, SelectItemComboEventArgs param) =>
                            {
                                try
                                {
                                    // Rereads the corrective data on every selection, as the
                                    // Travelling handler does.
                                    oAccionCorrectivaNE = new AccionCorrectivaNE();
                                    oAccionCorrectivaNE.refreshDataSource();
                                    // In this handler oTrabajo keeps the display text, unlike the
                                    // Travelling handler, which stores the bare code. The change
                                    // button depends on this to look up the dictionary.
                                    oTrabajo = param.Parameter.ToString();

                                    if (oTrabajo != null)
                                    {
                                        Centro centro = null;
                                        int intIdCentro = 0;
                                        // The destination first shows the raw display text. It is
                                        // replaced with code, site and address only when the
                                        // lookups below succeed.
                                        txtDestino = (TextView)oDialogActividad.FindViewById(Resource.Id.txtDestino);
                                        txtDestino.Text = "Destino: " + oTrabajo;

                                        // A text missing from the dictionary skips the site lookup
                                        // and leaves the plain destination.
                                        if (oDicCodigosTrabajos.ContainsKey(oTrabajo.Trim()))
                                        {
                                            string codTrabajo = oDicCodigosTrabajos[oTrabajo.Trim()];

                                            // The lookups try revision, then corrective, then
                                            // pickup, then delivery. Notices are not tried here,
                                            // so a notice code leaves centro null.
                                            RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(codTrabajo.Trim(), true);
                                            if (oRevision == null)
                                            {
                                                System.Data.DataRow oCorrectivo = oAccionCorrectivaNE.GetByCodigo(codTrabajo.Trim());
                                                if (oCorrectivo != null)
                                                {
                                                    intIdCentro = oCorrectivo.Field<int>("IdObjCentro");
                                                    centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                }
                                                else
                                                {
                                                    System.Data.DataRow oRecogida = oRecogidaNE.GetByCodigo(codTrabajo.Trim());
                                                    if (oRecogida != null)
                                                    {
                                                        intIdCentro = oRecogida.Field<int>("IdObjCentro");
                                                        centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                    }
                                                    else
                                                    {
                                                        System.Data.DataRow oEntrega = oEntregaNE.GetByCodigo(codTrabajo.Trim());
                                                        if (oEntrega != null)
                                                        {
                                                            intIdCentro = oEntrega.Field<int>("IdObjCentro");
                                                            centro = oCentroNE.GetByID(intIdCentro.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                centro = oCentroNE.GetByID(oRevision.IdObjCentro.ToString());
                                            }

                                            // Only a text present in the dictionary gets site
                                            // details. A code found in no table leaves centro
                                            // null, the dereference throws, and the destination
                                            // keeps the plain text.
                                            txtDestino.Text = "Destino: " + codTrabajo + " - " + centro.Descripcion + " - " + centro.Direccion;
                                        }                                        
                                    }                                   
                                }
                                catch (System.Exception)
                                {
                                }
                            });




                        }
                        catch (System.Exception)
                        {
                        }
                    };


                    // Local En parada
                    img_parada.Click += delegate
                    {
                        // This handler has no try/catch of its own, unlike the other icon
                        // handlers.
                        img_parada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_en_parada_selecionado));
                        img_finjornada.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_fin_de_jornada_desseleccionado));
                        img_desplazamiento.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_menu_desplazamiento));
                        img_trabajando.SetImageDrawable(pActivity.Resources.GetDrawable(Resource.Drawable.icono_trabajando_desseleccionado));

                        imgBuscarCentro.Visibility = ViewStates.Gone;

                        if (intActividadActual == (int)eTipoActividad.EnParada)
                        {
                            bMismoEstado = true;
                        }
                        else
                        {
                            bMismoEstado = false;
                        }

                        // A stop takes no job, so the combo is hidden. The stop type is asked for
                        // only when the change button is pressed.
                        intActividadActual = (int)eTipoActividad.EnParada;
                        cmbActividad.Visibility = ViewStates.Invisible;
                        txtCambiarA.Text = "Cambiar a: Parada";
                    };
                }



                FlatButton btnCambiarEstado = (FlatButton)oDialogActividad.FindViewById(Resource.Id.btnCambiarEstado);
                // If the layout has no change button, nothing is wired and the dialog can only be
                // cancelled.
                if (btnCambiarEstado != null)
                {
                    btnCambiarEstado.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                    // Each press works out every value below from the current static state and
                    // selection. Nothing is kept from an earlier press.
                    btnCambiarEstado.Click += delegate (object sender, EventArgs e)
                    {
                        try
                        {
                            // The corrective and notice objects are renewed before the lookups, so
                            // codes written since the dialog opened are found.
                            oAccionCorrectivaNE = new AccionCorrectivaNE();
                            oAccionCorrectivaNE.refreshDataSource();
                            oAvisosNE = new AvisoNE();


                            // bSinCentro and bSinTrabajo only block the change. The notes and code
                            // are still worked out before the checks read them.
                            bool bSinCentro = false;
                            bool bSinTrabajo = false;
                            // 0 is the link type used for a site code. The branches below raise it
                            // to a job type or to OTROORIGEN.
                            byte idTipoAccionVinculada = 0;
                            // Set when a site fills the code. An end-of-day or Travelling change
                            // with a site then keeps link type 0.
                            bool bEstadoActividadIniciado = false;
                            string strAccionVinculadaAux = "";
                            string codTrabajo = "";
                            // The notes stay empty unless a Travelling or Working selection builds
                            // them below.
                            string sObservaciones = "";

                            // An empty oTrabajo while Working blocks the change with a message
                            // asking the user to open a job. A null oTrabajo does not block it.
                            if (oTrabajo == "" && intActividadActual == (int)eTipoActividad.Trabajando)
                            {
                                bSinTrabajo = true;
                            }

                            // When travelling without a site, the notes field is built from the
                            // selected job instead. bSinCentro then blocks the change further down
                            // with "Seleccione un centro".
                            if (oCentro == null && intActividadActual == (int)eTipoActividad.Desplazamiento)
                            {
                                bSinCentro = true;

                                if (oTrabajo != null)
                                {
                                    sObservaciones = oTrabajo;
                                    string sCodTrabajo = "";
                                    // Here oTrabajo holds the display text, and the dictionary
                                    // turns it into the bare job code. A text missing from the
                                    // dictionary throws, and the exception is swallowed by the
                                    // outer catch.
                                    sCodTrabajo = oDicCodigosTrabajos[oTrabajo];
                                    // Only revision codes get the "@@100" notes forms. For other
                                    // job kinds the notes stay as the display text set just above.
                                    if (oRevisionNE.GetByCodigo(sCodTrabajo, true) != null)
                                    {
                                        if (sCodTrabajo != "")
                                        {
                                            // When the planning config exists but no pending
                                            // planning row matches, the notes keep the display
                                            // text rather than switching to a code form.
                                            if (oNAVISION_MasterMind_ConfigME.Get() != null)
                                            {
                                                PlanificacionTrabajoTecnicoNE oPlanificacionNEL = new PlanificacionTrabajoTecnicoNE();
                                                // The config table and the planning table are both
                                                // enumerated in full on each press.
                                                DataTable dtPlanificacionMasterMindAux = oNAVISION_MasterMind_PlanificacionNE.GetDataTable();

                                                // Joins each planning row to its config row on
                                                // IdObjeto equal to
                                                // idObjPlanificacionTrabajoTecnico. It keeps pairs
                                                // whose completion flag is 0 and whose linked
                                                // document code equals oTrabajo, then takes the
                                                // first such planning row in table order.
                                                DataRow drPlanificacion = (from p in oPlanificacionNEL.GetDataTable().AsEnumerable()
                                                                           join pm in dtPlanificacionMasterMindAux.AsEnumerable() on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                                                           select new
                                                                           {
                                                                               p,
                                                                               pm
                                                                           }).Where(a => a.pm.Field<byte>("completadoMasterMind").Equals((byte)0) && a.p.Field<string>("codigoDocumentoVinculado").Equals(oTrabajo)).Select(a => a.p).FirstOrDefault();

                                                if (drPlanificacion != null)
                                                {
                                                    // Notes format: "<code>@@100@@<planning id>" when a
                                                    // pending planning row is linked, and "<code>@@100"
                                                    // when there is no planning config. For example,
                                                    // code R12 with planning 345 gives "R12@@100@@345".
                                                    sObservaciones = sCodTrabajo + "@@100@@" + drPlanificacion.Field<int>("IdObjeto");
                                                }
                                            }
                                            else
                                            {
                                                sObservaciones = sCodTrabajo + "@@100";
                                            }
                                        }
                                    }
                                }
                            }

                            // This second block can overwrite the notes built above. When
                            // Travelling, it compares oTrabajo as a bare code, which matches what
                            // the Travelling combo handler stores.
                            if (intActividadActual == (int)eTipoActividad.Desplazamiento && oTrabajo != null)
                            {
                                // The notes default to the stored code itself, so for a job that
                                // is not a revision the notes equal the code.
                                sObservaciones = oTrabajo;
                                string sCodTrabajo = "";
                                sCodTrabajo = oTrabajo;
                                if (oRevisionNE.GetByCodigo(sCodTrabajo, true) != null)
                                {
                                    if (oNAVISION_MasterMind_ConfigME.Get() != null)
                                    {
                                        PlanificacionTrabajoTecnicoNE oPlanificacionNEL = new PlanificacionTrabajoTecnicoNE();
                                        DataTable dtPlanificacionMasterMindAux = oNAVISION_MasterMind_PlanificacionNE.GetDataTable();

                                        DataRow drPlanificacion = (from p in oPlanificacionNEL.GetDataTable().AsEnumerable()
                                                                   join pm in dtPlanificacionMasterMindAux.AsEnumerable() on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                                                   select new
                                                                   {
                                                                       p,
                                                                       pm
                                                                   }).Where(a => a.pm.Field<byte>("completadoMasterMind").Equals((byte)0) && a.p.Field<string>("codigoDocumentoVinculado").Equals(oTrabajo)).Select(a => a.p).FirstOrDefault();

                                        if (drPlanificacion != null)
                                        {
                                            sObservaciones = sCodTrabajo + "@@100@@" + drPlanificacion.Field<int>("IdObjeto");
                                        }
                                    }
                                    else
                                    {
                                        // Without a planning config, the notes become
                                        // "<code>@@100" for any revision, whether or not a
                                        // planning row exists.
                                        sObservaciones = sCodTrabajo + "@@100";
                                    }
                                }
                            }

                            // The order matters. The "no job" check comes before the "no site"
                            // check, so when both apply, only the job message is shown.
                            if (!bSinTrabajo)
                            {
                                if (!bSinCentro)
                                {
                                    // For Working with no site, codTrabajo stays empty here and is
                                    // set from the dictionary further down. For end of day with no
                                    // site it stays empty, and the change is recorded as
                                    // OTROORIGEN.
                                    if (oCentro != null)
                                    {
                                        // A chosen site becomes the linked code with link type 0.
                                        // For Working, the code is replaced below by the job text.
                                        codTrabajo = oCentro.IdObjeto.ToString();
                                        // strAccionVinculadaAux mirrors codTrabajo here. It is
                                        // later tested for emptiness to choose OTROORIGEN.
                                        strAccionVinculadaAux = codTrabajo;
                                        idTipoAccionVinculada = 0;
                                        bEstadoActividadIniciado = true;
                                    }

                                    // For Working, the linked text becomes the selected display
                                    // text, even when a site was set above.
                                    if (intActividadActual == (int)eTipoActividad.Trabajando)
                                    {
                                        if (oTrabajo != null)
                                        {
                                            strAccionVinculadaAux = oTrabajo;
                                        }

                                        var sCodTrabajo = "";

                                        // The dictionary is keyed on display text; the trimmed
                                        // text is tested but the untrimmed text is used for the
                                        // lookup. Both must match for a key with surrounding
                                        // spaces to be found.
                                        if (oDicCodigosTrabajos.ContainsKey(oTrabajo.Trim()))
                                        {
                                            sCodTrabajo = oDicCodigosTrabajos[oTrabajo];

                                            // The notes follow the Travelling rules, except that
                                            // the pending planning row is matched on the bare code
                                            // instead of oTrabajo.
                                            if (oNAVISION_MasterMind_ConfigME.Get() != null)
                                            {
                                                PlanificacionTrabajoTecnicoNE oPlanificacionNEL = new PlanificacionTrabajoTecnicoNE();
                                                DataTable dtPlanificacionMasterMindAux = oNAVISION_MasterMind_PlanificacionNE.GetDataTable();

                                                DataRow drPlanificacion = (from p in oPlanificacionNEL.GetDataTable().AsEnumerable()
                                                                           join pm in dtPlanificacionMasterMindAux.AsEnumerable() on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                                                           select new
                                                                           {
                                                                               p,
                                                                               pm
                                                                           }).Where(a => a.pm.Field<byte>("completadoMasterMind").Equals((byte)0) && a.p.Field<string>("codigoDocumentoVinculado").Equals(sCodTrabajo)).Select(a => a.p).FirstOrDefault();

                                                if (drPlanificacion != null)
                                                {
                                                    sObservaciones = sCodTrabajo + "@@100@@" + drPlanificacion.Field<int>("IdObjeto");
                                                }
                                            }
                                            else
                                            {
                                                sObservaciones = sCodTrabajo + "@@100";
                                            }

                                        }
                                    }

                                    // The stop type is chosen in a second dialog, and the change
                                    // is registered only on its Accept button. The outer dialog
                                    // stays open until that registration succeeds.
                                    if (intActividadActual == (int)eTipoActividad.EnParada)
                                    {
                                        // Local Panel
                                        Android.App.Dialog dialogCombo = new TelratorDialog(oActivity, (int)DialogStyle.FullAd);
                                        dialogCombo.SetTitle("Seleccione el tipo de parada");
                                        // Cancelable, so the back key closes only this picker.
                                        dialogCombo.SetCancelable(true);
                                        dialogCombo.SetContentView(Resource.Layout.PopupCombo);

                                        Spinner cmbTipoParadaAlerta = (Spinner)dialogCombo.FindViewById(Resource.Id.cmbAlerta);
                                        if (cmbTipoParadaAlerta != null)
                                        {
                                            // The three stop types are fixed here. The chosen text
                                            // itself is stored as the linked code, so renaming a
                                            // label changes what is recorded.
                                            List<string> oListaTiposParadas = new List<string>();
                                            oListaTiposParadas.Add("Comer");
                                            oListaTiposParadas.Add("Descanso");
                                            oListaTiposParadas.Add("Personal");
                                            UIHelper.CargarComboListaString("tipo de parada", cmbTipoParadaAlerta, oListaTiposParadas, false, oActivity);
                                            // The handler writes to this click's local
                                            // strAccionVinculadaAux, which the Accept handler
                                            // below reads, so the last pick made before Accept is
                                            // the one used.
                                            UIHelper.SelectItemComboEvent += new UIHelper.SelectItemComboHandler(
                                                    (object combo, SelectItemComboEventArgs param) =>
                                                    {
                                                        try
                                                        {
                                                            // The chosen stop type text becomes the linked code.
                                                            // If nothing is picked, the empty code from above is
                                                            // sent.
                                                            strAccionVinculadaAux = param.Parameter.ToString();
                                                        }
                                                        catch (System.Exception)
                                                        {
                                                        }
                                                    });
                                        }


                                        // Local Guardar
                                        Button btnGuardar = (Button)dialogCombo.FindViewById(Resource.Id.btnAceptar);
                                        // Accept registers the stop with the values captured on
                                        // this press of the change button, including the notes
                                        // built above.
                                        btnGuardar.Click += delegate (object a, EventArgs b)
                                        {
                                            try
                                            {
                                                // Stops are always recorded as OTROORIGEN, whatever
                                                // link type the outer logic worked out.
                                                idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.OTROORIGEN;
                                                string sMensaje = "";
                                                // A second Accept with the same stop text and notes
                                                // is refused by the duplicate check, and its message
                                                // is shown.
                                                if (CambiarActividad(intActividadActual, idTipoAccionVinculada, strAccionVinculadaAux, sObservaciones, ref sMensaje))
                                                {
                                                    // The handlers are removed only on success. After a
                                                    // refusal the picker stays open for another choice.
                                                    UIHelper.ResetComboEvents();
                                                    // The picker is dismissed before the outer dialog.
                                                    // Both close only after a row has been written.
                                                    dialogCombo.Dismiss();
                                                    oDialogActividad.Dismiss();
                                                }
                                                else
                                                {
                                                    if (sMensaje != "")
                                                    {
                                                        Toast.MakeText(oActivity, sMensaje, ToastLength.Long).Show();
                                                    }
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                // The message logged here comes from the outer click
                                                // event args, and the failure location comes from
                                                // the caught exception.
                                                Negocio.Consola.MostrarError(e.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                            }
                                        };

                                        // Local Cancelar
                                        Button btnCancelar = (Button)dialogCombo.FindViewById(Resource.Id.btnCancelar);
                                        // Cancel closes only the picker. The outer dialog stays
                                        // open with the stop state already set by the icon tap.
                                        btnCancelar.Click += delegate (object a, EventArgs b)
                                        {
                                            try
                                            {
                                                Global.QuitarFijacionRotacion(oActivity);
                                                dialogCombo.Dismiss();

                                            }
                                            catch (System.Exception ex)
                                            {
                                                Negocio.Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                            }
                                        };

                                        // Show returns at once. The change happens only when
                                        // Accept is pressed, so this click ends without
                                        // registering anything.
                                        dialogCombo.Show();
                                    }
                                    else
                                    {
                                        if (intActividadActual == (int)eTipoActividad.Trabajando)
                                        {
                                            // strAccionVinculadaAux holds the display text for
                                            // Working. It must be a key in oDicCodigosTrabajos, or
                                            // this line throws.
                                            codTrabajo = oDicCodigosTrabajos[strAccionVinculadaAux];



                                            // Link types are tried in a fixed order: revision,
                                            // corrective or installation, notice, pickup,
                                            // delivery. The first table containing the code
                                            // decides the type.
                                            if (oRevisionNE.GetByCodigo(codTrabajo, true) != null)
                                            {
                                                // A revision wins even when the same code also
                                                // exists in another table.
                                                idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION;
                                            }
                                            else
                                            {
                                                System.Data.DataRow oCorrectivo = oAccionCorrectivaNE.GetByCodigo(codTrabajo);
                                                if (oCorrectivo != null)
                                                {
                                                    // tipoOrdenTrabajo 1 is a corrective and 2 is an
                                                    // installation. Any other value leaves the link type
                                                    // at 0.
                                                    switch (oCorrectivo.Field<int>("tipoOrdenTrabajo"))
                                                    {
                                                        case 1:
                                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO;
                                                            break;
                                                        case 2:
                                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.INSTCALACION90;
                                                            break;
                                                    }                                                    
                                                }
                                                else
                                                {
                                                    // Notices are tried before pickups and deliveries
                                                    // here, while the Travelling combo handler tries
                                                    // them last.
                                                    System.Data.DataRow oAvisos = oAvisosNE.GetByCodigo(codTrabajo);
                                                    if (oAvisos != null)
                                                    {
                                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS;
                                                    }
                                                    else
                                                    {
                                                        System.Data.DataRow oRecogida = oRecogidaNE.GetByCodigo(codTrabajo);
                                                        if (oRecogida != null)
                                                        {
                                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA;
                                                        }
                                                        else
                                                        {
                                                            System.Data.DataRow oEntrega = oEntregaNE.GetByCodigo(codTrabajo);
                                                            if (oEntrega != null)
                                                            {
                                                                idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (bEstadoActividadIniciado)
                                        {
                                            // The site path keeps link type 0 and clears the flag.
                                            // The flag is not read again during this press.
                                            idTipoAccionVinculada = 0;
                                            bEstadoActividadIniciado = false;
                                        }

                                        // With no linked code, the change is recorded as
                                        // OTROORIGEN, which is what an end of day without a site
                                        // becomes.
                                        if (strAccionVinculadaAux == "")
                                        {
                                            // For example, end of day with no site reaches this
                                            // point with empty codes and is saved as OTROORIGEN
                                            // with empty notes.
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.OTROORIGEN;
                                        }

                                        string sMensaje = "";
                                        // codTrabajo is sent as the linked code. It holds the site
                                        // id when Travelling and the job code when Working.
                                        if (CambiarActividad(intActividadActual, idTipoAccionVinculada, codTrabajo, sObservaciones, ref sMensaje))
                                        {
                                            // The pickers' handlers go only once the change is made:
                                            // after a refused one the dialog stays, and so do they.
                                            UIHelper.ResetComboEvents();
                                            oDialogActividad.Dismiss();
                                        }
                                        else
                                        {
                                            // CambiarActividad returns false only for a duplicate,
                                            // so this toast shows its "Seleccione una actividad
                                            // diferente a la actual" message.
                                            Toast.MakeText(oActivity, sMensaje, ToastLength.Long).Show();
                                        }
                                    }
                                }
                                else
                                {
                                    Toast.MakeText(oActivity, "Seleccione un centro", ToastLength.Long).Show();
                                }

                            }
                            else
                            {
                                Toast.MakeText(oActivity, "Acceda a una revision preventiva o accion correctiva", ToastLength.Long).Show();
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    };
                }



                // Local Cancelar
                FlatButton btnCancelar = (FlatButton)oDialogActividad.FindViewById(Resource.Id.btnCancelar);
                if (btnCancelar != null)
                {
                    btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btnCancelar.Click += delegate
                    {
                        // Rotation is unlocked before dismissing, undoing the FijarRotacion call
                        // made when the dialog was shown.
                        Global.QuitarFijacionRotacion(oActivity);
                        // Icon taps never touch the menu icon, so restoring these two fields is
                        // enough to undo them.
                        intActividadActual = intActividadAnterior;
                        oAccionVinculada = oAccionVinculadaAnterior;
                        oDialogActividad.Dismiss();
                    };
                }




                // Local Texto
                CargarDatosActividad();

                // Rotation is locked while the dialog is open, so a configuration change does not
                // rebuild the activity underneath it.
                Global.FijarRotacion(oActivity);

                // Local Mostrar
                oDialogActividad.Show();

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds the job combo texts "&lt;code&gt; - &lt;site description&gt;" and maps each one
        /// back to its code. It uses the passed sites when that list is non-empty, and otherwise
        /// loads every site from storage.
        /// </summary>
        public void CArgarDiccionarioCodigosTrabajo()
        {
            // An exception outside the final block stops the load where it happened. The catch
            // swallows it, and the combo shows whatever texts were added up to then.
            try
            {
                // Sites are indexed by IdObjeto so that each job finds its site description in one
                // lookup.
                Dictionary<int, Centro> dicCentros = new Dictionary<int, Centro>();
                
                List<Centro> oListCentro = null;

                // Both branches below leave oListCentro as the passed list when it has items, and
                // as every stored site, ordered by description, otherwise.
                if (oListaCentros != null)
                {
                    if (oListaCentros.Count > 0)
                    {
                        oListCentro = oListaCentros;
                    }
                }

                if (oListCentro == null)
                {
                    oListCentro = oCentroNE.GetAll("", "descripcion asc", true);
                }
                else
                {
                    oListCentro = oListaCentros;
                }

                foreach (Centro centro in oListCentro)
                {
                    // Remove before Add keeps the last site with a given id and avoids a
                    // duplicate-key exception.
                    dicCentros.Remove(centro.IdObjeto);
                    dicCentros.Add(centro.IdObjeto, centro);
                }

                // Only the list is cleared. Dictionary entries from earlier loads stay, so old
                // texts still resolve to their codes.
                oListaTrabajos.Clear();

                // Job groups are added in a fixed order: revisions, correctives, installations,
                // notices, pickups, deliveries, then generic jobs. The combo lists them in the
                // same order.
                if (oListRevisiones != null)
                {
                    foreach (RevisionPlanificadaTecnico r in oListRevisiones)
                    {
                        // Revisions appear only while they are neither pre-closed nor closed.
                        if (r.PreCerrado == 0 && r.Cerrado == 0)
                        {
                            // A job whose site is missing from the site map throws here. The outer
                            // catch then stops the load, keeping the entries added so far.
                            Centro c = dicCentros[r.IdObjCentro];
                            // Two jobs with the same code and site put the same text in the list
                            // twice but leave one dictionary entry, so both texts map to one code.
                            oListaTrabajos.Add(r.Codigo + " - " + c.Descripcion);
                            // Remove before Add replaces an entry left by an earlier load or an
                            // earlier group, so the later group wins for a shared text.
                            oDicCodigosTrabajos.Remove(r.Codigo + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(r.Codigo + " - " + c.Descripcion, r.Codigo);
                        }
                    }
                }



                if (oListCorrectivos != null)
                {
                    foreach (DataRow row in oListCorrectivos)
                    {
                        int intIdEstadoCorrectivo = 0;
                        // The DBNull check is needed because casting DBNull to int throws.
                        if (row["IdObjEstadoCorrectivo"] != DBNull.Value)
                        {
                            intIdEstadoCorrectivo = (int)row["IdObjEstadoCorrectivo"];
                        }
                        // Correctives and installations in state 3 or 4 are left out, and a null
                        // state counts as 0, which is shown.
                        if (intIdEstadoCorrectivo != 3 && intIdEstadoCorrectivo != 4)
                        {
                            // Field<int> throws if IdObjCentro is null, and the dictionary throws
                            // if the site is missing. Either one stops the load.
                            Centro c = dicCentros[row.Field<int>("IdObjCentro")];
                            oListaTrabajos.Add(row.Field<string>("Codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Remove(row.Field<string>("Codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(row.Field<string>("Codigo") + " - " + c.Descripcion, row.Field<string>("Codigo"));
                        }
                    }
                }

                // Installations follow the corrective rule: states 3 and 4 are left out.
                if (oListInstalaciones != null)
                {
                    foreach (DataRow row in oListInstalaciones)
                    {
                        int intIdEstadoCorrectivo = 0;
                        if (row["IdObjEstadoCorrectivo"] != DBNull.Value)
                        {
                            intIdEstadoCorrectivo = (int)row["IdObjEstadoCorrectivo"];
                        }
                        if (intIdEstadoCorrectivo != 3 && intIdEstadoCorrectivo != 4)
                        {
                            Centro c = dicCentros[row.Field<int>("IdObjCentro")];
                            oListaTrabajos.Add(row.Field<string>("Codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Remove(row.Field<string>("Codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(row.Field<string>("Codigo") + " - " + c.Descripcion, row.Field<string>("Codigo"));
                        }
                    }
                }



                if (oListAvisos != null)
                {
                    foreach (DataRow row in oListAvisos)
                    {
                        int intIdEstadoAvisos = 0;
                        if (row["IdObjEstadoAviso"] != DBNull.Value)
                        {
                            intIdEstadoAvisos = (int)row["IdObjEstadoAviso"];
                        }
                        // Notices, pickups and deliveries in state 4 or 5 are left out. The
                        // automatic helpers treat 3 or 4 as closed for these types.
                        if (intIdEstadoAvisos != 4 && intIdEstadoAvisos != 5)
                        {
                            Centro c = dicCentros[row.Field<int>("IdObjCentro")];
                            // Lower-case "codigo" is used for notices, pickups and deliveries;
                            // correctives use "Codigo".
                            oListaTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Remove(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion, row.Field<string>("codigo"));
                        }
                    }
                }







                // Pickups use the same exclusion as notices, leaving out states 4 and 5.
                if (oListRecogidas != null)
                {
                    foreach (DataRow row in oListRecogidas)
                    {
                        int intIdEstadoRecogida = 0;
                        if (row["IdObjEstadoRecogida"] != DBNull.Value)
                        {
                            intIdEstadoRecogida = (int)row["IdObjEstadoRecogida"];
                        }
                        if (intIdEstadoRecogida != 4 && intIdEstadoRecogida != 5)
                        {
                            Centro c = dicCentros[row.Field<int>("IdObjCentro")];
                            oListaTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Remove(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion, row.Field<string>("codigo"));
                        }
                    }
                }



                // Deliveries use the same exclusion, leaving out states 4 and 5.
                if (oListEntregas != null)
                {
                    foreach (DataRow row in oListEntregas)
                    {
                        int intIdEstadoEntrega = 0;
                        if (row["IdObjEstadoEntrega"] != DBNull.Value)
                        {
                            intIdEstadoEntrega = (int)row["IdObjEstadoEntrega"];
                        }
                        if (intIdEstadoEntrega != 4 && intIdEstadoEntrega != 5)
                        {
                            Centro c = dicCentros[row.Field<int>("IdObjCentro")];
                            oListaTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Remove(row.Field<string>("codigo") + " - " + c.Descripcion);
                            oDicCodigosTrabajos.Add(row.Field<string>("codigo") + " - " + c.Descripcion, row.Field<string>("codigo"));
                        }
                    }
                }

                // Its own try block means a bad entry in the full job list stops only this last
                // group, leaving the earlier groups loaded.
                try
                {
                    if (oListaTrabajosFull != null)
                    {
                        foreach (Trabajo tr in oListaTrabajosFull)
                        {
                            // Generic jobs are shown unless PreCerrado or Cerrado is exactly 1.
                            if (tr.PreCerrado != 1 && tr.Cerrado != 1)
                            {
                                // Generic jobs also need their site in the map. A missing site
                                // ends only this inner block.
                                Centro c = dicCentros[tr.IdObjCentro];
                                oListaTrabajos.Add(tr.Codigo + " - " + c.Descripcion);
                                oDicCodigosTrabajos.Remove(tr.Codigo + " - " + c.Descripcion);
                                oDicCodigosTrabajos.Add(tr.Codigo + " - " + c.Descripcion, tr.Codigo);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes a state change unless it duplicates the last stored row. It returns false with a
        /// message for a duplicate, and true once the write path has run. Exceptions are rethrown
        /// to the caller.
        /// </summary>
        public bool CambiarActividad(int pTipoActividad, byte idTipoAccionVinculada, string pCodigoAccionVinculada, string pObservaciones, ref string pMensaje)
        {
            // This shares its lock with the automatic helpers, so a manual change and an automatic
            // change never interleave their reads of GPSNE.dUltimaFila.
            lock (LOCKActividadAutomatica)
            {
                try
                {
                    pMensaje = "";
                    string strEstadoActividad = "";
                    bool registrar_actividad = true;

                    // With no previous row, as on first use, the duplicate check is skipped and
                    // the change goes ahead.
                    if (GPSNE.dUltimaFila != null)
                    {
                        byte idTipoAccionVinculadaAux = 0;
                        // Null columns in the last row count as link type 0 and empty strings, so
                        // they compare equal to a new change carrying those same values.
                        if (GPSNE.dUltimaFila["idObjTipoAccionVinculada"] != DBNull.Value)
                        {
                            idTipoAccionVinculadaAux = (byte)GPSNE.dUltimaFila["idObjTipoAccionVinculada"];
                        }
                        string strObservacionesAux = "";
                        if (GPSNE.dUltimaFila["Observaciones"] != DBNull.Value)
                        {
                            strObservacionesAux = (string)GPSNE.dUltimaFila["Observaciones"];
                        }
                        string strAccionVinculadaAux = "";
                        if (GPSNE.dUltimaFila["CodigoAccionVinculada"] != DBNull.Value)
                        {
                            strAccionVinculadaAux = (string)GPSNE.dUltimaFila["CodigoAccionVinculada"];
                        }


                        // A change is refused when code, link type and notes are all identical to
                        // the last stored row. In that case the caller gets the "select a
                        // different activity" message.
                        if ((strAccionVinculadaAux == pCodigoAccionVinculada) && (idTipoAccionVinculadaAux == idTipoAccionVinculada) && (strObservacionesAux == pObservaciones))
                        {
                            // Only code, link type and notes are compared, not the activity type.
                            // For example, after Travelling to site 42 with link type 0 and empty
                            // notes, an end of day with site 42 selected is refused as well.
                            registrar_actividad = false;
                        }
                    }

                    if (registrar_actividad)
                    {
                        // Coordinates of exactly (0, 0) are treated as "no fix yet", and one
                        // direct read from the device is tried. If that read fails, the error is
                        // only logged and registration goes ahead with (0, 0).
                        if ((Negocio.GPSNE.Latitud == 0) && (Negocio.GPSNE.Longitud == 0))
                        {
                            try
                            {
                                GPSTracker gps = new GPSTracker(oActivity);
                                // A null location leaves the coordinates at (0, 0).
                                var location = gps.getLocation();
                                if (location != null)
                                {
                                    // The fix is stored in GPSNE's static fields, so later
                                    // registrations use it too.
                                    GPSNE.Latitud = location.Latitude;
                                    GPSNE.Longitud = location.Longitude;
                                }
                            }
                            catch (Exception ex)
                            {
                                Datos.Log.RegisterException(ex);
                                // Besides the local log, the error goes to the crash reporter.
                                // Neither step stops the registration.
                                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                            }
                        }

                        // dr_actividad supplies the new state's FechaInicio, which marks the end
                        // of the interval logged below.
                        var dr_actividad = GPSNE.RegistrarActividad(pTipoActividad, idTipoAccionVinculada, GPSNE.GetDeviceID(oActivity), pCodigoAccionVinculada, pObservaciones, false, 0);
                        if (dr_actividad != null)
                        {
                            // dUltimaFilaAntesSincro is the row of the state being left. Without
                            // it no time is logged, but the state still changes.
                            if (GPSNE.dUltimaFilaAntesSincro != null)
                            {
                                var idTipoActividad = GPSNE.dUltimaFilaAntesSincro["IdObjTipoActividad"];
                                var idTipoVinculacion = GPSNE.dUltimaFilaAntesSincro["idObjTipoAccionVinculada"];
                                // The (string) cast needs a non-null CodigoAccionVinculada on that
                                // row. A null throws, and the exception reaches the caller.
                                var codVincualcion = (string)GPSNE.dUltimaFilaAntesSincro["CodigoAccionVinculada"];

                                // Only when leaving Travelling (1) or Working (2) are times
                                // carried into the job's time log. For Travelling, the job and
                                // site come from the dialog's current selection, not from the
                                // stored row.
                                if (Convert.ToInt32(idTipoActividad) == 2 || Convert.ToInt32(idTipoActividad) == 1)
                                {
                                    // intTipoTrabajo 0 means nothing is logged. Each case below
                                    // sets it to the work type of its job kind.
                                    int intTipoTrabajo = 0;
                                    int idCentro = 0;
                                    String codigoTrabajo = codVincualcion;                                        
                                    if(Convert.ToInt32(idTipoActividad) == 1)
                                    {
                                        codigoTrabajo = oTrabajo;
                                        // oCentro must be set whenever the previous state was
                                        // Travelling. A null value here throws, and the exception
                                        // is rethrown to the click handler.
                                        idCentro = oCentro.IdObjeto;
                                    }
                                    else
                                    {
                                        codigoTrabajo = codVincualcion;  
                                    }
                                                                
                                    // Each GetByCodigo result is dereferenced directly. A code
                                    // that no longer exists in its table throws, and the switch is
                                    // abandoned.
                                    switch (Convert.ToInt32(idTipoVinculacion))
                                    {
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_TAREA;
                                            idCentro=oRevisionNE.GetByCodigo(codigoTrabajo, true).IdObjCentro;                                            
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_AVERIA;
                                            // Correctives and installations both come from the
                                            // corrective table, so they take their site in the
                                            // same way.
                                            idCentro= oAccionCorrectivaNE.GetByCodigo(codigoTrabajo).Field<int>("IdObjCentro");
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.INSTCALACION90:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_INSTALACION;
                                            idCentro= oAccionCorrectivaNE.GetByCodigo(codigoTrabajo).Field<int>("IdObjCentro");
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_AVISO;
                                            // Only this manual path logs notices. The automatic
                                            // path has no case for them.
                                            idCentro= oAvisosNE.GetByCodigo(codigoTrabajo).Field<int>("IdObjCentro");
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_RECOGIDA;
                                            idCentro= oRecogidaNE.GetByCodigo(codigoTrabajo).Field<int>("IdObjCentro");
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_ENTREGA;
                                            idCentro= oEntregaNE.GetByCodigo(codigoTrabajo).Field<int>("IdObjCentro");
                                            break;
                                        default:
                                            // For unknown link types, the work type chosen by the
                                            // Travelling combo handler is used. It stays 0 if that
                                            // handler never ran, and then nothing is logged.
                                            intTipoTrabajo = intIdTipoTrabajo;
                                            break;

                                    }

                                    if (intTipoTrabajo != 0)
                                    {

                                        TipoHorarioNE tipoHorarioNE = new TipoHorarioNE();
                                        // Without a default schedule nothing is logged here,
                                        // whereas the automatic path falls back to schedule id 0.
                                        var TipoHorario = tipoHorarioNE.GetHorarioPorDefecto();
                                        var drActvidadLocal = GPSNE.dUltimaFilaAntesSincro;

                                        if (TipoHorario != null && drActvidadLocal != null)
                                        {
                                            string strIdSincro = "";
                                            // A missing sync id is passed as an empty string.
                                            if (!drActvidadLocal.IsNull("id_sincro"))
                                            {
                                                strIdSincro = drActvidadLocal.Field<string>("id_sincro");
                                            }

                                            // The interval runs from the previous row's start to
                                            // the new row's start, so the time logged equals the
                                            // duration of the state being left.
                                            oRegistroTiempoNE.ArrastrarTiemposTrabajoInicioFin(codigoTrabajo, intTipoTrabajo, idCentro, (DateTime)drActvidadLocal["FechaInicio"], (DateTime)dr_actividad["FechaInicio"], (int)RegistroTiempoTrabajoNE.eTipoRegistro.SEGUIMIENTO, (int)drActvidadLocal["IdObjeto"], strIdSincro, DateTime.Now, TipoHorario.IdObjeto, 0, 0, true);
                                        }
                                    }
                                }                                
                            }


                            // The static state and the menu icon are updated only after a row has
                            // been written. A null result from RegistrarActividad still returns
                            // true, with no state change.
                            intActividadActual = pTipoActividad;

                            // -1 clears the icon, and a value outside -1 to 3 leaves it unchanged.
                            // In both cases the toast ends with an empty state name.
                            switch (intActividadActual)
                            {
                                case (int)eTipoActividad.FinJornada:
                                    {
                                        oItemMenu.SetIcon(Resource.Drawable.icono_fin_de_jornada_Menu);
                                        strEstadoActividad = "Fin de Jornada";
                                        break;
                                    }
                                case (int)eTipoActividad.Desplazamiento:
                                    {
                                        oItemMenu.SetIcon(Resource.Drawable.icono_menu_desplazamiento);
                                        strEstadoActividad = "Desplazamiento";
                                        break;
                                    }

                                case (int)eTipoActividad.Trabajando:
                                    {
                                        oItemMenu.SetIcon(Resource.Drawable.icono_trabajando_menu);
                                        strEstadoActividad = "Trabajando";
                                        break;
                                    }
                                case (int)eTipoActividad.EnParada:
                                    {
                                        oItemMenu.SetIcon(Resource.Drawable.icono_parada_menu);
                                        strEstadoActividad = "Parada";
                                        break;
                                    }

                                case -1:
                                    {
                                        oItemMenu.SetIcon((Drawable)null);
                                        break;
                                    }
                            }

                            Toast.MakeText(oActivity, "Se cambio el estado a " + strEstadoActividad, ToastLength.Long).Show();
                        }
                        return true;
                    }
                    else
                    {
                        pMensaje = "Seleccione una actividad diferente a la actual";
                        return false;
                    }

                }
                catch (System.Exception dbEx)
                {
                    throw dbEx;
                }
            }
        }

        /// <summary>
        /// The static variant used by automatic tracking. It also fetches the previous
        /// opposite-state row from the local tables to log time, and persists changes. It returns
        /// false on a duplicate or a failed write, without setting pMensaje.
        /// </summary>
        public static bool CambiarActividadAutomatico(Activity pActivity, int pTipoActividad, byte idTipoAccionVinculada, string pCodigoAccionVinculada, string pObservaciones, ref string pMensaje)
        {
            lock (LOCKActividadAutomatica)
            {
                try
                {
                    TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
                    pMensaje = "";
                    bool registrar_actividad = true;

                    if (GPSNE.dUltimaFila != null)
                    {
                        // A detached row has been removed from its table. Reading its columns
                        // would throw, so the duplicate check is skipped for it.
                        if (GPSNE.dUltimaFila.RowState != DataRowState.Detached)
                        {
                            byte idTipoAccionVinculadaAux = 0;
                            if (GPSNE.dUltimaFila["idObjTipoAccionVinculada"] != DBNull.Value)
                            {
                                idTipoAccionVinculadaAux = (byte)GPSNE.dUltimaFila["idObjTipoAccionVinculada"];
                            }
                            string strObservacionesAux = "";
                            if (GPSNE.dUltimaFila["Observaciones"] != DBNull.Value)
                            {
                                strObservacionesAux = (string)GPSNE.dUltimaFila["Observaciones"];
                            }
                            string strAccionVinculadaAux = "";
                            if (GPSNE.dUltimaFila["CodigoAccionVinculada"] != DBNull.Value)
                            {
                                strAccionVinculadaAux = (string)GPSNE.dUltimaFila["CodigoAccionVinculada"];
                            }


                            // Registration is skipped when code, link type and notes all equal the
                            // last row. Here intActividadActual is set from the stored activity
                            // type.
                            if ((strAccionVinculadaAux == pCodigoAccionVinculada) && (idTipoAccionVinculadaAux == idTipoAccionVinculada) && (strObservacionesAux == pObservaciones))
                            {
                                registrar_actividad = false;
                                // For example, a repeated automatic Working call that finds a
                                // stored Working row (2) sets intActividadActual to 2, which
                                // brings the static state back in line with storage even though
                                // nothing is written.
                                intActividadActual = Convert.ToInt32(GPSNE.dUltimaFila["IdObjTipoActividad"]);
                            }
                        }
                    }

                    if (registrar_actividad)
                    {
                        // The last two arguments mark the row as automatic; the manual path passes
                        // false and 0.
                        var dr_actividad = GPSNE.RegistrarActividad(pTipoActividad, idTipoAccionVinculada, GPSNE.GetDeviceID(pActivity), pCodigoAccionVinculada, pObservaciones, true, 1);
                        // A null row means nothing was written. The method then returns false and
                        // leaves all state unchanged.
                        if (dr_actividad != null)
                        {
                            if (GPSNE.dUltimaFila != null)
                            {
                                // The fallback only runs when no pre-sync row was kept. The values
                                // read below then come from the latest row, which may be the one
                                // just registered.
                                if (GPSNE.dUltimaFilaAntesSincro == null)
                                {
                                    GPSNE.dUltimaFilaAntesSincro = GPSNE.dUltimaFila;
                                }

                                // These defaults come from the pre-sync row. The lookup that
                                // follows overwrites them when a matching row exists in
                                // ActividadTecnicoTrabajando.
                                var idTipoActividad = GPSNE.dUltimaFilaAntesSincro["IdObjTipoActividad"];
                                var idTipoVinculacion = GPSNE.dUltimaFilaAntesSincro["idObjTipoAccionVinculada"];
                                var codVincualcion = (string)GPSNE.dUltimaFilaAntesSincro["CodigoAccionVinculada"];
                                // These casts need non-null values in the pre-sync row. A null
                                // throws, and the catch at the end of the method handles it.
                                DateTime fechaInicioActual = (DateTime)GPSNE.dUltimaFilaAntesSincro["FechaInicio"];
                                int idHistoricoActividad = (int)GPSNE.dUltimaFilaAntesSincro["IdObjeto"];

                                DataRow drActvidadLocal = null;
                                // Errors while searching the local tables are swallowed. The
                                // values then keep the pre-sync defaults, and drActvidadLocal may
                                // stay null, which skips time logging.
                                try
                                {
                                    DataTable dtActividadTrabajando = null;
                                    DataTable dtActividadTecnico = null;
                                    byte intFiltroTipo = 0;
                                    // The filter looks for the opposite state of the one being
                                    // entered. Entering a stop looks up the last Working row, and
                                    // entering Working looks up the last stop row. For any other
                                    // state the filter stays 0, which matches end-of-day rows.
                                    if (pTipoActividad == (int)ControlActividad.eTipoActividad.EnParada)
                                    {
                                        intFiltroTipo = (int)ControlActividad.eTipoActividad.Trabajando;
                                    }
                                    if (pTipoActividad == (int)ControlActividad.eTipoActividad.Trabajando)
                                    {
                                        intFiltroTipo = (int)ControlActividad.eTipoActividad.EnParada;
                                    }
                                    // Both tables come from the in-memory dataset of the local
                                    // data file. A missing table gives null, and that search is
                                    // skipped.
                                    dtActividadTrabajando = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnicoTrabajando"];
                                    dtActividadTecnico = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                    if (dtActividadTrabajando != null)
                                    {
                                        if (dtActividadTrabajando.Rows.Count > 0)
                                        {

                                            // The first pass prefers rows with negative IdObjeto,
                                            // which are local rows, taking the lowest one. Only
                                            // when none exist does the second pass take the
                                            // highest positive IdObjeto. For example, ids -3, -1,
                                            // 5 and 9 give -3; ids 5 and 9 alone give 9.
                                            DataRow drActividadTecnico1 = dtActividadTrabajando.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(x => x.Field<int>("IdObjeto") < 0).Where(gp => gp.Field<byte>("IdObjTipoActividad").Equals(intFiltroTipo)).OrderBy(x => x.Field<int>("IdObjeto")).FirstOrDefault();
                                            if (drActividadTecnico1 != null)
                                            {
                                                codVincualcion = (string)drActividadTecnico1["CodigoAccionVinculada"];
                                                // The casts read IdObjTipoActividad and
                                                // idObjTipoAccionVinculada as byte columns, the same
                                                // type the Field<byte> filter uses.
                                                idTipoVinculacion = (byte)drActividadTecnico1["idObjTipoAccionVinculada"];
                                                idTipoActividad = (byte)drActividadTecnico1["IdObjTipoActividad"];
                                                fechaInicioActual = (DateTime)drActividadTecnico1["FechaInicio"];
                                            }
                                            else
                                            {                                                
                                                DataRow drActividadTecnico2 = dtActividadTrabajando.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(x => x.Field<int>("IdObjeto") > 0).Where(gp => gp.Field<byte>("IdObjTipoActividad").Equals(intFiltroTipo)).OrderByDescending(x => x.Field<int>("IdObjeto")).FirstOrDefault();
                                                if(drActividadTecnico2 != null)
                                                {
                                                    codVincualcion = (string)drActividadTecnico2["CodigoAccionVinculada"];
                                                    idTipoVinculacion = (byte)drActividadTecnico2["idObjTipoAccionVinculada"];
                                                    idTipoActividad = (byte)drActividadTecnico2["IdObjTipoActividad"];
                                                    fechaInicioActual = (DateTime)drActividadTecnico2["FechaInicio"];
                                                }
                                            }
                                        }
                                    }

                                    if (dtActividadTecnico != null)
                                    {
                                        if (dtActividadTecnico.Rows.Count > 0)
                                        {
                                            // The row found here supplies the history id and sync
                                            // id passed to ArrastrarTiemposTrabajoInicioFin. If it
                                            // stays null, no time is logged against the job for
                                            // this transition.
                                            drActvidadLocal = dtActividadTecnico.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(x => x.Field<int>("IdObjeto") < 0).Where(gp => gp.Field<byte>("IdObjTipoActividad").Equals(intFiltroTipo)).OrderBy(x => x.Field<int>("IdObjeto")).FirstOrDefault();
                                            if (drActvidadLocal != null)
                                            {
                                                idHistoricoActividad = (int)drActvidadLocal["IdObjeto"];
                                            }
                                            else
                                            {
                                                drActvidadLocal = dtActividadTecnico.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(x => x.Field<int>("IdObjeto") > 0).Where(gp => gp.Field<byte>("IdObjTipoActividad").Equals(intFiltroTipo)).OrderByDescending(x => x.Field<int>("IdObjeto")).FirstOrDefault();
                                                if(drActvidadLocal != null)
                                                {
                                                    idHistoricoActividad = (int)drActvidadLocal["IdObjeto"];
                                                }
                                            }
                                        }
                                    }


                                }
                                catch (System.Exception)
                                {
                                }

                                // Time is logged against a job only when the state being left is
                                // Travelling (1) or Working (2). Stops and end of day log nothing
                                // here.
                                if (Convert.ToInt32(idTipoActividad) == 2 || Convert.ToInt32(idTipoActividad) == 1)
                                {
                                    int intTipoTrabajo = 0;
                                    int idCentro = 0;
                                    DataRow instalacion = null;
                                    int idTipoEquipamiento = 0;
                                    TipoEquipamiento tipoEquipamiento = null;
                                    // There is no case for notices and no default case, so leaving
                                    // a notice or a site-linked state (type 0) logs nothing here.
                                    switch (Convert.ToInt32(idTipoVinculacion))
                                    {
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_TAREA;
                                            // The revision is dereferenced directly. A missing
                                            // revision throws, and the outer catch returns false
                                            // after the new row has already been written.
                                            idCentro = oRevisionNE.GetByCodigo(codVincualcion, true).IdObjCentro;
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_AVERIA;
                                            instalacion = oAccionCorrectivaNE.GetByCodigo(codVincualcion);
                                            // Correctives check for a missing row, unlike
                                            // revisions. A missing row leaves the site and
                                            // equipment type at 0, and time is still logged.
                                            if (instalacion != null)
                                            {
                                                idCentro = instalacion.Field<int>("IdObjCentro");
                                                // IdObjTipoEquipamiento must be non-null in the
                                                // corrective row, because Field<int> throws on a
                                                // null.
                                                idTipoEquipamiento = instalacion.Field<int>("IdObjTipoEquipamiento");

                                                tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString(), true);
                                                // This walks the equipment-type parent chain at most
                                                // two levels up, keeping the first ancestor whose
                                                // parent is 0. With a chain 12 -> 7 -> 0,
                                                // idTipoEquipamiento becomes 7. With a chain three
                                                // or more levels deep, the value stays at the row's
                                                // own type.
                                                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                                                {
                                                    TipoEquipamiento tipoEquipamiento2 = oTipoEquipamientoNE.GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                    if (tipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                                    {
                                                        idTipoEquipamiento = tipoEquipamiento2.IdObjeto;
                                                    }
                                                    else
                                                    {
                                                        TipoEquipamiento tipoEquipamiento3 = oTipoEquipamientoNE.GetByID(tipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                        if (tipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                                        {
                                                            idTipoEquipamiento = tipoEquipamiento3.IdObjeto;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.INSTCALACION90:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_INSTALACION;
                                            instalacion = oAccionCorrectivaNE.GetByCodigo(codVincualcion);
                                            if (instalacion != null)
                                            {
                                                idCentro = instalacion.Field<int>("IdObjCentro");
                                                // Installations use the row's own equipment type and
                                                // do not walk up the parent chain.
                                                idTipoEquipamiento = instalacion.Field<int>("IdObjTipoEquipamiento");
                                            }
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_RECOGIDA;
                                            DataRow drRecogida = oRecogidaNE.GetByCodigo(codVincualcion);
                                            if (drRecogida != null)
                                            {
                                                idCentro = drRecogida.Field<int>("IdObjCentro");
                                                idTipoEquipamiento = drRecogida.Field<int>("IdObjTipoEquipamiento");
                                                // Pickups and deliveries walk the same parent chain
                                                // as correctives.
                                                tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString(), true);
                                                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                                                {
                                                    TipoEquipamiento tipoEquipamiento2 = oTipoEquipamientoNE.GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                    if (tipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                                    {
                                                        idTipoEquipamiento = tipoEquipamiento2.IdObjeto;
                                                    }
                                                    else
                                                    {
                                                        TipoEquipamiento tipoEquipamiento3 = oTipoEquipamientoNE.GetByID(tipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                        if (tipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                                        {
                                                            idTipoEquipamiento = tipoEquipamiento3.IdObjeto;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA:
                                            intTipoTrabajo = (int)RegistroTiempoTrabajoNE.eTipoTrabajoRegistro.P90_ENTREGA;
                                            DataRow drEntrega = oEntregaNE.GetByCodigo(codVincualcion);
                                            if (drEntrega != null)
                                            {
                                                idCentro = drEntrega.Field<int>("IdObjCentro");
                                                // The delivery row's equipment type is read before
                                                // GetByID is called.
                                                idTipoEquipamiento = drEntrega.Field<int>("IdObjTipoEquipamiento");
                                                tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString(), true);
                                                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                                                {
                                                    TipoEquipamiento tipoEquipamiento2 = oTipoEquipamientoNE.GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                    if (tipoEquipamiento2.IdObjTipoEquipamiento_Padre == 0)
                                                    {
                                                        idTipoEquipamiento = tipoEquipamiento2.IdObjeto;
                                                    }
                                                    else
                                                    {
                                                        TipoEquipamiento tipoEquipamiento3 = oTipoEquipamientoNE.GetByID(tipoEquipamiento2.IdObjTipoEquipamiento_Padre.ToString(), true);
                                                        if (tipoEquipamiento3.IdObjTipoEquipamiento_Padre == 0)
                                                        {
                                                            idTipoEquipamiento = tipoEquipamiento3.IdObjeto;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }

                                    if (intTipoTrabajo != 0)
                                    {
                                        TipoHorarioNE tipoHorarioNE = new TipoHorarioNE();
                                        var TipoHorario = tipoHorarioNE.GetHorarioPorDefecto();

                                        // When no default schedule exists, id 0 is used so that
                                        // time can still be logged.
                                        if (TipoHorario == null)
                                        {
                                            TipoHorario = new TipoHorario();
                                            TipoHorario.IdObjeto = 0;
                                        }


                                        // drActvidadLocal is the row found in ActividadTecnico.
                                        // When none was found, no time is logged even with a
                                        // schedule available.
                                        if (TipoHorario != null && drActvidadLocal != null)
                                        {
                                            string strIdSincro = "";
                                            // The sync id of the previous local row is preferred.
                                            // The new row's id is used only when the previous one
                                            // has none.
                                            if (drActvidadLocal["id_sincro"] != DBNull.Value)
                                            {
                                                strIdSincro = (string)drActvidadLocal["id_sincro"];
                                            }
                                            else if (dr_actividad["id_sincro"] != DBNull.Value)
                                            {
                                                strIdSincro = (string)dr_actividad["id_sincro"];
                                            }

                                            // The last argument is false, unlike the manual path,
                                            // which passes true.
                                            oRegistroTiempoNE.ArrastrarTiemposTrabajoInicioFin(codVincualcion, intTipoTrabajo, idCentro, fechaInicioActual, (DateTime)dr_actividad["FechaInicio"], (int)RegistroTiempoTrabajoNE.eTipoRegistro.SEGUIMIENTO, idHistoricoActividad, strIdSincro, DateTime.Now, TipoHorario.IdObjeto, 0, idTipoEquipamiento, false);
                                        }
                                    }
                                }
                            }


                            // The static state follows the written row even when time logging
                            // above found nothing to log.
                            intActividadActual = pTipoActividad;

                            // After registering, the last row of ActividadTecnico becomes the
                            // reference for the next duplicate check in this method and in
                            // CambiarActividad.
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                            {
                                DataTable dtGpsActividadTecnicoAuxDatos = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                if (dtGpsActividadTecnicoAuxDatos.Rows.Count > 0)
                                {
                                    GPSNE.dUltimaFila = dtGpsActividadTecnicoAuxDatos.Rows[dtGpsActividadTecnicoAuxDatos.Rows.Count - 1];
                                }
                            }
                            // Local changes are persisted before returning true, so the new state
                            // survives a process restart.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                            return true;
                        }
                        else
                        {
                            // RegistrarActividad wrote nothing, so the state, the reference row
                            // and the saved data all stay unchanged.
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                }
                catch (System.Exception dbEx)
                {
                    // Only errors whose message contains ERROR_APP_PROCESS propagate.
                    // RegistrarTrabajandoAutomatico turns them into a user message. Every other
                    // error is logged and reported as "not registered".
                    if (!dbEx.Message.Contains("ERROR_APP_PROCESS"))
                    {
                        Datos.Consola.WriteLine("Error al registrar actividad: " + dbEx.Message);
                    }
                    else
                    {
                        throw dbEx;
                    }
                    // Ordinary errors end here as a false result, after they are logged.
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills the destination line and the start and duration fields from the stored current
        /// state. It reloads the corrective and notice data first, so that codes registered since
        /// the last load can be found.
        /// </summary>
        public void CargarDatosActividad()
        {
            // Any error is rethrown. The constructor's catch then hides it, and the dialog is not
            // shown.
            try
            {
                oAccionCorrectivaNE = new AccionCorrectivaNE();
                oAccionCorrectivaNE.refreshDataSource();
                oRevisionNE = new RevisionPlanificadaTecnicoNE();
                oAvisosNE = new AvisoNE();



                // Local Destino
                {
                    TextView txtCambiarA = (TextView)oDialogActividad.FindViewById(Resource.Id.txtCambiarA);
                    // The "Cambiar a" line is reset to its empty form, and icon taps later add the
                    // state name.
                    txtCambiarA.Text = "Cambiar a: ";

                    TextView txtDestino = (TextView)oDialogActividad.FindViewById(Resource.Id.txtDestino);
                    string strAccionVinculadaAux = "";

                    // The destination comes from the stored current code, not from anything picked
                    // in this dialog.
                    switch (intActividadActual)
                    {
                        case (int)eTipoActividad.Trabajando:
                            {
                                int idTipoAccionVinculada = 0;
                                // The stored linked code is resolved by trying revision,
                                // corrective, pickup, delivery and notice in turn. The type
                                // recorded is the one of the table that returned a value.
                                strAccionVinculadaAux = GPSNE.GetAccionVinculadaActual();
                                // With no stored code, oAccionVinculada keeps the object passed to
                                // the constructor.
                                if (strAccionVinculadaAux != "")
                                {
                                    oAccionVinculada = oRevisionNE.GetByCodigo(strAccionVinculadaAux.Trim(), true);
                                    if (oAccionVinculada == null)
                                    {
                                        oAccionVinculada = oAccionCorrectivaNE.GetByCodigo(strAccionVinculadaAux.Trim());
                                        // The type is recorded before it is known whether this
                                        // table matched. If all five lookups fail, it ends as
                                        // AVISOS with a null object, and nothing is shown.
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO;
                                    }
                                    if (oAccionVinculada == null)
                                    {
                                        oAccionVinculada = oRecogidaNE.GetByCodigo(strAccionVinculadaAux.Trim());
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA;
                                    }
                                    if (oAccionVinculada == null)
                                    {
                                        oAccionVinculada = oEntregaNE.GetByCodigo(strAccionVinculadaAux.Trim());
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA;
                                    }
                                    if (oAccionVinculada == null)
                                    {
                                        oAccionVinculada = oAvisosNE.GetByCodigo(strAccionVinculadaAux.Trim());
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS;
                                    }
                                }                                




                                if (oAccionVinculada != null)
                                {
                                    if (oAccionVinculada is RevisionPlanificadaTecnico)
                                    {
                                        RevisionPlanificadaTecnico rpt = (RevisionPlanificadaTecnico)oAccionVinculada;
                                        Centro oCentro2 = oCentroNE.GetByID(rpt.IdObjCentro.ToString());
                                        // A revision destination shows code, site description and
                                        // address on one line.
                                        txtDestino.Text = "Destino: " + rpt.Codigo + " - " + oCentro2.Descripcion + " - " + oCentro2.Direccion;
                                    }
                                    else
                                    {
                                        Centro oCentro2 = null;
                                        // A link type of 0 means the object came from elsewhere,
                                        // such as the constructor, so the type is inferred from
                                        // its DataTable name.
                                        if (idTipoAccionVinculada == 0)
                                        {
                                            string strTipoTable = ((DataRow)oAccionVinculada).Table.TableName;
                                            switch (strTipoTable)
                                            {
                                                case "Recogida":
                                                    idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA;
                                                    break;
                                                case "Entrega":
                                                    idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA;
                                                    break;
                                                case "Aviso":
                                                    idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS;
                                                    break;

                                            }
                                        }
                                        // Installations from the corrective table are shown under
                                        // the CORRECTIVO case, because the lookup above records
                                        // them with that type. A table name other than the three
                                        // listed leaves the type at 0, and no destination is
                                        // shown.
                                        switch (idTipoAccionVinculada)
                                        {
                                            case (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO:
                                                {
                                                    DataRow drCorrectivo = (DataRow)oAccionVinculada;
                                                    oCentro2 = oCentroNE.GetByID(drCorrectivo.Field<int>("IdObjCentro").ToString());
                                                    txtDestino.Text = "Destino: " + drCorrectivo.Field<string>("Codigo") + " - " + oCentro2.Descripcion + " - " + oCentro2.Direccion;
                                                    break;
                                                }
                                            case (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS:
                                                {
                                                    DataRow drAviso = (DataRow)oAccionVinculada;
                                                    oCentro2 = oCentroNE.GetByID(drAviso.Field<int>("IdObjCentro").ToString());
                                                    txtDestino.Text = "Destino: " + drAviso.Field<string>("Codigo") + " - " + oCentro2.Descripcion + " - " + oCentro2.Direccion;
                                                    break;
                                                }
                                            case (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA:
                                                {
                                                    DataRow dr = (DataRow)oAccionVinculada;
                                                    oCentro2 = oCentroNE.GetByID(dr.Field<int>("IdObjCentro").ToString());
                                                    txtDestino.Text = "Destino: " + dr.Field<string>("Codigo") + " - " + oCentro2.Descripcion + " - " + oCentro2.Direccion;
                                                    break;
                                                }
                                            case (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA:
                                                {
                                                    DataRow dr = (DataRow)oAccionVinculada;
                                                    oCentro2 = oCentroNE.GetByID(dr.Field<int>("IdObjCentro").ToString());
                                                    txtDestino.Text = "Destino: " + dr.Field<string>("Codigo") + " - " + oCentro2.Descripcion + " - " + oCentro2.Direccion;
                                                    break;
                                                }
                                        }


                                    }
                                }
                                break;
                            }
                        case (int)eTipoActividad.EnParada:
                            {
                                strAccionVinculadaAux = GPSNE.GetAccionVinculadaActual();
                                if (strAccionVinculadaAux != "")
                                {
                                    // For a stop, the stored linked code is the stop type text,
                                    // for example "Comer" or "Parada automática".
                                    txtDestino.Text = "Tipo de parada: " + strAccionVinculadaAux;
                                }
                                break;
                            }

                        case (int)eTipoActividad.Desplazamiento:
                            {
                                strAccionVinculadaAux = GPSNE.GetAccionVinculadaActual();
                                if (strAccionVinculadaAux != "")
                                {
                                    // While Travelling, the linked code is a site id, and the site
                                    // is reloaded so that the change button has it.
                                    oCentro = oCentroNE.GetByID(strAccionVinculadaAux);
                                    // A site id that no longer resolves leaves oCentro null and
                                    // the destination as in the layout, so a Travelling change
                                    // then asks for a site.
                                    if (oCentro != null)
                                    {
                                        txtDestino.Text = "Destino: " + oCentro.Descripcion;
                                    }
                                }
                                break;
                            }

                        case (int)eTipoActividad.FinJornada:
                            {
                                txtDestino.Text = "";
                                break;
                            }
                    }
                }


                // Local Hora y duración Actividad
                {
                    string strInicioEstadoActividad = "";
                    string strTiempoEnActividad = "";

                    // With no state yet (-1), the start time and duration fields are left as in
                    // the layout.
                    if (intActividadActual != -1)
                    {
                        // GPSNE supplies both texts already formatted, and they are shown as they
                        // come.
                        strInicioEstadoActividad = GPSNE.GetStartTime();
                        strTiempoEnActividad = GPSNE.GetTiempoActividad();

                        TextView txtHsInicioEstadoActividad = (TextView)oDialogActividad.FindViewById(Resource.Id.txtHsInicioEstadoActividad);
                        txtHsInicioEstadoActividad.Text = strInicioEstadoActividad;

                        TextView txtHsEnEstadoActividad = (TextView)oDialogActividad.FindViewById(Resource.Id.txtHsEnEstadoActividad);
                        txtHsEnEstadoActividad.Text = strTiempoEnActividad;
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the placeholder "&lt;Seleccione ...&gt;" at position 0, so adapter position n maps
        /// to list item n-1. Position 0 never raises the selection event.
        /// </summary>
        public void CargarComboLista<T>(string pTipoItems, Spinner pCombo, List<T> pListaItems, string pPropiedadMostrar)
        {
            // A failure while building the adapter is rethrown to the caller. Errors in later
            // selections are only reported through Consola.MostrarError.
            try
            {
                // Each item is cast to Datos.IBase, so a T that does not implement it throws
                // InvalidCastException here.
                var listItemsAux = pListaItems.ConvertAll(x => (Datos.IBase)x);

                Spinner spCombo = pCombo;
                ArrayAdapter<string> adapterT = new ArrayAdapter<string>(this.oActivity.BaseContext, Android.Resource.Layout.SimpleSpinnerItem);

                adapterT.Insert("<Seleccione " + pTipoItems + ">", 0);

                for (int i = 0; i < pListaItems.Count; i++)
                {
                    Datos.IBase item = listItemsAux[i];
                    // GetPropertyValue reads the named property of each item. A null value throws
                    // on ToString and stops the fill.
                    adapterT.Insert(item.GetPropertyValue(pPropiedadMostrar).ToString(), i + 1);
                }

                adapterT.SetDropDownViewResource(Resource.Layout.SpinnerItem);
                spCombo.Adapter = adapterT;

                spCombo.Prompt = "Seleccione " + pTipoItems;
                // Each call adds another ItemSelected handler to the spinner, so calling this
                // twice on one spinner raises the event twice per pick.
                spCombo.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    try
                    {
                        // The bounds check excludes the placeholder (Id 0) and any position past
                        // the list.
                        if (listItemsAux.Count > 0 && e.Id > 0 && e.Id <= listItemsAux.Count)
                        {
                            // ArrayAdapter reports the position as the item id. For a list [A, B],
                            // picking position 2 yields listItemsAux[1], which is B.
                            SelectItemComboEventArgs args = new SelectItemComboEventArgs(listItemsAux[(int)e.Id - 1]);
                            if (SelectItemComboEvent != null)
                            {
                                SelectItemComboEvent(spCombo, args);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                    return;
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Restricts the search to the dialog's sites by building an OR filter on IdObjeto. For
        /// example, ids 3 and 8 give "(IdObjeto='3' OR IdObjeto='8')". With no sites, the filter is
        /// empty.
        /// </summary>
        public void BuscarCentro(object sender, EventArgs e)
        {
            // Uses the passed sites when there are any, and every stored site otherwise, the same
            // rule as CArgarDiccionarioCodigosTrabajo.
            List<Centro> oListCentro = null;

            if (oListaCentros != null)
            {
                if (oListaCentros.Count > 0)
                {
                    oListCentro = oListaCentros;
                }
            }
            
            if (oListCentro == null)
            {
                oListCentro = oCentroNE.GetAll("", "descripcion asc", true);
            }
            else
            {
                oListCentro = oListaCentros;
            }

            TelratorDialogCustom dialogBuscar = new TelratorDialogCustom(oActivity);
            dialogBuscar.SetTitle("Buscar Centro");
            // Not cancelable and not closed by an outside tap, so only a pick or the Cancel button
            // dismisses it.
            dialogBuscar.SetCancelable(false);
            dialogBuscar.SetCanceledOnTouchOutside(false);
            dialogBuscar.SetContentView(Resource.Layout.SearchGenericUI);
            // Parámetro introducción
            TextView txtTitulo1 = (TextView)dialogBuscar.FindViewById(Resource.Id.textView2);
            txtTitulo1.Text = "Introduzca descripcion:";
            txtTitulo1.Visibility = ViewStates.Visible;

            String filtroCentro = "";
            if (oListCentro.Count > 0)
                filtroCentro = "(";
            // The first site goes in without OR and the rest with " OR ". With a single site id 3
            // the filter is (IdObjeto='3').
            foreach (Centro c in oListCentro)
            {
                if (filtroCentro == "(")
                {
                    filtroCentro += "IdObjeto='" + c.IdObjeto.ToString() + "'";
                }
                else
                {
                    filtroCentro += " OR IdObjeto='" + c.IdObjeto.ToString() + "'";
                }
            }

            if (oListCentro.Count > 0)
                filtroCentro += ")";

            AutoCompleteTextView txtBuscador = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.autoCompleteTextView1);
            ProgressBar loadingIndicator = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.ProgressBarBuscar);
            // The adapter searches the Centro table by descripcion, restricted by the filter above
            // and sorted ascending by descripcion.
            SearchAdapter search = new SearchAdapter(oActivity, txtBuscador, "descripcion", "Centro", 30, filtroCentro, "descripcion", "ASC", "", "");
            search.LoadingIndicator = loadingIndicator;
            search.SelectItemEvent += delegate (object send, SelectItemEventArgs ev)
            {
                var attribute = "IdObjeto";
                try
                {
                    // The picked row's IdObjeto is read as a string and used both for GetByID and
                    // for selecting the combo item.
                    string pFiltroCentro = ev.Parameter[attribute].ToString();
                    oCentro = oCentroNE.GetByID(pFiltroCentro);
                    if (oCentro != null)
                    {
                        Spinner cmbActividad = (Spinner)oDialogActividad.FindViewById(Resource.Id.cmbActividad);
                        // Selects the chosen site in the activity combo by IdObjeto. The final
                        // argument 1 matches the placeholder offset at position 0.
                        UIHelper.SeleccionarItemCombo<Entidades.Centro>(cmbActividad, (pFiltroCentro).ToString(), oListCentro, attribute, 1);
                    }
                    // The search dialog closes even when the site could not be found, which leaves
                    // oCentro null.
                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                }
                catch (System.Exception)
                {
                }
            };

            // Local Cancelar
            Button btnBuscarCancelar = (Button)dialogBuscar.FindViewById(Resource.Id.btnBuscarCancelar);
            btnBuscarCancelar.Click += delegate (object se, EventArgs ev)
            {
                dialogBuscar.Dismiss();
                dialogBuscar = null;
            };
            dialogBuscar.Show();
        }

        private static readonly object lockObject = new object();
        /// <summary>
        /// The synchronous version of RegistrarTrabajandoAutomatico, run under the shared lock. It
        /// registers Working for the code unless tracking is off, the current state is already
        /// Working, another Working registration is in progress, or the job is closed.
        /// </summary>
        public static bool RegistrarTrabajandoAutomaticoDirecto(Activity pActivity, string codigo_trabajo)
        {
            lock (LOCKActividadAutomatica)
            {
                // Stays false when a guard fails, when the job is closed or when the registration
                // throws.
                bool registra = false;
                try
                {
                    // REVISION is the default link type. A corrective whose tipoOrdenTrabajo is
                    // neither 1 nor 2 keeps it.
                    byte idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION;
                    string mensaje_registrar = "";
                    string strAccionVinculadaAux = codigo_trabajo;
                    bool trabajo_cerrado = false;

                    // The business objects are renewed and refreshed, so the lookups see current
                    // data.
                    oAccionCorrectivaNE = new AccionCorrectivaNE();
                    oAccionCorrectivaNE.refreshDataSource();
                    oAvisosNE = new AvisoNE();
                    oRevisionNE = new RevisionPlanificadaTecnicoNE();
                    oRegistroTiempoNE = new RegistroTiempoTrabajoNE();
                    oRegistroTiempoNE.refreshDataSource();

                    // bRegistrandoTrabajoRegistroAutomatico guards against re-entry. It is cleared
                    // in the finally block below, whatever the outcome.
                    if (DataProvider.SeguimientoAutomatico && intActividadActual != (int)ControlActividad.eTipoActividad.Trabajando && bRegistrandoTrabajoRegistroAutomatico == false)
                    {
                        try
                        {
                            bRegistrandoTrabajoRegistroAutomatico = true;

                            // Lookup order: revision, then corrective, then notice, then pickup
                            // and delivery.
                            RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(codigo_trabajo, true);
                            if (oRevision != null)
                            {
                                idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION;
                                // For revisions, only PreCerrado equal to 1 counts as closed.
                                if (oRevision.PreCerrado == 1)
                                {
                                    trabajo_cerrado = true;
                                }
                            }
                            else
                            {
                                DataRow oCorrectivo = oAccionCorrectivaNE.GetByCodigo(codigo_trabajo);
                                if (oCorrectivo != null)
                                {
                                    int intTipoTrabajo = oCorrectivo.Field<int>("tipoOrdenTrabajo");
                                    switch (intTipoTrabajo)
                                    {
                                        case 1:
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO;
                                            break;
                                        case 2:
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.INSTCALACION90;
                                            break;
                                    }

                                    // The nullable read lets a null corrective state count as 0,
                                    // which is treated as open. Notices, pickups and deliveries
                                    // read their state as a non-null int, so a null there throws
                                    // and no Working is registered.
                                    int IdObjEstadoCorrectivo = oCorrectivo.Field<int?>("IdObjEstadoCorrectivo") ?? 0;
                                    if (IdObjEstadoCorrectivo == 3 || IdObjEstadoCorrectivo == 4)
                                    {
                                        trabajo_cerrado = true;
                                    }
                                }
                                else
                                {
                                    DataRow drAviso = oAvisosNE.GetByCodigo(codigo_trabajo);
                                    if (drAviso != null)
                                    {
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS;
                                        int IdObjEstadoAviso = drAviso.Field<int>("idObjEstadoAviso");
                                        if (IdObjEstadoAviso == 3 || IdObjEstadoAviso == 4)
                                        {
                                            trabajo_cerrado = true;
                                        }
                                    }
                                    else
                                    {
                                        DataRow drRecogida = oRecogidaNE.GetByCodigo(codigo_trabajo);
                                        if (drRecogida != null)
                                        {
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA;
                                            int IdObjEstadoRecogida = drRecogida.Field<int>("idObjEstadoRecogida");
                                            if (IdObjEstadoRecogida == 3 || IdObjEstadoRecogida == 4)
                                            {
                                                trabajo_cerrado = true;
                                            }
                                        }

                                        // The delivery lookup runs even after a pickup was found.
                                        // When the code exists in both tables, the delivery's type
                                        // and closed flag replace those of the pickup.
                                        DataRow drEntrega = oEntregaNE.GetByCodigo(codigo_trabajo);
                                        if (drEntrega != null)
                                        {
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA;
                                            int IdObjEstadoEntrega = drEntrega.Field<int>("idObjEstadoEntrega");
                                            trabajo_cerrado = IdObjEstadoEntrega == 3 || IdObjEstadoEntrega == 4;
                                        }
                                    }
                                }
                            }

                            // A closed job is skipped without a message, and registra stays false.
                            if (!trabajo_cerrado)
                            {
                                int intTipoActividad = (int)ControlActividad.eTipoActividad.Trabajando;
                                // The notes are empty, so the duplicate check compares only the
                                // code and the link type.
                                registra = ControlActividad.CambiarActividadAutomatico(pActivity, intTipoActividad, idTipoAccionVinculada, strAccionVinculadaAux, "", ref mensaje_registrar);
                            }
                        }
                        catch (System.Exception err)
                        {
                            Datos.Consola.WriteLine("No se pudo registrar el trabajo 0:" + err.Message);
                        }

                        try
                        {
                            if (registra && !trabajo_cerrado)
                            {
                                try
                                {
                                    if (oItemMenuIcono != null)
                                    {
                                        // The icon is set through the static item, so it changes
                                        // only if a dialog has been built before.
                                        oItemMenuIcono.SetIcon(Resource.Drawable.icono_trabajando_menu);
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                                try
                                {
                                    if (ActivityChangeEvent != null)
                                    {
                                        // Listeners receive "trabajando" and the job code.
                                        ActivityChangeEventArgs args = new ActivityChangeEventArgs("trabajando", codigo_trabajo);
                                        ActivityChangeEvent(null, args);
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            else
                            {
                                // CambiarActividadAutomatico only ever resets the message to
                                // empty, so no toast appears through this path.
                                if (mensaje_registrar != "")
                                {
                                    Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Short).Show();
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        finally
                        {
                            bRegistrandoTrabajoRegistroAutomatico = false;

                            // The progress bar is ended even though this variant never creates
                            // one.
                            UIHelper.FinalizarProgressBar();
                        }
                    }
                }
                catch (System.Exception error)
                {
                    Datos.Consola.WriteLine("No se pudo registrar el trabajo:" + error.Message);
                }
                return registra;
            }
        }

        /// <summary>
        /// Starts the Working registration on a background task and returns straight away. The
        /// returned value is therefore false, because registra is set only later inside the task.
        /// </summary>
        public static bool RegistrarTrabajandoAutomatico(Activity pActivity, string codigo_trabajo)
        {
            bool registra = false;
            try
            {
                byte idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION;
                string mensaje_registrar = "";
                string strAccionVinculadaAux = codigo_trabajo;
                bool trabajo_cerrado = false;

                oAccionCorrectivaNE = new AccionCorrectivaNE();
                oAccionCorrectivaNE.refreshDataSource();
                oAvisosNE = new AvisoNE();
                oRevisionNE = new RevisionPlanificadaTecnicoNE();
                oRegistroTiempoNE = new RegistroTiempoTrabajoNE();
                oRegistroTiempoNE.refreshDataSource();

                // The guards are read on the calling thread before the task starts, and the
                // re-entry flag is set only inside the task.
                if (DataProvider.SeguimientoAutomatico && intActividadActual != (int)ControlActividad.eTipoActividad.Trabajando && bRegistrandoTrabajoRegistroAutomatico == false)
                {
                    // The progress bar opened here is closed in the continuation's finally block
                    // on the UI thread.
                    UIHelper.CrearProgressBar("Telrator", "Generando registro de actividad automatica. Por favor espere...", 0, false, false, "Ocultar", false);

                    // Waits for any running sync before the registration starts.
                    // FinalizarTareaSincronizacion on the UI thread ends this wait state.
                    Global.EsperarTareaSincronizacion();
                    _semaphoreSlimRegistraActividadAutomatica.WaitAsync();

                    // The lookups and the write run off the UI thread. The icon, the event and the
                    // toasts are handled in the continuation on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            bRegistrandoTrabajoRegistroAutomatico = true;

                            // Uses the same lookups and closed rules as
                            // RegistrarTrabajandoAutomaticoDirecto, but runs on a pool thread.
                            RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(codigo_trabajo, true);
                            if (oRevision != null)
                            {
                                idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.REVISION;
                                if (oRevision.PreCerrado == 1)
                                {
                                    trabajo_cerrado = true;
                                }
                            }
                            else
                            {
                                DataRow oCorrectivo = oAccionCorrectivaNE.GetByCodigo(codigo_trabajo);
                                if (oCorrectivo != null)
                                {
                                    int intTipoTrabajo = oCorrectivo.Field<int>("tipoOrdenTrabajo");
                                    switch (intTipoTrabajo)
                                    {
                                        case 1:
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.CORRECTIVO;
                                            break;
                                        case 2:
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.INSTCALACION90;
                                            break;
                                    }

                                    int IdObjEstadoCorrectivo = oCorrectivo.Field<int?>("IdObjEstadoCorrectivo") ?? 0;
                                    if (IdObjEstadoCorrectivo == 3 || IdObjEstadoCorrectivo == 4)
                                    {
                                        trabajo_cerrado = true;
                                    }
                                }
                                else
                                {
                                    DataRow drAviso = oAvisosNE.GetByCodigo(codigo_trabajo);
                                    if (drAviso != null)
                                    {
                                        idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.AVISOS;
                                        int IdObjEstadoAviso = drAviso.Field<int>("idObjEstadoAviso");
                                        if (IdObjEstadoAviso == 3 || IdObjEstadoAviso == 4)
                                        {
                                            trabajo_cerrado = true;
                                        }
                                    }
                                    else
                                    {
                                        DataRow drRecogida = oRecogidaNE.GetByCodigo(codigo_trabajo);
                                        if (drRecogida != null)
                                        {
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.RECOGIDA;
                                            int IdObjEstadoRecogida = drRecogida.Field<int>("idObjEstadoRecogida");
                                            if (IdObjEstadoRecogida == 3 || IdObjEstadoRecogida == 4)
                                            {
                                                trabajo_cerrado = true;
                                            }
                                        }

                                        DataRow drEntrega = oEntregaNE.GetByCodigo(codigo_trabajo);
                                        if (drEntrega != null)
                                        {
                                            idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.ENTREGA;
                                            int IdObjEstadoEntrega = drEntrega.Field<int>("idObjEstadoEntrega");
                                            trabajo_cerrado = IdObjEstadoEntrega == 3 || IdObjEstadoEntrega == 4;
                                        }
                                    }
                                }
                            }

                            if (!trabajo_cerrado)
                            {
                                int intTipoActividad = (int)ControlActividad.eTipoActividad.Trabajando;
                                // CambiarActividadAutomatico takes the shared lock itself, because
                                // this task does not hold it.
                                registra = ControlActividad.CambiarActividadAutomatico(pActivity, intTipoActividad, idTipoAccionVinculada, strAccionVinculadaAux, "", ref mensaje_registrar);
                            }
                        }
                        catch (System.Exception error)
                        {
                            if (error.Message.Contains("ERROR_APP_PROCESS"))
                            {
                                // The ERROR_APP_PROCESS text from CambiarActividadAutomatico
                                // becomes a user message, shown with the long toast duration.
                                mensaje_registrar = "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados";
                            }
                            Datos.Consola.WriteLine("No se pudo registrar el trabajo 0:" + error.Message);
                        }
                    }).ContinueWith(task =>
                    {
                        // The icon, the toasts and ActivityChangeEvent must run on the UI thread,
                        // so the continuation moves all of that work there.
                        pActivity.RunOnUiThread(() =>
                        {
                            try
                            {
                                Global.FinalizarTareaSincronizacion();
                                try
                                {
                                    // The semaphore is released on every completion, including
                                    // failures, because the continuation runs whatever the task's
                                    // outcome.
                                    _semaphoreSlimRegistraActividadAutomatica.Release();
                                }
                                catch (System.Exception)
                                {
                                }

                                if (registra && !trabajo_cerrado)
                                {
                                    try
                                    {
                                        if (oItemMenuIcono != null)
                                        {
                                            oItemMenuIcono.SetIcon(Resource.Drawable.icono_trabajando_menu);
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                    try
                                    {
                                        if (ActivityChangeEvent != null)
                                        {
                                            ActivityChangeEventArgs args = new ActivityChangeEventArgs("trabajando", codigo_trabajo);
                                            ActivityChangeEvent(null, args);
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    if (mensaje_registrar != "")
                                    {
                                        if (mensaje_registrar.Contains("ERROR_APP_PROCESS"))
                                        {
                                            Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Long).Show();
                                        }
                                        else
                                        {
                                            Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Short).Show();
                                        }
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                            finally
                            {
                                // The re-entry flag is cleared only after the UI work. Until then,
                                // further Working requests are ignored.
                                bRegistrandoTrabajoRegistroAutomatico = false;

                                UIHelper.FinalizarProgressBar();
                            }
                        });
                    });
                }
            }
            catch (System.Exception error)
            {
                // Errors raised before the task starts, such as in the refresh calls, are only
                // logged, and the method returns false.
                Datos.Consola.WriteLine("No se pudo registrar el trabajo:" + error.Message);
            }
            return registra;
        }

        /// <summary>
        /// Starts an automatic stop in the background and returns straight away, so it returns
        /// false. The state check runs under the lock, but the registration itself runs after the
        /// lock is released.
        /// </summary>
        public static bool RegistrarParadaAutomatico(Activity pActivity)
        {
            // These are declared outside the lock so that the task and its continuation can
            // capture them after the lock is released.
            bool registra;
            byte idTipoAccionVinculada;
            string strAccionVinculadaAux;

            lock (LOCKActividadAutomatica)
            {
                registra = false;
                try
                {
                    // Automatic stops always use the fixed text "Parada automática" as their code,
                    // with link type OTROORIGEN.
                    strAccionVinculadaAux = "Parada automática";
                    idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.OTROORIGEN;
                    string mensaje_registrar = "";

                    oRegistroTiempoNE = new RegistroTiempoTrabajoNE();
                    oRegistroTiempoNE.refreshDataSource();

                    // A stop is not recorded while already stopped or while travelling.
                    if (DataProvider.SeguimientoAutomatico && intActividadActual != (int)ControlActividad.eTipoActividad.EnParada && intActividadActual != (int)ControlActividad.eTipoActividad.Desplazamiento && bRegistrandoParadaRegistroAutomatico == false)
                    {
                        try
                        {
                            // The stop icon is shown before the registration runs and is not
                            // reverted if it fails.
                            if (oItemMenuIcono != null)
                            {
                                oItemMenuIcono.SetIcon(Resource.Drawable.icono_parada_menu);
                            }
                        }
                        catch (System.Exception)
                        {
                        }

                        UIHelper.CrearProgressBar("Telrator", "Generando registro de actividad automatica. Por favor espere...", 0, false, false, "Ocultar", false);

                        Global.EsperarTareaSincronizacion();
                        _semaphoreSlimRegistraActividadAutomatica.WaitAsync();

                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                bRegistrandoParadaRegistroAutomatico = true;

                                int intTipoActividad = (int)ControlActividad.eTipoActividad.EnParada;
                                // The stop text is the code, the notes are empty and the link type
                                // is OTROORIGEN, so a stop identical to the last stored stop row
                                // returns false.
                                registra = ControlActividad.CambiarActividadAutomatico(pActivity, intTipoActividad, idTipoAccionVinculada, strAccionVinculadaAux, "", ref mensaje_registrar);
                            }
                            catch (System.Exception error)
                            {
                                Datos.Consola.WriteLine("No se pudo registrar la parada 0:" + error.Message);
                            }
                        }).ContinueWith(task =>
                        {
                            pActivity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    Global.FinalizarTareaSincronizacion();
                                    try
                                    {
                                        _semaphoreSlimRegistraActividadAutomatica.Release();
                                    }
                                    catch (System.Exception)
                                    {
                                    }

                                    // The icon is not changed here, because the stop icon was set
                                    // before the task started.
                                    if (registra)
                                    {
                                        try
                                        {
                                            if (ActivityChangeEvent != null)
                                            {
                                                // Listeners receive "parada" with an empty code.
                                                ActivityChangeEventArgs args = new ActivityChangeEventArgs("parada", "");
                                                ActivityChangeEvent(null, args);
                                            }
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        if (mensaje_registrar != "")
                                        {
                                            Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Short).Show();
                                        }
                                    }

                                }
                                catch (System.Exception)
                                {
                                }
                                finally
                                {
                                    bRegistrandoParadaRegistroAutomatico = false;

                                    UIHelper.FinalizarProgressBar();
                                }

                            });
                        });
                    }


                }
                catch (System.Exception error)
                {
                    Datos.Consola.WriteLine("No se pudo registrar la parada:" + error.Message);
                }
                return registra;
            }
        }

        /// <summary>
        /// The synchronous version of RegistrarParadaAutomatico, run under the shared lock. The
        /// progress bar is ended here even though this method never creates one.
        /// </summary>
        public static bool RegistrarParadaAutomaticoDirecto(Activity pActivity)
        {
            lock (LOCKActividadAutomatica)
            {
                bool registra = false;
                try
                {
                    string strAccionVinculadaAux = "Parada automática";
                    byte idTipoAccionVinculada = (int)AccionVinculadaNE.eTipoAccionVinculada.OTROORIGEN;
                    string mensaje_registrar = "";

                    // The guards match the background variant: no stop while already stopped or
                    // travelling, and none while another stop registration runs.
                    if (DataProvider.SeguimientoAutomatico && intActividadActual != (int)ControlActividad.eTipoActividad.EnParada && intActividadActual != (int)ControlActividad.eTipoActividad.Desplazamiento && bRegistrandoParadaRegistroAutomatico == false)
                    {
                        try
                        {
                            if (oItemMenuIcono != null)
                            {
                                oItemMenuIcono.SetIcon(Resource.Drawable.icono_parada_menu);
                            }
                        }
                        catch (System.Exception)
                        {
                        }


                        try
                        {
                            bRegistrandoParadaRegistroAutomatico = true;

                            int intTipoActividad = (int)ControlActividad.eTipoActividad.EnParada;
                            // Runs on the caller's thread while holding the lock, and
                            // CambiarActividadAutomatico re-enters that lock.
                            registra = ControlActividad.CambiarActividadAutomatico(pActivity, intTipoActividad, idTipoAccionVinculada, strAccionVinculadaAux, "", ref mensaje_registrar);

                        }
                        catch (System.Exception error)
                        {
                            Datos.Consola.WriteLine("No se pudo registrar la parada 0:" + error.Message);
                        }

                        try
                        {
                            if (registra)
                            {
                                try
                                {
                                    if (ActivityChangeEvent != null)
                                    {
                                        ActivityChangeEventArgs args = new ActivityChangeEventArgs("parada", "");
                                        ActivityChangeEvent(null, args);
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            else
                            {
                                if (mensaje_registrar != "")
                                {
                                    Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Short).Show();
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        finally
                        {
                            bRegistrandoParadaRegistroAutomatico = false;

                            UIHelper.FinalizarProgressBar();
                        }
                    }
                }
                catch (System.Exception error)
                {
                    Datos.Consola.WriteLine("No se pudo registrar la parada:" + error.Message);
                }
                return registra;
            }
        }

        /// <summary>
        /// Registers Travelling to the given site, using its id as the code with link type 0. It
        /// runs on the caller's thread without taking the shared lock itself, although
        /// CambiarActividadAutomatico does take it.
        /// </summary>
        public static bool RegistrarDesplazamientoAutomatico(Activity pActivity, Centro oCentro)
        {
            bool registra = false;
            try
            {
                // oCentro must not be null. A null value throws here, the outer catch logs the
                // error, and the method returns false.
                string strAccionVinculadaAux = oCentro.IdObjeto.ToString();
                // Link type 0 with the site id as code matches what the dialog sends for a
                // Travelling change with a chosen site.
                byte idTipoAccionVinculada = 0;
                string mensaje_registrar = "";

                oRegistroTiempoNE = new RegistroTiempoTrabajoNE();
                oRegistroTiempoNE.refreshDataSource();

                // Travelling is allowed from any state except Travelling itself, including a stop.
                if (DataProvider.SeguimientoAutomatico && intActividadActual != (int)ControlActividad.eTipoActividad.Desplazamiento && bRegistrandoDesplazamientoRegistroAutomatico == false)
                {
                    // The icon is set before the write and is not reverted if the write fails.
                    if (oItemMenuIcono != null)
                    {
                        oItemMenuIcono.SetIcon(Resource.Drawable.icono_menu_desplazamiento);
                    }

                    bRegistrandoDesplazamientoRegistroAutomatico = true;

                    int intTipoActividad = (int)ControlActividad.eTipoActividad.Desplazamiento;
                    // A second call for the same site as the last stored row is refused by the
                    // duplicate check, because the code, link type 0 and empty notes all match.
                    registra = ControlActividad.CambiarActividadAutomatico(pActivity, intTipoActividad, idTipoAccionVinculada, strAccionVinculadaAux, "", ref mensaje_registrar);

                    if (registra)
                    {
                        if (ActivityChangeEvent != null)
                        {
                            // Listeners receive "desplazamiento" and the site description rather
                            // than its id.
                            ActivityChangeEventArgs args = new ActivityChangeEventArgs("desplazamiento", oCentro.Descripcion);
                            ActivityChangeEvent(null, args);
                        }
                    }
                    else
                    {
                        if (mensaje_registrar != "")
                        {
                            Toast.MakeText(pActivity, mensaje_registrar, ToastLength.Long).Show();
                        }
                    }
                }

            }
            catch (System.Exception error)
            {
                Datos.Consola.WriteLine("No se pudo registrar el desplazamiento:" + error.Message);
            }
            finally
            {
                // The flag is cleared in finally, so even a failed or skipped call leaves later
                // Travelling registrations allowed.
                bRegistrandoDesplazamientoRegistroAutomatico = false;
            }
            return registra;
        }
    }
}
