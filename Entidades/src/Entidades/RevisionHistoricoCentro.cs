/*
 * Represents one revision in a centro's history. It holds a code, an expected date, a closed flag,
 * and the centro and periodicity, each as both an id and an object. GetMappedProp maps the code,
 * date and three ids from raw names. Cerrado and the two objects are set only through their
 * properties or the constructor. DisplayName adds accents to a few lowercase keys.
 */
using System;
using Datos;
using Entidades;

namespace Entidades
{
    public class RevisionHistoricoCentro : Base<RevisionHistoricoCentro>, IGetMappedProp, IDisplayName
    {
        private int _idObjCentro;
        private int _IdObjPeriodicidad;
        /// <summary>
        /// GetMappedProp has no 'cerrado' case, so mapping by field name never fills this flag. It
        /// stays false unless set directly or by the constructor.
        /// </summary>
        private bool _cerrado;
        /// <summary>
        /// Starts as an empty string. The parameterized constructor does not set it, so it stays ""
        /// there too.
        /// </summary>
        private string _codigo = "";
        private DateTime _fechaPrevista;

        /// <summary>
        /// Object and id fields are independent. Changing IdObjCentro later does not replace
        /// Centro, and changing IdObjPeriodicidad does not replace Periodicidad.
        /// </summary>
        private Centro _centro;
        private Periodicidad _periodicidad;
        private int _IdObjeto;
        
        public RevisionHistoricoCentro()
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

        public int IdObjPeriodicidad
        {
            get
            {
                return _IdObjPeriodicidad;
            }
            set
            {
                _IdObjPeriodicidad = value;
            }
        }

        public bool Cerrado
        {
            get
            {
                return _cerrado;
            }
            set
            {
                _cerrado = value;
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
        public Periodicidad Periodicidad
        {
            get { return _periodicidad; }
            set { _periodicidad = value; }
        }
        public int IdObjeto
        {
            get { return _IdObjeto; }
            set { _IdObjeto = value; }
        }
        #region IGetMappedProp Members

        /// <summary>
        /// Trims, removes underscores and lowercases, so 'Fecha_Prevista' maps to FechaPrevista and
        /// 'ID_OBJ_PERIODICIDAD' to IdObjPeriodicidad. 'cerrado', 'centro' and 'periodicidad' fall
        /// through and return an empty string.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string ret = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "codigo":
                    ret = "Codigo";
                    break;
                case "fechaprevista":
                    ret = "FechaPrevista";
                    break;
                case "idobjperiodicidad":
                    ret = "IdObjPeriodicidad";
                    break;
                case "idobjcentro":
                    ret = "IdObjCentro";
                    break;
                case "idobjeto":
                    ret = "IdObjeto";
                    break;
            }
            return ret;
        }

        #endregion

        #region IDisplayName Members

        /// <summary>
        /// Switches on the trimmed name with case-sensitive keys, so ' codigo ' gives 'Código' but
        /// 'Codigo' with a capital falls to the default. The default returns the original input,
        /// untrimmed.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string ret;

            switch (strPropiedad.Trim())
            {
                case "descripcion":
                    ret = "Descripción";
                    break;
                case "observacion":
                    ret = "Observación";
                    break;
                case "codigo":
                    ret = "Código";
                    break;
                default:
                    ret = strPropiedad;
                    break;

            }
            return ret;
        }

        #endregion
        /// <summary>
        /// Takes the flag, date, three ids and both objects; only Codigo is left at its
        /// empty-string default.
        /// </summary>
        public RevisionHistoricoCentro(bool Cerrado, DateTime fechaPrevista, int IdObjCentro,  int IdObjPeriodicidad, int IdObjeto, 
            Centro Centro, Periodicidad Periodicidad)
        {
           _cerrado =Cerrado;
         _fechaPrevista=fechaPrevista;
         _idObjCentro=IdObjCentro;
         _IdObjPeriodicidad=IdObjPeriodicidad;
            _IdObjeto = IdObjeto;
         _centro=Centro;
         _periodicidad=Periodicidad;

        }
    }

}
