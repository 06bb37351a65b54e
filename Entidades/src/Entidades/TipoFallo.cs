/*
 * Holds a failure type with an id, a code, a description, observations and a byte PorDefecto
 * value. GetMappedProp maps raw field names to these five properties. DisplayName only strips
 * whitespace around 'Descripcion'.
 */
using System;
using Datos;

namespace Entidades
{
    public class TipoFallo : Base<TipoFallo>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private string _cod;
        private string _descripcion = "";
        private string _observaciones = "";
        /// <summary>
        /// Kept as a byte rather than a bool. The class does not limit it to 0 or 1, so any value
        /// from 0 to 255 can be stored.
        /// </summary>
        private byte _pordefecto;

        public TipoFallo()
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
        public string Cod
        {
            get
            {
                return _cod;
            }
            set
            {
                _cod = value;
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
        public string Observaciones
        {
            get
            {
                return _observaciones;
            }
            set
            {
                _observaciones = value;
            }
        }

        public byte PorDefecto
        {
            get { return _pordefecto; }
            set { _pordefecto = value; }
        }

        #region IGetMappedProp Members

        /// <summary>
        /// Underscores are removed after trimming, so 'POR_DEFECTO' becomes 'pordefecto' and maps
        /// to PorDefecto. Unmatched names return an empty string, and a null name throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            // Lowercased so column names match whatever their case.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "cod":
                    ret = "Cod";
                    break;
                case "descripcion":
                    ret = "Descripcion";
                    break;
                case "observaciones":
                    ret = "Observaciones";
                    break;
                case "pordefecto":
                    ret = "PorDefecto";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// ' Descripcion ' comes back trimmed as 'Descripcion'. All other input, including
        /// lowercase 'descripcion', is returned as given.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            string prop = strPropiedad.Trim();

            if (prop == "Descripcion")
            {
                ret = "Descripcion";
            }
            else
            {
                ret = strPropiedad;
            }

            return ret;
        }

        #endregion
    }
}
