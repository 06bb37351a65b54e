/*
 * Holds one value entry that links an object id to a ConfTipoEq, with the value kept as a string.
 * GetMappedProp turns a raw field name into one of three property names, and DisplayName turns a
 * property name into a label. Both are explicit interface members, so they can be reached only
 * through an IGetMappedProp or IDisplayName reference.
 */
using System;
using Datos;

namespace Entidades
{
    public class ConfValor : Base<ConfValor>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private int _idObjConfTipoEq;
        /// <summary>
        /// Navigation reference that is set only through its property. Neither constructor fills
        /// it, so it stays null until it is assigned separately from IdObjConfTipoEq.
        /// </summary>
        private ConfTipoEq _ConfTipoEq;
        private string _valor;
        public ConfValor()
        {

        }
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        public int IdObjConfTipoEq
        {
            get
            {
                return _idObjConfTipoEq;
            }
            set
            {
                _idObjConfTipoEq = value;
            }
        }
        public ConfTipoEq ConfTipoEq
        {
            get
            {
                return _ConfTipoEq;
            }
            set
            {
                _ConfTipoEq = value;
            }
        }
        public string Valor
        {
            get
            {
                return _valor;
            }
            set
            {
                _valor = value;
            }
        }

        #region IGetMappedProp Members

        /// <summary>
        /// Normalizes the name by trimming it, removing underscores and lowercasing it, so
        /// 'ID_OBJ_CONF_TIPO_EQ' becomes 'idobjconftipoeq' and maps to IdObjConfTipoEq. Unknown
        /// names, including 'ConfTipoEq', return an empty string. A null name throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "idobjconftipoeq":
                    ret = "IdObjConfTipoEq";
                    break;
                case "valor":
                    ret = "Valor";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Only the exact trimmed text 'valor' is relabelled 'Valor'. Any other input, 'Valor'
        /// included, comes back unchanged and untrimmed.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret = strPropiedad;

            switch (strPropiedad.Trim())
            {
                case "valor":
                    ret = "Valor";
                    break;
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Sets the two ids and the value only; ConfTipoEq stays null.
        /// </summary>
        public ConfValor(int idObjObjeto, int idObjConfTipoEq, string valor)
        {
            _idObjeto = idObjObjeto;
            _idObjConfTipoEq = idObjConfTipoEq;
            _valor = valor;
        }
    }
}
