/*
 * Holds an id and a code, and the code starts as an empty string rather than null. GetMappedProp
 * maps a trimmed, underscore-free, lower-cased field name to IdObjeto or Codigo, or to an empty
 * string otherwise. DisplayName returns names unchanged.
 */
using System;
using Datos;

namespace Entidades
{
	public class ZALLENEX_Averia : Base<Entidades.ZALLENEX_Averia>, IGetMappedProp, IDisplayName
	{		
		private int _idObjeto;
		private string _codigo = "";

		public ZALLENEX_Averia()
		{}

		public int IdObjeto
		{
			get { return this._idObjeto; }
			set { this._idObjeto = value; }
		}

		public string Codigo
		{
			get { return this._codigo; }
			set { this._codigo = value; }
		}

		#region Miembros de IGetMappedProp

		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
					break;
				case "codigo":
					retorno = "Codigo";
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
