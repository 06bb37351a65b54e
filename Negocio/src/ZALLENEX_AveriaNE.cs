/*
 * Checks whether a ZALLENEX_Averia is linked to an aviso by scanning the DataTable cached in the
 * constructor.
 */
using BaseNegocio;
using System;
using System.Data;
using System.Linq;
using Entidades;

namespace Negocio
{
    public class ZALLENEX_AveriaNE : BaseNE<ZALLENEX_Averia>
    {
        DataTable dtSBNAVeria;
        public ZALLENEX_AveriaNE()
            : base()
        {
            this.Iniciar();
            dtSBNAVeria = this.GetDataTable();
        }

        /// <summary>
        /// Comprobar si existe una averia vinculada a aviso
        /// </summary>
        /// <param name="idAViso"></param>
        /// <returns></returns>
        public bool ExisteAveriaVinculadaAviso(Int32 idAViso)
        {
            try
            {
                // Any stops at the first row whose IdObjAviso equals idAViso. A DBNull IdObjAviso
                // met before a match throws in Field<Int32>, and the catch then returns false.
                var averiasAviso = from av in dtSBNAVeria.AsEnumerable()
                                   where (av.Field<Int32>("IdObjAviso").Equals(idAViso))
                                   select av;

                return averiasAviso.Any();
            }
            catch (Exception exc)
            {
                return false;
            }
        }
    }
}
