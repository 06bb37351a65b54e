/*
 * Serializable holder pairing a saved flag with a DataSet. Assigning the DataSet switches it to
 * binary remoting format and turns off constraint enforcement.
 */
using System;
using System.Data;


namespace Datos
{
	[Serializable]
    public class ArchivoCambios
	{
        private bool _guardado = false;
        public bool Guardado
        {
            get { return _guardado; }
            set { _guardado = value; }
        }

        private DataSet _ds;
        public DataSet Ds
        {
            get { return _ds; }
            set
            {
                // These settings are applied to the assigned DataSet object itself, so they stay
                // on it; assigning null only clears the field.
                _ds = value;
                if (_ds != null)
                {
                    _ds.RemotingFormat = SerializationFormat.Binary;
                    _ds.EnforceConstraints = false;
                }
            }
        }


        private byte[] _ds_bytes;
        public byte[] DS_bytes
        {
            get
            {
                return _ds_bytes;
            }
            set
            {
                _ds_bytes = value;
            }
        }


	}
}
