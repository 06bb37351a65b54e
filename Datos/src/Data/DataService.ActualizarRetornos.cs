/*
 * Copies values assigned by the server from a synchronization return DataSet back into a local row
 * and into the shared GestorArchivos.ArchivoDat.Ds tables. For each table of the return set except
 * "Tablas", it looks for the row whose IdObjeto equals idSincronizado and whose Tabla column
 * matches the given table name, then applies rules chosen by that name. For the document tables it
 * replaces the local Codigo and rewrites every linking column in the shared tables that still
 * holds the old code. For Aviso it takes the code, and for Revision it carries over the precerrado
 * flag. All work runs inside one try block, so the first exception stops the remaining updates and
 * is only logged.
 */
using System;
using System.Data;
using System.Linq;

namespace Data
{
    public sealed partial class DataService
    {
        /// <summary>
        /// pFilaLocal is changed in place and must contain the columns read by the chosen case,
        /// while pDataSetRetorno is only read. Nothing is returned, so a caller cannot tell from
        /// the call whether any row matched.
        /// </summary>
        public static void ActualizarRetornos(DataSet pDataSetRetorno, DataRow pFilaLocal, string Tabla,int idSincronizado)
        {
            try
            {
                // Every table in the return set is scanned, so one call can apply the same match
                // once for each table that contains the synchronized object.
                foreach (DataTable tabla in pDataSetRetorno.Tables)
                {
                    //Si no es tabla de Transformación del Xml, evitar tabla Tablas
                    if (tabla.TableName != "Tablas")
                    {
                        // Rows are scanned in order, and the break at the end of the matched case
                        // leaves this loop, so only the first matching row of each table is
                        // applied.
                        foreach (DataRow pFilaRetorno in tabla.Rows)
                        {
                            // The casts assume IdObjeto is a non-null int and Tabla a non-null
                            // string. A DBNull or any other type throws and ends the whole call
                            // through the outer catch.
                            if ((int)pFilaRetorno["IdObjeto"] == idSincronizado)
                            {
                                string s = (string)pFilaRetorno["Tabla"];
                                // Both sides are trimmed, so a padded value such as "Taller  " in
                                // the return row still matches "Taller".
                                if (s.Trim() == Tabla.Trim())
                                {
                                    // A Tabla value with no case here changes nothing, but the
                                    // break below still ends the scan of this table.
                                    switch (Tabla)
                                    {
                                        case "AccionCorrectiva":
                                        case "Recogida":
                                        case "Entrega":
                                        case "Taller":
                                        case "GastoActividad":
                                        case "ParteDiarioAsistencia":
                                            // With a null local Codigo there is no old code to
                                            // relink, so this whole branch is skipped, including
                                            // the relinking.
                                            if (pFilaLocal["Codigo"] != DBNull.Value)
                                            {
                                                string codigo_anterior = (string)pFilaLocal["Codigo"];
                                                // The new code is read from the return row matched
                                                // above.
                                                // codigo_anterior keeps the old value for the
                                                // relinking below.
                                                if (!codigo_anterior.Equals(pFilaRetorno["Codigo"]))
                                                {
                                                    pFilaLocal["Codigo"] = pFilaRetorno["Codigo"];
                                                    // Any exception from copying Numero, for example
                                                    // when the local row has no Numero column, is
                                                    // swallowed here. Codigo has already been replaced
                                                    // and stays changed.
                                                    try
                                                    {
                                                        if (tabla.Columns.Contains("Numero"))
                                                        {
                                                            pFilaLocal["Numero"] = pFilaRetorno["Numero"];
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                                // Only Recogida and Entrega have a ServicioTrabajo
                                                // row to update, and only when the code actually
                                                // changes.
                                                if (Tabla == "Recogida" || Tabla == "Entrega")
                                                {
                                                    if (!codigo_anterior.Equals(pFilaRetorno["Codigo"]))//Cuando toca actualizar codigo
                                                    {
                                                        var ts = GestorArchivos.ArchivoDat.Ds.Tables["ServicioTrabajo"];
                                                        DataRow parteActual = null;
                                                        // Recogida looks for IdTipoTrabajo 6 and Entrega for
                                                        // 8. Among the rows with the old code, the one with
                                                        // the lowest IdObjeto is taken.
                                                        if (Tabla == "Recogida")
                                                            parteActual = ts.AsEnumerable2().Where(st => st.Field2<string>("Codigo").Equals(codigo_anterior) && st.Field2<int>("IdTipoTrabajo").Equals(6)).OrderBy(st => st.Field2<int>("IdObjeto")).FirstOrDefault();
                                                        else
                                                            parteActual = ts.AsEnumerable2().Where(st => st.Field2<string>("Codigo").Equals(codigo_anterior) && st.Field2<int>("IdTipoTrabajo").Equals(8)).OrderBy(st => st.Field2<int>("IdObjeto")).FirstOrDefault();

                                                        if (parteActual != null)
                                                        {
                                                            int id = parteActual.Field2<int>("IdObjeto");
                                                            // The code is written only to a row with a negative
                                                            // IdObjeto that is still in the Added state. A row
                                                            // with a non-negative IdObjeto or any other row
                                                            // state keeps its code.
                                                            if (id < 0)
                                                            {
                                                                if (parteActual.RowState == DataRowState.Added)
                                                                {
                                                                    parteActual.SetField2<string>("codigo", (string)pFilaRetorno["Codigo"]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // These relinks run even when the code did not
                                                // change. In that case they write back the same
                                                // value. In each table every row that points to
                                                // the old code is updated.
                                                DataTable ptt = GestorArchivos.ArchivoDat.Ds.Tables["PlanificacionTrabajoTecnico"];
                                                // ToList takes a snapshot of the matching rows
                                                // before any of them is written. The OrderBy on
                                                // IdObjeto only fixes the order of the writes.
                                                foreach (DataRow ptParte in ptt.AsEnumerable2().Where(st => st.Field2<string>("CodigoDocumentoVinculado").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    ptParte.SetField2<string>("CodigoDocumentoVinculado", (string)pFilaRetorno["Codigo"]);
                                                }
                                                DataTable rtt = GestorArchivos.ArchivoDat.Ds.Tables["RegistroTiempoTrabajo"];
                                                foreach (DataRow rttParte in rtt.AsEnumerable2().Where(st => st.Field2<string>("CodigoDocumentoVinculado").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    rttParte.SetField2<string>("CodigoDocumentoVinculado", (string)pFilaRetorno["Codigo"]);
                                                }
                                                DataTable gasTab = GestorArchivos.ArchivoDat.Ds.Tables["GastoActividad"];
                                                foreach (DataRow gasFil in gasTab.AsEnumerable2().Where(st => st.Field2<string>("CodigoDocumentoVinculado").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    gasFil.SetField2<string>("CodigoDocumentoVinculado", (string)pFilaRetorno["Codigo"]);
                                                }
                                                DataTable pasTab = GestorArchivos.ArchivoDat.Ds.Tables["ParteDiarioAsistencia"];
                                                foreach (DataRow pasFil in pasTab.AsEnumerable2().Where(st => st.Field2<string>("CodigoDocumentoVinculado").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    pasFil.SetField2<string>("CodigoDocumentoVinculado", (string)pFilaRetorno["Codigo"]);
                                                }
                                                DataTable atTab = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                                // ActividadTecnico and ActividadTecnicoTrabajando
                                                // link through CodigoAccionVinculada rather than
                                                // CodigoDocumentoVinculado.
                                                foreach (DataRow atFil in atTab.AsEnumerable2().Where(st => st.Field2<string>("CodigoAccionVinculada").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    atFil.SetField2<string>("CodigoAccionVinculada", (string)pFilaRetorno["Codigo"]);
                                                }
                                                DataTable atTTrabTab = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnicoTrabajando"];
                                                foreach (DataRow atTTrabFil in atTTrabTab.AsEnumerable2().Where(st => st.Field2<string>("CodigoAccionVinculada").Equals(codigo_anterior)).OrderBy(st => st.Field2<int>("IdObjeto")).ToList())
                                                {
                                                    atTTrabFil.SetField2<string>("CodigoAccionVinculada", (string)pFilaRetorno["Codigo"]);
                                                }
                                            }
                                            break;
                                        case "Aviso":
                                            // Unlike the other cases, the code comes from the
                                            // first row of the return table, not from the matched
                                            // row. In a single-row table they are the same row.
                                            pFilaLocal["Codigo"] = tabla.Rows[0]["Codigo"];
                                            break;
                                        case "Revision":

                                            // The flag is also read from the first row of the
                                            // return table and cast to byte, so the column must
                                            // hold a byte when it is not null.
                                            if (tabla.Rows[0]["precerrado"] != DBNull.Value)
                                            {
                                                byte premcerrado = (byte)tabla.Rows[0]["precerrado"];
                                                // Only a change from 0 to 1 is applied. If the local
                                                // flag is null or already 1, or the returned value
                                                // is 0, the local row and
                                                // RevisionesPlanificadasTecnico stay as they were.
                                                if (premcerrado == 1)
                                                {
                                                    if ((pFilaLocal["precerrado"] != DBNull.Value))
                                                    {
                                                        if ((byte)pFilaLocal["precerrado"] == (byte)0)
                                                        {
                                                            pFilaLocal["precerrado"] = 1;
                                                            // The planned-revisions table is optional in the
                                                            // shared DataSet. When it is absent, only the local
                                                            // flag is set.
                                                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("RevisionesPlanificadasTecnico"))
                                                            {
                                                                DataTable rpt = GestorArchivos.ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                                                                DataRow[] drRPTEncontrados;
                                                                // Single quotes in the code are doubled for the
                                                                // filter expression, so a code such as A'1 becomes
                                                                // Codigo='A''1'. Only the first row found is
                                                                // flagged.
                                                                drRPTEncontrados = rpt.Select("Codigo='" + tabla.Rows[0]["codigo"]?.ToString()?.Replace("'", "''") + "'");
                                                                if (drRPTEncontrados != null)
                                                                {
                                                                    if (drRPTEncontrados.Length > 0)
                                                                    {
                                                                        drRPTEncontrados[0]["PreCerrado"] = 1;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    // Leaves the row loop after the first match in this table, and
                                    // the scan continues with the next table of the return set.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Changes made before the exception stay in
                // pFilaLocal and in the shared tables.
                Datos.Log.RegisterException(ex);
            }

        }
    }
}
