using System;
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
            string carpeta = DeviceTests.NuevaCarpeta();
            string pantalla = DeviceTests.UsarEn(carpeta, "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar",
                "tap btnRecogidaEntrega", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega", "tap btnDialogConfirmacionNO",
                "type txtObservacion Retirados 2 extintores del garaje", "tap bt_guardar", "tap btnCerrarMainTab",
                "tap imgActualizarIcono", "wait 4", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega");

            Assert.Contains("Los datos se han guardado correctamente", pantalla);
            string ficha = pantalla.Substring(pantalla.LastIndexOf("== MainTabsRecogidasEntregas", StringComparison.Ordinal));
            Assert.Contains("txtCodigo                TextView \"RE26-00001\"", ficha);
            Assert.Contains("txtObservacion           EditText \"Retirados 2 extintores del garaje\"", ficha);
            Assert.DoesNotContain("Sincronizando...", ficha);
            Assert.Contains("Retirados 2 extintores del garaje", DeviceTests.Servidor(carpeta));
        }
    }
}
