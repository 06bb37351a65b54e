/*
 * Carries one incident record: identifiers, open and expected-end dates, contact and problem text,
 * severity as both an id and a Severidad object, a numeric fault type, internal and closing notes,
 * background text, an external reference and a list of actions. GetMappedProp translates raw
 * column names into these property names, including short forms such as 'ffa'. DisplayName passes
 * every property name through unchanged. [Serializable] marks the type for the runtime's
 * field-by-field serialization.
 */
using System;
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Entidades
{
	[Serializable]
	public class Incidencia : Base<Incidencia>, IGetMappedProp, IDisplayName

	{
        private int _idObjeto;
        private string _codigo;
        private DateTime _ffa;
        private DateTime _fechaprevistafin;
        /// <summary>
        /// Contacto starts as an empty string, as do the four note fields below, while Codigo and
        /// Problema start null. Code that reads them before they are set sees "" in one case and
        /// null in the other.
        /// </summary>
        private string _contacto = "";
        private string _problema;

        /// <summary>
        /// Severity is held twice: IdSeveridad is the key and Severidad the object. Nothing in the
        /// class keeps them in step, so setting one leaves the other as it was.
        /// </summary>
        private int _idseveridad;
        private Severidad _severidad;
        /// <summary>
        /// The fault type is kept as a plain int rather than a TipoFallo object, so only its id
        /// travels with the incident.
        /// </summary>
        private int _tipofallo;

        private string _obinternas = "";
        private string _notascierre = "";
        private string _antecedentes = "";
        private string _suref = "";

        /// <summary>
        /// Null until assigned. The default constructor creates no empty list, so callers must
        /// check Acciones before iterating it.
        /// </summary>
        private List<AccionIncidencia> _acciones;

		public Incidencia()
		{

		}

		public int IdObjeto
		{
			get
			{
			    return _idObjeto;
			}
			set
			{
			    _idObjeto = value;
			}
		}

		public string Codigo
		{
			get
			{
			    return _codigo;
			}
			set
			{
			    _codigo = value;
			}
		}
        
        public DateTime FechaApertura
		{
            get { return _ffa; }
            set { _ffa = value; }
		}

        public DateTime FechaPrevista
		{
            get { return _fechaprevistafin; }
            set { _fechaprevistafin = value; }
		}

		public string Contacto
		{
			get
			{
			    return _contacto;
			}
			set
			{
			    _contacto = value;
			}
		}

		public string Problema
		{
			get
			{
			    return _problema;
			}
			set
			{
			    _problema = value;
			}
		}

        public int IdSeveridad
        {
            get
            {
                return _idseveridad;
            }
            set
            {
                _idseveridad = value;
            }
        }

        public Severidad Severidad
        {
            get
            {
                return _severidad;
            }
            set
            {
                _severidad = value;
            }
        }

        public int TipoFallo
        {
            get
            {
                return _tipofallo;
            }
            set
            {
                _tipofallo = value;
            }
        }

        public string ObservacionesInternas
        {
            get
            {
                return _obinternas;
            }
            set
            {
                _obinternas = value;
            }
        }

        public string NotasCierre
        {
            get
            {
                return _notascierre;
            }
            set
            {
                _notascierre = value;
            }
        }

        public string Antecedentes
        {
            get
            {
                return _antecedentes;
            }
            set
            {
                _antecedentes = value;
            }
        }

        public string SuRef
        {
            get
            {
                return _suref;
            }
            set
            {
                _suref = value;
            }
        }

        public List<AccionIncidencia> Acciones
        {
            get { return _acciones; }
            set { _acciones = value; }
        }



        #region IGetMappedProp Members

		/// <summary>
		/// Trims, strips underscores and lowercases the field name before matching. For example,
		/// 'FFA' and 'f_f_a' both reach case 'ffa' and return FechaApertura, and
		/// 'fecha_prevista_fin' returns FechaPrevista. Names with no case, such as 'acciones',
		/// return an empty string.
		/// </summary>
		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string ret = "";
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "codigo":
					ret = "Codigo";
					break;
				case "idobjeto":
					ret = "IdObjeto";
					break;
				case "fechaprevistafin":
                    ret = "FechaPrevista";
					break;
                case "ffa":
                    ret = "FechaApertura";
                    break;
				case "contacto":
					ret = "Contacto";
					break;
				case "problema":
					ret = "Problema";
					break;
                case "idseveridad":
                    ret = "IdSeveridad";
                    break;
                // 'severidad' maps to the Severidad object property, not to IdSeveridad, so a
                // column with this name targets the Severidad-typed member.
                case "severidad":
                    ret = "Severidad";
                    break;
                case "tipofallo":
                    ret = "TipoFallo";
                    break;
                case "obinternas":
                    ret = "ObservacionesInternas";
                    break;
                case "notascierre":
                    ret = "NotasCierre";
                    break;
                case "antecedentes":
                    ret = "Antecedentes";
                    break;
                case "suref":
                    ret = "SuRef";
                    break;
					
			}
			return ret;
		}

		#endregion

		#region IDisplayName Members

		/// <summary>
		/// Returns the name exactly as given, untrimmed, for every input; no display labels are
		/// defined here.
		/// </summary>
		string IDisplayName.DisplayName(string strPropiedad)
		{
			string ret;
			ret = strPropiedad;

			return ret;
		}

		#endregion
	}
}
