/*
 * Carries an id, a code, a description, an integer equipment-type id and two byte-valued fields as
 * plain properties, and maps loosely written field names onto those property names. The mapping
 * and display-name methods are explicit interface implementations, so they are reachable only
 * through the Datos interfaces. Display names are the property names unchanged.
 */
using System;

namespace Entidades
{
    public class Correccion : Datos.Base<Correccion>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
	    string _codigo;
	    string _descripcion;
        int _IdObjTipoEquipamiento;
        /// <summary>
        /// These two are bytes rather than bools; with no initializer both start at 0, and nothing
        /// in this class limits their range.
        /// </summary>
        byte _RequiereTaller;
        byte _RequiereEquipoSustitucion;


		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public Correccion() { }

		#endregion Constructores

		#region Propiedades

		public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public string Descripcion { set { _descripcion = value; } get { return _descripcion; } }
        public int IdObjTipoEquipamiento { set { _IdObjTipoEquipamiento = value; } get { return _IdObjTipoEquipamiento; } }
        public byte RequiereTaller { set { _RequiereTaller = value; } get { return _RequiereTaller; } }
        public byte RequiereEquipoSustitucion { set { _RequiereEquipoSustitucion = value; } get { return _RequiereEquipoSustitucion; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // Trimming, dropping every underscore and lowercasing let "Requiere_Taller" and
            // "REQUIERETALLER" both reach the "requieretaller" case.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
                case "codigo": vuelta = "Codigo"; break;
                case "descripcion": vuelta = "Descripcion"; break;
                case "idobjtipoequipamiento": vuelta = "IdObjTipoEquipamiento"; break;
                case "requieretaller": vuelta = "RequiereTaller"; break;
                case "requiereequiposustitucion": vuelta = "RequiereEquipoSustitucion"; break;
            }
            // Unknown names return an empty string; a null argument throws before the switch is
            // reached.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Returns the argument unchanged, so the label equals the property name.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
