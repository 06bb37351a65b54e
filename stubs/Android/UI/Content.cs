// Stands in for Android.Content (Context: the app's package, its resources, files and cache
// folders, system services and receivers; ContextWrapper, Intent and its flags, Bundle with
// extras, the dialog interface and its click args, shared preferences) and Android.Runtime's
// bridge attributes. Extras are kept as plain .NET values. The device stand-in sets the package
// name from the app's manifest when it starts the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.All)]
    public partial class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";

        /// <summary>
        /// Every context gives Resources.System in this stub, whereas on Android a context gives
        /// its app's resources and the system object holds only the platform's own.
        /// </summary>
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Context BaseContext => this;

        public virtual void StartActivity(Intent intent) => Phone.Iniciar(intent, -1, null);

        public virtual string GetString(int resId) => Resources.GetString(resId);

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.Servicio(name, this);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.De(name);

        /// <summary>
        /// Does nothing in this stub, so receivers added through RegisterReceiver are never called,
        /// unlike Android, which delivers the intent to matching receivers.
        /// </summary>
        public virtual void SendBroadcast(Intent intent) { }

        public Context ApplicationContext
        {
            get { return Android.App.Application.Context; }
        }

        public string PackageName { get; set; }

        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instancia;

        public virtual ContentResolver ContentResolver => ContentResolver.Instancia;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Phone.Receptores.Add((receiver, filter, this)); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Receptores.RemoveAll(r => r.Item1 == receiver);
        /// <summary>
        /// Always true in this stub; Android returns true only if a running service was stopped.
        /// </summary>
        public virtual bool StopService(Intent service) => true;

        public const string DownloadService = "download";
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.DataDir, "files"));
        public virtual Java.IO.File CacheDir => new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.DataDir, "cache"));
    }

    public partial class ContextWrapper : Context
    {
    }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, MultipleTask = 0x08000000,
        ClearTop = 0x04000000, BroughtToFront = 0x00400000, ReorderToFront = 0x00020000,
        ClearWhenTaskReset = 0x00080000, ClearTask = 0x00008000,
    }

    public partial class Intent : Java.Lang.Object
    {
        public System.Type Componente { get; private set; }
        public string Action { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public const string ActionView = "android.intent.action.VIEW", ActionGetContent = "android.intent.action.GET_CONTENT";
        public Intent() { }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(string action) { Action = action; }
        public Intent(Context context, System.Type type) { Componente = type; }
        /// <summary>
        /// Copies only the component, action, flags and extras; Android's copy constructor also
        /// copies the data, type and package.
        /// </summary>
        public Intent(Intent o) { Componente = o.Componente; Action = o.Action; Flags = o.Flags; foreach (var kv in o.extras) extras[kv.Key] = kv.Value; }
        public Intent(Context context, Java.Lang.Class type) : this(context, type.Tipo) { }

        public Android.OS.Bundle Extras => extras.Count == 0 ? null : new Android.OS.Bundle(extras);

        public Intent SetClass(Context c, System.Type type) { Componente = type; return this; }
        public Intent SetAction(string a) { Action = a; return this; }
        public Intent SetType(string t) { Type = t; return this; }
        public Intent SetPackage(string p) { Package = p; return this; }
        public Intent SetData(Android.Net.Uri d) { Data = d; return this; }
        public Intent SetDataAndType(Android.Net.Uri d, string t) { Data = d; Type = t; return this; }
        public Intent SetFlags(ActivityFlags f) { Flags = f; return this; }
        public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }

        Intent Poner(string k, object v) { extras[k] = v; return this; }
        public Intent PutExtra(string k, string v) => Poner(k, v);
        public Intent PutExtra(string k, bool v) => Poner(k, v);
        public Intent PutExtra(string k, int v) => Poner(k, v);
        public Intent PutExtra(string k, long v) => Poner(k, v);
        public Intent PutExtra(string k, int[] v) => Poner(k, v);
        public Intent PutExtra(string k, Android.Net.Uri v) => Poner(k, v);
        public Intent PutStringArrayListExtra(string k, IList<string> v) => Poner(k, v?.ToList());

        T Leer<T>(string k, T def) => extras.TryGetValue(k, out var v) && v is T ? (T)v : def;
        /// <summary>
        /// Returns the text of any value stored under the key; Android returns null when the extra
        /// is not a string.
        /// </summary>
        public string GetStringExtra(string k) => extras.TryGetValue(k, out var v) ? v?.ToString() : null;
        public bool GetBooleanExtra(string k, bool def) => Leer(k, def);
        public int GetIntExtra(string k, int def) => Leer(k, def);
        public int[] GetIntArrayExtra(string k) => Leer<int[]>(k, null);
        public IList<string> GetStringArrayListExtra(string k) => Leer<List<string>>(k, null);

        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { Elegido = target };
        internal Intent Elegido;

        /// <summary>An extra as it was put (a Uri, a bitmap...).</summary>
        internal object Extra(string k) => Leer<object>(k, null);
        internal Intent PonerExtra(string k, Java.Lang.Object v) => Poner(k, v);
    }

    public partial interface IDialogInterface
    {
    }

    public partial interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
    public partial interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
    public partial interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public partial interface ISharedPreferences
    {
        long GetLong(string key, long defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutLong(string key, long value);
        bool Commit();
    }

    /// <summary>Preferences kept in a file per name under the app's data folder.</summary>
    partial class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> abiertas = new Dictionary<string, SharedPreferences>();
        readonly string archivo;
        readonly Dictionary<string, string> valores = new Dictionary<string, string>();

        public static SharedPreferences De(string nombre)
        {
            lock (abiertas)
            {
                if (!abiertas.TryGetValue(nombre, out var p)) abiertas[nombre] = p = new SharedPreferences(nombre);
                return p;
            }
        }

        SharedPreferences(string nombre)
        {
            string dir = System.IO.Path.Combine(Android.OS.Environment.DataDir, "shared_prefs");
            archivo = System.IO.Path.Combine(dir, nombre + ".txt");
            if (System.IO.File.Exists(archivo))
                foreach (string l in System.IO.File.ReadAllLines(archivo))
                {
                    int i = l.IndexOf('=');
                    if (i > 0) valores[l.Substring(0, i)] = Uri.UnescapeDataString(l.Substring(i + 1));
                }
        }

        public long GetLong(string k, long d) => valores.TryGetValue(k, out var v) ? long.Parse(v) : d;
        public ISharedPreferencesEditor Edit() => this;
        /// <summary>
        /// Edit returns the preferences object itself, so a put shows in GetLong before Commit;
        /// Android keeps edits apart until they are committed or applied.
        /// </summary>
        public ISharedPreferencesEditor PutLong(string k, long v) { valores[k] = v.ToString(); return this; }
        public bool Commit()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(archivo));
            System.IO.File.WriteAllLines(archivo, valores.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
            return true;
        }
    }
}

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Valores = new Dictionary<string, object>();
        internal Bundle(Dictionary<string, object> v) { Valores = new Dictionary<string, object>(v); }

        T Leer<T>(string k, T def) => Valores.TryGetValue(k, out var v) && v is T ? (T)v : def;
        public bool ContainsKey(string k) => Valores.ContainsKey(k);
        public void PutString(string k, string v) => Valores[k] = v;
        public void PutInt(string k, int v) => Valores[k] = v;
        public void PutIntArray(string k, int[] v) => Valores[k] = v;
        public string GetString(string k) => Valores.TryGetValue(k, out var v) ? v?.ToString() : null;
        public string GetString(string k, string def) => GetString(k) ?? def;
        public int GetInt(string k) => Leer(k, 0);
        public int[] GetIntArray(string k) => Leer<int[]>(k, null);
    }
}
