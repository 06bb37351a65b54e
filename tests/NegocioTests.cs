/*
 * Tests drive the business-layer classes against a DataSet that each test builds with Tabla and
 * opens with AbrirAlmacen under its own technician name. Assertions read back both entity objects
 * and the underlying DataRows, so they check row states, keys and filled columns as well as
 * values. The xUnit collection attribute keeps these tests from running in parallel with the other
 * tests in that collection, which share the same static store.
 */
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
    /// The business layer (004) through the program's own code, on a store in a temporary folder
    /// (as DatosTests).
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTests
    {
        /// <summary>
        /// Loads three fault types, where only F2 has pordefecto 1, and opens the store under the
        /// given technician name. That name also appears in the change file's name checked further
        /// down.
        /// </summary>
        static void AbrirTiposFallo(string tecnico)
        {
            DataSet ds = new DataSet("Datos");
            DataTable t = Tabla(ds, "TipoFallo", ("cod", typeof(string)), ("descripcion", typeof(string)), ("observaciones", typeof(string)), ("pordefecto", typeof(byte)), ("id_sincro", typeof(string)));
            t.Rows.Add(1, 1, 1, "F1", "Fuga", "", (byte)0, "");
            t.Rows.Add(2, 2, 2, "F2", "Presión baja", "", (byte)1, "");
            t.Rows.Add(3, 3, 3, "F3", "Caducado", "", (byte)0, "");
            AbrirAlmacen(tecnico, ds);
        }

        [Fact]
        public void GuardarDaDeAltaUnaEntidadNuevaYModificaUnaExistente_GetAllFiltraYOrdena_YEliminarLaQuita()
        {
            AbrirTiposFallo("negocio1");
            TipoFalloNE ne = new TipoFalloNE();

            TipoFallo nuevo = new TipoFallo { Cod = "F4", Descripcion = "Golpe", PorDefecto = 1 };
            // The new entity is saved as an added row that gets IdObjeto -1, and later steps find
            // it again by that id.
            Assert.True(ne.Guardar(ref nuevo));
            Assert.Equal(-1, nuevo.IdObjeto);
            DataRow fila = ne.GetDataTable().Rows.Find(-1);
            Assert.Equal(DataRowState.Added, fila.RowState);
            Assert.Equal("Golpe", fila["descripcion"]);
            // id_sincro was never set on the entity, so a non-empty value here shows that Guardar
            // fills it in.
            Assert.False(string.IsNullOrEmpty((string)fila["id_sincro"]));
            // The change file is named "DataChanges" plus the technician name and is joined to the
            // Personal folder path with no separator.
            Assert.True(System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "DataChangesnegocio1.dat"));

            TipoFallo existente = ne.GetById("2");
            existente.Descripcion = "Presión insuficiente";
            Assert.True(ne.Guardar(ref existente, false, true));
            Assert.Equal("Presión insuficiente", ne.GetById("2").Descripcion);
            // Editing a row that came from the store leaves it Modified rather than Added.
            Assert.Equal(DataRowState.Modified, ne.GetDataTable().Rows.Find(2).RowState);
            // Four rows: the three loaded ones plus F4.
            Assert.Equal(4, ne.GetCount());

            // The filter drops F2 and F4 because their PorDefecto is 1, and descending order on
            // cod leaves F3 and then F1.
            Assert.Equal(new[] { "F3", "F1" }, ne.GetAll("pordefecto = 0", "cod DESC").Select(t => t.Cod));
            Assert.Equal(new[] { "F4", "F3", "F2", "F1" }, ne.GetAllAsync("", "cod DESC").Result.Select(t => t.Cod));
            // Ordering by description shows the edited text of F2 in place of the old one.
            Assert.Equal(new[] { "Caducado", "Fuga", "Golpe", "Presión insuficiente" }, ne.GetAllAsync("", "descripcion asc").Result.Select(t => t.Descripcion));

            nuevo = ne.GetById("-1");
            // Because the row was only ever Added, removing it leaves exactly the three original
            // codes.
            Assert.True(ne.Eliminar(ref nuevo));
            Assert.Equal(new[] { "F1", "F2", "F3" }, ne.GetAll("", "cod ASC").Select(t => t.Cod));
        }

        /// <summary>
        /// Centre 10 points at series 7, whose code is REC. An earlier pickup from this year
        /// already holds number 4 in that series.
        /// </summary>
        [Fact]
        public void GenerarRecogidaCreaLaRecogidaDeLosEquiposConElCodigoDeLaSerieDelCentro()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "Centro", ("idObjCliente", typeof(string)), ("idObjSerie_Recogida", typeof(int)), ("descripcion", typeof(string)))
                .Rows.Add(10, 10, 10, "", 7, "Hospital");
            Tabla(ds, "Serie", ("Codigo", typeof(string)), ("tipo", typeof(int)), ("predefinido", typeof(byte)))
                .Rows.Add(7, 7, 7, "REC", 3, (byte)0);
            Tabla(ds, "EquipamientoGeneral", ("descripcion", typeof(string)))
                .Rows.Add(501, 501, 501, "Extintor 1");
            DataTable recogida = Tabla(ds, "Recogida", ("Codigo", typeof(string)), ("Numero", typeof(int)), ("IdObjSerie", typeof(int)), ("FechaRegistro", typeof(DateTime)),
                ("FechaPrevista", typeof(DateTime)), ("fechaPrevistaFin", typeof(DateTime)), ("fechacierre", typeof(DateTime)), ("IdObjEstadoRecogida", typeof(int)),
                ("IdObjGrupoTecnico", typeof(int)), ("IdObjTecnicoPlanifica", typeof(int)), ("IdObjTecnico", typeof(int)), ("Descripcion", typeof(string)),
                ("IdObjCentro", typeof(int)), ("IdObjTipoEquipamiento", typeof(int)), ("codigorevision", typeof(string)), ("id_sincro", typeof(string)));
            // An earlier pickup of this year in the centre's series: the new one takes the next number.
            recogida.Rows.Add(1, 1, 1, "REC/" + DateTime.Now.ToString("yy") + "/00004/R", 4, 7, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.MinValue, 4,
                0, 0, 0, "", 10, 3, "REV-1", "");
            Tabla(ds, "RecogidaEquipamiento", ("IdObjRecogida", typeof(int)), ("IdObjEquipamiento", typeof(int)), ("revisionplanificada", typeof(byte)),
                ("incidenciatecnico", typeof(byte)), ("completado", typeof(byte)), ("id_sincro", typeof(string)));
            Tabla(ds, "Entrega", ("Codigo", typeof(string)), ("FechaRegistro", typeof(DateTime)), ("IdObjEstadoEntrega", typeof(int)), ("IdObjCentro", typeof(int)),
                ("IdObjTipoEquipamiento", typeof(int)), ("codigorevision", typeof(string)))
                .Rows.Add(20, 20, 20, "ENT-1", DateTime.Now, 1, 10, 3, "REV-1");
            AbrirAlmacen("negocio3", ds);

            RecogidaNE ne = new RecogidaNE();
            Centro centro = new CentroNE().GetByID("10");
            // Of the two equipment ids, only "501" exists in EquipamientoGeneral, while "999" has
            // no row.
            DataRow nueva = ne.GenerarRecogida(centro, new TipoEquipamiento { IdObjeto = 3 }, new List<string> { "501", "999" }, "REV-1", "Generada desde revision REV-1", false, true, 5);

            // The number one above the highest so far (4 + 1 = 5) is padded to five digits and
            // placed between the series code, the two-digit year and the R suffix.
            Assert.Equal("REC/" + DateTime.Now.ToString("yy") + "/00005/R", nueva["Codigo"]);
            Assert.Equal(5, nueva["Numero"]);
            Assert.Equal(1, nueva["IdObjEstadoRecogida"]);
            Assert.Equal(-1, nueva["IdObjeto"]);
            // The lookup by revision code, equipment type 3 and centre 10 returns this same new
            // row object, not the earlier pickup that shares those values.
            Assert.Same(nueva, ne.GetByCodigoRevision("REV-1", 3, 10));
            // Only the equipment known to the store is added, as already collected.
            DataRow equipo = Assert.Single(ds.Tables["RecogidaEquipamiento"].Rows.Cast<DataRow>());
            Assert.Equal(501, equipo["IdObjEquipamiento"]);
            Assert.Equal(-1, equipo["IdObjRecogida"]);
            Assert.Equal((byte)1, equipo["completado"]);
            // The delivery with id 20 matches the pickup's centre, equipment type and revision
            // code, so its id is returned.
            Assert.Equal(20, ne.GetIdObjEntregaTallerRecogida(nueva));
        }

        [Fact]
        public void ElValorPorDefectoDeUnResultadoEsElQueFijaElPlanDeLaRevision()
        {
            AbrirTiposFallo("negocio4");
            DataSet dsRevision = new DataSet("Revision");
            // The default for result 70 is the value "NO" with Conforme 0.
            Tabla(dsRevision, "PredefinidoResultadoRevision", ("IdObjResultadoRevision", typeof(int)), ("Valor", typeof(string)), ("Conforme", typeof(byte)))
                .Rows.Add(1, 1, 1, 70, "NO", (byte)0);
            dsRevision.AcceptChanges();
            // The revision data is set on the static GestorArchivos, so it stays in place after
            // this test ends.
            GestorArchivos.ArchivoDatRevision = new ArchivoDatRevision { Ds = dsRevision };

            ResultadoRevisionNE ne = new ResultadoRevisionNE();
            // conforme starts at 1, so the check that follows shows the method overwrites it.
            byte conforme = 1;
            Assert.Equal("NO", ne.GetValorPorDefectoResultadoRevision(70, ref conforme));
            Assert.Equal(0, conforme);
            conforme = 1;
            // Result 71 has no predefined row, so the value is empty and conforme stays at 1.
            Assert.Equal("", ne.GetValorPorDefectoResultadoRevision(71, ref conforme));
            Assert.Equal(1, conforme);
        }
    }
}
