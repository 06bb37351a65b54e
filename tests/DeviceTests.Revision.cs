using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The planned inspection REV-0001 through the device: a zone's equipment, an attribute rated, saved and synced.</summary>
    public class DeviceTestsRevision
    {
        [Fact]
        public void ElTecnicoValoraUnAtributoDelExtintor_ElServidorRecibeElResultado()
        {
            string carpeta = DeviceTests.NuevaCarpeta();
            string pantalla = DeviceTests.UsarEn(carpeta, "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar",
                "tap list 1 entrar", "tap btnGuardarCambios", "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1",
                "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision",
                "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN", "back", "tap imgVolverEquipos", "wait 3");

            string valorado = pantalla.Substring(pantalla.LastIndexOf("> tap oK_BTN", StringComparison.Ordinal));
            Assert.Contains("PRES - Presion del manometro | 12 bar", valorado);
            Assert.Contains("1 - Revisado parcial", pantalla.Substring(pantalla.LastIndexOf("> back", StringComparison.Ordinal)));

            string servidor = DeviceTests.Servidor(carpeta);
            int i = servidor.IndexOf("<valorrevision>12 bar</valorrevision>", StringComparison.Ordinal);
            Assert.True(i > 0, "the server did not get the result");
            string fila = servidor.Substring(servidor.LastIndexOf("<ResultadoRevision>", i, StringComparison.Ordinal));
            fila = fila.Substring(0, fila.IndexOf("</ResultadoRevision>", StringComparison.Ordinal));
            Assert.Contains("<idObjRevision>2</idObjRevision>", fila);
            Assert.Contains("<idObjEquipamiento>1</idObjEquipamiento>", fila);
            Assert.Contains("<aprobado>1</aprobado>", fila);
        }
    }
}
