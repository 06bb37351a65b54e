// Stands in for the company's server: its calls about documents, orders, customers and devices
// (the SOAP proxy Negocio.WebReference.Service), answered from the server's store. The URLs it
// gives are made from the Url the proxy has and the document's data; the equipment's history
// sheet is a PDF written with PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Negocio.WebReference
{
    public partial class Service
    {
        string Base() => _url.Contains('/') && _url.LastIndexOf('/') > _url.IndexOf("//") + 1 ? _url.Substring(0, _url.LastIndexOf('/')) : _url;
        static string Q(object v) => Uri.EscapeDataString(Convert.ToString(v, CultureInfo.InvariantCulture) ?? "");

        static DataRow Fila(string tabla, string columna, object valor)
        {
            DataTable t = AlmacenServidor.Ds.Tables[tabla];
            if (t == null || !t.Columns.Contains(columna))
                return null;
            return t.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && string.Equals(Convert.ToString(r[columna], CultureInfo.InvariantCulture)?.Trim(), Convert.ToString(valor, CultureInfo.InvariantCulture)?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        static string Nombre(DataRow cliente) => cliente == null ? "" : (cliente["razonsocial"] as string ?? cliente["nbcomercial"] as string ?? "");

        /// <summary>The delivery note of a revision (and an order): its URL.</summary>
        public string GenerarAlbaran(string usuario, string password, string codigoRevision, int idPedido, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataRow rev = Fila("RevisionPlanificadaTecnico", "Codigo", codigoRevision);
                DataRow pedido = idPedido == 0 ? null : Fila("ServidorPedido", "IdObjeto", idPedido);
                if (rev == null || (idPedido != 0 && pedido == null))
                {
                    mensaje = rev == null ? "No existe la revision " + codigoRevision : "No existe el pedido " + idPedido;
                    return null;
                }
                DataRow centro = Fila("Centro", "IdObjeto", rev["IdObjCentro"]);
                mensaje = "OK";
                return Base() + "/albaran?revision=" + Q(codigoRevision) + "&centro=" + Q(centro?["codigo"]) + "&cliente=" + Q(centro?["idObjCliente"])
                    + (pedido == null ? "" : "&pedido=" + Q(pedido["Codigo"]));
            }
        }

        /// <summary>The purchase note of an expense: its URL.</summary>
        public string GenerarAlbaranGasto(string usuario, string password, int idGasto, int idEmpresa, bool completarPedido, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataRow gasto = Fila("GastoActividad", "IdObjeto", idGasto);
                if (gasto == null)
                {
                    mensaje = "No existe el gasto " + idGasto;
                    return null;
                }
                mensaje = "OK";
                return Base() + "/albarancompra?gasto=" + Q(gasto.Table.Columns.Contains("Codigo") ? gasto["Codigo"] : idGasto) + "&empresa=" + Q(idEmpresa) + "&completar=" + (completarPedido ? "1" : "0");
            }
        }

        /// <summary>The URL of a page of the sales system for a document, customer and centre.</summary>
        public string GenerarUrl(string usuario, string password, string clasePrivoLor, string claseTelrator, string idTelrator, string idCliente, string idCentro, int idPrivoLor, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataRow centro = string.IsNullOrEmpty(idCentro) ? null : Fila("Centro", "IdObjeto", idCentro);
                DataRow cliente = string.IsNullOrEmpty(idCliente) ? null : Fila("Cliente", "IdObjeto", idCliente);
                var partes = new List<string>();
                if (!string.IsNullOrEmpty(claseTelrator)) partes.Add("clase=" + Q(claseTelrator));
                if (!string.IsNullOrEmpty(idTelrator)) partes.Add("documento=" + Q(idTelrator));
                if (idPrivoLor != 0) partes.Add("id=" + Q(idPrivoLor));
                if (cliente != null) partes.Add("cliente=" + Q(cliente["IdObjeto"]) + "&nombre=" + Q(Nombre(cliente)));
                if (centro != null) partes.Add("centro=" + Q(centro["codigo"]));
                mensaje = "OK";
                return Base() + "/" + Q(clasePrivoLor) + (partes.Count > 0 ? "?" + string.Join("&", partes) : "");
            }
        }

        /// <summary>The sales orders of a revision (ServidorPedido.CodigoRevision); success is an empty message.</summary>
        public DocumentoVinculado[] GetListadoDocumentosVinculados(string usuario, string password, int tipoDocumento, string codigoDocumento, int tipoClase, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                mensaje = "";
                DataTable t = AlmacenServidor.Ds.Tables["ServidorPedido"];
                if (t == null)
                    return new DocumentoVinculado[0];
                return t.AsEnumerable().Where(r => r["CodigoRevision"] as string == codigoDocumento).Select(r => new DocumentoVinculado
                {
                    Tipo = "Pedido",
                    Codigo = r["Codigo"] as string,
                    Fecha = r["Fecha"] == DBNull.Value ? DateTime.MinValue : (DateTime)r["Fecha"],
                    Cliente_Proveedor = Nombre(Fila("Cliente", "IdObjeto", r["IdObjCliente"]))
                }).ToArray();
            }
        }

        public bool VerificaPedidoAprobado(string usuario, string password, int idPedido, ref string mensaje)
        {
            return Pedido(usuario, password, idPedido, ref mensaje, p => p["Aprobado"] != DBNull.Value && Convert.ToInt32(p["Aprobado"]) == 1);
        }

        public bool TieneLineasPedidoVenta(string usuario, string password, int idPedido, ref string mensaje)
        {
            return Pedido(usuario, password, idPedido, ref mensaje, p => AlmacenServidor.Ds.Tables["ServidorPedidoLinea"]?.AsEnumerable().Any(l => Convert.ToInt32(l["IdObjPedido"]) == idPedido) == true);
        }

        bool Pedido(string usuario, string password, int idPedido, ref string mensaje, Func<DataRow, bool> respuesta)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return false;
                DataRow p = Fila("ServidorPedido", "IdObjeto", idPedido);
                mensaje = p == null ? "No existe el pedido " + idPedido : "";
                return p != null && respuesta(p);
            }
        }

        /// <summary>The components of a kit in an order: rows of StockMovilComponenteKit with that
        /// kit, warehouse and order (IdPedidoKit).</summary>
        public DataTable GetComponentesKitPedido(string usuario, string password, string codigoArticulo, int idAlmacen, int idPedido, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                mensaje = "";
                DataSet ds = SincronizacionServidor.Leer(AlmacenServidor.TablasApp().Where(t => t.TableName == "StockMovilComponenteKit"), t => DateTime.MinValue,
                    r => r["CodigoArticuloKit"] as string == codigoArticulo && Convert.ToInt32(r["IdAlmacen"]) == idAlmacen && r["IdPedidoKit"] != DBNull.Value && Convert.ToInt32(r["IdPedidoKit"]) == idPedido);
                DataTable t = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable("StockMovilComponenteKit");
                ds.Tables.Remove(t);
                return t;
            }
        }

        /// <summary>Keeps the push token of a device and its technician.</summary>
        public string RegistrarTokenDispositivo(string idDispositivo, int idTecnico, string token, ref string mensaje)
        {
            Conexion();
            lock (AlmacenServidor.LOCK)
            {
                if (Fila("TecnicoGrupoTecnico", "IdObjTecnico", idTecnico) == null)
                {
                    mensaje = "No existe el tecnico " + idTecnico;
                    return "";
                }
                DataRow d = AlmacenServidor.Dispositivo(idDispositivo, true);
                d["IdObjTecnico"] = idTecnico;
                d["Token"] = token;
                AlmacenServidor.Guardar();
                mensaje = "OK";
                return "OK";
            }
        }

        /// <summary>A customer's risk: its balance over its limit (lriesgo) blocks, with a message.</summary>
        public bool GetRiesgosCliente(string idCliente, int idEmpresa, string tipoEntidad, ref bool bloquearOperacion, ref string mensajeRiesgo)
        {
            Conexion();
            lock (AlmacenServidor.LOCK)
            {
                DataRow c = Fila("Cliente", "IdObjeto", idCliente);
                if (c == null)
                    return false;
                decimal limite = c["lriesgo"] == DBNull.Value ? 0 : Convert.ToDecimal(c["lriesgo"]);
                decimal saldo = c["saldo"] == DBNull.Value ? 0 : Convert.ToDecimal(c["saldo"]);
                bloquearOperacion = limite > 0 && saldo > limite;
                mensajeRiesgo = bloquearOperacion ? "El cliente " + Nombre(c) + " supera su limite de riesgo (" + saldo.ToString("0.00", CultureInfo.InvariantCulture) + " de " + limite.ToString("0.00", CultureInfo.InvariantCulture) + ")" : "";
                return bloquearOperacion;
            }
        }

        /// <summary>Tables of an equipment's history, each shown when its option is on.</summary>
        static List<(string tabla, string titulo)> Historia(bool revision, bool correctivo, bool inventario, bool traspasos, bool instalaciones, bool taller)
        {
            var l = new List<(string, string)>();
            if (revision) l.Add(("ResultadoRevision", "Revision"));
            if (correctivo) l.Add(("AccionCorrectivaEquipamiento", "Accion correctiva"));
            if (inventario) l.Add(("TrackingEquipamiento", "Inventario"));
            if (traspasos) l.Add(("RecogidaEquipamiento", "Recogida"));
            if (instalaciones) l.Add(("EntregaEquipamiento", "Instalacion"));
            if (taller) l.Add(("TallerEquipamiento", "Taller"));
            return l;
        }

        /// <summary>The history sheet (PDF) of one piece of equipment.</summary>
        public byte[] GetHojaVida(string usuario, string password, int idEquipo, int idSeguimiento, bool mostrarZonas, string fechaInicio, string fechaFin, bool mostrarRevision, bool mostrarAccionCorrectiva, bool mostrarAccionPeriodica, bool mostrarInventario, bool mostrarTranspasosCentroCliente, bool mostrarInstalaciones, bool mostrarTrabajosTaller, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataRow eq = Fila("Equipamiento", "IdObjeto", idEquipo);
                if (eq == null)
                {
                    mensaje = "No existe el equipo " + idEquipo;
                    return null;
                }
                var lineas = Lineas(new[] { (long)idEquipo }, Historia(mostrarRevision, mostrarAccionCorrectiva, mostrarInventario, mostrarTranspasosCentroCliente, mostrarInstalaciones, mostrarTrabajosTaller), fechaInicio, fechaFin);
                mensaje = "OK";
                return Pdf("Hoja de vida del equipo " + Texto(eq, "codigo") + " " + Texto(eq, "descripcion"), lineas);
            }
        }

        /// <summary>The history sheet (PDF) of the equipment of a centre's zones (or systems).</summary>
        public byte[] GetHojaVidaCentroSistema(string usuario, string password, int idCentro, int[] idZonas, int[] idSistemas, string[] descripcionSistemas, bool mostrarZonas, string fechaInicio, string fechaFin, bool mostrarRevision, bool mostrarAccionCorrectiva, bool mostrarInstalaciones, bool mostrarInventario, bool mostrarTranspasosCentroCliente, ref string mensaje)
        {
            lock (AlmacenServidor.LOCK)
            {
                if (Usuario(usuario, password, ref mensaje) == null)
                    return null;
                DataRow centro = Fila("Centro", "IdObjeto", idCentro);
                DataTable eqs = AlmacenServidor.Ds.Tables["Equipamiento"];
                if (centro == null || eqs == null)
                {
                    mensaje = "No existe el centro " + idCentro;
                    return null;
                }
                long[] ids = eqs.AsEnumerable().Where(r => Convert.ToInt32(r["IdObjCentro"]) == idCentro
                        && (idZonas == null || idZonas.Length == 0 || idZonas.Contains(Convert.ToInt32(r["IdObjZona_Centro"])))
                        && (idSistemas == null || idSistemas.Length == 0 || idSistemas.Contains(Convert.ToInt32(r["IdObjTipoEquipamiento"]))))
                    .Select(r => Convert.ToInt64(r["IdObjeto"])).ToArray();
                var lineas = Lineas(ids, Historia(mostrarRevision, mostrarAccionCorrectiva, mostrarInventario, mostrarTranspasosCentroCliente, mostrarInstalaciones, false), fechaInicio, fechaFin);
                mensaje = "OK";
                return Pdf("Hoja de vida del centro " + Texto(centro, "codigo") + " " + Texto(centro, "descripcion"), lineas);
            }
        }

        static string Texto(DataRow r, string columna) => r.Table.Columns.Contains(columna) ? Convert.ToString(r[columna], CultureInfo.InvariantCulture) : "";

        /// <summary>One line per history row: date, kind, the document's code, equipment and notes.</summary>
        static List<string> Lineas(long[] equipos, List<(string tabla, string titulo)> tablas, string fechaInicio, string fechaFin)
        {
            CultureInfo es = new CultureInfo("es-ES");
            DateTime desde = DateTime.TryParse(fechaInicio, es, DateTimeStyles.None, out DateTime d1) ? d1 : DateTime.MinValue;
            DateTime hasta = DateTime.TryParse(fechaFin, es, DateTimeStyles.None, out DateTime d2) ? d2.AddDays(1) : DateTime.MaxValue;
            var lineas = new List<(DateTime, string)>();
            foreach (var (tabla, titulo) in tablas)
            {
                DataTable t = AlmacenServidor.Ds.Tables[tabla];
                if (t == null || !t.Columns.Contains("IdObjEquipamiento"))
                    continue;
                foreach (DataRow r in t.Rows)
                {
                    if (r.RowState == DataRowState.Deleted || r["IdObjEquipamiento"] == DBNull.Value || !equipos.Contains(Convert.ToInt64(r["IdObjEquipamiento"])))
                        continue;
                    // the document the row belongs to: the column IdObjX naming a table X with a code
                    DataRow doc = t.Columns.Cast<DataColumn>().Where(c => c.ColumnName.StartsWith("IdObj", StringComparison.OrdinalIgnoreCase) && c.ColumnName.Length > 5 && r[c] != DBNull.Value)
                        .Select(c => Fila(c.ColumnName.Substring(5), "IdObjeto", r[c])).FirstOrDefault(x => x != null && x.Table.Columns.Contains("codigo") && x.Table.TableName != "Equipamiento");
                    DateTime fecha = FechaDe(r) ?? (doc == null ? null : FechaDe(doc)) ?? DateTime.MinValue;
                    if (fecha < desde || fecha >= hasta)
                        continue;
                    string notas = string.Join(" ", new[] { "valorrevision", "observacion", "tipoaveria", "solucion" }.Select(c => Texto(r, c)).Where(s => s != "" && s != "NULL"));
                    lineas.Add((fecha, (fecha == DateTime.MinValue ? "          " : fecha.ToString("dd/MM/yyyy")) + "  " + titulo + " " + (doc == null ? "" : Texto(doc, "codigo"))
                        + "  equipo " + r["IdObjEquipamiento"] + (notas == "" ? "" : "  " + notas)));
                }
            }
            return lineas.OrderBy(l => l.Item1).Select(l => l.Item2).ToList();
        }

        static DateTime? FechaDe(DataRow r)
        {
            foreach (string c in new[] { "fecharegistro", "fechaRevision", "fechaPrevista", "fecha" })
                if (r.Table.Columns.Contains(c) && r[c] != DBNull.Value)
                {
                    if (r[c] is DateTime)
                        return (DateTime)r[c];
                    if (DateTime.TryParse(r[c].ToString(), new CultureInfo("es-ES"), DateTimeStyles.None, out DateTime g))
                        return g;
                }
            return null;
        }

        /// <summary>A plain PDF: the title and one line per row, on as many pages as needed.</summary>
        static byte[] Pdf(string titulo, List<string> lineas)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FuenteDelSistema();
            PdfDocument doc = new PdfDocument();
            doc.Info.Title = titulo;
            XFont fTitulo = new XFont("Sans", 14), fTexto = new XFont("Sans", 9);
            XGraphics g = null;
            double y = 0;
            if (lineas.Count == 0)
                lineas = new List<string> { "Sin registros en el periodo" };
            foreach (string l in lineas)
            {
                if (g == null || y > 800)
                {
                    g?.Dispose();
                    g = XGraphics.FromPdfPage(doc.AddPage());
                    g.DrawString(titulo, fTitulo, XBrushes.Black, 40, 50);
                    y = 80;
                }
                g.DrawString(l, fTexto, XBrushes.Black, 40, y);
                y += 14;
            }
            g.Dispose();
            MemoryStream ms = new MemoryStream();
            doc.Save(ms);
            return ms.ToArray();
        }

        /// <summary>PDFsharp needs the font's file: the first TrueType font of this machine.</summary>
        class FuenteDelSistema : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo("Sistema");

            public byte[] GetFont(string faceName)
            {
                string archivo = new[] { "/usr/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) }.Where(Directory.Exists)
                    .SelectMany(d => Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories)).OrderBy(f => !f.Contains("Sans")).ThenBy(f => Path.GetFileName(f).Length).FirstOrDefault();
                if (archivo == null)
                    throw new Exception("No hay fuentes TrueType en esta maquina para escribir el PDF");
                return File.ReadAllBytes(archivo);
            }
        }
    }
}
