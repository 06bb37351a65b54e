// Stands in for the smaller platform pieces the screens call: Java.Lang boxes (Integer,
// Boolean, String, Class) and the Java.Lang.Object wrapping of plain values, Android.Graphics
// colours/typefaces/drawables, Android.Content.Res (the app's strings, colours, configuration),
// Android.Resource (the platform's own list-item layouts and ids), Android.Net.Uri, the
// connectivity service, Handler/Looper on the device's UI queue, and Android.Util.Log.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Java.Lang
{
    public partial class Object
    {
        /// <summary>A plain value handed to the platform (an item, a tag) as a Java object: an int
        /// becomes a java.lang.Integer, as the bridge boxes it on Android.</summary>
        public static Object Envolver(object valor) => valor == null ? null : valor as Object ?? (valor is int i ? new Integer(i) : new Caja(valor));
        /// <summary>The plain value behind a Java object.</summary>
        public static object Desenvolver(Object o) => o is Caja c ? c.Contenido : o is Integer i ? (object)i.IntValue() : o;

        public static implicit operator Object(string v) => Envolver(v);
        public static implicit operator Object(int v) => Envolver(v);
        public static implicit operator Object(long v) => Envolver(v);
        public static implicit operator Object(bool v) => Envolver(v);
        public static implicit operator Object(double v) => Envolver(v);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => Convert.ToInt32(Desenvolver(o));
        public static explicit operator long(Object o) => Convert.ToInt64(Desenvolver(o));
        public static explicit operator bool(Object o) => Convert.ToBoolean(Desenvolver(o));

        public virtual Class Class => new Class(GetType());
        public IntPtr Handle => IntPtr.Zero;
        public T JavaCast<T>() where T : class => this as T ?? Desenvolver(this) as T;
    }

    partial class Caja : Object
    {
        public readonly object Contenido;
        public Caja(object v) { Contenido = v; }
        public override string ToString() => Contenido?.ToString();
        public override bool Equals(object o) => o is Caja c ? Equals(Contenido, c.Contenido) : Equals(Contenido, o);
        public override int GetHashCode() => Contenido?.GetHashCode() ?? 0;
    }

    public partial class Class : Object
    {
        public Class(Type t) { Tipo = t; }
        public Type Tipo { get; }
        public string SimpleName => Tipo.Name;
        public string Name => Tipo.FullName;
        public string CanonicalName => Tipo.FullName;
        public static Class FromType(Type t) => new Class(t);
    }

    public partial class Integer : Object
    {
        readonly int valor;
        public Integer(int v) { valor = v; }
        public int IntValue() => valor;
        public static implicit operator int(Integer i) => i.valor;
        public override string ToString() => valor.ToString();
        public override bool Equals(object o) => o is Integer i ? i.valor == valor : o is int n && n == valor;
        public override int GetHashCode() => valor;
    }

    public partial class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true), False = new Boolean(false);
        readonly bool valor;
        public Boolean(bool v) { valor = v; }
        public bool BooleanValue() => valor;
        public static implicit operator Boolean(bool b) => new Boolean(b);
        public override string ToString() => valor ? "true" : "false";
    }

    public partial class String : Object, ICharSequence
    {
        readonly string valor;
        public String(string v) { valor = v ?? ""; }
        public int Length() => valor.Length;
        public char CharAt(int i) => valor[i];
        public override string ToString() => valor;
    }
}

namespace Android.Content
{
    public partial class Intent
    {
        public Intent(Context context, Java.Lang.Class type) : this(context, type.Tipo) { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32, Keyboard = 16, Locale = 4, UiMode = 512, ScreenLayout = 256 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, Locked = 14, SensorLandscape = 6, SensorPortrait = 7 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public int ScreenWidthDp { get; set; } = 800;
        public int ScreenHeightDp { get; set; } = 1280;
        public int DensityDpi { get; set; } = 240;
        public float FontScale { get; set; } = 1;
        public Java.Util.Locale Locale { get; set; }
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList();
    }

    /// <summary>The app's resources: strings from Resources/values, colours, drawables by id.</summary>
    public partial class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id)
        {
            string s = Phone.CadenaDe(id);
            if (s == null) throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return s;
        }
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => global::System.String.Format(GetString(id), formatArgs.Select(Java.Lang.Object.Desenvolver).ToArray());
        public string[] GetStringArray(int id) => Phone.Arreglo(id) ?? throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable(id);
        public Android.Graphics.Color GetColor(int id) => Phone.Color(id);
        public Android.Graphics.Color GetColor(int id, Theme theme) => Phone.Color(id);
        public float GetDimension(int id) => 0;
        public int GetIdentifier(string name, string defType, string defPackage) => Phone.IdDe("@" + defType + "/" + name);

        public partial class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();
        }
        public partial class NotFoundException : Exception { public NotFoundException(string m) : base(m) { } }
    }
}

namespace Java.Util
{
    public partial class Locale : Java.Lang.Object { }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1.5f;
        public float ScaledDensity { get; set; } = 1.5f;
        public int WidthPixels { get; set; } = 1200;
        public int HeightPixels { get; set; } = 1920;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.High;
        public float Xdpi { get; set; } = 240;
        public float Ydpi { get; set; } = 240;
    }

    public enum DisplayMetricsDensity { Low = 120, Medium = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static partial class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }

    /// <summary>The platform's log: lines go to the device's log file (stderr if none).</summary>
    public static partial class Log
    {
        static int Escribir(string nivel, string tag, string msg)
        {
            Phone.Registrar(nivel + "/" + tag + ": " + msg);
            return 0;
        }
        public static int Debug(string tag, string msg) => Escribir("D", tag, msg);
        public static int Info(string tag, string msg) => Escribir("I", tag, msg);
        public static int Warn(string tag, string msg) => Escribir("W", tag, msg);
        public static int Error(string tag, string msg) => Escribir("E", tag, msg);
        public static int Verbose(string tag, string msg) => Escribir("V", tag, msg);
        public static int Wtf(string tag, string msg) => Escribir("F", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Escribir("D", tag, string.Format(format, args));
        public static int Info(string tag, string format, params object[] args) => Escribir("I", tag, string.Format(format, args));
        public static int Error(string tag, string format, params object[] args) => Escribir("E", tag, string.Format(format, args));
        public static int Warn(string tag, string format, params object[] args) => Escribir("W", tag, string.Format(format, args));
    }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(255, r, g, b) { }
        public Color(int a, int r, int g, int b) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static implicit operator int(Color c) => c.argb;
        public static Color ParseColor(string s)
        {
            string h = s.TrimStart('#');
            if (h.Length == 6) h = "FF" + h;
            return new Color(unchecked((int)Convert.ToUInt32(h, 16)));
        }
        public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Gray => new Color(136, 136, 136);
        public static Color LightGray => new Color(204, 204, 204);
        public static Color DarkGray => new Color(68, 68, 68);
        public static Color Orange => new Color(255, 165, 0);
        public static Color Transparent => new Color(0);
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public partial class Typeface : Java.Lang.Object
    {
        public TypefaceStyle Style { get; private set; }
        public static Typeface Default { get; } = new Typeface();
        public static Typeface DefaultBold { get; } = new Typeface { Style = TypefaceStyle.Bold };
        public static Typeface Monospace { get; } = new Typeface();
        public static Typeface SansSerif { get; } = new Typeface();
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Style = style };
        public static Typeface Create(string family, TypefaceStyle style) => new Typeface { Style = style };
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface();
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear = 0, Src = 1, SrcIn = 5, SrcAtop = 9, Multiply = 13, Screen = 14 }
    }
}

namespace Android.Content.Res
{
    public partial class AssetManager : Java.Lang.Object { }

    /// <summary>Theme attributes: the theme's images are blank placeholders here.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => new Android.Graphics.Drawables.Drawable();
        public void Recycle() { }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        public Drawable() { }
        public Drawable(int resId) { Recurso = resId; }
        public int Recurso { get; }
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
        public void SetBounds(int left, int top, int right, int bottom) { }
        public int Alpha { get; set; } = 255;
        public ICallback Callback { get; set; }
        public partial interface ICallback { }
        public void SetAlpha(int alpha) => Alpha = alpha;
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Android.Graphics.Color color) { Color = color; }
        public Android.Graphics.Color Color { get; set; }
    }

    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable() { }
        public BitmapDrawable(Android.Content.Res.Resources res, Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; }
        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public partial class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
        public void SetColor(Android.Graphics.Color c) { }
        public void SetStroke(int width, Android.Graphics.Color color) { }
        public void SetCornerRadius(float radius) { }
    }
}

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        readonly string texto;
        Uri(string s) { texto = s; }
        public static Uri Parse(string s) => new Uri(s);
        public static Uri FromFile(Java.IO.File f) => new Uri("file://" + f.Path);
        public string Path => texto.StartsWith("file://") ? texto.Substring(7) : new global::System.Uri(texto, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new global::System.Uri(texto).AbsolutePath : texto;
        public string Scheme => texto.Contains(':') ? texto.Substring(0, texto.IndexOf(':')) : null;
        public override string ToString() => texto;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, MobileMms = 2, MobileSupl = 3, MobileDun = 4, MobileHipri = 5, Wimax = 6, Bluetooth = 7, Dummy = 8, Ethernet = 9 }

    /// <summary>The device is on Wi-Fi; the link itself is the loopback (see Phone.Red).</summary>
    public partial class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => GetNetworkInfo(ConnectivityType.Wifi);
        public NetworkInfo GetNetworkInfo(ConnectivityType type) => type == ConnectivityType.Wifi ? new NetworkInfo(type, Phone.WifiConectado) : type == ConnectivityType.Mobile ? new NetworkInfo(type, false) : null;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType t, bool c) { Type = t; IsConnected = c; }
        public ConnectivityType Type { get; }
        public bool IsConnected { get; }
        public bool IsConnectedOrConnecting => IsConnected;
        public bool IsAvailable => true;
        public bool IsRoaming => false;
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : "MOBILE";
    }
}

namespace Android.OS
{
    public partial interface IBinder { }

    public partial class PersistableBundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Honeycomb = 11, IceCreamSandwich = 14, JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public partial class Build
    {
        /// <summary>The device runs Android 10 (API 29).</summary>
        public partial class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    public partial class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Phone.EnHiloUI ? MainLooper : null;
        public static void Prepare() { }
    }

    /// <summary>Posts work to the device's UI queue.</summary>
    public partial class Handler : Java.Lang.Object
    {
        readonly Action<Message> alMensaje;
        public Handler() { }
        public Handler(Looper looper) { }
        public Handler(Action<Message> handler) { alMensaje = handler; }
        public Handler(Looper looper, Action<Message> handler) { alMensaje = handler; }
        public bool Post(Action action) { Phone.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Phone.PostDelayed(action, delayMillis); return true; }
        public bool SendEmptyMessage(int what) => SendMessage(new Message { What = what });
        public bool SendMessage(Message msg) { Phone.Post(() => HandleMessage(msg)); return true; }
        public virtual void HandleMessage(Message msg) => alMensaje?.Invoke(msg);
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
        public Message ObtainMessage() => new Message();
    }

    public partial class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }
}

namespace Android
{
    /// <summary>The platform's own resources the app names (list-item layouts and their ids).</summary>
    public partial class Resource
    {
        public partial class Layout
        {
            public const int SimpleListItem1 = 17367043, SimpleListItem2 = 17367044, SimpleListItemChecked = 17367045,
                SimpleListItemSingleChoice = 17367055, SimpleListItemMultipleChoice = 17367056,
                SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049, SimpleDropDownItem1Line = 17367050,
                SimpleSelectableListItem = 17367061;

            /// <summary>The view of one of these layouts, or null for the app's own.</summary>
            internal static View Construir(int id, Context c)
            {
                switch (id)
                {
                    case SimpleListItem1: case SimpleSpinnerItem: case SimpleSpinnerDropDownItem: case SimpleDropDownItem1Line: case SimpleSelectableListItem:
                        return new TextView(c) { Id = Id.Text1 };
                    case SimpleListItemChecked: case SimpleListItemSingleChoice: case SimpleListItemMultipleChoice:
                        return new CheckedTextView(c) { Id = Id.Text1 };
                    case SimpleListItem2:
                        var l = new LinearLayout(c);
                        l.AddView(new TextView(c) { Id = Id.Text1 });
                        l.AddView(new TextView(c) { Id = Id.Text2 });
                        return l;
                }
                return null;
            }
        }

        public partial class Id
        {
            public const int Text1 = 16908308, Text2 = 16908309, List = 16908298, Empty = 16908292, Content = 16908290, Home = 16908332, Icon = 16908294, Title = 16908310;
        }

        public partial class Drawable
        {
            public const int IcDialogAlert = 17301543, IcDialogInfo = 17301659, IcMenuAdd = 17301555, IcMenuDelete = 17301564, IcDialogDialer = 17301544;
        }

        public partial class Style
        {
            public const int ThemeHoloLight = 16973934, ThemeHoloLightDialog = 16973935, ThemeDeviceDefaultLight = 16974123;
        }
    }
}

namespace Android.StandIn
{
    public static partial class Phone
    {
        /// <summary>Wi-Fi is on unless the device turns it off (the command "wifi off").</summary>
        public static bool WifiConectado = true;

        static readonly object registro = new object();
        /// <summary>The device's log file (Android.Util.Log, stand-in notes); null: standard error.</summary>
        public static string LogArchivo;
        public static void Registrar(string linea)
        {
            lock (registro)
            {
                if (LogArchivo != null) System.IO.File.AppendAllText(LogArchivo, DateTime.Now.ToString("HH:mm:ss.fff ") + linea + "\n");
                else Console.Error.WriteLine(linea);
            }
        }

        public static Java.Lang.Object Servicio(string nombre, Context c)
        {
            switch (nombre)
            {
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.LayoutInflaterService: return LayoutInflater.From(c);
                case Context.PowerService: return new Android.OS.PowerManager();
                case Context.WindowService: return new Android.Views.WindowManager();
                case Context.LocationService: return new Android.Locations.LocationManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public static string NombreRecurso(string clase, int id)
        {
            CargarRecursos();
            if (recursos.TryGetValue(clase, out var d))
                foreach (var kv in d) if (kv.Value == id) return kv.Key;
            return null;
        }

        public static Android.Graphics.Color Color(int id)
        {
            string n = NombreRecurso("color", id);
            string v = n == null ? null : Valor("color", n);
            if (v == null) throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            return Android.Graphics.Color.ParseColor(v);
        }

        public static string[] Arreglo(int id)
        {
            string n = NombreRecurso("array", id);
            if (n == null || ResourcesDir == null) return null;
            string dir = System.IO.Path.Combine(ResourcesDir, "values");
            if (!System.IO.Directory.Exists(dir)) return null;
            foreach (string f in System.IO.Directory.GetFiles(dir, "*.xml"))
                foreach (var e in System.Xml.Linq.XDocument.Load(f).Root.Elements())
                    if (e.Name.LocalName.EndsWith("array") && (string)e.Attribute("name") == n)
                        return e.Elements("item").Select(i => Texto(i.Value)).ToArray();
            return null;
        }

        /// <summary>A value of values/*.xml (e.g. a colour) by its element and name.</summary>
        static string Valor(string elemento, string nombre)
        {
            string dir = ResourcesDir == null ? null : System.IO.Path.Combine(ResourcesDir, "values");
            if (dir == null || !System.IO.Directory.Exists(dir)) return null;
            foreach (string f in System.IO.Directory.GetFiles(dir, "*.xml"))
                foreach (var e in System.Xml.Linq.XDocument.Load(f).Root.Elements(elemento))
                    if ((string)e.Attribute("name") == nombre)
                        return e.Value.StartsWith("@" + elemento + "/") ? Valor(elemento, e.Value.Substring(elemento.Length + 2)) : e.Value.Trim();
            return null;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public partial class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }

}

namespace Android.Provider
{
    public partial class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Graphics
{
    public partial class Bitmap
    {
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
    }
}
