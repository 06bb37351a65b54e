/*
 * Holds a failure reason with an id, a code, a description and observations, and translates raw
 * field names into these property names. Description and observations start as empty strings,
 * while the code starts null.
 */
using System;
using Datos;

namespace Entidades
{
    public class MotivoFallo : Base<MotivoFallo>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private string _cod;
        private string _descripcion = "";
        private string _observaciones = "";
        public MotivoFallo()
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

        #region IGetMappedProp Members

        /// <summary>
        /// Trims and removes underscores but does not lowercase, so only lowercase input matches.
        /// For example, 'id_objeto' maps to IdObjeto, while 'IdObjeto' or 'ID_OBJETO' falls through
        /// and returns an empty string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", ""))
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
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// The trimmed name is compared with 'Descripcion', and on a match the trimmed form is
        /// returned, so ' Descripcion ' becomes 'Descripcion'. Every other input is returned as
        /// given, spaces included.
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
