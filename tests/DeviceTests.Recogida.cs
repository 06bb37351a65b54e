using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>A pickup on the device: the technician writes its notes, saves, syncs and opens it again.</summary>
    public class DeviceTestsRecogida
    {
        [Fact]
        public void ElTecnicoAnotaLaRecogida_LaGuardaYSincroniza()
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
                "tap btnRecogidaEntrega", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega", "tap btnDialogConfirmacionNO",
                "type txtNotas Retirados 2 extintores del garaje", "tap bt_guardar", "tap btnCerrarMainTab",
                "tap imgActualizarIcono", "wait 4", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega", "quit" })
                dispositivo.StandardInput.WriteLine(comando);
            Assert.True(dispositivo.WaitForExit(120000), "the device did not stop");
            string pantalla = salida.Result;

            Assert.Contains("Los datos se han guardado correctamente", pantalla);
            string ficha = pantalla.Substring(pantalla.LastIndexOf("== MainTabsRecogidasEntregas", StringComparison.Ordinal));
            Assert.Contains("txtCodigo                TextView \"RE26-00001\"", ficha);
            Assert.Contains("txtObservacion           TextView \"Retirados 2 extintores del garaje\"", ficha);
            Assert.DoesNotContain("Sincronizando...", ficha);
            Assert.Contains("Retirados 2 extintores del garaje", File.ReadAllText(Path.Combine(carpeta, "servidor", "ServidorDatos.xml")));
        }
    }
}
