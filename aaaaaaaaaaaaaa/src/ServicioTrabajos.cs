using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The technician's jobs in the local data: the planned revisions, correctives,
    /// installations and notices, and with a workshop the pickups and deliveries; and the
    /// job filter's query over them (state, dates).
    /// </summary>
    public class ServicioTrabajos
    {
        public List<Trabajo> ObtenerTrabajos(string pFiltroRevisiones, ConfigApp pConfig)
        {
            List<Trabajo> oLista = new RevisionPlanificadaTecnicoNE().GetAll(pFiltroRevisiones, "", 0).Select(r => new Trabajo { Item = r }).ToList();
            AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
            List<List<DataRow>> filas = new List<List<DataRow>> { oAccionCorrectivaNE.GetAll(1, false), oAccionCorrectivaNE.GetAll(2, false), new AvisoNE().GetAll(1) };
            if (pConfig == null || pConfig.tieneTaller == 1)
            {
                filas.Add(new RecogidaNE().GetAllDataRow(false, false));
                filas.Add(new EntregaNE().GetAllDataRow(false, false));
            }
            foreach (List<DataRow> lista in filas)
                oLista.AddRange(lista.Select(f => new Trabajo { Item = f }));
            // By date, as the list is first built (Trabajos.OnCreate: each day's jobs ordered by Fecha).
            return oLista.OrderBy(t => t.Fecha).ToList();
        }

        /// <summary>The jobs within the dates in the given state (the filter's index): through the
        /// technician's planning when the company plans the work (FiltrarTrabajosPlan), else as
        /// Trabajos.Filtrar does without a centre.</summary>
        public List<Trabajo> ObtenerListaTrabajosTecnicoPrioridadesFiltros(string pUsuario, int pIdCentro, int pEstado, int pPrioridad, int pUrgencia, bool pUsarPrioridadesUrgencias, string pFiltro, int pEstadoFiltro, int pTipoFecha, DateTime pFechaDesde, DateTime pFechaHasta)
        {
            ConfigApp oConfig = new ConfigNE().Get();
            List<Trabajo> oLista = ObtenerTrabajos("", oConfig);
            if (oConfig != null && oConfig.RequierePlanificacionTrabajoTecnico != 0)
                return new PlanificacionTrabajoTecnicoNE().FiltrarTrabajosPlan(oLista, pIdCentro > 0 ? new[] { pIdCentro } : null, pEstadoFiltro, pFechaDesde, pFechaHasta);
            IEnumerable<Trabajo> dr = oLista.Where(r => r.Fecha.Date >= pFechaDesde.Date && r.Fecha.Date <= pFechaHasta.Date);
            switch (pEstadoFiltro)
            {
                case 2:
                    dr = dr.Where(r => r.Cerrado == 0 && r.PreCerrado == 0);
                    break;
                case 3:
                    dr = dr.Where(r => r.EstadoAvance == 1 && r.PreCerrado == 0);
                    break;
                case 4:
                    dr = dr.Where(r => r.PreCerrado == 1);
                    break;
                case 5:
                    dr = dr.Where(r => r.Cerrado == 1);
                    break;
            }
            return dr.ToList();
        }
    }
}
