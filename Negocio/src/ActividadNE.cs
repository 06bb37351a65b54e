using System.Data;
using System.Linq;

namespace Negocio
{
    /// <summary>The technician's activity records (table ActividadTecnico).</summary>
    public class ActividadNE
    {
        /// <summary>The IdObjeto of the activity row with that id, 0 when there is none.</summary>
        public int GetIdObjetoByIdObjeto(Android.App.Activity pActivity, int pIdObjeto)
        {
            DataTable dt = GestorArchivos.ArchivoDat.Ds?.Tables["ActividadTecnico"];
            return dt?.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.Field<int?>("IdObjeto") == pIdObjeto).Select(r => r.Field<int>("IdObjeto")).FirstOrDefault() ?? 0;
        }
    }
}
