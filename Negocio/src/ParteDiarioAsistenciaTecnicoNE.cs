/*
 * Wraps the generic business base for ParteDiarioAsistenciaTecnico, calling Iniciar on
 * construction and hiding GetByID and GetAll with versions that forward straight to the base.
 */
using System;
using System.Collections.Generic;
using Entidades;

namespace Negocio
{

    public class ParteDiarioAsistenciaTecnicoNE : BaseNegocio.BaseNE<ParteDiarioAsistenciaTecnico>
    {
        public ParteDiarioAsistenciaTecnicoNE()
        {
            Iniciar();
        }

        public new ParteDiarioAsistenciaTecnico GetByID(string strID)
        {
            ParteDiarioAsistenciaTecnico oModel = base.GetByID(strID);
            return oModel;
        }

        public new List<ParteDiarioAsistenciaTecnico> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                // The third base argument is passed as 0.
                List<ParteDiarioAsistenciaTecnico> lst = base.GetAll(filtro, orden, 0);
                return lst;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
