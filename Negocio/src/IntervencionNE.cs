/*
 * Business operations for Intervencion entities: lookup by id and filtered listing delegate to the
 * generic base class, and existence is checked by looking up a revision file keyed from the
 * number.
 */
using System;
using System.Collections.Generic;

namespace Negocio
{
    public class IntervencionNE : BaseNegocio.BaseNE<Entidades.Intervencion>
    {
        public IntervencionNE()
        {
            this.Iniciar();
        }

        public Entidades.Intervencion GetByID(string strId, bool completo = true)
        {            
            try
            {
                Entidades.Intervencion oIntervencion = base.GetByID(strId);                
                return oIntervencion;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public bool ExisteIntervencion(int pId)
        {
            try
            {
                // The key is the number followed directly by a fixed suffix, so 5 gives
                // "501-01-1900".
                string dfecha = pId.ToString() + "01-01-1900";
                return GestorArchivos.ExisteArchivoRevisionByID(dfecha);
            }
            catch (Exception err)
            {
                // Any lookup error is logged and reported as not existing rather than thrown.
                Consola.WriteLine("Da error el existe intervencion:" + err.Message.ToString());
                return false;
            }
        }

        public List<Entidades.Intervencion> GetAll(string pFiltro = "")
        {
            List<Entidades.Intervencion> l = base.GetAll(pFiltro); 
            return l;
        }
    }
}
