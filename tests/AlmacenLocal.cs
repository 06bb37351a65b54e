using System;
using System.Data;
using System.IO;
using Datos;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests that run the app's local store in this process (DatosTests, ServerTests, NegocioTests*) run one at a
    /// time, in the collection "Almacen local".
    /// </summary>
    [CollectionDefinition("Almacen local")]
    public class ColeccionAlmacenLocal : ICollectionFixture<AlmacenLocal>
    {
    }

    /// <summary>
    /// The local store of the collection "Almacen local", in a temporary folder. The store keeps its files by the
    /// app's personal folder (on this system $HOME/Documents), the device's shared storage is TECNICOS_DATA_DIR:
    /// both point at that folder, set before the collection's first test. Its tests read the helpers below through
    /// `using static Tests.AlmacenLocal`.
    /// </summary>
    public class AlmacenLocal
    {
        public AlmacenLocal()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "tecnicos-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(carpeta, "Documents"));
            Environment.SetEnvironmentVariable("HOME", carpeta);
            Environment.SetEnvironmentVariable("TECNICOS_DATA_DIR", carpeta);
        }

        /// <summary>A table of the store: its keys IdObjeto (the primary key), IdCliente and IdServer, then these columns.</summary>
        internal static DataTable Tabla(DataSet ds, string nombre, params (string, Type)[] columnas)
        {
            DataTable t = ds.Tables.Add(nombre);
            foreach (string c in new[] { "IdObjeto", "IdCliente", "IdServer" })
                t.Columns.Add(c, typeof(int));
            foreach (var (c, tipo) in columnas)
                t.Columns.Add(c, tipo);
            t.PrimaryKey = new[] { t.Columns["IdObjeto"] };
            return t;
        }

        /// <summary>The technician's general store opened on ds (its rows as loaded, no changes yet).</summary>
        internal static void AbrirAlmacen(string tecnico, DataSet ds)
        {
            ds.AcceptChanges();
            GestorArchivos.IdTecnico = tecnico;
            GestorArchivos.ArchivoDat = new ArchivoDat { Ds = ds };
            GestorArchivos.ArchivoCambios = new ArchivoCambios();
            GestorArchivos.Open();
        }
    }
}
