/*
 * Holds an id, a registration date, a code and an integer IdObjCentro, and translates loosely
 * written field names into those property names. The two helpers are explicit Datos interface
 * implementations, so they are called through the interfaces; the display name equals the given
 * name.
 */
using System;

namespace Entidades
{
    public class Servicio : Datos.Base<Servicio>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// Until assigned this is default(DateTime), DateTime.MinValue.
        /// </summary>
        DateTime _fecharegistro;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        string _codigo = "";
        int _IdObjCentro;
		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public Servicio() { }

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
            // For example "Id_Obj_Centro" normalizes to "idobjcentro" and maps to "IdObjCentro";
            // null input throws on Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                
                case "fecharegistro": vuelta = "FechaRegistro"; break; 
                case "codigo": vuelta = "Codigo"; break;  
                case "idobjcentro": vuelta = "IdObjCentro"; break;
            }
            // Unmatched names, including an empty argument, give an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Identity mapping from name to label.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
