using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Business access to lock types; lookups go through the base class with no extra filling of
    /// related data.
    /// </summary>
    public class TipoBloqueoNE : BaseNegocio.BaseNE<TipoBloqueo>
    {
        #region Constructors methods
        public TipoBloqueoNE()
            : base()
        {
            // Iniciar runs after the base constructor so the entity is set up before any lookup.
            Iniciar();
        }
        #endregion

        #region Methods necesarios
        /// <summary>
        /// Recupera una entidad por el ID
        /// </summary>
        /// <param name="strID">ID de registro</param>
        /// <returns>Entidad</returns>
        public TipoBloqueo GetById(string strID)
        {
            TipoBloqueo oTipoBloqueo = GetByID(strID);

            return oTipoBloqueo;
        }

        /// <summary>
        /// Recupera todos los registros de la entidad
        /// </summary>
        /// <returns>Lista de entidad</returns>
        public List<TipoBloqueo> GetAll()
        {
            // Empty filter, empty order and zero are passed to fetch every record.
            List<TipoBloqueo> lstTipoBloqueo = GetAll("", "" , 0);

            return lstTipoBloqueo;
        }
        #endregion
    }
}
