using Entidades;

namespace Negocio
{
    /// <summary>What the app's activity control passes when it carries work times over: the kind
    /// of job (the planner's document types) and where the time came from.</summary>
    public partial class RegistroTiempoTrabajoNE
    {
        public enum eTipoTrabajoRegistro
        {
            P90_TAREA = (int)TipoItemPlanificador.RevisionPlanificadaTecnico,
            P90_AVERIA = (int)TipoItemPlanificador.AccionCorrectivaTecnico,
            P90_INSTALACION = (int)TipoItemPlanificador.AccionCorrectivaLab,
            P90_RECOGIDA = (int)TipoItemPlanificador.Recogida,
            P90_ENTREGA = (int)TipoItemPlanificador.Entrega,
            P90_AVISO = (int)TipoItemPlanificador.AvisoCabecera
        }

        /// <summary>Activity tracking (OrigenDatoTrabajoRT.Programa360).</summary>
        public enum eTipoRegistro { SEGUIMIENTO = (int)OrigenDatoTrabajoRT.Programa360 }
    }
}
