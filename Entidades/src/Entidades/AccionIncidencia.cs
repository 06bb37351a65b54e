/*
 * Plain data holder: six private fields (three int ids, a double HorasTotales and two strings),
 * each behind a get/set property. GetMappedProp turns loosely written field names into these
 * property names, and DisplayName returns captions unchanged.
 */
using System;
using Datos;

namespace Entidades
{
    public class AccionIncidencia : Base<AccionIncidencia>, IGetMappedProp, IDisplayName
    {
        private int _idobjeto;
        private int _idobjinformeasistencia;
        private int _idaccion;
        private double _horastotales;
        private string _descripcionaccion = "";
        /// <summary>
        /// Backs Observaciones. Like _descripcionaccion it starts as an empty string, so on a new
        /// object both texts read as "" rather than null.
        /// </summary>
        private string _ob = "";





        public AccionIncidencia()
        { }
        /// <summary>
        /// Trims, strips underscores and lower-cases the name before matching, so " Horas_Totales"
        /// becomes "horastotales" and yields "HorasTotales". Unmatched names give "", and a null
        /// name throws NullReferenceException at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string f = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    f = "IdObjeto";
                    break;
                case "idobjinformeasistencia":
                    f = "IdObjInformeAsistencia";
                    break;
                case "idaccion":
                    f = "IdAccion";
                    break;
                case "horastotales":
                    f = "HorasTotales";
                    break;
                case "descripcionaccion":
                    f = "DescripcionAccion";
                    break;
                case "observaciones":
                    f = "Observaciones";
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

        public int IdObjInformeAsistencia
        {
            get { return _idobjinformeasistencia; }
            set { _idobjinformeasistencia = value; }
        }
        public int IdAccion
        {
            get { return _idaccion; }
            set { _idaccion = value; }
        }
        public double HorasTotales
        {
            get { return _horastotales; }
            set { _horastotales = value; }
        }

        public string DescripcionAccion
        {
            get { return _descripcionaccion; }
            set { _descripcionaccion = value; }
        }
        public string Observaciones
        {
            get { return _ob; }
            set { _ob = value; }
        }

    }
}
