/*
 * Reads corrective-action image rows from the DataTable the base class supplies when the object is
 * built, listing the rows not marked Deleted or finding one by its primary key.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class AccionCorrectivaImagenNE : BaseNE<AccionCorrectivaImagen>
    {
        private DataTable dtAccionCorrectivaImagen;

        public AccionCorrectivaImagenNE()
        {
            dtAccionCorrectivaImagen = GetDataTable();

            Iniciar();
        }

        public List<DataRow> GetAll()
        {
            // Skips Deleted rows, so reading fields of every returned row does not throw.
            var query = from a in dtAccionCorrectivaImagen.AsEnumerable()
                        where a.RowState != DataRowState.Deleted
                        select a;

            return query.ToList();
        }

        public DataRow GetById(int idAccionCorrectiva)
        {
            // Rows.Find needs a primary key on the table and returns null when no row matches.
            var query = dtAccionCorrectivaImagen.Rows.Find(idAccionCorrectiva);

            return query;
        }
    }
}
