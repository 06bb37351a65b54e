/*
 * Saves a technician's data set through GestorArchivos, edits it in memory, saves only the edits,
 * then reloads from disk and checks every row state and original value. The test is in the Almacen
 * local collection, so xUnit never runs it in parallel with the other tests that share
 * GestorArchivos's static state.
 */
using System;
using System.Data;
using System.IO;
using Data;
using Datos;
using Xunit;
using static Tests.AlmacenLocal;

namespace Tests
{
    /// <summary>
    /// The local store (001) and the entities (002) through the program's own code, on the store in a
    /// temporary folder (AlmacenLocal).
    /// </summary>
    [Collection("Almacen local")]
    public class DatosTests
    {
        /// <summary>The store names its files by appending them to this path.</summary>
        static string Archivos => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Builds the smallest data set the store is given here. Area has two rows: the first value
        /// of each row is the one later found by key and read back as IdObjeto. AcceptChanges marks
        /// every row Unchanged, so only the later edits count as changes.
        /// </summary>
        static DataSet DatosTecnico()
        {
            DataSet ds = new DataSet("Datos");
            DataTable area = Tabla(ds, "Area", ("codigo", typeof(string)), ("descripcion", typeof(string)));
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
            // GestorArchivos holds the technician id, the data file and the change file as static
            // state. Each is set before the first save, and the two files are replaced again
            // before the reload.
            GestorArchivos.IdTecnico = "tecnico1";
            GestorArchivos.ArchivoDat = new ArchivoDat { Ds = DatosTecnico() };
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            Assert.True(GestorArchivos.GuardarArchivoDat(false, true));
            Assert.True(File.Exists(Archivos + "Datatecnico1.dat"));

            DataTable area = GestorArchivos.ArchivoDat.Ds.Tables["Area"];
            // One change of each kind: a modified field, a deleted row and an added row with key
            // -1. The reload must bring back all three row states.
            area.Rows.Find(1)["descripcion"] = "Planta primera";
            area.Rows.Find(2).Delete();
            area.Rows.Add(-1, -1, -1, "A3", "Azotea");
            DataService.PermitirGuardar = true;
            Assert.True(GestorArchivos.GuardarArchivoCambios());

            // The app starts again: the data file is read, then its pending changes on top.
            GestorArchivos.ArchivoDat = new ArchivoDat();
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            // Only CargarArchivoDat is called, yet the checks below expect the saved edits. So
            // loading applies the change file on top of the data file.
            Assert.True(GestorArchivos.CargarArchivoDat());

            area = GestorArchivos.ArchivoDat.Ds.Tables["Area"];
            Assert.Equal(DataRowState.Modified, area.Rows.Find(1).RowState);
            Assert.Equal("Planta primera", area.Rows.Find(1)["descripcion"]);
            Assert.Equal("Planta baja", area.Rows.Find(1)["descripcion", DataRowVersion.Original]);
            // A deleted row can't be found by key, so it is selected by its row state. Its fields
            // can then be read only through the Original version.
            DataRow borrada = Assert.Single(area.Select("", "", DataViewRowState.Deleted));
            Assert.Equal(2, borrada["IdObjeto", DataRowVersion.Original]);
            Assert.Equal(DataRowState.Added, area.Rows.Find(-1).RowState);
            Assert.Equal("A3", area.Rows.Find(-1)["codigo"]);
        }
    }
}
