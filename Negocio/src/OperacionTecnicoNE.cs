using System;
using System.Data;
using Data;

namespace Negocio
{
    /// <summary>
    /// The log of what the technician does on a corrective order (table OperacionTecnico of the general
    /// data set, sent with the next sync). A data set without that table keeps no log.
    /// </summary>
    public class OperacionTecnicoNE
    {
        public void AltaOperacionAccionCorrectiva(int pIdAccionCorrectiva, Enum pOperacion)
        {
            DataTable dt = DataService.DataSource?.Tables["OperacionTecnico"];
            if (dt == null)
                return;
            DataRow dr = dt.NewRow();
            dr["IdObjAccionCorrectiva"] = pIdAccionCorrectiva;
            dr["IdObjTecnico"] = DataProvider.IdObjTecnico;
            dr["IdObjOperacion"] = Convert.ToInt32(pOperacion);
            dr["Fecha"] = DateTime.Now;
            Global.GenerarIDSincroAlta(dr);
            dt.Rows.Add(dr);
        }
    }
}
