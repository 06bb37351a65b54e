using System;
using System.Data;
using System.IO;
using System.Linq;
using Negocio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the corrective pages rest on, through the app's own client against the server stand-in
    /// (as ServerTests): a work time removed before it was uploaded is not sent, and a closed order (state 3,
    /// closed, signed) is what the upload sends as a pre-close.
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsCorrectivos
    {
        static NegocioTestsCorrectivos()
        {
            // The local store and the server stand-in's folders, as ServerTests sets them.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ServerTests).TypeHandle);
        }

        /// <summary>A new device logged in (full sync) as the corrective's technician.</summary>
        static void IniciarSesion()
        {
            GestorArchivos.ArchivoDat = new Datos.ArchivoDat();
            GestorArchivos.ArchivoCambios = new Datos.ArchivoCambios();
            DataProvider.ResetValues();
            string mensaje = "", mensajePrivoLor = "", token = Guid.NewGuid().ToString();
            DataProvider.dicTokensLogin[token] = true;
            DataProvider.Sincronizar(ref mensaje, ref mensajePrivoLor, "tecnico", "1234", true, true, token);
            Assert.Equal("OK", mensaje);
        }

        static string Servidor() => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TECNICOS_SERVER_DIR"), "ServidorDatos.xml"));

        [Fact]
        public void UnTiempoQuitadoAntesDeSubirloNoLlegaAlServidor()
        {
            IniciarSesion();
            AccionCorrectivaNE ne = new AccionCorrectivaNE();
            ne.AgregarTiempo(DateTime.Today, 1, "Revision del manometro", 1, 0, 1, 1);
            ne.AgregarTiempo(DateTime.Today, 1, "Tiempo anotado por error", 2, 0, 1, 1);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            int idError = ne.GetAccionTiempos(1).Single(t => t.Field<string>("descripciontrabajo") == "Tiempo anotado por error").Field<int>("IdObjeto");
            ne.QuitarTiempo(1, idError);
            Global.GuardarCambiosLocalesGeneralDirecto(false);

            double porc = 0;
            string mensaje = "", mensajePrivoLor = "";
            Assert.True(DataProvider.UpdateGeneral(false, ref porc, ref mensaje, ref mensajePrivoLor));
            Assert.Contains("<descripciontrabajo>Revision del manometro</descripciontrabajo>", Servidor());
            Assert.DoesNotContain("Tiempo anotado por error", Servidor());
        }

        [Fact]
        public void UnCorrectivoCerradoYFirmadoSeEnviaComoPrecierre()
        {
            IniciarSesion();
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
    }
}
