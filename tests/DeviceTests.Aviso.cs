using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The notice AV26-00001 through the device: from Trabajos and from the notices list to its tabs.</summary>
    public class DeviceTestsAviso
    {
        static string Usar(params string[] comandos) => UsarEn(Path.Combine(Path.GetTempPath(), "tecnicos-dispositivo-" + Guid.NewGuid().ToString("N")), comandos);

        static string UsarEn(string carpeta, params string[] comandos)
        {
            var inicio = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            inicio.Environment["TECNICOS_DATA_DIR"] = Path.Combine(carpeta, "telefono");
            inicio.Environment["TECNICOS_SERVER_DIR"] = Path.Combine(carpeta, "servidor");
            using Process dispositivo = Process.Start(inicio);
            var salida = dispositivo.StandardOutput.ReadToEndAsync();
            foreach (string comando in new[] { "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar" })
                dispositivo.StandardInput.WriteLine(comando);
            foreach (string comando in comandos)
                dispositivo.StandardInput.WriteLine(comando);
            dispositivo.StandardInput.WriteLine("quit");
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            return salida.Result;
        }

        static string Tras(string pantalla, string comando) => pantalla.Substring(pantalla.LastIndexOf("> " + comando, StringComparison.Ordinal));

        [Fact]
        public void ElTecnicoAbreElAvisoYVeSusDatosYActividades()
        {
            string pantalla = Usar("tap list 0 entrar", "tap Aceptar", "tap btnDos");
            string datos = Tras(pantalla, "tap Aceptar");
            Assert.StartsWith("> tap Aceptar\n== MainTabsAvisos", datos.Replace("\r", ""));
            Assert.Contains("AV26-00001", datos);
            Assert.Contains("Fuga en BIE del garaje", datos);
            Assert.Contains("Cliente avisa de goteo en la BIE de la planta -1", Tras(pantalla, "tap btnDos"));

            pantalla = Usar("tap imgAvisos", "tap list 0 imgEntrarAviso");
            datos = Tras(pantalla, "tap list 0 imgEntrarAviso");
            Assert.Contains("== MainTabsAvisos", datos);
            Assert.Contains("Fuga en BIE del garaje", datos);
        }

        [Fact]
        public void ElTecnicoSePoneATrabajarEnElAviso_ElServidorRecibeLaActividad()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "tecnicos-dispositivo-" + Guid.NewGuid().ToString("N"));
            string pantalla = UsarEn(carpeta, "menu Actividad", "tap img_trabajando", "pick cmbActividad 1", "tap btnCambiarEstado", "wait 1");
            Assert.Contains("Destino: AV26-00001", pantalla);
            Assert.Contains("toast: Se cambio el estado a Trabajando", pantalla);
            string servidor = File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml"));
            Assert.Contains("<CodigoAccionVinculada>AV26-00001</CodigoAccionVinculada>", servidor);
        }
    }
}
