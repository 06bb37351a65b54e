/*
 * Applies a data set returned by a sync to the locally stored data set held in
 * GestorArchivos.ArchivoDat.Ds. When local data exists, a partial sync gives locally created rows
 * the ids the server assigned and passes each change to ActualizarIdsRelacionadosGeneral, while a
 * full sync replaces the local data set outright. When there is no local data yet, the incoming
 * set becomes the local one. It then gets Producto rows added for StockMovil article codes, a
 * constant FechaUltimoCambio column and refreshed sync dates in TablaSincronizar. Full and
 * first-time syncs then save the file, and the pending-changes file is deleted only if the save
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq; 

namespace Data
{
public sealed partial class DataService
{ 



    /// <summary>
    /// pDataSet may be null. bSincroCompleta only matters when local data already exists, and
    /// pFechaSincronizacion is only used when there is no local data yet.
    /// </summary>
    public static void AgregarCambiosACliente(DataSet pDataSet, bool bSincroCompleta = true, DateTimeOffset? pFechaSincronizacion = null)
    {
        try
        {
            // Holds the name of the table being processed, so ActualizarIdsRelacionadosGeneral
            // knows which table the renumbered id came from.
            string sTablaSinc = "";

            if (GestorArchivos.ArchivoDat.Ds != null)
            {

                if (!bSincroCompleta)
                {
                    //Si es Parcial, actualizo los ids en base a relaciones
                    if (pDataSet != null)
                    {
                        // Each incoming table must also exist locally under the same name;
                        // otherwise dt is null and the resulting exception leaves through the
                        // outer catch.
                        foreach (System.Data.DataTable dtCambiosDS in pDataSet.Tables)
                        {
                            System.Data.DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables[dtCambiosDS.TableName];
                            sTablaSinc = dtCambiosDS.TableName;

                            // IdObjeto is made writable here because the id columns of the matched
                            // row are overwritten below, and a read-only column would throw
                            // ReadOnlyException on that write.
                            dt.Columns["IdObjeto"].ReadOnly = false;

                            foreach (System.Data.DataRow dr in dtCambiosDS.Rows)
                            {
                                // Only rows the client added carry a provisional client id that
                                // the server may have replaced; modified or deleted rows are left
                                // alone.
                                if (dr.RowState == System.Data.DataRowState.Added)
                                {
                                    if (dr["IdCliente"] != System.DBNull.Value)
                                    {
                                        // Finds the local row whose IdObjeto equals the client id
                                        // echoed back by the server; the filter is built by string
                                        // concatenation, so the id must read as a number.
                                        DataRow[] dra = dt.Select("IdObjeto=" + dr["IdCliente"]?.ToString());

                                        if (dra != null)
                                        {
                                            if (dra?.Length > 0)
                                            {
                                                // Example: the local row has IdObjeto 7 and
                                                // IdCliente 7, and the incoming row has IdCliente 7
                                                // and IdServer 120. Since 7 differs from 120, all
                                                // three local id columns become 120 and references
                                                // to 7 are rewritten. If the server kept id 7,
                                                // nothing changes. Only the first match is used.
                                                int idClienteOriginal = (int)dra[0]["IdCliente"];

                                                if (idClienteOriginal != (int)dr["IdServer"])
                                                {
                                                    dra[0]["IdServer"] = dr["IdServer"];
                                                    dra[0]["IdObjeto"] = dr["IdServer"];
                                                    dra[0]["IdCliente"] = dr["IdServer"];

                                                    string sId_sincro = "";
                                                    // id_sincro is optional; a DBNull passes an empty
                                                    // string to the related-id update.
                                                    if (dr["id_sincro"] != System.DBNull.Value)
                                                        sId_sincro = (string)dr["id_sincro"];

                                                    // Reemplazo todos los lugares donde aparezca el ID viejo,
                                                    ActualizarIdsRelacionadosGeneral(idClienteOriginal, (int)dr["IdServer"], sId_sincro, sTablaSinc);
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }                

                }
                else
                {
                    //Si es Completa, Reemplazo todo el archivo .dat local
                    if (pDataSet != null)
                    {
                        // The incoming set replaces the whole local one, and Open is called so
                        // GestorArchivos works from the new tables before saving. When pDataSet is
                        // null, the existing data is simply saved again.
                        GestorArchivos.ArchivoDat.Ds = pDataSet;
                        GestorArchivos.Open();
                    }

                    //Actualizo el Archivo
                    if (GestorArchivos.GuardarArchivoDat(false, true, false))
                    {
                        //Elimino el Archivo de cambios pendientes
                        GestorArchivos.EliminarArchivoCambios();
                    }
                }



            }
            else
            {
                //la app no se sincronizo todavía                   

                if (pDataSet != null)
                {
                    if (GestorArchivos.ArchivoDat.Ds == null)
                    {
                        // The incoming set becomes the local set, so stockTable and productoTable
                        // below are the same objects as the tables in pDataSet.
                        GestorArchivos.ArchivoDat.Ds = pDataSet;


                        //Inicio

                        try
                        {
                            // Controlar si existen ambas tablas
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("Producto") &&
                                GestorArchivos.ArchivoDat.Ds.Tables.Contains("StockMovil"))
                            {
                                // Both tables must exist; otherwise the product backfill and the
                                // date handling are skipped entirely.
                                var stockTable = GestorArchivos.ArchivoDat.Ds.Tables["StockMovil"];
                                var productoTable = GestorArchivos.ArchivoDat.Ds.Tables["Producto"];

                                // Product backfill errors are written to the console, and the date
                                // step still runs.
                                try
                                {
                                    // 1. Referencias en StockMovil
                                    Dictionary<string, string> articulosEnStockConDescripcion = stockTable.AsEnumerable()
                                                    .Where(x => x["CodigoArticulo"] != System.DBNull.Value && x["DescripcionArticulo"] != System.DBNull.Value)
                                                    .GroupBy(mc => mc.Field<string>("CodigoArticulo").ToString(), StringComparer.OrdinalIgnoreCase)
                                                    .ToDictionary(g => g.Key, g => g.First().Field<string>("DescripcionArticulo").ToString(), StringComparer.OrdinalIgnoreCase);

                                    // 2. Referencias existentes en Producto
                                    HashSet<string> referenciasEnProducto = new HashSet<string>(
                                        productoTable.AsEnumerable().Select(pr => pr.Field<string>("referencia"))
                                    );

                                    // 3. Referencias en StockMovil que no están en Producto
                                    List<string> referenciasFaltantes = stockTable.AsEnumerable()
                                        .Where(p => !referenciasEnProducto.Contains(p.Field<string>("CodigoArticulo")))
                                        .Select(p => p.Field<string>("CodigoArticulo"))
                                        .ToList();

                                    // 4. Agregar registros al Producto
                                    int agregados = 0;
                                    // Codes in StockMovil that have no Producto row with the same
                                    // referencia get a synthetic product. The description lookup
                                    // ignores case, but the membership test against Producto uses
                                    // the default case-sensitive comparison. Ids count down from
                                    // NewId: if it returns 100, three missing codes get 100, 99
                                    // and 98, each used for IdObjeto, IdCliente and IdServer
                                    // alike.
                                    int intNewId = productoTable.NewId();
                                    // BeginLoadData suspends notifications, index maintenance and
                                    // constraint checks while rows are added; EndLoadData restores
                                    // them.
                                    productoTable.BeginLoadData();
                                    foreach (var faltante in referenciasFaltantes)
                                    {
                                        string sDesc = "";

                                        // The description falls back to the code itself when no
                                        // stock row had both code and description. For example,
                                        // code A1 described as Tornillo gets descripcion and alias
                                        // Tornillo, while an undescribed code B2 gets B2.
                                        if(articulosEnStockConDescripcion.ContainsKey(faltante))
                                        {
                                            sDesc = articulosEnStockConDescripcion[faltante];
                                        }
                                        else
                                        {
                                            sDesc = faltante;
                                        }

                                        DataRow nuevaFila = productoTable.NewRow();

                                        nuevaFila.SetField("IdObjeto", intNewId);
                                        nuevaFila.SetField("IdCliente", intNewId);
                                        nuevaFila.SetField("IdServer", intNewId);
                                        nuevaFila.SetField("referencia", faltante);
                                        nuevaFila.SetField("descripcion", sDesc);
                                        nuevaFila.SetField("alias", sDesc);
                                        nuevaFila.SetField("catalogo", "");
                                        nuevaFila.SetField("pordefecto", (byte)0);

                                        // Agregar a la tabla
                                        productoTable.Rows.Add(nuevaFila);
                                        // Accepting the row marks it Unchanged, so the added
                                        // products are not seen as pending client changes.
                                        nuevaFila.AcceptChanges();
                                        agregados++;
                                        intNewId--;
                                    }
                                    productoTable.EndLoadData();
                                }
                                catch (Exception e1)
                                {
                                    Console.WriteLine( e1.Message);
                                }

                                //Obtengo la FechaUltimoCambioServidor del StockMovil

                                DateTime? fechaUltimoCambio = stockTable.AsEnumerable()
                                            .Where(x => x["FechaUltimoCambio"] != System.DBNull.Value)
                                            .Select(s => s.Field<DateTime>("FechaUltimoCambio"))
                                            .FirstOrDefault();

                                // dtCambio starts as the first non-null FechaUltimoCambio in
                                // StockMovil and is then overridden by the first row's
                                // FechaUltimoCambioServidor when the table has rows.
                                DateTime? dtCambio = null;

                                if (fechaUltimoCambio != null)
                                    dtCambio = fechaUltimoCambio;

                                if (pDataSet.Tables.Contains("StockMovil"))
                                {
                                    var stockMovilTable = pDataSet.Tables["StockMovil"];

                                    // Actualizar la fecha del StockMovil si existe
                                    if (stockMovilTable.Rows.Count > 0)
                                        dtCambio = stockMovilTable.Rows[0].Field<DateTime>("FechaUltimoCambioServidor");

                                    // En C#, al usar Expression debes crear o quitar la columna si ya existe
                                    stockTable.Columns.Remove("FechaUltimoCambio"); // Para asegurarnos de setearla, si no da error
                                    // The column is dropped and recreated as an expression column,
                                    // so every row reports the same constant date. DataColumn
                                    // expressions read dates between # signs, and
                                    // invariant-culture formatting keeps the literal readable
                                    // whatever the device culture is.
                                    stockTable.Columns.Add("FechaUltimoCambio", typeof(DateTime)).Expression = "#" + dtCambio.Value.ToString(CultureInfo.InvariantCulture) + "#";
                                }
                            }


                        }
                        catch (Exception e2)
                        {
                            // Any failure in the backfill or date step is written to the console,
                            // and the load continues.
                            Console.WriteLine( e2.Message);
                        }

                        //Fin

                    }
                    else
                    {
                        GestorArchivos.ArchivoDat.Ds.Merge(pDataSet);

                    }

                    // Runs only when a sync date was supplied. Each TablaSincronizar row whose
                    // nombre matches a table returned by the server gets that date, so tables
                    // missing from the response keep their previous date.
                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("TablaSincronizar") && pFechaSincronizacion != null)
                    {
                        // Actualizar fecha última sincronización
                        DateTimeOffset dtFechaModificacion = pFechaSincronizacion.Value;
                        var tablaSincronizar = GestorArchivos.ArchivoDat.Ds.Tables["TablaSincronizar"];
                        tablaSincronizar.BeginLoadData();
                        //Loop por los registros de TablaSincronizar y pregunto si existen en los datos que devolvio el WS y les actualizo el FechaUltimaSincronizacion a la fecha devuelta por el WS
                        foreach (DataRow row in tablaSincronizar.Rows)
                        {
                            //Veo que la tabla exista en los datos del WS
                            if (pDataSet.Tables.Contains(row.Field<string>("nombre")))
                            {
                                //Seteo la fecha
                                row.SetField("FechaUltimaSincronizacion", dtFechaModificacion);
                            }
                        }
                        tablaSincronizar.EndLoadData();
                        // Accepting changes keeps these date updates from being treated as pending
                        // client changes.
                        tablaSincronizar.AcceptChanges();
                    }


                    // Reopens GestorArchivos on the data set just assembled; the save and the
                    // deletion of the pending-changes file below run even when pDataSet is null.
                    GestorArchivos.Open();
                }

                //Actualizo el Archivo
                if (GestorArchivos.GuardarArchivoDat(false, true, false))
                {
                    //Elimino el Archivo de cambios pendientes
                    GestorArchivos.EliminarArchivoCambios();
                }


            }

        }
        catch (Exception ex)
        {
            // Errors from either path are rethrown to the caller.
            throw ex;
        }
        finally
        {
            // Runs on success and failure alike, so the timing log always records the end of this
            // method.
            Datos.Global.StopClock("Fin AgregarCambiosACliente()", true);
        }
    }


}
}
