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
            return oLista;
        }

        /// <summary>The jobs in the given state (the filter's index, 0 all) and, with date type
        /// 1, within the dates; by priority first when the company asks for it.</summary>
        public List<Trabajo> ObtenerListaTrabajosTecnicoPrioridadesFiltros(string pUsuario, int pIdCentro, int pEstado, int pPrioridad, int pUrgencia, bool pUsarPrioridadesUrgencias, string pFiltro, int pEstadoFiltro, int pTipoFecha, DateTime pFechaDesde, DateTime pFechaHasta)
        {
            List<Trabajo> oLista = ObtenerTrabajos("", new ConfigNE().Get());
            oLista = new PlanificacionTrabajoTecnicoNE().FiltrarTrabajosPlan(oLista, pIdCentro > 0 ? new[] { pIdCentro } : null, pEstadoFiltro, pTipoFecha == 1 ? pFechaDesde : DateTime.MinValue, pTipoFecha == 1 ? pFechaHasta : DateTime.MinValue);
            return oLista;
        }
    }
}
