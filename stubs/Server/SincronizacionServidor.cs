// Stands in for the company's server: how it applies a client's changes to its store and what it
// sends back. New rows get server ids (and documents their codes); the answer repeats each of
// them with IdCliente = the client's id and IdServer = the new one, which is how the app finds
// and renumbers its rows, and the returns DataSet carries the codes (DataService.ActualizarRetornos).
// The planned revisions follow the pre-close that reaches their Revision rows, the anomalies
// the approval of the results that reach it, and the zone rows and planned revisions the equipment
// marked reviewed.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio.WebReference
{
    internal static class SincronizacionServidor
    {
        /// <summary>The store's name of a table the app sends: its general list of equipment
        /// (EquipamientoGeneral) is the server's Equipamiento, as each zone's equipment.</summary>
        public static string NombreServidor(string tabla) => tabla == "EquipamientoGeneral" ? "Equipamiento" : tabla;

        /// <summary>Tables whose new rows get a code from the server, and its prefix.</summary>
        static readonly Dictionary<string, string> Prefijos = new Dictionary<string, string> {
            { "AccionCorrectiva", "AC" }, { "Recogida", "RE" }, { "Entrega", "EN" }, { "Taller", "TA" },
            { "GastoActividad", "GA" }, { "ParteDiarioAsistencia", "PD" }, { "Aviso", "AV" }, { "Revision", "" } };

        /// <summary>
        /// Applies inserts, updates and deletes of a package (paquete: its id). Returns the echo of the
        /// new rows; fills retornos (when given) with one table per new document; adds the new store
        /// rows to nuevas.
        /// </summary>
        public static DataSet Aplicar(DataSet cambios, DataSet retornos, List<DataRow> nuevas, string paquete)
        {
            DataSet eco = new DataSet("Servidor");
            var mapa = new Dictionary<(string, string), object>();
            var tocadas = new List<DataRow>();
            if (cambios == null)
                return eco;
            foreach (DataTable tc in cambios.Tables)
            {
                if (tc.Rows.Count == 0 || !tc.Columns.Contains("IdObjeto"))
                    continue;
                DataTable ts = TablaAlmacen(tc, NombreServidor(tc.TableName));
                DataTable te = null;
                foreach (DataRow r in tc.Rows)
                {
                    if (r.RowState == DataRowState.Deleted)
                    {
                        object idb = r["IdObjeto", DataRowVersion.Original];
                        DataRow rb = idb == DBNull.Value ? null : ts.Rows.Find(idb);
                        if (rb != null)
                        {
                            rb.Delete();
                            AlmacenServidor.MarcarCambio(ts.TableName, idb, true);
                        }
                        continue;
                    }
                    if (r.RowState == DataRowState.Unchanged || r["IdObjeto"] == DBNull.Value)
                        continue;
                    string idCliente = AlmacenServidor.Clave(r["IdObjeto"]);
                    DataRow rs = r.RowState == DataRowState.Modified && !idCliente.StartsWith("-") ? ts.Rows.Find(r["IdObjeto"]) : null;
                    if (rs != null)
                    {
                        Copiar(r, rs);
                        tocadas.Add(rs);
                        AlmacenServidor.MarcarCambio(ts.TableName, idCliente, false);
                        continue;
                    }
                    // A row the server does not have yet; a package sent again keeps its first id
                    // (found by the row's id_sincro or, for a row without one, by the package's id).
                    string sincro = tc.Columns.Contains("id_sincro") && ts.Columns.Contains("id_sincro") ? r["id_sincro"] as string : null;
                    string paqueteFila = string.IsNullOrEmpty(sincro) ? paquete : null, previo = AlmacenServidor.IdPaquete(paqueteFila, ts.TableName, idCliente);
                    rs = previo != null ? ts.Rows.Find(previo) : string.IsNullOrEmpty(sincro) ? null : ts.AsEnumerable().FirstOrDefault(x => x.RowState != DataRowState.Deleted && x["id_sincro"] as string == sincro);
                    if (rs == null)
                    {
                        rs = ts.NewRow();
                        Copiar(r, rs);
                        long nuevo = AlmacenServidor.NuevoId(ts);
                        foreach (string c in new[] { "IdObjeto", "IdCliente", "IdServer" })
                            if (ts.Columns.Contains(c))
                                rs[c] = Convert.ChangeType(nuevo, ts.Columns[c].DataType);
                        ts.Rows.Add(rs);
                        tocadas.Add(rs);
                        nuevas?.Add(rs);
                        AlmacenServidor.MarcarCambio(ts.TableName, nuevo, false);
                        AlmacenServidor.IdPaquete(paqueteFila, ts.TableName, idCliente, nuevo);
                        Retorno(ts, rs, nuevo, retornos);
                    }
                    object idServer = rs["IdObjeto"];
                    mapa[(ts.TableName.ToLower(), idCliente)] = idServer;
                    if (te == null)
                    {
                        te = eco.Tables.Add(ts.TableName);
                        foreach (DataColumn c in tc.Columns)
                            te.Columns.Add(c.ColumnName, c.DataType);
                    }
                    DataRow re = te.Rows.Add(r.ItemArray);
                    re["IdObjeto"] = Convert.ChangeType(idServer, te.Columns["IdObjeto"].DataType);
                    if (te.Columns.Contains("IdCliente")) re["IdCliente"] = r["IdObjeto"];
                    if (te.Columns.Contains("IdServer")) re["IdServer"] = Convert.ChangeType(idServer, te.Columns["IdServer"].DataType);
                }
            }
            // References to rows new in this same package (IdObjX = the client's id of a row of X).
            foreach (DataRow rs in tocadas.Where(x => x.RowState != DataRowState.Deleted))
                foreach (DataColumn c in rs.Table.Columns)
                    if (c.ColumnName.Length > 5 && c.ColumnName.StartsWith("IdObj", StringComparison.OrdinalIgnoreCase) && rs[c] != DBNull.Value
                        && (c.DataType == typeof(int) || c.DataType == typeof(long)) && Convert.ToInt64(rs[c]) < 0
                        && mapa.TryGetValue((c.ColumnName.Substring(5).TrimStart('_').ToLower(), AlmacenServidor.Clave(rs[c])), out object id))
                        rs[c] = Convert.ChangeType(id, c.DataType);
            PreCierres(tocadas);
            Anomalias(tocadas);
            Contadores(tocadas);
            Previsiones();
            return eco;
        }

        /// <summary>
        /// The forecast listing of the orders (MaterialPrevisionEntidadListado, which the app reads
        /// but never sends): a row per order and product forecast in MaterialPrevisionEntidad, with
        /// the units forecast and those the order's materials (AccionCorrectivaMaterial) used.
        /// </summary>
        static void Previsiones()
        {
            DataSet ds = AlmacenServidor.Ds;
            DataTable listado = ds.Tables["MaterialPrevisionEntidadListado"], ordenes = ds.Tables["AccionCorrectiva"];
            if (listado == null || ordenes == null || !ds.Tables.Contains("MaterialPrevisionEntidad"))
                return;
            foreach (DataRow p in ds.Tables["MaterialPrevisionEntidad"].Rows)
            {
                DataRow orden = p.RowState == DataRowState.Deleted || p["idObjAccionCorrectiva"] == DBNull.Value ? null : ordenes.Rows.Find(p["idObjAccionCorrectiva"]);
                if (orden == null)
                    continue;
                string producto = p["IdObjProducto"] as string, codigo = orden["codigo"] as string;
                double consumidas = ds.Tables.Contains("AccionCorrectivaMaterial") ? ds.Tables["AccionCorrectivaMaterial"].AsEnumerable()
                    .Where(m => m.RowState != DataRowState.Deleted && Convert.ToString(m["IdObjAccionCorrectiva"]) == Convert.ToString(orden["IdObjeto"]) && m["IdObjProducto"] as string == producto)
                    .Sum(m => m["Cantidad"] == DBNull.Value ? 0 : Convert.ToDouble(m["Cantidad"])) : 0;
                DataRow fila = listado.AsEnumerable().FirstOrDefault(l => l.RowState != DataRowState.Deleted && l["codigotrabajo"] as string == codigo && l["IdObjProducto"] as string == producto);
                if (fila == null)
                {
                    long id = AlmacenServidor.NuevoId(listado);
                    DataRow articulo = ds.Tables["Producto"]?.AsEnumerable().FirstOrDefault(a => a["referencia"] as string == producto);
                    fila = listado.NewRow();
                    fila["IdObjeto"] = fila["IdCliente"] = fila["IdServer"] = (int)id;
                    fila["IdObjProducto"] = producto;
                    fila["articulo"] = articulo == null ? producto : articulo["descripcion"];
                    fila["identidad"] = orden["IdObjeto"];
                    fila["tipoentidad"] = 101;
                    fila["codigotrabajo"] = codigo;
                    listado.Rows.Add(fila);
                }
                else if (Equals(fila["unidadesprevistas"], p["cantidad"]) && Equals(fila["unidadesconsumidas"], consumidas))
                    continue;
                fila["unidadesprevistas"] = p["cantidad"];
                fila["unidadesconsumidas"] = consumidas;
                AlmacenServidor.MarcarCambio(listado.TableName, fila["IdObjeto"], false);
            }
        }

        /// <summary>
        /// The planned revisions (RevisionesPlanificadasTecnico, RevisionPlanificadaTecnico) of the
        /// Revision rows changed follow their pre-close as the app reads it from those rows
        /// (RevisionNE.EstaPreCerradaRevision): pre-closed while a row of the code has precerrado 1
        /// and none 2 (reopened).
        /// </summary>
        static void PreCierres(List<DataRow> tocadas)
        {
            DataTable revisiones = AlmacenServidor.Ds.Tables["Revision"];
            var codigos = tocadas.Where(r => r.RowState != DataRowState.Deleted && r.Table == revisiones && r["codigo"] is string).Select(r => (string)r["codigo"]).Distinct().ToList();
            foreach (string codigo in codigos)
            {
                var estados = revisiones.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigo"] as string == codigo && r["precerrado"] != DBNull.Value)
                    .Select(r => Convert.ToInt32(r["precerrado"])).ToList();
                byte precerrado = (byte)(estados.Contains(1) && !estados.Contains(2) ? 1 : 0);
                foreach (string tabla in new[] { "RevisionesPlanificadasTecnico", "RevisionPlanificadaTecnico" })
                {
                    DataTable t = AlmacenServidor.Ds.Tables[tabla];
                    if (t == null)
                        continue;
                    foreach (DataRow p in t.Rows)
                        if (p.RowState != DataRowState.Deleted && p["codigo"] as string == codigo && !Equals(p["PreCerrado"], precerrado))
                        {
                            p["PreCerrado"] = precerrado;
                            AlmacenServidor.MarcarCambio(tabla, p["IdObjeto"], false);
                        }
                }
            }
        }

        /// <summary>
        /// The anomalies of the ResultadoRevision rows changed, which the app records on the device
        /// and never sends (ZonaDetalleAnomalia, ResultadoRevisionAnomalia): a result not approved
        /// (aprobado 0) has a row in each, keyed by the result's id; an approved one has none.
        /// </summary>
        static void Anomalias(List<DataRow> tocadas)
        {
            DataSet ds = AlmacenServidor.Ds;
            foreach (DataRow r in tocadas.Where(x => x.RowState != DataRowState.Deleted && x.Table.TableName == "ResultadoRevision" && x["aprobado"] != DBNull.Value))
            {
                bool aprobado = Convert.ToInt32(r["aprobado"]) != 0;
                Dictionary<string, object> valores = aprobado ? null : Anomalia(r);
                foreach (DataTable t in new[] { ds.Tables["ZonaDetalleAnomalia"], ds.Tables["ResultadoRevisionAnomalia"] })
                {
                    DataRow a = t.Rows.Find(r["IdObjeto"]);
                    if (aprobado ? a == null : a != null || valores == null)
                        continue;
                    if (aprobado)
                        a.Delete();
                    else
                    {
                        a = t.NewRow();
                        foreach (var v in valores.Where(v => t.Columns.Contains(v.Key)))
                            a[v.Key] = v.Value == DBNull.Value ? v.Value : Convert.ChangeType(v.Value, t.Columns[v.Key].DataType);
                        t.Rows.Add(a);
                    }
                    AlmacenServidor.MarcarCambio(t.TableName, r["IdObjeto"], aprobado);
                }
            }
        }

        /// <summary>
        /// The counters of the revisions whose EquipamientoRevisar rows changed, which the app keeps on
        /// the device and never sends (ZonaDetalleRevision, RevisionesPlanificadasTecnico): each zone
        /// row's "Total: n Revisados:n Anomalias:n" and state, as the app's zone list gives them, over
        /// the revision's equipment (its EquipamientoRevisar rows) of the row's zone and type (the set's
        /// pair: of its set too), and the planned revision's reviewed equipment (Revisado 2).
        /// </summary>
        static void Contadores(List<DataRow> tocadas)
        {
            DataSet ds = AlmacenServidor.Ds;
            DataTable revisiones = ds.Tables["Revision"], revisar = ds.Tables["EquipamientoRevisar"];
            long N(object o) => o == null || o == DBNull.Value ? 0 : Convert.ToInt64(o);
            var codigos = tocadas.Where(r => r.RowState != DataRowState.Deleted && r.Table == revisar)
                .Select(r => revisiones.Rows.Find(r["IdObjRevision"])?["codigo"] as string).Where(c => c != null).Distinct().ToList();
            foreach (string codigo in codigos)
            {
                var deCodigo = revisiones.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigo"] as string == codigo).Select(r => N(r["IdObjeto"])).ToList();
                var filas = revisar.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && deCodigo.Contains(N(r["IdObjRevision"]))).ToList();
                foreach (DataRow z in ds.Tables["ZonaDetalleRevision"].AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigorevision"] as string == codigo).ToList())
                    foreach (string sufijo in N(z["idobjgrupoequipamiento"]) == 0 ? new[] { "" } : new[] { "", "conjunto" })
                    {
                        var suyas = filas.Where(r =>
                        {
                            DataRow e = ds.Tables["Equipamiento"].Rows.Find(r["IdObjEquipamiento"]);
                            return e != null && N(e["IdObjZona_Centro"]) == N(z["idobjzona"]) && N(e["IdObjTipoEquipamiento"]) == N(z["idobjtipoequipamientohijo"])
                                && (sufijo == "" || N(e["IdObjGrupoEquipamiento"]) == N(z["idobjgrupoequipamiento"]));
                        }).ToList();
                        int total = suyas.Select(r => N(r["IdObjEquipamiento"])).Distinct().Count();
                        int revisados = suyas.Where(r => N(r["Revisado"]) == 2).Select(r => N(r["IdObjEquipamiento"])).Distinct().Count();
                        long anomalias = suyas.Sum(r => N(r["Anomalias"]));
                        z["estadoitem" + sufijo] = "Total: " + total + " Revisados:" + revisados + " Anomalias:" + anomalias;
                        z["tipoestadoitem" + sufijo] = revisados == 0 ? (anomalias == 0 ? "Sin Comenzar" : "En Proceso") : revisados == total ? "Completada" : "En Proceso";
                        AlmacenServidor.MarcarCambio("ZonaDetalleRevision", z["IdObjeto"], false);
                    }
                int revisadosCodigo = filas.Where(r => N(r["Revisado"]) == 2).Select(r => N(r["IdObjEquipamiento"])).Distinct().Count();
                foreach (string tabla in new[] { "RevisionesPlanificadasTecnico", "RevisionPlanificadaTecnico" })
                    foreach (DataRow p in ds.Tables[tabla].AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigo"] as string == codigo))
                    {
                        p["totalequiposrevisados"] = revisadosCodigo;
                        AlmacenServidor.MarcarCambio(tabla, p["IdObjeto"], false);
                    }
            }
        }

        /// <summary>A result's anomaly as ZonaDetalleAnomaliaNE.AgregarAnomalia fills it (the system is
        /// the equipment type's parent, or the type); null when the store lacks its equipment,
        /// attribute, revision or zone.</summary>
        static Dictionary<string, object> Anomalia(DataRow r)
        {
            DataSet ds = AlmacenServidor.Ds;
            DataRow equipo = ds.Tables["Equipamiento"].Rows.Find(r["idObjEquipamiento"]), atributo = ds.Tables["AtributoRevision"].Rows.Find(r["idObjAtributoRevision"]);
            DataRow revision = ds.Tables["Revision"].Rows.Find(r["idObjRevision"]), tipo = equipo == null ? null : ds.Tables["TipoEquipamiento"].Rows.Find(equipo["IdObjTipoEquipamiento"]);
            DataRow zona = equipo == null ? null : ds.Tables["Zona"].Rows.Find(equipo["IdObjZona_Centro"]);
            if (atributo == null || revision == null || tipo == null || zona == null)
                return null;
            DataRow sistema = ds.Tables["TipoEquipamiento"].Rows.Find(tipo["IdObjTipoEquipamiento_Padre"]) ?? tipo;
            DataRow plan = ds.Tables["RevisionPlanificadaTecnico"].AsEnumerable().FirstOrDefault(p => p.RowState != DataRowState.Deleted && p["codigo"] as string == revision["codigo"] as string);
            DataRow periodicidad = plan == null ? null : ds.Tables["Periodicidad"].Rows.Find(plan["IdObjPeriodicidad"]);
            return new Dictionary<string, object> {
                { "IdObjeto", r["IdObjeto"] }, { "IdCliente", r["IdObjeto"] }, { "IdServer", r["IdObjeto"] }, { "IdObjResultadoRevision", r["IdObjeto"] },
                { "IdObjEquipamiento", equipo["IdObjeto"] }, { "IdObjAtributoRevision", atributo["IdObjeto"] }, { "IdObjRevision", revision["IdObjeto"] },
                { "CodigoRevision", revision["codigo"] }, { "CodigoCorrectivo", "" }, { "Atributo", atributo["codigo"] + " - " + atributo["descripcion"] },
                { "ValorRevision", r["valorrevision"] as string ?? "" }, { "Resuelta", 0 }, { "resuelto", 0 },
                { "IdObjZona", zona["IdObjeto"] }, { "EsZona", 1 }, { "Zona", zona["descripcion"] }, { "IdObjCentro", zona["idobjcentro"] },
                { "Sistema", sistema["descripcion"] }, { "TipoEquipamientoHijo", tipo["descripcion"] }, { "IdObjTipoEquipamientoHijo", tipo["IdObjeto"] },
                { "IdObjTipoEquipamientoSistema", Convert.ToString(sistema["sistemaheredable"]) == "1" ? sistema["IdObjeto"] : tipo["IdObjeto"] },
                { "Periodicidad", periodicidad?["descripcion"] ?? "" }, { "IdObjPeriodicidad", plan?["IdObjPeriodicidad"] ?? 0 },
                { "IdObjGrupoEquipamiento", equipo["IdObjGrupoEquipamiento"] } };
        }

        /// <summary>The store's table for a table of changes: made from it when the store has none,
        /// and given the columns it lacks.</summary>
        static DataTable TablaAlmacen(DataTable tc, string nombre)
        {
            DataSet ds = AlmacenServidor.Ds;
            DataTable ts = ds.Tables[nombre];
            if (ts == null)
            {
                ts = ds.Tables.Add(nombre);
                foreach (string c in new[] { "IdCliente", "IdServer" })
                    if (!tc.Columns.Contains(c))
                        ts.Columns.Add(c, tc.Columns["IdObjeto"].DataType);
            }
            foreach (DataColumn c in tc.Columns)
                if (!ts.Columns.Contains(c.ColumnName))
                    ts.Columns.Add(c.ColumnName, c.DataType);
            if (ts.PrimaryKey.Length == 0)
                ts.PrimaryKey = new[] { ts.Columns["IdObjeto"] };
            return ts;
        }

        static void Copiar(DataRow origen, DataRow destino)
        {
            foreach (DataColumn c in origen.Table.Columns)
            {
                if (c.ColumnName == "IdObjeto" || c.ColumnName == "IdCliente" || c.ColumnName == "IdServer" || c.Expression != "")
                    continue;
                DataColumn d = destino.Table.Columns[c.ColumnName];
                object v = origen[c];
                try
                {
                    destino[d] = v == DBNull.Value || d.DataType == c.DataType ? v : Convert.ChangeType(v, d.DataType);
                }
                catch (Exception)
                {
                    // a value the store's column can't hold keeps the stored one
                }
            }
        }

        /// <summary>A new document gets its code (prefix, year, id) and number; the returns
        /// DataSet gets a table with IdObjeto, Tabla, Codigo (and Numero, precerrado).</summary>
        static void Retorno(DataTable ts, DataRow rs, long id, DataSet retornos)
        {
            if (!Prefijos.TryGetValue(ts.TableName, out string prefijo) || !ts.Columns.Contains("Codigo"))
                return;
            if (prefijo != "" || rs["Codigo"] == DBNull.Value || (string)rs["Codigo"] == "")
                rs["Codigo"] = (prefijo == "" ? "RV" : prefijo) + (DateTime.Now.Year % 100).ToString("00") + "-" + id.ToString("00000");
            if (ts.Columns.Contains("Numero"))
                rs["Numero"] = Convert.ChangeType(id, ts.Columns["Numero"].DataType);
            if (retornos == null)
                return;
            DataTable rt = retornos.Tables.Add(ts.TableName + "_" + id);
            rt.Columns.Add("IdObjeto", typeof(int));
            rt.Columns.Add("Tabla", typeof(string));
            rt.Columns.Add("Codigo", typeof(string));
            foreach (string c in new[] { "Numero", "precerrado" })
                if (ts.Columns.Contains(c))
                    rt.Columns.Add(c, ts.Columns[c].DataType);
            DataRow r = rt.Rows.Add((int)id, ts.TableName, rs["Codigo"]);
            foreach (string c in new[] { "Numero", "precerrado" })
                if (ts.Columns.Contains(c))
                    r[c] = rs[c];
        }

        /// <summary>
        /// Copies of the store's tables with the rows that pass incluir and were changed after
        /// desde (a date before 1901, or none, takes every row). Rows come Unchanged.
        /// </summary>
        public static DataSet Leer(IEnumerable<DataTable> tablas, Func<DataTable, DateTime> desde, Func<DataRow, bool> incluir, ICollection<DataRow> excluir = null)
        {
            DataSet ds = new DataSet("Servidor");
            foreach (DataTable t in tablas)
            {
                DateTime fecha = desde(t);
                DataTable c = t.Clone();
                foreach (DataRow r in t.Rows)
                {
                    if (r.RowState == DataRowState.Deleted || (excluir != null && excluir.Contains(r)) || !incluir(r))
                        continue;
                    if (fecha.Year > 1900 && AlmacenServidor.FechaCambio(t.TableName, r["IdObjeto"], out _) <= fecha)
                        continue;
                    c.ImportRow(r);
                }
                ds.Tables.Add(c);
            }
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>The technician's rows: those of other technicians (technician 0 is none) or of groups not his are left out.</summary>
        public static Func<DataRow, bool> DelTecnico(int idTecnico)
        {
            int[] grupos = AlmacenServidor.GruposTecnico(idTecnico);
            return r => (!r.Table.Columns.Contains("IdObjTecnico") || r["IdObjTecnico"] == DBNull.Value || Convert.ToInt64(r["IdObjTecnico"]) == idTecnico || Convert.ToInt64(r["IdObjTecnico"]) == 0)
                && (!r.Table.Columns.Contains("IdObjGrupoTecnico") || r["IdObjGrupoTecnico"] == DBNull.Value || Convert.ToInt32(r["IdObjGrupoTecnico"]) == 0
                    || grupos.Contains(Convert.ToInt32(r["IdObjGrupoTecnico"])));
        }

        /// <summary>
        /// The rows of a revision zone: those with the centre and zone, and those that hang from a
        /// row of a zone table already taken (IdObjRevision of a taken Revision, ...).
        /// </summary>
        public static Func<DataRow, bool> DeZona(int idCentro, int idZona)
        {
            var tomadas = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string nombre in AlmacenServidor.TablasZona)
            {
                DataTable t = AlmacenServidor.Ds.Tables[nombre];
                if (t == null)
                    continue;
                var ids = new HashSet<string>();
                foreach (DataRow r in t.Rows)
                    if (r.RowState != DataRowState.Deleted && EnZona(r, idCentro, idZona, tomadas))
                        ids.Add(AlmacenServidor.Clave(r["IdObjeto"]));
                tomadas[nombre] = ids;
            }
            return r => !tomadas.TryGetValue(r.Table.TableName, out HashSet<string> ids) || ids.Contains(AlmacenServidor.Clave(r["IdObjeto"]));
        }

        static bool EnZona(DataRow r, int idCentro, int idZona, Dictionary<string, HashSet<string>> tomadas)
        {
            DataColumnCollection cs = r.Table.Columns;
            string zona = cs.Contains("IdObjZona") ? "IdObjZona" : cs.Contains("IdObjZona_Centro") ? "IdObjZona_Centro" : null;
            if (cs.Contains("IdObjCentro") || zona != null)
                return (!cs.Contains("IdObjCentro") || r["IdObjCentro"] == DBNull.Value || Convert.ToInt32(r["IdObjCentro"]) == idCentro)
                    && (idZona == 0 || zona == null || r[zona] == DBNull.Value || Convert.ToInt32(r[zona]) == idZona);
            foreach (var p in tomadas)
                if (cs.Contains("IdObj" + p.Key) && r["IdObj" + p.Key] != DBNull.Value)
                    return p.Value.Contains(AlmacenServidor.Clave(r["IdObj" + p.Key]));
            return true;
        }

        /// <summary>RegistroEliminado: the rows of the listed tables deleted after their dates.</summary>
        public static DataTable Eliminados(IEnumerable<DataTable> tablas, Func<DataTable, DateTime> desde)
        {
            DataTable e = new DataTable("RegistroEliminado");
            e.Columns.Add("IdObjeto", typeof(int));
            e.Columns.Add("IdObjTablaSincronizar", typeof(int));
            e.Columns.Add("IdObjRegistroEliminado", typeof(string));
            DataTable ts = AlmacenServidor.Ds.Tables["TablaSincronizar"];
            foreach (DataTable t in tablas)
            {
                string nombre = t.TableName == "Equipamiento" ? "EquipamientoGeneral" : t.TableName;
                DataRow def = ts?.AsEnumerable().FirstOrDefault(x => x["nombre"] as string == nombre);
                if (def != null)
                    foreach (string id in AlmacenServidor.Eliminados(t.TableName, desde(t)))
                        e.Rows.Add(e.Rows.Count + 1, def["IdObjeto"], id);
            }
            e.AcceptChanges();
            return e;
        }
    }
}
