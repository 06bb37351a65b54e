namespace Entidades
{
    /// <summary>A row of an equipment's planned-revision history, as listed in the corrective form's alerts.</summary>
    public class HistoricoRevisionPlanificacion
    {
    }
}
