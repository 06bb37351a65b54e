// Stands in for the phone itself (no Android type): the UI thread's message queue, the task's
// back stack of activities (started and finished the way the system does, after the current UI
// message), the open dialogs and menus, the toasts, the app's resources (layout, menu and values
// XML, ids through the app's Resource class), Wi-Fi and its broadcasts, the device's log, the
// system services, the device's position, the other apps that answer the app's intents (camera,
// gallery, barcode scanner, chooser), the push service and the app's process. stubs/Device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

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

        // ---- Wi-Fi, the device's log, the system services, resource names ----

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

        // ---- the texts a view shows ----

        /// <summary>The visible texts of a view and its children (a spinner's: its chosen row), joined.</summary>
        public static string Textos(View v)
        {
            var l = new List<string>();
            void Juntar(View x)
            {
                if (x == null || x.Visibility != ViewStates.Visible) return;
                var t = x as Android.Widget.TextView;
                var sp = x as Android.Widget.AbsSpinner;
                var g = x as ViewGroup;
                if (t != null && t.Text.Trim().Length > 0) l.Add(System.Text.RegularExpressions.Regex.Replace(t.Text.Trim(), "\\s*\\n\\s*", " "));
                if (sp != null && sp.SelectedItemPosition >= 0 && sp.SelectedItemPosition < sp.Count) Juntar(sp.Fila(sp.SelectedItemPosition));
                if (g != null) foreach (var h in g.Hijos) Juntar(h);
            }
            Juntar(v);
            return string.Join(" | ", l);
        }

        // ---- the back stack: starting and finishing activities, the dialogs and menus over them ----

        /// <summary>Starts the activity an intent names, as the system does: after the current
        /// UI message, on top of the back stack, handling the stack flags the app uses.</summary>
        public static void Iniciar(Intent i, int peticion, Activity desde)
        {
            Post(() =>
            {
                Type t = i.Componente;
                if (t == null)
                {
                    if (OtraApp(i, peticion, desde)) return;
                    Toasts.Add("(no app on this device handles " + (i.Action ?? "the intent") + ")");
                    if (desde != null && peticion >= 0) desde.Resultado_(peticion, Result.Canceled, null);
                    return;
                }
                Activity previa = Actual;
                if ((i.Flags & ActivityFlags.ClearTask) != 0)
                    foreach (var a in Pila.ToList()) Quitar(a);
                else if ((i.Flags & ActivityFlags.ClearTop) != 0)
                {
                    int k = Pila.FindLastIndex(a => a.GetType() == t);
                    if (k >= 0)
                    {
                        foreach (var a in Pila.Skip(k + 1).Reverse().ToList()) Quitar(a);
                        if ((i.Flags & ActivityFlags.SingleTop) != 0) { Pila[k].NuevoIntent(i); Pila[k].Reiniciar(); Pila[k].Iniciar(); Pila[k].Reanudar(); return; }
                        Quitar(Pila[k]);
                    }
                }
                var nueva = (Activity)Activator.CreateInstance(t);
                nueva.Intent = i;
                nueva.Llamante = desde;
                nueva.CodigoPeticion = peticion;
                if (previa != null && Pila.Contains(previa)) previa.Pausar();
                Pila.Add(nueva);
                nueva.Crear(null);
                if (!nueva.IsFinishing) { nueva.Iniciar(); nueva.Reanudar(); }
                if (previa != null && Pila.Contains(previa)) previa.Detener();
            });
        }

        static void Quitar(Activity a)
        {
            if (!Pila.Remove(a)) return;
            foreach (var d in Dialogos.Where(d => d.Context == a).ToList()) Dialogos.Remove(d);
            a.Pausar(); a.Detener(); a.Destruir();
        }

        public static void Recrear(Activity a)
        {
            Post(() =>
            {
                int k = Pila.IndexOf(a);
                if (k < 0) return;
                var nueva = (Activity)Activator.CreateInstance(a.GetType());
                nueva.Intent = a.Intent; nueva.Llamante = a.Llamante; nueva.CodigoPeticion = a.CodigoPeticion;
                Quitar(a);
                Pila.Insert(k, nueva);
                nueva.Crear(null);
                if (!nueva.IsFinishing) { nueva.Iniciar(); nueva.Reanudar(); }
            });
        }

        /// <summary>A dialog over the current activity, or over no activity (not one left open over an
        /// activity below it).</summary>
        internal static bool SobreActual(Dialog d) => !(d.Context is Activity) || d.Context == Actual;

        /// <summary>Finishes an activity after the current UI message; the one below comes back
        /// and gets the result if it asked for one.</summary>
        public static void Terminar(Activity a)
        {
            Post(() =>
            {
                if (!Pila.Contains(a)) return;
                bool arriba = a == Actual;
                Quitar(a);
                if (a.Llamante != null && a.CodigoPeticion >= 0 && Pila.Contains(a.Llamante))
                    a.Llamante.Resultado_(a.CodigoPeticion, a.Resultado, a.DatosResultado);
                if (arriba && Actual != null) { var p = Actual; p.Reiniciar(); p.Iniciar(); p.Reanudar(); }
            });
        }

        /// <summary>The dialogs the finger reaches, the top one first: those over the current
        /// activity (or over no activity), then those left open over the activities below it.</summary>
        public static List<Dialog> DialogosEnOrden()
        {
            var l = Dialogos.AsEnumerable().Reverse().ToList();
            return l.Where(SobreActual).Concat(l.Where(d => !SobreActual(d))).ToList();
        }

        /// <summary>The back key: closes the top dialog over the current activity, else the activity handles it.</summary>
        public static void Atras()
        {
            var d = Dialogos.LastOrDefault(SobreActual);
            if (d != null) d.OnBackPressed();
            else Actual?.Atras();
        }

        public static bool ElegirMenu(IMenuItem item)
        {
            if (item.HasSubMenu) { SubMenuAbierto = item.SubMenu as Menu; return true; }
            SubMenuAbierto = null;
            MenuItem m2 = item as MenuItem;
            if (m2 != null && m2.Contextual) return Actual?.OpcionContextual(item) ?? false;
            return Actual?.OpcionMenu(item) ?? false;
        }

        /// <summary>A context menu or submenu the device shows until an item of it is tapped.</summary>
        public static Menu SubMenuAbierto;

        public static void AbrirMenuContextual(Activity a, View v)
        {
            var m = new Menu(a) { Contextual = true };
            a.MenuContextual_(m, v);
            if (m.Size() > 0) SubMenuAbierto = m;
        }

        // ---- the app's process ----

        /// <summary>The app's process is killed: its activities and dialogs go without callbacks.</summary>
        public static void Matar()
        {
            Pila.Clear();
            Dialogos.Clear();
        }

        // ---- the other apps: camera, gallery, barcode scanner, chooser ----

        public const string AccionEscanear = "com.google.zxing.client.android.SCAN", PaqueteEscaner = "com.google.zxing.client.android";

        /// <summary>Whether an app of this device answers the intent (the package manager's answer).</summary>
        public static bool HayAppPara(Intent i)
        {
            switch (i.Action)
            {
                case "android.intent.action.CHOOSER": return i.Elegido != null && HayAppPara(i.Elegido);
                case Android.Provider.MediaStore.ActionImageCapture: return true;
                case Intent.ActionGetContent: case "android.intent.action.PICK": return i.Type != null && i.Type.StartsWith("image/");
                case AccionEscanear: return i.Package == null || i.Package == PaqueteEscaner;
                default: return false;
            }
        }

        /// <summary>Another app of the phone takes an intent no activity of the app answers (on the
        /// UI thread, as Iniciar does). False when none of them answers it.</summary>
        internal static bool OtraApp(Intent i, int peticion, Activity desde)
        {
            if (!HayAppPara(i)) return false;
            switch (i.Action)
            {
                case "android.intent.action.CHOOSER":
                    // One app for the job: the chooser opens it.
                    return OtraApp(i.Elegido, peticion, desde);
                case AccionEscanear:
                    Iniciar(new Intent(i).SetClass(null, typeof(Escaner)), peticion, desde);
                    return true;
                case Android.Provider.MediaStore.ActionImageCapture:
                    {
                        // The camera writes the shot where EXTRA_OUTPUT says and answers OK with no
                        // data; with no EXTRA_OUTPUT it answers a small bitmap in the extra "data".
                        var salida = i.Extra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                        byte[] foto = Imagenes.Foto();
                        Intent datos = null;
                        Result r = Result.Ok;
                        if (salida != null)
                        {
                            try { File.WriteAllBytes(salida.Path, foto); }
                            catch (Exception e) { Registrar("camera: can't write " + salida + ": " + e.Message); r = Result.Canceled; }
                        }
                        else datos = new Intent("inline-data").PonerExtra("data", Android.Graphics.BitmapFactory.DecodeByteArray(foto, 0, foto.Length));
                        Responder(desde, peticion, r, datos);
                        return true;
                    }
                default:
                    {
                        // The gallery: the user picks its one picture, a photo taken with the camera.
                        string dir = Path.Combine(Android.OS.Environment.DataDir, "external", "DCIM", "Camera");
                        Directory.CreateDirectory(dir);
                        string archivo = Path.Combine(dir, "IMG_0001.jpg");
                        if (!File.Exists(archivo)) File.WriteAllBytes(archivo, Imagenes.Foto());
                        Responder(desde, peticion, Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(archivo)) });
                        return true;
                    }
            }
        }

        /// <summary>The other app's screen came over the caller and went: the caller is paused and
        /// stopped, gets the result (if it asked for one) and comes back.</summary>
        static void Responder(Activity desde, int peticion, Result r, Intent datos)
        {
            bool arriba = desde != null && desde == Actual;
            if (arriba) { desde.Pausar(); desde.Detener(); }
            if (desde != null && peticion >= 0 && Pila.Contains(desde)) desde.Resultado_(peticion, r, datos);
            if (arriba && Pila.Contains(desde) && desde == Actual) { desde.Reiniciar(); desde.Iniciar(); desde.Reanudar(); }
        }

        /// <summary>A code the device was given with no scan waiting, kept for the next scan.</summary>
        internal static string CodigoGuardado;

        /// <summary>The device gives the scanner a code: the scan on the screen answers with it, else
        /// the code waits for the next scan. Returns whether a scan took it now.</summary>
        public static bool Escanear(string codigo)
        {
            Escaner e = Actual as Escaner;
            if (e != null) { e.Leer(codigo); return true; }
            CodigoGuardado = codigo;
            return false;
        }

        // ---- broadcasts ----

        public static readonly List<(BroadcastReceiver, IntentFilter, Context)> Receptores = new List<(BroadcastReceiver, IntentFilter, Context)>();

        /// <summary>Delivers a broadcast to the receivers registered for its action.</summary>
        public static void Difundir(Intent i)
        {
            foreach (var r in Receptores.Where(r => r.Item2.Acciones.Contains(i.Action)).ToList())
                Post(() => r.Item1.OnReceive(r.Item3, i));
        }

        public static void CambiarWifi(bool conectado)
        {
            WifiConectado = conectado;
            Difundir(new Intent("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        // ---- the device's position ----

        static double? latitud, longitud;
        internal static readonly List<(string, Android.Locations.ILocationListener)> OyentesUbicacion = new List<(string, Android.Locations.ILocationListener)>();

        /// <summary>The provider's fix of the device's position, or null while it has none.</summary>
        internal static Android.Locations.Location Fijo(string proveedor)
        {
            if (latitud == null) return null;
            return new Android.Locations.Location(proveedor) { Latitude = latitud.Value, Longitude = longitud.Value };
        }

        /// <summary>The device is at this position (the command "gps"): the providers report it and
        /// the registered listeners hear of it.</summary>
        public static void Ubicar(double lat, double lon)
        {
            latitud = lat;
            longitud = lon;
            List<(string, Android.Locations.ILocationListener)> oyentes;
            lock (OyentesUbicacion) oyentes = new List<(string, Android.Locations.ILocationListener)>(OyentesUbicacion);
            foreach (var (proveedor, oyente) in oyentes)
            {
                var l = Fijo(proveedor);
                Post(() => oyente.OnLocationChanged(l));
            }
        }

        // ---- the push service (Firebase Messaging) ----

        const string EventoMensaje = "com.google.firebase.MESSAGING_EVENT", EventoToken = "com.google.firebase.INSTANCE_ID_EVENT";

        /// <summary>This device's registration token with the push service (one per device and app).</summary>
        public static string TokenMensajeria
        {
            get
            {
                string id = Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId) + "/" + Android.App.Application.Context?.PackageName;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                    return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>The app's service that answers a Firebase event (by the intent filter the app declares on it).</summary>
        static Type ServicioPara(string evento) => AppAssembly?.GetTypes().FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
            && t.GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), false).Cast<Android.App.IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(evento)));

        /// <summary>Runs one call of the push service on a service of the app: created, called on a
        /// worker thread (the UI keeps running meanwhile), destroyed. An exception it lets through is thrown here.</summary>
        static bool Servicio(Type t, Action<Firebase.Messaging.FirebaseMessagingService> llamada)
        {
            if (t == null) return false;
            var s = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(t, true);
            Exception error = null;
            var hilo = new System.Threading.Thread(() =>
            {
                try { s.OnCreate(); llamada(s); s.OnDestroy(); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            hilo.Start();
            Bombear(() => !hilo.IsAlive);
            if (error != null) throw new System.Reflection.TargetInvocationException(error);
            return true;
        }

        /// <summary>The push service gives the app its token, once when the app starts.</summary>
        public static void TokenNuevo() => Servicio(ServicioPara(EventoToken) ?? ServicioPara(EventoMensaje), s => s.OnNewToken(TokenMensajeria));

        /// <summary>A push message reaches the app's messaging service: a notification with its
        /// title and body when either is given (else data only), and the data keys.</summary>
        public static bool Push(string titulo, string cuerpo, IDictionary<string, string> datos)
        {
            var n = string.IsNullOrEmpty(titulo) && string.IsNullOrEmpty(cuerpo) ? null
                : new Firebase.Messaging.RemoteMessage.Notification { Title = string.IsNullOrEmpty(titulo) ? null : titulo, Body = string.IsNullOrEmpty(cuerpo) ? null : cuerpo };
            var m = new Firebase.Messaging.RemoteMessage(datos, n);
            return Servicio(ServicioPara(EventoMensaje), s => s.OnMessageReceived(m));
        }
    }
}
