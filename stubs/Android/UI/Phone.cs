// Stands in for the phone itself (no Android type): the UI thread's message queue, the task's
// back stack of activities, the open dialogs, the toasts and the app's resources (layout, menu
// and values XML, ids through the app's Resource class). stubs/Device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]

namespace Android.StandIn
{
    public static partial class Phone
    {
        static readonly BlockingCollection<Action> cola = new BlockingCollection<Action>();
        static int operaciones;
        static Thread hiloUI;

        /// <summary>Activities of the task, the top one last.</summary>
        public static readonly List<Activity> Pila = new List<Activity>();
        /// <summary>Dialogs on the screen, the top one last.</summary>
        public static readonly List<Dialog> Dialogos = new List<Dialog>();
        /// <summary>Toasts shown since the screen was last printed.</summary>
        public static readonly List<string> Toasts = new List<string>();
        /// <summary>Errors the app let through to the UI thread (on a phone: a crash report).</summary>
        public static readonly List<string> Errores = new List<string>();

        /// <summary>The app's assembly (holds its Resource class); its Resources folder.</summary>
        public static Assembly AppAssembly;
        public static string ResourcesDir;

        public static Activity Actual => Pila.Count > 0 ? Pila[Pila.Count - 1] : null;

        public static bool EnHiloUI => Thread.CurrentThread == hiloUI;

        /// <summary>Makes the calling thread the UI thread (await continues on it).</summary>
        public static void IniciarHiloUI()
        {
            hiloUI = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new ContextoUI());
        }

        public static void Post(Action a) => cola.Add(a);

        public static void PostDelayed(Action a, long ms)
        {
            if (ms <= 0) { Post(a); return; }
            Timer t = null;
            t = new Timer(_ => { Post(a); t.Dispose(); }, null, ms, Timeout.Infinite);
        }

        /// <summary>Runs the UI queue until nothing is queued, no async handler is pending and the
        /// queue has stayed quiet for a moment (background work posting back), or until the limit.
        /// While a progress dialog is up or an async handler is pending it waits as long as the app
        /// is at work (UI messages or processor time); a progress dialog the app leaves open with
        /// nothing working behind it stays on the screen and the device takes the next command.</summary>
        public static void Procesar(int limiteMs = 120000)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(limiteMs);
            DateTime activa = DateTime.Now, medida = DateTime.Now;
            TimeSpan cpu = TiempoProcesador();
            while (DateTime.Now < fin)
            {
                if (cola.TryTake(out Action a, Ocupado ? 100 : 400))
                {
                    Ejecutar(a);
                    activa = DateTime.Now;
                }
                else if (!Ocupado)
                    return;
                else if (DateTime.Now - medida >= TimeSpan.FromMilliseconds(500))
                {
                    TimeSpan c = TiempoProcesador();
                    if ((c - cpu).TotalMilliseconds > 0.02 * (DateTime.Now - medida).TotalMilliseconds) activa = DateTime.Now;
                    cpu = c;
                    medida = DateTime.Now;
                    if (DateTime.Now - activa >= TimeSpan.FromSeconds(3)) return;
                }
            }
        }

        static TimeSpan TiempoProcesador()
        {
            using (var p = System.Diagnostics.Process.GetCurrentProcess()) return p.TotalProcessorTime;
        }

        /// <summary>An async handler is still running, or a progress dialog is up.</summary>
        static bool Ocupado => Volatile.Read(ref operaciones) > 0 || Dialogos.Any(d => d is ProgressDialog);

        /// <summary>Runs the UI queue until the condition holds (work on another thread the device
        /// waits for), or until the limit.</summary>
        public static void Bombear(Func<bool> hecho, int limiteMs = 120000)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(limiteMs);
            while (!hecho() && DateTime.Now < fin)
                if (cola.TryTake(out Action a, 20)) Ejecutar(a);
        }

        /// <summary>Runs the UI queue for a while (the device's "wait").</summary>
        public static void Esperar(int ms)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
                if (cola.TryTake(out Action a, 50)) Ejecutar(a);
            Procesar();
        }

        static void Ejecutar(Action a)
        {
            try { a(); }
            catch (Exception ex) { Errores.Add(Caida(ex)); }
        }

        /// <summary>An exception the app let through (on a phone: a crash report): the app's handler
        /// hears it and the log keeps it. Returns it as the screen reports it ("Type: message").</summary>
        internal static string Caida(Exception e)
        {
            Android.Runtime.AndroidEnvironment.Avisar(e);
            Registrar("uncaught: " + e);
            return e.GetType().Name + ": " + e.Message;
        }

        /// <summary>Runs now on the UI thread, or waits for the UI thread to run it.</summary>
        public static void Enviar(Action a)
        {
            if (EnHiloUI || hiloUI == null) { a(); return; }
            using (var hecho = new ManualResetEventSlim())
            {
                Post(() => { try { a(); } finally { hecho.Set(); } });
                hecho.Wait();
            }
        }

        sealed class ContextoUI : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Enviar(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref operaciones);
            public override void OperationCompleted() => Interlocked.Decrement(ref operaciones);
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- the app's resources ----

        static Dictionary<string, Dictionary<string, int>> recursos;
        static Dictionary<(int, char), string> nombres;
        static Dictionary<string, string> cadenas;

        static void CargarRecursos()
        {
            if (recursos != null) return;
            recursos = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
            nombres = new Dictionary<(int, char), string>();
            var tipos = new List<Type> { typeof(global::Android.Resource) };
            Type res = AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            if (res != null) tipos.Insert(0, res);
            foreach (Type t in tipos)
                foreach (Type n in t.GetNestedTypes())
                {
                    string clase = n.Name.ToLowerInvariant();
                    if (!recursos.TryGetValue(clase, out var d))
                        recursos[clase] = d = new Dictionary<string, int>(StringComparer.Ordinal);
                    bool deAndroid = t == typeof(global::Android.Resource);
                    foreach (FieldInfo f in n.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (f.FieldType != typeof(int)) continue;
                        int v = (int)f.GetValue(null);
                        string nombre = deAndroid ? "android:" + f.Name : f.Name;
                        d.TryAdd(nombre, v);
                        if (clase == "id" || clase == "layout" || clase == "menu") nombres.TryAdd((v, clase[0]), nombre);
                    }
                }
        }

        /// <summary>The int of a resource reference such as "@+id/txtUsuario" or "@android:id/text1".</summary>
        public static int IdDe(string referencia)
        {
            CargarRecursos();
            if (string.IsNullOrEmpty(referencia) || referencia[0] != '@') return 0;
            string r = referencia.Substring(1).Replace("+", "");
            bool android = r.StartsWith("android:");
            if (android) r = r.Substring(8);
            int barra = r.IndexOf('/');
            if (barra < 0) return 0;
            string clase = r.Substring(0, barra), nombre = r.Substring(barra + 1);
            if (!recursos.TryGetValue(clase, out var d)) return 0;
            if (android) nombre = "android:" + nombre.Replace("_", "");
            if (d.TryGetValue(nombre, out int v)) return v;
            // Resource names are case-sensitive; a name that differs only in case is taken when it is the only one.
            var parecidos = d.Where(kv => string.Equals(kv.Key, nombre, StringComparison.OrdinalIgnoreCase)).ToList();
            return parecidos.Count == 1 ? parecidos[0].Value : 0;
        }

        public static string NombreId(int id) { CargarRecursos(); return nombres.TryGetValue((id, 'i'), out var n) ? n : null; }
        public static string NombreLayout(int id) { CargarRecursos(); return nombres.TryGetValue((id, 'l'), out var n) ? n : null; }
        public static string NombreMenu(int id) { CargarRecursos(); return nombres.TryGetValue((id, 'm'), out var n) ? n : null; }

        /// <summary>A resource XML file (layout/menu/...) of the app, or null.</summary>
        public static XDocument Xml(string carpeta, string nombre)
        {
            if (nombre == null || ResourcesDir == null) return null;
            string dir = System.IO.Path.Combine(ResourcesDir, carpeta);
            if (!System.IO.Directory.Exists(dir)) return null;
            string f = System.IO.Directory.GetFiles(dir, "*.xml").FirstOrDefault(x =>
                string.Equals(System.IO.Path.GetFileNameWithoutExtension(x), nombre, StringComparison.OrdinalIgnoreCase));
            return f == null ? null : XDocument.Load(f);
        }

        /// <summary>A string of values/*.xml by name, or null.</summary>
        public static string Cadena(string nombre)
        {
            if (cadenas == null)
            {
                cadenas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string dir = ResourcesDir == null ? null : System.IO.Path.Combine(ResourcesDir, "values");
                if (dir != null && System.IO.Directory.Exists(dir))
                    foreach (string f in System.IO.Directory.GetFiles(dir, "*.xml"))
                        foreach (XElement e in XDocument.Load(f).Root.Elements("string"))
                            cadenas.TryAdd((string)e.Attribute("name"), e.Value.Replace("\\n", "\n").Replace("\\'", "'"));
            }
            return nombre != null && cadenas.TryGetValue(nombre, out var v) ? v : null;
        }

        public static string CadenaDe(int id)
        {
            CargarRecursos();
            if (recursos.TryGetValue("string", out var d))
                foreach (var kv in d) if (kv.Value == id) return Cadena(kv.Key);
            return null;
        }

        /// <summary>Text of an XML attribute: a literal or a @string/ reference.</summary>
        public static string Texto(string valor)
        {
            if (valor != null && valor.StartsWith("@string/")) return Cadena(valor.Substring(8)) ?? valor;
            return valor;
        }
    }
}
