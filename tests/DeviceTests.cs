using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program from its start: the device stand-in (stubs/Device) loads the app, shows its launcher
    /// and takes the commands a technician would give, against the server stand-in.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>A new folder for one run: the device's data under telefono/, the server stand-in's store under servidor/.</summary>
        internal static string NuevaCarpeta() => Path.Combine(Path.GetTempPath(), "tecnicos-dispositivo-" + Guid.NewGuid().ToString("N"));

        /// <summary>Runs the device in its own process with these commands and returns what it showed.</summary>
        internal static string Usar(params string[] comandos) => UsarEn(NuevaCarpeta(), comandos);

        internal static string UsarEn(string carpeta, params string[] comandos)
        {
            var inicio = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            inicio.Environment["TECNICOS_DATA_DIR"] = Path.Combine(carpeta, "telefono");
            inicio.Environment["TECNICOS_SERVER_DIR"] = Path.Combine(carpeta, "servidor");
            // The server is up for the device, whatever a test in this process has switched off.
            inicio.Environment.Remove("TECNICOS_SERVER_UNREACHABLE");
            using Process dispositivo = Process.Start(inicio);
            var salida = dispositivo.StandardOutput.ReadToEndAsync();
            foreach (string comando in comandos)
                dispositivo.StandardInput.WriteLine(comando);
            dispositivo.StandardInput.WriteLine("quit");
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            return salida.Result;
        }

        /// <summary>A run folder whose server store starts as the stand-in's, changed by cambio.</summary>
        internal static string CarpetaConServidor(Func<string, string> cambio)
        {
            string carpeta = NuevaCarpeta();
            string datos = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServidorDatos.xml"));
            Directory.CreateDirectory(Path.Combine(carpeta, "servidor"));
            File.WriteAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml"), cambio(datos));
            return carpeta;
        }

        /// <summary>The server stand-in's store after a run in this folder.</summary>
        internal static string Servidor(string carpeta) => File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml")).Replace("\r", "");

        // What the DeviceTests.* files share (they read it through `using static Tests.DeviceTests`).

        /// <summary>Login as the technician tecnico / 1234: the day's jobs (Trabajos).</summary>
        internal static readonly string[] Entrar = { "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar" };

        /// <summary>Login, then the inspection REV-0001 of the day's jobs.</summary>
        internal static readonly string[] AbrirRevision = Con(Entrar, "tap list 1 entrar", "tap btnGuardarCambios");

        /// <summary>From Login to the equipment list (RevisionEquipos) of REV-0001's zone Planta baja: the extinguisher EXT-0001.</summary>
        internal static readonly string[] Zona = Con(AbrirRevision, "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1");

        /// <summary>These commands after those of inicio.</summary>
        internal static string[] Con(string[] inicio, params string[] comandos) => [.. inicio, .. comandos];

        /// <summary>What the device showed from the last time it ran this command on.</summary>
        internal static string Tras(string pantalla, string comando) => pantalla.Substring(pantalla.LastIndexOf("> " + comando + "\n", StringComparison.Ordinal));

        /// <summary>What the device showed after that command, up to the next one.</summary>
        internal static string Paso(string pantalla, string comando)
        {
            string tras = Tras(pantalla, comando);
            int fin = tras.IndexOf("\n> ", StringComparison.Ordinal);
            return fin < 0 ? tras : tras.Substring(0, fin);
        }

        /// <summary>The server's row of a table that holds the given text.</summary>
        internal static string Fila(string servidor, string tabla, string texto)
        {
            int i = servidor.IndexOf(texto, StringComparison.Ordinal);
            Assert.True(i > 0, "the server has no " + texto);
            int inicio = servidor.LastIndexOf("<" + tabla + ">", i, StringComparison.Ordinal);
            return servidor.Substring(inicio, servidor.IndexOf("</" + tabla + ">", i, StringComparison.Ordinal) - inicio);
        }

        /// <summary>The rows of a table of the server stand-in's store after a run.</summary>
        internal static XElement[] Filas(string carpeta, string tabla) => XDocument.Parse(Servidor(carpeta)).Root.Elements(tabla).ToArray();

        /// <summary>A field of such a row ("" when the row has none).</summary>
        internal static string Campo(XElement fila, string nombre) => (string)fila.Element(nombre) ?? "";

        [Fact]
        public void ElTecnicoEntraYVeSusTrabajos_ConOtraContrasenaSeQuedaEnLogin()
        {
            string pantalla = Usar("type txtUsuario tecnico", "type txtPassword 9999", "tap btnEntrar", "screen");
            Assert.StartsWith("== Login", pantalla);
            Assert.Contains("El nombre de usuario o contraseña es incorrecta", pantalla);
            Assert.DoesNotContain("== Trabajos", pantalla);

            pantalla = Usar(Entrar);
            Assert.Contains("== Trabajos", pantalla);
            Assert.DoesNotContain("== Dashboard", pantalla);
            string trabajos = pantalla.Substring(pantalla.LastIndexOf("== Trabajos", StringComparison.Ordinal));
            Assert.Contains("ListView, 5 rows", trabajos);
            Assert.Contains("REV-0001", trabajos);
            Assert.Contains("AC26-00001", trabajos);
            Assert.Contains("AV26-00001", trabajos);
        }
    }
}
