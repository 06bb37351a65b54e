/*
 * Keeps an id, a registration date, a code and an integer IdObjCentro as plain properties, and
 * maps loosely written field names onto them. Mapping and display-name helpers are explicit
 * implementations of the Datos interfaces and are called through those types; display names equal
 * the input.
 */
using System;

namespace Entidades
{
    public class ServicioTrabajo : Datos.Base<ServicioTrabajo>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// With no initializer this holds DateTime.MinValue until set.
        /// </summary>
        DateTime _fecharegistro;
        /// <summary>
        /// Empty string by default, so Codigo is not null on a new instance.
        /// </summary>
        string _codigo = "";
        int _IdObjCentro;
		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public ServicioTrabajo() { }

        #endregion Constructores

        #region Propiedades

        public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public DateTime FechaRegistro { set { _fecharegistro = value; } get { return _fecharegistro; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public int IdObjCentro { set { _IdObjCentro = value; } get { return _IdObjCentro; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // " FECHA_REGISTRO" trims, drops the underscore and lowercases to "fecharegistro",
            // giving "FechaRegistro"; a null argument throws.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                
                case "fecharegistro": vuelta = "FechaRegistro"; break; 
                case "codigo": vuelta = "Codigo"; break;  
                case "idobjcentro": vuelta = "IdObjCentro"; break;
            }
            // Four cases, one per property; other names return an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // The name is returned unchanged.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
