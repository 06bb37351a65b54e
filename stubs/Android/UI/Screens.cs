// Stands in for the platform members the app's lists, forms and pickers call, as partial parts of
// their types: the view tree's observer, context menu headers, key events, named colours and
// bitmap decoding, text colours, input filters and key listeners, expandable-list selection and
// positions, the app's files and cache folders, the chooser, media-store and package-manager
// queries (the other apps are in Aplicaciones.cs), the process (KillProcess closes the app on the
// device), foreground services, Java.Lang's class lookup, the push token and the PDF viewer's loading.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    /// <summary>Layout passes: the device has none to report (nothing is laid out).</summary>
    public partial class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }

    public partial interface IViewParent { IViewParent Parent { get; } }

    public partial class ViewGroup
    {
        public void RemoveViews(int start, int count) { foreach (var v in Hijos.Skip(start).Take(count).ToList()) RemoveView(v); }
    }

    public partial interface IContextMenu
    {
        IContextMenu SetHeaderIcon(int iconRes);
    }

    public partial class Menu
    {
        public IContextMenu SetHeaderIcon(int iconRes) => this;
    }

    public partial class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    [Flags]
    public enum KeyEventFlags { SoftKeyboard = 2, KeepTouchMode = 4 }
    [Flags]
    public enum MetaKeyStates { }

    public partial class KeyEvent
    {
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState, int deviceId, int scancode, KeyEventFlags flags)
            : this(action, code) { }
    }

    public enum ScrollbarStyles { OutsideOverlay = 33554432 }
}

namespace Android.Webkit
{
    public partial class WebView
    {
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
    }
}

namespace Android.Graphics
{
    public partial class Paint : Java.Lang.Object
    {
    }

    public partial class ColorFilter : Java.Lang.Object { }

    public partial struct Color
    {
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
    }

    public static partial class BitmapFactory
    {
        /// <summary>The app's images are blank placeholders here: an empty bitmap.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap { Datos = new byte[0] };
        public static Bitmap DecodeStream(System.IO.Stream stream)
        {
            var ms = new System.IO.MemoryStream();
            stream.CopyTo(ms);
            byte[] d = ms.ToArray();
            return DecodeByteArray(d, 0, d.Length);
        }
    }
}

namespace Android.Widget
{
    public partial class ImageView
    {
        public void SetColorFilter(Android.Graphics.ColorFilter cf) { }
    }

    public partial class TextView
    {
        public Android.Content.Res.ColorStateList TextColors => Android.Content.Res.ColorStateList.ValueOf(CurrentTextColor);
        public void SetCompoundDrawables(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom) { }
        public bool DispatchKeyEvent(KeyEvent e)
        {
            if (OirTecla(e)) return true;
            if (e.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter) return AccionTeclado(ImeAction.Done);
            return false;
        }
    }

    public partial class TableLayout
    {
        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
        }
    }

    public partial class ExpandableListView
    {
        public void SetSelectedGroup(int groupPosition) { }
        public bool SetSelectedChild(int groupPosition, int childPosition, bool shouldExpandGroup)
        {
            if (shouldExpandGroup) ExpandGroup(groupPosition);
            return true;
        }

        /// <summary>The row of a packed position among the visible rows (groups and their open children).</summary>
        public int GetFlatListPosition(long packedPosition)
        {
            int g = (int)(packedPosition >> 32), c = (int)(packedPosition & 0xFFFFFFFF);
            var a = ExpandableListAdapter;
            if (a == null) return -1;
            int fila = 0;
            for (int i = 0; i < g && i < a.GroupCount; i++) fila += 1 + (IsGroupExpanded(i) ? a.GetChildrenCount(i) : 0);
            return c == -1 ? fila : fila + 1 + c;
        }
    }
}

namespace Android.Text
{
    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { }
    }
}

namespace Android.Text.Method
{
    public partial class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener();
    }
}

namespace Android.Content
{
    public partial class Context
    {
        public const string DownloadService = "download";
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.DataDir, "files"));
        public virtual Java.IO.File CacheDir => new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.DataDir, "cache"));
    }

    public partial class Intent
    {
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { Elegido = target };
        internal Intent Elegido;
    }

    public partial class ContentResolver
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }

    public partial class ResolveInfo : Java.Lang.Object { }

    public partial class PackageManager
    {
        /// <summary>The device's other apps (camera, gallery, barcode scanner) answer the intents they take.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Phone.HayAppPara(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }
}

namespace Android.Provider
{
    public static partial class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.OS
{
    public static partial class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>The app's process ends: its activities go without callbacks.</summary>
        public static void KillProcess(int pid) => Phone.Matar();
    }

    public partial class Environment
    {
        public static string DirectoryDownloads = "Download";
    }
}

namespace Android.App
{
    [Flags]
    public enum ActionBarDisplayOptions { ShowCustom = 16 }

    public partial class ActionBar
    {
        public void SetDisplayUseLogoEnabled(bool v) { }
        public void SetDisplayOptions(ActionBarDisplayOptions options, ActionBarDisplayOptions mask) { }
    }

    public enum StopForegroundFlags { Remove = 1 }

    public partial class Service
    {
        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
        public void StopForeground(StopForegroundFlags flags) { }
    }

    public partial class Notification : Java.Lang.Object { }

    public partial class AlertDialog
    {
        public void SetButton(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Positive, text, (s, e) => listener?.OnClick(this, e.Which));
        public void SetButton2(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Negative, text, (s, e) => listener?.OnClick(this, e.Which));
    }

    public partial class DatePickerDialog : IDialogInterfaceOnClickListener
    {
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == (int)DialogButtonType.Positive) alFijar?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
        }
    }
}

namespace Android.Content.Res
{
    public partial class ColorStateList
    {
        public ColorStateList() { }
        public ColorStateList(int[][] states, int[] colors) { DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0; }
        public int DefaultColor { get; private set; }
    }
}

namespace Java.Lang
{
    public partial class Class
    {
        public Class Superclass => Tipo.BaseType == null ? null : new Class(Tipo.BaseType);
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);
    }

    public partial class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) { }
    }
}

namespace Firebase.Iid
{
    /// <summary>The push token: this device's (Android.StandIn.Phone.TokenMensajeria).</summary>
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token => Phone.TokenMensajeria;
    }
}

namespace Com.Github.Barteksc.Pdfviewer
{
    public partial class PDFView
    {
        public Configurator FromBytes(byte[] bytes) => new Configurator();

        public partial class Configurator : Java.Lang.Object
        {
            internal Configurator() { }
            public Configurator DefaultPage(int page) => this;
            public Configurator EnableAnnotationRendering(bool enable) => this;
            public Configurator Spacing(int spacing) => this;
            public void Load() { }
        }
    }
}
