using System;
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
            string carpeta = DeviceTests.NuevaCarpeta();
            string pantalla = DeviceTests.UsarEn(carpeta,
                "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar", "tap list 1 entrar", "tap btnGuardarCambios",
                "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap optDuracion", "type txtDuracionTiempoTrabajo 60",
                "pick cmbTipoTrabajo 1", "tap btnContinuar", "back",
                "tap btnPartesAsistencia", "tap imageViewAdd", "type txt_observaciones_dialogparteasistencia Revision anual sin incidencias",
                "tap btn_dialogconfirmacion_aceptar", "back", "wait 2");

            Assert.Contains("Juan Perez | 01:00 | Entrada Manual", pantalla);
            Assert.Contains("| Revision anual sin incidencias | No", pantalla);
            string servidor = DeviceTests.Servidor(carpeta);
            Assert.Contains("<duracion>60</duracion>", servidor);
            Assert.Contains("<observaciones>Revision anual sin incidencias</observaciones>", servidor);
        }

        [Fact]
        public void UnTiempoPorHorasSeEligeConElRelojYLlegaAlServidorConSuInicioYFin()
        {
            string carpeta = DeviceTests.NuevaCarpeta();
            string pantalla = DeviceTests.UsarEn(carpeta,
                "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar", "tap list 1 entrar", "tap btnGuardarCambios",
                "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap txtHoraInicioTiempoTrabajo", "type timepicker 09:15", "tap btnAceptaFecha",
                "tap txtHoraFinTiempoTrabajo", "type timepicker 10:45", "tap btnAceptaFecha", "pick cmbTipoTrabajo 1", "tap btnContinuar", "back", "wait 2");

            Assert.Contains("Juan Perez | 09:15 | 10:45 | 01:30 | Entrada Manual", pantalla);
            string servidor = DeviceTests.Servidor(carpeta);
            Assert.Contains("<inicio>" + DateTime.Today.ToString("yyyy-MM-dd") + "T09:15:00", servidor);
            Assert.Contains("<duracion>90</duracion>", servidor);
        }
    }
}
