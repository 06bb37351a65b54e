namespace Entidades
{
    /// <summary>
    /// Contract for a material line used by a technician; it carries no persistence mapping of its
    /// own, so implementers supply column names.
    /// </summary>
    public interface IMaterial
    {
        int IdObjeto { get; set; }
        int IdObjRevision { get; set; }
        int IdObjTecnico { get; set; }
        string Tecnico { get; set; }
        int IdObjEquipamiento { get; set; }
        string IdObjProducto { get; set; }
        double Cantidad { get; set; }
        string Observaciones { get; set; }
        string Descripcion { get; set; }
        string Marca { get; set; }
        string Modelo { get; set; }
        /// <summary>
        /// DescontadoStock is a byte flag rather than a bool, matching the byte flags used by the
        /// entity classes.
        /// </summary>
        byte DescontadoStock { get; set; }
        string CodigoRevision { get; set; }
        int IdObjAlmacenprivoLor { get; set; }
        /// <summary>The revision of the equipment the line is added from (0: the general revision); not stored.</summary>
        int IdRevisionEquipo { get; set; }
    }
}
