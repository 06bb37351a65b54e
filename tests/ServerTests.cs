using System;
using System.Data;
using System.IO;
using System.Linq;
using Entidades;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app's sync jobs through its own client (DataProvider, SyncroServiceCliente) against the
    /// server stand-in (stubs/Server), which starts from its data file ServidorDatos.xml and keeps
    /// its store in TECNICOS_SERVER_DIR (here a new temporary folder), with the local store of AlmacenLocal.
    /// NegocioTestsCorrectivos and NegocioTestsIntervenciones use its helpers too.
    /// </summary>
    [Collection("Almacen local")]
    public class ServerTests
    {
        static ServerTests()
        {
            Environment.SetEnvironmentVariable("TECNICOS_SERVER_DIR", Path.Combine(Path.GetTempPath(), "tecnicos-servidor-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE", null);
            // The app installed on the device, as the device stand-in does from its manifest.
            Android.App.Application.Context.PackageName = "com.aaaaaaaaaaaaaa";
            Android.Content.PM.PackageManager.Instalar("com.aaaaaaaaaaaaaa", "1.0", 1);
        }

        /// <summary>A new device: nothing in memory, and logged in (full sync) as this user.</summary>
        internal static string IniciarSesion(string usuario, string password)
        {
            GestorArchivos.ArchivoDat = new Datos.ArchivoDat();
            GestorArchivos.ArchivoCambios = new Datos.ArchivoCambios();
            GestorArchivos.CloseZonaRevision();
            Data.Cache.ClearCache();
            DataProvider.ResetValues();
            string mensaje = "", mensajePrivoLor = "", token = Guid.NewGuid().ToString();
            DataProvider.dicTokensLogin[token] = true;
            DataProvider.Sincronizar(ref mensaje, ref mensajePrivoLor, usuario, password, true, true, token);
            return mensaje;
        }

        /// <summary>The device's changes sent to the server (the app's general sync); its message.</summary>
        internal static string Sincronizar()
        {
            double porc = 0;
            string mensaje = "", mensajePrivoLor = "";
            Assert.True(DataProvider.UpdateGeneral(false, ref porc, ref mensaje, ref mensajePrivoLor));
            return mensaje;
        }

        /// <summary>The server stand-in's store.</summary>
        internal static string Servidor() => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TECNICOS_SERVER_DIR"), "ServidorDatos.xml"));

        static DataRow Zona(string codigo) =>
            GestorArchivos.ArchivoDat.Ds.Tables["Zona"].AsEnumerable().FirstOrDefault(z => z.RowState != DataRowState.Deleted && z["codigo"] as string == codigo);

        [Fact]
        public void SinServidorElTecnicoEntraConSusDatosLocales()
        {
            Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
            Environment.SetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE", "1");
            try
            {
                // The first call finds the server unreachable; the next login is offline.
                Exception e = Assert.ThrowsAny<Exception>(() => IniciarSesion("tecnico", "1234"));
                Assert.Contains("corte en la conexion", e.Message);
                Assert.True(DataProvider.Desconectado);
                Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
                Assert.Equal(2, GestorArchivos.ArchivoDat.Ds.Tables["Centro"].Rows.Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE", null);
            }
        }

        [Fact]
        public void LaSincronizacionCompletaBajaLosDatosDelTecnicoYSusCambiosSubenYLosVeOtroCliente()
        {
            Assert.Equal("OK", IniciarSesion("tecnico", "1234"));
            DataSet ds = GestorArchivos.ArchivoDat.Ds;
            Assert.Equal(1, DataProvider.IdObjTecnico);
            Assert.Equal(new[] { 1, 2 }, DataProvider.GruposTecnico.OrderBy(g => g).ToArray());
            Assert.Equal(2, ds.Tables["Centro"].Rows.Count);
            Assert.Equal("REV-0001", ds.Tables["RevisionPlanificadaTecnico"].Rows[0]["codigo"]);

            // A zone made on the device gets a temporary id, and the server's one once sent.
            Zona nueva = new Zona { Codigo = "Z04", Descripcion = "Cuarto de calderas", IdObjCentro = 1 };
            Assert.True(new Negocio.ZonaNE().Guardar(ref nueva));
            Assert.True(Convert.ToInt32(Zona("Z04")["IdObjeto"]) < 0);
            Assert.Equal("OK", Sincronizar());
            int idServidor = Convert.ToInt32(Zona("Z04")["IdObjeto"]);
            Assert.Equal(5, idServidor);

            // Another technician's device sees it; it gets his own groups only.
            Assert.Equal("OK", IniciarSesion("tecnico2", "abcd"));
            Assert.Equal(2, DataProvider.IdObjTecnico);
            Assert.Equal(new[] { 1 }, DataProvider.GruposTecnico);
            Assert.Equal("Cuarto de calderas", Zona("Z04")["descripcion"]);
            Assert.Equal(idServidor, Convert.ToInt32(Zona("Z04")["IdObjeto"]));
        }

        [Fact]
        public void LosCambiosQueSeEnvianConUnaFilaBorrada_MarcanComoInsertadaLaFilaDeIdTemporalQueNoLoEstaba()
        {
            DataSet ds = new DataSet("Datos");
            DataTable zonas = AlmacenLocal.Tabla(ds, "Zona", ("descripcion", typeof(string)));
            DataRow borrada = zonas.Rows.Add(3, 3, 3, "Sotano");
            DataRow nueva = zonas.Rows.Add(-1, -1, -1, "Cuarto de calderas");
            ds.AcceptChanges();
            borrada.Delete();
            nueva["descripcion"] = "Cuarto de calderas norte";

            int filas = 0, capturas = 0;
            bool gps = false, actividad = false;
            Sincronizacion.SyncroServiceCliente.ControlarDatosEnviados(ref ds, ref filas, ref capturas, ref gps, ref actividad);
            Assert.Equal(DataRowState.Added, nueva.RowState);
            Assert.Equal(DataRowState.Deleted, borrada.RowState);
        }
    }
}
