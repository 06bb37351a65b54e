/*
 * Logs in as tecnico2 and checks the Dashboard path into an intervention: the center screen with
 * its incident and preventive work, the data tab, the actions grid, and adding an expense and an
 * incident action that must then reach the server. The first test reads only the transcript; the
 * second runs in its own folder so Servidor shows what its session sent.
 */
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>
    /// The intervention INT-0001 through the device: the Dashboard technician (tecnico2, whose
    /// configuration sets UsarDashBoard) starts on Dashboard, opens it and works on its pages.
    /// </summary>
    public class DeviceTestsIntervenciones
    {
        /// <summary>Login as the Dashboard technician tecnico2 / abcd.</summary>
        static readonly string[] EntrarTecnico2 = { "type txtUsuario tecnico2", "type txtPassword abcd", "tap btnEntrar" };

        [Fact]
        public void ElTecnicoDelDashboardAbreUnaIntervencionYVeSusAcciones()
        {
            // Row 0 of the planned grid opens the center, btnGestionar opens the intervention and
            // btnDos its second page.
            string pantalla = Usar(Con(EntrarTecnico2, "tap gridIntervencionPlanificadaTecnico 0", "tap btnGestionar", "tap btnDos"));
            // The start screen follows the configuration: this technician's sets UsarDashBoard.
            Assert.Contains("== Dashboard", Paso(pantalla, "tap btnEntrar"));
            // Trabajos must never appear, not even briefly before Dashboard.
            Assert.DoesNotContain("== Trabajos", pantalla);
            string centro = Paso(pantalla, "tap gridIntervencionPlanificadaTecnico 0");
            Assert.Contains("== DasboardCentro", centro);
            Assert.Contains("Incidencia | Puerta cortafuegos del garaje no cierra", centro);
            Assert.Contains("Preventivo | Revision trimestral de extintores y BIEs", centro);
            string datos = Paso(pantalla, "tap btnGestionar");
            Assert.Contains("== MainTabs", datos);
            Assert.Contains("txtObservacionesIntervencion TextView \"Llevar muelle de repuesto\"", datos);
            string acciones = Tras(pantalla, "tap btnDos");
            Assert.Contains("grdAccionesIntervencion  GridView, 2 rows", acciones);
            Assert.Contains("[0] Incidencia | Puerta cortafuegos del garaje no cierra", acciones);
        }

        [Fact]
        public void ElTecnicoAnadeUnGastoYUnaAccionDeLaIncidencia_ElServidorLosTiene()
        {
            string carpeta = NuevaCarpeta();
            // btnTres opens the expenses page; after back, row 0 of grdTrabajosCentro opens the
            // incident whose actions page gets the new action.
            string pantalla = UsarEn(carpeta, Con(EntrarTecnico2,
                "tap gridIntervencionPlanificadaTecnico 0", "tap btnGestionar", "tap btnTres", "tap btnAgregarGasto",
                "pick spDlgGastos 1", "type txtDlgImporteGasto 12.5", "type txtObservacionesIntervencion Peaje", "tap btnAceptarGasto",
                "back", "tap grdTrabajosCentro 0", "tap btnDos", "tap ibtFichaAccionesIncidenciaNuevo", "pick ddlListaAccion 0",
                "type txtAccionIncidenciaHoras 1.5", "type txtHistorialDatosAsociadosObservacionesInternas Muelle cambiado", "tap btn_seleccion_aceptar"));
            // The 12.5 typed shows as 12,5, with a decimal comma; spinner entry 1 is Dietas.
            Assert.Contains("[0] 12,5 | Dietas | 1", Tras(pantalla, "tap btnAceptarGasto"));
            string accion = Tras(pantalla, "tap btn_seleccion_aceptar");
            // The 1.5 hours typed show as 1,5 on the Reparacion row.
            Assert.Contains("[0] Reparacion | 1,5", accion);
            // The last sync line is present after the action is accepted.
            Assert.Contains("txt_ultima_sincro        TextView \"Ultima sincro:", accion);
            string servidor = Servidor(carpeta);
            // The expense observation Peaje and the action's description both appear in the server
            // text.
            Assert.Contains("<ob>Peaje</ob>", servidor);
            Assert.Contains("<descripcionaccion>Reparacion</descripcionaccion>", servidor);
        }
    }
}
