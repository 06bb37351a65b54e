/*
 * Represents a record with an id, a registration date, a code and three integer ids, and maps
 * loosely spelled field names onto the property names. Both helper methods are explicit interface
 * implementations, usable only through Datos.IGetMappedProp or Datos.IDisplayName references. The
 * display-name method echoes its input.
 */
using System;

namespace Entidades
{
    public class Entrega : Datos.Base<Entrega>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// Without an initializer this is default(DateTime), that is DateTime.MinValue, until
        /// FechaRegistro is set.
        /// </summary>
        DateTime _fecharegistro;
        /// <summary>
        /// Starts as an empty string rather than null, so Codigo can be read on a fresh instance
        /// without a null check.
        /// </summary>
        string _codigo = "";
        int _idObjTipoEquipamiento;
        int _IdObjCentro;
        int _IdObjAlmacen;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public Entrega() { }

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
            // Example: "Fecha_Registro " trims to "Fecha_Registro", loses its underscore and
            // lowercases to "fecharegistro", which maps to "FechaRegistro"; a null name throws on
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
            // There is one case per property; any name outside these six yields an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
