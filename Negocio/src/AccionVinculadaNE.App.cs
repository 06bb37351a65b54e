namespace Negocio
{
    /// <summary>
    /// The kind of job an activity record is linked to (idObjTipoAccionVinculada), as the app's
    /// activity control (ControlActividad) reads and writes it. The values follow the program's
    /// document numbering (ConfigNE.eTipoDocumento); OTROORIGEN is an activity with no job.
    /// </summary>
    public partial class AccionVinculadaNE
    {
        public enum eTipoAccionVinculada : byte { REVISION = 1, CORRECTIVO, INSTCALACION90, AVISOS, RECOGIDA, ENTREGA, OTROORIGEN }
    }
}
