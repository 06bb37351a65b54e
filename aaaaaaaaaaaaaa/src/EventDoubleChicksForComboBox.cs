using System;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Clase de evento que contiene el elemento ingresado como parámetro a una función.
    /// </summary>
    public class SelectItemComboEventArgs : EventArgs
    {
        /// <summary>
        /// The item is held exactly as given, with no copy and no null check, so Parameter can be
        /// null.
        /// </summary>
        private object _o;
        public SelectItemComboEventArgs(object o)
        {
            this._o = o;
        }
        public object Parameter
        {
            get
            {
                return this._o;
            }
        }
    }


    /// <summary>
    /// Clase de evento que contiene parámetros en la aplicación para los mensajes de la plantilla maestra
    /// </summary>
    public class ActivityChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Fields start as empty strings, but the constructor always overwrites both, so a null
        /// argument comes back as null.
        /// </summary>
        private string _tipo_actividad = "";
        private string _texto_mensaje = "";
        public ActivityChangeEventArgs(string tipo_actividad, string texto_mensaje)
        {
            this._tipo_actividad = tipo_actividad;
            this._texto_mensaje = texto_mensaje;
        }
        public string TipoActividad
        {
            get
            {
                return this._tipo_actividad;
            }
        }
        public string TextoMensaje
        {
            get
            {
                return this._texto_mensaje;
            }
        }
    }

}
