/*
 * Plain data holder: an int IdObjeto, a double Importe, a DateTime Fecha, a string Observaciones
 * and three int ids, each behind a get/set property. GetMappedProp turns normalized field names
 * into these property names, and DisplayName returns names unchanged.
 */
using System;
using Datos;
using System.ComponentModel;


namespace Entidades
{
    public class GastoIntervencionTecnico : Base<GastoIntervencionTecnico>, IGetMappedProp, IDisplayName
    {
        private int _idobjeto;
        private Double _importe;
        /// <summary>
        /// Fecha has no initializer, so an unset value is DateTime.MinValue; _ob likewise starts
        /// null.
        /// </summary>
        private DateTime _fecha;
        private string _ob;
        private int _idintervencion;
        private int _idtecnico;
        private int _idtipogasto;


        public GastoIntervencionTecnico()
        { }
        /// <summary>
        /// Keys are trimmed, underscore-free, lower-case names, and Observaciones is reached by
        /// "ob", not "observaciones" (which returns ""). For example "ID_TIPO_GASTO" becomes
        /// "idtipogasto" and yields "IdTipoGasto". Unmatched names give "", and null throws at
        /// Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string f = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    f = "IdObjeto";
                    break;
                case "importe":
                    f = "Importe";
                    break;
                case "fecha":
                    f = "Fecha";
                    break;
                case "ob":
                    f = "Observaciones";
                    break;
                case "idintervencion":
                    f = "IdIntervencion";
                    break;
                case "idtecnico":
                    f = "IdTecnico";
                    break;
                case "idtipogasto":
                    f = "IdTipoGasto";
                    break;
            }
            return f;
        }

        /// <summary>
        /// Echoes the input, so each caption is the name it was given.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string f = strPropiedad;
            return f;
        }



        public int IdObjeto
        {
            get { return _idobjeto; }
            set { _idobjeto = value; }
        }
        public Double Importe
        {
            get { return _importe; }
            set { _importe = value; }
        }
        public DateTime Fecha
        {
            get { return _fecha; }
            set { _fecha = value; }
        }
        public string Observaciones
        {
            get { return _ob; }
            set { _ob = value; }
        }
        public int IdIntervencion
        {
            get { return _idintervencion; }
            set { _idintervencion = value; }
        }
        public int IdTecnico
        {
            get { return _idtecnico; }
            set { _idtecnico = value; }
        }
        public int IdTipoGasto
        {
            get { return _idtipogasto; }
            set { _idtipogasto = value; }
        }

    }

}
