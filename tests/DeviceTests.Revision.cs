using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>The planned inspection REV-0001 through the device: a zone's equipment, an attribute rated, saved and synced, then the revision downloaded.</summary>
    public class DeviceTestsRevision
    {
        [Fact]
        public void ElTecnicoValoraUnAtributoDelExtintor_ElServidorRecibeElResultadoYLaRevisionSeDescargaDespues()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision",
                "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN", "back", "tap imgVolverEquipos", "wait 3", "tap btnDescargarRevision", "tap btnSi", "wait 1"));

            Assert.Contains("PRES - Presion del manometro | 12 bar", Tras(pantalla, "tap oK_BTN"));
            Assert.Contains("1 - Revisado parcial", Tras(pantalla, "back"));
            // The sync on leaving is over: the revision downloads after it.
            Assert.Contains("La descarga de la revision se ha completado", Tras(pantalla, "tap btnSi"));

            string fila = Fila(Servidor(carpeta), "ResultadoRevision", "<valorrevision>12 bar</valorrevision>");
            Assert.Contains("<idObjRevision>2</idObjRevision>", fila);
            Assert.Contains("<idObjEquipamiento>1</idObjEquipamiento>", fila);
            Assert.Contains("<aprobado>1</aprobado>", fila);
        }
    }
}
