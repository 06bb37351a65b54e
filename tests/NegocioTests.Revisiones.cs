using Datos;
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
            RevisionPlanificadaTecnico oRevision = new RevisionPlanificadaTecnico { IdObjPeriodicidad = 3, IdObjCentro = 1, Codigo = "REV-0001" };

            Assert.Equal(3, oRevision.Periodicidad.IdObjeto);
            Assert.Equal(GestorArchivos.GetIDArchivoRevision(1, oRevision.IdObjPeriodicidad, "16/12/2026", 2, "REV-0001"),
                GestorArchivos.GetIDArchivoRevision(oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, "16/12/2026", 2, oRevision.Codigo));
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
