/*
 * Holds only an integer id, plus the Datos name-mapping and display-name helpers implemented
 * explicitly, so they are reached through those interfaces.
 */
using System;

namespace Entidades
{
    public class TallerEquipamiento : Datos.Base<TallerEquipamiento>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        /// <summary>
        /// Starts at 0 until IdObjeto is set.
        /// </summary>
        int _idObjeto;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public TallerEquipamiento() { }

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
            // Case, surrounding spaces and underscores are ignored, so "Id_Objeto" matches; null
            // input throws on Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                
            }
            // Only idobjeto is mapped; every other name returns an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Echoes the given name.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
