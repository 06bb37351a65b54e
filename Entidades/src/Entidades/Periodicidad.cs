/*
 * Defines a recurrence period: a numeric period, a description, and a time unit given both as an
 * id and as a UnidadTiempo object. ToString returns the description, so anything that shows
 * objects through ToString displays that text. GetMappedProp maps every scalar property from raw
 * field names, and DisplayName relabels the description.
 */
using System;
using Datos;

namespace Entidades
{
    public class Periodicidad : Base<Periodicidad>, IGetMappedProp, IDisplayName
    {
        private int _IdObjeto;
        private int _periodo;
        private int _idObjUnidadTiempo;

        /// <summary>
        /// Holds the time-unit object, separate from IdObjUnidadTiempo. Both constructors leave it
        /// null.
        /// </summary>
        private UnidadTiempo _UnidadTiempo;
        /// <summary>
        /// Starts empty, so ToString on a default instance returns "" rather than null. The
        /// four-argument constructor can still set it to null.
        /// </summary>
        private string _descripcion = "";
        public Periodicidad()
        {
        }
        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }
        /// <summary>
        /// Returns only the description, without combining it with Periodo or the time unit.
        /// </summary>
        public override string ToString()
        {
            return _descripcion;
        }
        public int Periodo
        {
            get
            {
                return _periodo;
            }
            set
            {
                _periodo = value;
            }
        }
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }
        #region IGetMappedProp Members

        /// <summary>
        /// Trims, drops underscores and lowercases, so 'ID_OBJ_UNIDAD_TIEMPO' maps to
        /// IdObjUnidadTiempo. 'unidadtiempo' and any unknown name return an empty string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "periodo":
                    ret = "Periodo";
                    break;
                case "descripcion":
                    ret = "Descripcion";
                    break;
                case "idobjunidadtiempo":
                    ret = "IdObjUnidadTiempo";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Only the trimmed lowercase 'descripcion' is relabelled 'Descripción'. Other names,
        /// including 'Descripcion', come back unchanged.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            string prop = strPropiedad.Trim();
            if (prop == "descripcion")
            {
                ret = "Descripción";
            }
            else
            {
                ret = strPropiedad;
            }
            return ret;
        }

        #endregion

        public int IdObjUnidadTiempo
        {
            get { return _idObjUnidadTiempo; }
            set { _idObjUnidadTiempo = value; }
        }

        public UnidadTiempo UnidadTiempo
        {
            get { return _UnidadTiempo; }
            set { _UnidadTiempo = value; }
        }

        /// <summary>
        /// Sets all four scalar fields; UnidadTiempo stays null.
        /// </summary>
        public Periodicidad(int periodo, string descripcion, int idObjUnidadTiempo, int IdObjeto)
        {
            _periodo = periodo;
            _descripcion = descripcion;
            _idObjUnidadTiempo = idObjUnidadTiempo;
            _IdObjeto = IdObjeto;
        }

    }
}
