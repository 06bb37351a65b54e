using Entidades;
using Xunit;

namespace Tests
{
    /// <summary>The rules the revision screens rest on.</summary>
    [Collection("Almacen local")]
    public class NegocioTestsRevisiones
    {
        /// <summary>A zone's file is named with the revision's periodicity (IdObjPeriodicidad, as downloads name it); the
        /// checks that look for it (close, find equipment) build its name from the revision's Periodicidad.</summary>
        [Fact]
        public void ElFicheroDeZonaQueSeBuscaLlevaLaPeriodicidadDeLaRevision()
        {
            RevisionPlanificadaTecnico oRevision = new RevisionPlanificadaTecnico { IdObjCentro = 1, IdObjPeriodicidad = 3, Codigo = "REV-0001", FechaPrevista = new System.DateTime(2026, 12, 15) };
            string fecha = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();

            Assert.Equal(GestorArchivos.GenerateIDArchivoRevision(oRevision.IdObjCentro, oRevision.IdObjPeriodicidad, fecha, 2, oRevision.Codigo),
                GestorArchivos.GenerateIDArchivoRevision(oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, fecha, 2, oRevision.Codigo));
        }

        /// <summary>Reopening syncs the revision with mode 2 (its caller passes 2), which the end of the sync reads as reopen.</summary>
        [Fact]
        public void ElModo2DeLaSincronizacionDeLaRevisionEsReabrir()
        {
            Assert.Equal(aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision.SincronizarCompletoYReAbrir, (aaaaaaaaaaaaaa.Global.AccionSincronizacionCierreRevision)2);
        }
    }
}
