using System;
using System.Diagnostics;
using System.IO;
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

        internal static string UsarEn(string carpeta, params string[] comandos) => UsarEn(carpeta, false, comandos);

        /// <summary>As UsarEn; with sinServidor the server stand-in can't be reached (TECNICOS_SERVER_UNREACHABLE).</summary>
        internal static string UsarEn(string carpeta, bool sinServidor, params string[] comandos)
        {
            var inicio = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            inicio.Environment["TECNICOS_DATA_DIR"] = Path.Combine(carpeta, "telefono");
            inicio.Environment["TECNICOS_SERVER_DIR"] = Path.Combine(carpeta, "servidor");
            if (sinServidor)
                inicio.Environment["TECNICOS_SERVER_UNREACHABLE"] = "1";
            using Process dispositivo = Process.Start(inicio);
            var salida = dispositivo.StandardOutput.ReadToEndAsync();
            foreach (string comando in comandos)
                dispositivo.StandardInput.WriteLine(comando);
            dispositivo.StandardInput.WriteLine("quit");
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            return salida.Result;
        }

        /// <summary>The server stand-in's store after a run in this folder.</summary>
        internal static string Servidor(string carpeta) => File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml")).Replace("\r", "");

        [Fact]
        public void ElTecnicoEntraYVeSusTrabajos_ConOtraContrasenaSeQuedaEnLogin()
        {
            string pantalla = Usar("type txtUsuario tecnico", "type txtPassword 9999", "tap btnEntrar", "screen");
            Assert.StartsWith("== Login", pantalla);
            Assert.Contains("El nombre de usuario o contraseña es incorrecta", pantalla);
            Assert.DoesNotContain("== Trabajos", pantalla);

            pantalla = Usar("type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar");
            string trabajos = pantalla.Substring(pantalla.LastIndexOf("== Trabajos", StringComparison.Ordinal));
            Assert.Contains("ListView, 5 rows", trabajos);
            Assert.Contains("REV-0001", trabajos);
            Assert.Contains("AC26-00001", trabajos);
            Assert.Contains("AV26-00001", trabajos);
        }
    }
}
