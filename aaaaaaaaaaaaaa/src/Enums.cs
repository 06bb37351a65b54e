namespace NAVISIONEnums
{
    /// <summary>The app's shared enumerations (flags stored as 0/1, dialog themes, revision and
    /// corrective states as the data keeps them).</summary>
    public static partial class Enums
    {
        public enum SiNo { NO = 0, SI = 1 }

        /// <summary>The theme a TelratorDialog is built with (passed as its kind).</summary>
        public enum Tema { AZUL = 1 }

        /// <summary>PreCerrado of a revision: 1 once pre-closing started.</summary>
        public enum PrecerradoTrabajo { NO_INICIADO = 0, INICIADO = 1 }

        public enum IDNotificaciones { SINCRONIZACION = 1 }

        /// <summary>The reviewed state of an equipment in a revision.</summary>
        public enum ResultadoRevision : byte { NoRevisado = 0, RevisadoParcial = 1, Revisado = 2 }

        public enum MensajesError { CERRADA_POR_MAESTRO = 1 }

        /// <summary>How an attribute's values are given (TipoValores).</summary>
        public enum TipoValoresAtributoRevision { Valor = 0 }

        /// <summary>IdObjEstadoCorrectivo: 3 completed by the technician (Entidades.Enumerados).</summary>
        public enum EstadoCorrectivo { Completado = 3, CompletadoSinResultado = 5 }
    }
}
