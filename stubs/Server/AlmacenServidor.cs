// Stands in for the company's server: its store of DataSet tables. The first use loads the
// starting data (ServidorDatos.xml, beside this assembly); every change is written to the store
// folder named by the setting TECNICOS_SERVER_DIR (by default a folder in this machine's temp
// folder), which later runs load instead. Tables are named as the app's entities, key IdObjeto.
// Besides the app's tables it keeps ServidorCambio (when each row was last changed or deleted),
// ServidorDispositivo (each device's token and last sync) and ServidorPaquete (the server ids each
// package of changes gave its new rows without id_sincro); the data file adds its sales orders
// (ServidorPedido, ServidorPedidoLinea), which the app only asks about.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Negocio.WebReference
{
    internal static class AlmacenServidor
    {
        public const string ARCHIVO = "ServidorDatos.xml";
        const string CAMBIOS = "ServidorCambio", DISPOSITIVOS = "ServidorDispositivo", PAQUETES = "ServidorPaquete";
        public static readonly object LOCK = new object();
        static DataSet _ds;
        static string _carpeta;

        /// <summary>Tables the app keeps per revision zone (its file of a zone, not the general one).</summary>
        public static readonly string[] TablasZona = { "Equipamiento", "ProgRevisionEq", "Revision", "ResultadoRevision", "ObservacionRevisionCliente", "ObservacionRevisionTecnico", "EquipamientoRevisar", "CapturaRevision", "EquipamientoRetirado", "AtributoTipoRevision", "PredefinidoResultadoRevision" };

        public static string Carpeta
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("TECNICOS_SERVER_DIR");
                return string.IsNullOrEmpty(s) ? Path.Combine(Path.GetTempPath(), "tecnicos-server") : s;
            }
        }

        public static DataSet Ds
        {
            get
            {
                if (_ds == null || _carpeta != Carpeta)
                    Cargar();
                return _ds;
            }
        }

        static void Cargar()
        {
            _carpeta = Carpeta;
            string archivo = Path.Combine(_carpeta, ARCHIVO);
            bool inicial = !File.Exists(archivo);
            if (inicial)
                archivo = Path.Combine(AppContext.BaseDirectory, ARCHIVO);
            DataSet ds = new DataSet("Servidor");
            ds.ReadXml(archivo, XmlReadMode.ReadSchema);
            if (inicial)
                MoverFechas(ds);
            if (!ds.Tables.Contains(CAMBIOS))
            {
                DataTable c = ds.Tables.Add(CAMBIOS);
                c.Columns.Add("Tabla", typeof(string));
                c.Columns.Add("IdObjeto", typeof(string));
                c.Columns.Add("Fecha", typeof(DateTime)).DateTimeMode = DataSetDateTime.Utc;
                c.Columns.Add("Eliminado", typeof(bool));
            }
            if (!ds.Tables.Contains(DISPOSITIVOS))
            {
                DataTable d = ds.Tables.Add(DISPOSITIVOS);
                d.Columns.Add("IdDispositivo", typeof(string));
                d.Columns.Add("IdObjTecnico", typeof(int));
                d.Columns.Add("Token", typeof(string));
                d.Columns.Add("FechaUltimaSincronizacion", typeof(DateTime)).DateTimeMode = DataSetDateTime.Utc;
            }
            if (!ds.Tables.Contains(PAQUETES))
            {
                DataTable p = ds.Tables.Add(PAQUETES);
                foreach (string c in new[] { "Paquete", "Tabla", "IdCliente", "IdObjeto" })
                    p.Columns.Add(c, typeof(string));
            }
            foreach (DataTable t in ds.Tables)
            {
                if (t.TableName == PAQUETES)
                    t.PrimaryKey = new[] { t.Columns["Paquete"], t.Columns["Tabla"], t.Columns["IdCliente"] };
                else if (t.TableName == CAMBIOS)
                    t.PrimaryKey = new[] { t.Columns["Tabla"], t.Columns["IdObjeto"] };
                else if (t.TableName == DISPOSITIVOS)
                    t.PrimaryKey = new[] { t.Columns["IdDispositivo"] };
                else if (t.Columns.Contains("IdObjeto"))
                    t.PrimaryKey = new[] { t.Columns["IdObjeto"] };
            }
            ds.AcceptChanges();
            _ds = ds;
        }

        /// <summary>
        /// The starting data's dates (and dd/MM/yyyy texts) are written around FECHA_DATOS: they move with today, so its
        /// planned jobs stay in the technician's current window (dates before 1901 mean "never").
        /// </summary>
        static readonly DateTime FECHA_DATOS = new DateTime(2026, 12, 13);

        static void MoverFechas(DataSet ds)
        {
            TimeSpan desfase = DateTime.Today - FECHA_DATOS;
            foreach (DataTable t in ds.Tables)
                foreach (DataColumn c in t.Columns)
                    if (c.DataType == typeof(DateTime) || c.DataType == typeof(string))
                        foreach (DataRow r in t.Rows)
                            if (r[c] is DateTime && ((DateTime)r[c]).Year > 1900)
                                r[c] = (DateTime)r[c] + desfase;
                            else if (r[c] is string && DateTime.TryParseExact((string)r[c], "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime d) && d.Year > 1900)
                                r[c] = (d + desfase).ToString("dd'/'MM'/'yyyy");
        }

        public static void Guardar()
        {
            _ds.AcceptChanges();
            Directory.CreateDirectory(_carpeta);
            string archivo = Path.Combine(_carpeta, ARCHIVO);
            _ds.WriteXml(archivo + ".tmp", XmlWriteMode.WriteSchema);
            File.Move(archivo + ".tmp", archivo, true);
        }

        /// <summary>The technician's row of TecnicoGrupoTecnico for this user and password, or null.</summary>
        public static DataRow Autenticar(string usuario, string password)
        {
            if (string.IsNullOrEmpty(usuario) || password == null || !Ds.Tables.Contains("TecnicoGrupoTecnico"))
                return null;
            return Ds.Tables["TecnicoGrupoTecnico"].AsEnumerable().FirstOrDefault(r =>
                string.Equals(r["NombreUsuario"] as string, usuario.Trim(), StringComparison.OrdinalIgnoreCase)
                && (r["Password"] as string) == password.Trim());
        }

        public static int[] GruposTecnico(int idTecnico)
        {
            return Ds.Tables["TecnicoGrupoTecnico"].AsEnumerable().Where(r => (int)r["IdObjTecnico"] == idTecnico)
                .Select(r => (int)r["IdObjGrupoTecnico"]).ToArray();
        }

        /// <summary>The app's tables: not the server's own ones (named Servidor..., as its orders).</summary>
        public static IEnumerable<DataTable> TablasApp()
        {
            return Ds.Tables.Cast<DataTable>().Where(t => !t.TableName.StartsWith("Servidor"));
        }

        public static DateTime FechaCambio(string tabla, object id, out bool eliminado)
        {
            DataRow c = Ds.Tables[CAMBIOS].Rows.Find(new object[] { tabla, Clave(id) });
            eliminado = c != null && (bool)c["Eliminado"];
            return c == null ? DateTime.MinValue : (DateTime)c["Fecha"];
        }

        public static void MarcarCambio(string tabla, object id, bool eliminado)
        {
            DataTable t = Ds.Tables[CAMBIOS];
            DataRow c = t.Rows.Find(new object[] { tabla, Clave(id) }) ?? t.Rows.Add(tabla, Clave(id));
            c["Fecha"] = DateTime.UtcNow;
            c["Eliminado"] = eliminado;
        }

        /// <summary>The server id a package gave a client's new row of a table (null when it gave none);
        /// with idServer, records it.</summary>
        public static string IdPaquete(string paquete, string tabla, string idCliente, object idServer = null)
        {
            if (string.IsNullOrEmpty(paquete))
                return null;
            DataTable t = Ds.Tables[PAQUETES];
            if (idServer != null)
                t.Rows.Add(paquete, tabla, idCliente, Clave(idServer));
            return t.Rows.Find(new object[] { paquete, tabla, idCliente })?["IdObjeto"] as string;
        }

        /// <summary>Ids of the rows of a table deleted after a date.</summary>
        public static IEnumerable<string> Eliminados(string tabla, DateTime desde)
        {
            return Ds.Tables[CAMBIOS].AsEnumerable().Where(c => (string)c["Tabla"] == tabla && (bool)c["Eliminado"] && (DateTime)c["Fecha"] > desde)
                .Select(c => (string)c["IdObjeto"]);
        }

        public static DataRow Dispositivo(string idDispositivo, bool crear)
        {
            DataTable t = Ds.Tables[DISPOSITIVOS];
            DataRow d = t.Rows.Find(idDispositivo ?? "");
            if (d == null && crear)
                d = t.Rows.Add(idDispositivo ?? "");
            return d;
        }

        /// <summary>The next server id of a table: above every id it has or had (deleted rows too).</summary>
        public static long NuevoId(DataTable t)
        {
            long max = 0;
            foreach (DataRow r in t.Rows)
                if (r.RowState != DataRowState.Deleted && long.TryParse(Clave(r["IdObjeto"]), out long i))
                    max = Math.Max(max, i);
            foreach (DataRow c in Ds.Tables[CAMBIOS].Rows)
                if ((string)c["Tabla"] == t.TableName && long.TryParse((string)c["IdObjeto"], out long i))
                    max = Math.Max(max, i);
            return max + 1;
        }

        /// <summary>A row's key as text (keys are ints, longs or codes).</summary>
        public static string Clave(object id) => Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture)?.Trim();
    }
}
