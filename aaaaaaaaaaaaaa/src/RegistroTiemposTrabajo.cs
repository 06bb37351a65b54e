/*
 * Android activity that lists the time entries booked against one work document, or against the
 * signed-in technician when the intent brings no document code, and summarises planned minutes
 * against booked minutes as a deviation and a productivity percentage. OnCreate reads the intent,
 * loads the header row through the shared RegistroTiempoTrabajoNE, fills the header labels and
 * builds the list adapter on a background thread before attaching it on the UI thread. The add,
 * view and delete buttons act on the adapter's selected row. EditarTiempo opens a dialog that
 * validates and saves one detail entry; the list is then reloaded and CalcularDatos recomputes the
 * summary. Static fields hold the adapter, the filter dates and the filter flag, so every instance
 * shares them and they outlive a recreated activity. Leaving goes through ClickVolver, which may
 * send pending changes to the server before finishing with an Ok result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Graphics;

using Android.Views.InputMethods;

using Entidades;
using Negocio;
using Datos;
using System.Data;

using Android.Runtime;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Because orientation and screen-size changes are declared here, a rotation calls
    /// OnConfigurationChanged instead of recreating the activity, so the state built in OnCreate
    /// stays in place. AdjustPan pans the window instead of resizing it when the soft keyboard
    /// opens, which keeps the fixed list header and the filter row in their layout positions.
    /// </summary>
    [Activity(Label = "Registro de Tiempos de Trabajo", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]

    public class RegistroTiemposTrabajo : Activity
	{
        /// <summary>
        /// Business objects for the app configuration, the SAP configuration and the schedule
        /// types. EditarTiempo reads the first two each time the dialog opens, and the schedule
        /// types only when SyncroprivoLor is 1.
        /// </summary>
        private ConfigNE oConfigNE = new ConfigNE();
        private SAP_ConfigNE oSAPConfigME = new SAP_ConfigNE();
        private TipoHorarioNE oTipoHorarioNE = new TipoHorarioNE();
        
        /// <summary>
        /// Assigned only inside the UI-thread callback of the loader thread in OnCreate, so it
        /// stays null until that callback has run.
        /// </summary>
        private ListView lstGeneral;
        /// <summary>
        /// Set in OnCreateOptionsMenu. OnResume and OnActivityResult pass it to UIHelper.Init, so
        /// it can still be null there if the options menu has not been built yet.
        /// </summary>
        private IMenu oMenuConfig;
        /// <summary>
        /// Keeps the last menu given to OnCreateContextMenu; no other shown code reads it.
        /// </summary>
        private IContextMenu oContextMenu;
        /// <summary>
        /// Static, so every instance of this activity shares it. The Eliminar, Ver, filter and save
        /// handlers all read the current selection and refresh the rows through this reference; it
        /// stays null until the loader thread in OnCreate hands over the adapter.
        /// </summary>
        private static GeneralListViewAdapter<DataRow> oAdapter = null;
        /// <summary>
        /// Written by the background thread in OnCreate and then copied into oAdapter on the UI
        /// thread, which is the reference the rest of the class uses.
        /// </summary>
        private static GeneralListViewAdapter<DataRow> adapter = null;
        /// <summary>
        /// An empty string selects the general mode (entries of the technician, not of a document).
        /// Many branches in OnCreate, EditarTiempo and CalcularDatos test against "", so OnCreate
        /// turns a missing extra into "" rather than leaving null.
        /// </summary>
        private string codigo_trabajo = "";
        /// <summary>
        /// Linked document type taken from the intent. It is passed to the header query, picks the
        /// description label and, in ClickVolver, decides whether leaving skips the server save.
        /// </summary>
        private int tipo_trabajo = 0;
        /// <summary>
        /// Static and replaced with a new instance on every OnCreate; all header and detail
        /// queries, inserts, edits and deletions go through it.
        /// </summary>
        private static RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
        private string tipo_trabajo_descripcion = "";
        /// <summary>
        /// Header row of the time record. Its IdObjeto column is the key for every detail query and
        /// insert, and CalcularDatos reads the planned and executed minutes from it.
        /// </summary>
        private DataRow drRegistroTiempos;
        /// <summary>
        /// Detail row being edited in the dialog; null means the dialog creates a new entry.
        /// EditarTiempo sets it when the dialog opens and the OK handler chooses insert or update
        /// from it.
        /// </summary>
        private DataRow drRegistroTiemposDetalle;
        private TelratorDialog dgAgregarTiempo;
        /// <summary>
        /// Ids picked in the dialog's technician, type and subtype spinners; 0 means nothing is
        /// chosen. BtnCrear_Click clears them before a new entry, and the spinner handlers and
        /// record loading in EditarTiempo write them.
        /// </summary>
        private int IdObjTecnico = 0;
        private int idObjTipoTrabajo = 0;
        private int idObjOtroTipoTrabajo = 0;
        /// <summary>
        /// Schedule type picked in the dialog. BtnCrear_Click does not clear it, so it keeps the
        /// last choice across dialog openings until the spinner picks another.
        /// </summary>
        private TipoHorario oTipoHorario = null;
        private static List<TipoHorario> oListTipoHorario = new List<TipoHorario>(); 
        /// <summary>
        /// Technician group id from the intent; 0 leaves the technician list without a group
        /// restriction in EditarTiempo.
        /// </summary>
        private int idGrupoTecnico = 0;
        /// <summary>
        /// Static flag for whether the list was last loaded through the filter button. OnCreate
        /// reads it to reload either the date-filtered or the full list, so its value carries over
        /// to a new instance.
        /// </summary>
        private static bool bFiltrado = false;

        /// <summary>
        /// Only sets the header icon and keeps a reference to the menu; no items are added in this
        /// method. The adapter's EditEvent registers the row view and calls OpenContextMenu, which
        /// ends up here.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);

                menu.SetHeaderIcon(Resource.Drawable.filter);
                oContextMenu = menu;
                
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR");
            }
        }

        /// <summary>
        /// Returns true for every item, reporting it as handled without acting on it; false is
        /// returned only when the try block throws.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            { 
                return true;
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "");
                return false;
            }
        }

        /// <summary>
        /// Detaches drawables from the whole view tree before the base call, then forces a full
        /// collection of every generation; GetTotalMemory(true) blocks until that collection has
        /// finished. Any exception is swallowed, so teardown does not throw from here.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                UIHelper.UnbindDrawables(Window.DecorView);
                base.OnDestroy();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.GetTotalMemory(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs instead of recreation for rotation and size changes, because of the
        /// ConfigurationChanges attribute. Both orientation branches are empty, so the current
        /// layout is kept as it is after the base call.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);

                if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                }
                else if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ClickVolver runs first and either finishes the activity at once or starts an
        /// asynchronous save that finishes it later. Since ClickVolver is async void,
        /// base.OnBackPressed runs as soon as ClickVolver reaches its first await and does not wait
        /// for the save to end.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                ClickVolver();
                base.OnBackPressed();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Points Consola and UIHelper at this activity each time it comes to the front, so
        /// messages and progress bars shown afterwards attach to it. base.OnResume runs outside the
        /// try, so it is reached even when the setup throws.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                Consola.SetContext(this);

                UIHelper.Init(this, oMenuConfig);
            }
            catch (Exception)
            {
            }
            base.OnResume();
        }

        /// <summary>
        /// Repoints Consola and UIHelper at this activity when a launched activity returns. Neither
        /// the request code nor the result is examined, and the two string locals are only
        /// initialised.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                Consola.SetContext(this);
                UIHelper.Init(this, oMenuConfig);

                string idDocumento = string.Empty;
                string idDocumentoLineas = string.Empty;
            }
            catch (Exception er)
            {
                Consola.MostrarError(er.Message, er.TargetSite.Name.ToString() + " en " + er.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Builds the screen in this order: context and theme, column definitions, intent extras,
        /// header row lookup, header labels, button handlers, summary through CalcularDatos, filter
        /// controls, action bar, then the background load of the detail list. Any exception in
        /// these steps lands in the catch at the end, which logs it and may end the whole process.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {

                base.OnCreate(bundle);

                SetContentView(Resource.Layout.layout_registro_tiempos_trabajo);

                // Set before any message is shown, because the sync warning a few lines below goes
                // through Consola.
                Consola.SetContext(this);

                // The handler returns without changing the event arguments, and a new one is added
                // on every OnCreate.
                AndroidEnvironment.UnhandledExceptionRaiser += delegate (object sender, RaiseThrowableEventArgs args)
                {
                    return;
                };

                UIHelper.Init(this, oMenuConfig);
                FlatUI.FlatUI.SetActivityTheme(this, FlatUI.FlatUI.GetTheme(Global.Theme));

                // The two lists are kept index-aligned: a field name at position i and its header
                // caption at the same position. oColumnas.Count also sizes the fixed header made
                // in the UI-thread callback, so a column added to one list must be added to the
                // other at the same index.
                IList<string> oColumnas = new List<string>();
                IList<string> oColumnasAlias = new List<string>();

                oColumnas.Add("fecha");
                oColumnas.Add("tecnico");
                oColumnas.Add("inicio");
                oColumnas.Add("fin");
                oColumnas.Add("tiempo_acumulado");
                oColumnas.Add("fuente");
                oColumnasAlias.Add("Fecha");
                oColumnasAlias.Add("Trabajador");
                oColumnasAlias.Add("Inicio");
                oColumnasAlias.Add("Fin");
                oColumnasAlias.Add("Tiempo acumulado");
                oColumnasAlias.Add("Fuente del dato");

                // This extra is read but replaced a few lines below by the fixed title string.
                string strTitulo = Intent.GetStringExtra("Titulo");
                // Defaults to true, so when the caller does not send the extra no warning is
                // shown.
                bool bDatosActualizados = Intent.GetBooleanExtra("DatosActualizados", true);

                // A null extra becomes "" so that the string comparisons throughout the class pick
                // the general mode instead of throwing.
                codigo_trabajo = Intent.GetStringExtra("IdObjDocumentoVinculado");
                if (codigo_trabajo == null)
                {
                    codigo_trabajo = "";
                }
                // Without the extra, the type defaults to Incidencia, which the switch below shows
                // as Preventivo.
                tipo_trabajo = Intent.GetIntExtra("TipoTrabajo", (int)Constantes.TipoDocumentoVinculado.Incidencia);

                string estado = Intent.GetStringExtra("Estado");

                idGrupoTecnico = Intent.GetIntExtra("IdGrupoTecnico", 0);

                strTitulo = "Cuadro de tiempos imputados y productividad";
                // Replaces the shared static instance, so every query below and every later
                // handler use this new object.
                oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
                // Warns only on a fresh start (no saved bundle) and only when the caller reported
                // that the data could not be refreshed, so a restored instance does not repeat the
                // message.
                if ((bundle == null) && (!bDatosActualizados))
                {
                    Consola.MostrarMensaje("No se pudo sincronizar los datos con el servidor. Es posible que los datos mostrados no esten completamente actualizados");
                }
                // Document mode: the header is looked up by document code and type, with
                // technician 0. General mode below calls the same query with an empty code, type 0
                // and the signed-in technician id. Either way the row can come back null, which
                // the later code guards only at the list load.
                if (codigo_trabajo != "")
                {
                    drRegistroTiempos = oRegistroTiempoTrabajoNE.GetRegistroTiempos(codigo_trabajo, tipo_trabajo, 0);
                }
                TextView lblClase = (TextView)FindViewById(Resource.Id.lblClase);
                TextView lblTipoTrabajo = (TextView)FindViewById(Resource.Id.lblTipoTrabajo);
                TextView lblEstado = (TextView)FindViewById(Resource.Id.lblEstado);
                TextView lblEmpresa = (TextView)FindViewById(Resource.Id.lblEmpresa);

                // In general mode there is no document, so the company, type, state and class
                // labels are hidden before the header row is fetched for the current technician.
                if (codigo_trabajo == "")
                {
                    lblEmpresa.Visibility = ViewStates.Gone;
                    lblTipoTrabajo.Visibility = ViewStates.Gone;
                    lblEstado.Visibility = ViewStates.Gone;
                    lblClase.Visibility = ViewStates.Gone;
                    drRegistroTiempos = oRegistroTiempoTrabajoNE.GetRegistroTiempos("", 0, DataProvider.IdObjTecnico);
                }
                // Incidencia and PreventivoCambioEquipo both show as Preventivo. A type with no
                // case here leaves the description as "", so the label shows empty.
                switch (tipo_trabajo)
                {
                    case (int)Constantes.TipoDocumentoVinculado.Incidencia:
                        tipo_trabajo_descripcion = "Preventivo";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Correctivo:
                        tipo_trabajo_descripcion = "Correctivo";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Instalacion:
                        tipo_trabajo_descripcion = "Instalación";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.PreventivoCambioEquipo:
                        tipo_trabajo_descripcion = "Preventivo";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Recogida:
                        tipo_trabajo_descripcion = "Recogida";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Taller:
                        tipo_trabajo_descripcion = "Taller";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Entrega:
                        tipo_trabajo_descripcion = "Entrega";
                        break;
                    case (int)Constantes.TipoDocumentoVinculado.Aviso:
                        tipo_trabajo_descripcion = "Aviso";
                        break;
                }
                lblTipoTrabajo.Text = tipo_trabajo_descripcion;
                lblEmpresa.Text = codigo_trabajo;
                lblEstado.Text = estado;
                // Compared in lower case, with both gender endings accepted (for example "Cerrada"
                // and "cerrado" both give the green background with white text). Any other state
                // keeps the layout's colours, and a null state skips the switch while the label
                // stays empty.
                if (estado != null)
                {
                    switch (estado.ToLower())
                    {
                        case "comenzada":
                        case "comenzado":
                            lblEstado.SetBackgroundColor(Color.Cornsilk);
                            break;
                        case "precerrado":
                        case "precerrada":
                            lblEstado.SetBackgroundColor(Color.RoyalBlue);
                            lblEstado.SetTextColor(Color.White);
                            break;
                        case "cerrado":
                        case "cerrada":
                            lblEstado.SetBackgroundColor(Color.ForestGreen);
                            lblEstado.SetTextColor(Color.White);
                            break;
                        case "sin comenzar":
                            lblEstado.SetBackgroundColor(Color.White);
                            break;
                        default:
                            break;
                    }
                }

                Button btnCrear = FindViewById<Button>(Resource.Id.btnNuevoTiempo);
                if (btnCrear != null)
                {
                    // Removing before adding leaves one subscription even if OnCreate runs again
                    // on the same button, because C# delegates built from the same method and
                    // target compare equal.
                    btnCrear.Click -= new EventHandler(BtnCrear_Click);
                    btnCrear.Click += new EventHandler(BtnCrear_Click);
                }
                Button btnVer = FindViewById<Button>(Resource.Id.btnVerDetalle);
                if (btnVer != null)
                {
                    btnVer.Click -= new EventHandler(BtnVer_Click);
                    btnVer.Click += new EventHandler(BtnVer_Click);
                }
                Button btnEliminar = FindViewById<Button>(Resource.Id.btnEliminar);
                if (btnEliminar != null)
                {
                    btnEliminar.Click -= new EventHandler(BtnEliminar_Click);
                    btnEliminar.Click += new EventHandler(BtnEliminar_Click);
                }

                // Runs before the list is loaded and needs drRegistroTiempos; when the header row
                // is null its own catch swallows the failure and the summary labels keep their
                // layout values.
                CalcularDatos();

                ImageView imgBackground = (ImageView)FindViewById(Resource.Id.imgAnteriorBack);
                imgBackground.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                // Hover events are only subscribed from API level 11 on.
                if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
                {
                    imgBackground.Hover += new EventHandler<View.HoverEventArgs>(Global.HoverIcon);
                }

                imgBackground.Click += delegate
                {
                    try
                    {
                        ClickVolver();
                    }
                    catch (Exception er)
                    {
                        Consola.MostrarMensaje(er.Message, "");
                    }
                };

                ///filtros
                var txt_fecha_inicio = FindViewById<EditText>(Resource.Id.txtFechaInicioFiltro);
                var txt_fecha_fin = FindViewById<EditText>(Resource.Id.txtFechaFinFiltro);

                Button btnFiltrar = (Button)FindViewById(Resource.Id.btnFiltrar);
                Button btnDesFiltrar = (Button)FindViewById(Resource.Id.btnDesfiltrar);

                // Only a fresh start resets the static filter dates. A restored instance keeps the
                // earlier dates so that, with bFiltrado set, the list further down is reloaded
                // with the same range.
                if (bundle == null)
                {
                    dtFechaInicioFiltro = new DateTime();
                    dtFechaFinFiltro = new DateTime();
                }


                // The picker gets the static start date by reference and as its initial value; the
                // save event also copies the chosen value into the field. The handler is attached
                // after Show, and every click creates a new picker.
                txt_fecha_inicio.Click += delegate (object a, EventArgs b)
                {
                    try
                    {
                        TelratorFechaDialog oTelratorFechaDialog = new TelratorFechaDialog(this, ref dtFechaInicioFiltro, txt_fecha_inicio, dtFechaInicioFiltro);
                        oTelratorFechaDialog.SetCancelable(true);
                        oTelratorFechaDialog.NoCerrarDialogoAnterior = true;
                        oTelratorFechaDialog.Show();
                        oTelratorFechaDialog.GuardarFechaEvent += delegate (object sender, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dtFechaInicioFiltro = ev.FechaHora;
                            }
                            catch (Exception)
                            {
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al editar fechas plnaificadas:" + ex.Message);
                    }

                };

                txt_fecha_fin.Click += delegate (object a, EventArgs b)
                {
                    try
                    {
                        TelratorFechaDialog oTelratorFechaDialog = new TelratorFechaDialog(this, ref dtFechaFinFiltro, txt_fecha_fin, dtFechaFinFiltro);
                        oTelratorFechaDialog.SetCancelable(true);
                        oTelratorFechaDialog.NoCerrarDialogoAnterior = true;
                        oTelratorFechaDialog.Show();
                        oTelratorFechaDialog.GuardarFechaEvent += delegate (object sender, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dtFechaFinFiltro = ev.FechaHora;
                            }
                            catch (Exception)
                            {
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al editar fechas plnaificadas:" + ex.Message);
                    }

                };
                // HasOnClickListeners keeps a second handler off a button that already has one.
                if (!btnFiltrar.HasOnClickListeners)
                {
                    btnFiltrar.Click += delegate
                    {
                        //filtro
                        try
                        {
                            // Both text fields must be filled for the date range to apply. For
                            // example, a start date of the 1st and an empty end field falls to the
                            // unfiltered query, yet bFiltrado still becomes true in both branches.
                            if (txt_fecha_inicio.Text != "" && txt_fecha_fin.Text != "")
                            {
                                List<DataRow> oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"), dtFechaInicioFiltro, dtFechaFinFiltro);
                                oAdapter.ActualizarListaItems(oListRegistroTiempos);
                            }
                            else
                            {
                                List<DataRow> oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"));
                                oAdapter.ActualizarListaItems(oListRegistroTiempos);
                            }
                            bFiltrado = true;
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine("Error al editar fechas plnaificadas:" + ex.Message);
                        }

                    };
                }

                if (!btnDesFiltrar.HasOnClickListeners)
                {
                    // Clears the text fields, puts both static dates back to default DateTime
                    // values, reloads the full list and clears bFiltrado, so OnCreate next loads
                    // the unfiltered list.
                    btnDesFiltrar.Click += delegate
                    {
                        //restablecer
                        try
                        {
                            txt_fecha_inicio.Text = "";
                            txt_fecha_fin.Text = "";
                            dtFechaInicioFiltro = new DateTime();
                            dtFechaFinFiltro = new DateTime();

                            List<DataRow> oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"));
                            oAdapter.ActualizarListaItems(oListRegistroTiempos);
                            bFiltrado = false;
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine("Error al editar fechas plnaificadas:" + ex.Message);
                        }
                    };
                }

                // The action bar gets the fixed title chosen earlier. The same text is then
                // written to the document title label, if that view exists in the layout.
                configureActionBar(strTitulo);

                strTitulo = "Cuadro de tiempos imputados y productividad";
                TextView txtnombredoc = this.FindViewById<TextView>(Resource.Id.txtTituloExpediente);
                if (txtnombredoc != null)
                {
                    txtnombredoc.Text = strTitulo;
                }


                // The list is built only when a header row was found; otherwise the screen stays
                // without an adapter and the buttons that use oAdapter fail inside their own catch
                // blocks.
                if (drRegistroTiempos != null)
                {
                    List<DataRow> oListRegistroTiempos = null;
                    // Reuses the static filter flag and dates, so a recreated activity shows the
                    // same filtered view as before.
                    if (bFiltrado)
                    {
                        oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"), dtFechaInicioFiltro, dtFechaFinFiltro);
                    }
                    else
                    {
                        oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"));
                    }

                    // The progress bar is opened before the thread starts and closed in the
                    // finally block of the UI-thread callback, so it goes away even if attaching
                    // the adapter throws.
                    UIHelper.CrearProgressBar("Cargando...", "Cargando " + strTitulo + ", por favor espere", 0, false, false, "Ocultar");
                    // Only the adapter is built on the worker thread. Finding views, setting
                    // adapter options, creating the header and binding events happen inside
                    // RunOnUiThread, because Android views may only be touched from the UI thread.
                    System.Threading.Thread thread = new System.Threading.Thread(() =>
                    {
                        adapter = new GeneralListViewAdapter<DataRow>(this, this, oColumnas, "", "", strTitulo, oListRegistroTiempos, true, oColumnasAlias);
                        this.RunOnUiThread(() =>
                        {
                            try
                            {
                                this.lstGeneral = (ListView)this.FindViewById(Resource.Id.listViewGeneral);
                                // Adds a global-layout listener on the list;
                                // Global.OnGlobalLayoutWithPosition handles it.
                                this.lstGeneral.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);
                                // From here on, the static oAdapter is the adapter every button
                                // and filter handler works with.
                                oAdapter = adapter;
                                oAdapter.MostrarIcono1 = false;
                                oAdapter.MostrarIcono2 = false;
                                oAdapter.MostrarIcono3 = false;
                                oAdapter.MostrarTextoIcono1 = false;
                                oAdapter.MostrarTextoIcono2 = false;
                                oAdapter.MostrarTextoIcono3 = false;
                                oAdapter.SeleccionMultiple = false;
                                oAdapter.FontSizeCabecera = 12;
                                oAdapter.FontSize = 10;
                                oAdapter.MaxLines = 4;
                                oAdapter.FondoCabecera = Resource.Drawable.borde_en_form;
                                View view = this.Window.DecorView;
                                // Builds the fixed header row inside the view LlayoutFilter of the
                                // window, with one cell per entry in oColumnas.
                                oAdapter.CreateFixedHeader(oColumnas.Count, view, Resource.Id.LlayoutFilter);
                                this.lstGeneral.Adapter = adapter;
                                // A row tap marks that row as selected on the shared adapter;
                                // getSelectedId then returns its id to the Ver and Eliminar
                                // buttons.
                                this.lstGeneral.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(listView_ItemClick);
                                oAdapter.NotifyDataSetChanged();

                                // For the Opt field the parameter is parsed to an int; nothing
                                // else is done with it, and any other field is ignored.
                                oAdapter.SetFieldValueEvent += delegate (object sender, EventArgs e)
                                {
                                    try
                                    {
                                        SetFieldValueEventArgs oE = (SetFieldValueEventArgs)e;
                                        switch (oE.Field)
                                        {
                                            case "Opt":
                                                int iOpt = Convert.ToInt32(oE.Parameter);
                                                break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                };

                                // Registers the tapped view for a context menu and opens it at
                                // once; OnCreateContextMenu then supplies the header icon. The
                                // parsed code is not used further.
                                oAdapter.EditEvent += delegate (object sender, EventArgs e)
                                {
                                    try
                                    {
                                        var vw = (View)sender;
                                        int iCodigo = Convert.ToInt32(((ListadoEventArgs)e).Parameter);
                                        this.RegisterForContextMenu(vw);
                                        this.OpenContextMenu(vw);

                                    }
                                    catch (Exception er)
                                    {
                                        Consola.MostrarError(er.Message, er.TargetSite.Name.ToString(), "");
                                    }
                                };
                            }
                            catch (Exception er)
                            {
                                Consola.MostrarError(er.Message, er.TargetSite.Name.ToString() + " en " + er.Source.ToString(), "");
                            }
                            finally
                            {
                                UIHelper.FinalizarProgressBar();
                            }
                        });
                    });
                    thread.Start();
                }
            }
            catch (Exception e)
            {
                // The exception goes to the local log and to Firebase Crashlytics here, and is
                // registered again in whichever branch runs below.
                Datos.Log.RegisterException(e);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);

                // When no technician id is loaded, the code logs a forced close, forces a full
                // collection, finishes every activity in the task and kills its own process. When
                // a technician id is present it only logs, and the activity stays open as far as
                // it was built.
                if(string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                {
                    Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + e.Message);
                    Datos.Consola.WriteLine("El detalle del error es el siguiente: " + e.ToString());
                    Datos.Log.RegisterException(e);

                    try
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        GC.GetTotalMemory(true);
                    }
                    catch (Exception)
                    {
                    }

                    //Se cierra la app desde el SO
                    AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                    Process.KillProcess(Process.MyPid());
                }
                else
                {
                    Datos.Log.RegisterException(e);
                }
            }
        }

        //dtFechaInicioFiltro
        private static DateTime dtFechaInicioFiltro;
        /// <summary>
        /// Static filter range shared by all instances. A default DateTime value means no date was
        /// picked; the filter button checks the text fields, not these values, before using them.
        /// </summary>
        private static DateTime dtFechaFinFiltro;

        #region Events
        /// <summary>
        /// Asks for confirmation before deleting the selected detail row; a selected id of 0 means
        /// no row is selected and only a message is shown.
        /// </summary>
        private void BtnEliminar_Click(object sender, EventArgs e)
        {
            try
            {
                int idRegistroDetalle = oAdapter.getSelectedId();

                if ((idRegistroDetalle != 0))
                {
                    Android.App.Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

                    dialogConfirmacion.SetTitle("Eliminar detalle");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_pregunta);
                    TextView textConfirmacion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.text_PopUpPregunta);
                    textConfirmacion.Text = "¿Seguro quiere eliminar el registro seleccionado?";

                    Button btnConfirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnContinuar);
                    Button btnCancelacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);

                    btnConfirmacion.Click += delegate
                    {
                        try
                        {
                            // The list is reloaded unfiltered, the selection is reset and the
                            // change saved locally only when the deletion succeeds. The dialog is
                            // closed and the summary recomputed whether it succeeds or not.
                            if (oRegistroTiempoTrabajoNE.QuitarDetalle(idRegistroDetalle))
                            {
                                List<DataRow> oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"));
                                oAdapter.ActualizarListaItems(oListRegistroTiempos);
                                oAdapter.SetSelectedItem(0, false);
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                            }
                            dialogConfirmacion.Dismiss();
                            CalcularDatos();
                        }
                        catch (Exception er)
                        {
                            Consola.MostrarError(er.Message, er.TargetSite.Name.ToString(), "");
                        }
                    };

                    btnCancelacion.Click += delegate
                    {
                        dialogConfirmacion.Dismiss();
                    };

                    dialogConfirmacion.Show();
                }
                else
                {
                    Consola.MostrarMensaje("Seleccione un registro", "Telrator");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the edit dialog for the selected row; id 0 means no selection.
        /// </summary>
        private void BtnVer_Click(object sender, EventArgs e)
        {
            try
            {
                int idRegistroTiempoDetalle = oAdapter.getSelectedId();
                if ((idRegistroTiempoDetalle != 0))
                {
                    EditarTiempo(idRegistroTiempoDetalle);
                }
                else
                {
                    Consola.MostrarMensaje("Seleccione un registro", "Telrator");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the technician, type and subtype ids so the dialog for a new entry starts with
        /// nothing chosen; EditarTiempo(0) then preselects the signed-in technician.
        /// </summary>
        private void BtnCrear_Click(object sender, EventArgs e)
        {
            try
            {
                IdObjTecnico = 0;
                idObjTipoTrabajo = 0;
                idObjOtroTipoTrabajo = 0;
                EditarTiempo(0);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region CalculosYHoras
        /// <summary>
        /// Duration mode: when checked, only the duration field is editable and the start and end
        /// fields are greyed and emptied. Emptying a field does not reset the dFechaInicio and
        /// dFechaFin locals held by EditarTiempo; the OK handler ignores those two in duration mode
        /// except to keep their time of day.
        /// </summary>
        private void OptDuracion_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                TextView txtHoraInicio = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraInicioTiempoTrabajo);
                TextView txtHoraFin = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraFinTiempoTrabajo);
                TextView txtDuracion = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtDuracionTiempoTrabajo);
                txtHoraInicio.Enabled = !e.IsChecked;
                txtHoraFin.Enabled = !e.IsChecked;
                txtDuracion.Enabled = e.IsChecked;
                if (txtHoraInicio.Enabled)
                {
                    txtHoraInicio.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtHoraInicio.SetBackgroundColor(Color.LightGray);
                    txtHoraInicio.Text = "";
                }
                if (txtHoraFin.Enabled)
                {
                    txtHoraFin.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtHoraFin.SetBackgroundColor(Color.LightGray);
                    txtHoraFin.Text = "";
                }
                if (txtDuracion.Enabled)
                {
                    txtDuracion.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtDuracion.SetBackgroundColor(Color.LightGray);
                    txtDuracion.Text = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of OptDuracion_CheckedChange for hours mode: when checked, the start and end
        /// fields are enabled and the duration field is greyed and emptied, and the reverse when
        /// unchecked. EditarTiempo also calls it directly with made-up arguments to force this
        /// state.
        /// </summary>
        private void OptHoras_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                TextView txtHoraInicio = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraInicioTiempoTrabajo);
                TextView txtHoraFin = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraFinTiempoTrabajo);
                TextView txtDuracion = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtDuracionTiempoTrabajo);
                txtHoraInicio.Enabled = e.IsChecked;
                txtHoraFin.Enabled = e.IsChecked;
                txtDuracion.Enabled = !e.IsChecked;
                if (txtHoraInicio.Enabled)
                {
                    txtHoraInicio.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtHoraInicio.SetBackgroundColor(Color.LightGray);
                    txtHoraInicio.Text = "";
                }
                if (txtHoraFin.Enabled)
                {
                    txtHoraFin.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtHoraFin.SetBackgroundColor(Color.LightGray);
                    txtHoraFin.Text = "";
                }
                if (txtDuracion.Enabled)
                {
                    txtDuracion.SetBackgroundColor(Color.White);
                }
                else
                {
                    txtDuracion.SetBackgroundColor(Color.LightGray);
                    txtDuracion.Text = "";
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds and shows the dialog for one detail entry; 0 creates a new entry, any other id
        /// loads that row for editing. The spinners, pickers and OK button write the class fields
        /// and the captured dFecha, dFechaInicio and dFechaFin locals, and the OK handler validates
        /// them before an insert or update, a local save, a list reload and a new summary.
        /// </summary>
        public void EditarTiempo(int pIdRegistroDetalle)
        {
            try
            {
                dgAgregarTiempo = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.RegistroTiempoTrabajo);

                dgAgregarTiempo.SetTitle("Registro de tiempo detalle");
                dgAgregarTiempo.SetCancelable(true);
                dgAgregarTiempo.SetContentView(Resource.Layout.dialog_tiempo_registro_trabajo);

                // DateTime.MinValue marks a time that has not been picked; the OK handler needs
                // both to differ from it in hours mode.
                DateTime dFechaInicio = DateTime.MinValue;
                DateTime dFechaFin = DateTime.MinValue;
                DateTime dFecha = DateTime.Today;

                ConfigApp oConfig = oConfigNE.Get();
                SAP_Config c = oSAPConfigME.Get();

                TextView txt_fecha = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtFechaTiempoTrabajo);
                txt_fecha.Text = DateTime.Today.ToShortDateString2();
                // For an existing entry the record date replaces today's date both in dFecha and
                // in the date field.
                if (pIdRegistroDetalle != 0)
                {
                    drRegistroTiemposDetalle = oRegistroTiempoTrabajoNE.GetRegistroDetalle(pIdRegistroDetalle);

                    dFecha = drRegistroTiemposDetalle.Field<DateTime>("fecha");
                    txt_fecha.Text = (drRegistroTiemposDetalle.Field<DateTime>("fecha")).ToShortDateString2();
                }
                else
                {
                    drRegistroTiemposDetalle = null;
                }
                TextView txt_hora_inicio = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraInicioTiempoTrabajo);
                TextView txt_hora_fin = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtHoraFinTiempoTrabajo);
                TextView txt_duracion = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.txtDuracionTiempoTrabajo);

                RadioButton optHoras = (RadioButton)dgAgregarTiempo.FindViewById(Resource.Id.optHoras);

                // The handler is subscribed before Checked is set, so the change runs
                // OptHoras_CheckedChange. CheckedChange fires only when the value really changes,
                // which is why the code below also calls the handlers directly.
                txt_hora_inicio.Enabled = optHoras.Checked;
                txt_hora_fin.Enabled = optHoras.Checked;
                optHoras.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OptHoras_CheckedChange);
                optHoras.Checked = true;

                RadioButton optDuracion = (RadioButton)dgAgregarTiempo.FindViewById(Resource.Id.optDuracion);
                optDuracion.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OptDuracion_CheckedChange);
                optDuracion.Checked = false;

                TecnicoNE tecNE = new TecnicoNE();

                List<Tecnico> oListTecnico = null;
                try
                {
                    // The active filter is applied only when the technician table has an activo
                    // column.
                    if (tecNE.GetDataTable().Columns.Contains("activo"))
                    {
                        oListTecnico = tecNE.GetAll("activo=1");
                    }
                    else
                    {
                        oListTecnico = tecNE.GetAll();
                    }

                    // Without required planning, a group id limits the list to its members. For
                    // example, with group 5 and link rows (5,12), (5,30), (7,12), ids 12 and 30
                    // are kept.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        if (idGrupoTecnico != 0)
                        {
                            TecnicoGrupoTecnicoNE tgtNE = new TecnicoGrupoTecnicoNE();
                            DataTable tbTGT = tgtNE.GetDataTable();

                            int[] idsTecnicosGrupo = tbTGT.AsEnumerable().Where(t => t.Field<int>("IdObjGrupoTecnico").Equals(idGrupoTecnico)).Select(t => t.Field<int>("IdObjTecnico")).ToArray();
                            oListTecnico = oListTecnico.AsEnumerable().Where(te => idsTecnicosGrupo.Contains(te.IdObjeto)).ToList();
                        }
                    }
                    else
                    {
                        // With required planning, the list is reduced to technicians found in the
                        // planning table: all planned ones in general mode, or those planned for
                        // this document code and type. This branch applies activo=1 without
                        // checking for the column, and any exception in the whole block falls back
                        // below to all technicians unfiltered.
                        PlanificacionTrabajoTecnicoNE ptNE = new PlanificacionTrabajoTecnicoNE();
                        DataTable tbPT = ptNE.GetDataTable();

                        int[] idsTecnicos = null;

                        if (codigo_trabajo == "")
                        {
                            idsTecnicos = tbPT.AsEnumerable().Select(p => p.Field<int>("IdObjTecnico")).Distinct().ToArray();
                        }
                        else
                        {
                            idsTecnicos = tbPT.AsEnumerable().Where(p => p.Field<string>("CodigoDocumentoVinculado").Equals(codigo_trabajo) && p.Field<int>("IdobjTipoDocumentoVinculado").Equals(tipo_trabajo)).Select(t => t.Field<int>("IdObjTecnico")).Distinct().ToArray();
                        }
                        oListTecnico = tecNE.GetAll("activo=1");
                        oListTecnico = oListTecnico.AsEnumerable().Where(t => idsTecnicos.Contains(t.IdObjeto)).ToList();
                    }
                }
                catch (Exception)
                {
                    oListTecnico = tecNE.GetAll();
                }

                Spinner cmbTecnico = (Spinner)dgAgregarTiempo.FindViewById(Resource.Id.cmbTecnico);

                if (cmbTecnico != null)
                {
                    UIHelper.CargarComboLista<Tecnico>("Tecnico", cmbTecnico, oListTecnico.ToList<Tecnico>(), "NombreApellido", false, true, Resource.Layout.spinner_textview2, Resource.Layout.spinner_list_item2);
                    // Id 0 is read as no technician; id n takes element n-1 of oListTecnico, so
                    // the list passed to the combo and this lookup must stay in the same order.
                    cmbTecnico.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        try
                        {
                            if (((int)e.Id) > 0)
                            {
                                IdObjTecnico = Convert.ToInt32(oListTecnico.ElementAt((int)e.Id - 1).IdObjeto);
                            }
                            else
                            {
                                IdObjTecnico = 0;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    };
                }

                TipoTrabajoRegistroTiempoTrabajoNE oTipoTrabajoTecnicoNE = new TipoTrabajoRegistroTiempoTrabajoNE();
                SubTipoTrabajoRegistroTiempoTrabajoNE oSubTipoTrabajoTecnicoNE = new SubTipoTrabajoRegistroTiempoTrabajoNE();
                // Document entries use the types with esGeneral=0 and general entries the ones
                // with esGeneral=1, both sorted by Codigo.
                string filtroTipoTrabajo = "esGeneral=0";

                if (codigo_trabajo == "")
                {
                    filtroTipoTrabajo = "esGeneral=1";
                }
                List<TipoTrabajoRegistroTiempoTrabajo> oListTipoTrabajo = oTipoTrabajoTecnicoNE.GetAll(filtroTipoTrabajo, "Codigo Asc");
                List<SubTipoTrabajoRegistroTiempoTrabajo> oListSubTipoTrabajo = null;

                Spinner cmbOtroTipoTrabajo1 = (Spinner)dgAgregarTiempo.FindViewById(Resource.Id.cmbOtroTipoTrabajo1);
                // The subtype spinner and its label are only shown in general mode; in document
                // mode no subtype is required.
                if (codigo_trabajo != "")
                {
                    cmbOtroTipoTrabajo1.Visibility = ViewStates.Gone;
                    TextView lblOtroTipoTrabajo1 = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.lblOtroTipoTrabajo1);
                    lblOtroTipoTrabajo1.Visibility = ViewStates.Gone;
                }

                Spinner cmbTipoTrabajo = (Spinner)dgAgregarTiempo.FindViewById(Resource.Id.cmbTipoTrabajo);
                if (cmbTipoTrabajo != null)
                {
                    UIHelper.CargarComboLista<TipoTrabajoRegistroTiempoTrabajo>("TipoTrabajoRegistroTiempoTrabajo", cmbTipoTrabajo, oListTipoTrabajo.ToList<TipoTrabajoRegistroTiempoTrabajo>(), "CodigoDescripcion", false, true, Resource.Layout.spinner_textview2, Resource.Layout.spinner_list_item2);
                    // Picking a type in general mode reloads the subtypes of that type and, if a
                    // subtype id is already set (for example from a loaded record), selects it
                    // again. Picking the placeholder clears both ids and empties the subtype
                    // spinner.
                    cmbTipoTrabajo.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        try
                        {
                            if (((int)e.Id) > 0)
                            {
                                idObjTipoTrabajo = Convert.ToInt32(oListTipoTrabajo.ElementAt((int)e.Id - 1).IdObjeto);
                                if (codigo_trabajo == "")
                                {
                                    oListSubTipoTrabajo = oSubTipoTrabajoTecnicoNE.GetAll("idObjTipoTrabajoRegistroTiempoTrabajo=" + idObjTipoTrabajo.ToString(), "Codigo Asc");
                                    if (cmbOtroTipoTrabajo1 != null)
                                    {
                                        UIHelper.CargarComboLista<SubTipoTrabajoRegistroTiempoTrabajo>("SubTipoTrabajoRegistroTiempoTrabajo", cmbOtroTipoTrabajo1, oListSubTipoTrabajo.ToList<SubTipoTrabajoRegistroTiempoTrabajo>(), "CodigoDescripcion", false, true, Resource.Layout.spinner_textview2, Resource.Layout.spinner_list_item2);
                                        if (idObjOtroTipoTrabajo != 0)
                                        {
                                            UIHelper.SeleccionarItemCombo<SubTipoTrabajoRegistroTiempoTrabajo>(cmbOtroTipoTrabajo1, idObjOtroTipoTrabajo.ToString(), oListSubTipoTrabajo, "IdObjeto", 1);
                                        }
                                        cmbOtroTipoTrabajo1.ItemSelected += delegate (object sender2, AdapterView.ItemSelectedEventArgs e2)
                                        {
                                            try
                                            {
                                                if (((int)e2.Id) > 0)
                                                {
                                                    idObjOtroTipoTrabajo = Convert.ToInt32(oListSubTipoTrabajo.ElementAt((int)e2.Id - 1).IdObjeto);
                                                }
                                                else
                                                {
                                                    idObjOtroTipoTrabajo = 0;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        };
                                    }
                                }
                            }
                            else
                            {
                                idObjTipoTrabajo = 0;
                                idObjOtroTipoTrabajo = 0;
                                cmbOtroTipoTrabajo1.SetSelection(0);
                                UIHelper.CargarComboLista<SubTipoTrabajoRegistroTiempoTrabajo>("SubTipoTrabajoRegistroTiempoTrabajo", cmbOtroTipoTrabajo1, new List<SubTipoTrabajoRegistroTiempoTrabajo>(), "CodigoDescripcion", false, true, Resource.Layout.spinner_textview2, Resource.Layout.spinner_list_item2);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    };
                }
                // Preselects the spinners from the stored row. A DBNull column leaves that spinner
                // and its id as they were. The subtype list is filled only by the type spinner's
                // handler, so it can still be null at this point.
                if (drRegistroTiemposDetalle != null)
                {
                    dFecha = drRegistroTiemposDetalle.Field<DateTime>("fecha");
                    if (drRegistroTiemposDetalle["IdObjTecnico"] != System.DBNull.Value)
                    {
                        IdObjTecnico = drRegistroTiemposDetalle.Field<int>("IdObjTecnico");
                        UIHelper.SeleccionarItemCombo<Tecnico>(cmbTecnico, IdObjTecnico.ToString(), oListTecnico, "IdObjeto", 1);
                    }
                    if (drRegistroTiemposDetalle["IdObjTipoTrabajoRegistroTiempoTrabajo"] != System.DBNull.Value)
                    {
                        idObjTipoTrabajo = drRegistroTiemposDetalle.Field<int>("IdObjTipoTrabajoRegistroTiempoTrabajo");
                        UIHelper.SeleccionarItemCombo<TipoTrabajoRegistroTiempoTrabajo>(cmbTipoTrabajo, idObjTipoTrabajo.ToString(), oListTipoTrabajo, "IdObjeto", 1);
                    }
                    if (drRegistroTiemposDetalle["IdObjSubTipoTrabajoRegistroTiempoTrabajo"] != System.DBNull.Value)
                    {
                        idObjOtroTipoTrabajo = drRegistroTiemposDetalle.Field<int>("IdObjSubTipoTrabajoRegistroTiempoTrabajo");
                        UIHelper.SeleccionarItemCombo<SubTipoTrabajoRegistroTiempoTrabajo>(cmbOtroTipoTrabajo1, idObjOtroTipoTrabajo.ToString(), oListSubTipoTrabajo, "IdObjeto", 1);
                    }
                    if (drRegistroTiemposDetalle["inicio"] != System.DBNull.Value)
                    {
                        // A stored start that prints as 01/01/0001 is read as no start time, and
                        // hours mode is not forced from it.
                        if ((drRegistroTiemposDetalle.Field<DateTime>("inicio")).ToShortDateString2() != "01/01/0001")
                        {
                            optDuracion.Checked = false;
                            optHoras.Checked = true;
                            txt_hora_inicio.Text = drRegistroTiemposDetalle.Field<DateTime>("inicio").ToHHMMString();
                            dFechaInicio = drRegistroTiemposDetalle.Field<DateTime>("inicio");
                        }
                    }

                    // A usable stored end time chooses hours mode. Otherwise, or when the end
                    // column is DBNull, duration mode is chosen and the stored duracion is shown.
                    // The direct handler calls apply the field states even when setting Checked
                    // caused no change event.
                    if (drRegistroTiemposDetalle["fin"] != System.DBNull.Value)
                    {
                        if ((drRegistroTiemposDetalle.Field<DateTime>("fin")).ToShortDateString2() != "01/01/0001")
                        {
                            optDuracion.Checked = false;
                            optHoras.Checked = true;
                            txt_hora_fin.Text = drRegistroTiemposDetalle.Field<DateTime>("fin").ToHHMMString();
                            txt_duracion.Text = "";
                            dFechaFin = drRegistroTiemposDetalle.Field<DateTime>("fin");
                            CompoundButton.CheckedChangeEventArgs _e = new CompoundButton.CheckedChangeEventArgs(true);
                            OptHoras_CheckedChange(optHoras, _e);
                        }
                        else
                        {
                            optDuracion.Checked = true;
                            optHoras.Checked = false;
                            txt_duracion.Text = drRegistroTiemposDetalle.Field<double>("duracion").ToString();
                            CompoundButton.CheckedChangeEventArgs _e = new CompoundButton.CheckedChangeEventArgs(true);
                            OptDuracion_CheckedChange(optDuracion, _e);
                        }

                    }
                    else
                    {
                        optDuracion.Checked = true;
                        optHoras.Checked = false;
                        txt_duracion.Text = drRegistroTiemposDetalle.Field<double>("duracion").ToString();
                        CompoundButton.CheckedChangeEventArgs _e = new CompoundButton.CheckedChangeEventArgs(true);
                        OptDuracion_CheckedChange(optDuracion, _e);
                    }
                }
                else
                {
                    // A new entry starts in hours mode with the signed-in technician preselected.
                    CompoundButton.CheckedChangeEventArgs _e = new CompoundButton.CheckedChangeEventArgs(true);
                    OptHoras_CheckedChange(optHoras, _e);
                    UIHelper.SeleccionarItemCombo<Tecnico>(cmbTecnico, DataProvider.IdObjTecnico.ToString(), oListTecnico, "IdObjeto", 1);
                }
                txt_hora_inicio.Click += delegate
                {
                    try
                    {
                        // The time picker moves in steps of SaltoMinutosImputacion minutes; the
                        // chosen value goes to the captured dFechaInicio through the reference
                        // argument and the save event.
                        TelratorFechaHoraDialog oTelratorFechaHoraDialog = new TelratorFechaHoraDialog(this.dgAgregarTiempo.Context, ref dFechaInicio, txt_hora_inicio, true, dFechaInicio);
                        oTelratorFechaHoraDialog.SetCancelable(true);
                        oTelratorFechaHoraDialog.NoCerrarDialogoAnterior = true;
                        oTelratorFechaHoraDialog.Step = oConfig.SaltoMinutosImputacion;
                        oTelratorFechaHoraDialog.Show();
                        oTelratorFechaHoraDialog.GuardarFechaEvent += delegate (object sender, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dFechaInicio = ev.FechaHora;
                            }
                            catch (Exception)
                            {
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al editar fechas plnaificadas:" + ex.Message);
                    }
                };

                txt_fecha.Click += delegate
                {
                    try
                    {
                        // The date picker is seeded from dFechaInicio, while the chosen date goes
                        // to dFecha, the day the entry is saved under.
                        TelratorFechaDialog oTelratorFechaDialog = new TelratorFechaDialog(this.dgAgregarTiempo.Context, ref dFechaInicio, txt_fecha, dFechaInicio);
                        oTelratorFechaDialog.SetCancelable(true);
                        oTelratorFechaDialog.Show();
                        oTelratorFechaDialog.GuardarFechaEvent += delegate (object sender, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dFecha = ev.FechaHora;
                            }
                            catch (Exception)
                            {
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al editar fecha:" + ex.Message);
                    }
                };
                txt_hora_fin.Click += delegate
                {
                    try
                    {
                        TelratorFechaHoraDialog oTelratorFechaHoraDialog = new TelratorFechaHoraDialog(this.dgAgregarTiempo.Context, ref dFechaFin, txt_hora_fin, true, dFechaFin);
                        oTelratorFechaHoraDialog.SetCancelable(true);
                        oTelratorFechaHoraDialog.NoCerrarDialogoAnterior = true;
                        oTelratorFechaHoraDialog.Step = oConfig.SaltoMinutosImputacion;
                        oTelratorFechaHoraDialog.Show();
                        oTelratorFechaHoraDialog.GuardarFechaEvent += delegate (object sender, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dFechaFin = ev.FechaHora;
                            }
                            catch (Exception)
                            {
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al editar fecha:" + ex.Message);
                    }
                };

                FlatUI.FlatButton btnOk = (FlatUI.FlatButton)dgAgregarTiempo.FindViewById(Resource.Id.btnContinuar);
                if (btnOk != null)
                {
                    // Checks run in this order: technician, then inputs present for the active
                    // mode, then end after start (hours mode only), then duration step, then type,
                    // subtype and schedule type. The first failing check shows its message and
                    // stops. For example, 09:00 to 08:30 fails the ordering check and shows the
                    // end-before-start message.
                    btnOk.Click += delegate (object sender, EventArgs e)
                    {
                        try
                        {
                            if (IdObjTecnico > 0)
                            {
                                // Hours mode needs both times picked; duration mode needs a
                                // duration other than blank or "0".
                                if ((optHoras.Checked && dFechaInicio != DateTime.MinValue && dFechaFin != DateTime.MinValue) || (optDuracion.Checked && txt_duracion.Text.Trim() != "" && txt_duracion.Text.Trim() != "0"))
                                {
                                    double duracion = 0;
                                    bool duracionSeleccionado = optDuracion.Checked;
                                    if ((dFechaFin > dFechaInicio && dFechaInicio != dFechaFin) || (duracionSeleccionado))
                                    {
                                        bool tiempoOk = true;
                                        if (duracionSeleccionado)
                                        {
                                            // The entered duration must be a multiple of
                                            // SaltoMinutosImputacion. With a step of 15, 45 passes
                                            // and 40 fails (40 % 15 = 10). A step of 0 makes the
                                            // double remainder NaN, which is not equal to 0, so
                                            // every duration is refused.
                                            duracion = Convert.ToDouble(txt_duracion.Text);
                                            if (duracion % oConfig.SaltoMinutosImputacion != 0)
                                            {
                                                tiempoOk = false;
                                            }
                                            // In duration mode both times are moved to the date
                                            // 1900-01-01 and keep only their time of day; unpicked
                                            // times become 00:00:00 on that date.
                                            dFechaInicio = new DateTime(1900, 1, 1, dFechaInicio.Hour, dFechaInicio.Minute, dFechaInicio.Second);
                                            dFechaFin = new DateTime(1900, 1, 1, dFechaFin.Hour, dFechaFin.Minute, dFechaFin.Second);
                                        }
                                        if (tiempoOk)
                                        {
                                            int idObjTipoHorario = 0;
                                            if (oTipoHorario != null)
                                            {
                                                idObjTipoHorario = oTipoHorario.IdObjeto;
                                            }

                                            bool conTipoHorario = true;
                                            // The schedule type is required only when
                                            // SyncroprivoLor is 1. Otherwise 0 is saved.
                                            if ((idObjTipoHorario == 0) && (oConfig.SyncroprivoLor == 1))
                                            {
                                                conTipoHorario = false;
                                            }

                                            bool conOtroTipoTrabajo = true;
                                            // A subtype is required only in general mode; document
                                            // entries may keep 0.
                                            if ((codigo_trabajo == "") && (idObjOtroTipoTrabajo == 0))
                                            {
                                                conOtroTipoTrabajo = false;
                                            }

                                            bool conIdObjTipoTrabajo = true;
                                            if (idObjTipoTrabajo == 0)
                                            {
                                                conIdObjTipoTrabajo = false;
                                            }

                                            if ((conOtroTipoTrabajo) && (conIdObjTipoTrabajo != false))
                                            {
                                                if (conTipoHorario)
                                                {
                                                    // A null detail row inserts under the header's
                                                    // IdObjeto; otherwise the loaded row is updated by
                                                    // its own IdObjeto. The duration stays 0 in hours
                                                    // mode.
                                                    if (drRegistroTiemposDetalle == null)
                                                    {
                                                        oRegistroTiempoTrabajoNE.AgregarDetalleTiempo(dFecha, dFechaInicio, dFechaFin, duracion, drRegistroTiempos.Field<int>("IdObjeto"), IdObjTecnico, idObjTipoTrabajo, idObjOtroTipoTrabajo, duracionSeleccionado, idObjTipoHorario);
                                                    }
                                                    else
                                                    {
                                                        oRegistroTiempoTrabajoNE.EditarDetalleTiempo(drRegistroTiemposDetalle.Field<int>("IdObjeto"), dFecha, dFechaInicio, dFechaFin, duracion, IdObjTecnico, idObjTipoTrabajo, idObjOtroTipoTrabajo, duracionSeleccionado, idObjTipoHorario);
                                                    }
                                                    // After saving locally, the full list is reloaded
                                                    // without the date filter, the dialog is closed and
                                                    // the summary recomputed.
                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                                    List<DataRow> oListRegistroTiempos = oRegistroTiempoTrabajoNE.GetDetalleRegistroTiempos(drRegistroTiempos.Field<int>("IdObjeto"));
                                                    oAdapter.ActualizarListaItems(oListRegistroTiempos);
                                                    dgAgregarTiempo.Dismiss();
                                                    CalcularDatos();
                                                }
                                                else
                                                {
                                                    Toast.MakeText(this, "El tipo de horario es obligatorio", ToastLength.Short).Show();
                                                }
                                            }
                                            else if (!conOtroTipoTrabajo)
                                            {
                                                Toast.MakeText(this, "Seleccione el subtipo de trabajo", ToastLength.Short).Show();
                                            }
                                            else
                                            {
                                                Toast.MakeText(this, "Seleccione el tipo de trabajo", ToastLength.Short).Show();
                                            }
                                        }
                                        else
                                        {
                                            Consola.MostrarMensaje("Solo se permiten Imputaciones en Bloques de " + oConfig.SaltoMinutosImputacion.ToString() + ".");
                                        }
                                    }
                                    else if (dFechaInicio == dFechaFin)
                                    {
                                        Toast.MakeText(this, "La hora de inicio no puede ser igual a la hora de fin", ToastLength.Short).Show();
                                    }
                                    else
                                    {
                                        Toast.MakeText(this, "La hora de fin no puede ser menor que la hora de inicio", ToastLength.Short).Show();
                                    }
                                }
                                else
                                {
                                    if (optHoras.Checked)
                                    {
                                        Toast.MakeText(this, "Introduzca hora inicio y hora de fin", ToastLength.Short).Show();
                                    }
                                    else
                                    {
                                        Toast.MakeText(this, "Introduzca la duración en minutos", ToastLength.Short).Show();
                                    }
                                }
                            }
                            else
                            {
                                Toast.MakeText(this, "Seleccione el técnico", ToastLength.Short).Show();
                            }
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine("Error al editar fecha:" + ex.Message);
                        }
                    };
                }

                FlatUI.FlatButton btnCancel = (FlatUI.FlatButton)dgAgregarTiempo.FindViewById(Resource.Id.btnCancelar);
                if (btnCancel != null)
                {
                    btnCancel.Click += delegate (object sender, EventArgs e)
                    {
                        try
                        {
                            dgAgregarTiempo.Dismiss();
                        }
                        catch (Exception)
                        {
                        }
                    };
                }


                // When the SAP time-booking URL is configured, duration mode is switched off and
                // hours mode forced. This runs after the record values were loaded, so an entry
                // stored in duration mode is shown in hours mode.
                if ((c != null) && (c.UrlApiImputarHora != ""))
                {
                    txt_duracion.Enabled = false;
                    optDuracion.Checked = false;
                    optDuracion.Enabled = false;
                    txt_hora_fin.Enabled = true;
                    txt_hora_inicio.Enabled = true;
                    optHoras.Checked = true;
                    optHoras.Enabled = true;
                }

                Spinner cmbTipoHorario = (Spinner)dgAgregarTiempo.FindViewById(Resource.Id.cmbTipoHorario);
                // The schedule-type spinner is shown only when SyncroprivoLor is 1. The local list
                // declared here hides the static field of the same name, and the spinner handler
                // reads this local list.
                if (oConfig.SyncroprivoLor == 1)
                {
                    TextView lblTipoHorario = (TextView)dgAgregarTiempo.FindViewById(Resource.Id.lblTipoHorario);

                    lblTipoHorario.Visibility = ViewStates.Visible;
                    cmbTipoHorario.Visibility = ViewStates.Visible;
                    List<TipoHorario> oListTipoHorario = oTipoHorarioNE.GetAll();
                    UIHelper.CargarComboLista<TipoHorario>("Tipo de Horario", cmbTipoHorario, oListTipoHorario.ToList<TipoHorario>(), "Descripcion", false, true, Resource.Layout.spinner_textview2, Resource.Layout.spinner_list_item2);
                    cmbTipoHorario.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        try
                        {
                            // Only ids above 0 change oTipoHorario; picking the placeholder keeps
                            // the previous choice.
                            if (((int)e.Id) > 0)
                            {
                                oTipoHorario = oListTipoHorario.ElementAt((int)e.Id - 1);
                            }
                        }
                        catch (Exception er)
                        {
                            Consola.MostrarError(er.Message, er.TargetSite.Name.ToString() + " en " + er.Source.ToString(), "");
                        }
                    };
                    // A non-zero id means drRegistroTiemposDetalle was loaded above, so reading
                    // its IdObjTipoHorario column is possible; a stored 0 leaves the spinner
                    // unselected.
                    if ((pIdRegistroDetalle != 0) && (drRegistroTiemposDetalle["IdObjTipoHorario"] != System.DBNull.Value))
                    {
                        int idTipoHorario = drRegistroTiemposDetalle.Field<int>("IdObjTipoHorario");
                        if (idTipoHorario != 0)
                        {
                            UIHelper.SeleccionarItemCombo<TipoHorario>(cmbTipoHorario, idTipoHorario.ToString(), oListTipoHorario, "IdObjeto", 1);
                        }
                    }
                }
                dgAgregarTiempo.Show();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Recomputes the booked total for the header row and refreshes the summary labels. Every
        /// failure, including a null header row, is swallowed and leaves the labels as they were.
        /// </summary>
        public void CalcularDatos()
        {
            try
            {
                bool bGuardar = false;
                double dTiempoEjecutado = oRegistroTiempoTrabajoNE.GetDuracionTotal(drRegistroTiempos.Field<int>("IdObjeto"));

                // When the row had no pending changes, AcceptChanges right after SetField returns
                // it to Unchanged, so the computed total does not show up as a row modification. A
                // row that already had changes keeps its state.
                if (drRegistroTiempos.RowState == DataRowState.Unchanged)
                {
                    bGuardar = true;
                }
                drRegistroTiempos.SetField<double>("TiempoEjecutado", dTiempoEjecutado);
                if (bGuardar)
                {
                    drRegistroTiempos.AcceptChanges();
                }

                TextView lblClase = (TextView)FindViewById(Resource.Id.lblClase);
                TextView txtCentro = (TextView)FindViewById(Resource.Id.txtCentro);
                TextView txtEquipamiento = (TextView)FindViewById(Resource.Id.txtEquipamiento);
                TextView txtContrato = (TextView)FindViewById(Resource.Id.txtContrato);

                // General mode hides the document section and shows the client/centre and
                // equipment sections; document mode hides those two sections.
                if (codigo_trabajo == "")
                {
                    RelativeLayout rloDocumento = (RelativeLayout)FindViewById(Resource.Id.rloDocumento);
                    rloDocumento.Visibility = ViewStates.Gone;

                    RelativeLayout rloClienteCentro = (RelativeLayout)FindViewById(Resource.Id.rloClienteCentro);
                    rloClienteCentro.Visibility = ViewStates.Visible;

                    RelativeLayout rloEquipamiento = (RelativeLayout)FindViewById(Resource.Id.rloEquipamiento);
                    rloEquipamiento.Visibility = ViewStates.Visible;
                }
                else
                {
                    RelativeLayout rloClienteCentro = (RelativeLayout)FindViewById(Resource.Id.rloClienteCentro);
                    rloClienteCentro.Visibility = ViewStates.Gone;

                    RelativeLayout rloEquipamiento = (RelativeLayout)FindViewById(Resource.Id.rloEquipamiento);
                    rloEquipamiento.Visibility = ViewStates.Gone;
                }

                TextView lblJornada = (TextView)FindViewById(Resource.Id.lblJornada);
                TextView lblSinProductividad = (TextView)FindViewById(Resource.Id.lblSinProductividad);
                TextView lblTiempoImputado = (TextView)FindViewById(Resource.Id.lblTiempoImputado);
                TextView lblDesviacion = (TextView)FindViewById(Resource.Id.lblDesviacion);
                TextView lblProductividad = (TextView)FindViewById(Resource.Id.lblProductividad);
                TextView lblTituloJornada = (TextView)FindViewById(Resource.Id.lblTituloJornada);
                TextView lblTituloSinProductividad = (TextView)FindViewById(Resource.Id.lblTituloSinProductividad);
                TextView lblTituloDesviacion = (TextView)FindViewById(Resource.Id.lblTituloDesviacion);
                TextView lblTituloProductividad = (TextView)FindViewById(Resource.Id.lblTituloProductividad);

                SAP_Config c = new SAP_ConfigNE().Get();
                // With the SAP time-booking URL set, only the booked time stays visible; the plan,
                // deviation and productivity labels and their titles are hidden.
                if ((c != null) && (c.UrlApiImputarHora != ""))
                {
                    lblJornada.Visibility = ViewStates.Gone;
                    lblSinProductividad.Visibility = ViewStates.Gone;
                    lblDesviacion.Visibility = ViewStates.Gone;
                    lblProductividad.Visibility = ViewStates.Gone;
                    lblTituloJornada.Visibility = ViewStates.Gone;
                    lblTituloSinProductividad.Visibility = ViewStates.Gone;
                    lblTituloDesviacion.Visibility = ViewStates.Gone;
                    lblTituloProductividad.Visibility = ViewStates.Gone;
                }

                CentroNE oCentroNE = new CentroNE();
                TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();

                TipoEquipamiento oTipoEquipamiento = null;
                Centro oCentro = null;
                // In document mode the equipment type and centre are looked up by the ids stored
                // on the header row, and their descriptions, the client's company name and the
                // contract are shown.
                if (codigo_trabajo != "")
                {
                    oTipoEquipamiento = oTipoEquipamientoNE.GetByID(drRegistroTiempos.Field<int>("IdObjTipoEquipamiento").ToString(), true);
                    oCentro = oCentroNE.GetByID(drRegistroTiempos.Field<int>("IdObjCentro").ToString());

                    txtEquipamiento.Text = oTipoEquipamiento.Descripcion;
                    txtCentro.Text = oCentro.Descripcion;
                    lblClase.Text = oCentro.Cliente.RazonSocial;
                    txtContrato.Text = drRegistroTiempos.Field<string>("Contrato");
                }


                double productividad = 0;
                double duracion = 0;
                // Minutes are shown as total hours and minutes: 1500 minutes is a TimeSpan of 1
                // day 1 hour, shown as 25:00.
                double duracionPrecalculada = drRegistroTiempos.Field<double>("TiempoPrevistoPrecalculado");
                TimeSpan tsPrecalculada = TimeSpan.FromMinutes(duracionPrecalculada);
                lblJornada.Text = string.Format("{0:00}:{1:00}", tsPrecalculada.Days * 24 + tsPrecalculada.Hours, tsPrecalculada.Minutes);
                double duracionPrevista = drRegistroTiempos.Field<double>("TiempoPrevisto");
                TimeSpan tsPrevista = TimeSpan.FromMinutes(duracionPrevista);
                lblSinProductividad.Text = string.Format("{0:00}:{1:00}", tsPrevista.Days * 24 + tsPrevista.Hours, tsPrevista.Minutes);
                // When no planned time is stored, the precalculated time is shown instead and is
                // also used for the deviation and productivity below. This label then uses the
                // hh\:mm format, which shows only the hours within a day.
                if (duracionPrevista == 0)
                {
                    lblSinProductividad.Text = tsPrecalculada.ToString(@"hh\:mm");
                    duracionPrevista = duracionPrecalculada;
                }
                double duracionEjecutada = drRegistroTiempos.Field<double>("TiempoEjecutado");
                TimeSpan tsEjecutado = TimeSpan.FromMinutes(duracionEjecutada);
                lblTiempoImputado.Text = string.Format("{0:00}:{1:00}", tsEjecutado.Days * 24 + tsEjecutado.Hours, tsEjecutado.Minutes);

                // Deviation is booked minus planned. For example, a plan of 120 and 150 booked
                // gives +30 on red, shown as 00:30. With 90 booked it gives -30 on green, shown as
                // -00:30, because the sign is added after formatting the absolute values. 0 keeps
                // the layout colours.
                duracion = duracionEjecutada - duracionPrevista;
                if (duracion > 0)
                {
                    lblDesviacion.SetBackgroundColor(Color.IndianRed);
                    lblDesviacion.SetTextColor(Color.White);
                }
                else if (duracion < 0)
                {
                    lblDesviacion.SetBackgroundColor(Color.ForestGreen);
                    lblDesviacion.SetTextColor(Color.White);
                }

                TimeSpan ts = TimeSpan.FromMinutes(duracion);
                lblDesviacion.Text = string.Format("{0:00}:{1:00}", Math.Abs(ts.Days * 24 + ts.Hours), Math.Abs(ts.Minutes));
                if (duracion < 0)
                {
                    lblDesviacion.Text = "-" + lblDesviacion.Text;
                }

                // Percentage over or under plan, rounded to two decimals and signed like the
                // deviation. With a plan of 120: 150 booked gives |(150/120 - 1) * 100| = 25, so
                // 25% on red; 90 booked gives 25 made negative, so -25% on green.
                if (duracionPrevista > 0)
                {
                    productividad = Math.Abs(System.Math.Round(((duracionEjecutada / duracionPrevista) - 1) * 100, 2));
                    if (duracion < 0)
                    {
                        productividad = productividad * -1;
                    }
                }
                else
                {
                    // With no planned time at all, any booked time counts as ±100% according to
                    // the sign of the deviation; with nothing booked the result stays 0%.
                    if (duracionEjecutada > 0)
                    {
                        if (duracion < 0)
                        {
                            productividad = -100;
                        }
                        else
                        {
                            productividad = 100;
                        }
                    }
                }
                lblProductividad.Text = productividad + "%";
                if (productividad > 0)
                {
                    lblProductividad.SetBackgroundColor(Color.IndianRed);
                    lblProductividad.SetTextColor(Color.White);
                }
                else if (productividad < 0)
                {
                    lblProductividad.SetBackgroundColor(Color.ForestGreen);
                    lblProductividad.SetTextColor(Color.White);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends the activity with an Ok result whose restaurar extra copies the restaurada value it
        /// was started with. Offline, or for Recogida and Entrega documents, changes are only saved
        /// locally. Otherwise, if the dataset has pending changes, the code waits for the running
        /// sync task, sends the changes to the server on a worker thread and finishes from the
        /// continuation; with no changes it finishes at once.
        /// </summary>
        public async void ClickVolver()
        {
            try
            {
                if (Sincronizacion.SyncroServiceCliente.Desconectado || (tipo_trabajo == (int)Constantes.TipoDocumentoVinculado.Recogida) || (tipo_trabajo == (int)Constantes.TipoDocumentoVinculado.Entrega))
                {
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    Intent inttVolver = new Intent();
                    inttVolver.SetAction("volver");
                    inttVolver.PutExtra("restaurar", this.Intent.GetIntExtra("restaurada", 0));
                    this.SetResult(Result.Ok, inttVolver);
                    this.Finish();
                }
                else
                {
                    String mensaje_guardar = "";
                    if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                    {
                        // Waits for any sync task already running before this save starts.
                        await Global.EsperarTareaSincronizacion();
                        UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...", 0, false, false, "Ocultar");
                        await System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // The server save is skipped when SincroTimer reports a process in
                            // progress. A failure is kept in mensaje_guardar instead of stopping
                            // the flow, so the continuation still closes the progress bar and
                            // finishes the activity.
                            if (!SincroTimer.Proceso)
                            {
                                try
                                {
                                    double descargados = 0;
                                    string insertados = "";
                                    string integridad = "";
                                    DataProvider.GuardarGeneral(ref descargados, ref insertados, ref integridad);
                                }
                                catch (Exception ex)
                                {
                                    mensaje_guardar = ex.Message;
                                }
                            }
                        }).ContinueWith(task =>
                        {
                            // The continuation runs on a pool thread, so releasing the sync task,
                            // closing the progress bar, allowing rotation again and finishing are
                            // moved back to the UI thread.
                            RunOnUiThread(() =>
                            {
                                Global.FinalizarTareaSincronizacion();
                                UIHelper.FinalizarProgressBar();
                                Global.QuitarFijacionRotacion(this);
                                Intent inttVolver = new Intent();
                                inttVolver.SetAction("volver");
                                inttVolver.PutExtra("restaurar", this.Intent.GetIntExtra("restaurada", 0));
                                this.SetResult(Result.Ok, inttVolver);
                                this.Finish();
                            });
                        });
                    }
                    else
                    {
                        Intent inttVolver = new Intent();
                        inttVolver.SetAction("volver");
                        inttVolver.PutExtra("restaurar", this.Intent.GetIntExtra("restaurada", 0));
                        this.SetResult(Result.Ok, inttVolver);
                        this.Finish();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static handler, so it works through the static oAdapter; the tapped position becomes the
        /// selection read by the Ver and Eliminar buttons.
        /// </summary>
        private static void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                oAdapter.SetSelectedItem(e.Position, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the inflated menu for later UIHelper.Init calls, hides the first item and gives
        /// the second item to ControlActividad for its initial state; this relies on the order of
        /// items in menu_main.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                this.MenuInflater.Inflate(Resource.Menu.menu_main, menu);
                this.oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);

                menu.GetItem(0).SetVisible(false);

                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuControl:
                    // The control item is handled by constructing ControlActividad with this
                    // activity and the tapped item.
                    ControlActividad oControlActividad = new ControlActividad(this, item);
                    break;
                case Resource.Id.menuSalir:
                    try
                    {
                        TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialog_pregunta_titulo);
                        TextView textConfirmacion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.text_PopUpPreguntaTitulo);
                        textConfirmacion.Text = "¿Seguro quiere salir de la aplicación?";

                        Button btnConfirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnContinuar);
                        Button btnCancelacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);

                        // On confirmation, pending data is saved to the server on the UI thread,
                        // the background service is stopped, every activity in the task is
                        // finished and the process is killed. A failure while stopping the service
                        // does not prevent the exit.
                        btnConfirmacion.Click += delegate
                        {
                            try
                            {
                                double descargados = 0;
                                string insertados = "";
                                string integridad = "";
                                DataProvider.GuardarGeneral(ref descargados, ref insertados, ref integridad);

                                dialogConfirmacion.Dismiss();
                                try
                                {
                                    Intent intent = Global.GetItentService(this);
                                    StopService(intent);
                                }
                                catch (Exception)
                                {
                                }
                                AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                                Process.KillProcess(Process.MyPid());
                            }
                            catch (Exception)
                            {
                            }
                        };

                        btnCancelacion.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };

                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }

        /// <summary>
        /// From API level 11 on, the standard title and home controls are hidden and a custom title
        /// view is shown, with its counter and selection icon set invisible. Below that level
        /// nothing is changed.
        /// </summary>
        public void configureActionBar(String pTitulo)
        {
            if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar oActionBar = this.ActionBar;
                    oActionBar.SetDisplayHomeAsUpEnabled(false);
                    oActionBar.SetDisplayShowHomeEnabled(false);
                    oActionBar.SetHomeButtonEnabled(false);
                    oActionBar.SetDisplayShowTitleEnabled(false);
                    oActionBar.SetDisplayShowCustomEnabled(true);
                    oActionBar.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.lineas_ab));
                    View customView = LayoutInflater.Inflate(Resource.Layout.layout_action_bar_titulo_left, null);
                    TextView txttitulo = (TextView)customView.FindViewById(Resource.Id.txtTituloAccionBar);
                    txttitulo.Text = pTitulo;
                    txttitulo.SetTextSize(Android.Util.ComplexUnitType.Dip, 16f);
                    TextView txtcontador = (TextView)customView.FindViewById(Resource.Id.txtContadorRegistrosAccionBar);
                    txtcontador.Visibility = ViewStates.Invisible;
                    ImageView imgseleccionado = (ImageView)customView.FindViewById(Resource.Id.imgRegistroSeleccionadoAccionBar);
                    imgseleccionado.Visibility = ViewStates.Invisible;
                    oActionBar.SetCustomView(customView, new ActionBar.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent));
                    oActionBar.Show();
                    // From API level 20 on, the custom view's parent is cast to a Toolbar and its
                    // content insets are set to zero so the title starts at the left edge; if the
                    // cast throws, the catch below swallows it.
                    if (Convert.ToInt32(Build.VERSION.SdkInt) > 19)
                    {
                        ((Android.Widget.Toolbar)customView.Parent).SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Event arguments that pair a dialog with an array of strings.
        /// </summary>
        public class FinSelecionArgs : EventArgs
        {
            public Dialog dialog
            {
                get;
                set;
            }
            public string[] cantidades
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Static event, so subscribers are shared by all instances and stay attached after an
        /// activity is destroyed unless they are removed.
        /// </summary>
        public static event EventHandler FinSelecion;
    }
}
