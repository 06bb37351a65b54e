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
            taller.Rows.Add(1, 1, 1, "TA-SIN-FECHA", DBNull.Value, 1, DBNull.Value);
            taller.Rows.Add(2, 2, 2, "TA-CERRADO", new DateTime(2026, 12, 10, 9, 0, 0), 4, DBNull.Value);
            taller.Rows.Add(3, 3, 3, "TA-TARDE", new DateTime(2026, 12, 15, 16, 0, 0), 2, DBNull.Value);
            taller.Rows.Add(4, 4, 4, "TA-TEMPRANO", new DateTime(2026, 12, 15, 9, 0, 0), 1, DBNull.Value);
            DataTable enlaces = Tabla(ds, "TallerEquipamiento", ("IdObjTaller", typeof(int)), ("IdObjEquipamiento", typeof(int)));
            enlaces.Rows.Add(1, 1, 1, 3, 10);
            enlaces.Rows.Add(2, 2, 2, 3, 11);
            enlaces.Rows.Add(3, 3, 3, 3, 99);
            DataTable equipos = Tabla(ds, "EquipamientoGeneral", ("codigo", typeof(string)));
            equipos.Rows.Add(10, 10, 10, "EXT-10");
            equipos.Rows.Add(11, 11, 11, "EXT-11");
            AbrirAlmacen("recogidas1", ds);

            var filas = new TallerNE().GetAllDataRow();

            Assert.Equal(new[] { "TA-TEMPRANO", "TA-TARDE", "TA-SIN-FECHA" }, filas.Select(f => f.Field<string>("codigo")).ToArray());
            Assert.Equal(2, filas[1].Field<int>("TotalEquipos"));
            Assert.Equal(0, filas[0].Field<int>("TotalEquipos"));
        }
    }
}
