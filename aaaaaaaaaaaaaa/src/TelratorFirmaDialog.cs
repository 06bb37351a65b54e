/*
 * Captures a signature in a dialog and returns it through an event. GuardarFirmaEventArgs carries
 * the PNG bytes and the pad's points, and both are null when the pad is left blank.
 * TelratorFirmaDialog sets its layout in the constructor. Show then fills the title, finds the
 * pad, restores the earlier points and attaches the button handlers before it displays the dialog.
 */
using System;
using System.Drawing;
using System.IO;
using Android.Content;
using Android.Views;
using Android.Widget;
using SignaturePad;

namespace aaaaaaaaaaaaaa
{
    public class GuardarFirmaEventArgs : EventArgs
    {
        public GuardarFirmaEventArgs(byte[] pFirma, PointF[] pPoints)
        {
            Firma = pFirma;
            Points = pPoints;
        }

        public byte[] Firma { get; }
        public PointF[] Points { get; }
    }

    /// <summary>
    /// Signature dialog over layoutdialogfirma, or the layout its caller sets: the pad starts with the
    /// previous points; accept (imgAcoptarFirma) hands the image and the points to GuardarFirmaEvent
    /// and closes, clear (imgLimpiarFirma) empties the pad.
    /// </summary>
    public class TelratorFirmaDialog : TelratorDialog
    {
        private readonly PointF[] oPoints;
        private readonly byte[] oFirma;
        public string TituloFirma = "";
        public event EventHandler<GuardarFirmaEventArgs> GuardarFirmaEvent;

        public TelratorFirmaDialog(Context context, PointF[] pPoints, byte[] pFirma) : base(context)
        {
            oPoints = pPoints;
            oFirma = pFirma;
            SetContentView(Resource.Layout.layoutdialogfirma);
        }

        public override void Show()
        {
            var txtTitulo = (TextView)FindViewById(Resource.Id.txtTitulo);
            if (txtTitulo != null)
                txtTitulo.Text = TituloFirma;
            // The pad is found by searching the whole view tree from the accept button's root
            // view. It can therefore sit anywhere in whichever layout is set, provided that layout
            // contains imgAcoptarFirma.
            var oPad = BuscarPad(FindViewById(Resource.Id.imgAcoptarFirma).RootView);
            if (oPoints != null)
                oPad.LoadPoints(oPoints);

            FindViewById(Resource.Id.imgLimpiarFirma).Click += (s, e) => oPad.Clear();
            FindViewById(Resource.Id.imgAcoptarFirma).Click += (s, e) =>
            {
                byte[] firma = null;
                // A blank pad produces no image, and the points passed on are then null as well. A
                // receiver gets either both values or neither.
                if (!oPad.IsBlank)
                {
                    using (var ms = new MemoryStream())
                    {
                        oPad.GetImage(true, true).Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, ms);
                        firma = ms.ToArray();
                    }
                }
                GuardarFirmaEvent?.Invoke(this, new GuardarFirmaEventArgs(firma, oPad.IsBlank ? null : oPad.Points));
                Dismiss();
            };
            base.Show();
        }

        /// <summary>
        /// Searches depth-first in child order. It returns the view itself if it is a
        /// SignaturePadView, otherwise the first one found among its descendants, or null when the
        /// tree holds none.
        /// </summary>
        private static SignaturePadView BuscarPad(View v)
        {
            var pad = v as SignaturePadView;
            if (pad != null)
                return pad;
            var grupo = v as ViewGroup;
            for (int i = 0; grupo != null && i < grupo.ChildCount; i++)
            {
                var encontrado = BuscarPad(grupo.GetChildAt(i));
                if (encontrado != null)
                    return encontrado;
            }
            return null;
        }
    }
}
