/*
 * Handles a centre's revision history and the data files a revision works from. History and
 * revision zone data are fetched through SyncroServiceCliente, then merged into or made the open
 * revision data in GestorArchivos.ArchivoDatRevision.Ds and read back through the base class.
 * Equipment is fetched per zone and centre and merged row by row into the general
 * EquipamientoGeneral table; a flag file for the pair makes this happen only once. Most methods
 * report results as "OK", "NO" or an error message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entidades;
using Datos;
using Sincronizacion;
using System.Net;

namespace Negocio
{
        public class RevisionHistoricoCentroNE : BaseNegocio.BaseNE<RevisionHistoricoCentro>
        {
            CentroNE oCentroNE = new CentroNE();
            PeriodicidadNE oPeriodicidadNE = new PeriodicidadNE();
            public RevisionHistoricoCentroNE() { this.Iniciar(); }

            /// <summary>
            /// pOrden "personal" switches to a server download. pFiltro then holds the centre id,
            /// last revision date and periodicity id separated by '.', so "15.&lt;fecha&gt;.2"
            /// gives centre 15 and periodicity 2, with the middle part read by ToDateTime. Any
            /// other order runs a normal local query.
            /// </summary>
            public override List<RevisionHistoricoCentro> GetAll(string pFiltro = "", string pOrden = "", int intTop = 0)
            {
                List<RevisionHistoricoCentro> l = null;
                if (pOrden != "personal")
                {
                    l = base.GetAll(pFiltro, pOrden);
                }
                else
                {
                    string strFiltro = pFiltro;
                    string[] Filtros = pFiltro.Split('.');
                    l = GetAll(Convert.ToInt32(Filtros[0]), Filtros[1].ToDateTime(), Convert.ToInt32(Filtros[2]));
                }
                return l;
            }
            /// <summary>
            /// Also fills Centro and Periodicidad, so the record for strId must exist.
            /// </summary>
            public RevisionHistoricoCentro GetByID(string strId)
            {
                RevisionHistoricoCentro oRevisionHistoricoCentro = base.GetByID(strId);
                oRevisionHistoricoCentro.Centro = oCentroNE.GetByID(oRevisionHistoricoCentro.IdObjCentro.ToString());
                oRevisionHistoricoCentro.Periodicidad = oPeriodicidadNE.GetByID(oRevisionHistoricoCentro.IdObjPeriodicidad.ToString());
                return oRevisionHistoricoCentro;
            }

            /// <summary>
            /// The local history table is emptied first, so the list reflects only what is there
            /// after the download. Any failure returns null instead of throwing.
            /// </summary>
            public List<RevisionHistoricoCentro> GetAll(int pIdCentro, DateTime pUltimaRevision, int pIdPeriodicidad)
            {
                try
                {
                    GestorArchivos.ArchivoDatRevision.LimpiarTabla(GetTable());
                    DataSet oDs = SyncroServiceCliente.GetHistoricoRevisionFromServer(pIdCentro, pUltimaRevision, pIdPeriodicidad);
                    // The server's history goes into the open zone file; with none open (the
                    // revision just opened) the list is the history the general data holds.
                    if (oDs != null && GestorArchivos.ArchivoDatRevision.Ds != null)
                    {
                        GestorArchivos.ArchivoDatRevision.Ds.Merge(oDs);
                    }
                    List<RevisionHistoricoCentro> lRevisin = base.GetAll();
                    // Each entry gets its periodicity and centre loaded one at a time.
                    foreach (RevisionHistoricoCentro rev in lRevisin)
                    {
                        rev.Periodicidad = oPeriodicidadNE.GetByID(rev.IdObjPeriodicidad.ToString());
                        rev.Centro = oCentroNE.GetByID(rev.IdObjCentro.ToString());
                    }
                    return lRevisin;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            /// <summary>
            /// Downloads a zone's equipment once per zone and centre: if the flag for the pair
            /// exists, it returns "OK" at once. Otherwise the downloaded rows are merged into
            /// EquipamientoGeneral, the flag is written and the general data is saved. Returns "NO"
            /// when the server sends nothing or on a WebException, and the exception message on
            /// other failures.
            /// </summary>
            public string DescargarEquipos(int pIdCentro, int pIdZona, string pTabla, bool pParaPreventivos = true)
            {
                try
                {
                    if (!GestorArchivos.ExisteBanderaEquipos(pIdZona, pIdCentro))
                    {
                        DateTime oUltimaRevision = new DateTime(1900, 01, 01);
                        if (!pParaPreventivos)
                        { oUltimaRevision = new DateTime(1899, 01, 01); }
                        // The date passed as the last revision depends on pParaPreventivos and is
                        // the only difference between the two kinds of download.
                        DataSet oDs = Sincronizacion.SyncroServiceCliente.GetDatosTablaFromServer(pIdCentro, oUltimaRevision, pIdZona, "Equipamiento");
                        if (oDs != null)
                        {
                            oDs.RemotingFormat = System.Data.SerializationFormat.Binary;
                            try
                            {
                                if (oDs.Tables.Contains("Equipamiento"))
                                {
                                    DataTable tablaEquipamiento = oDs.Tables["Equipamiento"];
                                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral"))
                                    {
                                        DataTable culEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                                        DataTable equip = tablaEquipamiento;
                                        try
                                        {
                                            // Missing columns are added only when the column
                                            // counts differ; sysRetirado_Revision is never copied
                                            // into the general table.
                                            if (culEquipamiento.Columns.Count != equip.Columns.Count)
                                            {
                                                foreach (DataColumn dc in equip.Columns)
                                                {
                                                    if (!culEquipamiento.Columns.Contains(dc.ColumnName) && dc.ColumnName != "sysRetirado_Revision")
                                                    {
                                                        culEquipamiento.Columns.Add(dc.ColumnName, dc.DataType);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception errAgregarCols)
                                        {
                                            Datos.Consola.WriteLine("Error al copiar datos de equipamiento a equipamiento general al descargar equipos 1:" + errAgregarCols.Message);
                                        }
                                        foreach (DataRow equipoEquipamiento in equip.Rows)
                                        {
                                            try
                                            {
                                                // Rows are matched on IdObjeto through Rows.Contains
                                                // and Rows.Find, which need IdObjeto to be the
                                                // primary key of EquipamientoGeneral.
                                                int pIdEquipo = equipoEquipamiento.Field<int>("IdObjeto");
                                                if (!culEquipamiento.Rows.Contains(pIdEquipo))
                                                {
                                                    // A new equipment row copies only the columns that
                                                    // exist in the general table with the same data
                                                    // type; the rest keep their defaults.
                                                    DataRow nuevoRegistro = culEquipamiento.NewRow();
                                                    foreach (DataColumn dc in equipoEquipamiento.Table.Columns)
                                                    {
                                                        if (culEquipamiento.Columns.Contains(dc.ColumnName) && dc.DataType == nuevoRegistro.Table.Columns[dc.ColumnName].DataType)
                                                        {
                                                            nuevoRegistro[dc.ColumnName] = equipoEquipamiento[dc.ColumnName];
                                                        }
                                                    }
                                                    culEquipamiento.Rows.Add(nuevoRegistro);
                                                }
                                                else
                                                {
                                                    // An existing equipment row keeps its IdServer,
                                                    // IdCliente and IdObjeto and takes the other
                                                    // matching columns from the download.
                                                    DataRow registroEquipo = culEquipamiento.Rows.Find(pIdEquipo);
                                                    foreach (DataColumn dc in equipoEquipamiento.Table.Columns)
                                                    {
                                                        if (dc.ColumnName != "IdServer" && dc.ColumnName != "IdCliente" && dc.ColumnName != "IdObjeto" && culEquipamiento.Columns.Contains(dc.ColumnName)
                                                            && dc.DataType == registroEquipo.Table.Columns[dc.ColumnName].DataType && registroEquipo[dc.ColumnName] != equipoEquipamiento[dc.ColumnName])
                                                        {
                                                            registroEquipo[dc.ColumnName] = equipoEquipamiento[dc.ColumnName];
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception errGuardarDatos)
                                            {
                                                // A failing row is logged and skipped, and the
                                                // remaining rows are still merged.
                                                Datos.Consola.WriteLine("Error al copiar datos de equipamiento a equipamiento general al descargar equipos 2:" + errGuardarDatos.Message);
                                            }
                                        }
                                    }
                                }
                                // The flag is written only after the merge. A failure inside this
                                // try skips it, so the next call downloads again, but this call
                                // still saves and returns "OK".
                                GestorArchivos.GuardarArchivoBanderaEquipos(pIdZona, pIdCentro);

                            }
                            catch (Exception)
                            {

                            }
                            // The general data is saved whether or not the merge succeeded.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                            return "OK";
                        }
                        else
                        {
                            return "NO";
                        }
                    }
                    else
                    {
                        return "OK";
                    }
                }
                catch (WebException ex)
                {
                    Consola.WriteLine("DescargarEquipos: " + ex.ToString());
                    return "NO";
                }
                catch (Exception ex)
                {
                    Consola.WriteLine("DescargarEquipos: " + ex.ToString());
                    return ex.Message;
                }
            }
            /// <summary>
            /// GetDatosResultadoRevisionAnterior for several zones of a centre (index i of the three
            /// lists is one zone: its periodicity, id and last sync; a forced full download asks for
            /// everything). pCompletado tells whether every zone came back. "OK", or the first answer
            /// that was not.
            /// </summary>
            public string GetDatosResultadoRevisionAnteriorMultiple(int pIdCentro, DateTime pFechaPrevista, List<int> pIdPeriodicidades, List<int> pIdZonas, List<DateTimeOffset?> pFechasUltimaSincronizacion,
                                                                    ref bool pCompletado, string pCodigoRevision, string pToken, bool pAcumular, bool pForzarDescargaCompleta = false)
            {
                string resultado = "OK";
                // Every zone is tried even after one fails, and only the first failing answer is
                // kept: answers "OK", "NO" and "timeout" give "NO" and pCompletado false. The
                // three lists are indexed alongside pIdZonas and must be at least as long.
                for (int i = 0; i < pIdZonas.Count; i++)
                {
                    // A forced full download passes a null last-sync date for every zone.
                    string respuesta = GetDatosResultadoRevisionAnterior(pIdCentro, pFechaPrevista, pIdPeriodicidades[i], pIdZonas[i], pForzarDescargaCompleta ? null : pFechasUltimaSincronizacion[i], pCodigoRevision, pToken, pAcumular);
                    if (respuesta != "OK" && resultado == "OK")
                        resultado = respuesta;
                }
                pCompletado = resultado == "OK";
                return resultado;
            }

            /// <summary>
            /// Downloads the revision zone data (with the results of earlier revisions) changed on
            /// the server since the zone's last sync and makes it the open zone data: merged into it
            /// when pAcumular, in its place otherwise; then saves it as the zone's file, and the revision's model (its schema
            /// and empty tables, which a zone added later is made from: GetDataSetRevisionVacio). "OK", or the error message.
            /// pToken names the caller's download, as in the multiple download.
            /// </summary>
            public string GetDatosResultadoRevisionAnterior(int pIdCentro, DateTime pFechaPrevista, int pIdPeriodicidad, int pIdZona, DateTimeOffset? pFechaUltimaSincronizacion,
                                                            string pCodigoRevision = "", string pToken = "", bool pAcumular = false)
            {
                try
                {
                    DataSet oDs = Sincronizacion.SyncroServiceCliente.GetDatosRevisionFromServer(pIdCentro, pFechaPrevista, pIdPeriodicidad, pIdZona, pCodigoRevision, ref pFechaUltimaSincronizacion);
                    if (oDs == null)
                        return "NO";
                    // With pAcumular but no open data, the download becomes the open data.
                    if (pAcumular && GestorArchivos.ArchivoDatRevision.Ds != null)
                        GestorArchivos.ArchivoDatRevision.Ds.Merge(oDs);
                    else
                        GestorArchivos.ArchivoDatRevision.Ds = oDs;
                    // The zone file is saved before the model, and both are taken from the open
                    // data as it stands after the merge.
                    GestorArchivos.GuardarArchivoDatRevision();
                    GestorArchivos.GuardarArchivoModeloRevision(GestorArchivos.ArchivoDatRevision.Ds, pIdZona, pFechaPrevista.ToShortDateString2(), pIdCentro, pIdPeriodicidad, pCodigoRevision);
                    return "OK";
                }
                catch (Exception err)
                {
                    Consola.WriteLine("GetDatosResultadoRevisionAnterior: " + err.Message);
                    return err.Message;
                }
            }
            /// <summary>
            /// Fetches the whole zone data, with no last-sync date, and makes it the open revision
            /// data; nothing is saved to file, and errors are only logged.
            /// </summary>
            public void GetDatosRevisionAnterior(string pCodigoRevision, int pIdCentro, DateTime pFechaPrevista, int pIdPeriodicidad, int pIdZona)
            {
                try
                {
                    DateTimeOffset? IdRevCompleta = null;
                    DataSet oDs = Sincronizacion.SyncroServiceCliente.GetDatosRevisionFromServer(pIdCentro, pFechaPrevista, pIdPeriodicidad, pIdZona, pCodigoRevision, ref IdRevCompleta);
                    if (oDs != null)
                    {
                        GestorArchivos.ArchivoDatRevision.Ds = oDs;
                    }
                }
                catch (Exception err)
                {
                    Consola.WriteLine(err.Message.ToString());
                }
            }
            /// <summary>
            /// Merges the previous revision data of the centre's zone into the open revision data
            /// without saving it; errors are only logged.
            /// </summary>
            public void GetDatosRevisionAnterior( int pIdCentro, int pIdZona)
            {
                try
                {
                    DataSet oDs = Sincronizacion.SyncroServiceCliente.GetDatosRevisionAnteriorFromServer(pIdCentro, pIdZona);
                    if (oDs != null)
                    {
                        GestorArchivos.ArchivoDatRevision.Ds.Merge(oDs);
                    }

                }
                catch (Exception err)
                {
                    Consola.WriteLine("GetDatosRevisionAnterior: " + err.Message.ToString());
                }
            }
        }
    }
