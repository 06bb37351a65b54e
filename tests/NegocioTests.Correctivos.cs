using System;
using System.Data;
using System.Linq;
using Negocio;
using Xunit;
using static Tests.ServerTests;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>
    /// The rules the corrective pages rest on, through the app's own client against the server stand-in
    /// (with ServerTests' helpers): a work time, material, photo or equipment link removed before it was uploaded is not
    /// sent, and a closed order (state 3, closed, signed) is what the upload sends as a pre-close; and, on a store in a
    /// temporary folder (as NegocioTests), the code of a new order.
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsCorrectivos
    {
        [Fact]
        public void UnTiempoUnMaterialUnaFotoYUnEquipoQuitadosAntesDeSubirlosNoLleganAlServidor()
        {
            Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
            AccionCorrectivaNE ne = new AccionCorrectivaNE();
            ne.AgregarTiempo(DateTime.Today, 1, "Revision del manometro", 1, 0, 1, 1);
            ne.AgregarTiempo(DateTime.Today, 1, "Tiempo anotado por error", 2, 0, 1, 1);
            ne.AgregarMaterial(1, "ART-002", 1, pObservaciones: "Material anotado por error");
            ne.AgregarImagen(1, "Foto hecha por error", new byte[] { 1, 2, 3 });
            ne.AgregarEquipo(1, 31);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            int idError = ne.GetAccionTiempos(1).Single(t => t.Field<string>("descripciontrabajo") == "Tiempo anotado por error").Field<int>("IdObjeto");
            ne.QuitarTiempo(1, idError);
            ne.QuitarMaterial(ne.GetAccionMateriales(1).Single().Field<int>("IdObjeto"));
            ne.QuitarImagen(ne.GetImagenes(1).Single().Field<int>("IdObjeto"));
            Assert.True(ne.QuitarEquipo(1, 31));
            Global.GuardarCambiosLocalesGeneralDirecto(false);

            Sincronizar();
            Assert.Contains("<descripciontrabajo>Revision del manometro</descripciontrabajo>", Servidor());
            Assert.DoesNotContain("Tiempo anotado por error", Servidor());
            Assert.DoesNotContain("Material anotado por error", Servidor());
            Assert.DoesNotContain("Foto hecha por error", Servidor());
            Assert.DoesNotContain("<IdObjEquipamiento>31</IdObjEquipamiento>", Servidor());

            // A material removed when it is the only change since the last save.
            ne.AgregarMaterial(1, "ART-002", 1, pObservaciones: "Material quitado solo");
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            ne.QuitarMaterial(ne.GetAccionMateriales(1).Single().Field<int>("IdObjeto"));
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            Sincronizar();
            Assert.DoesNotContain("Material quitado solo", Servidor());
        }

        [Fact]
        public void UnEquipoConAnomaliasVinculadoDosVecesAntesDeSubirloLlevaCadaAnomaliaUnaVez()
        {
            Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
            // The anomaly of extinguisher 3 as received from the server, found in revision REV-0001.
            DataRow anomalia = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"].Rows.Find(100);
            anomalia.SetField("CodigoRevision", "REV-0001");
            anomalia.AcceptChanges();
            DataRow equipo = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"].Rows.Find(3);
            AccionCorrectivaNE ne = new AccionCorrectivaNE();

            ne.AgregarEquipo(1, equipo, "", "REV-0001");
            ne.AgregarEquipo(1, equipo, "", "REV-0001");

            Assert.Single(GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAccionCorrectiva"].AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && r.Field<int>("IdObjResultadoRevision") == 100 && r.Field<int>("IdObjAccionCorrectiva") == 1));
        }

        [Fact]
        public void UnKitDeUnPedidoTieneStockAunqueOtroPedidoDelKitLleveOtroComponenteSinStock()
        {
            DataSet ds = new DataSet("Datos");
            Tabla(ds, "Tecnico", ("IdAlmacen", typeof(string))).Rows.Add(1, 1, 1, "1");
            DataTable stock = Tabla(ds, "StockMovil", ("CodigoArticulo", typeof(string)), ("IdAlmacen", typeof(int)), ("ControlStock", typeof(int)),
                ("Stock", typeof(double)), ("StockNegativo", typeof(int)), ("EsKit", typeof(int)));
            stock.Rows.Add(1, 1, 1, "KIT-1", 1, 1, 0d, 0, 1);
            stock.Rows.Add(2, 2, 2, "COMP-A", 1, 1, 5d, 0, 0);
            stock.Rows.Add(3, 3, 3, "COMP-B", 1, 1, 0d, 0, 0);
            DataTable componentes = Tabla(ds, "StockMovilComponenteKit", ("CodigoArticuloKit", typeof(string)), ("CodigoArticulo", typeof(string)),
                ("IdAlmacen", typeof(int)), ("IdPedidoKit", typeof(int)), ("ControlStock", typeof(int)), ("CantComponenteKit", typeof(double)),
                ("CantComponenteKitDesglose", typeof(double)), ("Stock", typeof(double)), ("StockNegativo", typeof(int)));
            // The kit of order 7 takes one COMP-A; that of order 8, one COMP-B.
            componentes.Rows.Add(1, 1, 1, "KIT-1", "COMP-A", 1, 7, 1, 1d, 1d, 5d, 0);
            componentes.Rows.Add(2, 2, 2, "KIT-1", "COMP-B", 1, 8, 1, 1d, 1d, 0d, 0);
            AbrirAlmacen("kits1", ds);

            string sinStock = "";
            Assert.True(new StockMovilNE().TieneStockComponentes("KIT-1", ref sinStock, 2, 7));
            Assert.Equal("", sinStock);
        }

        [Fact]
        public void ElConsumoDeUnArticuloDeDosListadosConElMismoCodigoDeTrabajoSeCuentaUnaVez()
        {
            DataSet ds = new DataSet("Datos");
            DataTable t = Tabla(ds, "MaterialPrevisionEntidadListado", ("IdObjProducto", typeof(string)), ("articulo", typeof(string)), ("unidadesprevistas", typeof(double)),
                ("unidadesconsumidas", typeof(double)), ("identidad", typeof(int)), ("tipoentidad", typeof(int)), ("codigotrabajo", typeof(string)), ("id_sincro", typeof(string)));
            // Two orders with the code AC-1, each with a listing of ART-001.
            t.Rows.Add(1, 1, 1, "ART-001", "Manometro", 2d, 0d, 7, 1, "AC-1", "");
            t.Rows.Add(2, 2, 2, "ART-001", "Manometro", 2d, 0d, 8, 1, "AC-1", "");
            AbrirAlmacen("previsiones1", ds);
            MaterialPrevisionEntidadListadoNE ne = new MaterialPrevisionEntidadListadoNE();

            Assert.Equal("", ne.ActualizarUnidadesConsumidas("ART-001", "AC-1", 2));
            Assert.All(ne.GetAll("CodigoTrabajo='AC-1'"), l => Assert.Equal(2d, l.UnidadesConsumidas));
        }

        [Fact]
        public void UnCorrectivoCerradoYFirmadoSeEnviaComoPrecierre()
        {
            Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
            DataRow correctivo = new AccionCorrectivaNE().GetAccionCorrectiva(1);
            Assert.Null(Data.DataService.GetPreCierreGeneral());

            // What the closing page leaves on the order.
            correctivo.SetField("IdObjEstadoCorrectivo", 3);
            correctivo.SetField<byte>("cerrada", 1);
            correctivo.SetField("firma", new byte[] { 1, 2, 3 });
            DataSet precierre = Data.DataService.GetPreCierreGeneral();
            Assert.NotNull(precierre);
            Assert.Equal(1, precierre.Tables["AccionCorrectiva"].Rows[0].Field<int>("IdObjeto"));

            // An order still open is not a pre-close.
            correctivo.SetField("IdObjEstadoCorrectivo", 2);
            Assert.Null(Data.DataService.GetPreCierreGeneral());
        }

        [Fact]
        public void UnCorrectivoNuevoDeUnCentroSinSerieDeCorrectivosSigueLaNumeracionDeLaSeriePorDefecto()
        {
            DataSet ds = new DataSet("Datos");
            AlmacenLocal.Tabla(ds, "Centro", ("idObjCliente", typeof(string)), ("idObjSerie_Correctivo", typeof(int)), ("descripcion", typeof(string)))
                .Rows.Add(10, 10, 10, "", 0, "Hospital");
            AlmacenLocal.Tabla(ds, "Serie", ("Codigo", typeof(string)), ("tipo", typeof(int)), ("predefinido", typeof(byte)))
                .Rows.Add(3, 3, 3, "COR", 1, (byte)1);
            DataTable correctivos = AlmacenLocal.Tabla(ds, "AccionCorrectiva", ("Codigo", typeof(string)), ("Numero", typeof(int)), ("IdObjSerie", typeof(int)), ("FechaRegistro", typeof(DateTime)));
            string anio = DateTime.Today.ToString("yy");
            // Orders of this year in the default series; the second is then deleted (a pushed deletion).
            correctivos.Rows.Add(1, 1, 1, "COR/" + anio + "/00004/T", 4, 3, DateTime.Today);
            correctivos.Rows.Add(2, 2, 2, "COR/" + anio + "/00002/T", 2, 3, DateTime.Today);
            AlmacenLocal.AbrirAlmacen("correctivos1", ds);
            correctivos.Rows.Find(2).Delete();

            DataRow nuevo = correctivos.NewRow();
            Assert.Equal("COR/" + anio + "/00005/T", new AccionCorrectivaNE().GenerarCodigoSiguiente(ref nuevo, 10, DateTime.Today));
            Assert.Equal(3, nuevo["IdObjSerie"]);
            Assert.Equal(5, nuevo["Numero"]);
        }

        [Fact]
        public void UnDocumentoExternoLeidoDelAlmacenLlevaSuId()
        {
            DataSet ds = new DataSet("Datos");
            AlmacenLocal.Tabla(ds, "DocumentosprivoLor", ("CodigoDocumentoprivoLor", typeof(string)), ("IdEntidadprivoLor", typeof(int)),
                ("TipoEntidadTelrator", typeof(int)), ("IdEntidadTelrator", typeof(string))).Rows.Add(7, 7, 7, "PED-7", 3, 1, "AC26-00001");
            AlmacenLocal.AbrirAlmacen("correctivos3", ds);
            Assert.Equal(7, new DocumentosprivoLorNE().GetAll().Single().IdObjeto);
        }
    }
}
