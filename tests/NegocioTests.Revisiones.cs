using Entidades;
using Xunit;

namespace Tests
{
    /// <summary>The rules the revision screens rest on.</summary>
    public class NegocioTestsRevisiones
    {
        /// <summary>A zone's file is named with the revision's periodicity (IdObjPeriodicidad, as downloads name it); the
        /// checks that look for it (close, find equipment) build its name from the revision's Periodicidad.</summary>
        [Fact]
        public void ElFicheroDeZonaQueSeBuscaLlevaLaPeriodicidadDeLaRevision()
        {
            RevisionPlanificadaTecnico oRevision = new RevisionPlanificadaTecnico { IdObjPeriodicidad = 3 };

            Assert.Equal(oRevision.IdObjPeriodicidad, oRevision.Periodicidad.IdObjeto);
        }

        /// <summary>Reopening syncs the revision with mode 2 (its caller passes 2), which the end of the sync reads as reopen.</summary>
        [Fact]
        public void ElModo2DeLaSincronizacionDeLaRevisionEsReabrir()
        {
            Assert.Equal(aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision.SincronizarCompletoYReAbrir, (aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision)2);
            Assert.Equal(aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, (aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision)1);
        }
    }
}
