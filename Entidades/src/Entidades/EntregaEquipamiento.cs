/*
 * Holds just an integer id and offers the name-mapping and display-name helpers as explicit
 * implementations of the Datos interfaces, reached through those interface types.
 */
using System;

namespace Entidades
{
    public class EntregaEquipamiento : Datos.Base<EntregaEquipamiento>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        /// <summary>
        /// Defaults to 0 until IdObjeto is assigned.
        /// </summary>
        int _idObjeto;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public EntregaEquipamiento() { }

        #endregion Constructores

        #region Propiedades

        public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // Underscores anywhere are removed and case is ignored, so "ID_OBJETO" matches; null
            // input throws on Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
            }
            // Every other field name maps to an empty string, since idobjeto is the single case.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Echoes the property name back unchanged.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
