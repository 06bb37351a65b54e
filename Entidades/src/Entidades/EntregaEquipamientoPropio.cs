/*
 * Wraps a single integer id, with explicit implementations of the Datos mapping and display-name
 * interfaces that callers reach through those interface types.
 */
using System;

namespace Entidades
{
    public class EntregaEquipamientoPropio : Datos.Base<EntregaEquipamientoPropio>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        /// <summary>
        /// Holds 0 on a fresh instance until IdObjeto is set.
        /// </summary>
        int _idObjeto;
        #endregion Atributos

        #region Constructores

        //CONSTRUCTOR VACIO
        public EntregaEquipamientoPropio() { }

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
            // Trimming, underscore removal and lowercasing make "Id_Objeto " land on the idobjeto
            // case; a null argument throws here.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
            }
            // Returns an empty string for any name other than idobjeto, including an empty
            // argument.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // No translation is done; the label is the given name.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
