using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>The planned inspection REV-0001 through the device: a zone's equipment, two attributes rated, saved and synced, then the revision downloaded.</summary>
    public class DeviceTestsRevision
    {
        [Fact]
        public void ElTecnicoValoraAtributosDelExtintor_LaZonaMuestraSuEstadoNuevo_ElServidorRecibeLosResultadosYLaRevisionSeDescargaDespues()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN",
                "tap lstDetalleRevisionEquipo 3.1 tvValorRevision", "pick dialogValorAtributo_spinnerValoresAtributo 1", "back", "tap imgVolverEquipos", "wait 3", "tap btnDescargarRevision", "tap btnSi", "wait 1"));

            Assert.Contains("[3.1] EST - Estado general | Defectuoso", Tras(pantalla, "pick dialogValorAtributo_spinnerValoresAtributo 1"));
            Assert.Contains("PRES - Presion del manometro | 12 bar", Tras(pantalla, "tap oK_BTN"));
            Assert.Contains("1 - Revisado parcial", Tras(pantalla, "back"));
            Assert.Contains("[2.0] Extintores - Extintor | Sin Comenzar Total: 1 Revisados:0 Anomalias:0", Paso(pantalla, "pick lstDetalleRevision 2"));
            // The defect, rated after the pressure, is the zone's anomaly.
            Assert.Contains("[2.0] Extintores - Extintor | En Proceso Total: 1 Revisados:0 Anomalias:1", Paso(pantalla, "wait 3"));
            // The sync on leaving is over: the revision downloads after it.
            Assert.Contains("La descarga de la revision se ha completado", Tras(pantalla, "tap btnSi"));

            string servidor = Servidor(carpeta);
            string fila = Fila(servidor, "ResultadoRevision", "<valorrevision>12 bar</valorrevision>");
            Assert.Contains("<idObjRevision>2</idObjRevision>", fila);
            Assert.Contains("<idObjEquipamiento>1</idObjEquipamiento>", fila);
            Assert.Contains("<aprobado>1</aprobado>", fila);
            Assert.Contains("<aprobado>0</aprobado>", Fila(servidor, "ResultadoRevision", "<valorrevision>Defectuoso</valorrevision>"));
            // The server keeps the defect as an anomaly: it is listed after the next login.
            Assert.Contains("Extintor - EST - Estado general: Defectuoso | Equipos: 1", UsarEn(carpeta, Con(AbrirRevision, "tap btnAnomalias", "pick lsListaDetalleRevision 1")));
        }

        [Fact]
        public void LaAnomaliaDeLaZonaCuentaSuEquipo_AunqueSuSistemaNoSeaElTipoDelEquipo()
        {
            // The server's anomaly of EXT-0001 is kept under the system Extintores, not under the type Extintor.
            string pantalla = Usar(Con(AbrirRevision, "tap btnAnomalias", "pick lsListaDetalleRevision 1"));
            Assert.Contains("Extintor - Presion del manometro: 5 bar | Equipos: 1  En correctivo: 0", Tras(pantalla, "pick lsListaDetalleRevision 1"));
        }

        [Fact]
        public void SinValorPorDefectoNiDelPlanElAtributoSeMuestraVacio()
        {
            // No predefined value of EST - Estado general is its default.
            string carpeta = CarpetaConServidor(datos => datos.Replace("<valor>Correcto</valor><defecto>1</defecto>", "<valor>Correcto</valor><defecto>0</defecto>"));
            string pantalla = UsarEn(carpeta, Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3"));
            Assert.Contains("[3.1] EST - Estado general | 0", Tras(pantalla, "pick lstDetalleRevisionEquipo 3"));
        }
    }
}
