using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The corrective action AC26-00001 through the device: from Trabajos to its tabs, a work time recorded and synced.</summary>
    public class DeviceTestsCorrectivo
    {
        [Fact]
        public void ElTecnicoAnotaUnTiempoEnElCorrectivo_ElServidorLoRecibe()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "tecnicos-dispositivo-" + Guid.NewGuid().ToString("N"));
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
            foreach (string comando in new[] { "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar",
                "tap list 2 entrar", "tap btnCancelarFechas", "tap btnCuatro", "tap iv_agregar",
                "type txt_descripcion Recarga del extintor", "type txt_horas 1,5", "tap btn_confirmacion_aceptar",
                "tap btnCerrarMainTab", "tap imgActualizarTodoIcono", "wait 3", "quit" })
                dispositivo.StandardInput.WriteLine(comando);
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            string pantalla = salida.Result;

            string datos = pantalla.Substring(pantalla.LastIndexOf("> tap btnCancelarFechas", StringComparison.Ordinal));
            Assert.Contains("== MainTabsCorrectivos", datos);
            Assert.Contains("Extintor descargado en planta baja", datos);
            Assert.Contains("-- dialog \"Agregar accion\"", pantalla);

            string servidor = File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml")).Replace("\r", "");
            int i = servidor.IndexOf("<descripciontrabajo>Recarga del extintor</descripciontrabajo>", StringComparison.Ordinal);
            Assert.True(i > 0, "the server did not get the work time");
            string fila = servidor.Substring(servidor.LastIndexOf("<AccionCorrectivaTiempo>", i, StringComparison.Ordinal));
            fila = fila.Substring(0, fila.IndexOf("</AccionCorrectivaTiempo>", StringComparison.Ordinal));
            Assert.Contains("<IdObjAccionCorrectiva>1</IdObjAccionCorrectiva>", fila);
            Assert.Contains("<horasnormales>1.5</horasnormales>", fila);
        }
    }
}
