/*
 * Records an id, a registration date and six further integer fields as plain properties, and maps
 * loosely written field names onto property names. The mapping and display-name helpers are
 * explicit implementations of the Datos interfaces, so callers use them through those interface
 * types. The display-name method returns its input unchanged.
 */
using System;

namespace Entidades
{
    public class TrackingEquipamiento : Datos.Base<TrackingEquipamiento>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// Unset, this is default(DateTime), DateTime.MinValue.
        /// </summary>
        DateTime _fecharegistro;
        int _idObjTipoEquipamiento;
        int _IdObjCentro;
        int _IdObjAlmacen;
        int _IdObjEquipamiento;
        /// <summary>
        /// EnTaller is an int, not a byte, and starts at 0; this class does not restrict its
        /// values.
        /// </summary>
        int _enTaller;
        int _IdObjTecnico;

        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public TrackingEquipamiento() { }

        #endregion Constructores

        #region Propiedades

        public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public DateTime FechaRegistro { set { _fecharegistro = value; } get { return _fecharegistro; } }
        public int IdObjTipoEquipamiento { set { _idObjTipoEquipamiento = value; } get { return _idObjTipoEquipamiento; } }
        public int IdObjCentro { set { _IdObjCentro = value; } get { return _IdObjCentro; } }
        public int IdObjAlmacen { set { _IdObjAlmacen = value; } get { return _IdObjAlmacen; } }
        public int IdObjEquipamiento { set { _IdObjEquipamiento = value; } get { return _IdObjEquipamiento; } }
        public int EnTaller { set { _enTaller = value; } get { return _enTaller; } }
        public int IdObjTecnico { set { _IdObjTecnico = value; } get { return _IdObjTecnico; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // Example: "En_Taller" trims and drops its underscore, then lowercases to "entaller",
            // which maps to "EnTaller"; a null name throws on Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
                case "fecharegistro": vuelta = "FechaRegistro"; break;
                // "IdObj_Zona_Centro" normalizes to "idobjzonacentro" and maps to
                // "IdObjZona_Centro", the one result here that keeps an underscore and the one
                // with no property of the same name in this class.
                case "idobjzonacentro": vuelta = "IdObjZona_Centro"; break;
                case "idobjcentro": vuelta = "IdObjCentro"; break;
                case "idobjtipoequipamiento": vuelta = "IdObjTipoEquipamiento"; break;
                case "idobjalmacen": vuelta = "IdObjAlmacen"; break;
                case "idobjequipamiento": vuelta = "IdObjEquipamiento"; break;
                case "entaller": vuelta = "EnTaller"; break;
                case "idobjtecnico": vuelta = "IdObjTecnico"; break;
            }
            // Nine cases in all; any other name, or an empty argument, returns an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // The label is the property name unchanged.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
