/*
 * Holds a company's id, Nombre, Cif and Direccion, with the three text fields starting as empty
 * strings rather than null. GetMappedProp maps a normalised field name to one of the four
 * properties, or to an empty string when none matches. DisplayName returns every name unchanged.
 */
using System;
using Datos;

namespace Entidades
{
	public class Empresa : Base<Entidades.Empresa>, IGetMappedProp, IDisplayName
	{		
		private int _idObjeto;
		private string _nombre = "";
		private string _cif = "";
		private string _direccion = "";
	
		public Empresa()
		{
		
		}

		#region Miembros

		public int IdObjeto
		{
			get { return this._idObjeto;}
			set { this._idObjeto = value;}		
		}
		public string Nombre
		{
			get { return this._nombre;}
			set { this._nombre = value;}		
		}

		public string Cif
		{
			get { return this._cif; }
			set { this._cif = value; }
		}

		public string Direccion
		{
			get { return this._direccion; }
			set { this._direccion = value; }
		}
		#endregion

		#region Miembros de IGetMappedProp

		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			// Example: "CIF" and "c_i_f" both normalise to "cif" and map to Cif.
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
					break;
				case "nombre":
					retorno = "Nombre";
					break;
				case "direccion":
					retorno = "Direccion";
					break;
				case "cif":
					retorno = "Cif";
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
