/*
 * Describes a planned intervention for a technician at a centro. It holds priority, expected,
 * start and end dates, a mode string, observations, action text, five counters, and lists of
 * incidents, technician expenses and actions. GetMappedProp turns raw column names into property
 * names for every scalar property plus ListaAcciones. The Centro object and the Incidencias and
 * GastosTecnico lists are assigned directly. For two names, DisplayName maps PascalCase to
 * lowercase, 'FechaPrevista' to 'fechaprevista' and 'Prioridad' to 'prioridad'.
 */
using System;
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Entidades
{
    public class IntervencionPlanificadaTecnico : Base<IntervencionPlanificadaTecnico>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// Key of the centro; Centro below holds the object. The two are set independently except
        /// in the parameterized constructor, which takes both.
        /// </summary>
        private int _idObjCentro;
        private string _codigo;
        private int _prioridad;
        private DateTime _fechaPrevista;

        private Centro _centro;
        private int _IdObjeto;
        /// <summary>
        /// Actions are held twice: Acciones as one string and ListaAcciones as a list of untyped
        /// objects. Neither is derived from the other.
        /// </summary>
        private string _acciones;
        /// <summary>
        /// The counters are plain ints filled by assignment. The class does not compute them from
        /// Incidencias or any other list, so they hold whatever was loaded.
        /// </summary>
        private int _cantincidencias;
        private int _cantrevisiones;
        private int _cantincidenciasintervencion;
        private int _cantrevisionesintervencion;
        private int _cantvisitas;

        /// <summary>
        /// These three lists start null, and neither constructor allocates them.
        /// </summary>
        private List<Incidencia> _incidencias;
        private List<GastoIntervencionTecnico> _gastostecnico;
        private List<object> _listaacciones;

        private DateTime _fechainicio;
        private DateTime _fechafin;
        private string _modo;

        private string _observaciones;
        public IntervencionPlanificadaTecnico()
        {
        }


        public int IdObjCentro
        {
            get
            {
                return _idObjCentro;
            }
            set
            {
                _idObjCentro = value;
            }
        }

        public string Codigo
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

        public int Prioridad
        {
            get
            {
                return _prioridad;
            }
            set
            {
                _prioridad = value;
            }
        }

        public DateTime FechaPrevista
        {
            get { return _fechaPrevista; }
            set { _fechaPrevista = value; }
        }

        public Centro Centro
        {
            get
            {
                return _centro;
            }
            set
            {
                _centro = value;
            }
        }

        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }

        public string Acciones
        {
            get { return _acciones; }
            set { _acciones = value; }
        }

        public int CantIncidencias
        {
            get { return _cantincidencias; }
            set { _cantincidencias = value; }
        }

        public int CantRevisiones
        {
            get { return _cantrevisiones; }
            set { _cantrevisiones = value; }
        }

        public int CantIncidenciasIntervencion
        {
            get { return _cantincidenciasintervencion; }
            set { _cantincidenciasintervencion = value; }
        }

        public int CantRevisionesIntervencion
        {
            get { return _cantrevisionesintervencion; }
            set { _cantrevisionesintervencion = value; }
        }

        public int CantVisitas
        {
            get { return _cantvisitas; }
            set { _cantvisitas = value; }
        }

        public List<Incidencia> Incidencias
        {
            get { return _incidencias; }
            set { _incidencias = value; }
        }

        public List<GastoIntervencionTecnico> GastosTecnico
        {
            get { return _gastostecnico; }
            set { _gastostecnico = value; }
        }

        public List<object> ListaAcciones
        {
            get { return _listaacciones; }
            set { _listaacciones = value; }
        }
        public DateTime FechaInicio
        {
            get { return _fechainicio; }
            set { _fechainicio = value; }
        }
        public DateTime FechaFin
        {
            get { return _fechafin; }
            set { _fechafin = value; }
        }
        public string Modo
        {
            get { return _modo; }
            set { _modo = value; }
        }
        public string Observaciones
        {
            get { return _observaciones; }
            set { _observaciones = value; }
        }
        #region IGetMappedProp Members

        /// <summary>
        /// Normalizes by trimming, removing underscores and lowercasing. For example,
        /// 'CANT_INCIDENCIAS_INTERVENCION' becomes 'cantincidenciasintervencion' and maps to
        /// CantIncidenciasIntervencion, not CantIncidencias, because the switch compares whole
        /// strings. Centro, Incidencias and GastosTecnico have no case, so they return an empty
        /// string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "fechaprevista":
                    ret = "FechaPrevista";
                    break;
                case "codigo":
                    ret = "Codigo";
                    break;
                case "prioridad":
                    ret = "Prioridad";
                    break;
                case "acciones":
                    ret = "Acciones";
                    break;
                // 'listaacciones' and 'acciones' are separate keys. A column named 'acciones'
                // fills the string property, while 'lista_acciones' fills the list.
                case "listaacciones":
                    ret = "ListaAcciones";
                    break;
                case "idobjcentro":
                    ret = "IdObjCentro";
                    break;
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
                case "cantincidencias":
                    ret = "CantIncidencias";
                    break;
                case "cantrevisiones":
                    ret = "CantRevisiones";
                    break;
                case "cantincidenciasintervencion":
                    ret = "CantIncidenciasIntervencion";
                    break;
                case "cantrevisionesintervencion":
                    ret = "CantRevisionesIntervencion";
                    break;
                case "cantvisitas":
                    ret = "CantVisitas";
                    break;
                case "fechainicio":
                    ret = "FechaInicio";
                    break;
                case "fechafin":
                    ret = "FechaFin";
                    break;
                case "modo":
                    ret = "Modo";
                    break;
                case "observaciones":
                    ret = "Observaciones";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Matches the trimmed name case-sensitively: 'FechaPrevista' gives 'fechaprevista' and
        /// 'Prioridad' gives 'prioridad'. Anything else, including 'fechaprevista' itself, returns
        /// unchanged and untrimmed.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret = strPropiedad;

            switch (strPropiedad.Trim())
            {
                case "FechaPrevista":
                    ret = "fechaprevista";
                    break;
                case "Prioridad":
                    ret = "prioridad";
                    break;
            }
            return ret;
        }

        #endregion
        /// <summary>
        /// Sets priority, expected date, both ids and the Centro. Codigo, Acciones, Modo,
        /// Observaciones and the lists stay null, the counters stay 0, and FechaInicio and FechaFin
        /// stay DateTime.MinValue.
        /// </summary>
        public IntervencionPlanificadaTecnico(int prioridad, DateTime fechaPrevista, int IdObjCentro, int IdObjeto,
            Centro Centro)
        {
            _prioridad = prioridad;
            _fechaPrevista = fechaPrevista;
            _idObjCentro = IdObjCentro;
            _IdObjeto = IdObjeto;
            _centro = Centro;

        }


    }
}
