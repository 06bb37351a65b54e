using System;
using System.IO;
using System.Linq;
using Entidades;
using Negocio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the intervention pages rest on, through the app's own client against the server
    /// stand-in (as ServerTests): a delete after an upload is sent, and an existing row saved with
    /// Guardar's third argument false (not new) is sent too.
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsIntervenciones
    {
        static NegocioTestsIntervenciones()
        {
            // The local store and the server stand-in's folders, as ServerTests sets them.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ServerTests).TypeHandle);
        }

        /// <summary>A new device logged in (full sync) as the Dashboard technician.</summary>
        static void IniciarSesion()
        {
            GestorArchivos.ArchivoDat = new Datos.ArchivoDat();
            GestorArchivos.ArchivoCambios = new Datos.ArchivoCambios();
            DataProvider.ResetValues();
            string mensaje = "", mensajePrivoLor = "", token = Guid.NewGuid().ToString();
            DataProvider.dicTokensLogin[token] = true;
            DataProvider.Sincronizar(ref mensaje, ref mensajePrivoLor, "tecnico2", "abcd", true, true, token);
            Assert.Equal("OK", mensaje);
        }

        static void Sincronizar()
        {
            double porc = 0;
            string mensaje = "", mensajePrivoLor = "";
            Assert.True(DataProvider.UpdateGeneral(false, ref porc, ref mensaje, ref mensajePrivoLor));
        }

        static string Servidor() => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TECNICOS_SERVER_DIR"), "ServidorDatos.xml"));

        [Fact]
        public void UnGastoBorradoTrasSubirloSeBorraEnElServidor()
        {
            IniciarSesion();
            GastoIntervencionTecnicoNE ne = new GastoIntervencionTecnicoNE();
            GastoIntervencionTecnico gasto = new GastoIntervencionTecnico { IdIntervencion = 1, IdTecnico = 2, IdTipoGasto = 1, Importe = 7, Fecha = DateTime.Now, Observaciones = "Aparcamiento" };
            Assert.True(ne.Guardar(ref gasto));
            Sincronizar();
            Assert.Contains("<ob>Aparcamiento</ob>", Servidor());

            gasto = ne.GetAll().Single(g => g.Observaciones == "Aparcamiento");
            Assert.True(ne.Eliminar(ref gasto));
            Sincronizar();
            Assert.DoesNotContain("<ob>Aparcamiento</ob>", Servidor());
        }

        [Fact]
        public void UnInformeExistenteGuardadoComoNoNuevoLlegaAlServidor()
        {
            IniciarSesion();
            InformeAsistenciaNE ne = new InformeAsistenciaNE();
            InformeAsistencia informe = new InformeAsistencia { IdVincu = 1, IdTipoFallo = 1, IdCausa = 1, IdTecnicoResponsable = 2, Observaciones = "Sin diagnostico", Anomalias = "" };
            Assert.True(ne.Guardar(ref informe, true, true));
            Sincronizar();

            informe = ne.GetAll().Single(i => i.Observaciones == "Sin diagnostico");
            informe.Observaciones = "Muelle roto";
            Assert.True(ne.Guardar(ref informe, true, false));
            Sincronizar();
            Assert.Contains("<obinternas>Muelle roto</obinternas>", Servidor());
        }
    }
}
