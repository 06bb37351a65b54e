/*
 * Drives a work-list screen that shows either pickup rows or delivery rows, chosen by
 * FichasRecogidaEntrega.tipoTrabajo (1 for pickups, anything else for deliveries).
 * IniciarActualizarLista pushes pending local data to the server and, only when everything was
 * sent, downloads a partial set of tables. It returns a message that FinIniciarActualizarLista
 * reads to either reload the rows and reapply the filters or show an error. CargarListasFiltros
 * fills the client and centre lists. CargarComboCliente turns the client list into a spinner whose
 * selection refills the centre spinner through CargarComboCentro and writes filter strings into
 * the spinners' Tag values. The remaining members open the detail tabs for one record, handle the
 * options menu and action bar, and tint the sync icon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Entidades;
using Datos;
using Negocio;
using BaseNegocio;
using Sincronizacion;
using System.Net.Http;
using Android.Content.PM;
using System.Reflection;
using Android.Graphics;
using Android.Locations;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoRecogidaEntrega<T>:Activity
    {
        /// <summary>
        /// Distinct clients of the centres in the current rows, sorted by RazonSocial;
        /// CargarListasFiltros rebuilds it and the client spinner maps positions onto it.
        /// </summary>
        private List<Cliente> oListClientes = new List<Cliente>();
        /// <summary>
        /// Set to true for the whole of IniciarActualizarLista and reset in its finally block.
        /// Static fields of a generic class are shared per closed type, so every open screen with
        /// the same T sees the same value.
        /// </summary>
        private static bool sincronizando = false;
        private IMenu oMenuConfig;
        /// <summary>
        /// Unfiltered snapshot of the rows from the last reload. CargarComboCentro takes its centre
        /// ids from here, so centre choices do not shrink as filters narrow the visible list.
        /// </summary>
        private List<DataRow> oListRecogidasEntregasInicial = null;
        private RecogidaNE oRecogidaNE = new RecogidaNE();
        private EntregaNE oEntregaNE = new EntregaNE();
        /// <summary>
        /// Date bounds kept as text for the screen's filter; they start empty.
        /// </summary>
        private string fechamin = "";
        private string fechamax = "";
        /// <summary>
        /// Appended to the action bar title by configureActionBar after the pickup or delivery
        /// label.
        /// </summary>
        private string titulofiltro = "";
        private string strFiltroRecogidasEntregas = "";
        private static AreaNE oAreaNE = new AreaNE();
        private static CentroNE oCentroNE = new CentroNE();
        private static ClienteNE oClienteNE = new ClienteNE();
        private static PlanificacionTrabajoTecnicoNE oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
        private static RecogidaEntregaListViewAdapter adapter = null;
        private static ListView lstRecogidasEntregas = null;
        /// <summary>
        /// Centre ids passed back into FiltrarListaRecogidasEntregas when the list is reloaded
        /// after a successful sync.
        /// </summary>
        private static int[] centros = null;
        private static int[] areas = null;
        /// <summary>
        /// State value passed as the state filter when the list is reloaded after a sync.
        /// </summary>
        private static int estadoAux = 0;
        /// <summary>
        /// Maps an integer key to a cancellation source so a running operation for that key can be
        /// cancelled; the dictionary is static and shared like the other static fields.
        /// </summary>
        private static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();
        private static int filtroEstado = 0;
        private static int filtroTipoFecha = 1;
        /// <summary>
        /// Created with an initial and maximum count of 1, so at most one caller can hold it at a
        /// time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlimSincronizarListadoRecogidas = new SemaphoreSlim(1, 1);
        private string idCteSeleccionado = "";
        private string idCentroSeleccionado = "";
        private List<Centro> oListCentros = new List<Centro>();
        private List<Area> oListAreas = new List<Area>();
        ConfigNE oConfigNE = new ConfigNE();
        /// <summary>
        /// Centres last offered in the centre spinner, set at the end of CargarComboCentro and read
        /// when the client filter strings are generated.
        /// </summary>
        private List<Centro> oListCentrosFiltros = new List<Centro>();
        private List<Area> oListAreaFiltros = new List<Area>();

        /// <summary>
        /// Fills oListCentros and oListClientes from the given rows so the filter spinners list
        /// only values that occur in them. It first collects the distinct centre ids, then loads
        /// each centre and collects its client id, then loads those clients and skips any lookup
        /// that returns null. Finally both lists are sorted by their display text. For example,
        /// rows with centres 5, 7 and 5 give centres 5 and 7; if both belong to client 12, the
        /// client list has one entry. Any error is rethrown to the caller.
        /// </summary>
        public void CargarListasFiltros(List<DataRow> pListRecogidasEntregas)
        {
            try
            {
                Dictionary<string, string> diccionario = new Dictionary<string, string>();
                Dictionary<string, string> diccionarioClientes = new Dictionary<string, string>();
                oListCentros.Clear();
                oListClientes = new List<Cliente>();

                //Recogemos los centros distintos pertenecientes a las recogidas o entregas
                foreach (DataRow oDataRow in pListRecogidasEntregas)
                {
                    // The dictionary is used only as a set of ids; key and value are the same
                    // string.
                    if (!diccionario.ContainsKey(oDataRow.Field<int>("IdObjCentro").ToString()))
                        diccionario.Add(oDataRow.Field<int>("IdObjCentro").ToString(), oDataRow.Field<int>("IdObjCentro").ToString());
                }

                //Añadimos los centros a la lista para añadirlos al combo unicamente de los centros de las recogidas o entregas
                foreach (string idCentro in diccionario.Values)
                {
                    Centro oCentro = oCentroNE.GetByID(idCentro);
                    oListCentros.Add(oCentro);

                    if (!diccionarioClientes.ContainsKey(oCentro.IdObjCliente.ToString()))
                    {
                        diccionarioClientes.Add(oCentro.IdObjCliente.ToString(), oCentro.IdObjCliente.ToString());
                    }
                }

                //Recogemos los clientes distintos pertenecientes a los centros de las recogidas o entregas
                foreach (string idCliente in diccionarioClientes.Values)
                {
                    Cliente oCliente = oClienteNE.GetByID(idCliente);
                    if (oCliente != null)
                    {
                        oListClientes.Add(oCliente);
                    }
                }
                 
                //Le hacemos un orderby y añadimos los clientes a la lista para añadirlos al combo
                PropertyInfo prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> listClientesOrdenada = new List<Cliente>();
                if (prop != null)
                {
                    foreach (var orderItem in oListClientes.OrderBy(x => prop.GetValue(x, null)))
                    {
                        listClientesOrdenada.Add(orderItem);
                    }
                }
                // The field is replaced by the sorted copy rather than sorted in place.
                oListClientes.Clear();
                oListClientes = listClientesOrdenada;

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> listCentrosOrdenada = new List<Centro>();
                if (propCentro != null)
                {
                    foreach (var orderItem in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        listCentrosOrdenada.Add(orderItem);
                    }
                }
                oListCentros.Clear();
                oListCentros = listCentrosOrdenada;

            }
            catch (Exception oException)
            {
                throw oException;
            }
        }

        /// <summary>
        /// Sends pending local changes and, only when all of them were sent, downloads the tables
        /// this screen needs. It returns true only after that download call returns, and false on a
        /// partial send, a busy server-side sync or any exception. mensaje receives the text that
        /// FinIniciarActualizarLista later reads. pForzarDescargaCompleta is passed through to the
        /// partial sync unchanged.
        /// </summary>
        private bool IniciarActualizarLista(bool pCompleta, ref string mensaje, ref string pMensajeprivoLor, bool pForzarDescargaCompleta = false)
        {
            bool isOK;
            try
            {
                sincronizando = true;
                // Local edits are written first so the upload below includes them.
                Global.GuardarCambiosLocalesGeneralDirecto(true);
                try
                {
                    double porcentajeGuardarTodos = 0;
                    string mensaje_fichero_debug = "";
                    // The sync client needs a device id; it is filled once from the device, and
                    // later calls reuse it.
                    if(SyncroServiceCliente.DeviceID == "")
                    {
                        SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                    }
                    
                    // Uploads pending data and reports in porcentajeGuardarTodos how much was
                    // sent; mensaje_fichero_debug carries a status or error text when it was not
                    // all sent.
                    DataProvider.GuardarGeneral(ref porcentajeGuardarTodos, ref mensaje_fichero_debug,ref pMensajeprivoLor);
                    // The download runs only when exactly 100 percent was uploaded, so server data
                    // does not overwrite local changes that are still unsent.
                    if (porcentajeGuardarTodos == 100.00)
                    {
                        List<string> lstTablas = new List<string>();
                        lstTablas.Add("TablaSincronizar");
                        lstTablas.Add("RegistroEliminado");
                        // Only the tables of the current work type are downloaded, plus the shared
                        // catalogue and configuration tables listed after this choice.
                        if (FichasRecogidaEntrega.tipoTrabajo == 1)
                        {
                            lstTablas.Add("Recogida");
                            lstTablas.Add("RecogidaEquipamiento");
                            lstTablas.Add("RecogidaEquipamientoPropio");
                        }
                        else
                        {
                            lstTablas.Add("Entrega");
                            lstTablas.Add("EntregaEquipamiento");
                            lstTablas.Add("EntregaEquipamientoPropio");
                        }
                        lstTablas.Add("TipoEquipamiento");
                        lstTablas.Add("EquipamientoGeneral");
                        lstTablas.Add("Config");
                        lstTablas.Add("TipoEquipamientoZona");
                        lstTablas.Add("Cliente");
                        lstTablas.Add("Centro");
                        lstTablas.Add("CentroHorario");
                        lstTablas.Add("Zona");
                        lstTablas.Add("TipoBloqueo");
                        lstTablas.Add("RegistroTiempoTrabajo");
                        lstTablas.Add("RegistroTiempoTrabajoDetalle");
                        lstTablas.Add("PlanificacionTrabajoTecnico");
                        lstTablas.Add("SAP_Config");
                        lstTablas.Add("ZALLENEX_Config");
                        lstTablas.Add("TipoTrabajoRegistroTiempoTrabajo");
                        lstTablas.Add("SubTipoTrabajoRegistroTiempoTrabajo");
                        lstTablas.Add("Empresa");
                        lstTablas.Add("ConfiguracionAccionCorrectiva");
                        DataProvider.SincronizarParcial(ref mensaje, ref pMensajeprivoLor,DataProvider.GetUser(), DataProvider.GetPass(), lstTablas, true, pForzarDescargaCompleta);
                        isOK = true;
                    }
                    else
                    {

                        // Example: an upload that stopped at 40 gives a message telling the user
                        // 40% was sent and asking them to tap sync again.
                        if (porcentajeGuardarTodos > 0 && porcentajeGuardarTodos < 100)
                        {
                            mensaje = "Se han enviado un " + porcentajeGuardarTodos + "% de los datos pendientes. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ";
                        }
                        else if (mensaje_fichero_debug == "KO")
                        {
                            mensaje = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                        }
                        else
                        {
                            mensaje = mensaje_fichero_debug;
                            // Any error text mentioning xml is treated as a connection cut during
                            // the download and replaced by a retry message.
                            if (mensaje.ToLower().Contains("xml"))
                            {
                                mensaje = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                            }
                        }
                        isOK = false;
                    }
                }
                catch (Exception oException)
                {
                    mensaje = oException.Message;
                    if (mensaje == "KO")
                    {
                        mensaje = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                    }
                    else if (mensaje.ToLower().Contains("xml"))
                    {
                        mensaje = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                    }
                    if (oException.Message.Contains("ERROR_APP_PROCESS"))
                    {
                        mensaje = "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados";
                    }
                    isOK = false;
                }
                return isOK;
            }
            catch (Exception e)
            {
                Consola.WriteLine("Error al sincronizar desde el listado " + e);
                if (e.Message.Contains("ERROR_APP_PROCESS"))
                {
                    mensaje = "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados";
                }
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns, so the flag never stays set
                // after a failure.
                sincronizando = false;
            }
        }


        /// <summary>
        /// Reads the message produced by IniciarActualizarLista. "OK" or any text containing "OK2"
        /// reloads the list. Empty text and "OKWaitLogin" show nothing. Any other text is shown to
        /// the user after the same xml mapping used during sync. A null message makes the first
        /// Contains call throw, which the catch swallows.
        /// </summary>
        private void FinIniciarActualizarLista(string mensaje_sincronizacion)
        {
            try
            {
                if (mensaje_sincronizacion == "OK" || mensaje_sincronizacion.Contains("OK2"))
                {
                    // Refreshes the online indicator in the stored options menu, so
                    // OnCreateOptionsMenu must have run for oMenuConfig to be set.
                    Global.IsOnline(this,oMenuConfig);
                    if (adapter != null)
                    {
                        // New business objects are created before reading, so the rows come from
                        // the freshly synced local data.
                        oRecogidaNE = new RecogidaNE();
                        oEntregaNE = new EntregaNE();

                        if (FichasRecogidaEntrega.tipoTrabajo == 1)//Recogidas
                        {
                            oListRecogidasEntregas = oRecogidaNE.GetAllDataRow(false, false);
                        }
                        else//Entregas
                        {
                            oListRecogidasEntregas = oEntregaNE.GetAllDataRow(false, false);
                        }

                        // The snapshot and the filter lists are rebuilt before filtering, so the
                        // spinners and the visible rows describe the same data.
                        oListRecogidasEntregasInicial = oListRecogidasEntregas; 
                        CargarListasFiltros(oListRecogidasEntregas); 
                        // Reapplies the saved centre, date and state filters; the final true is
                        // passed through unchanged.
                        FiltrarListaRecogidasEntregas(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux, true);
                    }
                }
                else if (mensaje_sincronizacion.Trim() != "" && mensaje_sincronizacion.Trim() != "OKWaitLogin")
                {
                    // Any message containing "KO" anywhere is reported as a sync already in
                    // progress.
                    if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                    {
                        Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "TELRATOR");
                    }
                    else
                    {
                        if (mensaje_sincronizacion.ToLower().Contains("xml"))
                        {
                            mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                        }
                        // This text is the .NET message for a Monitor or Mutex call made without
                        // owning the lock; here it is shown as a generic cannot-reach-server
                        // message.
                        if (mensaje_sincronizacion.ToLower().Contains("object synchronization method was called"))
                        {
                            mensaje_sincronizacion = "No se pudo acceder al servidor para sincronizar. Vuelva a intentarlo";
                            Consola.MostrarMensaje(mensaje_sincronizacion, "TELRATOR");
                        }
                        else
                        {
                            Consola.MostrarMensaje(mensaje_sincronizacion, "TELRATOR");
                        }
                    }
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Releases the screen-rotation lock on every exit, including the silent exception
                // path.
                Global.QuitarFijacionRotacion(this);
            }
        }


        /// <summary>
        /// Opens the tabbed detail activity for one pickup. A null pickup clears the shared form
        /// state and sends id 0, so the tabs start a new record with no centre. pLeerCodigoEquipo
        /// opens the equipment tab first and asks it to read an equipment code. Result is the
        /// request code the activity result comes back with; it defaults to 1000. Errors are shown
        /// as a message instead of being thrown.
        /// </summary>
        public static void EntrarRecogida(Entidades.Recogida pRecogida, Activity pActivity, bool pLeerCodigoEquipo = false, int Result = 1000)
        {
            try
            {
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                Intent oTabs = new Intent();
                // These static fields of the tab activity are reset before launch, so it starts on
                // its first layout with no remembered button.
                MainTabsRecogidasEntregas.intCurrentLayout = 0;
                MainTabsRecogidasEntregas.CurrentButton = null;
                oTabs = new Intent(pActivity.BaseContext, typeof(MainTabsRecogidasEntregas));
                oTabs.PutExtra("intTipoContenido", 1);

                if (pRecogida == null)
                {
                    FichasRecogidaEntrega.Limpiar();
                    oTabs.PutExtra("intIDContenido", 0) ;
                }
                else
                {
                    oTabs.PutExtra("intIDContenido", pRecogida.IdObjeto);
                }
                // The shared work type is set to pickups here; the list code and the tabs read
                // this value to pick pickup tables and layouts.
                FichasRecogidaEntrega.tipoTrabajo = 1;
                oTabs.PutExtra("tipoTrabajo", 1);
                oTabs.PutExtra("intCurrentLayout", 0);
                oTabs.PutExtra("strLblCodigoContenido", "Recogida:");
                if (pRecogida != null)
                {
                    oTabs.PutExtra("intIDCentro", pRecogida.IdObjCentro);
                }
                // Each tab button receives its layout and icon through extras, so the same tab
                // activity serves both pickups and deliveries.
                oTabs.PutExtra("intIdLayoutBotonUno", Resource.Layout.RecogidaDetalles);
                oTabs.PutExtra("intIdLayoutBotonDos", Resource.Layout.RecogidaEquipamiento);
                oTabs.PutExtra("intIdLayoutBotonTres", Resource.Layout.RecogidaEquipamientoPropio);
                oTabs.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.FotoRecogidaEntrega);
               
                if (pLeerCodigoEquipo)
                {
                    oTabs.PutExtra("intIdLayoutPorDefecto", Resource.Layout.RecogidaEquipamiento);
                    oTabs.PutExtra("LeerEquipo", true);
                }
                oTabs.PutExtra("BotonUnoImg", Resource.Drawable.icono_tab_desc_off);
                oTabs.PutExtra("BotonDosImg", Resource.Drawable.icono_tab_equip_off);
                oTabs.PutExtra("BotonTresImg", Resource.Drawable.icono_tab_equip_off);
                oTabs.PutExtra("BotonCuatroImg", Resource.Drawable.photo_small_white_transparent);

                oTabs.PutExtra("usuario", DataProvider.GetUser());
                oTabs.PutExtra("pass", DataProvider.GetPass());

                // SingleTop with ClearTop reuses an existing instance of the tab activity and
                // closes any activities above it, instead of stacking a second copy.
                oTabs.AddFlags(ActivityFlags.SingleTop);
                oTabs.AddFlags(ActivityFlags.ClearTop);
                // Rotation is fixed before launch; FinIniciarActualizarLista is one place that
                // releases it.
                Global.FijarRotacion(pActivity);
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                pActivity.StartActivityForResult(oTabs, Result);

                try
                {
                    pActivity.OverridePendingTransition(0, 0); //para iniciar la actividad sin transicion de pantalla.
                }
                catch (Exception)
                {

                }
            }
            catch (Exception oException)
            {
                Consola.MostrarMensaje(oException.Message, "Telrator");
            }
        }


        /// <summary>
        /// Same launch as EntrarRecogida but for a delivery. It sets the work type to 2 and always
        /// uses request code 1000. It has no equipment-reading option and does not fix rotation
        /// before launching.
        /// </summary>
        public static void EntrarEntrega(Entrega pEntrega, Activity pActivity)
        {
            try
            {
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                Intent oTabs = new Intent();
                MainTabsRecogidasEntregas.intCurrentLayout = 0;
                MainTabsRecogidasEntregas.CurrentButton = null;
                oTabs = new Intent(pActivity.BaseContext, typeof(MainTabsRecogidasEntregas));
                oTabs.PutExtra("intTipoContenido", 1);

                if (pEntrega == null)
                {
                    FichasRecogidaEntrega.Limpiar();
                    oTabs.PutExtra("intIDContenido", 0);
                }
                else
                {
                    oTabs.PutExtra("intIDContenido", pEntrega.IdObjeto);
                }
                if (pEntrega != null)
                {
                    oTabs.PutExtra("intIDCentro", pEntrega.IdObjCentro);
                }
                FichasRecogidaEntrega.tipoTrabajo = 2;
                oTabs.PutExtra("tipoTrabajo", 2);
                oTabs.PutExtra("intCurrentLayout", 0);
                oTabs.PutExtra("strLblCodigoContenido", "Entrega:");
                oTabs.PutExtra("intIdLayoutBotonUno", Resource.Layout.EntregaDetalles);
                oTabs.PutExtra("intIdLayoutBotonDos", Resource.Layout.EntregaEquipamiento);
                oTabs.PutExtra("intIdLayoutBotonTres", Resource.Layout.EntregaEquipamientoPropio);
                oTabs.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.FotoRecogidaEntrega);
                oTabs.PutExtra("BotonUnoImg", Resource.Drawable.icono_tab_desc_off);
                oTabs.PutExtra("BotonDosImg", Resource.Drawable.icono_tab_equip_off);
                oTabs.PutExtra("BotonTresImg", Resource.Drawable.icono_tab_equip_off);
                oTabs.PutExtra("BotonCuatroImg", Resource.Drawable.photo_small_white_transparent);

                oTabs.PutExtra("usuario", DataProvider.GetUser());
                oTabs.PutExtra("pass", DataProvider.GetPass());

                oTabs.AddFlags(ActivityFlags.SingleTop);
                oTabs.AddFlags(ActivityFlags.ClearTop);
                pActivity.StartActivityForResult(oTabs,1000);
                try
                {
                    pActivity.OverridePendingTransition(0, 0); //para iniciar la actividad sin transicion de pantalla.
                }
                catch (Exception)
                {

                }
            }
            catch (Exception oException)
            {
                Consola.MostrarMensaje(oException.Message, "Telrator");
            }
        }

        /// <summary>
        /// Fills the centre spinner of the filter dialog. It takes centres from the unfiltered
        /// snapshot and keeps only those of client pIdCliente, or all of them when pIdCliente is
        /// "0". It sorts them by Descripcion and stores the result in oListCentrosFiltros. The
        /// CentroNE and oListCentros here are locals, so the fields of the same names are left
        /// unchanged.
        /// </summary>
        private void CargarComboCentro(string pIdCliente, Dialog pContexto)
        {
            try
            {
                CentroNE oCentroNE = new CentroNE();
                List<Centro> oListCentros = new List<Centro>();
                // If no reload has happened yet, the snapshot is seeded from the current rows so
                // it is never null below.
                if (oListRecogidasEntregasInicial == null)
                {
                    oListRecogidasEntregasInicial = oListRecogidasEntregas;
                }
                List<string> idsCentros = new List<string>();
                foreach (DataRow oDataRow in oListRecogidasEntregasInicial)
                {
                    if (!idsCentros.Contains(oDataRow.Field<int>("IdObjCentro").ToString()))
                    {
                        idsCentros.Add(oDataRow.Field<int>("IdObjCentro").ToString());
                    }
                }

                foreach (string idCentro in idsCentros)
                {
                    Centro oCentro = oCentroNE.GetByID(idCentro);
                    if (pIdCliente != "0")
                    {
                        if (oCentro.IdObjCliente == pIdCliente)
                            oListCentros.Add(oCentro);
                    }
                    else
                    {
                        oListCentros.Add(oCentro);
                    }
                }

                PropertyInfo propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> oListCentrosOrdenada = new List<Centro>();
                if (propCentro != null)
                {
                    foreach (var orderItem in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        oListCentrosOrdenada.Add(orderItem);
                    }
                }
                oListCentros.Clear();
                oListCentros = oListCentrosOrdenada;

                var spinner = (Spinner)pContexto.FindViewById(Resource.Id.spnCentro);
                var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem); //Spinner Texto vacio
                if (oListCentros.Count > 0)
                {
                    adapter.Insert("Todos", 0); //PrimeraPosicion Vacia
                }

                for (int intCount = 1; intCount <= oListCentros.Count; intCount++)
                {
                    if (oListCentros[intCount - 1] != null)
                    {
                        Centro oCentro = new Centro();
                        oCentro = oListCentros[intCount - 1];
                        adapter.Insert(oCentro.Descripcion, intCount);
                    }
                }

                adapter.SetDropDownViewResource(Resource.Layout.SpinnerItem);
                spinner.Adapter = adapter;
                spinner.Prompt = "Seleccione un centro";
                spinner.SetSelection(0);
                // The handler does nothing; the chosen centre is read elsewhere from the spinner.
                spinner.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                {
                };
                oListCentrosFiltros = oListCentros;
            }
            catch (Exception oException)
            {
                throw oException;
            }
        }

        /// <summary>
        /// Fills the client spinner from oListClientes, so CargarListasFiltros must have run first.
        /// Choosing a client refills the centre spinner and stores filter strings in the Tag of the
        /// area and centre spinners, where the dialog's filter code can read them later.
        /// </summary>
        private void CargarComboCliente(Dialog pContext)
        {
            try
            {
                var spinnerCliente = (Spinner)pContext.FindViewById(Resource.Id.spnCliente);
                var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem);
                if (oListClientes.Count > 0)
                {
                    adapter.Insert("Todos", 0); //PrimeraPosicion Vacia
                }

                for (int intCount = 1; intCount <= oListClientes.Count; intCount++)
                {
                    if (oListClientes[intCount - 1] != null)
                    {
                        Cliente oCliente = new Cliente();
                        oCliente = oListClientes[intCount - 1];
                        adapter.Insert(oCliente.RazonSocial, intCount);
                    }
                }

                adapter.SetDropDownViewResource(Resource.Layout.SpinnerItem);
                spinnerCliente.Adapter = adapter;
                spinnerCliente.SetSelection(0);
                spinnerCliente.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                {
                    try
                    {
                        if ((int)e.Id != 0)
                        {
                            // The centre spinner is refilled before the filters are generated,
                            // because filter generation reads oListCentrosFiltros, which this call
                            // updates.
                            CargarComboCentro(oListClientes[(int)e.Id - 1].IdObjeto.ToString(), pContext);
                            idCteSeleccionado = oListClientes[(int)e.Id - 1].IdObjeto;
                        }
                        else
                        {
                            CargarComboCentro("0", pContext);
                            idCteSeleccionado = "";
                        }

                        String filtroCentroCliente = "";
                        String filtroCliente = "";
                        String filtroCentro = "";
                        // Builds the centre, centre-plus-client and client filter strings from the
                        // current client, centre and area lists through the ref arguments.
                        Global.GenerarFiltrosClienteCentro(oListClientes, oListCentrosFiltros, oListAreas, ref filtroCentro, ref filtroCentroCliente, ref filtroCliente);
                        Spinner spnCentro = pContext.FindViewById<Spinner>(Resource.Id.spnCentro);
                        ((Spinner)pContext.FindViewById(Resource.Id.spnArea)).Tag = filtroCliente;
                        if (idCteSeleccionado == "")
                        {
                            spnCentro.Tag = filtroCentroCliente;
                        }
                        else
                        {
                            spnCentro.Tag = filtroCentroCliente;
                            //Comprobamos si el filtro que se ha generado esta vacio, en ese caso genera un filtro por idCentro

                            if (string.IsNullOrEmpty(filtroCentroCliente))
                            {
                                spnCentro.Tag = "IdObjCliente ='" + idCteSeleccionado.ToString() + "'##";
                            }
                        }

                    }
                    catch (Exception e1)
                    {
                        Consola.WriteLine(e1.Message);
                    }
                };
                spinnerCliente.Prompt = "Seleccione un cliente";
            }
            catch (Exception oException)
            {
                throw oException;
            }
        }

        /// <summary>
        /// Handles the options menu. The control item opens ControlActividad, and the exit item
        /// asks for confirmation, saves, stops the background service and closes the screen.
        /// Unknown items go to the base class. It returns true when an item was handled here and
        /// false if building the action threw.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Dialog dialogConfirmacion;
            try
            {
                switch (item.ItemId)
                {
                    // Only centres with a state other than 3 or 4 are gathered here.
                    // ControlActividad receives only those centres.
                    case Resource.Id.menu_control:

                        //Recuperar los equipos del filtro del set de recogidas y crear lista de centros
                        List<Centro> oListCentrosAviso = new List<Centro>();
                        List<string> idsCentros = new List<string>();
                        // Reads the currently shown rows, not the unfiltered snapshot, so the
                        // centres follow the active filter.
                        foreach (DataRow oDataRow in oListRecogidasEntregas)
                        {
                            // A null state column leaves estado at 0, so such rows pass the state
                            // check below.
                            int estado = 0;
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                            {
                                if (oDataRow["IdObjEstadoRecogida"] != System.DBNull.Value)
                                {
                                    estado = (int)oDataRow["IdObjEstadoRecogida"];
                                }
                            }
                            else
                            {
                                if (oDataRow["IdObjEstadoEntrega"] != System.DBNull.Value)
                                {
                                    estado = (int)oDataRow["IdObjEstadoEntrega"];
                                }
                            }
                            if (estado != 3 && estado != 4)
                            {
                                // Each centre is looked up once, and lookups that return null are
                                // left out.
                                if (!idsCentros.Contains(oDataRow.Field<int>("IdObjCentro").ToString()))
                                {
                                    idsCentros.Add(oDataRow.Field<int>("IdObjCentro").ToString());
                                    Centro oCentro = oCentroNE.GetByID(oDataRow.Field<int>("IdObjCentro").ToString());
                                    if (oCentro != null)
                                    {
                                        oListCentrosAviso.Add(oCentro);
                                    }
                                }
                            }

                        }

                        // The current rows are passed along with the centres.
                        new ControlActividad(this, item, null, oListCentrosAviso, null, oListRecogidasEntregas);
                        break;

                    case Resource.Id.menu_salir:
                        try
                        {
                            dialogConfirmacion = new TelratorDialog(this);
                            dialogConfirmacion.SetTitle("Salir de Telrator");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.dialog_mensaje);
                            TextView mensaje = dialogConfirmacion.FindViewById<TextView>(Resource.Id.lblMensaje);
                            mensaje.Text = "¿Seguro quiere salir de la aplicación?";
                            (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnDialogOk)).Click += delegate
                            {
                                try
                                {
                                    // One last upload is tried before exiting; its outcome and any
                                    // error are ignored, so exit always continues.
                                    double porcentajeGuardarTodos = 0;
                                    string mensaje_fichero_debug = "";
                                    string pMensajeprivolor = "";
                                    DataProvider.GuardarGeneral(ref porcentajeGuardarTodos, ref mensaje_fichero_debug, ref pMensajeprivolor);
                                }
                                catch (Exception)
                                {

                                }
                                dialogConfirmacion.Dismiss();
                                //Detenemos el servicio FB
                                
                                try
                                {
                                    // The service is stopped so it does not keep running after the
                                    // screen finishes; a failure here does not block exit.
                                    Intent myService = Global.GetItentService(this);
                                    StopService(myService);
                                }
                                catch(Exception)
                                {

                                }
                                
                                this.Finish();
                            };
                            (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnDialogCancel)).Click += delegate
                            {
                                dialogConfirmacion.Dismiss();
                            };
                            dialogConfirmacion.Show();
                        }
                        catch (Exception oException1)
                        {
                            Consola.MostrarError(oException1.Message, oException1.TargetSite.Name + " en " + oException1.Source, "");
                        }
                        break;
                    default:
                        return base.OnOptionsItemSelected(item);
                }
                return true;
            }
            catch (Exception oException)
            {
                Consola.WriteLine(oException.Message);
                return false;
            }
        }

        /// <summary>
        /// Inflates the list menu and keeps a reference to it for later online-state updates. The
        /// code addresses items by position: it hides item 0, lets ControlActividad set up item 1
        /// and disables item 2, so this depends on the item order in the menu resource.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.MenuListado, menu);
                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);
                menu.GetItem(0).SetVisible(false);
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                menu.GetItem(2).SetEnabled(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Replaces the action bar content with a custom view whose title names the work type
        /// followed by titulofiltro. It runs only on API levels above 10, which have an action bar.
        /// Any error leaves the bar as it was.
        /// </summary>
        public void configureActionBar()
        {
            if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar oActionBar = ActionBar;
                    oActionBar.SetDisplayHomeAsUpEnabled(false);
                    oActionBar.SetDisplayShowHomeEnabled(false);
                    oActionBar.SetHomeButtonEnabled(false);
                    oActionBar.SetDisplayShowTitleEnabled(false);
                    oActionBar.SetDisplayShowCustomEnabled(true);
                    oActionBar.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.FondoActionBar));

                    View oView = LayoutInflater.Inflate(Resource.Layout.ActionBar, null);
                    TextView txtTexto = (TextView)oView.FindViewById(Resource.Id.lblInfoActionBar);

                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                    {
                        txtTexto.Text = "Listado de Recogidas - " + titulofiltro;
                    }
                    else
                    {
                        txtTexto.Text = "Listado de Entregas - " + titulofiltro;
                    }
                    txtTexto.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

                    ((TextView)oView.FindViewById(Resource.Id.lblLineaActionBar)).Visibility = ViewStates.Invisible;
                    ((ImageView)oView.FindViewById(Resource.Id.imgLogoEmpresa)).Visibility = ViewStates.Invisible;

                    oActionBar.SetCustomView(oView, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                    oActionBar.Show();
                    // On API levels above 19 the custom view's parent is treated as a Toolbar, and
                    // its content insets are set to zero so the view starts at the left edge.
                    if (Convert.ToInt32(Build.VERSION.SdkInt) > 19)
                    {
                        ((Toolbar)oView.Parent).SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception)
                {
                    return;
                }

            }
        }


        /// <summary>
        /// Tints the sync icon salmon while the current work type has local changes still to send
        /// and clears the tint otherwise. It does nothing when the icon is not in the layout, and
        /// errors are ignored.
        /// </summary>
        public void ActualizarEstadoIconoSincronizacion()
        {
            try
            {
                ImageView oImgSincronizar = (ImageView)FindViewById(Resource.Id.imgMenuSincronizar);
                if (oImgSincronizar != null)
                {
                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                    {
                        if (RecogidaNE.HayCambiosRecogidas())
                        {
                            oImgSincronizar.SetColorFilter(Color.Salmon, PorterDuff.Mode.Multiply);
                        }
                        else
                        {
                            oImgSincronizar.SetColorFilter(null);
                        }
                    }
                    else
                    {
                        if (EntregaNE.HayCambiosEntregas())
                        {
                            oImgSincronizar.SetColorFilter(Color.Salmon, PorterDuff.Mode.Multiply);
                        }
                        else
                        {
                            oImgSincronizar.SetColorFilter(null);
                        }
                    }
                    
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts a new record. Pickups require TecnicoNE.SePermiteEdicionEquipos to allow it;
        /// deliveries open without that check. Both launches pass null, which opens the tabs with
        /// id 0.
        /// </summary>
        private void btnNuevo_Click(object sender, EventArgs e)
        {
            try
            {
                if (FichasRecogidaEntrega.tipoTrabajo == 1)
                {
                    if (TecnicoNE.SePermiteEdicionEquipos())
                    {
                        EntrarRecogida(null, this, false, 1000);
                    }
                    else
                    {
                        Consola.MostrarMensaje("No se encuentra activado el acceso a esta función para el usuario actual", "Telrator");
                    }
                }
                else
                {
                    EntrarEntrega(null, this);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
