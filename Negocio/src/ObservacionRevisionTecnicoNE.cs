/*
 * Reads technician observations on revisions and fills each one's Tecnico with the technician's
 * full name.
 */
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    public class ObservacionRevisionTecnicoNE : BaseNegocio.BaseNE<ObservacionRevisionTecnico>
    {
        public ObservacionRevisionTecnicoNE() { this.Iniciar(); }
        public override List<ObservacionRevisionTecnico> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            TecnicoNE oTecnicoNE = new TecnicoNE();
            List<ObservacionRevisionTecnico> l = base.GetAll(filtro, orden, intTop);
            // Makes one technician lookup per observation; when the technician is not found,
            // Tecnico keeps the value it was loaded with.
            foreach (ObservacionRevisionTecnico rev in l)
            {
                Tecnico oTecnico = oTecnicoNE.GetByID(rev.IdObjTecnico.ToString());
                if (oTecnico != null)
                {
                    rev.Tecnico = oTecnico.NombreApellido;
                }
            }
            return l;
        }
    }
}
