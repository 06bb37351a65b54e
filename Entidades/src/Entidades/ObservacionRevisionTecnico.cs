/*
 * Records a technician's observation on a revision. It holds ids for the observation, revision,
 * technician and equipment, a date held as text, a description and the technician's name.
 * Description and technician name start as empty strings, while the date starts null.
 * GetMappedProp covers every property except Tecnico, which is set only through its property, and
 * DisplayName relabels a single key.
 */
using System;
using Datos;
using Entidades;

namespace Entidades
{
    public class ObservacionRevisionTecnico : Base<ObservacionRevisionTecnico>, IGetMappedProp,IDisplayName
    {
        private int _IdObjeto;
        private int _idObjRevision;
        /// <summary>
        /// The technician is held as an id here and as a name in Tecnico. The class keeps no link
        /// between them, so each must be set on its own.
        /// </summary>
        private int _idobjtecnico;
        /// <summary>
        /// The date is held as a string with no parsing or validation.
        /// </summary>
        private string _fecha;
        private int _idobjequipamiento;
        private string _descripcion = "";
        private string _tecnico = "";
        public ObservacionRevisionTecnico()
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
        public int IdObjTecnico
        {
            get
            {
                return _idobjtecnico;
            }
            set
            {
                _idobjtecnico = value;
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
        public string Tecnico
        {
            get
            {
                return _tecnico;
            }
            set
            {
                _tecnico = value;
            }
        }
        public int IdObjEquipamiento
        {
            get
            {
                return _idobjequipamiento;
            }
            set
            {
                _idobjequipamiento = value;
            }
        }

        #region IGetMappedProp Members

        /// <summary>
        /// Normalizes the name by trimming, removing underscores and lowercasing, so
        /// 'Id_Obj_Equipamiento' becomes 'idobjequipamiento' and maps to IdObjEquipamiento.
        /// 'tecnico' has no case, so it returns an empty string, as does any unknown name.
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
                case "idobjtecnico":
                    ret = "IdObjTecnico";
                    break;
                case "idobjequipamiento":
                    ret = "IdObjEquipamiento";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Case-sensitive on the trimmed name: lowercase 'descripcion' returns 'Descripción'. Every
        /// other input, including 'Descripcion', comes back unchanged with its spaces.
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
        /// <summary>
        /// Parameter order is date, description, revision id, technician id, own id.
        /// IdObjEquipamiento stays 0 and Tecnico stays an empty string.
        /// </summary>
        public ObservacionRevisionTecnico(string Fecha, string descripcion,int IdObjRevision,int IdObjTecnico, int IdObjeto)
        {
            _fecha = Fecha;
            _idobjtecnico = IdObjTecnico;
            _descripcion=descripcion;
            _idObjRevision=IdObjRevision;
            _IdObjeto = IdObjeto;
        }
    }
}
