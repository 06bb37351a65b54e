/*
 * Contracts for data objects: an object-valued ID with property lookup by name, field-to-property
 * name mapping, display names, and loading a list of objects from a filter string.
 */
using System;
using System.Collections.Generic;

namespace Datos
{
	public interface IBase
	{
		Object ID
		{
			get;
			set;
		}

		Object GetPropertyValue(string pPropiedad);
	}

	public interface IGetMappedProp
	{
		string GetMappedProp(string pFieldName);
	}

	public interface IDisplayName
	{
		string DisplayName(string pPropName);
	}

	public interface GetMappedField
	{
		string GetMappedField(string pPropName);
	}

	public interface IGetAll
	{
		List<object> GetAll(string strFiltros, Boolean bolCargarEstructura = true, string pPropiedades = "", string pstrOrderBy = "", int pintTop = 0);
	}
}
