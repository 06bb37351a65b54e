using System;
using System.Data;

namespace Datos
{
    public static class DataSetHelper
    {
        /// <summary>
        /// A copy of the table (schema and rows, with their states) that belongs to no DataSet,
        /// so it can be added to another one.
        /// </summary>
        public static DataTable Clone(DataTable pTabla)
        {
            return pTabla.Copy();
        }
    }
}
