/*
 * Stores an id, a code and a description, two integer ids named for a review result and a
 * correction, and three byte-valued fields, and maps loosely written field names onto these
 * property names. The mapping and display-name methods are explicit implementations of the Datos
 * interfaces, so callers use them through those interface types. Display names are the property
 * names unchanged.
 */
using System;

namespace Entidades
{
    public class ResultadoRevisionCorreccion : Datos.Base<ResultadoRevisionCorreccion>, Datos.IGetMappedProp, Datos.IDisplayName
    {
        #region Atributos

        int _idObjeto;
        /// <summary>
        /// No initializer, so Codigo and Descripcion are null on a new instance.
        /// </summary>
        string _codigo;
        string _descripcion;
        /// <summary>
        /// Both reference ids are plain ints that start at 0 until set.
        /// </summary>
        int _idObjResultadoRevision;
		int _idObjCorreccion;
        /// <summary>
        /// The three byte fields have no initializer, so each starts at 0; nothing in this class
        /// limits them to 0 and 1.
        /// </summary>
        byte _RequiereTaller;
        byte _RequiereEquipoSustitucion;
        byte _completado;

		#endregion Atributos

		#region Constructores

		//CONSTRUCTOR VACIO
		public ResultadoRevisionCorreccion() { }

		#endregion Constructores

		#region Propiedades

		public int IdObjeto { set { _idObjeto = value; } get { return _idObjeto; } }
        public string Codigo { set { _codigo = value; } get { return _codigo; } }
        public string Descripcion { set { _descripcion = value; } get { return _descripcion; } }
        public int IdObjResultadoRevision { set { _idObjResultadoRevision = value; } get { return _idObjResultadoRevision; } }
        public int IdObjCorreccion { set { _idObjCorreccion = value; } get { return _idObjCorreccion; } }
        public byte RequiereTaller { set { _RequiereTaller = value; } get { return _RequiereTaller; } }
        public byte RequiereEquipoSustitucion { set { _RequiereEquipoSustitucion = value; } get { return _RequiereEquipoSustitucion; } }
        public byte Completado { set { _completado = value; } get { return _completado; } }

        #endregion Propiedades

        #region Metodos

        

        #endregion Metodos

        #region iGetMappedPropisDisplayName
        //AUXILIARES(TRANSFORMA LOS NOMBRES DE LAS PROPIEDADES EN NOMBRES DE COLUMNAS DE LA TABLA)
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            #region "Mapped"
            string vuelta = "";
            // "Requiere_Equipo_Sustitucion" loses its underscores and case to become
            // "requiereequiposustitucion", mapping to "RequiereEquipoSustitucion"; a null name
            // throws on Trim.
            string strFieldName = pFieldName.Trim().Replace("_", "").ToLower();

            switch (strFieldName)
            {
                case "idobjeto": vuelta = "IdObjeto"; break;
                case "codigo": vuelta = "Codigo"; break;
                case "descripcion": vuelta = "Descripcion"; break;
                case "idobjresultadorevision": vuelta = "IdObjResultadoRevision"; break;
                case "idobjcorreccion": vuelta = "IdObjCorreccion"; break;
                case "requieretaller": vuelta = "RequiereTaller"; break;
                case "requiereequiposustitucion": vuelta = "RequiereEquipoSustitucion"; break;
                case "completado": vuelta = "Completado"; break;                
            }
            // There are eight cases, one per property; any other name, or an empty or
            // whitespace-only argument, yields an empty string.
            return vuelta;
            #endregion
        }

        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            #region "Display"
            // Returns the argument untouched.
            string vuelta = strPropiedad;

            return vuelta;
            #endregion
        }

        #endregion IGetMappedProp
    }
}
