/*
 * Builds a technician's planned intervention together with its related data. GetByID with completo
 * loads the centre, incidents, expenses and revisions, then joins incidents and revisions into one
 * ListaAcciones so a single list can show both kinds. Incidents and revisions are found through
 * link tables (AsistenciaIncidencia, AsistenciaRevision) keyed by the intervention's IdObjeto,
 * then resolved by their own NE classes. Every helper NE is created along with this object, so
 * constructing one creates several more.
 */
using System;
using System.Collections.Generic;

namespace Negocio
{
    public class IntervencionPlanificadaTecnicoNE : BaseNegocio.BaseNE<Entidades.IntervencionPlanificadaTecnico>
    {
        InformeAsistenciaNE oInformeIntervencionNE;
        CentroNE oCentroNE = new CentroNE();
        IncidenciaNE oIncidenciaNE = new IncidenciaNE();
        AsistenciaIncidenciaNE oAsistenciaIncidenciaNE = new AsistenciaIncidenciaNE();
        AsistenciaRevisionNE oAsistenciaRevisionNE = new AsistenciaRevisionNE();
        RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new RevisionPlanificadaTecnicoNE();
        GastoIntervencionTecnicoNE oGastoIntervencionTecnicoNE = new GastoIntervencionTecnicoNE();

        public IntervencionPlanificadaTecnicoNE()
        {
            this.Iniciar();
        }

        public Entidades.IntervencionPlanificadaTecnico GetByID(string strId, bool completo = true)
        {
            try
            {
                Entidades.IntervencionPlanificadaTecnico obj = base.GetByID(strId);
                if (completo && obj != null)
                {
                    obj.Centro = oCentroNE.GetByID(obj.IdObjCentro.ToString());
                    obj.Incidencias = GetIncidencias(obj.IdObjeto);
                    obj.GastosTecnico = GetGastosTecnico(obj.IdObjeto);
                    List<Entidades.RevisionPlanificadaTecnico> l = GetRevisiones(obj.IdObjeto, obj.IdObjCentro);
                    // ListaAcciones is untyped: incidents come first, in GetIncidencias order,
                    // then revisions, so consumers must check each item's type.
                    List<object> ls = new List<object>();
                    if (obj.Incidencias != null)
                    {
                        foreach (Entidades.Incidencia s in obj.Incidencias)
                        {
                            ls.Add(s);
                        }
                    }
                    if (l != null)
                    {
                        foreach (Entidades.RevisionPlanificadaTecnico s in l)
                        {
                            ls.Add(s);
                        }
                    }
                    obj.ListaAcciones = ls;
                }
                return obj;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Here completo loads only the Centro of each intervention, not its incidents, expenses or
        /// revisions.
        /// </summary>
        public List<Entidades.IntervencionPlanificadaTecnico> GetAll(string pFiltro = "", bool completo = true)
        {
            List<Entidades.IntervencionPlanificadaTecnico> l = new List<Entidades.IntervencionPlanificadaTecnico>();
            l = base.GetAll(pFiltro);
            if (completo == true)
            {
                foreach (Entidades.IntervencionPlanificadaTecnico obj in l)
                {
                    obj.Centro = oCentroNE.GetByID(obj.IdObjCentro.ToString());
                }
            }
            // Every item gets the size of the whole result, so with three matches each one has
            // CantVisitas = 3.
            foreach (Entidades.IntervencionPlanificadaTecnico itpdobj in l)
            {
                itpdobj.CantVisitas = l.Count;
            }
            return l;
        }

        /// <summary>
        /// Incidents come with the latest expected end date first, then the highest severity id, as
        /// ordered by the link query. Each is loaded with IncidenciaNE.GetByID, which also attaches
        /// its severity and its actions for this intervention; an id with no incident adds null to
        /// the list.
        /// </summary>
        public List<Entidades.Incidencia> GetIncidencias(int pIdIntervencion)
        {
            try
            {
                List<Entidades.AsistenciaIncidencia> l = new List<Entidades.AsistenciaIncidencia>();
                l = oAsistenciaIncidenciaNE.GetAll("idasistencia=" + pIdIntervencion.ToString(), "fechaprevistafin DESC, idseveridad DESC");
                List<Entidades.Incidencia> ls = new List<Entidades.Incidencia>();
                foreach (Entidades.AsistenciaIncidencia ai in l)
                {
                    Entidades.Incidencia i = oIncidenciaNE.GetByID(pIdIntervencion, ai.IdIncidencia.ToString());
                    ls.Add(i);
                }
                return ls;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Expenses are filtered by intervention id alone; an intervention without expenses gives
        /// whatever the base query returns for no matches.
        /// </summary>
        public List<Entidades.GastoIntervencionTecnico> GetGastosTecnico(int pIdIntervencion)
        {
            try
            {
                List<Entidades.GastoIntervencionTecnico> l = new List<Entidades.GastoIntervencionTecnico>();
                l = oGastoIntervencionTecnicoNE.GetAll("idintervencion=" + pIdIntervencion.ToString());
                return l;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Revisions are resolved one by one through their link rows with GetByIDRevision, in the
        /// order the link query returns them.
        /// </summary>
        public List<Entidades.RevisionPlanificadaTecnico> GetRevisiones(int pIdIntervencion, int pIdObjCentro)
        {
            try
            {
                List<Entidades.AsistenciaRevision> l = new List<Entidades.AsistenciaRevision>();
                l = oAsistenciaRevisionNE.GetAll("idasistencia=" + pIdIntervencion.ToString());
                List<Entidades.RevisionPlanificadaTecnico> ls = new List<Entidades.RevisionPlanificadaTecnico>();
                foreach (Entidades.AsistenciaRevision ar in l)
                {
                    Entidades.RevisionPlanificadaTecnico r = oRevisionPlanificadaTecnicoNE.GetByIDRevision(ar.IdRevision.ToString());
                    ls.Add(r);
                }
                return ls;
            }
            catch (Exception err)
            {
                throw err;
            }
        }


    }
}
