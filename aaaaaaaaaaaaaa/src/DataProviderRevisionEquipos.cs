using System;
using System.Threading.Tasks;
using Android.App;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Loads into the local store the revision data of one zone that RevisionEquipos lists, off the
    /// UI thread, and calls back the screen when it is there.
    /// </summary>
    public class DataProviderRevisionEquipos
    {
        readonly Activity _activity;
        readonly int _idRevision, _idZona;
        readonly string _codigoRevision;
        readonly Action _alCargar;

        public DataProviderRevisionEquipos(Activity pActivity, int pIdRevision, int pIdEquipo, int pIdConjunto, Action pAlCargar, int pIdCentro, int pIdZona, string pCodigoRevision)
        {
            _activity = pActivity;
            _idRevision = pIdRevision;
            _alCargar = pAlCargar;
            _idZona = pIdZona;
            _codigoRevision = pCodigoRevision;
        }

        public async Task StartLoadEquipos()
        {
            await Task.Run(() =>
            {
                RevisionPlanificadaTecnico oRevision = new RevisionPlanificadaTecnicoNE().GetByCodigo(_codigoRevision, true);
                if (oRevision == null || oRevision.IdObjeto == 0)
                {
                    oRevision = new RevisionPlanificadaTecnicoNE().GetByID(_idRevision.ToString());
                }
                DataProvider.VerificarDataSourceRevision(oRevision, _idZona);
            });
            _alCargar?.Invoke();
        }
    }
}
