/*
 * Wraps a sorted DataView so rows can be looked up by the values of one or more columns. The
 * constructor turns the columns into a DataView sort expression. Find passes the key values to
 * FindRows and unwraps the matches into DataRows.
 */
using System.Data ;

namespace Datos
{ 
    /// <summary>
    /// Clase para encapsular DataView y usar búsquedas de indexadas con el método
    /// Find.Ejemplo:
    /// <code>
    /// // Create a data table and populate with data
    /// DataTable dataTable = CreateAndPopulateDataTable();
    /// 
    /// // Create an index on the Sku column.  SKU's are unique, so I could have used the primary key instead
    /// DataTableIndex index = new DataTableIndex(dataTable, dataTable.Columns["Sku"]);
    /// 
    /// // Search on the index
    /// DataRow[] resultRow = index.Find("002");
    ///
    /// // Will look up multiple columns for foo1 in column 1 and foo2 in columnS4
    /// DataRow[] resultRow = index.Find("foo1", "foo2"); 
    ///
    /// // Do something with the results
    /// if (resultRow != null)
    ///    resultRow[0].Delete();
    /// </code>
    /// </summary>
    public class DataTableIndex
    {
        DataView lookupTable = null;

        public DataTableIndex(DataTable data, params DataColumn[] index)
        {
            // Builds a sort string such as "[Sku],[Nombre]" for two columns; the brackets let
            // column names contain spaces.
            bool first = true;
            string str = "";
            foreach (DataColumn column in index)
            {
                if (!first)
                {
                    str += ",";
                }
                first = false;
                str += "[" + column.ColumnName + "]";
            }
            // The row-state filter keeps current rows, so deleted rows are never returned.
            lookupTable = new DataView(data, null, str, DataViewRowState.CurrentRows | DataViewRowState.Unchanged);
        }

        public DataRow[] Find(params object[] value)
        {
            // Values must follow the column order given to the constructor. When nothing matches,
            // an empty array is returned, not null.
            DataRowView[] foundRows = lookupTable.FindRows(value);
            DataRow[] dataRows = new DataRow[foundRows.Length];

            for (int i = 0; i < foundRows.Length; i++)
            {
                dataRows[i] = foundRows[i].Row;
            }

            return dataRows;
        }

      
     }
}
