/*
 * Holds a time unit as two strings, a description and an interval, and translates field names and
 * display names for them.
 */
using System;
using Datos;

namespace Entidades
{
    public class UnidadTiempo : Base<Periodicidad>, IGetMappedProp, IDisplayName
    {
        private string _descripcion;
        private string _intervalo;
        public UnidadTiempo()
        {
        }
        public string descripcion
        {
            get { return _descripcion; }
            set { _descripcion = value; }
        }
        public string intervalo
        {
            get { return _intervalo; }
            set { _intervalo = value; }
        }

        #region IGetMappedProp Members

        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            // Trims and removes underscores but does not lowercase. 'intervalo' and 'descripcion'
            // match, while 'Intervalo' returns an empty string.
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case "intervalo": ret = "Intervalo"; break;
                case "descripcion": ret = "Descripcion"; break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Only the trimmed lowercase 'descripcion' becomes 'Descripción'. Other names return as
        /// given, untrimmed.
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
        /// Sets both strings directly; either may be null.
        /// </summary>
        public UnidadTiempo(string descripcion, string intervalo)
        {
            _descripcion = descripcion;
            _intervalo = intervalo;
        }
    }
}
