/*
 * Holds only an id, built the same way as RegistroTiempoTrabajo. GetMappedProp trims, strips
 * underscores and lower-cases a field name, so "ID_OBJETO" maps to IdObjeto, and any other name
 * gives an empty string. DisplayName echoes its input.
 */
using System;
using Datos;

namespace Entidades
{
	public class RegistroTiempoTrabajoDetalle : Base<RegistroTiempoTrabajoDetalle>, IGetMappedProp, IDisplayName
	{		
		private int _idObjeto;
		
		        
		public RegistroTiempoTrabajoDetalle()
		{
		
		}


		#region Miembros

		public int IdObjeto
		{
			get { return this._idObjeto;}
			set { this._idObjeto = value;}		
		}
		#endregion
		#region Miembros de IGetMappedProp

		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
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
