namespace aaaaaaaaaaaaaa
{
    /// <summary>RevisionPlanificadaTecnico.EstadoAvance: 1 once any item of the revision is in progress or done
    /// (RevisionPlanificadaTecnicoNE.GetEstadoAvance), 0 before.</summary>
    public enum EstadoAvanceRevisionPlanificada { Pendiente = 0, EnProceso = 1 }
}
