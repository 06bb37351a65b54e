/*
 * These tests check the pickup and workshop listings against a local store. Each test builds its
 * tables with Tabla, opens them with AbrirAlmacen, and compares what TallerNE or CentroNE returns
 * with the order and contents expected from the rows.
 */
using System;
using System.Data;
using System.Linq;
using Negocio;
using Xunit;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>The rules the pickup, delivery and workshop jobs rest on.</summary>
    [Collection("Almacen local")]
    public class NegocioTestsRecogida
    {
        [Fact]
        public void ElListadoDeTallerDejaFueraLosCerradosPoneAntesLosFechadosYCuentaSusEquipos()
        {
            DataSet ds = new DataSet("Datos");
            DataTable taller = Tabla(ds, "Taller", ("codigo", typeof(string)), ("FechaPrevista", typeof(DateTime)), ("IdObjEstadoTaller", typeof(int)), ("TotalEquipos", typeof(int)));
            // The undated job has DBNull as its date. TotalEquipos starts as DBNull in every row
            // and is filled in by the listing.
            taller.Rows.Add(1, 1, 1, "TA-SIN-FECHA", DBNull.Value, 1, DBNull.Value);
            // The row in state 4, TA-CERRADO, is the one the listing must leave out.
            taller.Rows.Add(2, 2, 2, "TA-CERRADO", new DateTime(2026, 12, 10, 9, 0, 0), 4, DBNull.Value);
            taller.Rows.Add(3, 3, 3, "TA-TARDE", new DateTime(2026, 12, 15, 16, 0, 0), 2, DBNull.Value);
            taller.Rows.Add(4, 4, 4, "TA-TEMPRANO", new DateTime(2026, 12, 15, 9, 0, 0), 1, DBNull.Value);
            DataTable enlaces = Tabla(ds, "TallerEquipamiento", ("IdObjTaller", typeof(int)), ("IdObjEquipamiento", typeof(int)));
            enlaces.Rows.Add(1, 1, 1, 3, 10);
            enlaces.Rows.Add(2, 2, 2, 3, 11);
            // Workshop 3 links equipment 10, 11 and 99. Only 10 and 11 exist in
            // EquipamientoGeneral.
            enlaces.Rows.Add(3, 3, 3, 3, 99);
            DataTable equipos = Tabla(ds, "EquipamientoGeneral", ("codigo", typeof(string)));
            equipos.Rows.Add(10, 10, 10, "EXT-10");
            equipos.Rows.Add(11, 11, 11, "EXT-11");
            AbrirAlmacen("recogidas1", ds);

            var filas = new TallerNE().GetAllDataRow();

            // Dated jobs come first, the earlier time on the same day before the later, and the
            // undated job last.
            Assert.Equal(new[] { "TA-TEMPRANO", "TA-TARDE", "TA-SIN-FECHA" }, filas.Select(f => f.Field<string>("codigo")).ToArray());
            // filas[1] is TA-TARDE. Its count is 2, so the link to the missing equipment 99 does
            // not count.
            Assert.Equal(2, filas[1].Field<int>("TotalEquipos"));
            // TA-TEMPRANO has no links, and its count comes back as 0 rather than DBNull.
            Assert.Equal(0, filas[0].Field<int>("TotalEquipos"));
        }

        [Fact]
        public void LosCentrosDeUnaRecogidaNuevaSalenEnElOrdenPedido()
        {
            DataSet ds = new DataSet("Datos");
            DataTable centros = Tabla(ds, "Centro", ("codigo", typeof(string)), ("descripcion", typeof(string)), ("direccion", typeof(string)), ("codpostal", typeof(string)),
                ("EsInventarioSustitucion", typeof(byte)), ("localidad", typeof(string)), ("idObjGrupoTecnico", typeof(int)), ("idObjCliente", typeof(string)), ("activo", typeof(byte)),
                ("latitud", typeof(double)), ("longitud", typeof(double)), ("idObjSerie_Correctivo", typeof(int)), ("idObjSerie_Entrega", typeof(int)), ("idObjSerie_Preventivo", typeof(int)),
                ("idObjSerie_Recogida", typeof(int)), ("idObjSerie_Servicio", typeof(int)), ("idObjSerie_TrabajoTaller", typeof(int)), ("idObjTarifa", typeof(int)), ("observacion", typeof(string)),
                ("provincia", typeof(string)), ("pais", typeof(string)), ("NombreContacto", typeof(string)), ("TelefonoContacto", typeof(string)), ("IdObjAdministrador", typeof(int)),
                ("idObjPresupuesto", typeof(string)), ("numContrato", typeof(string)), ("mail", typeof(string)), ("requierepresupuesto", typeof(byte)), ("idobjTipoBloqueo", typeof(int)),
                ("IdObjEmpresa", typeof(int)));
            // Columns that are not strings default to 0, so the columns each row leaves unset are
            // not DBNull.
            foreach (DataColumn c in centros.Columns)
                if (c.DataType != typeof(string))
                    c.DefaultValue = Convert.ChangeType(0, c.DataType);
            // A customer's many centres, stored in no particular order of name; the last one is inactive.
            for (int i = 1; i <= 300; i++)
            {
                DataRow centro = centros.NewRow();
                centro["IdObjeto"] = i;
                centro["codigo"] = "CEN-" + i;
                // 119 and 300 share no factor, so i*119 % 300 gives each centre a different,
                // scattered description. For example 1 gives 119, 2 gives 238, 3 gives 57, and 300
                // gives 000.
                centro["descripcion"] = "Centro " + (i * 119 % 300).ToString("000");
                centro["idObjCliente"] = "1001";
                // Only centre 300 is inactive, which leaves 299 active centres.
                centro["activo"] = (byte)(i < 300 ? 1 : 0);
                centros.Rows.Add(centro);
            }
            AbrirAlmacen("recogidas2", ds);

            // As the new pickup's page lists them.
            var lista = new CentroNE().GetAll("activo=1", "Descripcion ASC", false);

            // The zero-padded descriptions sort ordinally in number order, and the page's list
            // must match the active ones sorted that way.
            Assert.Equal(centros.Select("activo=1").Select(c => c.Field<string>("descripcion")).OrderBy(d => d, StringComparer.Ordinal), lista.Select(c => c.Descripcion));
        }
    }
}
