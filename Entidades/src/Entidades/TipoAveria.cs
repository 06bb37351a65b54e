/*
 * Holds a fault type with an id, a code and a description, and translates between raw field names,
 * property names and display labels. Both text fields start null.
 */
using System;
using Datos;


namespace Entidades
{
    public class TipoAveria : Base<TipoAveria>, IGetMappedProp, IDisplayName
    {
        private int _IdObjeto;
        private string _codigo;
        private string _descripcion;

        public TipoAveria()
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

        #region IGetMappedProp Members

        /// <summary>
        /// Trims, removes underscores and lowercases before matching, so 'CODIGO' and 'co_digo'
        /// both become 'codigo' and map to Codigo. Names with no case return an empty string.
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
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Keys are case-sensitive on the trimmed name: 'Codigo' gives 'Código' and lowercase
        /// 'descripcion' gives 'Descripción'. 'Descripcion' falls to the default, which returns the
        /// input untrimmed.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            switch (strPropiedad.Trim())
            {
                case "Codigo":
                    ret = "Código";
                    break;
                case "descripcion":
                    ret = "Descripción";
                    break;
                case "idobjtipoequipamiento":
                    ret = "IdObjTipoEquipamiento";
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
