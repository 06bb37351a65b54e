// A copy of Revisiones.OnCreate (layout pantalla_lista_revisiones): Revisiones.OnCreate.cs's
// OnCreate (wActivity_RevisionesTec) is the fullest and is the one built. Left out of the build.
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
    public partial class Revisiones
    {
        protected async override void OnCreate(Bundle bundle)
        {
            try
            {
                // The layout must be set before the FindViewById calls below.
                base.OnCreate(bundle);
                Consola.SetContext(this);
                SetContentView(Resource.Layout.pantalla_lista_revisiones);

                FiltrosRevisiones.RegistrarFiltroCambioEstadoInicial(this);

                InitializeLocationManager();

                ImageView imgActualizarIcono = (ImageView)this.FindViewById(Resource.Id.imgActualizar);
                Android.Video.VideoView videoIcon = (Android.Video.VideoView)this.FindViewById(Resource.Id.videoSyncTelrator);
                RelativeLayout rlProgress = (RelativeLayout)this.FindViewById(Resource.Id.circularProgress);
                videoIcon.SetVideoURI(Android.Net.Uri.Parse("android.resource://" + PackageName + "/" + Resource.Drawable.telrator_sync));
                imgActualizarIcono.LongClick += ImgActualizarIcono_LongClick;
                imgActualizarIcono.Click += (sender, e) =>
                {
                    // Only a click raised from the long-press handler carries a Tag, so a plain
                    // tap never closes the workday.
                    if (imgActualizarIcono.Tag != null)
                        FinalizarJornadaLaboral(_progressDialog, rlProgress, imgActualizarIcono, false);
                };

                oConfigNE = new ConfigNE();
                
                oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
                oProgRevisionEqNE = new ProgRevisionEqNE();
                oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
                oRevisionNE = new RevisionNE();
                oZonaNE = new ZonaNE();
                oCentroNE = new CentroNE();
                oClienteNE = new ClienteNE();
                oAreaNE = new AreaNE();
            
                // Up to 64 centre ids fit in the filter array. It starts out all zeros.
                centros = new int[64];

                int[] centrosSave = new int[64];
                lstRevisiones = (ListView)FindViewById(Resource.Id.lstRevisiones);


                IniciarClases();
                // The user percentage table is created only when no user id has been set.
                if (Usuario.Id == 0)
                {
                    UsuarioNE.CrearTablaPorcientoUsuario();
                }
                // The default range starts on the first day of the current month.
                dFechaDesdeActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // The end of the default range is capped at day 30. A 31-day month ends on the
                // 30th, a 29-day February ends on the 29th, and a 30-day month ends on its last
                // day.
                dFechaHastaActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(30, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)));

                // File sending and the automatic process run in the background, so list loading
                // below does not wait for them. Their errors are swallowed.
                AsyncExecutor.InitializeAsyncTask(() =>
                {
                    try
                    {
                        RegistrarEnvioRevisionArchivosAuto();
                        proceso_automatico(false);
                    }
                    catch (Exception ex)
                    { }
                });

                // Equipment type import runs on its own background task.
                AsyncExecutor.InitializeAsyncTask(() =>
                {
                    try
                    { EquipamientoNE.ImportarTablaTipos(); }
                    catch (Exception ex) { }
                });

                if (centrosSave.Length <= 0)
                {
                    for (int i = 0; i < centros.Length; i++)
                    {
                        centrosSave[i] = centros[i];
                    }
                }
                Bundle b = this.Intent.Extras;
                
                // The first load uses status -1.
                FiltrarListaRevisiones(centros, dFechaDesdeActual, dFechaHastaActual, -1, false);
                try
                {
                    _progressDialog = new ProgressDialog(this);
                    _progressDialog.SetMessage(Resources.GetString(Resource.String.mensaje_cargando_datos));
                    _progressDialog.SetCancelable(true);
                }
                catch (Exception ex)
                {
                    _progressDialog.Dismiss();
                    _progressDialog.SetMessage(Resources.GetString(Resource.String.mensaje_cargando_datos));
                    _progressDialog.SetCancelable(true);
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(),"");
            }
        }
    }
}
