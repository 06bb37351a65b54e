// Stands in for the company's server and for its SOAP proxy Negocio.WebReference.Service, in
// process: only the members the app calls, each answering from the server's store
// (AlmacenServidor). Payloads go in the encodings the app uses: [A] gzip of an AdoNetHelper
// DataSet, [X] gzip of an XML-serialized DataSet, [B] gzip of a BinaryFormatter DataSet, [P] gzip
// of a ProtoBuf.Data.DataSerializer DataSet. Settings: TECNICOS_SERVER_DIR (the store's folder),
// TECNICOS_SERVER_URL (the Url it starts with) and TECNICOS_SERVER_UNREACHABLE=1 (every call
// throws WebException, as a server that can't be reached, so the app works offline). The phone's
// network off (the device's "wifi off") makes every call throw the same way.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using BribeTo.Utils.Data;
using Serializacion;

namespace Negocio.WebReference
{
    public partial class Service
    {
        public const string ERROR_LOGIN = "El nombre de usuario o contraseña es incorrecta";
        static readonly BinarySerializer oSerializador = new BinarySerializer();
        string _url = Environment.GetEnvironmentVariable("TECNICOS_SERVER_URL") ?? "http://localhost/Service.asmx";

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public int Timeout { get; set; } = 100000;

        public bool EstaConectado()
        {
            Conexion();
            return true;
        }

        static void Conexion()
        {
            string s = Environment.GetEnvironmentVariable("TECNICOS_SERVER_UNREACHABLE");
            if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || !Android.StandIn.Phone.WifiConectado)
                throw new WebException("ConnectFailure (Network is unreachable)", WebExceptionStatus.ConnectFailure);
        }

        /// <summary>The user's row of TecnicoGrupoTecnico; null (and the message) on a wrong pair.</summary>
        static DataRow Usuario(string usuario, string password, ref string mensaje)
        {
            Conexion();
            DataRow r = AlmacenServidor.Autenticar(usuario, password);
            if (r == null)
                mensaje = ERROR_LOGIN;
            return r;
        }

        #region Codificaciones
        static byte[] A(DataSet ds) => oSerializador.Comprimir(AdoNetHelper.SerializeDataSet(ds));
        static DataSet DeA(byte[] b) => b == null ? null : AdoNetHelper.DeserializeDataSet(oSerializador.Descomprimir(b));

        static byte[] X(DataSet ds)
        {
            MemoryStream ms = new MemoryStream();
            new XmlSerializer(typeof(DataSet)).Serialize(ms, ds);
            return oSerializador.Comprimir(ms.ToArray());
        }

        static DataSet DeX(byte[] b) => b == null ? null : (DataSet)new XmlSerializer(typeof(DataSet)).Deserialize(new MemoryStream(oSerializador.Descomprimir(b)));
        static DataSet DeB(byte[] b) => b == null ? null : (DataSet)oSerializador.Deserializar(oSerializador.ConvertirBinarioAStream(b, false), true);
        #endregion

        static DateTime Fecha(string o) => DateTimeOffset.TryParse(o, out DateTimeOffset d) ? d.UtcDateTime : DateTime.MinValue;
        static string FechaO(DateTime utc) => new DateTimeOffset(utc).ToString("o");
        /// <summary>The package's id: a package sent again (the app keeps it until a sync confirms it) comes with the same one.</summary>
        static string Paquete(string gui) => gui?.Split(new[] { "##" }, StringSplitOptions.None)[0].Trim();
        static string Dispositivo(string gui) => gui == null ? "" : (gui.Split(new[] { "##" }, StringSplitOptions.None).Skip(1).FirstOrDefault() ?? "");

        /// <summary>The technician's general tables: all but the zone ones, and the equipment (sent as EquipamientoGeneral).</summary>
        static IEnumerable<DataTable> TablasGenerales() => AlmacenServidor.TablasApp().Where(t => !AlmacenServidor.TablasZona.Contains(t.TableName) || t.TableName == "Equipamiento");

        static DataSet ComoGeneral(DataSet datos)
        {
            if (datos.Tables.Contains("Equipamiento"))
                datos.Tables["Equipamiento"].TableName = "EquipamientoGeneral";
            return datos;
        }
        static IEnumerable<DataTable> TablasZona() => AlmacenServidor.TablasApp().Where(t => AlmacenServidor.TablasZona.Contains(t.TableName));

        static int CentroDeRevision(string codigoRevision)
        {
            DataTable t = AlmacenServidor.Ds.Tables["RevisionPlanificadaTecnico"];
            DataRow r = t?.AsEnumerable().FirstOrDefault(x => x.RowState != DataRowState.Deleted && x["Codigo"] as string == codigoRevision);
            return r == null ? 0 : Convert.ToInt32(r["IdObjCentro"]);
        }

        /// <summary>Puts the echo of the new rows into the answer, as Added rows in its tables.</summary>
        static void Unir(DataSet datos, DataSet eco)
        {
            foreach (DataTable te in eco.Tables)
            {
                DataTable td = datos.Tables[te.TableName];
                if (td == null)
                {
                    td = datos.Tables.Add(te.TableName);
                    foreach (DataColumn c in te.Columns)
                        td.Columns.Add(c.ColumnName, c.DataType);
                }
                foreach (DataRow re in te.Rows)
                {
                    DataRow previa = td.PrimaryKey.Length == 1 ? td.Rows.Find(re["IdObjeto"]) : null;
                    if (previa != null)
                        td.Rows.Remove(previa);
                    DataRow n = td.NewRow();
                    foreach (DataColumn c in te.Columns)
                        if (td.Columns.Contains(c.ColumnName) && re[c] != DBNull.Value)
                            n[c.ColumnName] = td.Columns[c.ColumnName].DataType == c.DataType ? re[c] : Convert.ChangeType(re[c], td.Columns[c.ColumnName].DataType);
                    td.Rows.Add(n);
                }
            }
        }

        /// <summary>
        /// The main sync: applies the client's changes [A] and answers [A] with the echo of its new
        /// rows and the rows changed since its last sync: of a revision zone (codigoRevision,
        /// idZona, after fechaUltimaSincronizacion) or of the technician's general data (after this
        /// device's last sync; everything on a full sync or a first one).
        /// </summary>
        public byte[] SincronizarAndroidBinario2(byte[] bytes, string usuario, string password, DateTime fechaDesde, DateTime fechaHasta, bool completa, string codigoRevision, int idZona, ref string fechaUltimaSincronizacion, ref string mensaje, bool validarUsuario, ref DataSet dsRevision, ref bool requiereSincronizarZona, string gui, ref string mensajeprivoLor)
        {
            lock (AlmacenServidor.LOCK)
            {
                DataRow tecnico = Usuario(usuario, password, ref mensaje);
                if (tecnico == null)
                    return null;
                dsRevision = new DataSet("Retornos");
                var nuevas = new List<DataRow>();
                DataSet eco = SincronizacionServidor.Aplicar(DeA(bytes), dsRevision, nuevas, Paquete(gui));
                DateTime ahora = DateTime.UtcNow;
                DataSet datos;
                if (!string.IsNullOrEmpty(codigoRevision) || idZona != 0)
                {
                    DateTime desde = completa ? DateTime.MinValue : Fecha(fechaUltimaSincronizacion);
                    datos = SincronizacionServidor.Leer(TablasZona(), t => desde, SincronizacionServidor.DeZona(CentroDeRevision(codigoRevision), idZona), nuevas);
                }
                else
                {
                    DataRow disp = AlmacenServidor.Dispositivo(Dispositivo(gui) + "##" + tecnico["IdObjTecnico"], true);
                    // The login syncs before the app knows its device id: a device's first sync goes on from the login's.
                    DataRow previa = disp["FechaUltimaSincronizacion"] != DBNull.Value ? disp : AlmacenServidor.Dispositivo("##" + tecnico["IdObjTecnico"], false) ?? disp;
                    DateTime desde = completa || previa["FechaUltimaSincronizacion"] == DBNull.Value ? DateTime.MinValue : (DateTime)previa["FechaUltimaSincronizacion"];
                    if (!completa && !string.IsNullOrEmpty(fechaUltimaSincronizacion))
                        desde = Fecha(fechaUltimaSincronizacion);
                    datos = ComoGeneral(SincronizacionServidor.Leer(TablasGenerales(), t => desde, SincronizacionServidor.DelTecnico((int)tecnico["IdObjTecnico"]), completa ? null : nuevas));
                    disp["IdObjTecnico"] = tecnico["IdObjTecnico"];
                    disp["FechaUltimaSincronizacion"] = ahora;
                }
                if (!completa)
                    Unir(datos, eco);
                AlmacenServidor.Guardar();
                fechaUltimaSincronizacion = FechaO(ahora);
                requiereSincronizarZona = false;
                mensaje = "OK";
                return A(datos);
            }
        }

        /// <summary>Several revision zones at once: each one as in SincronizarAndroidBinario2.</summary>
        public DataSyncroZona[] SincronizarAndroidBinario2Multiple(DataSyncroZona[] zonas, string usuario, string password, DateTime fechaDesde, DateTime fechaHasta, bool completa, ref string mensaje)
        {
            if (Usuario(usuario, password, ref mensaje) == null)
                return null;
            var resultado = new List<DataSyncroZona>();
            foreach (DataSyncroZona z in zonas ?? new DataSyncroZona[0])
            {
                string fecha = z.FechaUltimaSincronizacionZona, msg = z.MensajeServidor, msgPrivoLor = "";
                DataSet retornos = null;
                bool requiere = false;
                byte[] b = SincronizarAndroidBinario2(z.Bytes, usuario, password, fechaDesde, fechaHasta, completa, z.CodigoRevision, z.IdZona, ref fecha, ref msg, false, ref retornos, ref requiere, (z.GUI ?? "") + "##" + z.IdDispositivo, ref msgPrivoLor);
                resultado.Add(new DataSyncroZona { IdZona = z.IdZona, DescripcionZona = z.DescripcionZona, CodigoRevision = z.CodigoRevision, GUI = z.GUI ?? "", IdDispositivo = z.IdDispositivo, BytesServidor = b, DsRetorno = retornos, MensajeServidor = msg, MensajeprivoLor = msgPrivoLor, FechaUltimaSincronizacionZona = fecha, RequiereSincronizarZona = requiere, Porc = 100, PorcGeneral = 100 });
            }
            mensaje = "OK";
            return resultado.ToArray();
        }

        /// <summary>
        /// Applies the client's changes [A] and answers [A] with the echo of its new rows and the
        /// tables asked for: each one's rows changed since its date (every row without a date), with
        /// TablaSincronizar and RegistroEliminado (rows deleted since).
        /// </summary>
        public byte[] SincronizarAndroidBinarioTablas3(byte[] bytes, TableSyncro[] tablas, string usuario, string password, DateTime fechaDesde, DateTime fechaHasta, bool completa, ref string mensaje, bool validarUsuario, ref DataSet dsRevision, string gui, ref string mensajeprivoLor)
        {
            lock (AlmacenServidor.LOCK)
            {
                DataRow tecnico = Usuario(usuario, password, ref mensaje);
                if (tecnico == null)
                    return null;
                dsRevision = new DataSet("Retornos");
                var nuevas = new List<DataRow>();
                DataSet eco = SincronizacionServidor.Aplicar(DeA(bytes), dsRevision, nuevas, Paquete(gui));
                var fechas = new Dictionary<string, DateTime>();
                foreach (TableSyncro t in tablas ?? new TableSyncro[0])
                    if (AlmacenServidor.Ds.Tables.Contains(SincronizacionServidor.NombreServidor(t.NombreTabla)))
                        fechas[SincronizacionServidor.NombreServidor(t.NombreTabla)] = Fecha(t.FechaUltimaSincronizacion);
                if (fechas.Count > 0 && !fechas.ContainsKey("TablaSincronizar") && AlmacenServidor.Ds.Tables.Contains("TablaSincronizar"))
                    fechas["TablaSincronizar"] = DateTime.MinValue;
                var pedidas = AlmacenServidor.TablasApp().Where(t => fechas.ContainsKey(t.TableName)).ToList();
                DataSet datos = SincronizacionServidor.Leer(pedidas, t => fechas[t.TableName], SincronizacionServidor.DelTecnico((int)tecnico["IdObjTecnico"]), nuevas);
                if (tablas != null && tablas.Any(t => t.NombreTabla == "RegistroEliminado"))
                    datos.Tables.Add(SincronizacionServidor.Eliminados(pedidas, t => fechas[t.TableName]));
                Unir(datos, eco);
                if (tablas != null && tablas.Any(t => t.NombreTabla == "EquipamientoGeneral"))
                    ComoGeneral(datos);
                AlmacenServidor.Guardar();
                mensaje = "OK";
                return A(datos);
            }
        }

        /// <summary>The older sync: changes [B] in, the technician's changed general rows [X] out.</summary>
        public byte[] SincronizarAndroidBinario(byte[] bytes, string usuario, string password, DateTime fechaDesde, DateTime fechaHasta, bool completa, ref string mensaje, bool validarUsuario, ref DataSet dsRevision, string gui)
        {
            string fecha = "", msgPrivoLor = "";
            bool requiere = false;
            byte[] a = SincronizarAndroidBinario2(A(DeB(bytes)), usuario, password, fechaDesde, fechaHasta, completa, "", 0, ref fecha, ref mensaje, validarUsuario, ref dsRevision, ref requiere, gui, ref msgPrivoLor);
            return a == null ? null : X(DeA(a));
        }

        /// <summary>The oldest sync: changes [X] in, [X] out.</summary>
        public byte[] SincronizarAndroid(byte[] bytes, string usuario, string password, DateTime fechaDesde, DateTime fechaHasta, bool completa, ref string mensaje)
        {
            string fecha = "", msgPrivoLor = "";
            bool requiere = false;
            DataSet retornos = null;
            byte[] a = SincronizarAndroidBinario2(A(DeX(bytes) ?? new DataSet()), usuario, password, fechaDesde, fechaHasta, completa, "", 0, ref fecha, ref mensaje, true, ref retornos, ref requiere, "", ref msgPrivoLor);
            return a == null ? null : X(DeA(a));
        }

        /// <summary>A revision zone's data [A]: its rows changed since fechaUltimaSincronizacion.</summary>
        public byte[] GetDatosRevisionCentro2(string usuario, string password, int idCentro, DateTime fechaRevision, int idPeriodicidad, int idZona, string codigoRevision, ref string fechaUltimaSincronizacion, ref DataSet dsRevision, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DateTime desde = Fecha(fechaUltimaSincronizacion), ahora = DateTime.UtcNow;
                DataSet datos = SincronizacionServidor.Leer(TablasZona(), t => desde, SincronizacionServidor.DeZona(idCentro, idZona));
                dsRevision = new DataSet("Retornos");
                fechaUltimaSincronizacion = FechaO(ahora);
                mensaje = "OK";
                return A(datos);
            }
        }

        public byte[][] GetDatosRevisionCentro2Multiple(string usuario, string password, int idCentro, DateTime fechaRevision, int[] idPeriodicidades, int[] idZonas, string codigoRevision, ref string[] fechasUltimaSincronizacion, ref string mensaje)
        {
            Conexion();
            var resultado = new List<byte[]>();
            for (int i = 0; i < (idZonas ?? new int[0]).Length; i++)
            {
                string fecha = fechasUltimaSincronizacion != null && i < fechasUltimaSincronizacion.Length ? fechasUltimaSincronizacion[i] : "";
                DataSet retornos = null;
                byte[] b = GetDatosRevisionCentro2(usuario, password, idCentro, fechaRevision, idPeriodicidades != null && i < idPeriodicidades.Length ? idPeriodicidades[i] : 0, idZonas[i], codigoRevision, ref fecha, ref retornos, ref mensaje);
                if (b == null)
                    return null;
                resultado.Add(b);
                if (fechasUltimaSincronizacion != null && i < fechasUltimaSincronizacion.Length)
                    fechasUltimaSincronizacion[i] = fecha;
            }
            return resultado.ToArray();
        }

        /// <summary>The last closed revision of a centre's zone and its results [X].</summary>
        public byte[] GetDatosRevisionAnteriorCentro(string usuario, string password, int idCentro, int idZona, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataSet datos = SincronizacionServidor.Leer(TablasZona().Where(t => t.TableName == "Revision" || t.TableName == "ResultadoRevision"), t => DateTime.MinValue, SincronizacionServidor.DeZona(idCentro, idZona));
                DataTable rev = datos.Tables["Revision"];
                if (rev != null)
                {
                    DataRow ultima = rev.AsEnumerable().Where(r => rev.Columns.Contains("cerrado") && r["cerrado"] != DBNull.Value && Convert.ToInt32(r["cerrado"]) == 1)
                        .OrderByDescending(r => r["fechaRevision"]?.ToString()).FirstOrDefault();
                    foreach (DataRow r in rev.Rows.Cast<DataRow>().Where(r => r != ultima).ToList())
                        rev.Rows.Remove(r);
                    DataTable res = datos.Tables["ResultadoRevision"];
                    if (res != null)
                        foreach (DataRow r in res.Rows.Cast<DataRow>().Where(r => ultima == null || !Equals(Convert.ToInt64(r["IdObjRevision"]), Convert.ToInt64(ultima["IdObjeto"]))).ToList())
                            res.Rows.Remove(r);
                }
                mensaje = "OK";
                return X(datos);
            }
        }

        /// <summary>The centre's revision history (RevisionHistoricoCentro) [X].</summary>
        public byte[] GetHistoricoRevisionesCentro(string usuario, string password, int idCentro, DateTime fechaUltimaRevision, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataSet datos = SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == "RevisionHistoricoCentro"), t => DateTime.MinValue,
                    r => Convert.ToInt32(r["IdObjCentro"]) == idCentro);
                mensaje = "OK";
                return X(datos);
            }
        }

        /// <summary>The results of a centre's revisions (Revision, ResultadoRevision) [X].</summary>
        public byte[] GetDatosResultadoRevisionCentro(string usuario, string password, int idCentro, DateTime fechaRevision, int idPeriodicidad, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataSet datos = SincronizacionServidor.Leer(TablasZona().Where(t => t.TableName == "Revision" || t.TableName == "ResultadoRevision"), t => DateTime.MinValue, SincronizacionServidor.DeZona(idCentro, 0));
                mensaje = "OK";
                return X(datos);
            }
        }

        /// <summary>One table of a centre's zone [P]; dsListadoTablas names it ("Tablas", column "tabla").</summary>
        public byte[] GetDatosTabla(string usuario, string password, int idCentro, DateTime fechaRevision, int idZona, string tabla, ref DataSet dsListadoTablas, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataSet datos = SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == tabla), t => DateTime.MinValue, SincronizacionServidor.DeZona(idCentro, idZona));
                dsListadoTablas = new DataSet();
                DataTable lista = dsListadoTablas.Tables.Add("Tablas");
                lista.Columns.Add("tabla", typeof(string));
                foreach (DataTable t in datos.Tables)
                    lista.Rows.Add(t.TableName);
                MemoryStream ms = new MemoryStream();
                ProtoBuf.Data.DataSerializer.Serialize(ms, datos);
                mensaje = "OK";
                return oSerializador.Comprimir(ms.ToArray());
            }
        }

        /// <summary>
        /// Rows of a table whose campo starts with texto (and that pass filtro, an expression on
        /// the table), at most top of them [X, table 0].
        /// </summary>
        public byte[] Search(string texto, string tabla, string campo, string filtro, int top, string usuario, string password, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataTable t = AlmacenServidor.Ds.Tables[tabla];
                if (t == null)
                {
                    mensaje = "No existe la tabla " + tabla;
                    return null;
                }
                string patron = (texto ?? "").Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
                string expr = "Convert(" + campo.Replace("a.", "") + ", 'System.String') LIKE '" + patron + "%'";
                if (!string.IsNullOrEmpty(filtro))
                    expr += " AND " + filtro;
                DataSet datos = new DataSet("Servidor");
                DataTable r = t.Clone();
                foreach (DataRow f in t.Select(expr).Take(top > 0 ? top : int.MaxValue))
                    r.ImportRow(f);
                datos.Tables.Add(r);
                datos.AcceptChanges();
                mensaje = "OK";
                return X(datos);
            }
        }

        /// <summary>The company's name: the first row of Empresa.</summary>
        public string GetNombreClienteConectado(ref string mensaje)
        {
            Conexion();
            lock (AlmacenServidor.LOCK)
            {
                DataTable t = AlmacenServidor.Ds.Tables["Empresa"];
                mensaje = "";
                return t != null && t.Rows.Count > 0 ? t.Rows[0]["nombre"] as string ?? "" : "";
            }
        }

        /// <summary>The zone of a centre with that code: its id and description.</summary>
        public bool GetZonaCentro(string usuario, string password, string codigoZona, int idCentro, string codigoRevision, ref int idZona, ref string descripcionZona, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return false;
                DataRow z = AlmacenServidor.Ds.Tables["Zona"].AsEnumerable().FirstOrDefault(r => string.Equals((r["codigo"] as string)?.Trim(), codigoZona?.Trim(), StringComparison.OrdinalIgnoreCase)
                    && Convert.ToInt32(r["IdObjCentro"]) == idCentro);
                if (z == null)
                {
                    mensaje = "No existe la zona " + codigoZona + " en el centro";
                    return false;
                }
                idZona = Convert.ToInt32(z["IdObjeto"]);
                descripcionZona = z["descripcion"] as string ?? "";
                mensaje = "";
                return true;
            }
        }

        /// <summary>The equipment types of a centre's zones (TipoEquipamientoZona).</summary>
        public DataSet GetTipoEquipamientoZonaCentro(string usuario, string password, int idCentro, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                mensaje = "";
                return SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == "TipoEquipamientoZona"), t => DateTime.MinValue, r => Convert.ToInt32(r["IdObjCentro"]) == idCentro);
            }
        }

        /// <summary>A centre's equipment (Equipamiento); datos holds clave:valor pairs joined by &amp;, pIdCentro the centre.</summary>
        public DataSet MetodoGetSincFiltroEquipoMasivo(string usuario, string password, string datos, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                int idCentro = Convert.ToInt32(datos.Split('&').Select(p => p.Split(new[] { ':' }, 2)).First(p => p[0] == "pIdCentro")[1]);
                mensaje = "OK";
                return SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == "Equipamiento"), t => DateTime.MinValue, r => Equals(r["IdObjCentro"], idCentro));
            }
        }

        /// <summary>The configuration rows [A].</summary>
        public byte[] GetExtraData(ref string mensaje)
        {
            Conexion();
            lock (AlmacenServidor.LOCK)
            {
                mensaje = "OK";
                return A(SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == "Config"), t => DateTime.MinValue, r => true));
            }
        }
    }
}
