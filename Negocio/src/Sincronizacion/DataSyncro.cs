/*
 * Holds a change-log id and two lists of DataSets behind plain get/set properties; both lists stay
 * null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Sincronizacion
{
    /// <summary>
    /// Marks all three fields for runtime serialization.
    /// </summary>
    [Serializable]
	public class DataSyncro
	{
		private int _idLogCambios;
		private List<DataSet> _dscambios;
		private List<DataSet> _dsultimoscambioscliente;

		public int IdLogCambios
		{
			get { return _idLogCambios; }
			set { _idLogCambios = value; }
		}

		public List<DataSet> DSCambios
		{
			get { return _dscambios; }
			set { _dscambios = value; }
		}

		public List<DataSet> DSUltimosCambiosCliente
		{
			get { return _dsultimoscambioscliente; }
			set { _dsultimoscambioscliente = value; }
		}
	}
}
