using System;
using System.Data;

namespace Datos
{
    /// <summary>
    /// Changes sent to the server and not yet confirmed, kept with the GUI of that send so the
    /// same send can be repeated.
    /// </summary>
    [Serializable]
    public class ArchivoCambiosPendientes
    {
        public DataSet Ds { get; set; }

        public string Gui { get; set; }
    }
}
