/*
 * Thin BaseNE wrapper for MaterialTipoFallo. GetById and GetAll pass calls to the base, and Tag is
 * a plain flag kept on the instance.
 */
using System.Collections.Generic;
using z = System.Linq.Expressions;
using BaseNegocio;

using Entidades;
namespace Negocio
{
    public class MaterialTipoFalloNE :BaseNE<MaterialTipoFallo>
    {
        public MaterialTipoFalloNE()
            : base()
        {
            this.Iniciar();
        }

        public MaterialTipoFallo GetById(string strID)
        {
            MaterialTipoFallo oEntidad = base.GetByID(strID);

            return oEntidad;
        }
        public List<MaterialTipoFallo> GetAll()
        {
            // Loads every record, with no filter or order applied.
            List<MaterialTipoFallo> lMaterialTipoFallo = base.GetAll();

            return lMaterialTipoFallo;
        }
        private bool _tag;

        public bool Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

    }
}
