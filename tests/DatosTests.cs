using System;
using System.Data;
using System.IO;
using Data;
using Datos;
using Entidades;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The local store (001) and the entities (002) through the program's own code. The store
    /// keeps its files by the app's personal folder (on this system $HOME/Documents), the device's
    /// shared storage is TECNICOS_DATA_DIR: both point at a temporary folder.
    /// </summary>
    [Collection("Almacen local")]
    public class DatosTests
    {
        static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "tecnicos-tests-" + Guid.NewGuid().ToString("N"));
        static readonly string Archivos;

        static DatosTests()
        {
            Directory.CreateDirectory(Path.Combine(Carpeta, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Carpeta);
            Environment.SetEnvironmentVariable("TECNICOS_DATA_DIR", Carpeta);
            // The store names its files by appending them to this path.
            Archivos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        class AreaDatos : ABMDataSet<Area>
        {
            public AreaDatos()
            {
                mstrTableName = "Area";
                mstrKeyField = "IdObjeto";
                mstrOrderField = "codigo";
            }
        }

        static DataSet DatosTecnico()
        {
            DataSet ds = new DataSet("Datos");
            DataTable area = ds.Tables.Add("Area");
            area.Columns.Add("IdObjeto", typeof(int));
            area.Columns.Add("IdCliente", typeof(int));
            area.Columns.Add("IdServer", typeof(int));
            area.Columns.Add("codigo", typeof(string));
            area.Columns.Add("descripcion", typeof(string));
            area.PrimaryKey = new[] { area.Columns["IdObjeto"] };
            area.Rows.Add(1, 1, 1, "A1", "Planta baja");
            area.Rows.Add(2, 2, 2, "A2", "Sótano");
            ds.Tables.Add("ResultadoRevision").Columns.Add("IdObjeto", typeof(int));
            ds.Tables.Add("Equipamiento").Columns.Add("IdObjeto", typeof(int));
            ds.AcceptChanges();
            return ds;
        }

        [Fact]
        public void ElAlmacenGuardaLosDatosDelTecnicoYSusCambiosYLosLeeDeNuevo()
        {
            GestorArchivos.IdTecnico = "tecnico1";
            GestorArchivos.ArchivoDat = new ArchivoDat { Ds = DatosTecnico() };
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            Assert.True(GestorArchivos.GuardarArchivoDat(false, true));
            Assert.True(File.Exists(Archivos + "Datatecnico1.dat"));

            DataTable area = GestorArchivos.ArchivoDat.Ds.Tables["Area"];
            area.Rows.Find(1)["descripcion"] = "Planta primera";
            area.Rows.Find(2).Delete();
            area.Rows.Add(-1, -1, -1, "A3", "Azotea");
            DataService.PermitirGuardar = true;
            Assert.True(GestorArchivos.GuardarArchivoCambios());

            // The app starts again: the data file is read, then its pending changes on top.
            GestorArchivos.ArchivoDat = new ArchivoDat();
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            Assert.True(GestorArchivos.CargarArchivoDat());

            area = GestorArchivos.ArchivoDat.Ds.Tables["Area"];
            Assert.Equal(DataRowState.Modified, area.Rows.Find(1).RowState);
            Assert.Equal("Planta primera", area.Rows.Find(1)["descripcion"]);
            Assert.Equal("Planta baja", area.Rows.Find(1)["descripcion", DataRowVersion.Original]);
            DataRow borrada = Assert.Single(area.Select("", "", DataViewRowState.Deleted));
            Assert.Equal(2, borrada["IdObjeto", DataRowVersion.Original]);
            Assert.Equal(DataRowState.Added, area.Rows.Find(-1).RowState);
            Assert.Equal("A3", area.Rows.Find(-1)["codigo"]);
        }

        [Fact]
        public void ABMDataSetAltaModificacionLecturaYBajaDeUnArea()
        {
            GestorArchivos.IdTecnico = "tecnico2";
            GestorArchivos.ArchivoDat = new ArchivoDat { Ds = DatosTecnico() };
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            GestorArchivos.Open();
            AreaDatos datos = new AreaDatos();

            Area nueva = new Area { Codigo = "A3", Descripcion = "Azotea" };
            Assert.True(datos.Insert(nueva));
            Assert.Equal(-1, nueva.IdObjeto);
            Assert.True(File.Exists(Archivos + "DataChangestecnico2.dat"));

            Area leida = datos.GetByID("-1");
            Assert.Equal("Azotea", leida.Descripcion);
            leida.Descripcion = "Terraza";
            Assert.True(datos.Update(leida));
            Assert.Equal("Terraza", datos.GetByID("-1").Descripcion);
            Assert.Equal(new[] { "A1", "A2", "A3" }, datos.GetAll("", "codigo ASC").ConvertAll(a => a.Codigo));

            Assert.True(datos.Delete(ref leida));
            Assert.Equal(new[] { "A1", "A2" }, datos.GetAll("", "codigo ASC").ConvertAll(a => a.Codigo));
        }
    }
}
