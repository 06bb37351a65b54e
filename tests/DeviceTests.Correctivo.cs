using System;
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
            string carpeta = DeviceTests.NuevaCarpeta();
            string pantalla = DeviceTests.UsarEn(carpeta, "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar",
                "tap list 2 entrar", "tap btnCancelarFechas", "tap btnCuatro", "tap iv_agregar",
                "type txt_descripcion Recarga del extintor", "type txt_horas 1,5", "tap btn_confirmacion_aceptar",
                "tap btnCerrarMainTab", "tap imgActualizarTodoIcono", "wait 3");

            string datos = pantalla.Substring(pantalla.LastIndexOf("> tap btnCancelarFechas", StringComparison.Ordinal));
            Assert.Contains("== MainTabsCorrectivos", datos);
            Assert.Contains("Extintor descargado en planta baja", datos);
            Assert.Contains("-- dialog \"Agregar accion\"", pantalla);

            string servidor = DeviceTests.Servidor(carpeta);
            int i = servidor.IndexOf("<descripciontrabajo>Recarga del extintor</descripciontrabajo>", StringComparison.Ordinal);
            Assert.True(i > 0, "the server did not get the work time");
            string fila = servidor.Substring(servidor.LastIndexOf("<AccionCorrectivaTiempo>", i, StringComparison.Ordinal));
            fila = fila.Substring(0, fila.IndexOf("</AccionCorrectivaTiempo>", StringComparison.Ordinal));
            Assert.Contains("<IdObjAccionCorrectiva>1</IdObjAccionCorrectiva>", fila);
            Assert.Contains("<horasnormales>1.5</horasnormales>", fila);
        }
    }
}
