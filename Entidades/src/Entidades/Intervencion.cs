/*
 * Plain data holder: an int Id, a string Codigo, two dates and observations, plus an int and a
 * string exposed as idModo and Modo, all behind get/set properties. GetMappedProp turns short
 * normalized field names into these property names, and DisplayName returns names unchanged.
 */
using System;
using Datos;


namespace Entidades
{
    public class Intervencion : Base<Intervencion>, IGetMappedProp, IDisplayName
    {
        private int _id;
        private string _codigo;
        /// <summary>
        /// These back FechaInicio and FechaFin. Unset, they are DateTime.MinValue, and nothing here
        /// checks that _ff falls after _fi.
        /// </summary>
        private DateTime _fi, _ff;
        private string _ob;
        private int _modo;
        private string _modotexto;

        public Intervencion()
        { }
        /// <summary>
        /// Matching uses the trimmed, underscore-free, lower-cased name. Note the cross-over:
        /// "modo" leads to the int idModo and "modotexto" to the string Modo, so "Modo_Texto"
        /// becomes "modotexto" and returns "Modo". "fi" and "ff" map to FechaInicio and FechaFin,
        /// and unmatched names give "".
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string f = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "codigo":
                    f = "Codigo";
                    break;
                case "id":
                    f = "Id";
                    break;
                case "fi":
                    f = "FechaInicio";
                    break;
                case "ff":
                    f = "FechaFin";
                    break;
                case "ob":
                    f = "Observaciones";
                    break;
                case "modo":
                    f = "idModo";
                    break;
                case "modotexto":
                    f = "Modo";
                    break;
            }
            return f;
        }

        /// <summary>
        /// Echoes the input unchanged.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string f = strPropiedad;
            return f;
        }
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public string Codigo
        {
            get
            {
                return this._codigo;
            }
            set
            {
                this._codigo = value;
            }
        }

        public DateTime FechaInicio
        {
            get
            {
                return this._fi;
            }
            set
            {
                this._fi = value;
            }
        }

        public DateTime FechaFin
        {
            get
            {
                return this._ff;
            }
            set
            {
                this._ff = value;
            }
        }

        public string Observaciones
        {
            get
            {
                return this._ob;
            }
            set
            {
                this._ob = value;
            }
        }

        public int idModo
        {
            get { return _modo; }
            set { _modo = value; }
        }
        public string Modo
        {
            get { return _modotexto; }
            set { _modotexto = value; }
        }
    }

}
