using System;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.DeviceTests;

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
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirRevision,
                "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap optDuracion", "type txtDuracionTiempoTrabajo 60",
                "pick cmbTipoTrabajo 1", "tap btnContinuar", "back",
                "tap btnPartesAsistencia", "tap imageViewAdd", "type txt_observaciones_dialogparteasistencia Revision anual sin incidencias",
                "tap btn_dialogconfirmacion_aceptar", "back", "wait 2"));

            Assert.Contains("Juan Perez | 01:00 | Entrada Manual", pantalla);
            Assert.Contains("| Revision anual sin incidencias | No", pantalla);
            string servidor = Servidor(carpeta);
            Assert.Contains("<duracion>60</duracion>", servidor);
            Assert.Contains("<observaciones>Revision anual sin incidencias</observaciones>", servidor);
        }

        [Fact]
        public void UnTiempoPorHorasSeEligeConElRelojYLlegaAlServidorConSuInicioYFin()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirRevision,
                "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap txtHoraInicioTiempoTrabajo", "type timepicker 09:15", "tap btnAceptaFecha",
                "tap txtHoraFinTiempoTrabajo", "type timepicker 10:45", "tap btnAceptaFecha", "pick cmbTipoTrabajo 1", "tap btnContinuar", "back", "wait 2"));

            Assert.Contains("Juan Perez | 09:15 | 10:45 | 01:30 | Entrada Manual", pantalla);
            string servidor = Servidor(carpeta);
            Assert.Contains("<inicio>" + DateTime.Today.ToString("yyyy-MM-dd") + "T09:15:00", servidor);
            Assert.Contains("<duracion>90</duracion>", servidor);
        }

        [Fact]
        public void ElParteSeEditaConUnTrabajadorFirmadoYUnMaterial_VuelveAlEntrarDeNuevoYSeElimina()
        {
            string carpeta = NuevaCarpeta();
            string[] partes = Con(AbrirRevision, "tap btnPartesAsistencia");
            UsarEn(carpeta, Con(partes,
                "tap imageViewAdd", "type txt_observaciones_dialogparteasistencia Revision anual", "tap btn_dialogconfirmacion_aceptar",
                "tap lstgeneral 0 btnEditarFila", "tap btn_addtecnico_dialogparteasistencia", "pick cmbTecnico_dialogparteasistenciatecnico 1",
                "tap btn_addtecnico_dialogparteasistencia", "tap tv_hora_inicio_diahorario_dialog", "type timepicker 08:00", "tap btnAceptaFecha",
                "tap tv_hora_fin_diahorario_dialog", "type timepicker 12:00", "tap btnAceptaFecha", "tap btn_dialogconfirmacion_aceptar",
                "tap btnFirma_dialogparteasistencia_volver", "sign", "tap imgAcoptarFirma", "tap btn_dialogconfirmacion_aceptar",
                "tap btn_addmaterial_dialogparteasistencia", "type txt_concepto_partematerial_dialogparteasistencia Manguera 25 mm",
                "type txt_cantidad_partematerial_dialogparteasistencia 2", "tap btn_dialogconfirmacion_aceptar", "tap btn_dialogconfirmacion_aceptar",
                "back", "back", "wait 2"));
            Assert.Contains(Filas(carpeta, "ParteDiarioAsistenciaTecnico"), f => Regex.IsMatch(Campo(f, "firma"), @"^\w"));
            Assert.Contains("<concepto>Manguera 25 mm</concepto>", Servidor(carpeta));

            string pantalla = UsarEn(carpeta, Con(partes, "tap lstgeneral 0 btnEliminarFila", "tap btnSi", "back", "back", "wait 2"));
            Assert.Contains("[0] " + DateTime.Today.ToString("dd'/'MM'/'yyyy") + " | (1) Juan Perez | 4:00 | Revision anual | No", pantalla);
            Assert.DoesNotContain("<ParteDiarioAsistencia>", Servidor(carpeta));
        }

        [Fact]
        public void EnUnParteNuevoSeQuitaUnMaterial_ElOtroSigueEnLaLista_YConUnHorarioLaFechaNoSeCambia()
        {
            string pantalla = Usar(Con(AbrirRevision, "tap btnPartesAsistencia",
                "tap imageViewAdd", "type txt_observaciones_dialogparteasistencia Revision anual",
                "tap btn_addmaterial_dialogparteasistencia", "type txt_concepto_partematerial_dialogparteasistencia Manguera 25 mm",
                "type txt_cantidad_partematerial_dialogparteasistencia 2", "tap btn_dialogconfirmacion_aceptar",
                "tap btn_addmaterial_dialogparteasistencia", "type txt_concepto_partematerial_dialogparteasistencia Racor",
                "type txt_cantidad_partematerial_dialogparteasistencia 4", "tap btn_dialogconfirmacion_aceptar",
                "tap listaParteDiarioMateriales 0 btnEliminarFila", "tap btn_dialogconfirmacion_aceptar",
                "tap btn_addtecnico_dialogparteasistencia", "pick cmbTecnico_dialogparteasistenciatecnico 1",
                "tap btn_addtecnico_dialogparteasistencia", "tap tv_hora_inicio_diahorario_dialog", "type timepicker 08:00", "tap btnAceptaFecha",
                "tap tv_hora_fin_diahorario_dialog", "type timepicker 12:00", "tap btnAceptaFecha", "tap btn_dialogconfirmacion_aceptar",
                "tap btn_dialogconfirmacion_aceptar", "tap tvFechaParte"));

            string parte = Paso(pantalla, "tap tvFechaParte");
            Assert.Contains("listaParteDiarioMateriales ListView, 1 rows", parte);
            Assert.Contains("[0] Manguera 25 mm | 2", parte);
            Assert.Contains("toast: La fecha no se puede editar porque este parte ya tiene registrados horarios", parte);
        }
    }
}
