/*
 * Carries an id, a registration date, a code and three integer ids as plain properties, and
 * resolves loosely written field names to those property names. Both helpers are explicit
 * interface implementations, reachable only through Datos.IGetMappedProp or Datos.IDisplayName.
 * The display-name method passes its input through.
 */
using System;

namespace Entidades
{
    public class Recogida : Datos.Base<Recogida>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// Unset, this is default(DateTime), that is DateTime.MinValue.
        /// </summary>
        DateTime _fecharegistro;
        /// <summary>
        /// Initialized to an empty string, so a new instance's Codigo is never null until someone
        /// assigns null.
        /// </summary>
        string _codigo = "";
        int _idObjTipoEquipamiento;
        int _IdObjCentro;
        int _IdObjAlmacen;

        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public Recogida() { }

        #endregion Constructores

        #region Propiedades

        public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public DateTime FechaRegistro { set { _fecharegistro = value; } get { return _fecharegistro; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public int IdObjTipoEquipamiento { set { _idObjTipoEquipamiento = value; } get { return _idObjTipoEquipamiento; } }
        public int IdObjCentro { set { _IdObjCentro = value; } get { return _IdObjCentro; } }
        public int IdObjAlmacen { set { _IdObjAlmacen = value; } get { return _IdObjAlmacen; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // Example: "id_obj_almacen" becomes "idobjalmacen" and maps to "IdObjAlmacen";
            // matching ignores surrounding spaces, case and underscores, and a null name throws on
            // Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                
                case "fecharegistro": vuelta = "FechaRegistro"; break; 
                case "codigo": vuelta = "Codigo"; break;  
                case "idobjcentro": vuelta = "IdObjCentro"; break;
                case "idobjtipoequipamiento": vuelta = "IdObjTipoEquipamiento"; break;
                case "idobjalmacen": vuelta = "IdObjAlmacen"; break;
            }
            // The six cases cover every property; anything else returns an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Returns the property name unchanged.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
