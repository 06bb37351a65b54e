/*
 * Links a technician to a technician group and carries the technician's full name, user name and
 * password as text. GetMappedProp maps all six properties from raw field names. DisplayName gives
 * readable labels for the user name and password. With only the default constructor, instances are
 * built by setting properties one by one.
 */
using System;
using Datos;

namespace Entidades
{
    public class TecnicoGrupoTecnico : Base<TecnicoGrupoTecnico>, IGetMappedProp, IDisplayName
    {
        private int _IdObjeto;
        private int _idobjgrupotecnico;
        private int _idobjtecnico;
        /// <summary>
        /// None of the three string fields has an initializer, so each starts null until assigned.
        /// </summary>
        private string _nombreapellido;
        private string _nombreusuario;
        private string _password;
        public TecnicoGrupoTecnico()
        {

        }
        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }
        public int IdObjGrupoTecnico
        {
            get
            {
                return _idobjgrupotecnico;
            }
            set
            {
                _idobjgrupotecnico = value;
            }
        }
        public int IdObjTecnico
        {
            get
            {
                return _idobjtecnico;
            }
            set
            {
                _idobjtecnico = value;
            }
        }
        public string NombreApellido
        {
            get
            {
                return _nombreapellido;
            }
            set
            {
                _nombreapellido = value;
            }
        }
        public string NombreUsuario
        {
            get
            {
                return _nombreusuario;
            }
            set
            {
                _nombreusuario = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        #region IGetMappedProp Members

        /// <summary>
        /// Trims, removes underscores and lowercases, so 'NOMBRE_USUARIO' becomes 'nombreusuario'
        /// and maps to NombreUsuario. Names outside the six cases return an empty string, and a
        /// null name throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "idobjgrupotecnico":
                    ret = "IdObjGrupoTecnico";
                    break;
                case "nombreapellido":
                    ret = "NombreApellido";
                    break;
                case "idobjtecnico":
                    ret = "IdObjTecnico";
                    break;
                case "nombreusuario":
                    ret = "NombreUsuario";
                    break;
                case "password":
                    ret = "Password";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Case-sensitive on the trimmed name: 'NombreUsuario' gives 'Nombre de Usuario' and
        /// 'Password' gives 'Contraseña'. ' IdObjGrupoTecnico ' comes back trimmed, and lowercase
        /// 'idobjtecnico' returns 'IdObjTecnico'. 'IdObjTecnico' and unknown names fall to the
        /// default and come back untrimmed.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            switch (strPropiedad.Trim())
            {
                case "IdObjGrupoTecnico":
                    ret = "IdObjGrupoTecnico";
                    break;
                case "idobjtecnico":
                    ret = "IdObjTecnico";
                    break;
                case "NombreUsuario":
                    ret = "Nombre de Usuario";
                    break;
                case "Password":
                    ret = "Contraseña";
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
