// Stands in for the company's server: the types its SOAP proxy (the web reference
// Negocio.WebReference) carries, with the members the app reads and writes.
using System.Data;

namespace Negocio.WebReference
{
    /// <summary>A table the client asks for, with the date it last got its changes ("o" text).</summary>
    public class TableSyncro
    {
        public string NombreTabla { get; set; }
        public string FechaUltimaSincronizacion { get; set; }
    }

    /// <summary>One revision zone sent and answered in SincronizarAndroidBinario2Multiple.</summary>
    public class DataSyncroZona
    {
        public byte[] Bytes { get; set; }
        public byte[] BytesServidor { get; set; }
        public string GUI { get; set; }
        public string CodigoRevision { get; set; }
        public string DescripcionZona { get; set; }
        public int IdZona { get; set; }
        public string IdDispositivo { get; set; }
        public int VersionDatos { get; set; }
        public int VersionInstalada { get; set; }
        public string FechaUltimaSincronizacionZona { get; set; }
        public string MensajeServidor { get; set; }
        public string MensajeprivoLor { get; set; }
        public DataSet DsRetorno { get; set; }
        public double Porc { get; set; }
        public double PorcGeneral { get; set; }
        public bool RequiereSincronizarZona { get; set; }
    }

    /// <summary>A document linked to another one (GetListadoDocumentosVinculados).</summary>
    public class DocumentoVinculado
    {
        public string Tipo { get; set; }
        public string Codigo { get; set; }
        public System.DateTime Fecha { get; set; }
        public string Cliente_Proveedor { get; set; }
    }
}
