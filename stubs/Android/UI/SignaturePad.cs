// Stands in for the SignaturePad library's pad (SignaturePad.SignaturePadView), the members the app
// calls: the strokes drawn on it are its points (all strokes in one array, PointF.Empty between
// two strokes, as the library gives and loads them), IsBlank while it has none, Clear empties it,
// and GetImage draws the strokes into a PNG. The device's finger draws on it (the device command
// "sign", through Firmar): a touch handler the app hangs on the pad gets the touches first and,
// when it consumes them, nothing is drawn, as on a phone.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SignaturePad
{
    public partial class SignaturePadView : RelativeLayout
    {
        /// <summary>The pad's drawing area, in its own points (a full-width pad 200dp high on this device).</summary>
        public const int Ancho = 600, Alto = 300;

        readonly List<PointF[]> trazos = new List<PointF[]>();

        public SignaturePadView(Context context) : base(context) { Construir(context); }
        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs) { Construir(context); }

        void Construir(Context c)
        {
            Caption = new TextView(c);
            SignaturePrompt = new TextView(c);
            BackgroundImageView = new ImageView(c);
            AddView(Caption);
            AddView(SignaturePrompt);
        }

        public TextView Caption { get; private set; }
        public TextView SignaturePrompt { get; private set; }
        public ImageView BackgroundImageView { get; private set; }
        public bool EnabledPad { get; set; } = true;
        public bool SaveEnabled { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public Android.Graphics.Color DrawingCacheBackgroundColor { get; set; }
        public Android.Graphics.Color BackgroundColor { get; set; } = Android.Graphics.Color.Transparent;
        public Android.Graphics.Color StrokeColor { get; set; } = Android.Graphics.Color.Black;
        public float StrokeWidth { get; set; } = 2;

        /// <summary>The strokes drawn, for the device's screen.</summary>
        public IReadOnlyList<PointF[]> Trazos => trazos;

        public bool IsBlank => !trazos.Any(t => t.Length > 0);

        public PointF[] Points
        {
            get
            {
                if (IsBlank) return new PointF[0];
                var l = new List<PointF>();
                foreach (var t in trazos)
                {
                    if (l.Count > 0) l.Add(PointF.Empty);
                    l.AddRange(t);
                }
                return l.ToArray();
            }
        }

        public void Clear() => trazos.Clear();

        /// <summary>Replaces the strokes with those of the array: a stroke starts at its first
        /// point and runs to the next PointF.Empty.</summary>
        public void LoadPoints(PointF[] points)
        {
            if (points == null || points.Length == 0) return;
            trazos.Clear();
            int inicio = 0;
            while (inicio < points.Length)
            {
                int fin = Array.IndexOf(points, PointF.Empty, inicio + 1);
                if (fin < 0) fin = points.Length;
                trazos.Add(points.Skip(inicio).Take(fin - inicio).ToArray());
                inicio = fin + 1;
            }
        }

        /// <summary>The device's finger signs: two strokes (a flourish and an underline, placed after
        /// the strokes already there). Each stroke's touch goes first to the app's Touch handlers on
        /// the pad; the first one they consume ends the signing. Returns the strokes drawn, or -1
        /// when the app took the touch.</summary>
        public int Firmar()
        {
            int k = trazos.Count;
            var nuevos = new List<PointF[]>();
            var onda = new List<PointF>();
            for (float x = 60; x <= 540; x += 12)
                onda.Add(new PointF(x, 130 + 10 * (k % 5) + (float)(50 * Math.Sin((x + 17 * k) / 35)) * (0.6f + 0.4f * (float)Math.Cos(x / 110))));
            nuevos.Add(onda.ToArray());
            nuevos.Add(new[] { new PointF(80, 230 + 5 * (k % 5)), new PointF(300, 238 + 5 * (k % 5)), new PointF(520, 226 + 5 * (k % 5)) });

            int dibujados = 0;
            foreach (var t in nuevos)
            {
                if (Toque()) return dibujados == 0 ? -1 : dibujados;
                if (!EnabledPad) continue;
                trazos.Add(t);
                dibujados++;
            }
            return dibujados;
        }

        /// <summary>The signature as a picture: the strokes in StrokeColor on BackgroundColor, the
        /// whole pad or (shouldCrop) just the signature with a margin.</summary>
        public Android.Graphics.Bitmap GetImage(bool shouldCrop, bool keepAspectRatio)
        {
            float grosor = Math.Max(1, StrokeWidth);
            var todos = trazos.SelectMany(t => t).ToList();
            int x0 = 0, y0 = 0, ancho = Ancho, alto = Alto;
            if (shouldCrop && todos.Count > 0)
            {
                int m = (int)Math.Ceiling(grosor) + 2;
                x0 = Math.Max(0, (int)todos.Min(p => p.X) - m);
                y0 = Math.Max(0, (int)todos.Min(p => p.Y) - m);
                ancho = Math.Max(1, (int)Math.Ceiling(todos.Max(p => p.X)) + m - x0);
                alto = Math.Max(1, (int)Math.Ceiling(todos.Max(p => p.Y)) + m - y0);
            }
            var rgba = new byte[ancho * alto * 4];
            int fondo = BackgroundColor, tinta = StrokeColor;
            for (int i = 0; i < ancho * alto; i++) Pixel(rgba, i, fondo);

            int r = (int)(grosor / 2);
            void Punto(float px, float py)
            {
                int cx = (int)Math.Round(px) - x0, cy = (int)Math.Round(py) - y0;
                for (int y = cy - r; y <= cy + r; y++)
                    for (int x = cx - r; x <= cx + r; x++)
                        if (x >= 0 && y >= 0 && x < ancho && y < alto) Pixel(rgba, y * ancho + x, tinta);
            }
            foreach (var t in trazos.Where(t => t.Length > 0))
            {
                Punto(t[0].X, t[0].Y);
                for (int i = 1; i < t.Length; i++)
                {
                    float dx = t[i].X - t[i - 1].X, dy = t[i].Y - t[i - 1].Y;
                    int pasos = (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)));
                    for (int p = 1; p <= pasos; p++) Punto(t[i - 1].X + dx * p / pasos, t[i - 1].Y + dy * p / pasos);
                }
            }
            byte[] png = Imagenes.Png(ancho, alto, rgba);
            return Android.Graphics.BitmapFactory.DecodeByteArray(png, 0, png.Length);
        }

        static void Pixel(byte[] rgba, int i, int argb)
        {
            rgba[i * 4] = (byte)(argb >> 16);
            rgba[i * 4 + 1] = (byte)(argb >> 8);
            rgba[i * 4 + 2] = (byte)argb;
            rgba[i * 4 + 3] = (byte)(argb >> 24);
        }
    }
}
