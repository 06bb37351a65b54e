/*
 * Fetches revision programmings for a centre, optionally with their equipment type loaded. Both
 * query methods first fetch the revisions whose FechaPrevista equals a given date. They turn those
 * revisions' programming ids into an OR filter, then query programmings restricted to the centre.
 * The equipment-type variant also filters by periodicity and reduces the result to distinct types.
 * GetAll wraps the base query and, when asked, fills each programming's TipoEquipamiento through
 * the shared TipoEquipamientoNE field, one lookup per row.
 */
using BaseNegocio;
using Datos;
using Entidades;
using System;
using System.Collections.Generic;

namespace Negocio {
    public class ProgRevisionEqNE : BaseNegocio.BaseNE<Entidades.ProgRevisionEq> {

        /// <summary>
        /// Shared by every GetAll call on this instance to load each programming's TipoEquipamiento
        /// by id.
        /// </summary>
        TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();

        public ProgRevisionEqNE() {
            Iniciar();
        }

        /// <summary>
        /// Returns the distinct equipment types of the programmings that belong to the centre and
        /// periodicity and have a revision on the date, in first-seen order.
        /// </summary>
        public List<TipoEquipamiento> GetTiposEquipamientosProgramacionesCentro(Entidades.Centro pCentro, DateTime pFechaPrevista, Periodicidad pPeriodicidad) {
            try {
                string cadenaProg = "";
                RevisionNE oRevisionNE = new RevisionNE();
                List<Revision> lstRevision = oRevisionNE.GetAll("FechaPrevista='" + pFechaPrevista.ToShortDateString2() + "'");
                foreach (Revision oRevision in lstRevision) {
                    if (cadenaProg == "") {
                        // Revisions pointing at programmings 4 and 7 produce "(IdObjeto=4 OR
                        // IdObjeto=7"; the closing parenthesis is added once the loop ends.
                        cadenaProg = "(IdObjeto=" + oRevision.IdObjProgRevisionEq.ToString();
                    }
                    else {
                        cadenaProg = cadenaProg + " OR IdObjeto=" + oRevision.IdObjProgRevisionEq.ToString();
                    }
                }
                Dictionary<int, int> dicTipoEquipamiento = new Dictionary<int, int>();
                List<TipoEquipamiento> lstTipoEquipamiento = new List<TipoEquipamiento>();
                // With no revisions on the date, no query runs and an empty list is returned.
                if (cadenaProg != "") {
                    cadenaProg += ")";
                    // The parentheses keep the OR list grouped, so the centre and periodicity
                    // conditions apply to every id. Passing true loads TipoEquipamiento, which the
                    // loop below dereferences.
                    List<Entidades.ProgRevisionEq> lstProgramaciones = GetAll("IdObjPeriodicidad=" + pPeriodicidad.IdObjeto.ToString() + " AND IdObjCentro=" + pCentro.IdObjeto.ToString() + " AND " + cadenaProg, true);
                    foreach (Entidades.ProgRevisionEq oProgRevisionEq in lstProgramaciones) {
                        // The dictionary acts as a set of type ids already added, so a type shared
                        // by several programmings appears once.
                        if (!dicTipoEquipamiento.ContainsKey(oProgRevisionEq.TipoEquipamiento.IdObjeto)) {
                            lstTipoEquipamiento.Add(oProgRevisionEq.TipoEquipamiento);
                            dicTipoEquipamiento.Add(oProgRevisionEq.TipoEquipamiento.IdObjeto, 0);
                        }
                    }
                }
                return lstTipoEquipamiento;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        public List<ProgRevisionEq> GetProgramacionCentroFecha(Entidades.Centro pCentro, DateTime pFechaPrevista) {
            try {
                string cadenaProg = "";
                RevisionNE oRevisionNE = new RevisionNE();
                // This compares FechaPrevista with the same short date form used in
                // GetTiposEquipamientosProgramacionesCentro.
                List<Revision> lstRevision = oRevisionNE.GetAll("FechaPrevista='" + pFechaPrevista.ToShortDateString2() + "'");
                foreach (Revision oRevision in lstRevision) {
                    if (cadenaProg == "") {
                        // Here the id comes from the loaded ProgRevisionEq of each revision rather
                        // than its IdObjProgRevisionEq value, so that property must be set on
                        // every returned revision.
                        cadenaProg = "(IdObjeto=" + oRevision.ProgRevisionEq.IdObjeto.ToString();
                    }
                    else {
                        cadenaProg = cadenaProg + " OR IdObjeto=" + oRevision.ProgRevisionEq.IdObjeto.ToString();
                    }
                }
                List<Entidades.ProgRevisionEq> lstProgramaciones = new List<ProgRevisionEq>();
                if (cadenaProg != "") {
                    cadenaProg += ")";
                    // Calls the base query directly, so TipoEquipamiento is not filled here and
                    // periodicity is not filtered.
                    lstProgramaciones = base.GetAll("IdObjCentro=" + pCentro.IdObjeto.ToString() + " AND " + cadenaProg, "", 0);
                }
                return lstProgramaciones;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// An empty filter passes straight to the base query. With completo false, the rows come
        /// back exactly as the base returns them.
        /// </summary>
        public List<Entidades.ProgRevisionEq> GetAll(string pFiltro = "", bool completo = true) {
            List<ProgRevisionEq> lstProg = base.GetAll(pFiltro, "", 0);
            if (completo) {
                foreach (Entidades.ProgRevisionEq oProgRevisionEq in lstProg) {
                    // This makes one lookup per row, so cost grows with the size of the result.
                    oProgRevisionEq.TipoEquipamiento = oTipoEquipamientoNE.GetByID(oProgRevisionEq.IdObjTipoEquipamiento.ToString(), true);
                }
            }
            return lstProg;
        }

        /// <summary>
        /// Keeps the first object for each IdObjeto and drops later ones, preserving order; for
        /// example, ids 3, 5, 3 become 3, 5.
        /// </summary>
        public void RemoveDuplicates(ref List<Entidades.TipoEquipamiento> pLista) {
            try {
                System.Collections.Generic.Dictionary<string, int> list = new Dictionary<string, int>();
                List<TipoEquipamiento> lstNuevos = new List<TipoEquipamiento>();
                foreach (TipoEquipamiento oObj in pLista) {
                    int idObjeto = oObj.IdObjeto;
                    if (!list.ContainsKey(idObjeto.ToString())) {
                        list.Add(idObjeto.ToString(), 0);
                        lstNuevos.Add(oObj);
                    }
                }
                // Rewrites the caller's own list instance in place, so every holder of that list
                // sees the deduplicated contents.
                pLista.Clear();
                pLista.AddRange(lstNuevos);
            }
            catch (Exception ex) {
                throw ex;
            }
        }
    }
}
