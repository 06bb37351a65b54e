using System;
using System.Data;

namespace Datos
{
    /// <summary>
    /// Data file of one revision (a zone of a centre's inspection): the same as ArchivoDat, plus
    /// the id of the revision file it belongs to and whether the revision is closed.
    /// </summary>
    [Serializable]
    public class ArchivoDatRevision : ArchivoDat
    {
        public string IdArchivoRevision { get; set; }

        public bool Cerrada { get; set; }

        /// <summary>
        /// A closed revision opens for reading only.
        /// </summary>
        public bool EsEditable
        {
            get { return !Cerrada; }
        }

        /// <summary>
        /// Accepts the revision's changes after a sync, as ArchivoDat.Commit does: every change
        /// when pTodo, otherwise the rows the server confirmed in pDatosConfirmar (all rows when
        /// it sent no confirmations).
        /// </summary>
        public bool CommitResultados(bool pTodo, DataSet pDatosEnviados = null, DataSet pDatosConfirmar = null)
        {
            return Commit(pTodo ? null : pDatosConfirmar);
        }
    }
}
