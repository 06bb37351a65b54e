/*
 * Lists the corrections that apply to an attribute revision. A revision with a parent is first
 * replaced by that parent. The link table CorreccionAtributoRevision in the shared ArchivoDat
 * dataset then decides the result. If it has rows for that revision, only the linked corrections
 * are loaded. If not, every correction of the equipment type is loaded. Both lists are ordered by
 * codigo ascending. GetAllAsync follows the same steps, but awaits the revision lookup and the
 * final load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BaseNegocio;
using static GestorArchivos;
using Entidades;

namespace Negocio
{
    public class CorreccionNE : BaseNE<Entidades.Correccion>
    {
        public CorreccionNE()
        {
            Iniciar();
        }


        public List<Entidades.Correccion> GetAll(int pIdAtributoRevision, int pIdTipoEquipamiento, string pOrder = "")
        {
            try
            {
                //Obtenemos primero el atributo de revisión INICIAL
                AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE ();
                AtributoRevision oAtributoRevision = oAtributoRevisionNE.GetByID(pIdAtributoRevision.ToString ());
                // A parent id of 0 means there is no parent. Otherwise child revisions share their
                // parent's correction links, so their own links are never looked up.
                if (oAtributoRevision.IdObjAtributoRevision_Padre != 0)
                {
                    pIdAtributoRevision = oAtributoRevision.IdObjAtributoRevision_Padre;
                }

                
                // This list stays empty and is returned as-is when the shared dataset has no link
                // table, even if the equipment type has corrections.
                List<Entidades.Correccion> lstCorrecciones = new List<Entidades.Correccion>();
                DataTable dtCorreccion_AtributoRevision = null;

                if (ArchivoDat.Ds.Tables.Contains("CorreccionAtributoRevision"))
                {
                    dtCorreccion_AtributoRevision = ArchivoDat.Ds.Tables["CorreccionAtributoRevision"];
                }


                if (dtCorreccion_AtributoRevision != null)
                {
                    // This is the choice between explicit links and the equipment-type fallback:
                    // one matching link row is enough to use only linked corrections.
                    var existe = dtCorreccion_AtributoRevision.AsEnumerable().Where(dr => dr.Field<int>("IdObjAtributoRevision").Equals(pIdAtributoRevision)).Any();
                    if (existe)
                    {
                        var correcciones = dtCorreccion_AtributoRevision.AsEnumerable().Where(dr => dr.Field<int>("IdObjAtributoRevision").Equals(pIdAtributoRevision)).Select(dr => dr.Field<int>("IdObjCorreccion")).ToList();
                        // Example: link rows pointing to corrections 4 and 9 give "4,9", so the
                        // base query filters on "IdObjeto in (4,9)".
                        var concatenado = string.Join(",", correcciones.ToArray());
                        lstCorrecciones = GetAll("IdObjeto in (" + concatenado + ")", "codigo asc");
                    }
                    else
                    {
                        // With no link rows for the revision, this falls back to every correction
                        // of the given equipment type.
                        lstCorrecciones = GetAll("IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString(), "codigo asc");
                    }
                }
                return lstCorrecciones;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// The scan of the link table runs synchronously here; only the revision lookup and the
        /// base list load are awaited.
        /// </summary>
        public async Task<List<Entidades.Correccion>> GetAllAsync(int pIdAtributoRevision, int pIdTipoEquipamiento, string pOrder = "")
        {
            try
            {
                //Obtenemos primero el atributo de revisión INICIAL
                AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
                AtributoRevision oAtributoRevision = await oAtributoRevisionNE.GetByIDAsync(pIdAtributoRevision.ToString());
                if (oAtributoRevision.IdObjAtributoRevision_Padre != 0)
                {
                    pIdAtributoRevision = oAtributoRevision.IdObjAtributoRevision_Padre;
                }


                List<Entidades.Correccion> lstCorrecciones = new List<Entidades.Correccion>();
                DataTable dtCorreccion_AtributoRevision = null;

                if (ArchivoDat.Ds.Tables.Contains("CorreccionAtributoRevision"))
                {
                    dtCorreccion_AtributoRevision = ArchivoDat.Ds.Tables["CorreccionAtributoRevision"];
                }


                if (dtCorreccion_AtributoRevision != null)
                {
                    var existe = dtCorreccion_AtributoRevision.AsEnumerable().Where(dr => dr.Field<int>("IdObjAtributoRevision").Equals(pIdAtributoRevision)).Any();
                    if (existe)
                    {
                        var correcciones = dtCorreccion_AtributoRevision.AsEnumerable().Where(dr => dr.Field<int>("IdObjAtributoRevision").Equals(pIdAtributoRevision)).Select(dr => dr.Field<int>("IdObjCorreccion")).ToList();
                        var concatenado = string.Join(",", correcciones.ToArray());
                        lstCorrecciones = await GetAllAsync("IdObjeto in (" + concatenado + ")", "codigo asc");
                    }
                    else
                    {
                        lstCorrecciones = await GetAllAsync("IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString(), "codigo asc");
                    }
                }
                return lstCorrecciones;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


    }
}
