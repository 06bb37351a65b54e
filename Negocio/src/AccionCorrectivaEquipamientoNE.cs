/*
 * Exposes the corrective-action equipment rows of one DataTable, fetched from the base class when
 * the object is built, either as a full list or as a lookup by primary key.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class AccionCorrectivaEquipamientoNE : BaseNE<AccionCorrectivaEquipamiento>
    {
        private DataTable dtAccionCorrectivaEquipamientos;

        public AccionCorrectivaEquipamientoNE()
        {
            dtAccionCorrectivaEquipamientos = GetDataTable();

            Iniciar();
        }

        public List<DataRow> GetAll()
        {
            // No RowState filter is applied, so Deleted rows are returned along with live ones.
            var query = from a in dtAccionCorrectivaEquipamientos.AsEnumerable()
                select a;

            return query.ToList();
        }

        public DataRow GetById(int idAccionCorrectiva)
        {
            // Rows.Find needs a primary key on the table and returns null when no row has that
            // key.
            var query = dtAccionCorrectivaEquipamientos.Rows.Find(idAccionCorrectiva);

            return query;
        }
    }
}
