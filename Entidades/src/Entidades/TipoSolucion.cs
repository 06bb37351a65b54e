/*
 * Holds a solution type with an id, a code, a description and a byte RequiereTexto value.
 * GetMappedProp maps raw field names to these properties, and DisplayName adds accents to the code
 * and description labels.
 */
using System;
using Datos;


namespace Entidades
{
    public class TipoSolucion : Base<TipoSolucion>, IGetMappedProp, IDisplayName
    {
        private int _IdObjeto;
        private string _codigo;
        private string _descripcion;
        /// <summary>
        /// A byte, not a bool. The class accepts any value from 0 to 255 and does not interpret it.
        /// </summary>
        private byte _requieretexto;

        public TipoSolucion()
        {

        }

        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }
        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                _codigo = value;
            }
        }
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }

        public byte RequiereTexto
        {
            get
            {
                return _requieretexto;
            }
            set
            {
                _requieretexto = value;
            }
        }

        #region IGetMappedProp Members

        /// <summary>
        /// Trims, drops underscores and lowercases, so 'REQUIERE_TEXTO' becomes 'requieretexto' and
        /// maps to RequiereTexto. Names without a case return an empty string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "codigo":
                    ret = "Codigo";
                    break;
                case "descripcion":
                    ret = "Descripcion";
                    break;
                case "idobjtipoequipamiento":
                    ret = "IdObjTipoEquipamiento";
                    break;
                case "requieretexto":
                    ret = "RequiereTexto";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Matches the trimmed name case-sensitively: 'Codigo' gives 'Código' and 'Descripcion'
        /// gives 'Descripción'. 'IdObjTipoEquipamiento' and 'RequiereTexto' come back trimmed but
        /// otherwise unchanged. Other input falls to the default and is returned untrimmed, so '
        /// Nombre ' keeps its spaces.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            switch (strPropiedad.Trim())
            {
                case "Codigo":
                    ret = "Código";
                    break;
                case "Descripcion":
                    ret = "Descripción";
                    break;
                case "IdObjTipoEquipamiento":
                    ret = "IdObjTipoEquipamiento";
                    break;
                case "RequiereTexto":
                    ret = "RequiereTexto";
                    break;
                default:
                    ret = strPropiedad;
                    break;
            }
            return ret;
        }

        #endregion
    }
}
