/*
 * Holds an id, a code, a description and a second integer id as plain get/set properties, and
 * turns loosely written field names into the exact property spelling. Both helper methods are
 * explicit interface implementations, so callers reach them only through a Datos.IGetMappedProp or
 * Datos.IDisplayName reference. The display-name method returns its argument as is.
 */
using System;

namespace Entidades
{
    public class Almacen : Datos.Base<Almacen>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
	    /// <summary>
	    /// No initializer, so Codigo and Descripcion are null on a new instance.
	    /// </summary>
	    string _codigo;
	    string _descripcion;
        int _IdObjGrupoTecnico;


		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public Almacen() { }

		#endregion Constructores

		#region Propiedades

		public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public string Descripcion { set { _descripcion = value; } get { return _descripcion; } }
        public int IdObjGrupoTecnico { set { _IdObjGrupoTecnico = value; } get { return _IdObjGrupoTecnico; } }

        #endregion Propiedades

        #region Metodos



        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
             // Normalizes before matching, so " _Codigo" becomes "codigo" and maps to "Codigo"; a
             // null argument throws on Trim.
             string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
                case "codigo": vuelta = "Codigo"; break;
                case "descripcion": vuelta = "Descripcion"; break;
                case "idobjgrupotecnico": vuelta = "IdObjGrupoTecnico"; break;
            }
            // Names with no case, such as "nombre", come back as an empty string.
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
