/*
 * Holds one document record: a description, its bytes, a category id, the id and type of the
 * record it is linked to, a file name and a URL. NombreMostrarDocumento picks the text to show,
 * preferring the file name and falling back to the URL. GetMappedProp maps normalised field names
 * to property names, and DisplayName maps a few exact keys to labels. ToString gives the
 * description.
 */
using System;
using Datos;

namespace Entidades
{
	public class DocumentoGlobal : Base<Entidades.DocumentoGlobal>, IGetMappedProp, IDisplayName
	{		
		private int _idObjeto;
		private string _descripcion = "";		
		/// <summary>
		/// This is the only field with no initial value, so ArchivoFisico is null until set, while
		/// every string field starts empty.
		/// </summary>
		private byte[] _archivofisico;		
		private string _idObjCategoriaDocumento = "";
		private string _idobjvinculado = "";
		private int _idObjTipoDocumentoVinculado;
		private string _nombrefichero = "";
		private string _url = "";
		public DocumentoGlobal()
		{
		
		}
		public override string ToString()
		{
			return this._descripcion;
		}
		#region Miembros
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
		public byte[] ArchivoFisico
		{
			get { return this._archivofisico;}
			set { this._archivofisico = value;}		
		}
		public string IdObjCategoriaDocumento
		{
			get { return this._idObjCategoriaDocumento;}
			set { this._idObjCategoriaDocumento = value;}		
		}
		public string idObjVinculado
		{
			get { return this._idobjvinculado;}
			set { this._idobjvinculado = value;}		
		}
		public int idObjTipoDocumentoVinculado
		{
			get { return this._idObjTipoDocumentoVinculado;}
			set { this._idObjTipoDocumentoVinculado = value;}		
		}		
		public string NombreFichero
		{
			get { return this._nombrefichero; }
			set { this._nombrefichero = value; }
		}
		public string Url
		{
			get { return this._url; }
			set { this._url = value; }
		}
		public string NombreMostrarDocumento
		{
			get {
				// A null or empty file name falls back to the URL. For example, NombreFichero ""
				// and Url "x" give "x", and with both empty the result is "".
				if (!String.IsNullOrEmpty(this._nombrefichero))
					return this._nombrefichero;
				else
					return this._url;
			}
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
				case "archivofisico":
					retorno = "ArchivoFisico";
					break;
				case "idobjcategoriadocumento":
					retorno = "IdObjCategoriaDocumento";
					break;
				case "idobjvinculado":
					retorno = "idObjVinculado";
					break;
				case "idobjtipodocumentovinculado":
					retorno = "idObjTipoDocumentoVinculado";
					break;
				case "descripcion":
					retorno = "Descripcion";
					break;
				case "nombrefichero":
					retorno = "NombreFichero";
					break;
				case "url":
					retorno = "Url";
					break;
				// This maps to a property that has a getter and no setter.
				case "nombremostrardocumento":
					retorno = "NombreMostrarDocumento";
					break;
			}
			return retorno;
		}

		#endregion
		#region Miembros de IDisplayName
		string IDisplayName.DisplayName(string strPropiedad)
		{
			string retorno = strPropiedad;
			// Keys are only trimmed and then matched case-sensitively, so "Descripcion" with a
			// capital D is returned unchanged.
			switch (strPropiedad.Trim())
			{
				case "descripcion":
					retorno = "Descripción";
					break;
				case "archivofisico":
					retorno = "ArchivoFisico";
					break;
				case "idobjcategoriadocumento":
					retorno = "idObjCategoriaDocumento";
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
		/// <param name="IdObjeto"></param>
		/// <param name="pDescripcion"></param>
		public DocumentoGlobal(string IdObjeto, string pDescripcion)
		{
			// Only the description is stored, and every other field keeps its initial value.
			_descripcion = pDescripcion;

		}
	}
}
