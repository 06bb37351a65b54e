/*
 * Holds an id and a description, which starts null until set. GetMappedProp trims the field name,
 * strips its underscores and lower-cases it, and maps the result to a property name. DisplayName
 * returns every name unchanged.
 */
using System;
using Datos;

namespace Entidades
{
	public class PlanificacionTrabajoTecnico : Base<Entidades.PlanificacionTrabajoTecnico>, IGetMappedProp, IDisplayName
	{		
		private int _idObjeto;
		private string _descripcion;

		public PlanificacionTrabajoTecnico()
		{
		
		}
		#region Miembros Públicos
		public int IdObjeto
		{
			get { return this._idObjeto;}
			set { this._idObjeto = value;}		
		}		

		public string Descripcion
		{
			get { return this._descripcion;}
			set { this._descripcion = value;}		
		}
		#endregion

        #region Miembros de IGetMappedProp

        string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			// Example: "ID_OBJETO" becomes "idobjeto" and maps to IdObjeto, while
			// "descripcion_corta" becomes "descripcioncorta" and gives an empty string.
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
					break;
                case "descripcion":
					retorno = "Descripcion";
					break;				
            }
			return retorno;
		}

		#endregion

		#region Miembros de IDisplayName

		string IDisplayName.DisplayName(string strPropiedad)
		{
			string retorno = strPropiedad;
			return retorno;
		}
		#endregion
	}
}
