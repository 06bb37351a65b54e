/*
 * Loads TipoRevision records through the inherited GetByID and GetAll, then fills each record's
 * Periodicidad and TipoEquipamiento by looking up its stored ids in two helper business objects
 * owned by the instance. Both public methods resolve these references the same way, with one
 * lookup per reference per record.
 */
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    internal class TipoRevisionNE : BaseNegocio.BaseNE<TipoRevision>
    {
        #region Construct
        /// <summary>
        /// Field initializers run before the constructor body, so both lookup objects exist by the
        /// time Iniciar is called.
        /// </summary>
        private PeriodicidadNE oPeriodicidadNE = new PeriodicidadNE();
        private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        public TipoRevisionNE()
            : base()
        {
            Iniciar();
        }
        #endregion

        #region Methods necesarios
        /// <summary>
        /// Recupera una entidad por el ID
        /// </summary>
        /// <param name="strID">ID de registro</param>
        /// <returns>Entidad</returns>
        public TipoRevision GetById(string strID)
        {
            TipoRevision oTipoRevision = GetByID(strID);
            // Ids are converted with ToString because both lookups take string keys.
            oTipoRevision.Periodicidad = oPeriodicidadNE.GetByID(oTipoRevision.idObjPeriodicidad.ToString());
            oTipoRevision.TipoEquipamiento = oTipoEquipamientoNE.GetByID(oTipoRevision.IdObjTipoEquipamiento.ToString(), true);
            return oTipoRevision;
        }

        /// <summary>
        /// Recupera todos los registros de la entidad
        /// </summary>
        /// <returns>Lista de entidad</returns>
        public List<TipoRevision> GetAll()
        {
            List<TipoRevision> lstTipoRevision = GetAll("", "", 0);
            // Each record costs two extra lookups, so a list of 10 records makes 20 more calls.
            foreach(TipoRevision oTipoRevision in lstTipoRevision)
            {
                oTipoRevision.Periodicidad = oPeriodicidadNE.GetByID(oTipoRevision.idObjPeriodicidad.ToString());
                oTipoRevision.TipoEquipamiento = oTipoEquipamientoNE.GetByID(oTipoRevision.IdObjTipoEquipamiento.ToString(), true);
            }

            return lstTipoRevision;
        }
        #endregion
    }
}
