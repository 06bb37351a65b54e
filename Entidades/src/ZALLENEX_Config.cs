using Datos;
using System;
namespace Entidades;

/// <summary>
/// Configuration entity that holds only an identifier. The Base type argument is ZALLENEX_Config.
/// </summary>
public class ZALLENEX_Config: Base<ZALLENEX_Config>, IGetMappedProp, IDisplayName
{
    #region Campos de la clase
    private int _idObjeto;
    #endregion Campos de la clase
    #region Constructores de la clase
    public ZALLENEX_Config()
		: base()
    {
    }
    #endregion Constructores de la clase

    #region Zona de campos públicos de la clase Entidades.ZALLENEX_Config
    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }
    }    



	/// <summary>
	/// Devuelve un string con el nombre "mapeado" de la propiedad indicada por parámetro.
	/// </summary>
	/// <remarks>
	/// Por ejemplo:
	///			Ventas.Factura.Numero -> Numero en tabla ventas.Factura.
	///		o Entidades.Persona.Nombre -> Nombre en tabla Entidades.Persona.
 	/// 	o Entidades.PersonaEmpleado.Nombre -> Nombre en tabla Entidades.Persona.
 	/// </remarks>
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string mappedField = "";
		// Only idobjeto, in any casing or with underscores, maps. Every other column gives "".
		string propiedad = pFieldName.Trim().Replace("_","").ToLower();
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		return mappedField;
	}

	/// <summary>
	/// Returns the property name unchanged.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
    #endregion Zona de campos públicos de la clase Entidades.ZALLENEX_Config

} // fin de la clase Entidades.ZALLENEX_Config 
