namespace aaaaaaaaaaaaaa
{
    /// <summary>Pickup (1) or delivery (2): FichasRecogidaEntrega.tipoTrabajo.</summary>
    public enum HTrabajoRecogenEntregan { Recogida = 1, Entrega = 2 }

    /// <summary>IdObjEstadoRecogida of a pickup or delivery: new ones start at 1, open ones are below 3.</summary>
    public enum EstadoRecogidaEntrega { Pendiente = 1, Planificada = 2, Cumplida = 3, Cancelada = 4 }

    /// <summary>The inspection service the app syncs with (ConfigApp.SyncroprivoLor).</summary>
    public enum TipoprivoLor { Isif19 = 1, Movilshop = 2 }

    /// <summary>FichasCorrectivo.tipoOrdenTrabajo: 1 corrective, 2 installation.</summary>
    public enum TipoOrdenTrabajoEnum { AccionPreventiva = 1, Instalacion = 2 }

    public enum TipoOrdenTrabajoCorrectivo { Correctivo = 1, Instalacion = 2 }

    /// <summary>FichasCorrectivo.tipoOrdenTrabajo of Revisiones' form button: a work sheet, opened as a corrective (1).</summary>
    public enum TipoOrdenTrabajo { HOJA_TRABAJO = 1 }

    /// <summary>The kind of a pickup/delivery job (the planner's linked document types).</summary>
    public enum TipoObjetoEnum { Recogida = (int)Entidades.TipoItemPlanificador.Recogida, Entrega = (int)Entidades.TipoItemPlanificador.Entrega }

    public enum TipoMensaje { INFO = 0, ERROR = 1 }

    public enum TipoIconoMensaje { Info = 0, Error = 1 }

    /// <summary>Kinds of TelratorDialog a screen opens in landscape.</summary>
    public enum TIPO_ORIENTACION { HORIZONTAL = 15 }

    /// <summary>Which date a date picker sets (UIHelper.SeleccionarFecha's tipo).</summary>
    public enum TIPO_FECHA { DESDE = 1, HASTA = 2 }

    /// <summary>Request codes of screens opened for a result.</summary>
    public enum ActivityResult { EditAgregarEquipo = 1040 }

    public enum MenuActivityRequestCode { LISTADO_ACCIONES_CORRECTIVAS = 1000 }

    /// <summary>How an equipment's revision was made.</summary>
    public enum ESTADO_REVISION { MANUAL = 1, SEMIAUTOMATICO = 2 }

    /// <summary>IdObjEstadoCorrectivo: completed by the technician (3), closed in the office (4).</summary>
    public enum CorrectivoEstados { Completado = 3, CompletadoOFI = 4 }

    /// <summary>What a technician did on a corrective (OperacionTecnicoNE).</summary>
    public enum EnumOperacion { Creado = 1, AccionCorrectiva_ReAbierta = 2 }
}
