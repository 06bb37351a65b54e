/*
 * These tests check the notice rules against a local store. Each test builds a DataSet with Tabla,
 * where every row starts with three id values, here all set to the row's id. It then opens the set
 * with AbrirAlmacen under its own name and calls the business classes directly.
 */
using System;
using System.Data;
using Negocio;
using Xunit;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>The rules the notice screens rest on (004), on a store in a temporary folder (as NegocioTests).</summary>
    [Collection("Almacen local")]
    public class NegocioTestsAviso
    {
        [Fact]
        public void LaFirmaDelClienteAlCerrarUnAvisoLaPideSuPropiaConfiguracion()
        {
            DataSet ds = new DataSet("Datos");
            // The Aviso flag is 1 and the AccionCorrectiva flag is 0, so each document type must
            // read its own column.
            Tabla(ds, "Config", ("firmaObligatoriaClientePreCierreAviso", typeof(byte)), ("firmaObligatoriaClientePreCierreAccionCorrectiva", typeof(byte)))
                .Rows.Add(1, 1, 1, (byte)1, (byte)0);
            AbrirAlmacen("avisos1", ds);
            // Clears the config cache so the checks read this store's config rather than a value
            // cached by an earlier test.
            new ConfigNE().ClearCache();

            Assert.True(ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.Aviso));
            Assert.False(ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.AccionCorrectiva));
        }

        [Fact]
        public void LasActividadesYLosMensajesDeUnAvisoNoSeMezclan()
        {
            DataSet ds = new DataSet("Datos");
            // Activities and messages share the AvisoActividad table; tipoAviso 1 marks the
            // activity and 2 the message.
            Tabla(ds, "Aviso", ("Codigo", typeof(string))).Rows.Add(1, 1, 1, "AV-1");
            DataTable actividades = Tabla(ds, "AvisoActividad", ("IdObjAviso", typeof(int)), ("fecha", typeof(DateTime)), ("nombre", typeof(string)), ("descripcion", typeof(string)), ("tipoAviso", typeof(int)), ("id_sincro", typeof(string)));
            actividades.Rows.Add(1, 1, 1, 1, DateTime.Today, "Oficina", "Goteo en la BIE", 1, "");
            actividades.Rows.Add(2, 2, 2, 1, DateTime.Today, "Oficina", "Pasamos el jueves", 2, "");
            Tabla(ds, "AvisoDocumento", ("IdObjAviso", typeof(int)));
            AbrirAlmacen("avisos2", ds);
            AvisoNE ne = new AvisoNE();

            Assert.Equal("Goteo en la BIE", ne.GetAvisoActividad(1, 1)["descripcion"]);
            // Row 2 belongs to notice 1 but is a message, so asking for it as an activity gives
            // null.
            Assert.Null(ne.GetAvisoActividad(1, 2));
            Assert.Equal("Pasamos el jueves", ne.GetAvisoMensaje(1, 2)["descripcion"]);
            Assert.Null(ne.GetAvisoMensaje(1, 1));

            // Removes row 2 by its id. Afterwards the message list is empty and the activity alone
            // remains.
            ne.QuitarActividadMensaje(2);
            Assert.Empty(ne.GetAvisoMensajes(1));
            Assert.Single(ne.GetAvisoActividades(1));
        }
    }
}
