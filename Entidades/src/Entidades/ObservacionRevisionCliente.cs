/*
 * Records one customer observation on a revision. It holds its own id, the revision id, a date
 * kept as text, a description, and a time unit given both as an id and as a UnidadTiempo object.
 * GetMappedProp covers the id, date, description and revision id; the time-unit members are
 * reached only through their properties.
 */
using System;
using Datos;
using Entidades;

namespace Entidades
{
    public class ObservacionRevisionCliente : Base<ObservacionRevisionCliente>, IGetMappedProp,IDisplayName
    {
        private int _IdObjeto;
        private int _idObjRevision;
        /// <summary>
        /// The date is stored as a string, so no parsing or validation happens here, and its format
        /// is whatever the caller supplies.
        /// </summary>
        private string _fecha;
        private string _descripcion;
        /// <summary>
        /// The time-unit key and object are independent fields. Setting one neither loads nor
        /// changes the other.
        /// </summary>
        private int _idObjUnidadTiempo;

        private UnidadTiempo _UnidadTiempo;
        
        public ObservacionRevisionCliente()
        {
        }

        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }
        public int IdObjRevision
        {
            get
            {
                return _idObjRevision;
            }
            set
            {
                _idObjRevision = value;
            }
        }
        public string Fecha
        {
            get
            {
                return _fecha;
            }
            set
            {
                _fecha = value;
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
        /// Trims, strips underscores and lowercases, so 'ID_OBJ_REVISION' maps to IdObjRevision.
        /// 'id_obj_unidad_tiempo' has no case and returns an empty string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "fecha":
                    ret = "Fecha";
                    break;
                case "descripcion":
                    ret = "Descripcion";
                    break;
                case "idobjrevision":
                    ret = "IdObjRevision";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Only the exact trimmed, lowercase 'descripcion' becomes the accented label
        /// 'Descripción'. 'Descripcion' and every other name is returned as given.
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

        public int idObjUnidadTiempo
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
        /// Fills date, description, revision id and own id. The time-unit id stays 0 and
        /// UnidadTiempo stays null.
        /// </summary>
        public ObservacionRevisionCliente(string Fecha, string descripcion,int IdObjRevision, int IdObjeto)
        {
            _fecha = Fecha;
            _descripcion=descripcion;
            _idObjRevision=IdObjRevision;
            _IdObjeto = IdObjeto;
        }
    }
}
