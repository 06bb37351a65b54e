// Stands in for the phone: loads the app, creates its Application (MainApp), starts the activity
// marked MainLauncher, keeps the back stack (Android.StandIn.Phone), reads one command a line
// from standard input and after each prints the current screen as text.
//
// Settings: TECNICOS_DATA_DIR (the app's files; default the system temp folder's
// "tecnicos-device"), TECNICOS_RESOURCES (the app's Resources folder; default found from here),
// TECNICOS_APP (the app assembly; default aaaaaaaaaaaaaa). The app's internet check is answered
// here: TECNICOS_INTERNET_PROBE is set to a loopback port this program listens on.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.StandIn;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var telefono = new Telefono();
            TextWriter pantalla = Console.Out;
            pantalla.WriteLine(telefono.Encender());
            string linea;
            while ((linea = Console.In.ReadLine()) != null)
            {
                linea = linea.Trim();
                if (linea.Length == 0 || linea.StartsWith("#")) continue;
                if (linea == "quit" || linea == "exit") break;
                pantalla.WriteLine("> " + linea);
                pantalla.WriteLine(telefono.Ejecutar(linea));
                if (Phone.Pila.Count == 0) break;
            }
            telefono.Apagar();
            // The app's own threads (timers, services) go with the phone.
            Environment.Exit(0);
            return 0;
        }
    }

    /// <summary>The phone: power on (start the app), take a command, show the screen.</summary>
    public partial class Telefono
    {
        System.Net.Sockets.TcpListener red;
        TextWriter salida;

        public static string Ajuste(string nombre, string defecto)
        {
            string v = Environment.GetEnvironmentVariable(nombre);
            return string.IsNullOrEmpty(v) ? defecto : v;
        }

        public string Encender()
        {
            // The technicians' phones are set to Spanish (the app reads back its own dd/MM/yyyy dates).
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture =
                new System.Globalization.CultureInfo(Ajuste("TECNICOS_LOCALE", "es-ES"));
            string datos = Ajuste("TECNICOS_DATA_DIR", Path.Combine(Path.GetTempPath(), "tecnicos-device"));
            Environment.SetEnvironmentVariable("TECNICOS_DATA_DIR", datos);
            Directory.CreateDirectory(datos);
            // The local store writes under the user's personal folder ($HOME/Documents here): on
            // the device, the data folder's Documents.
            Environment.SetEnvironmentVariable("HOME", datos);
            Directory.CreateDirectory(Path.Combine(datos, "Documents"));
            Phone.LogArchivo = Path.Combine(datos, "device.log");

            // The app's internet check connects here, never to the address it names.
            red = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            red.Start();
            Environment.SetEnvironmentVariable("TECNICOS_INTERNET_PROBE", "127.0.0.1:" + ((System.Net.IPEndPoint)red.LocalEndpoint).Port);
            Atender();

            Assembly app = CargarApp(Ajuste("TECNICOS_APP", "aaaaaaaaaaaaaa"));
            Phone.AppAssembly = app;
            Phone.ResourcesDir = Ajuste("TECNICOS_RESOURCES", null) ?? BuscarRecursos(app);

            // What the app writes to the console goes to the device's log, not the screen.
            salida = Console.Out;
            Console.SetOut(new Registro());
            Phone.IniciarHiloUI();

            Type tipoApp = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            ConstructorInfo constructor = tipoApp?.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
            Application aplicacion = tipoApp == null ? new Application()
                : (Application)(constructor != null
                    ? constructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                    : Activator.CreateInstance(tipoApp));
            var manifiesto = Manifiesto();
            aplicacion.PackageName = (string)manifiesto?.Root.Attribute("package");
            if (aplicacion.PackageName != null)
            {
                System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
                Android.Content.PM.PackageManager.Instalar(aplicacion.PackageName, (string)manifiesto.Root.Attribute(android + "versionName"),
                    int.TryParse((string)manifiesto.Root.Attribute(android + "versionCode"), out int v) ? v : 1);
            }
            Application.Context = aplicacion;
            aplicacion.OnCreate();

            Type lanzador = app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<ActivityAttribute>(false).Any(a => a.MainLauncher));
            if (lanzador == null) return "(the app has no activity with MainLauncher = true)";
            Phone.Iniciar(new Android.Content.Intent(aplicacion, lanzador) { Action = "android.intent.action.MAIN" }, -1, null);
            Phone.Procesar();
            // The push service registers the app and hands it its token.
            string nota = null;
            try { Phone.TokenNuevo(); }
            catch (Exception ex) { nota = "! app error: " + Fallo(ex); }
            Phone.Procesar();
            return (nota != null ? nota + "\n" : "") + Pantalla.Mostrar();
        }

        public void Apagar()
        {
            red?.Stop();
            if (salida != null) Console.SetOut(salida);
        }

        /// <summary>Runs one command and returns the screen (or the command's answer).</summary>
        public string Ejecutar(string linea)
        {
            string respuesta;
            try { respuesta = Comandos.Ejecutar(linea); }
            catch (ComandoInvalido ex) { respuesta = "! " + ex.Message; }
            catch (Exception ex) { respuesta = "! app error: " + Fallo(ex); }
            Phone.Procesar();
            if (respuesta != null) return respuesta + "\n" + Pantalla.Mostrar();
            return Pantalla.Mostrar();
        }

        /// <summary>The app's own code threw (on a phone: a crash report); of a reflected call, what the
        /// app's code inside it threw. Returns it as the screen reports it ("Type: message").</summary>
        internal static string Fallo(Exception ex) => Phone.Caida(ex is TargetInvocationException ? ex.InnerException : ex);

        async void Atender()
        {
            try
            {
                while (true)
                {
                    var c = await red.AcceptTcpClientAsync();
                    c.Close();
                }
            }
            catch (Exception) { }
        }

        static Assembly CargarApp(string nombre)
        {
            if (File.Exists(nombre)) return Assembly.LoadFrom(Path.GetFullPath(nombre));
            return Assembly.Load(nombre);
        }

        static string BuscarRecursos(Assembly app)
        {
            string junto = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            if (Directory.Exists(Path.Combine(junto, "layout"))) return junto;
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string r = Path.Combine(d.FullName, "aaaaaaaaaaaaaa", "Resources");
                if (Directory.Exists(r)) return r;
            }
            return junto;
        }

        static System.Xml.Linq.XDocument Manifiesto()
        {
            string manifiesto = Phone.ResourcesDir == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Phone.ResourcesDir)), "Properties", "AndroidManifest.xml");
            if (manifiesto == null || !File.Exists(manifiesto)) return null;
            return System.Xml.Linq.XDocument.Load(manifiesto);
        }

        sealed class Registro : TextWriter
        {
            readonly System.Text.StringBuilder linea = new System.Text.StringBuilder();
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
            public override void Write(char value)
            {
                lock (linea)
                {
                    if (value == '\n') { Phone.Registrar(linea.ToString()); linea.Clear(); }
                    else if (value != '\r') linea.Append(value);
                }
            }
        }
    }
}
