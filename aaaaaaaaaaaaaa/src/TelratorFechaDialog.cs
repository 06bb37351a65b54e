using System;
using Android.Content;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    public class GuardarFechaEventArgs : EventArgs
    {
        public GuardarFechaEventArgs(DateTime pFechaHora)
        {
            FechaHora = pFechaHora;
        }

        public DateTime FechaHora { get; }
    }

    /// <summary>
    /// Date picker dialog (layout fecha_dialog, a subclass gives its own): starts on the given date; accept writes the date into
    /// the given text view and hands it to GuardarFechaEvent.
    /// </summary>
    public class TelratorFechaDialog : TelratorDialog
    {
        protected DateTime dtFecha;
        protected readonly TextView txtDestino;
        public event EventHandler<GuardarFechaEventArgs> GuardarFechaEvent;

        public TelratorFechaDialog(Context context, ref DateTime pFecha, TextView pTexto, DateTime pFechaInicial) : this(context, pTexto, pFechaInicial, Resource.Layout.fecha_dialog)
        {
        }

        protected TelratorFechaDialog(Context context, TextView pTexto, DateTime pFechaInicial, int pLayout) : base(context)
        {
            dtFecha = pFechaInicial;
            txtDestino = pTexto;
            SetContentView(pLayout);
        }

        public override void Show()
        {
            var oFecha = (DatePicker)FindViewById(Resource.Id.edValorFecha);
            if (oFecha != null)
                oFecha.DateTime = dtFecha;
            FindViewById(Resource.Id.btnCancelaFecha).Click += (s, e) => Dismiss();
            FindViewById(Resource.Id.btnAceptaFecha).Click += (s, e) => Aceptar(LeerFecha());
            base.Show();
        }

        protected virtual DateTime LeerFecha()
        {
            var oFecha = (DatePicker)FindViewById(Resource.Id.edValorFecha);
            return oFecha == null ? dtFecha : oFecha.DateTime.Date.Add(dtFecha.TimeOfDay);
        }

        private void Aceptar(DateTime pFecha)
        {
            dtFecha = pFecha;
            txtDestino.Text = Texto(pFecha);
            GuardarFechaEvent?.Invoke(this, new GuardarFechaEventArgs(pFecha));
            Dismiss();
        }

        protected virtual string Texto(DateTime pFecha)
        {
            return Entidades.DateTimeExtensions.ToShortDateString2(pFecha);
        }
    }

    /// <summary>
    /// Time picker (layout fecha_hora_dialog: the time on the date it is given, today when none) that rounds the minutes
    /// to Step; accept writes the time into the text view and hands the date and time to GuardarFechaEvent.
    /// </summary>
    public class TelratorFechaHoraDialog : TelratorFechaDialog
    {
        public int Step = 1;
        private readonly bool bSoloHora;

        public TelratorFechaHoraDialog(Context context, ref DateTime pFecha, TextView pTexto, bool pSoloHora, DateTime pFechaInicial)
            : base(context, pTexto, pFechaInicial, Resource.Layout.fecha_hora_dialog)
        {
            bSoloHora = pSoloHora;
            // An unset date (a new time entry's start or end) takes today's: the sync drops 01/01/0001.
            if (pFechaInicial == DateTime.MinValue)
                dtFecha = DateTime.Today;
        }

        public override void Show()
        {
            var oHora = (TimePicker)FindViewById(Resource.Id.timepicker);
            oHora.Hour = dtFecha.Hour;
            oHora.Minute = dtFecha.Minute;
            base.Show();
        }

        protected override DateTime LeerFecha()
        {
            var oHora = (TimePicker)FindViewById(Resource.Id.timepicker);
            int paso = Step > 0 ? Step : 1;
            return base.LeerFecha().Date.AddHours(oHora.Hour).AddMinutes(oHora.Minute / paso * paso);
        }

        protected override string Texto(DateTime pFecha)
        {
            return bSoloHora ? pFecha.ToString("HH:mm") : base.Texto(pFecha) + " " + pFecha.ToString("HH:mm");
        }
    }
}
