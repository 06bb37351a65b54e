/*
 * Finds the InformeAsistencia report linked to an assistance visit, for either an incidence or a
 * revision. Each lookup is done in two steps. First, the link row is read through the
 * AsistenciaIncidenciaNE or AsistenciaRevisionNE held in fields. Second, the report is read whose
 * idvincu equals that link's IdObjeto, and whose tipo is 0 for incidences or 1 for revisions. In
 * every lookup, when several rows match, the first one wins, and a missing row gives null.
 */
using System.Collections.Generic;
using BaseNegocio;
namespace Negocio
{
    public class InformeAsistenciaNE : BaseNegocio.BaseNE<Entidades.InformeAsistencia>
    {
        /// <summary>
        /// Helper readers are created with each instance and reused by every lookup method.
        /// </summary>
        AsistenciaIncidenciaNE oAsistenciaIncidenciaNE = new AsistenciaIncidenciaNE();
        AsistenciaRevisionNE oAsistenciaRevisionNE = new AsistenciaRevisionNE();
        public InformeAsistenciaNE() : base()
        {
            Iniciar();
        }
        public Entidades.InformeAsistencia GetByID(string strID)
        {
            Entidades.InformeAsistencia o = base.GetByID(strID);
            return o;
        }
        public List<Entidades.InformeAsistencia> GetAll()
        {
            List<Entidades.InformeAsistencia> items = base.GetAll("", "");
            return items;
        }
        /// <summary>
        /// Returns the first link row for the assistance and incidence pair, or null if none
        /// exists.
        /// </summary>
        public Entidades.AsistenciaIncidencia GetAsistenciaIncidencia(int pIdAsistencia, int pIdIncidencia)
        {
            Entidades.AsistenciaIncidencia Item = null;
            // For example, 5 and 9 give "idasistencia=5 and idincidencia=9".
            List<Entidades.AsistenciaIncidencia> items = oAsistenciaIncidenciaNE.GetAll("idasistencia=" + pIdAsistencia.ToString() + " and idincidencia=" + pIdIncidencia.ToString());
            if (items.Count > 0)
            {
                Item = items[0];
            }
            return Item;
        }
        public Entidades.AsistenciaRevision GetAsistenciaRevision(int pIdAsistencia, int pIdRevision)
        {
            Entidades.AsistenciaRevision Item = null;
            List<Entidades.AsistenciaRevision> items = oAsistenciaRevisionNE.GetAll("idasistencia=" + pIdAsistencia.ToString() + " and idrevision=" + pIdRevision.ToString());
            if (items.Count > 0)
            {
                Item = items[0];
            }
            return Item;
        }
        /// <summary>
        /// Two-step lookup: link row first, then the report whose idvincu is the link's IdObjeto.
        /// It returns null when either step finds nothing.
        /// </summary>
        public Entidades.InformeAsistencia GetInformeIncidencia(int pIdAsistencia, int pIdIncidencia)
        {
            Entidades.AsistenciaIncidencia Item = null;
            List<Entidades.AsistenciaIncidencia> items = oAsistenciaIncidenciaNE.GetAll("idasistencia=" + pIdAsistencia.ToString() + " and idincidencia=" + pIdIncidencia.ToString());
            if (items.Count > 0)
            {
                Item = items[0];
            }
            if (Item != null)
            {
                Negocio.IncidenciaNE oIncidenciaNE = new Negocio.IncidenciaNE();
                Entidades.InformeAsistencia oInformeAsistencia = null;
                // tipo=0 marks reports that belong to incidences; the revision version below uses
                // tipo=1.
                List<Entidades.InformeAsistencia> items2 = base.GetAll("tipo=0 and idvincu=" + Item.IdObjeto.ToString());
                if (items2.Count > 0)
                {
                    oInformeAsistencia = items2[0];
                }
                return oInformeAsistencia;
            }
            return null;
        }
        /// <summary>
        /// Mirrors GetInformeIncidencia, but uses the revision link table and tipo=1.
        /// </summary>
        public Entidades.InformeAsistencia GetInformeRevision(int pIdAsistencia, int pIdRevision)
        {
            Entidades.AsistenciaRevision Item = null;
            List<Entidades.AsistenciaRevision> items = oAsistenciaRevisionNE.GetAll("idasistencia=" + pIdAsistencia.ToString() + " and idrevision=" + pIdRevision.ToString());
            if (items.Count > 0)
            {
                Item = items[0];
            }
            if (Item != null)
            {
                Entidades.InformeAsistencia oInformeAsistencia = null;
                List<Entidades.InformeAsistencia> items2 = base.GetAll("tipo=1 and idvincu=" + Item.IdObjeto.ToString());
                if (items2.Count > 0)
                {
                    oInformeAsistencia = items2[0];
                }
                return oInformeAsistencia;
            }
            return null;
        }
    }
}
