/*
 * Defines several EventArgs types that carry an object, a field name or a generic list to event
 * handlers. It also has a Monitor that turns an integer state into an event, a static SincroTimer,
 * and two Android input filters. SincroTimer keeps its state in static fields shared by every
 * caller; TStart must run before its timers tick. The Proceso flag that WaitProcess polls is
 * cleared by the main timer, by a five-second wait counter, or by turning Activado off. The
 * filters reject edits by returning an empty string and accept them by returning null.
 */
using System;
using System.Linq;
using Android.Runtime;
using Android.Text;
using System.Timers;
using System.Collections.Generic;
using Entidades;
using Negocio;
using Datos;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views.InputMethods;
using Android.Views;

namespace aaaaaaaaaaaaaa
{
    public class ListadoEventArgs : EventArgs
    {
        private Object _o;

        public ListadoEventArgs(Object o)
        {
            _o = o;
        }

        public Object Parameter
        {
            get { return _o; }
        }
    }

    public class SetFieldValueEventArgs : EventArgs
    {
        private Object _o;
        private String _field;
        /// <summary>
        /// Starts as an empty string, so a handler that never sets it leaves "" rather than null
        /// for the code that raised the event.
        /// </summary>
        private Object _current_value = "";

        public SetFieldValueEventArgs(Object o, String pField)
        {
            _o = o;
            _field = pField;
        }

        public Object Parameter
        {
            get { return _o; }
        }

        public String Field
        {
            get { return _field; }
        }

        /// <summary>
        /// This is the only writable member, so a handler can hand a value back through the same
        /// instance it received.
        /// </summary>
        public Object CurrentValue
        {
            get { return _current_value; }
            set { _current_value = value; }
        }

    }

    public class FieldClickEventArgs : EventArgs
    {
        private Object _objeto;
        private String _campo="";

        public FieldClickEventArgs(String campo, Object o)
        {
            this._campo = campo;
            this._objeto = o;
        }

        public String Field
        {
            get { return _campo; }
        }

        public Object Objeto
        {
            get { return _objeto; }
        }
    }

    public class EquiposSeleccionadosClickEventArgs<T> : EventArgs
    {
        private List<T> _equipos_seleccionados;

        public EquiposSeleccionadosClickEventArgs(List<T> pSelecionados)
        {
            // Stores the list reference given, so changes the caller makes later to that list show
            // through this property.
            _equipos_seleccionados = pSelecionados;
        }

        public List<T> EquiposSeleccionados
        {
            get { return _equipos_seleccionados; }
        }

    }

    public class StateEventArgs : EventArgs
    {
        private Object _o;

        public StateEventArgs(Object o)
        {
            _o = o;
        }

        public Object Parameter
        {
            get { return _o; }
        }
    }

    public class Monitor
    {
        public delegate void StateEventHandler(object sender, EventArgs e);
        public event StateEventHandler StateEvent;

        /// <summary>
        /// The int is boxed into StateEventArgs.Parameter. The sender is always null, and the
        /// ?.Invoke makes the call do nothing when no handler is attached.
        /// </summary>
        public void ChangeState(int state)
        {
            StateEventArgs chEvt = new StateEventArgs(state);
            StateEvent?.Invoke(null, chEvt);
        }
    }

    public static class SincroTimer
    {
        private static bool _activado = true;
        public static int tCount = 0;
        /// <summary>
        /// Milliseconds; multiplied by intMinSincro in TStart, 60000 * 5 gives a 300000 ms
        /// (five-minute) period for the main timer.
        /// </summary>
        public static int intInterval = 60000;
        public static int intMinSincro = 5;
        public static Activity _activity = null;
        public static View _layout = null;
        private static System.Timers.Timer _timer;
        private static System.Timers.Timer _timer_espera;
        private static bool _proceso = false;
        /// <summary>
        /// Raised by 5000 on every tick of the wait timer and read by WaitProcess; only WaitProcess
        /// sets it back to zero.
        /// </summary>
        private static int intTiempoEspera = 0;
        private static readonly object LOCKTimer = new Object();

        public delegate void SincroEventHandler();
        public static event SincroEventHandler EndSincroEvent;

        public delegate void ConexionEventHandler(int estado);
        public static event ConexionEventHandler ConexionSincroEvent;

        /// <summary>
        /// Each timer is built and its Elapsed handler attached only when the field is still null.
        /// Repeated calls therefore add no duplicate handlers; they just replace the activity and
        /// view and re-enable both timers.
        /// </summary>
        public static void TStart(Activity pActivity, View pActionBar)
        {
            _activity = pActivity;
            _layout = pActionBar;
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(intInterval * intMinSincro);
                _timer.Elapsed += _timer_Elapsed; ;
            }
            if (_timer_espera == null)
            {
                _timer_espera = new System.Timers.Timer(5000);
                _timer_espera.Elapsed += _timer_espera_elapsed; ;
            }
            _activado = true;
            _timer.Enabled = true;
            _timer_espera.Enabled = true;
        }

        public static bool Proceso
        {
            get { return _proceso; }
            // Mirrors the flag into Global so code reading Global.SincroTimer_Proceso sees the
            // same value.
            set
            {
                _proceso = value;
                Global.SincroTimer_Proceso = value;
            }
        }

        public static bool Activado
        {
            get { return _activado; }
            set
            {
                _activado = value;
                // Turning the timer off also drops any pending process flag, so a WaitProcess loop
                // in progress ends at its next check.
                if (!_activado)
                {
                    _proceso = false;
                    Global.SincroTimer_Proceso = false;
                }
                Global.SincroTimer_Activado = value;
            }
        }

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms, until _proceso is false. Once the wait
        /// counter passes 5000, which takes two wait-timer ticks, the flag is forced false and the
        /// counter reset. Because the counter is also advanced while nobody waits, a call made
        /// after two ticks since the last reset ends at its first check.
        /// </summary>
        public static void WaitProcess()
        {
            while (_proceso == true)
            {
                if (intTiempoEspera > 5000)
                {
                    _proceso = false;
                    intTiempoEspera = 0;
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        private static void _timer_espera_elapsed(object sender, EventArgs e)
        {
            try
            {
                intTiempoEspera += 5000;
            }
            catch (Exception)
            {
                _proceso = false;
            }
        }

        /// <summary>
        /// Each main-timer tick ends by clearing _proceso, so a process flag never outlives one
        /// five-minute period.
        /// </summary>
        private static void _timer_Elapsed(object sender, EventArgs e)
        {
            try
            {
            }
            finally
            {
                _proceso = false;
            }
        }

        /// <summary>
        /// Sets DataProvider.Sincronizando and saves local changes before requesting a partial sync
        /// of the eleven named entities. Any exception yields false. The finally block clears
        /// Sincronizando on both the success and failure paths.
        /// </summary>
        private static bool SincronizarGeneral()
        {
            try
            {
                String texto = ""; String mensaje = "";
                DataProvider.Sincronizando = true;
                Global.GuardarCambiosLocalesGeneralDirecto(true);
                List<string> sincro = new List<string>();
                sincro.Add("Centro");
                sincro.Add("Zona");
                sincro.Add("Cliente");
                sincro.Add("TipoEquipamiento");
                sincro.Add("ConfTipoEq");
                sincro.Add("ConfValor");
                sincro.Add("AtributoRevision");
                sincro.Add("ProgramacionCentro");
                sincro.Add("ZonaDetalleRevision");
                sincro.Add("ZonaDetalleAnomalia");
                sincro.Add("RevisionesPlanificadasTecnico");
                DataProvider.SincronizarParcial(ref texto, ref mensaje, DataProvider.GetUser(), DataProvider.GetPass(), sincro, true, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                DataProvider.Sincronizando = false;
            }
        }
    }

    public class DecimalDigitsInputFilter : Java.Lang.Object, Android.Text.IInputFilter
    {
        readonly int DecimalDigits;

        /// <summary>
        /// Android replaces dest[dstart..dend) with source[start..end); returning null keeps source
        /// as typed, and returning an empty string discards it.
        /// </summary>
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // The first '.' or ',' in the current text counts as the decimal separator; when none
            // is found, every edit is accepted.
            int dotPosition = -1;
            int len = dest.Length();
            for (int i = 0; i < len; i++)
            {
                char c = dest.CharAt(i);
                if (c == '.' || c == ',')
                {
                    dotPosition = i;
                    break;
                }
            }

            if (dotPosition >= 0)
            {
                // protects against many dots
                if (source.Equals(new Java.Lang.String(".")) || source.Equals(new Java.Lang.String(",")))
                {
                    return new Java.Lang.String("");
                }

                // If the cursor position is before the decimal point
                if (dend <= dotPosition)
                {
                    return null;
                }

                // Example with DecimalDigits = 2: in "3.1", len 3 minus dotPosition 1 gives 2, not
                // above 2, so a digit is allowed and "3.12" results. In "3.12", 4 - 1 = 3 exceeds
                // 2, so the next digit after the dot is dropped.
                if (len - dotPosition > DecimalDigits)
                {
                    return new Java.Lang.String("");
                }
            }

            return null;
        }

        public DecimalDigitsInputFilter(int decimalDigits)
        {
            DecimalDigits = decimalDigits;
        }
    }

    public class TextInputFilter : Java.Lang.Object, IInputFilter
    {
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, Android.Text.ISpanned dest, int dstart, int dend)
        {
            // An empty source is a deletion and is always let through. Otherwise the whole
            // inserted chunk is dropped if any one character fails Global.IsValidChar; no valid
            // characters are kept from it.
            return source.ToString() == string.Empty || source.ToString().All(Global.IsValidChar) ? null : new Java.Lang.String(string.Empty);
        }
    }
}
