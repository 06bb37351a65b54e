using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// What the screens share: the session Login opens, the screens' background tasks, the one
    /// sync at a time, rotation and icon helpers. The data-side helpers are Negocio.Global's.
    /// </summary>
    public static partial class Global
    {
        public static string Login = "";
        public static string Password = "";
        public static string Usuario = "";
        public static string Theme = "Blood";
        public static DatosEmpresa DatosEmpresa = new DatosEmpresa();

        static CancellationTokenSource _tareas = new CancellationTokenSource();
        static readonly SemaphoreSlim _tareaSincronizacion = new SemaphoreSlim(1, 1);

        /// <summary>Cancels the screens' background tasks (Dispose).</summary>
        public static CancellationToken tokenTask
        {
            get { return _tareas.Token; }
        }

        public static bool SincroTimer_Activado
        {
            get { return Negocio.Global.SincroTimer_Activado; }
            set { Negocio.Global.SincroTimer_Activado = value; }
        }

        public static bool SincroTimer_Proceso
        {
            get { return Negocio.Global.SincroTimer_Proceso; }
            set { Negocio.Global.SincroTimer_Proceso = value; }
        }

        /// <summary>Traces a process of the screens (one at a time) with the sync client's monitor.</summary>
        public static class PerformanceMonitor
        {
            static Firebase.Perf.Metrics.Trace _traza;
            public static void StartTrackingProcess(string pNombre)
            {
                _traza = Sincronizacion.SyncroServiceCliente.oPerformanceMonitor.StartTrackingProcess(pNombre);
            }

            public static void StopTrackingProcess()
            {
                _traza?.Stop();
                _traza = null;
            }
        }

        public static void StopClock(string pTituloMedicion, bool pContinuarMidiendo = true)
        {
            Negocio.Global.StopClock(pTituloMedicion, pContinuarMidiendo);
        }

        public static void GuardarCambiosLocalesGeneralDirecto(bool confirmar_archivo = false, bool guardadosincronizando = false)
        {
            Negocio.Global.GuardarCambiosLocalesGeneralDirecto(confirmar_archivo);
        }

        public static string getDeviceID(Activity pActivity)
        {
            return Negocio.Global.getDeviceID(pActivity);
        }

        public static bool GuardarRevision(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarZona, ref string mensaje, ref string pMensajeprivoLor, ref double pPorc, bool pReenviarDatos = false, bool desde_timer = false)
        {
            return Negocio.Global.GuardarRevision(pCodigoRevision, pIdObjZona, pFechaUltimaSincronizacion, ref pRequiereSincronizarZona, ref mensaje, ref pMensajeprivoLor, ref pPorc, pReenviarDatos, desde_timer);
        }

        /// <summary>Keeps the screen in its current orientation while a dialog or task runs.</summary>
        public static void FijarRotacion(Activity pActivity)
        {
            pActivity.RequestedOrientation = ScreenOrientation.Locked;
        }

        public static void QuitarFijacionRotacion(Activity pActivity)
        {
            pActivity.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        /// <summary>An icon dims while pressed; the touch goes on to its click.</summary>
        public static void TouchIcon(object sender, View.TouchEventArgs e)
        {
            ((View)sender).Alpha = e.Event.Action == MotionEventActions.Down ? 0.5f : 1f;
            e.Handled = false;
        }

        public static void TouchIconHighLight(object sender, View.TouchEventArgs e)
        {
            TouchIcon(sender, e);
        }

        /// <summary>Waits until no other sync runs; FinalizarTareaSincronizacion ends this one.</summary>
        public static Task<bool> EsperarTareaSincronizacion()
        {
            return _tareaSincronizacion.WaitAsync(Timeout.Infinite);
        }

        public static void FinalizarTareaSincronizacion()
        {
            if (_tareaSincronizacion.CurrentCount == 0)
                _tareaSincronizacion.Release();
        }

        /// <summary>Cancels the screens' background tasks; later tasks get a new token.</summary>
        public static void Dispose()
        {
            _tareas.Cancel();
            _tareas = new CancellationTokenSource();
        }

        public static bool PreguntarSeguimiento()
        {
            return DataProvider.PreguntarSeguimiento;
        }

        /// <summary>The app's service, started with the screens and stopped when leaving the app.</summary>
        public static Intent GetItentService(Context pContext)
        {
            return new Intent(pContext, typeof(OnClearFromRecentService));
        }

        /// <summary>Reloads the technician's data from the saved login when the process lost it;
        /// false when there is no saved login or the data can't be opened.</summary>
        public static async Task<bool> RecargarRepositorioGeneral()
        {
            DataRow drLogin = GestorArchivos.GetCurrenLogin();
            if (drLogin == null)
                return false;
            Login = (string)drLogin["usuario"];
            Password = (string)drLogin["password"];
            Usuario = Login;
            return await DataProvider.SetLoginAsync(Login, Password);
        }

        /// <summary>True when the logged technician is marked inactive.</summary>
        public static Task<bool> VerificarSiOperarioInactivo(Activity pActivity)
        {
            return Task.Run(() =>
            {
                Tecnico oTecnico = new TecnicoNE().GetByID(DataProvider.IdObjTecnico.ToString());
                return oTecnico != null && oTecnico.Activo == 0;
            });
        }

        /// <summary>Asks whether to leave the app; yes saves the local changes and closes it.</summary>
        public static void PreguntarSalirApp(Activity pActivity, string pMensaje)
        {
            pActivity.RunOnUiThread(() => new AlertDialog.Builder(pActivity)
                .SetMessage(pMensaje)
                .SetPositiveButton("Si", delegate
                {
                    GuardarCambiosLocalesGeneralDirecto(false);
                    pActivity.FinishAffinity();
                })
                .SetNegativeButton("No", delegate { })
                .Show());
        }

        /// <summary>A question with a yes button (pTextoSi) and a no button; the task ends once one of them is tapped.</summary>
        public static Task MostrarMensajeBox(string pTitulo, Activity pActivity, string pMensaje, bool pCancelable, string pTextoSi, Action pSi, Action pNo)
        {
            TaskCompletionSource<bool> respuesta = new TaskCompletionSource<bool>();
            pActivity.RunOnUiThread(() => new AlertDialog.Builder(pActivity)
                .SetTitle(pTitulo)
                .SetMessage(pMensaje)
                .SetCancelable(pCancelable)
                .SetPositiveButton(pTextoSi, delegate { pSi?.Invoke(); respuesta.TrySetResult(true); })
                .SetNegativeButton("No", delegate { pNo?.Invoke(); respuesta.TrySetResult(false); })
                .Show());
            return respuesta.Task;
        }

        /// <summary>Letters, digits, spaces and the usual punctuation of a text field.</summary>
        public static bool IsValidChar(char c)
        {
            return char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || ".,;:-_()/@#ºª%+*¿?¡!'\"".IndexOf(c) >= 0;
        }

        /// <summary>Checks the connection and shows it on the screen's menu icon.</summary>
        public static bool IsOnline(Activity pActivity, IMenu pMenu)
        {
            return UIHelper.isConnectedWifi(pMenu, pActivity);
        }

        /// <summary>Fills a spinner with the pCampo property of each item, after a first entry pTitulo; each
        /// row after the first holds its item (GetItemAtPosition).</summary>
        public static void CargarComboListaItems<T>(string pTitulo, Spinner pCombo, List<T> pLista, string pCampo)
        {
            List<string> items = new List<string> { pTitulo };
            items.AddRange(pLista.Select(o => Convert.ToString(typeof(T).GetProperty(pCampo).GetValue(o))));
            pCombo.Adapter = new AdaptadorItems<T>(pCombo.Context, items, pLista);
        }

        /// <summary>A spinner's rows: the texts shown and, behind each row after the first, the item it shows.</summary>
        private class AdaptadorItems<T> : ArrayAdapter<string>
        {
            private readonly List<T> oLista;

            public AdaptadorItems(Context pContexto, List<string> pTextos, List<T> pLista) : base(pContexto, Android.Resource.Layout.SimpleSpinnerItem, pTextos)
            {
                oLista = pLista;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return position == 0 ? base.GetItem(position) : (Java.Lang.Object)(object)oLista[position - 1];
            }
        }

        /// <summary>Syncs the given tables now (the caller waits for no other sync first).</summary>
        public static bool SincronizarGeneralBBDDExterna(string pProceso, string pUsuario, string pPass, List<string> pListaTablas)
        {
            string mensaje = "", mensajeprivoLor = "";
            DataProvider.SincronizarParcial(ref mensaje, ref mensajeprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), pListaTablas, false, false);
            return mensaje == "OK" || mensaje == "OK2";
        }

        /// <summary>A notification with this text; shown on the device when pMostrar.</summary>
        public static Notification showNotification(string pCuerpo, string pTitulo, bool pMostrar = true, bool pDentroApp = false)
        {
            if (pMostrar)
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Toast.MakeText(Application.Context, pTitulo + ": " + pCuerpo, ToastLength.Long).Show());
            return new Notification();
        }

        /// <summary>The search filters of the job filter's combos: the listed clients, centres and areas.</summary>
        public static void GenerarFiltrosClienteCentro(List<Cliente> pClientes, List<Centro> pCentros, List<Area> pAreas, ref string pFiltroCliente, ref string pFiltroCentro, ref string pFiltroArea)
        {
            pFiltroCliente = FiltroIds(pClientes.Select(c => c.IdObjeto));
            pFiltroCentro = FiltroIds(pCentros.Select(c => c.IdObjeto));
            pFiltroArea = FiltroIds(pAreas.Select(a => a.IdObjeto));
        }

        static string FiltroIds<T>(IEnumerable<T> pIds)
        {
            return pIds.Any() ? "IdObjeto IN (" + string.Join(",", pIds.Distinct().Select(i => i is string ? "'" + i.ToString().Replace("'", "''") + "'" : i.ToString())) + ")" : "";
        }

        /// <summary>Raised on the UI thread when the sync LlamadaSincronizacion ran has ended, with its message.</summary>
        public static event Action<string> FinLlamadaSincronizacion;

        /// <summary>The general sync the job list's refresh icon asks for (one at a time, Querys).</summary>
        public static void LlamadaSincronizacion()
        {
            Querys.bSincronizando = true;
            string mensaje = "", mensajeprivoLor = "";
            double porc = 0;
            try
            {
                DataProvider.UpdateGeneral(false, ref porc, ref mensaje, ref mensajeprivoLor);
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
            }
            finally
            {
                Querys.bSincronizando = false;
            }
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => FinLlamadaSincronizacion?.Invoke(mensaje));
        }
    }
}
