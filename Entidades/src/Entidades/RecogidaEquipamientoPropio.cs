/*
 * A single-id entity with explicit Datos mapping and display-name helpers; both must be called
 * through the interface types.
 */
using System;

namespace Entidades
{
    public class RecogidaEquipamientoPropio : Datos.Base<RecogidaEquipamientoPropio>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        /// <summary>
        /// Defaults to 0 on construction.
        /// </summary>
        int _idObjeto;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public RecogidaEquipamientoPropio() { }

        #endregion Constructores

        #region Propiedades

        /// <summary>
        /// Plain backing-field property with no validation on set.
        /// </summary>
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
            // Normalizing first means "IDOBJETO", " id_objeto " and "IdObjeto" all reach the same
            // case; a null name throws.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
            }
            // Anything but idobjeto comes back as an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // No mapping; the argument is returned as given.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
