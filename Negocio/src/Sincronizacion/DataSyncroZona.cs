using System;
using System.Data;

namespace Sincronizacion
{
    /// <summary>
    /// One revision zone in a multiple sync, on the client side: what is sent (Bytes, DsEnviado)
    /// and what the server answers (BytesServidor, DsServer, DsRetorno, messages and progress).
    /// </summary>
    public class DataSyncroZona
    {
        public byte[] Bytes { get; set; }
        public byte[] BytesServidor { get; set; }
        public string GUI { get; set; }
        public string CodigoRevision { get; set; }
        public string DescripcionZona { get; set; }
        public int IdZona { get; set; }
        public string IdDispositivo { get; set; }
        public DateTimeOffset? FechaUltimaSincro { get; set; }
        public string MensajeServidor { get; set; }
        public string MensajeprivoLor { get; set; }
        public DataSet DsEnviado { get; set; }
        public DataSet DsServer { get; set; }
        public DataSet DsRetorno { get; set; }
        public double Porc { get; set; }
        public double PorcGeneral { get; set; }
        public bool RequiereSincronizarZona { get; set; }
    }
}
