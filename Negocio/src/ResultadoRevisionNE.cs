using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Data;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Results of a revision (one row per attribute and equipment), kept in the revision file.
    /// </summary>
    public class ResultadoRevisionNE : BaseNE<ResultadoRevision>
    {
        public ResultadoRevisionNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Results read with their row attached, so GetValor reads the live columns.
        /// </summary>
        public List<ResultadoRevision> GetAll2(string pFiltro = "", string pOrden = "")
        {
            List<DataRow> lstFilas = GetAllRows(pFiltro, pOrden, 0);
            List<ResultadoRevision> lstResultados = new List<ResultadoRevision>();
            foreach (DataRow oFila in lstFilas)
            {
                ResultadoRevision oResultado = BuildObjectsList(new List<DataRow> { oFila }).FirstOrDefault();
                if (oResultado != null)
                {
                    oResultado.SetDataRow(oFila);
                    lstResultados.Add(oResultado);
                }
            }
            return lstResultados;
        }

        /// <summary>
        /// Equipment of one revision (that of one equipment type) in the zone and group (0: any) of
        /// the open revision file: total = the equipment listed to revise there, revised = those
        /// marked fully revised (EquipamientoRevisar.Revisado 2), anomalies = the sum of their
        /// EquipamientoRevisar.Anomalias.
        /// </summary>
        public void GetCantidadesEquipos(int pIdRevision, int pIdTipoEquipamiento, ref int pTotal, ref int pRevisados, ref int pAnomalias, int pIdZona, int pIdGrupoEquipamiento)
        {
            int[] equipos = new EquipamientoNE().GetAll2(pIdRevision, null, pZona: pIdZona, pConjunto: pIdGrupoEquipamiento).Select(e => e.IdObjeto).ToArray();
            int[] revisiones = new int[] { pIdRevision };
            pTotal = equipos.Length;
            pRevisados = EquipamientoNE.GetCantEquiposRevisados(equipos, revisiones);
            pAnomalias = EquipamientoNE.GetCantAnomaliasEquipos(equipos, revisiones);
        }

        /// <summary>
        /// The same counts summed over the revisions (of revision code pCodigoRevision and zone pIdZona)
        /// of a system's equipment types: the system itself and the types whose parent it is.
        /// </summary>
        public void GetCantidadesEquiposSistema(DateTime pFechaPrevista, int pIdCentro, int pIdPeriodicidad, int pIdTipoEquipamientoSistema, ref int pTotal, ref int pRevisados, ref int pAnomalias, int pIdZona, int pIdGrupoEquipamiento, string pCodigoRevision)
        {
            TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
            pTotal = pRevisados = pAnomalias = 0;
            foreach (KeyValuePair<int, int> par in new RevisionNE().GetIdRevisionesPorCodigoRevision(pCodigoRevision, pIdZona))
            {
                if (par.Key != pIdTipoEquipamientoSistema && oTipoEquipamientoNE.GetByID(par.Key.ToString())?.IdObjTipoEquipamiento_Padre != pIdTipoEquipamientoSistema)
                    continue;
                int total = 0, revisados = 0, anomalias = 0;
                GetCantidadesEquipos(par.Value, par.Key, ref total, ref revisados, ref anomalias, pIdZona, pIdGrupoEquipamiento);
                pTotal += total;
                pRevisados += revisados;
                pAnomalias += anomalias;
            }
        }

        /// <summary>The result with its row (GetValor and SetValor work on it), or null.</summary>
        public ResultadoRevision GetByID2(int pIdResultadoRevision)
        {
            return GetAll2("IdObjeto=" + pIdResultadoRevision).FirstOrDefault();
        }

        /// <summary>
        /// The result of the attribute for the equipment in the revision: its id, its value
        /// (valorrevision, null when it has none), whether it is approved, and its row. False when
        /// there is none.
        /// </summary>
        public bool GetValorResultadoAtributo(AtributoRevision pAtributo, Revision pRevision, int pIdEquipo, ref int pIdResultado, ref object pValor, ref bool pConforme, ref DataRow pFila)
        {
            pFila = GetAllRows("idObjRevision=" + pRevision.IdObjeto + " AND idObjAtributoRevision=" + pAtributo.IdObjeto + " AND idObjEquipamiento=" + pIdEquipo, "", 0).FirstOrDefault();
            if (pFila == null)
                return false;
            pIdResultado = Convert.ToInt32(pFila["IdObjeto"]);
            pValor = pFila["valorrevision"] == DBNull.Value ? null : pFila["valorrevision"];
            pConforme = pFila["aprobado"] != DBNull.Value && Convert.ToInt32(pFila["aprobado"]) == 1;
            return true;
        }

        /// <summary>
        /// Once the equipment is revised, its results in the revision that are not approved
        /// (Aprobado 0) and bring a value from its previous revision are recorded as anomalies of the
        /// zone. AgregarAnomalia adds each once, so the state the equipment had (pRevisadoEquipo)
        /// doesn't change what is recorded.
        /// </summary>
        public void RevisarAnomaliasRevisionesAnteriores(int pIdRevision, int pIdEquipo, Zona pZona, TipoEquipamiento pTipoEquipamientoSistema, string pCodigoRevision, byte pRevisadoEquipo)
        {
            ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();
            foreach (ResultadoRevision oResultado in GetAll2("IdObjRevision=" + pIdRevision + " AND IdObjEquipamiento=" + pIdEquipo + " AND Aprobado=0"))
            {
                if (TieneValorRevisionAnterior(Convert.ToInt32(oResultado.GetValor("IdObjAtributoRevision")), pIdEquipo))
                    oZonaDetalleAnomaliaNE.AgregarAnomalia(oResultado, pZona, pTipoEquipamientoSistema, pCodigoRevision);
            }
        }

        /// <summary>
        /// The note (Observacion) of the same attribute and equipment in the latest earlier
        /// revision that has one, or "".
        /// </summary>
        public string GetObservacionAnteriorResultadoRevision(int pIdResultadoRevision)
        {
            DataRow oFila = GetAllRows("IdObjeto=" + pIdResultadoRevision, "", 0).FirstOrDefault();
            if (oFila == null)
                return "";
            DataRow oAnterior = GetAllRows("idObjAtributoRevision=" + oFila["idObjAtributoRevision"] + " AND idObjEquipamiento=" + oFila["idObjEquipamiento"] + " AND idObjRevision<" + oFila["idObjRevision"], "idObjRevision DESC", 0)
                .FirstOrDefault(r => r["Observacion"] != DBNull.Value && r["Observacion"].ToString() != "");
            return oAnterior == null ? "" : oAnterior["Observacion"].ToString();
        }

        /// <summary>Whether the equipment brought a value from its previous revision for the attribute.</summary>
        public bool TieneValorRevisionAnterior(int pIdAtributoRevision, int pIdEquipo)
        {
            return GetAllRows("idObjAtributoRevision=" + pIdAtributoRevision + " AND idObjEquipamiento=" + pIdEquipo, "", 0)
                .Any(r => r.Table.Columns.Contains("valorrevisionanterior") && r["valorrevisionanterior"] != DBNull.Value && r["valorrevisionanterior"].ToString() != "");
        }

        /// <summary>
        /// The descriptions of the mandatory attributes (of pAtributos) that have no value yet for
        /// the equipment in the revision.
        /// </summary>
        public List<string> GetAtributosObligatoriosFaltantesEquipoLista(int pIdRevision, int pIdEquipo, List<DataRow> pAtributos)
        {
            HashSet<int> conValor = new HashSet<int>(GetAllRows("idObjRevision=" + pIdRevision + " AND idObjEquipamiento=" + pIdEquipo, "", 0)
                .Where(r => r["valorrevision"] != DBNull.Value && r["valorrevision"].ToString() != "")
                .Select(r => Convert.ToInt32(r["idObjAtributoRevision"])));
            return pAtributos.Where(a => Convert.ToInt32(a["Obligatorio"]) == 1 && !conValor.Contains(Convert.ToInt32(a["IdObjeto"])))
                .Select(a => a["Descripcion"].ToString()).ToList();
        }

        /// <summary>
        /// The default value the revision plan sets for this result (PredefinidoResultadoRevision),
        /// with its conformity in pConforme; "" when the plan sets none.
        /// </summary>
        public string GetValorPorDefectoResultadoRevision(int pIdResultadoRevision, ref byte pConforme)
        {
            DataSet ds = DataService.DataSourceRevision;
            if (ds == null || !ds.Tables.Contains("PredefinidoResultadoRevision"))
                return "";
            DataRow oFila = ds.Tables["PredefinidoResultadoRevision"].AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && r["IdObjResultadoRevision"] != DBNull.Value)
                .FirstOrDefault(r => Convert.ToInt32(r["IdObjResultadoRevision"]) == pIdResultadoRevision);
            if (oFila == null || oFila["Valor"] == DBNull.Value)
                return "";
            if (oFila["Conforme"] != DBNull.Value)
                pConforme = Convert.ToByte(oFila["Conforme"]);
            return oFila["Valor"].ToString();
        }
    }
}
