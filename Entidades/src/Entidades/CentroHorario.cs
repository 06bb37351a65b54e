/*
 * Holds one centre's hours for a single day: the centre id, a day number and two start/end pairs
 * held as DateTime values. GetMappedProp normalises a field name and returns the matching property
 * name, or an empty string. DisplayName labels IdObjCentro as "Centro" and returns every other
 * name unchanged.
 */
using System;
using Datos;

namespace Entidades
{
	public class CentroHorario : Base<Entidades.CentroHorario>, IGetMappedProp, IDisplayName
	{		
		private int _IdObjeto;
		private int _idObjCentro;
		/// <summary>
		/// No range is enforced on the day number.
		/// </summary>
		private int _dia;
		/// <summary>
		/// All four times start at DateTime.MinValue, the same as the DateTime default, so an
		/// unassigned range reads as MinValue.
		/// </summary>
		private DateTime _horaInicio1=DateTime.MinValue;
		private DateTime _horaFin1 = DateTime.MinValue;
		private DateTime _horaInicio2 = DateTime.MinValue;
		private DateTime _horaFin2=DateTime.MinValue;
	

		public CentroHorario()
		{
		
		}

		public int IdObjeto
		{
			get { return this._IdObjeto;}
			set { this._IdObjeto = value;}		
		}

		public int IdObjCentro
		{
			get { return this._idObjCentro;}
			set { this._idObjCentro = value;}		
		}

		public int Dia
		{
			get { return this._dia; }
			set { this._dia = value; }
		}

		
		public DateTime horaInicio1
		{
			get { return this._horaInicio1;}
			set { this._horaInicio1 = value;}		
		}

		public DateTime horaFin1
		{
			get { return this._horaFin1;}
			set { this._horaFin1 = value;}		
		}

		public DateTime horaInicio2
		{
			get { return this._horaInicio2; }
			set { this._horaInicio2 = value; }
		}

		public DateTime horaFin2
		{
			get { return this._horaFin2; }
			set { this._horaFin2 = value; }
		}


		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			// Example: "HORA_INICIO_1" becomes "horainicio1" and maps to horaInicio1, and an
			// unknown name gives an empty string.
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
					break;
				case "idobjcentro":
					retorno = "IdObjCentro";
					break;
				case "dia":
					retorno = "Dia";
					break;
				case "horainicio1":
					retorno = "horaInicio1";
					break;
				case "horafin1":
					retorno = "horaFin1";
					break;
				case "horainicio2":
					retorno = "horaInicio2";
					break;
				case "horafin2":
					retorno = "horaFin2";
					break;
			}
			return retorno;
		}

		string IDisplayName.DisplayName(string strPropiedad)
		{			
			string retorno = strPropiedad;
			// The key is only trimmed and then matched case-sensitively, so "idobjcentro" is not
			// relabelled and comes back as passed.
			switch (strPropiedad.Trim())
				{
				case "IdObjCentro":
					retorno = "Centro";
					break;
				default:
						retorno = strPropiedad;
					break;
				}
			return retorno;
		}
	}
}
