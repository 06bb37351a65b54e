/*
 * Shows a modal alert whose body is an inflated layout holding a list of revision-history rows,
 * each drawn as one line of text from its ToString. Callers fill the public fields, call
 * SetParams, then call Mostrar, which builds a new dialog from the current values on every call.
 */
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>An alert with a message over a list of equipment (their revision-history rows), with the OK and Cancel buttons asked for.</summary>
    public class AlertConfirmarListado
    {
        private readonly Activity _activity;
        private string _titulo;
        /// <summary>
        /// _alto becomes the list's layout height in pixels, so a fixed value gives the same pixel
        /// height on every screen density.
        /// </summary>
        private int _icono, _layout, _idListado, _alto;

        /// <summary>
        /// SetParams overwrites this message, so a message set directly must be set after that
        /// call.
        /// </summary>
        public string txtMensaje = "";
        public bool mostrarCancelar = true;
        public bool mostrarAceptar = true;
        public List<HistoricoRevisionPlanificacion> ListadoEquipos = new List<HistoricoRevisionPlanificacion>();

        public AlertConfirmarListado(Activity pActivity) { _activity = pActivity; }

        /// <summary>pSubtitulo goes before the message; pLayout holds the list pIdListado, pAlto high.</summary>
        public void SetParams(string pSubtitulo, string pTitulo, int pIcono, int pLayout, int pIdListado, int pAlto)
        {
            txtMensaje = pSubtitulo;
            _titulo = pTitulo;
            _icono = pIcono;
            _layout = pLayout;
            _idListado = pIdListado;
            _alto = pAlto;
        }

        public void Mostrar()
        {
            AlertDialog alert = new AlertDialog.Builder(_activity).Create();
            alert.SetTitle(_titulo);
            alert.SetIcon(_icono);
            alert.SetMessage(txtMensaje);
            Android.Views.View vista = _activity.LayoutInflater.Inflate(_layout, null);
            ListView lista = vista.FindViewById<ListView>(_idListado);
            lista.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, _alto);
            lista.Adapter = new ArrayAdapter<HistoricoRevisionPlanificacion>(_activity, Android.Resource.Layout.SimpleListItem1, ListadoEquipos);
            alert.SetView(vista);
            // Both buttons only dismiss the dialog, so the caller gets no signal of which one was
            // pressed.
            if (mostrarAceptar)
                alert.SetButton("Aceptar", (s, e) => alert.Dismiss());
            if (mostrarCancelar)
                alert.SetButton2("Cancelar", (s, e) => alert.Dismiss());
            alert.Show();
        }
    }
}
