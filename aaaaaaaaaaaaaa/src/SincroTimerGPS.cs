/*
 * Runs a one-minute timer that records the device position through GPSNE.RegistrarGPS. TStart
 * stores the activity and calls GPSNE.Init on every call, but creates and starts the timer only
 * the first time. The static Proceso and Activado flags and the two DataProvider sync flags are
 * checked on each tick to decide whether to record.
 */
using System;
using Datos;
using Negocio;
using Android.App;
using Entidades;
using BaseNegocio;
using System.Threading;
using Android.Content;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using Android.Locations;

#pragma warning disable 618
namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// GPS recording helper: once started, its timer records the position every minute.
    /// </summary>
    public static class SincroTimerGPS
    {
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, not the UI thread.
        /// </summary>
        static System.Timers.Timer _timer;
        public static Activity _activity = null;
        static bool _proceso = false;
        /// <summary>
        /// Starts true, so recording begins with the timer unless Activado is turned off.
        /// </summary>
        private static bool _activado = true;

        /// <summary>
        /// Keeps the activity, initialises GPS and starts the timer (created once, every 60000 ms,
        /// the period the screens ask the location provider for). Errors are swallowed.
        /// </summary>
        public static void TStart(Activity pActivity)
        {
            try
            {
                _activity = pActivity;

                GPSNE.Init();
                if (_timer == null)
                {
                    _timer = new System.Timers.Timer(60000);
                    _timer.Elapsed += _timer_Elapsed;
                    _timer.Start();
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static bool Proceso
        {
            get
            {
                return _proceso;
            }

            set
            {
                _proceso = value;
            }
        }

        public static bool Activado
        {
            get
            {
                return _activado;
            }

            set
            {
                _activado = value;
            }
        }

        static void _timer_Elapsed(object sender, EventArgs e)
        {            
            try
            {                
                // A tick is skipped when Proceso is set, recording is deactivated, or either sync
                // is running; a skipped tick is not retried before the next minute.
                if (_proceso == false && _activado && DataProvider.Sincronizando == false && DataProvider.SincronizandoGeneral == false)
                {
                    GPSNE.RegistrarGPS();
                    _proceso = false;
                }                
            }
            catch (Exception ex)
            {                
                _proceso = false; ;
            }
        }
    }
}
#pragma warning restore 618
