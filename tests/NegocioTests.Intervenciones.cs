using System;
using System.Linq;
using Entidades;
using Negocio;
using Xunit;
using static Tests.ServerTests;

namespace Tests
{
    /// <summary>
    /// The rules the intervention pages rest on, through the app's own client against the server
    /// stand-in (with ServerTests' helpers), as the Dashboard technician: a delete after an upload is sent, and an existing row saved with
    /// Guardar's third argument false (not new) is sent too.
    /// </summary>
    [Collection("Almacen local")]
    public class NegocioTestsIntervenciones
    {
        [Fact]
        public void UnGastoBorradoTrasSubirloSeBorraEnElServidor()
        {
            Assert.Equal("OK", IniciarSesion("tecnico2", "abcd"));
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
            Assert.Equal("OK", IniciarSesion("tecnico2", "abcd"));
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

        [Fact]
        public void ExisteLaIntervencionCuyoArchivoEstaEnElDispositivo_NoOtra()
        {
            Assert.Equal("OK", IniciarSesion("tecnico2", "abcd"));
            System.IO.File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "Data701-01-1900.dat", "");
            Assert.True(new IntervencionNE().ExisteIntervencion(7));
            Assert.False(new IntervencionNE().ExisteIntervencion(11));
        }
    }
}
