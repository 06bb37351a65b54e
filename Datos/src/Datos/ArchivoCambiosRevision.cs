using System;

namespace Datos
{
    /// <summary>
    /// Pending-change set of one revision file: the same as ArchivoCambios, plus the id of the
    /// revision file the changes belong to.
    /// </summary>
    [Serializable]
    public class ArchivoCambiosRevision : ArchivoCambios
    {
        public string IdArchivoRevision { get; set; }
    }
}
