/*
 * Describes a record with an id, a registration date, a code, an equipment-type id and an integer
 * IdObjCentro, and maps loosely written field names to those property names. Both helpers are
 * explicit implementations of the Datos interfaces, usable only through those interface
 * references; the display name is the input unchanged.
 */
using System;

namespace Entidades
{
    public class Taller : Datos.Base<Taller>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// default(DateTime), that is DateTime.MinValue, until assigned.
        /// </summary>
        DateTime _fecharegistro;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        string _codigo = "";
        int _idObjTipoEquipamiento;
        int _IdObjCentro;
		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public Taller() { }

        #endregion Constructores

        #region Propiedades

        public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public DateTime FechaRegistro { set { _fecharegistro = value; } get { return _fecharegistro; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public int IdObjTipoEquipamiento { set { _idObjTipoEquipamiento = value; } get { return _idObjTipoEquipamiento; } }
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
            // "Id_Obj_Tipo_Equipamiento " becomes "idobjtipoequipamiento" and maps to
            // "IdObjTipoEquipamiento"; case and underscores never affect the match.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                
                case "fecharegistro": vuelta = "FechaRegistro"; break; 
                case "codigo": vuelta = "Codigo"; break;  
                case "idobjcentro": vuelta = "IdObjCentro"; break;
                case "idobjtipoequipamiento": vuelta = "IdObjTipoEquipamiento"; break;
            }
            // Five cases cover the five properties; any other name yields an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Returns the argument as the label.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
