/*
 * Holds shared request codes, a field name and the enums that classify documents linked to planner
 * items.
 */
using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The app's constants: photo request codes, document types (the planner's linked
    /// document types, Entidades.TipoItemPlanificador) and field names.</summary>
    public static class Constantes
    {
        /// <summary>
        /// The two camera codes differ, so an activity result can tell a corrective-action photo
        /// from an equipment photo.
        /// </summary>
        public const int IMAGEN_ACCION_CORRECTIVA_CAMARA = 3001;
        public const int IMAGEN_EQUIPO_CAMARA = 3002;
        public const string DB_FIELD_RESULTADO_REVISION_OBSERVACION = "Observacion";

        /// <summary>
        /// Most members take their value from TipoItemPlanificador, so casting between the two
        /// enums keeps the same number. Incidencia and PreventivoCambioEquipo use fixed literals
        /// instead.
        /// </summary>
        public enum TipoDocumentoVinculado
        {
            Preventivo = (int)TipoItemPlanificador.RevisionPlanificadaTecnico,
            Correctivo = (int)TipoItemPlanificador.AccionCorrectivaTecnico,
            Instalacion = (int)TipoItemPlanificador.AccionCorrectivaLab,
            Incidencia = 103,
            PreventivoCambioEquipo = 104,
            Recogida = (int)TipoItemPlanificador.Recogida,
            Taller = (int)TipoItemPlanificador.Taller,
            Entrega = (int)TipoItemPlanificador.Entrega,
            Aviso = (int)TipoItemPlanificador.AvisoCabecera
        }

        public enum TIPOS_DOCUMENTOS { ACCION_CORRECTIVA = (int)TipoItemPlanificador.AccionCorrectivaTecnico, PREVISION = 109 }

        public enum TIPOS_SOURCE { PREVISION = 3 }
    }
}
