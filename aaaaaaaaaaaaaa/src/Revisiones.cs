/*
 * An Android screen that lists planned revisions for a technician and filters them by centre, date
 * range and state. It also listens for network location fixes and registers one position at most
 * every five minutes. OnResume asks for location updates, and OnActivityResult refreshes the list
 * after a revision is edited or reserves equipment picked from a warehouse. The filter dropdowns
 * get their centres, areas and clients from the loaded revisions, sorted by description or
 * business name. The last date range and state are kept in fields that RefrescarListado and
 * OnActivityResult reuse to run the filter again.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using System.Linq;
using Android.Provider;
using Entidades;
using Negocio;
using Datos;
using System.Threading;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Revisiones",
               ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class Revisiones : Activity, Android.Locations.ILocationListener
    {
        /// <summary>
        /// Called by the location manager for each network fix requested in ActualizarUbicacion, so
        /// the 60-second request interval sets how often this runs. Any exception from storing or
        /// registering the position is swallowed, and dUltimaFechaHoraGPS is then left unchanged.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            try
            {
                // The coordinates are stored on every fix, even when the fix is not registered
                // below. GPSNE therefore always holds the latest position.
                GPSNE.Latitud = location.Latitude;
                GPSNE.Longitud = location.Longitude;

                // The first fix is always registered. After that, a fix is registered only when at
                // least five minutes have passed since the previous registered fix: a fix at 10:06
                // after one at 10:00 is sent, one at 10:04 is not.
                if (dUltimaFechaHoraGPS.HasValue)
                {
                    TimeSpan dif = (DateTime.Now - (DateTime)dUltimaFechaHoraGPS);
                    if (dif.TotalMinutes >= 5)
                    {
                        GPSNE.RegistrarGPS();
                        dUltimaFechaHoraGPS = DateTime.Now;
                    }
                }
                else
                {
                    GPSNE.RegistrarGPS();
                    dUltimaFechaHoraGPS = DateTime.Now;
                }
                // The timestamp is updated only when a fix is registered, so the five-minute gap
                // is measured against the last registered fix.
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stays null until the first registered fix, which is how OnLocationChanged tells the
        /// first fix from later ones.
        /// </summary>
        private DateTime? dUltimaFechaHoraGPS = null;
        /// <summary>
        /// Only a short toast is shown. Location updates already requested are not cancelled or
        /// requested again here.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            Toast.MakeText(this, "Se desactivo la detección de ubicación", ToastLength.Short).Show();
        }

        public void OnProviderEnabled(string provider)
        {
            Toast.MakeText(this, "Se activo la detección de ubicación", ToastLength.Short).Show();
        }

        /// <summary>
        /// Status changes are ignored. Only new fixes and provider enable or disable events lead to
        /// any action.
        /// </summary>
        public void OnStatusChanged(string provider, Android.Locations.Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// Static, so handlers attach to the class rather than to one activity instance, and they
        /// stay attached after the activity is destroyed unless they are removed.
        /// </summary>
        public static event EventHandler FinSincronizarTodo;

        private Centro oCentro;
        private Spinner cmbCentro;
        private Dialog dialogBuscar;
        NAVISION_MasterMind_Config oConfigMasterMind;
        ProgressDialog _progressDialog;
        private List<RevisionPlanificadaTecnico> oListRevisionesInicial;
        private DateTime date;
        /// <summary>
        /// OnCreateDialog builds the date picker only when asked for this id.
        /// </summary>
        private const int DATE_DIALOG_ID = 0;
        /// <summary>
        /// Says which field OnDateSet fills: 1 writes the start date and 2 writes the end date.
        /// </summary>
        private int tipoFecha;
        /// <summary>
        /// Static, so the last filter range is shared by every instance of this screen and outlives
        /// a destroyed activity. RefrescarListado and OnActivityResult pass it back to
        /// FiltrarListaRevisiones.
        /// </summary>
        private static DateTime dFechaDesdeActual;
        private static DateTime dFechaHastaActual;
        private IMenu oMenuConfig;
        private ConfigApp oConfig;
        private bool sincronizando = false;
        /// <summary>
        /// The state filter currently applied. It is saved into the instance bundle and passed
        /// again on every refilter.
        /// </summary>
        private int estadoAux;

        static CancellationToken tokenTask;

        /// <summary>
        /// Initialises the zone, centre, client, config and area business objects in that order. A
        /// failure is passed on to the caller, and any object after the failing one is not
        /// initialised.
        /// </summary>
        public void IniciarClases()
        {
            try
            {
                oZonaNE.Iniciar();
                oCentroNE.Iniciar();
                oClienteNE.Iniciar();
                oConfigNE.Iniciar();
                oAreaNE.Iniciar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The entity lists are replaced with new empty lists instead of null, so code that loops
        /// over them afterwards finds them empty. The list view, the adapter and the business
        /// objects are set to null. Errors are only logged.
        /// </summary>
        public void Dispose(bool dispose = true)
        {
            try
            {
                lstRevisiones = null;
                adapter = null;
                oListClientes = new List<Cliente>();
                oListCentros = new List<Centro>();
                oListAreas = new List<Area>();                
                oListRevisiones = new List<RevisionPlanificadaTecnico>();
                oListRevisionesInicial = null;
                oRevisionNE = null;
                oPlanificarTrabajoTecnicoNE = null;
                oRevisionPlanificadaNE = null;
                oProgRevisionEqNE = null;
                oConfigNE = null;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al liberar memoria: " + ex.Message);
            }

        }

        /// <summary>
        /// base.OnBackPressed is not called, so the back key acts exactly like a tap on the btnBack
        /// image. If that view is not in the current layout, back does nothing.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                ImageView btnIndicadores = (ImageView)FindViewById(Resource.Id.btnBack);

                if (btnIndicadores != null)
                    btnIndicadores.PerformClick();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the filter's date strings, selected centre ids and state so they can be restored
        /// after the activity is recreated. The base call comes last, after the custom keys are
        /// written.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("dFechaDesde", dFechaDesdeAux);
            outState.PutString("dFechaHasta", dFechaHastaAux);
            outState.PutIntArray("centros", centros);
            outState.PutInt("estado", estadoAux);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Runs the filter again with the last date range and state held in the fields. Errors are
        /// swallowed, so a failed refresh leaves the list as it was.
        /// </summary>
        public void RefrescarListado()
        {
            try
            {
                FiltrarListaRevisiones(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux, false, false, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the first enabled provider that can give coarse accuracy. If none matches,
        /// _locationProvider is set to an empty string instead of null.
        /// </summary>
        private void InitializeLocationManager()
        {
            try
            {
                _locationManager = (Android.Locations.LocationManager)GetSystemService(Android.Content.Context.LocationService);

                Android.Locations.Criteria criteriaForLocationService = new Android.Locations.Criteria
                {
                    Accuracy = Android.Locations.Accuracy.Coarse
                };

                var acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);
                if (acceptableLocationProviders.Any())
                {
                    _locationProvider = acceptableLocationProviders.First();
                }
                else
                {
                    _locationProvider = string.Empty;
                }
            }
            catch (Java.Lang.SecurityException ex)
            {
                // Without location permission, the user is told what is missing and then taken to
                // this app's system settings page, found through the package name.
                Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(),"");
            }
        }

        /// <summary>
        /// Drawables are unbound from the whole view tree before base.OnDestroy runs, so bitmaps do
        /// not stay attached to views of a destroyed window.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                UIHelper.UnbindDrawables(Window.DecorView);
                Dispose();
                
                base.OnDestroy();

                // A forced full collection, followed by GetTotalMemory(true), which collects again
                // and waits before returning. The byte count it returns is discarded.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.GetTotalMemory(true);
            }
            catch (Exception ex)
            {
            }
        }

        private Android.Locations.LocationManager _locationManager;
        private string _locationProvider;

        /// <summary>
        /// Both Ok and Canceled results are handled the same way, so returning from a child screen
        /// without saving still refreshes the list. Code 1000 comes from the revision edit screen
        /// and code 2005 from the warehouse equipment picker.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                Consola.SetContext(this);
                if ((resultCode == Result.Ok || resultCode == Result.Canceled))
                {
                    switch (requestCode)
                    {
                        case 1000:
                            // GetStringExtra returns null when the key is missing, and null is not
                            // equal to "", so only an explicit empty string skips the adapter
                            // update.
                            if (data != null && data.GetStringExtra("CodigoRevisionActualizar") != "")
                            {
                                int IdRevisionEditada = data.GetIntExtra("idRevisionEditada", 0);
                                int CantEquipos = data.GetIntExtra("CantEquipos", 0);
                                int Estado = data.GetIntExtra("estado", 0);

                                // After the clear, the states dictionary holds only the edited
                                // revision's state. The Remove calls before each Add avoid the
                                // exception Dictionary.Add throws on an existing key.
                                adapter.EstadosRevisiones.Clear();
                                adapter.EstadosRevisiones.Remove(IdRevisionEditada);
                                adapter.EstadosRevisiones.Add(IdRevisionEditada, Estado);
                                // A count of 0 or -1 leaves the stored equipment count as it was.
                                // A count of 3, for example, replaces whatever count that revision
                                // had.
                                if (CantEquipos != -1 && CantEquipos != 0)
                                {
                                    adapter.CantEquiposRevisiones.Remove(IdRevisionEditada);
                                    adapter.CantEquiposRevisiones.Add(IdRevisionEditada, CantEquipos);
                                }
                                adapter.NotifyDataSetChanged();
                                lstRevisiones.Invalidate();
                                try
                                {
                                    lstRevisiones.RefreshDrawableState();
                                }
                                catch (Exception ex) { }
                            }
                            // Runs whether or not the extras were present. The states dictionary
                            // is cleared again before the refilter, so the refilter starts from an
                            // empty set of states.
                            try
                            {
                                if (oMenuConfig != null)
                                    ControlActividad.ConfigurarEstadoInicial(oMenuConfig.GetItem(1));

                                if (adapter != null)
                                    adapter.EstadosRevisiones.Clear();
                                FiltrarListaRevisiones(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux, false, false, false);
                            }
                            catch (Exception ex) { }
                            break;
                        case 2005:
                            // The picker is identified by the intent action. If data is null, the
                            // exception is caught by the outer handler and only its message is
                            // logged.
                            if (data.Action == "seleccionar_equipos_almacen")
                            {
                                //Reservas Equipos en Almacen
                                IList<string> idsEquipos = data.GetStringArrayListExtra("ids");
                                int idCentro = data.GetIntExtra("IdCentro", 0);
                                int idAlmacen = data.GetIntExtra("IdAlmacen", 0);
                                int idTipoEquipamiento = data.GetIntExtra("IdTipoEquipamiento", 0);
                                RegistrarReservaEquiposAlmacen(idCentro, idAlmacen, idTipoEquipamiento, idsEquipos);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the filter lists in three steps: centres from the revisions, areas from those
        /// centres, and clients from those centres. Each step runs one query with an IN clause.
        /// Because the method is async void, callers cannot await it, and code that reads the lists
        /// right after the call may run before the queries finish. Any exception is swallowed, so a
        /// failed step leaves the lists partly filled or empty.
        /// </summary>
        public async void CargarListasFiltrosAsync(List<RevisionPlanificadaTecnico> pListRevisiones)
        {
            try
            {
                Dictionary<string, string> oListIdsCentros = new Dictionary<string, string>();
                Dictionary<string, string> oListIdsClientes = new Dictionary<string, string>();
                Dictionary<string, string> oListIdsAreas = new Dictionary<string, string>();
                oListCentros.Clear();
                oListAreas.Clear();
                oListClientes = new List<Cliente>();

                // The dictionary removes duplicate centre ids. Revisions on centres 5, 5 and 7
                // give the filter "IdObjeto in (5,7)".
                foreach (RevisionPlanificadaTecnico olista in pListRevisiones)
                {
                    if (!oListIdsCentros.ContainsKey(olista.IdObjCentro.ToString()))
                        oListIdsCentros.Add(olista.IdObjCentro.ToString(), olista.IdObjCentro.ToString());
                }
                if (oListIdsCentros.Count > 0)
                {
                    string ids = String.Join(",", oListIdsCentros.Values);
                    if (ids != "")
                    {
                        oListCentros = await oCentroNE.GetAllAsync("IdObjeto in (" + ids + ")", "", true);
                        foreach (Centro olista in oListCentros)
                        {
                            if (!oListIdsAreas.ContainsKey(olista.IdObjArea.ToString()))
                            {
                                // Centres whose area id is 0 add no area to the query.
                                if (olista.IdObjArea.ToString() != "0")
                                    oListIdsAreas.Add(olista.IdObjArea.ToString(), olista.IdObjArea.ToString());
                            }
                        }
                    }
                }

                if (oListIdsAreas.Count > 0)
                {
                    string ids = String.Join(",", oListIdsAreas.Values);
                    if (ids != "")
                    {
                        oListAreas = await oAreaNE.GetAllAsync("IdObjeto in (" + ids + ")", "", true);
                    }
                }

                // Client ids are wrapped in single quotes so they go into the IN clause as text
                // literals. Clients 12 and 40 give "IdObjeto in ('12','40')".
                foreach (Centro olista in oListCentros)
                {
                    if (!oListIdsClientes.ContainsKey("'" + olista.IdObjCliente.ToString() + "'"))
                        oListIdsClientes.Add("'" + olista.IdObjCliente.ToString() + "'", "'" + olista.IdObjCliente.ToString() + "'");
                }

                if (oListIdsClientes.Count > 0)
                {
                    string ids = String.Join(",", oListIdsClientes.Values);
                    if (ids != "")
                    {
                        oListClientes = await oClienteNE.GetAllAsync("IdObjeto in (" + ids + ")");
                    }
                }
                //Ordenar por RazonSocial
                var prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> oListClientesOrdenados = new List<Cliente>();
                if (prop != null)
                {
                    foreach (Cliente c in oListClientes.OrderBy(s => prop.GetValue(s)))
                    {
                        oListClientesOrdenados.Add(c);
                    }

                }
                // The list is replaced by the sorted copy. Clearing the old list first does not
                // touch oListClientesOrdenados.
                oListClientes.Clear(); oListClientes = oListClientesOrdenados;

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> oListCentrosOrdenados = new List<Centro>();
                if (propCentro != null)
                {
                    foreach (Centro c in oListCentros.OrderBy(s => propCentro.GetValue(s)))
                    {
                        oListCentrosOrdenados.Add(c);
                    }
                }
                oListCentros.Clear(); oListCentros = oListCentrosOrdenados;

                var propArea = typeof(Area).GetProperty("Descripcion");
                List<Area> oListAreasOrdenadas = new List<Area>();
                if (propArea != null)
                {
                    foreach (Area a in oListAreas.OrderBy(s => propArea.GetValue(s)))
                    {
                        oListAreasOrdenadas.Add(a);
                    }
                }
                oListAreas.Clear(); oListAreas = oListAreasOrdenadas;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A version without awaits that loads each centre and client one at a time by id instead
        /// of in one query. It does not load areas, so oListAreas stays cleared after this runs.
        /// Client ids are not quoted here because GetByID takes the bare id.
        /// </summary>
        public void CargarListasFiltros(List<RevisionPlanificadaTecnico> pListRevisiones)
        {
            try
            {
                Dictionary<string, string> oListIdsCentros = new Dictionary<string, string>();
                Dictionary<string, string> oListIdsClientes = new Dictionary<string, string>();

                oListCentros.Clear();
                oListAreas.Clear();
                oListClientes = new List<Cliente>();

                foreach (RevisionPlanificadaTecnico olista in pListRevisiones)
                {
                    if (!oListIdsCentros.ContainsKey(olista.IdObjCentro.ToString()))
                        oListIdsCentros.Add(olista.IdObjCentro.ToString(), olista.IdObjCentro.ToString());
                }
                foreach (string idCentro in oListIdsCentros.Values)
                {
                    // Declares a local named oCentro that hides the field of the same name. The
                    // field is not changed here.
                    Centro oCentro = oCentroNE.GetByID(idCentro);
                    oListCentros.Add(oCentro);

                    if (!oListIdsClientes.ContainsKey(oCentro.IdObjCliente.ToString()))
                        oListIdsClientes.Add(oCentro.IdObjCliente.ToString(), oCentro.IdObjCliente.ToString());
                }

                foreach (string idCliente in oListIdsClientes.Values)
                {
                    Cliente oCliente = oClienteNE.GetByID(idCliente);
                    // Clients that cannot be found are skipped, so the dropdown can hold fewer
                    // clients than centres.
                    if (oCliente != null)
                        oListClientes.Add(oCliente);
                }
                //Ordenar por RazonSocial
                var prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> oListClientesOrdenados = new List<Cliente>();
                if (prop != null)
                {
                    foreach (Cliente c in oListClientes.OrderBy(s => prop.GetValue(s)))
                    {
                        oListClientesOrdenados.Add(c);
                    }

                }
                oListClientes.Clear(); oListClientes = oListClientesOrdenados;

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> oListCentrosOrdenados = new List<Centro>();
                if (propCentro != null)
                {
                    foreach (Centro c in oListCentros.OrderBy(s => propCentro.GetValue(s)))
                    {
                        oListCentrosOrdenados.Add(c);
                    }
                }
                oListCentros.Clear(); oListCentros = oListCentrosOrdenados;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Handles the picker result. The slashes in the format are quoted so they stay literal
        /// whatever date separator the culture uses.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            try
            {
                date = e.Date;
                EditText txtFechaDesde = (EditText)dialogFiltros.FindViewById(Resource.Id.txtFechaDesde);
                EditText txtFechaHasta = (EditText)dialogFiltros.FindViewById(Resource.Id.txtFechaHasta);
                if (tipoFecha == 1)
                {
                    txtFechaDesde.Text = date.ToString("dd'/'MM'/'yyyy");
                }
                if (tipoFecha == 2)
                {
                    txtFechaHasta.Text = date.ToString("dd'/'MM'/'yyyy");
                }

                // The title is rebuilt from both text fields every time. A tipoFecha other than 1
                // or 2 changes neither field but still refreshes the title.
                titulofiltro = "[ " + txtFechaDesde.Text + " - " + txtFechaHasta.Text + " ]";

                configureActionBar();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Location updates are requested again and the console and UI helpers get this activity as
        /// their context each time the screen returns to the foreground. base.OnResume sits outside
        /// the try, so it runs even when this setup throws.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                ActualizarUbicacion();
                Consola.SetContext(this);
                UIHelper.Init(this, oMenuConfig);
                DataProvider.VerificarDataSourcePrincipal();
                try
                {
                    if (oMenuConfig != null)
                        ControlActividad.ConfigurarEstadoInicial(oMenuConfig.GetItem(1));
                }
                catch (Exception ex) { }
            }
            catch (Exception ex)
            {

            }

            base.OnResume();
        }

        /// <summary>
        /// Uses only the network provider, and only when the device has it and it is enabled.
        /// Otherwise no updates are requested and no message is shown.
        /// </summary>
        private void ActualizarUbicacion()
        {
            try
            {
                _locationManager = GetSystemService(Context.LocationService) as Android.Locations.LocationManager;

                if (_locationManager.AllProviders.Contains(Android.Locations.LocationManager.NetworkProvider) && _locationManager.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider))
                {
                    // Asks for updates at least 60000 ms apart and after at least 1 m of movement,
                    // with this activity as the listener. OnLocationChanged then adds its own
                    // five-minute gap before registering a fix.
                    _locationManager.RequestLocationUpdates(Android.Locations.LocationManager.NetworkProvider, 60000, 1, this);
                }
            }
            catch (Java.Lang.SecurityException ex)
            {
                Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(),"");
            }
        }

        protected override Dialog OnCreateDialog(int id)
        {
            try
            {
                if (id == DATE_DIALOG_ID)
                {
                    // DateTime.Month counts from 1 but the Android picker counts months from 0, so
                    // March (3) is passed as 2.
                    DatePickerDialog dialog = new DatePickerDialog(this, OnDateSet, date.Year, date.Month - 1, date.Day);
                    dialog.SetButton("Aceptar", dialog);
                    dialog.SetButton2("Cancelar", dialog);

                    // Remove day selector
                    int daySpinnerId = this.Resources.GetIdentifier("android:id/day", null, null);
                    if (daySpinnerId != 0)
                    {
                        var daySpinner = dialog.DatePicker.FindViewById(daySpinnerId);
                        if (daySpinner != null)
                        {
                            daySpinner.Visibility = ViewStates.Gone;
                        }
                    }

                    return dialog;
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(),"");
            }
            // Any other dialog id, or an error while building the picker, returns null.
            return null;
        }

        /// <summary>
        /// Returns the default display's current rotation as reported by the window manager.
        /// Exceptions are passed on to the caller.
        /// </summary>
        public SurfaceOrientation getRotation()
        {
            try
            {
                Display display = WindowManager.DefaultDisplay;
                Android.Util.DisplayMetrics dm = new Android.Util.DisplayMetrics();
                var rotation = display.Rotation;
                return display.Rotation;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The tag is 1 only while PerformClick runs its click handlers, which happens
        /// synchronously. The click handler can use it to tell a long press from a normal tap. It
        /// is reset to null afterwards so later normal taps do not look like long presses.
        /// </summary>
        private void ImgActualizarIcono_LongClick(object sender, View.LongClickEventArgs e)
        {
            View view = (View)(ImageView)sender;
            view.Tag = 1;
            view.PerformClick();
            view.Tag = null;
        }
    }
}
