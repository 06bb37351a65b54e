using System.Collections.Generic;
using System.Linq;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>What Trabajos asks of its job list adapter: replace the jobs, redraw, and the
    /// configuration and cached revision states the rows are drawn with.</summary>
    public partial class DraggablePlanningListAdapter
    {
        public SAP_Config SapConfig { get; set; }

        public ConfigApp ConfigGeneral
        {
            get { return oConfig; }
            set { oConfig = value; }
        }

        public Dictionary<int, int> EstadosRevisiones
        {
            get { return dicEstadoRevision; }
        }

        /// <summary>Shows these jobs, after the ones shown when pAgregar.</summary>
        public void AddAll(List<Trabajo> pLista, bool pAgregar)
        {
            if (!pAgregar)
                oListTrabajos = new List<object>();
            oListTrabajos.AddRange(pLista);
            Clear();
        }

        public void notifyDataSetChanged()
        {
            NotifyDataSetChanged();
        }

        public void ActualizarLista(List<Trabajo> pLista)
        {
            AddAll(pLista, false);
            ActualizarLista();
        }
    }
}
