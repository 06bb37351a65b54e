using System;
using System.Data;
using System.Linq;
using Data;
using Negocio;
using Xunit;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>
    /// The rules under the job list's jobs: the general store's pending changes (which the login
    /// sends first), the work-time rows and the expenses' codes, on a store in a temporary folder
    /// (as NegocioTests).
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsTrabajos
    {
        [Fact]
        public void ElAlmacenGeneralSinTablasDeRevisionGuardaSusCambiosPendientes()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "ActividadTecnico", ("CodigoAccionVinculada", typeof(string))).Rows.Add(1, 1, 1, "Comer");
            AbrirAlmacen("trabajos1", ds);
            ds.Tables["ActividadTecnico"].Rows.Add(-1, -1, -1, "Descanso");

            DataService.PermitirGuardar = true;
            Assert.True(GestorArchivos.GuardarArchivoCambios());
            Assert.True(GestorArchivos.ExisteArchivoCambios());
            Assert.Equal("Descanso", GestorArchivos.ArchivoCambios.Ds.Tables["ActividadTecnico"].Rows.Find(-1)["CodigoAccionVinculada"]);
        }

        [Fact]
        public void UnTiempoEditadoPorDuracionQuedaSinInicioNiFin_ComoUnoNuevo()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "RegistroTiempoTrabajo", ("TiempoEjecutado", typeof(double))).Rows.Add(1, 1, 1, 60d);
            Tabla(ds, "RegistroTiempoTrabajoDetalle", ("idObjRegistroTiempoTrabajo", typeof(int)), ("fecha", typeof(DateTime)), ("IdObjTecnico", typeof(int)),
                ("idObjTipoTrabajoRegistroTiempoTrabajo", typeof(int)), ("IdObjSubTipoTrabajoRegistroTiempoTrabajo", typeof(int)), ("inicio", typeof(DateTime)),
                ("fin", typeof(DateTime)), ("duracion", typeof(double)), ("FechaOperacion", typeof(DateTime)), ("IdObjTipoHorario", typeof(int)))
                .Rows.Add(5, 5, 5, 1, DateTime.Today, 1, 1, 0, DateTime.Today.AddHours(9), DateTime.Today.AddHours(10), 60d, DateTime.Today, 0);
            AbrirAlmacen("trabajos2", ds);

            DateTime sinHora = new DateTime(1900, 1, 1);
            Assert.True(new RegistroTiempoTrabajoNE().EditarDetalleTiempo(5, DateTime.Today, sinHora, sinHora, 45, 1, 1, 0, true));
            DataRow fila = ds.Tables["RegistroTiempoTrabajoDetalle"].Rows.Find(5);
            Assert.Equal(DBNull.Value, fila["inicio"]);
            Assert.Equal(DBNull.Value, fila["fin"]);
            Assert.Equal(45d, fila["duracion"]);

            Assert.True(new RegistroTiempoTrabajoNE().EditarDetalleTiempo(5, DateTime.Today, DateTime.Today.AddHours(8), DateTime.Today.AddHours(9.5), 0, 1, 1, 0));
            Assert.Equal(DateTime.Today.AddHours(8), fila["inicio"]);
            Assert.Equal(90d, fila["duracion"]);
        }

        [Fact]
        public void AlSubirUnaActividad_SuTiempoConCambiosSinSubirLosConserva_YElQueNoLosTeniaQuedaSinCambios()
        {
            DataSet ds = new DataSet("Datos");
            DataTable tiempos = Tabla(ds, "RegistroTiempoTrabajoDetalle", ("tipoOrigenDato", typeof(int)), ("IdSincroOrigen", typeof(string)),
                ("IdObjOrigenDato", typeof(int)), ("duracion", typeof(double)));
            tiempos.Rows.Add(1, 1, 1, 1, "actividad-1", -1, 30d);
            tiempos.Rows.Add(2, 2, 2, 1, "actividad-2", -2, 30d);
            AbrirAlmacen("trabajos4", ds);
            tiempos.Rows.Find(1)["duracion"] = 45d;

            DataService.ActualizarIdsRelacionadosGeneral(-1, 10, "actividad-1", "ActividadTecnico");
            DataService.ActualizarIdsRelacionadosGeneral(-2, 20, "actividad-2", "ActividadTecnico");
            Assert.Equal(DataRowState.Modified, tiempos.Rows.Find(1).RowState);
            Assert.Equal(10, tiempos.Rows.Find(1)["IdObjOrigenDato"]);
            Assert.Equal(DataRowState.Unchanged, tiempos.Rows.Find(2).RowState);
            Assert.Equal(20, tiempos.Rows.Find(2)["IdObjOrigenDato"]);
        }

        [Fact]
        public void SinServidorUnaContrasenaQueNoEsLaSuyaNoEntraConLosDatosLocales()
        {
            Assert.Equal("OK", ServerTests.IniciarSesion("tecnico", "1234"));
            Environment.SetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE", "1");
            try
            {
                // The first call finds the server unreachable; the next login is offline.
                Assert.ThrowsAny<Exception>(() => ServerTests.IniciarSesion("tecnico", "1234"));
                Assert.NotEqual("OK", ServerTests.IniciarSesion("tecnico", "9999"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE", null);
            }
        }

        [Fact]
        public void DosGastosDeUnTrabajoSinGuardarTomanNumerosSeguidosDeSuSerie()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "TipoGastoActividad", ("IdObjSerie", typeof(int)), ("descripcion", typeof(string))).Rows.Add(1, 1, 1, 7, "Dietas");
            Tabla(ds, "Serie", ("Codigo", typeof(string))).Rows.Add(7, 7, 7, "GA");
            DataTable gastos = Tabla(ds, "GastoActividad", ("Codigo", typeof(string)), ("Numero", typeof(int)), ("IdObjSerie", typeof(int)), ("FechaRegistro", typeof(DateTime)),
                ("Importe", typeof(double)), ("CodigoDocumentoVinculado", typeof(string)), ("IdObjTipoDocumentoVinculado", typeof(int)));
            string anio = DateTime.Now.ToString("yy");
            gastos.Rows.Add(1, 1, 1, "GA/" + anio + "/00004/T", 4, 7, DateTime.Now, 12.5, "REV-0001", 1);
            AbrirAlmacen("trabajos3", ds);

            // As the gastos screen adds them: the code first, then the row, with no save between.
            GastoActividadNE ne = new GastoActividadNE();
            foreach (int id in new[] { -1, -2 })
            {
                DataRow gasto = ne.NewRow();
                gasto.SetField("IdObjeto", id);
                ne.GenerarCodigoSiguiente(ref gasto, 1, DateTime.Now);
                gasto.SetField("FechaRegistro", DateTime.Now);
                ne.AddRow(gasto);
            }
            Assert.Equal("GA/" + anio + "/00005/T", gastos.Rows.Find(-1)["Codigo"]);
            Assert.Equal("GA/" + anio + "/00006/T", gastos.Rows.Find(-2)["Codigo"]);
        }

        [Fact]
        public void ConPlanificacion_LosCorrectivosDeMantenimientoYDeInstalacionSeListanCadaUnoPorSuTipo()
        {
            Assert.Equal("OK", ServerTests.IniciarSesion("tecnico", "1234"));
            DataSet ds = new DataSet("Datos");
            DataTable correctivos = Tabla(ds, "AccionCorrectiva", ("codigo", typeof(string)), ("tipoOrdenTrabajo", typeof(int)), ("fechaUltimaModificacion", typeof(DateTime)));
            correctivos.Rows.Add(1, 1, 1, "AC26-00001", 1, DateTime.Today);
            correctivos.Rows.Add(2, 2, 2, "AC26-00002", 2, DateTime.Today);
            // The technician's planning: the maintenance order as 101, the installation as 102.
            DataTable plan = Tabla(ds, "PlanificacionTrabajoTecnico", ("IdObjTecnico", typeof(int)), ("fechahorainicio", typeof(DateTime)), ("fechahorafin", typeof(DateTime)),
                ("IdObjTipoDocumentoVinculado", typeof(int)), ("CodigoDocumentoVinculado", typeof(string)));
            plan.Rows.Add(1, 1, 1, DataProvider.IdObjTecnico, DateTime.Today.AddHours(9), DateTime.Today.AddHours(10), 101, "AC26-00001");
            plan.Rows.Add(2, 2, 2, DataProvider.IdObjTecnico, DateTime.Today.AddHours(11), DateTime.Today.AddHours(12), 102, "AC26-00002");
            AbrirAlmacen("trabajos5", ds);

            var lista = new PlanificacionTrabajoTecnicoNE().FiltrarTrabajosPlan(correctivos.AsEnumerable().ToList(), null, 0, DateTime.Today, DateTime.Today);
            Assert.Equal(new[] { "AC26-00001", "AC26-00002" }, lista.Select(f => f.Field<string>("codigo")));
        }

        [Fact]
        public void ElTecnicoSinAlmacenNoTieneAlmacen_AunqueOtroTecnicoLoTenga()
        {
            // tecnico2 has no IdAlmacen; the store also holds tecnico's row, with warehouse 1.
            Assert.Equal("OK", ServerTests.IniciarSesion("tecnico2", "abcd"));
            Assert.False(TecnicoNE.TieneAlmacen());
            Assert.Equal("OK", ServerTests.IniciarSesion("tecnico", "1234"));
            Assert.True(TecnicoNE.TieneAlmacen());
        }

        [Fact]
        public void SinSerieDeServicioEnElCentro_ElServicioSeNumeraTrasLosDeLaSeriePorDefecto()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "Centro", ("idObjCliente", typeof(string)), ("idObjSerie_Servicio", typeof(int)), ("descripcion", typeof(string)))
                .Rows.Add(10, 10, 10, "", 0, "Hospital");
            Tabla(ds, "Serie", ("Codigo", typeof(string)), ("tipo", typeof(int)), ("predefinido", typeof(byte)))
                .Rows.Add(9, 9, 9, "SRV", 7, (byte)1);
            DataTable servicio = Tabla(ds, "Servicio", ("Codigo", typeof(string)), ("Numero", typeof(int)), ("IdObjSerie", typeof(int)), ("FechaRegistro", typeof(DateTime)),
                ("fechacierre", typeof(DateTime)), ("Descripcion", typeof(string)), ("IdObjCentro", typeof(int)));
            // An earlier service of this year in the default series: the new one takes the next number.
            servicio.Rows.Add(1, 1, 1, "SRV/" + DateTime.Now.ToString("yy") + "/00004/T", 4, 9, DateTime.Now);
            AbrirAlmacen("trabajos4", ds);

            DataRow nuevo = servicio.NewRow();
            Assert.Equal("SRV/" + DateTime.Now.ToString("yy") + "/00005/T", new ServicioNE().GenerarCodigoSiguiente(ref nuevo, 10, DateTime.Now));
            Assert.Equal(9, nuevo["IdObjSerie"]);

            // A free service with its workshop delivery but no pickup: the service is made, no pickup is touched.
            DataRow recogida = null;
            DataRow libre = new ServicioNE().GenerarServicioLibre(new CentroNE().GetByID("10"), null, "", "", new[] { "501" }.ToList(), 0, true, false, ref recogida);
            Assert.Equal(-1, libre["IdObjeto"]);
        }
    }
}
