// Stands in for the smaller platform pieces the screens call: Java.Lang's boxes (Integer,
// Boolean, String, the box of any other plain value) and Class (a .NET type; asking it for a field
// finds none), Android.Graphics colours/typefaces/drawables/paints, Android.Content.Res (the app's
// strings, colours, configuration), Android.Resource (the platform's own list-item layouts and
// ids), Android.Net.Uri, the connectivity service, the input method manager and Handler/Looper on
// the device's UI queue.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Java.Lang
{
    partial class Caja : Object
    {
        public readonly object Contenido;
        public Caja(object v) { Contenido = v; }
        public override string ToString() => Contenido?.ToString();
        public override bool Equals(object o) => o is Caja ? Equals(Contenido, ((Caja)o).Contenido) : Equals(Contenido, o);
        public override int GetHashCode() => Contenido?.GetHashCode() ?? 0;
    }

    public partial class Class : Object
    {
        public Class(Type t) { Tipo = t; }
        public Type Tipo { get; }
        public string SimpleName => Tipo.Name;
        public string Name => Tipo.FullName;

        public Class Superclass => Tipo.BaseType == null ? null : new Class(Tipo.BaseType);
        /// <summary>
        /// Always throws NoSuchFieldException, whatever the name, unlike Java's getDeclaredField,
        /// which returns the field when the class declares one with that name.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);
    }

    public partial class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }

    public partial class Integer : Object
    {
        readonly int valor;
        public Integer(int v) { valor = v; }
        public int IntValue() => valor;
        public static implicit operator int(Integer i) => i.valor;
        public override string ToString() => valor.ToString();
        public override bool Equals(object o) => o is Integer ? ((Integer)o).valor == valor : o is int && (int)o == valor;
        public override int GetHashCode() => valor;
    }

    public partial class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        readonly bool valor;
        public Boolean(bool v) { valor = v; }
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

namespace Java.Lang.Reflect
{
    public partial class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        /// <summary>
        /// Does nothing in this stub, so the object's field keeps its value, unlike Java's
        /// Field.set, which writes the value into it.
        /// </summary>
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum ScreenOrientation { Unspecified = -1, Locked = 14 }
    public enum Permission { }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the colour and returns a list whose DefaultColor is 0, unlike Android, where the
        /// default colour is the colour passed in.
        /// </summary>
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList();

        public ColorStateList() { }
        public ColorStateList(int[][] states, int[] colors) { DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0; }
        public int DefaultColor { get; private set; }
    }

    /// <summary>The app's resources: strings from Resources/values, colours, drawables by id.</summary>
    public partial class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id)
        {
            string s = Phone.CadenaDe(id);
            if (s == null) throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return s;
        }
        /// <summary>
        /// Returns a blank drawable for any id, unlike Android, which throws
        /// Resources.NotFoundException for an id that names no drawable.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();
        public int GetIdentifier(string name, string defType, string defPackage) => Phone.IdDe("@" + defType + "/" + name);
        /// <summary>The name the app's layout XML gives an id.</summary>
        public string GetResourceEntryName(int resid) => Phone.NombreId(resid);

        public partial class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();
        }
        public partial class NotFoundException : Exception { public NotFoundException(string m) : base(m) { } }
    }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1.5f;
        public int WidthPixels { get; set; } = 1200;
        public int HeightPixels { get; set; } = 1920;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.High;
    }

    public enum DisplayMetricsDensity { High = 240 }

    public enum ComplexUnitType { Dip = 1, Sp = 2 }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(255, r, g, b) { }
        public Color(int a, int r, int g, int b) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public static implicit operator int(Color c) => c.argb;
        public static Color ParseColor(string s)
        {
            string h = s.TrimStart('#');
            if (h.Length == 6) h = "FF" + h;
            // Only hex forms are read here, so a colour name such as "red" fails in
            // Convert.ToUInt32, unlike Android's parseColor, which accepts a set of colour names.
            return new Color(unchecked((int)Convert.ToUInt32(h, 16)));
        }
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color LightGray => new Color(204, 204, 204);
        public static Color DarkGray => new Color(68, 68, 68);
        public static Color Transparent => new Color(0);
        public static Color DarkGreen => new Color(0, 100, 0);
        public static Color RoyalBlue => new Color(65, 105, 225);
        public static Color Aqua => new Color(0, 255, 255);
        public static Color AntiqueWhite => new Color(250, 235, 215);
        public static Color Gold => new Color(255, 215, 0);
        public static Color Salmon => new Color(250, 128, 114);
        public static Color ForestGreen => new Color(34, 139, 34);
        public static Color IndianRed => new Color(205, 92, 92);
        public static Color DarkOrange => new Color(255, 140, 0);
        public static Color Cornsilk => new Color(255, 248, 220);
        public static Color LightBlue => new Color(173, 216, 230);
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public partial class Typeface : Java.Lang.Object
    {
        public static Typeface SansSerif { get; } = new Typeface();
    }

    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Multiply = 13 }
    }

    public partial class Paint : Java.Lang.Object
    {
    }

    public partial class ColorFilter : Java.Lang.Object { }
}

namespace Android.Content.Res
{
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
        public ICallback Callback { get; set; }
        public partial interface ICallback { }
    }

    public partial class BitmapDrawable : Drawable
    {
        public Android.Graphics.Bitmap Bitmap { get; }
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
        public override string ToString() => texto;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, MobileMms = 2, MobileSupl = 3, MobileDun = 4, MobileHipri = 5 }

    /// <summary>The device is on Wi-Fi; the link itself is the loopback (see Phone.Red).</summary>
    public partial class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo GetNetworkInfo(ConnectivityType type) => type == ConnectivityType.Wifi ? new NetworkInfo(Phone.WifiConectado) : type == ConnectivityType.Mobile ? new NetworkInfo(false) : null;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool c) { IsConnected = c; }
        public bool IsConnected { get; }
        public bool IsRoaming => false;
    }
}

namespace Android.OS
{
    public partial interface IBinder { }

    public partial class PersistableBundle : Java.Lang.Object { }

    public partial class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts work to the device's UI queue.</summary>
    public partial class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored, and every post goes to the device's UI queue, unlike Android,
        /// where work runs on the given looper's thread.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { Phone.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Phone.PostDelayed(action, delayMillis); return true; }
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
            public const int Text1 = 16908308, Text2 = 16908309;
        }

        public partial class Drawable
        {
            public const int IcDialogAlert = 17301543, IcDialogInfo = 17301659, IcMenuCompose = 17301577, IcMenuAgenda = 17301556;
        }

        public partial class Attribute
        {
            public const int CheckMark = 16843016, StateEnabled = 16842910, StateChecked = 16842912, StatePressed = 16842919;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    public partial class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing and always returns true; no keyboard is shown or hidden in this stub.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }

}
