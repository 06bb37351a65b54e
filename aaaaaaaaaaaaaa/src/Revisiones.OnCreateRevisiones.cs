/*
 * Builds the revisions list screen: it wires the header icons, keeps one activity-change handler
 * on a static event, loads configuration and fetches planned revisions. When technician scheduling
 * is required, revisions are inner-joined with the local planning table (plus the MasterMind
 * agenda when that configuration exists), ordered by earliest planned start, and the date range
 * comes from the planning rows; otherwise it spans the revisions' own planned dates. A saved
 * bundle restores the previous date, centre and state filter. Visible revisions are filled on a
 * background thread behind a progress bar, and failures lead to permission settings, a restart
 * attempt or a log.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Entidades;
using Negocio;
using Android.Views.InputMethods;
using System.Linq;
using Datos;
using System.Threading;
using Android.Locations;
using Xamarin.Essentials;
using System.Data;
using Android.Net;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Activity, ILocationListener
    {
        /// <summary>
        /// Static so that a later instance of the activity can find and unsubscribe the handler
        /// added by an earlier one before adding its own.
        /// </summary>
        private static ControlActividad.ActivityChangeEventHandler manejadorCambioActividad;

        /// <summary>
        /// Declared async void because the only await is in the recovery path of the final catch;
        /// everything before it runs on the UI thread.
        /// </summary>
        async protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                base.SetContentView(Resource.Layout.Revisiones);
                Consola.SetContext(this);
                // Exceptions raised through the Android runtime are passed to Consola and marked
                // handled, so they are reported instead of ending the app.
                AndroidEnvironment.UnhandledExceptionRaiser += (object sender, RaiseThrowableEventArgs e) =>
                {
                    Consola.HandleException(e.Exception);
                    e.Handled = true;
                };
                Global.FijarRotacion(this);
                // Defaults to false when the starting intent carries no primer_acceso extra.
                primer_acceso = this.Intent.GetBooleanExtra("primer_acceso", false);

                ImageView imgActualizarIcono = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgActualizarRevisionesIcon);
                imgActualizarIcono.LongClick += null;
                imgActualizarIcono.LongClick += this.ImgActualizarIcono_LongClick;
                // A tap refreshes through OnActualizarClick, passing the icon itself; the
                // long-press handler is attached just above.
                imgActualizarIcono.Click += (object sender, EventArgs e) =>
                {
                    this.OnActualizarClick(imgActualizarIcono);
                };

                ImageView imageExportar = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgExportarIcon);
                // The export icon gets its touch and click handlers but starts hidden; several
                // icons below follow the same pattern.
                imageExportar.Visibility = ViewStates.Gone;
                imageExportar.Touch += Global.TouchIcon;
                imageExportar.Click += this.OnExportarClick;

                ImageView imgHome = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgHome);
                imgHome.Touch += Global.TouchIcon;
                imgHome.Click += this.OnHomeClick;                            

                // The handler added by an earlier instance is removed first, so only one handler
                // stays attached to this static event.
                ControlActividad.ActivityChangeEvent -= Revisiones.manejadorCambioActividad;
                // The delegate captures this instance, so the static event always reports changes
                // to the most recently created screen.
                Revisiones.manejadorCambioActividad = new ControlActividad.ActivityChangeEventHandler(delegate (object actividad, EventArgs e)
                {
                    Global.OnActivityChangeEvent(this, ControlActividad.ActividadActual);
                });
                ControlActividad.ActivityChangeEvent += Revisiones.manejadorCambioActividad;

                //ACTIVIDAD
                GPSNE.Init();
                var intTipoActividad = GPSNE.intTipoActividad;
                // An activity type of 99 becomes -1 for ActividadActual; any other value is copied
                // unchanged.
                if (intTipoActividad == 99) //Atributo 99
                {
                    ControlActividad.ActividadActual = -1;
                }
                else
                {
                    ControlActividad.ActividadActual = intTipoActividad;
                }
                //ACTIVIDAD
                //#InitSIMBIO6
                this.oConfig = this.oConfigNE.Get();
                if (this.oConfig != null)
                {
                    // Closed revisions are filtered out only when the setting is 0; any other
                    // value leaves strFiltroRevisiones as already set.
                    if (this.oConfig.MostrarRevisionesCerradas == 0)
                    {
                        this.strFiltroRevisiones = "Cerrado <> 1";
                    }
                }
                this.oConfigMasterMind = this.oConfigMasterMindNE.Get();
                //#FinInitSIMBIO6
                this.oListRevisiones = this.oRevisionPlanificadaNE.GetAll(strFiltroRevisiones, "FechaPlanificada ASC");
                // 265417 - Intervenciones -INICIO
                // Expectativas: 
                // a) cuando se cargue la lista preseleccionar las fechas desde_hasta en función del min y max fecha_planificada de las intervenciones existentes (para que aparezca todo o casi todo)
                // b) mostrar una etiqueta con las fechas que aparecen por pantalla (formato "[2021-07-23 - 2021-09-30]"
                if (this.oListRevisiones.Count > 0)
                {
                    // With no configuration, scheduling is treated as not required.
                    if (this.oConfig == null || this.oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // Minimum and maximum both start at the first element and are widened by
                        // one pass, e.g. dates 05/03, 01/03 and 10/03 give 01/03 and 10/03.
                        DateTime dFechaMinimaRevisiones = this.oListRevisiones[0].FechaPlanificada;
                        DateTime dFechaMaximaRevisiones = this.oListRevisiones[0].FechaPlanificada;
                        foreach (var oIntervencion in this.oListRevisiones)
                        {
                            if (oIntervencion.FechaPlanificada > dFechaMaximaRevisiones)
                            {
                                dFechaMaximaRevisiones = oIntervencion.FechaPlanificada;
                            }
                            if (oIntervencion.FechaPlanificada < dFechaMinimaRevisiones)
                            {
                                dFechaMinimaRevisiones = oIntervencion.FechaPlanificada;
                            }
                        }
                        // The range fields take the raw minimum and maximum here, before the
                        // end-of-day adjustment below.
                        dFechaDesdeActual = dFechaMinimaRevisiones;
                        dFechaHastaActual = dFechaMaximaRevisiones;
                        // A maximum at exactly midnight is moved to 23:59:59 of the same day, e.g.
                        // 10/03 00:00:00 becomes 10/03 23:59:59.
                        if (dFechaMaximaRevisiones.Hour == 0 && dFechaMaximaRevisiones.Minute == 0 && dFechaMaximaRevisiones.Second == 0)
                        {
                            dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddHours(23);
                            dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddMinutes(59);
                            dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddSeconds(59);
                        }
                        // The quoted slashes give a literal '/' whatever the current culture's
                        // date separator is, e.g. 01/03/2021.
                        fechamin = dFechaMinimaRevisiones.ToString("dd'/'MM'/'yyyy");
                        fechamax = dFechaMaximaRevisiones.ToString("dd'/'MM'/'yyyy");
                        dFechaDesdeAux = fechamin;
                        dFechaHastaAux = fechamax;
                    }
                    else
                    {
                        //planificados
                        DataTable dtPlanificados = this.oPlanificarTrabajoTecnicoNE.GetDataTable();
                        // With no planning table the revision list stays unjoined and fechamin and
                        // fechamax keep their earlier values, which still feed the title below.
                        if (dtPlanificados != null)
                        {
                            //AGENDA 5311
                            DataTable ListMasterMindAgenda = new NAVISION_MasterMind_PlanificacionNE().GetDataTable();
                            //AGENDA 5311
                            DateTime dFechaMinimaRevisiones = dtPlanificados.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(100)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorainicio").Date).DefaultIfEmpty(DateTime.Today).Min();
                            DateTime dFechaMaximaRevisiones = dtPlanificados.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(100)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorafin").Date).DefaultIfEmpty(DateTime.Today).Max();
                            //CRITERIO: incluir intervenciones,
                            // PRIMERO GetAll de revisiones,
                            // SEGUNDO inner join con datatable Planificacion local, por código
                            // resultado: intervenciones con fecha planificada de la PlanificacionLocal
                            List<RevisionPlanificadaTecnico> ListRevisiones = new List<RevisionPlanificadaTecnico>();

                            /* MASTERMIND */
                            List<RevisionPlanificadaTecnico> ListRevisionesAux = null;
                            // Without MasterMind configuration only the planning join applies;
                            // with it, each match must also join a MasterMind agenda row through
                            // the planning id and have completadoMasterMind equal to 0.
                            if (this.oConfigMasterMind == null)
                            {
                                ListRevisionesAux =
                              this.oListRevisiones.AsEnumerable() //con oListRevisiones con fechas
                              .Join(dtPlanificados.AsEnumerable(), //innerjoin
                                  c => c.Codigo, //la llave de carga de intervenciones
                                  p => p.Field<string>("CodigoDocumentoVinculado"), //la llave de la agenda de planificaciones
                                  (c, p) => new { c, p })
                              .Where(a => a.p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)) //filtro de servicios técnico conectado
                                  .Select(a => a.c).ToList(); //selecciona las intervenciones
                            }
                            else
                            {
                                // completadoMasterMind is read as byte, so that column must hold a
                                // byte value or Field throws an InvalidCastException.
                                ListRevisionesAux =
                            this.oListRevisiones.AsEnumerable() //con oListRevisiones con fechas
                            .Join(dtPlanificados.AsEnumerable(), //innerjoin
                                c => c.Codigo, //la llave de carga de intervenciones
                                p => p.Field<string>("CodigoDocumentoVinculado"), //la llave de la agenda de planificaciones
                                (c, p) => new { c, p })
                            .Join(ListMasterMindAgenda.AsEnumerable(), //join para los técnicos mastermind
                                a => a.p.Field<int>("IdObjeto"), // el id de la planificación
                                pm => pm.Field<int>("idObjPlanificacionTrabajoTecnico"), // la planificación vinculada
                                (a, pm) => new { a, pm })
                            .Where(a => a.a.p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && a.pm.Field<byte>("completadoMasterMind").Equals(0)) //filtro de servicios technico conectado
                                .Select(a => a.a.c).ToList(); //selecciona las intervenciones

                            }
                            /* MASTERMIND */  

                            foreach (var c in ListRevisionesAux)
                            {
                                // The joined revisions are copied into a new list, which then
                                // becomes the current revision list.
                                ListRevisiones.Add(c);
                            }
                            this.oListRevisiones = ListRevisiones;
                            var ListaConFecha = new List<Trabajo>(); //lista a rellenar con fechas
                            foreach (var oRevision in this.oListRevisiones)
                            {
                                // The join kept only revisions with a planning row for this code
                                // and technician, so Min has at least one value; it keeps the full
                                // time, so ordering is by exact planned start.
                                var FechaPlanif = dtPlanificados.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && f.Field<string>("CodigoDocumentoVinculado").Equals(oRevision.Codigo)).Select(f => f.Field<DateTime>("fechahorainicio")).Min();
                                ListaConFecha.Add(new Trabajo { Item = oRevision, FechaPlanificador = FechaPlanif });
                            }

                            // Clearing is safe because ListaConFecha already holds every revision;
                            // the same list object is refilled in order below.
                            ListRevisiones.Clear();

                            // OrderBy is stable, so revisions with the same planned start keep
                            // their join order.
                            ListaConFecha = ListaConFecha.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();
                            foreach (Trabajo trabajo in ListaConFecha)
                            {
                                ListRevisiones.Add((RevisionPlanificadaTecnico)trabajo.Item);
                            }
                            this.oListRevisiones = ListRevisiones;
                            fechamin = dFechaMinimaRevisiones.ToShortDateString2();
                            fechamax = dFechaMaximaRevisiones.ToShortDateString2();
                            // Both ends come from dates truncated to midnight (or from today), so
                            // this branch always runs: a last day of 10/03 becomes 10/03 23:59:59
                            // before it is stored in dFechaHastaActual.
                            if (dFechaMaximaRevisiones.Hour == 0 && dFechaMaximaRevisiones.Minute == 0 && dFechaMaximaRevisiones.Second == 0)
                            {
                                dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddHours(23);
                                dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddMinutes(59);
                                dFechaMaximaRevisiones = dFechaMaximaRevisiones.AddSeconds(59);
                            }
                            dFechaDesdeActual = dFechaMinimaRevisiones;
                            dFechaHastaActual = dFechaMaximaRevisiones;
                            dFechaDesdeAux = fechamin;
                            dFechaHastaAux = fechamax;
                            // The title shows the range as "[ min - max ]" using the two date
                            // strings computed above.
                            titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                        }
                    }
                    titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                }
                // 265417 - Intervenciones -FIN
                this.configureActionBar();   


                // A non-null bundle means the activity is being recreated, so the filter saved
                // earlier is read back and applied over the range just computed.
                if (bundle != null)
                {
                    string desdeAux = "";
                    string hastaAux = "";
                    // Called before the saved filter is read back and applied.
                    this.CancelarTareaPrevia();
                    try
                    {
                        // A missing key yields today's date as a string; an empty stored string
                        // leaves the static value computed above.
                        desdeAux = bundle.GetString("dFechaDesde", DateTime.Today.ToShortDateString2());
                        hastaAux = bundle.GetString("dFechaHasta", DateTime.Today.ToShortDateString2());
                        // GetIntArray returns null when no centres were saved, and GetInt returns
                        // 0 when no state was saved.
                        int[] ids = bundle.GetIntArray("centros");
                        int estado = bundle.GetInt("estado");
                        if (desdeAux != "") Revisiones.dFechaDesdeAux = desdeAux.Trim();
                        if (hastaAux != "") Revisiones.dFechaHastaAux = hastaAux.Trim();
                        try
                        {
                            // An unparsable saved start date falls back to today; the end date
                            // below is handled the same way.
                            Revisiones.dFechaDesdeActual = Revisiones.dFechaDesdeAux.ToDateTime();
                        }
                        catch (Exception e)
                        {
                            Revisiones.dFechaDesdeActual = DateTime.Today;
                            desdeAux = DateTime.Today.ToShortDateString2();
                        }
                        try
                        {
                            Revisiones.dFechaHastaActual = Revisiones.dFechaHastaAux.ToDateTime();
                        }
                        catch (Exception e)
                        {
                            Revisiones.dFechaHastaActual = DateTime.Today;
                            hastaAux = DateTime.Today.ToShortDateString2();
                        }
                        
                        Revisiones.centros = ids;
                        this.estadoAux = estado;
                        Revisiones.filtroEstado = this.estadoAux;
                        // The restored centres, dates and state are applied to the list, and the
                        // title is rebuilt from the restored strings.
                        this.FiltrarListaRevisiones(ids, Revisiones.dFechaDesdeActual, Revisiones.dFechaHastaActual, estado, true);
                        titulofiltro = "[ " + dFechaDesdeAux + " - " + dFechaHastaAux + " ]";
                        this.configureActionBar();
                    }
                    catch (Exception e)
                    {
                        // Any failure while restoring is only logged with the raw date strings;
                        // the screen carries on with the range computed before.
                        Datos.Consola.WriteLine("Error en rotacion: " + e.Message + " desde:" + desdeAux + " hasta:" + hastaAux);
                    }
                }

                // The initial list is taken on a fresh start, or on restore when none was kept; it
                // is captured before the visibility filter below.
                if (bundle == null || this.oListRevisionesInicial == null)
                {
                    this.oListRevisionesInicial = this.oListRevisiones;
                }

                /*#20220916_filtro_por_visibilidad*/
                List<RevisionPlanificadaTecnico> oListRevisionesVisibles = oListRevisiones.AsEnumerable().Where(r => r.Visible.Equals(1)).ToList();
                // The progress bar is created before the thread starts, and OnCreate does not wait
                // for the thread; it goes on wiring the remaining icons.
                this.CrearProgressBar("Telrator", "Cargando listado de revisiones, por favor espere", 0, false);
                // Only revisions with Visible equal to 1 are passed to FillAllRevisionesList,
                // which runs off the UI thread.
                Thread thread = new Thread(oListRevisionesVisibles.FillAllRevisionesList);
                thread.Start();

                ImageView imageViewCondfigFiltro = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgConfigFiltroIcon);
                imageViewCondfigFiltro.Touch += Global.TouchIcon;
                imageViewCondfigFiltro.Click += this.OnFiltrarClick;

                ImageView imageSearchFiltro = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgBusquedaIcon);
                imageSearchFiltro.Touch += Global.TouchIcon;
                imageSearchFiltro.Visibility = ViewStates.Gone;
                imageSearchFiltro.Click += this.OnSearchClick;

                ImageView imageSearchCancel = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgBusquedaCacenlIcon);
                imageSearchCancel.Visibility = ViewStates.Gone;
                imageSearchCancel.Touch += Global.TouchIcon;
                imageSearchCancel.Click += this.OnSearchCancelClick;

                ImageView imageClearFilter = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgClearFilter);
                imageClearFilter.Visibility = ViewStates.Gone;
                imageClearFilter.Touch += Global.TouchIcon;
                imageClearFilter.Click += this.OnClearFilterClick;

                ImageView imgIFichaIcon = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgIFichaIcon);
                imgIFichaIcon.Visibility = ViewStates.Gone;

                ImageView imgMapaIcon = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgMapaIcon);
                imgMapaIcon.Touch += Global.TouchIcon;
                imgMapaIcon.Visibility = ViewStates.Gone;
                imgMapaIcon.Click += this.OnMapaClick;

                ImageView imgOrdenarIcon = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgOrdenarIcon);
                imgOrdenarIcon.Touch += Global.TouchIcon;
                imgOrdenarIcon.Visibility = ViewStates.Gone;
                imgOrdenarIcon.Click += this.OnOrdenarClick;

                ImageView imgExportarXLSIcon = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imgExportarXLSIcon);
                imgExportarXLSIcon.Visibility = ViewStates.Gone;
                imgExportarXLSIcon.Touch += Global.TouchIcon;
                imgExportarXLSIcon.Click += this.OnExportarXslClick;

                
            }
            catch (Java.Lang.SecurityException)
            {
                // A missing permission is reported to the user, then the system settings page for
                // this package is opened through a "package:" URI.
                Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                try
                {
                    // An empty IdTecnico after a failure leads to a full log and a recovery
                    // attempt; with an IdTecnico set, the exception is only registered.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Datos.Log.RegisterException(ex);
                        // When the general repository reloads, the intent is marked restaurada=1,
                        // the user is asked whether to exit, and creation runs again through the
                        // two-argument OnCreate overload with null state.
                        if (await Global.RecargarRepositorioGeneral()) //07/07/2022: consigue recupear el IdTécnico y GestorArchivos, etc
                        {
                            this.Intent.PutExtra("restaurada", 1);
                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");
                            OnCreate(null, null);
                        }
                        else
                        {
                            try
                            {
                                // If reloading fails, a forced full collection is tried and any
                                // error from it ignored; then every activity in the task is
                                // finished and the process is killed.
                                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                                System.GC.GetTotalMemory(true);
                            }
                            catch (Exception e)
                            {

                            }
                            AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
                        }
                    }
                    else
                    {
                        Datos.Log.RegisterException(ex);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
