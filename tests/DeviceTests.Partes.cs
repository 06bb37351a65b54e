using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Work time and the daily attendance report of a revision, through the device: from Trabajos the
    /// technician enters REV-0001, logs an hour of work, creates the day's attendance report, and on
    /// leaving the reports both reach the server stand-in's store.
    /// </summary>
    public class DeviceTestsPartes
    {
        [Fact]
        public void ElTecnicoImputaTiempoYCreaElParteDeAsistencia_YLleganAlServidor()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "tecnicos-partes-" + Guid.NewGuid().ToString("N"));
            var inicio = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            inicio.Environment["TECNICOS_DATA_DIR"] = Path.Combine(carpeta, "telefono");
            inicio.Environment["TECNICOS_SERVER_DIR"] = Path.Combine(carpeta, "servidor");
            // The phone's locale: the app reads back the dates it shows (dd/MM/yyyy) with the current culture.
            inicio.Environment["LANG"] = "es_ES.UTF-8";
            using Process dispositivo = Process.Start(inicio);
            var salida = dispositivo.StandardOutput.ReadToEndAsync();
            foreach (string comando in new[] {
                "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar", "tap list 1 entrar", "tap btnGuardarCambios",
                "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap optDuracion", "type txtDuracionTiempoTrabajo 60",
                "pick cmbTipoTrabajo 1", "tap btnContinuar", "back",
                "tap btnPartesAsistencia", "tap imageViewAdd", "type txt_observaciones_dialogparteasistencia Revision anual sin incidencias",
                "tap btn_dialogconfirmacion_aceptar", "back", "wait 2", "quit" })
                dispositivo.StandardInput.WriteLine(comando);
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            string pantalla = salida.Result;

            Assert.Contains("Juan Perez | 01:00 | Entrada Manual", pantalla);
            Assert.Contains("| Revision anual sin incidencias | No", pantalla);
            string servidor = File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml"));
            Assert.Contains("<duracion>60</duracion>", servidor);
            Assert.Contains("<observaciones>Revision anual sin incidencias</observaciones>", servidor);
        }
    }
}
