/*
 * Describes a revision type tied to an equipment type, a periodicity and a product, with a code,
 * an observation and a description. It implements neither IGetMappedProp nor IDisplayName, so it
 * provides no field-name translation of its own. The equipment-type id is an int, while the
 * periodicity and product ids are strings.
 */
using System;
using Datos;

namespace Entidades
{
    /// <summary>
    /// Marks the type for runtime serialization, which copies every field, including the
    /// TipoEquipamiento and Periodicidad references when set.
    /// </summary>
    [Serializable()]
    public class TipoRevision: Base<TipoRevision>
    {
        private int _IdObjTipoEquipamiento;
        private TipoEquipamiento _tipoEquipamiento;
        /// <summary>
        /// Stored as a string, while Periodicidad holds the object. The two are assigned
        /// separately, and nothing converts one into the other.
        /// </summary>
        private string _idObjPeriodicidad;
        private Periodicidad _periodicidad;

        private string _codigo;
        private string _observacion;
        private string _descripcion;
        private string _idObjProducto;

        public TipoRevision()
        {

        }
        public int IdObjTipoEquipamiento
        {
            get
            {
                return _IdObjTipoEquipamiento;
            }
            set
            {
                _IdObjTipoEquipamiento = value;
            }
        }
        public TipoEquipamiento TipoEquipamiento
        {
            get
            {
                return _tipoEquipamiento;
            }
            set
            {
                _tipoEquipamiento = value;
            }
        }
        
        public string idObjPeriodicidad
        {
            get
            {
                return _idObjPeriodicidad;
            }
            set
            {
                _idObjPeriodicidad = value;
            }
        }
        public Periodicidad Periodicidad
        {
            get
            {
                return _periodicidad;
            }
            set
            {
                _periodicidad = value;
            }
        }

        public string codigo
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
        public string observacion
        {
            get
            {
                return _observacion;
            }
            set
            {
                _observacion = value;
            }
        }
         public string descripcion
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
         public string idObjProducto
        {
            get
            {
                return _idObjProducto;
            }
            set
            {
                _idObjProducto = value;
            }
        }


         /// <summary>
         /// Parameters map one-to-one onto the id and text fields. TipoEquipamiento and
         /// Periodicidad stay null, and a null text argument leaves that property null.
         /// </summary>
         public TipoRevision(int IdObjTipoEquipamiento, string idObjPeriodicidad,
             string codigo, string observacion, string descripcion, string idObjProducto)
        {
           _IdObjTipoEquipamiento=IdObjTipoEquipamiento;
             _idObjPeriodicidad=idObjPeriodicidad;
           _codigo=codigo;
           _observacion=observacion;
           _descripcion=descripcion;
           _idObjProducto=idObjProducto;
        }
    }
}
