/*
 * Holds one centre's data as properties over private fields: client and technician-group ids,
 * address, contact, contract, coordinates, series ids and byte flags. Every setter stores its
 * value as given, with no checks. GetMappedProp turns a field name, in any case and with or
 * without underscores, into the name of the matching property. DisplayName turns a property key
 * into a screen label. The parameterised constructor fills the address, contract and id fields in
 * one call, and the other fields keep their defaults until set. DescripcionCodigo, Nombre and
 * ToString all read the description.
 */
using System;
using Datos;

namespace Entidades
{
	public class Centro : Base<Entidades.Centro>, IGetMappedProp, IDisplayName
	{		
		private int _IdObjeto;
		/// <summary>
		/// The client id is held as text, unlike most ids here, which are int, and the constructor
		/// stores the string as given.
		/// </summary>
		private string _idObjCliente;
		private Entidades.Cliente _Cliente;
		/// <summary>
		/// The constructor fills this from its idObjTecnico text argument, not from a Tecnico
		/// object.
		/// </summary>
		private int _idObjGrupoTecnico;
		private Entidades.Tecnico _Tecnico;
		private string _codigo;
		private string _descripcion;
		private string _observacion;
		/// <summary>
		/// This flag is kept as a byte, and nothing in this class limits it to 0 or 1.
		/// </summary>
		private byte _activo;
		/// <summary>
		/// It stays at DateTime.MinValue, the DateTime default, until something assigns it.
		/// </summary>
		private System.DateTime _fechaActivo;		
		private string _direccion;
		private string _provincia;
		private string _pais;
		private string _localidad;
		private string _codpostal;

        private int _idObjAdministrador; 
        private string _mail;
        private string _numContrato;
        private int _idObjTarifa;
        private string _idObjPresupuesto;

		private string _nombrecontacto;
		private string _telefonocontacto;
		/// <summary>
		/// The six idObjSerie_* ids are not set by either constructor and stay 0 until assigned.
		/// </summary>
		private int _idObjSerie_Correctivo;
		private int _idObjSerie_Preventivo;
		/// <summary>
		/// Latitud and Longitud are 0 when never set, and no range check is made on either.
		/// </summary>
		private double _latitud;
        private double _longitud;
        private byte _esInventarioSustitucion;
        private int _idObjSerie_Recogida;
        private int _idObjSerie_Entrega;
        private int _idObjSerie_TrabajoTaller;
        private int _idObjSerie_Servicio;
        private byte _requierepresupuesto;
        private int _idobjTipoBloqueo;
        private int _IdObjEmpresa;
        private int _idObjArea;
        /// <summary>
        /// _llaves and _conexiones start as empty strings, while the other string fields start
        /// null. So Llaves and Conexiones are never null unless a caller assigns null.
        /// </summary>
        private string _llaves = "";
        private string _conexiones = "";
		public Centro()
		{}

		#region Miembros
		public int IdObjeto
		{
			get { return this._IdObjeto;}
			set { this._IdObjeto = value;}		
		}

		/// <summary>The centre's id, where the screens ask for the institute's.</summary>
		public int GetIdObjInstituto()
		{
			return IdObjeto;
		}

		public string IdObjCliente
		{
			get { return this._idObjCliente;}
			set { this._idObjCliente = value;}		
		}

		public Entidades.Cliente Cliente
		{
			get { return this._Cliente;}
			set { this._Cliente = value;}		
		}

		public int IdObjGrupoTecnico
		{
			get { return this._idObjGrupoTecnico;}
			set { this._idObjGrupoTecnico = value;}		
		}

		public Entidades.Tecnico Tecnico
		{
			get { return this._Tecnico; }
			set { this._Tecnico = value; }
		}

		public string Codigo
		{
			get { return this._codigo;}
			set { this._codigo = value;}		
		}

		public string Descripcion
		{
			get { return this._descripcion;}
			set { this._descripcion = value;}		
		}
		/// <summary>Description and code with one space between them, e.g. "Hotel Mirador C12".</summary>
		public string DescripcionCodigo
		{
			// String concatenation treats null as empty, so a centre with only the code "C12" set
			// gives " C12", and one with neither set gives " ".
			get { return this._descripcion + " " + this._codigo; }
		}
		/// <summary>The centre's name (its description), and its CAE flag ("N" when it has none).</summary>
		public string Nombre
		{
			get { return Descripcion; }
		}
		/// <summary>
		/// CAE has no backing field and no case in GetMappedProp, so the field name "cae" maps to
		/// an empty string.
		/// </summary>
		public string CAE { get; set; }
		public string Observacion
		{
			get { return this._observacion;}
			set { this._observacion = value;}		
		}

		public byte Activo
		{
			get { return this._activo;}
			set { this._activo = value;}		
		}
		public DateTime FechaActivo
		{
			get { return this._fechaActivo;}
			set { this._fechaActivo = value;}		
		}
		
		public string Direccion
		{
			get { return this._direccion;}
			set { this._direccion = value;}		
		}
		public string Provincia
		{
			get { return this._provincia;}
			set { this._provincia = value;}		
		}

		public string Pais
		{
			get { return this._pais;}
			set { this._pais = value;}		
		}

		public string Localidad
		{
			get { return this._localidad;}
			set { this._localidad = value;}		
		}

		public string Codpostal
		{
			get { return this._codpostal;}
			set { this._codpostal = value;}		
		}

		public int IdObjAdministrador
		{
			get { return this._idObjAdministrador; }
			set { this._idObjAdministrador = value; }
		}

		public string Mail
		{
			get { return this._mail; }
			set { this._mail = value; }
		}

		public string NumContrato
		{
			get { return this._numContrato; }
			set { this._numContrato = value; }
		}

		public int IdObjTarifa
		{
			get { return this._idObjTarifa; }
			set { this._idObjTarifa = value; }
		}

		public string IdObjPresupuesto
		{
			get { return this._idObjPresupuesto; }
			set { this._idObjPresupuesto = value; }
		}

		public string NombreContacto
		{
			get { return this._nombrecontacto; }
			set { this._nombrecontacto = value; }
		}

		public string TelefonoContacto
		{
			get { return this._telefonocontacto; }
			set { this._telefonocontacto = value; }
		}
		
		#endregion

		/// <summary>
		/// This returns null when no description has been set, because _descripcion has no initial
		/// value.
		/// </summary>
		public override string ToString()
		{
			return this._descripcion;
		}

		public int idObjSerie_Correctivo
		{
			get { return this._idObjSerie_Correctivo; }
			set { this._idObjSerie_Correctivo = value; }
		}
		public int idObjSerie_Preventivo
		{
			get { return this._idObjSerie_Preventivo; }
			set { this._idObjSerie_Preventivo = value; }
		}
		public double Latitud
		{
			get { return this._latitud; }
			set { this._latitud = value; }
		}

		public double Longitud
		{
			get { return this._longitud; }
			set { this._longitud = value; }
		}

		public byte EsInventarioSustitucion
		{
			get { return this._esInventarioSustitucion; }
			set { this._esInventarioSustitucion = value; }
		}

		public int idObjSerie_Recogida
		{
			get { return this._idObjSerie_Recogida; }
			set { this._idObjSerie_Recogida = value; }
		}

		public int idObjSerie_Entrega
		{
			get { return this._idObjSerie_Entrega; }
			set { this._idObjSerie_Entrega = value; }
		}

		public int idObjSerie_TrabajoTaller
		{
			get { return this._idObjSerie_TrabajoTaller; }
			set { this._idObjSerie_TrabajoTaller = value; }
		}
		public int idObjSerie_Servicio
		{
			get { return this._idObjSerie_Servicio; }
			set { this._idObjSerie_Servicio = value; }
		}

		public byte RequierePresupuesto
		{
			get { return this._requierepresupuesto; }
			set { this._requierepresupuesto = value; }
		}

		public int IdObjTipoBloqueo
		{
			get { return this._idobjTipoBloqueo; }
			set { this._idobjTipoBloqueo = value; }
		}

		public int IdObjEmpresa
		{
			get { return this._IdObjEmpresa; }
			set { this._IdObjEmpresa = value; }
		}

		public string Llaves
        {
			get { return this._llaves; }
			set { this._llaves = value; }
		}

		public int IdObjArea
		{
			get { return this._idObjArea; }
			set { this._idObjArea = value; }
		}
        
        public string Conexiones
        {
			get { return this._conexiones; }
			set { this._conexiones = value; }
		}

		#region Miembros de IGetMappedProp

		/// <summary>
		/// Null input throws, because Trim is called on it. Example: " ID_OBJ_SERIE_CORRECTIVO " is
		/// trimmed, loses its underscores to become "IDOBJSERIECORRECTIVO", is lower-cased to
		/// "idobjseriecorrectivo", and maps to "idObjSerie_Correctivo". Cliente, Tecnico, CAE,
		/// DescripcionCodigo and Nombre have no case, so their names give "".
		/// </summary>
		string IGetMappedProp.GetMappedProp(string pFieldName)
		{
			string retorno = "";
			// Normalising first lets "id_obj_cliente", "IdObjCliente" and "IDOBJCLIENTE" reach the
			// same case. A new property's case must be written in this normalised form, lower case
			// with no underscores, or it never matches.
			switch (pFieldName.Trim().Replace("_", "").ToLower())
			{
				case "idobjeto":
					retorno = "IdObjeto";
					break;
				case "idobjcliente":
					retorno = "IdObjCliente";
					break;            
				case "idobjgrupotecnico":
					retorno = "IdObjGrupoTecnico";
					break;				
				case "codigo":
					retorno = "Codigo";
					break;
				case "descripcion":
					retorno = "Descripcion";
					break;
				case "observacion":
					retorno = "Observacion";
					break;				
				case "activo":
					retorno = "Activo";
					break;
				case "fechaactivo":
					retorno = "FechaActivo";
					break;
				case "direccion":
					retorno = "Direccion";
					break;
				case "provincia":
					retorno = "Provincia";
					break;
				case "pais":
					retorno = "Pais";
					break;
				case "localidad":
					retorno = "Localidad";
					break;
				case "codpostal":
					retorno = "Codpostal";
					break;				
                case "idobjadministrador":
                    retorno = "IdObjAdministrador";
                    break;
                case "mail":
                    retorno = "Mail";
                    break;
                case "numcontrato":
                    retorno = "NumContrato";
                    break;
                case "idobjtarifa":
                    retorno = "IdObjTarifa";
                    break;
                case "idobjpresupuesto":
                    retorno = "IdObjPresupuesto";
                    break;
				case "nombrecontacto":
					retorno = "NombreContacto";
					break;
				case "telefonocontacto":
					retorno = "TelefonoContacto";
					break;
				case "idobjseriecorrectivo":
					retorno = "idObjSerie_Correctivo";
					break;
				case "idobjseriepreventivo":
					retorno = "idObjSerie_Preventivo";
					break;
				case "latitud":
					retorno = "Latitud";
					break;
				case "longitud":
					retorno = "Longitud";
					break;
                case "esinventariosustitucion":
                    retorno = "EsInventarioSustitucion";
                    break;
                case "idobjserierecogida":
                    retorno = "idObjSerie_Recogida";
                    break;
                case "idobjserieentrega":
                    retorno = "idObjSerie_Entrega";
                    break;
                case "idobjserietrabajotaller":
                    retorno = "idObjSerie_TrabajoTaller";
                    break;
                case "idobjserieservicio":
                    retorno = "idObjSerie_Servicio";
                    break;
                case "requierepresupuesto":
                    retorno = "RequierePresupuesto";
                    break;
                case "idobjtipobloqueo":
                    retorno = "IdObjTipoBloqueo";
                    break;
                case "idobjempresa":
                    retorno = "IdObjEmpresa";
                    break;
                case "llaves":
                    retorno = "Llaves";
                    break;
                case "idobjarea":
                    retorno = "IdObjArea";
                    break;
                case "conexiones":
					retorno = "Conexiones";
					break;
			}
			// An empty string means that no property matched.
			return retorno;
		}

		#endregion
		#region Miembros de IDisplayName

		/// <summary>
		/// Unlike GetMappedProp, this only trims the key and then matches it case-sensitively. The
		/// cases use lower-initial keys such as "numContrato", so "NumContrato" falls to the
		/// default. Unmatched input is returned exactly as passed, surrounding spaces included.
		/// </summary>
		string IDisplayName.DisplayName(string strPropiedad)
		{
			string retorno = strPropiedad;
			switch (strPropiedad.Trim())
			{
				case "numContrato":
					retorno = "Número de Contrato";
					break;
				case "codpostal":
					retorno = "Código Postal";
					break;
                case "direccion":
                    retorno = "Tipo Campo Acción";
                    break;
                case "pais":
					retorno = "País";
					break;
				case "codigo":
					retorno = "Código";
					break;
				case "descripcion":
					retorno = "Descripción";
					break;
				case "observacion":
					retorno = "Observación";
					break;
				case "fechaActivo":
					retorno = "Fecha Activo";
					break;
				// These two keys come back as property names rather than as spaced labels.
				case "idobjseriecorrectivo":
					retorno = "idObjSerie_Correctivo";
					break;
				case "idobjseriepreventivo":
					retorno = "idObjSerie_Preventivo";
					break;
				default:
					retorno = strPropiedad;
					break;
			}
			return retorno;
		}
		#endregion
		


		/// <summary>
		/// Constructor con Parametros
		/// </summary>
		/// <param name="idObjCliente"></param>
		/// <param name="idObjTecnico"></param>
		/// <param name="codigo"></param>
		/// <param name="descripcion"></param>
		/// <param name="observacion"></param>
		/// <param name="activo"></param>
		/// <param name="fechaActivo"></param>
		/// <param name="direccion"></param>
		/// <param name="provincia"></param>
		/// <param name="pais"></param>
		/// <param name="localidad"></param>
		/// <param name="codpostal"></param>
		/// <param name="mail"></param>
		/// <param name="numContrato"></param>
		/// <param name="idObjTarifa"></param>
		/// <param name="idObjPresupuesto"></param>
		public Centro(string idObjCliente, string idObjTecnico, string codigo, string descripcion, string observacion, byte activo, DateTime fechaActivo, string direccion, string provincia, string pais, string localidad, string codpostal, int idObjAdministrador, string mail, string numContrato, int idObjTarifa, string idObjPresupuesto, int IdObjeto)
		{
			// Only the fields behind the parameters are set here. The Cliente and Tecnico objects,
			// CAE, the contact fields, coordinates, series ids, blocking type, company, area,
			// Llaves, Conexiones and the two other byte flags keep their initial values.
			this._idObjCliente = idObjCliente;
			// TryParse never throws and leaves the group id at 0 when idObjTecnico is null, empty
			// or not an integer. For example, "7" gives 7 and "T7" gives 0.
			int.TryParse(idObjTecnico, out this._idObjGrupoTecnico);
			this._codigo = codigo;
			this._descripcion = descripcion;
			this._observacion = observacion;
			this._activo = activo;
			this._fechaActivo = fechaActivo;
            this._direccion = direccion;
			this._provincia = provincia;
			this._pais = pais;
			this._localidad = localidad;
			this._codpostal = codpostal;
            this._idObjAdministrador = idObjAdministrador;
            this._mail = mail;
			this._numContrato = numContrato;
			this._idObjTarifa = idObjTarifa;
			this._idObjPresupuesto = idObjPresupuesto;
			// Inside this constructor the name IdObjeto means the parameter, which hides the
			// property of the same name, so the value is written straight to the field.
			this._IdObjeto = IdObjeto;
            this._idObjGrupoTecnico = this.IdObjGrupoTecnico;
		}
	}
}
