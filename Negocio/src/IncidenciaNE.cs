/*
 * Loads incidents and fills in data kept in other tables. Each incident gets its Severidad from
 * IdSeveridad. Its actions come from the assistance report that InformeAsistenciaNE finds for the
 * pair of intervention and incident, because actions and materials are stored against that
 * report's IdObjeto. Without a report for the pair, an incident keeps its Acciones unset.
 */
using System;
using System.Collections.Generic;

namespace Negocio
{
    public class IncidenciaNE : BaseNegocio.BaseNE<Entidades.Incidencia>
    {
        InformeAsistenciaNE oInformeIntervencionNE;
        AccionIncidenciaNE oAccionIncidenciaNE;
        MaterialAsistenciaNE oMaterialAsistenciaNE;
        SeveridadNE oSeveridadNE;
        public IncidenciaNE()
        {
            this.Iniciar();
            oInformeIntervencionNE = new InformeAsistenciaNE();
            oAccionIncidenciaNE = new AccionIncidenciaNE();
            oMaterialAsistenciaNE = new MaterialAsistenciaNE();
            oSeveridadNE = new SeveridadNE();
        }

        /// <summary>
        /// strID must be numeric: it is the key for the base lookup and, converted to an int, the
        /// incident id for the report lookup. Returns null when no incident has that id.
        /// </summary>
        public Entidades.Incidencia GetByID(int pIdIntervencion, string strID)
        {
            Entidades.Incidencia oIncidencia = base.GetByID(strID);
            if (oIncidencia != null)
            {
                Entidades.Severidad oSev = oSeveridadNE.GetByID(oIncidencia.IdSeveridad.ToString());
                oIncidencia.Severidad = oSev;
                Entidades.InformeAsistencia oInformeIntervencion = oInformeIntervencionNE.GetInformeIncidencia(pIdIntervencion, Convert.ToInt32(strID));
                if (oInformeIntervencion != null)
                {
                    List<Entidades.AccionIncidencia> lAccion = oAccionIncidenciaNE.GetAll("idobjinformeasistencia=" + oInformeIntervencion.IdObjeto.ToString());
                    if (lAccion != null)
                    {
                        oIncidencia.Acciones = lAccion;
                    }
                }
            }
            return oIncidencia;
        }

        /// <summary>
        /// Returns null when there is no report for the pair, whereas GetMaterialesIncidencia
        /// returns an empty list in that case.
        /// </summary>
        public List<Entidades.AccionIncidencia> GetAccionesIncidencia(int pIdIntervencion, string strID)
        {
            Entidades.InformeAsistencia oInformeIntervencion = oInformeIntervencionNE.GetInformeIncidencia(pIdIntervencion, Convert.ToInt32(strID));
            if (oInformeIntervencion != null)
            {
                List<Entidades.AccionIncidencia> lAccion = oAccionIncidenciaNE.GetAll("idobjinformeasistencia=" + oInformeIntervencion.IdObjeto.ToString());
                if (lAccion != null)
                {
                    return lAccion;
                }
                else
                { return null; }
            }
            else 
            { return null; }
        }

        /// <summary>
        /// Makes one severity lookup and one report lookup per incident, plus an action query when
        /// a report exists, so the cost grows with the number of incidents matched by strFiltro.
        /// </summary>
        public List<Entidades.Incidencia> GetAll(int pIdIntervencion, string strFiltro)
        {
            List<Entidades.Incidencia> ls = base.GetAll(strFiltro);
            foreach (Entidades.Incidencia i in ls)
            {
                Entidades.Severidad oSev = oSeveridadNE.GetByID(i.IdSeveridad.ToString());
                i.Severidad = oSev;
                Entidades.InformeAsistencia oInformeIntervencion = oInformeIntervencionNE.GetInformeIncidencia(pIdIntervencion, i.IdObjeto);
                if (oInformeIntervencion != null)
                {
                    List<Entidades.AccionIncidencia> lAccion = oAccionIncidenciaNE.GetAll("idobjinformeasistencia=" + oInformeIntervencion.IdObjeto.ToString());
                    if (lAccion != null)
                    {
                        i.Acciones = lAccion;
                    }
                }                
            }
            return ls;
        }

        public List<Entidades.MaterialAsistencia> GetMaterialesIncidencia(int pIdIntervencion, int pIdIncidencia)
        {
            Entidades.InformeAsistencia oInformeIntervencion = oInformeIntervencionNE.GetInformeIncidencia(pIdIntervencion, pIdIncidencia);
            if (oInformeIntervencion != null)
            {
                List<Entidades.MaterialAsistencia> lMaterial = oMaterialAsistenciaNE.GetAll("idobjinformeasistencia=" + oInformeIntervencion.IdObjeto.ToString());
                return lMaterial;
            }
            else
            { 
                return new List<Entidades.MaterialAsistencia>(); 
            }            
        }
    }
}
