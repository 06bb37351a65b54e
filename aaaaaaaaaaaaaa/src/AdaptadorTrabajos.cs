using System.Collections.Generic;
using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Job list adapters of the sync screens.</summary>
    public static class AdaptadorTrabajos
    {
        /// <summary>A job list that redraws its rows when a sync ends.</summary>
        public class AdaptadorRevisionesSincro : DraggablePlanningListAdapter
        {
            public AdaptadorRevisionesSincro(Activity context, List<object> pListaTrabajos) : base(context, pListaTrabajos)
            {
            }

            public void FinSincronizar(bool pActualizarConRevisiones)
            {
                ActualizarLista();
            }
        }
    }
}
