using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Entidades;
using Negocio;
using Xunit;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>
    /// The rules the equipment screens rest on, on a revision file in memory: a result the
    /// technician hasn't rated yet has no value (the review's rows read it as a string), and an
    /// equipment added to the revision gets the next local id of EquipamientoRevisar; with no zone,
    /// the equipment list takes the system's revisions of every zone of the centre.
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsEquipos
    {
        /// <summary>The revision file ds, loaded and saved, next to an empty general file.</summary>
        static void AbrirRevision(DataSet ds)
        {
            ds.AcceptChanges();
            GestorArchivos.ArchivoDat = new ArchivoDat { Ds = new DataSet("Datos"), Guardado = true, Cargado = true };
            GestorArchivos.ArchivoDatRevision = new ArchivoDatRevision { Ds = ds, Guardado = true, Cargado = true };
        }

        [Fact]
        public void UnResultadoSinValorNoTieneValor_ElValoradoDaSuTexto()
        {
            DataSet ds = new DataSet("Revision");
            DataTable t = Tabla(ds, "ResultadoRevision", ("idObjRevision", typeof(int)), ("idObjAtributoRevision", typeof(int)), ("idObjEquipamiento", typeof(int)),
                ("aprobado", typeof(byte)), ("valorrevision", typeof(string)));
            t.Rows.Add(1, 1, 1, 2, 1, -1001, (byte)0, null);
            t.Rows.Add(2, 2, 2, 2, 1, 1, (byte)1, "12 bar");
            AbrirRevision(ds);
            ResultadoRevisionNE ne = new ResultadoRevisionNE();
            Revision revision = new Revision { IdObjeto = 2 };
            AtributoRevision atributo = new AtributoRevision { IdObjeto = 1 };
            int id = 0;
            object valor = "";
            bool conforme = true;
            DataRow fila = null;

            Assert.True(ne.GetValorResultadoAtributo(atributo, revision, -1001, ref id, ref valor, ref conforme, ref fila));
            Assert.Equal(1, id);
            Assert.Null(valor);
            Assert.False(conforme);

            Assert.True(ne.GetValorResultadoAtributo(atributo, revision, 1, ref id, ref valor, ref conforme, ref fila));
            Assert.Equal("12 bar", valor);
            Assert.True(conforme);

            Assert.False(ne.GetValorResultadoAtributo(atributo, revision, 7, ref id, ref valor, ref conforme, ref fila));
        }

        [Fact]
        public void ElEquipoAgregadoVaALaRevisionConElSiguienteIdLocal()
        {
            DataSet ds = new DataSet("Revision");
            DataTable t = Tabla(ds, "EquipamientoRevisar", ("IdObjEquipamiento", typeof(int)), ("IdObjRevision", typeof(int)));
            AbrirRevision(ds);
            Assert.Equal(-1, new Equipamiento().NewIdRevisar());

            t.Rows.Add(5, 5, 5, 1, 2);
            Assert.Equal(-1, new Equipamiento().NewIdRevisar());

            t.Rows.Add(-3, -3, -3, -1001, 2);
            Assert.Equal(-4, new Equipamiento().NewIdRevisar());
        }

        [Fact]
        public void UnEquipoSinResultadosNoTieneAtributosARevisar_ElAgregadoTieneLosSuyos()
        {
            DataSet ds = new DataSet("Revision");
            DataTable a = Tabla(ds, "AtributoRevision", ("IdObjTipoEquipamiento", typeof(int)), ("codigo", typeof(string)), ("orden", typeof(int)), ("esVisibleAppAndroid", typeof(byte)));
            a.Rows.Add(1, 1, 1, 1, "PRES", 1, (byte)1);
            a.Rows.Add(2, 2, 2, 1, "EST", 2, (byte)1);
            a.Rows.Add(3, 3, 3, 2, "MANG", 1, (byte)1);
            DataTable t = Tabla(ds, "ResultadoRevision", ("idObjRevision", typeof(int)), ("idObjAtributoRevision", typeof(int)), ("idObjEquipamiento", typeof(int)));
            t.Rows.Add(1, 1, 1, 2, 1, 1);
            t.Rows.Add(2, 2, 2, 2, 2, 1);
            AbrirRevision(ds);
            // The equipment -1001 was just added: its results are not saved yet.
            t.Rows.Add(3, 3, 3, 2, 1, -1001);
            AtributoRevisionNE ne = new AtributoRevisionNE();

            Assert.Equal(new[] { "PRES", "EST" }, ne.GetAllEquipoRevision(2, 1, "Orden ASC", true).Select(x => x.Codigo));
            Assert.Equal(new[] { "PRES" }, ne.GetAllEquipoRevision(2, -1001, "Orden ASC", true).Select(x => x.Codigo));
            Assert.Empty(ne.GetAllEquipoRevision(2, 7, "Orden ASC", true));
            Assert.Empty(ne.GetAllEquipoRevisionDataRow(2, 7, "Orden ASC", true));
        }

        [Fact]
        public void AlRevisarUnEquipoSeMarcaSuResultado_NoElDeOtroConLaMismaClaveEnLaCache()
        {
            DataSet ds = new DataSet("Revision");
            DataTable t = Tabla(ds, "ResultadoRevision", ("idObjRevision", typeof(int)), ("idObjAtributoRevision", typeof(int)), ("idObjEquipamiento", typeof(int)),
                ("tipoaveria", typeof(string)), ("IdObjTecnico", typeof(int)), ("FechaRevision", typeof(DateTime)));
            // Attribute 1 of equipment 23 and attribute 12 of equipment 3 in revision 5: both join to "1235".
            t.Rows.Add(1, 1, 1, 5, 1, 23);
            t.Rows.Add(2, 2, 2, 5, 12, 3);
            Tabla(ds, "Revision");
            AbrirRevision(ds);
            Data.DataService.oDicValoresRevisionEquipo.Clear();
            GestorArchivos.CargarDiccionarios(ds);
            DataTable a = Tabla(new DataSet(), "AtributoRevision", ("TipoValores", typeof(int)), ("Codigo", typeof(string)));
            a.Rows.Add(12, 12, 12, 0, "EST");
            int revisados = 0;

            Assert.True(new EquipamientoNE().RevisarEquipoPorId(3, 5, ref revisados, null, a.Rows.Cast<DataRow>().ToList(), false, new Dictionary<int, ValorPredefinidoAtrib>()));
            Assert.Equal("REVISAR", t.Rows[1]["tipoaveria"]);
            Assert.Equal(DBNull.Value, t.Rows[0]["tipoaveria"]);
        }

        [Fact]
        public void UnaAccionSeEjecutaCuandoSeCumpleSuCondicionConMayorOIgual_MenorOIgual_OMenor()
        {
            DataSet ds = new DataSet("Revision");
            Tabla(ds, "AtributoRevision", ("IdObjTipoEquipamiento", typeof(int)), ("codigo", typeof(string)), ("TipoValores", typeof(int))).Rows.Add(1, 1, 1, 3, "PRES", 0);
            AbrirRevision(ds);
            GestorArchivos.ArchivoDat.Ds = new DataSet("Datos");
            Tabla(GestorArchivos.ArchivoDat.Ds, "ValorPredefinidoAtrib", ("IdObjAtributoRevision", typeof(int)), ("Valor", typeof(string))).Rows.Add(4, 4, 4, 1, "SI");
            AccionValorPredefinidoAtribNE ne = new AccionValorPredefinidoAtribNE(null);
            string Ejecutar(string condicion, string presion)
            {
                var accion = new Dictionary<string, string> { ["PRES"] = presion };
                var valor = new Dictionary<string, string>();
                ne.EjecutarAccion(new AccionValorPredefinidoAtrib { IdObjValorPredefinidoAtrib = 4, ExpresionCondicion = condicion, ExpresionAccion = "[R]EST=OK" }, ref accion, ref valor, 3);
                return accion.GetValueOrDefault("EST");
            }

            Assert.Equal("OK", Ejecutar("[R]PRES>=5", "5"));
            Assert.Equal("OK", Ejecutar("[R]PRES<=5", "5"));
            Assert.Null(Ejecutar("[R]PRES<5", "6"));
        }

        [Fact]
        public void SinLosDetallesDeZonaLaZonaNoSeDaPorProgramada()
        {
            AbrirRevision(new DataSet("Revision"));
            GestorArchivos.ArchivoDat.Ds = new DataSet("Datos");
            Tabla(GestorArchivos.ArchivoDat.Ds, "ProgramacionCentro", ("IdObjRevision", typeof(int)), ("IdObjCentro", typeof(int)), ("CodigoRevision", typeof(string)),
                ("IdObjSeguimientoInternoEquipo", typeof(int)), ("IdObjZona", typeof(int)), ("fechaPrevista", typeof(DateTime)), ("IdObjTipoEquipamiento", typeof(int)))
                .Rows.Add(1, 1, 1, 20, 1, "REV-0001", 0, 2, new DateTime(2026, 12, 16), 3);

            Assert.ThrowsAny<Exception>(() => new RevisionNE().EstaProgramadoServerZona(new DateTime(2026, 12, 16), 1, 1, 2, "REV-0001"));
        }

        [Fact]
        public void SinZonaLaListaDeEquiposTomaLasRevisionesDelSistemaEnTodasLasZonasDelCentro()
        {
            DataSet general = new DataSet("Datos");
            Tabla(general, "Config", ("RequierePlanificacionTrabajoTecnico", typeof(byte))).Rows.Add(1, 1, 1, (byte)1);
            DataTable tipos = Tabla(general, "TipoEquipamiento", ("IdObjTipoEquipamiento_Padre", typeof(int)));
            tipos.Rows.Add(3, 3, 3, null);
            tipos.Rows.Add(1, 1, 1, 3);
            DataSet ds = new DataSet("Revision");
            DataTable prog = Tabla(ds, "ProgRevisionEq", ("IdObjCentro", typeof(int)), ("IdObjZona", typeof(int)), ("IdObjTipoEquipamiento", typeof(int)));
            prog.Rows.Add(10, 10, 10, 1, 1, 1);
            prog.Rows.Add(11, 11, 11, 1, 2, 1);
            DataTable revisiones = Tabla(ds, "Revision", ("IdObjProgRevisionEq", typeof(int)), ("FechaPrevista", typeof(string)), ("codigo", typeof(string)), ("IdObjGrupoTecnico", typeof(int)));
            DateTime fecha = new DateTime(2026, 12, 16);
            revisiones.Rows.Add(20, 20, 20, 10, fecha.ToShortDateString2(), "REV-0001", 1);
            revisiones.Rows.Add(21, 21, 21, 11, fecha.ToShortDateString2(), "REV-0001", 1);
            AbrirRevision(ds);
            GestorArchivos.ArchivoDat.Ds = general;
            new ConfigNE().ClearCache();

            Assert.Equal(new[] { 20, 21 }, new RevisionNE().GetRevisionesCentroTipoEquipamientoSistemaNew(1, 3, fecha, 1, 0, "REV-0001").OrderBy(r => r));
            Assert.Equal(new[] { 21 }, new RevisionNE().GetRevisionesCentroTipoEquipamientoSistemaNew(1, 3, fecha, 1, 2, "REV-0001"));
        }
    }
}
