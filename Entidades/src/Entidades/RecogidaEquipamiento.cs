/*
 * Keeps only an integer id and supplies the Datos name-mapping and display-name helpers as
 * explicit interface implementations, callable through those interfaces.
 */
using System;

namespace Entidades
{
    public class RecogidaEquipamiento : Datos.Base<RecogidaEquipamiento>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        /// <summary>
        /// 0 until assigned.
        /// </summary>
        int _idObjeto;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public RecogidaEquipamiento() { }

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
            // Whitespace at the ends, underscores and letter case are ignored, so " IdObjeto" or
            // "id_objeto" both match the one case.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;                              
            }
            // Returns an empty string when the normalized name is not "idobjeto".
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // The label is the name passed in, with no lookup.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
