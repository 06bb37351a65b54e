/*
 * Saves the general sheet of a work order, either corrective (tipoOrdenTrabajo 1) or installation
 * (2), into the local corrective-action table, and reopens a closed order. GuardarFichaGeneral
 * reads the ids, dates and contact fields from the form or from the stored row on the calling
 * thread. A background task then checks client risk for new orders, writes the row, and adds a
 * planning row and a time header. It stores everything locally and may sync to the server. A
 * continuation on the UI thread reports missing fields, refreshes the form and the buttons, or
 * shows the risk dialog. The risk flags below live across calls, so confirming that dialog calls
 * the save again. abrir_correctivo confirms a reopening, resets the closure and signature fields
 * in the background, syncs, and then reloads the form.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Entidades;
using Negocio;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Plugin.Media;
using Plugin.Media.Abstractions;
using MediaFile = Plugin.Media.Abstractions.MediaFile;
using Environment = Android.OS.Environment;
using AndroidResource = Android.Resource;
    
namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Kept across calls: once true, later saves of a new order skip VerificarRiesgosCliente.
        /// It becomes true when the check returns no message, when the risk dialog is confirmed and
        /// after a successful save. The failure branch in the continuation sets it back to false.
        /// </summary>
        private bool bRiesgoAsumido;
        /// <summary>
        /// Goes false when the risk check reports an error or when the background save failed with
        /// ERROR_APP_PROCESS. The failure branch of the continuation shows its message and then
        /// sets it back to true.
        /// </summary>
        private bool bNoTieneError = true;
        /// <summary>
        /// Last message returned by the risk check; it is only overwritten when the check runs
        /// again. A non-empty message with no error and no block is what opens the confirmation
        /// dialog.
        /// </summary>
        private string sMensajeRiesgo = "";
        /// <summary>
        /// Set by the risk check; while true the row is not written. The continuation clears it
        /// after reporting, so the next attempt runs the check again.
        /// </summary>
        private bool bBloquearRiesgo;
        private TextView txtTelefono;
        private TextView txtReferenciaExterna;
        private TextView txtPersonaContacto;
        private TextView txtEmail;
        /// <summary>
        /// Business objects held for the life of the instance: planning rows are added through the
        /// first for new orders, and materials by fault type are read from the second after a new
        /// order is saved.
        /// </summary>
        private PlanificacionTrabajoTecnicoNE oPlanificacionTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
        private MaterialTipoFalloNE oMaterialTipoFalloNE = new MaterialTipoFalloNE();
        /// <summary>
        /// Views for the planned start and end dates; for a new order the text of their txtvalor
        /// child is parsed as the date.
        /// </summary>
        private View cmbFechaPrevista;
        private View cmbFechaPrevistaFin;
        private bool bVolver;
        /// <summary>
        /// True from the start of a save until the finally block of the UI continuation, whatever
        /// the outcome.
        /// </summary>
        private bool bGuardandoRegistro;
        /// <summary>
        /// True until the continuation begins on the UI thread.
        /// </summary>
        private bool bIniciaGuardado;

        /*Guarda los datos de la ficha general de correctivo*/
        public void GuardarFichaGeneral(bool pSincronizar = true, bool sincronico = true)
        {
            // The ids, dates and contact fields are taken here, on the calling thread, before the
            // background task starts, and the task and its UI continuation share the locals below
            // through closures. pSincronizar decides whether the server sync follows the local
            // save; sincronico controls the synchronisation task marker and the form refresh after
            // saving.
            bVolver = false;
	        this.bIniciaGuardado = true;
            this.bGuardandoRegistro = true;
            // Only a synchronous call registers the synchronisation task here.
            if (sincronico)
            {
                Global.IniciarTareaSincronizacion();
            }
            // Stays false unless the background task reaches validation and it passes, so a
            // skipped or failed task also ends in the missing-field toasts.
            bool valido_obligatorios = false;
            // Receives the message of any exception in the background task; the continuation looks
            // in it for ERROR_APP_PROCESS.
            string mensaje_guardar = "";
            // Needed because IDPrincipal is overwritten with the new id in the continuation before
            // this flag is read there.
            bool es_nuevo = false;
            // Written by the background task and read by the continuation; ContinueWith starts
            // only after the task has ended, so the continuation sees the row the task left.
            DataRow drAccionCorrectiva = null;
            var oTecnicoGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();
            // For a new order the row is built from this table and added to it; its ids also give
            // the next temporary id.
            var dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();
            var txtDescripcionProblema = (TextView) oView.FindViewById(Resource.Id.txtDescripcionProblema);
            var txtNotas = (TextView) oView.FindViewById(Resource.Id.txtNotas);

            int idCentro;
            int idZona;
            int idTipoEquipamiento;
            int idUrgencia;
            int idTipoFallo;
            string descripcion_problema;
            string referenciaExterna;

            // IDPrincipal 0 means a new order: the centre, zone, equipment, urgency and fault come
            // from the form; an existing order keeps the ones it has.
            var dr_accion_correctiva = IDPrincipal == 0 ? null : oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            if (IDPrincipal == 0)
            {
                // An unselected item gives 0; the continuation repeats the same null checks to
                // tell the user which field is missing.
                idCentro = oCentro?.IdObjeto ?? 0;
                // The zone only applies to type 1 orders; an installation always stores zone 0.
                if (tipoOrdenTrabajo == 1)
                {
                    idZona = oZona?.IdObjeto ?? 0;
                }
                else
                {
                    idZona = 0;
                }
                idTipoEquipamiento = oTipoEquipamiento?.IdObjeto ?? 0;
                idUrgencia = oSeveridad?.IdObjeto ?? 0;
                idTipoFallo = oTipoFallo?.IdObjeto ?? 0;
            }
            else
            {
                // Nullable reads turn database nulls into 0 instead of throwing.
                idCentro = dr_accion_correctiva.Field<int?>("IdObjCentro") ?? 0;
                idZona = dr_accion_correctiva.Field<int?>("IdObjZona_Centro") ?? 0;
                idTipoEquipamiento = dr_accion_correctiva.Field<int?>("IdObjTipoEquipamiento") ?? 0;
                idUrgencia = dr_accion_correctiva.Field<int?>("IdObjNivelUrgencia") ?? 0;
                idTipoFallo = dr_accion_correctiva.Field<int?>("IdObjTipoFallo") ?? 0;
            }
            descripcion_problema = txtDescripcionProblema.Text;
            referenciaExterna = txtReferenciaExterna.Text;

            DateTime fecha_notificacion;
            DateTime fecha_prevista;
            DateTime fecha_prevista_fin;
            DateTime fecha_primera_atencion;
            string persona_contacto;
            string telefono;
            string email;
            EditText txtFechaNotificacion;
            if (IDPrincipal == 0)
            {
                txtFechaNotificacion =
                    (EditText) oView.FindViewById(Resource.Id.txtFechaNotificacion);
                // TryParse leaves DateTime.MinValue in the out value when the text is empty or not
                // a date, and MinValue is the "no date" value used from here on. For example, an
                // empty planned-date field stores FechaPrevista as MinValue.
                DateTime.TryParse(txtFechaNotificacion.Text, out fecha_notificacion);
                DateTime.TryParse(((TextView) cmbFechaPrevista.FindViewById(Resource.Id.txtvalor)).Text, out fecha_prevista);
                DateTime.TryParse(((TextView) cmbFechaPrevistaFin.FindViewById(Resource.Id.txtvalor)).Text, out fecha_prevista_fin);
                // Called with IDPrincipal 0; a failed parse gives MinValue, and the assignment
                // date of the row is then left untouched.
                DateTime.TryParse(oAccionCorrectivaNE.GetFechaPrimeraAtencion(IDPrincipal), out fecha_primera_atencion);
            }
            else
            {
                // For an existing order, a null column and SqlDateTime.MinValue (1753-01-01, the
                // smallest SQL Server datetime) both become DateTime.MinValue, so the later checks
                // only compare against one value.
                fecha_notificacion = DateTime.MinValue;
                if ((dr_accion_correctiva["fechanotificacion"] != DBNull.Value) &&
                    ((DateTime) dr_accion_correctiva["fechanotificacion"] != System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                {
                    fecha_notificacion = (DateTime) dr_accion_correctiva["fechanotificacion"];
                }

                fecha_prevista = DateTime.MinValue;
                if ((dr_accion_correctiva["fechaPrevista"] != DBNull.Value) &&
                    ((DateTime) dr_accion_correctiva["fechaPrevista"] != System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                {
                    fecha_prevista = (DateTime) dr_accion_correctiva["fechaPrevista"];
                }

                fecha_prevista_fin = DateTime.MinValue;
                if ((dr_accion_correctiva["fechaPrevistaFin"] != DBNull.Value) &&
                    ((DateTime) dr_accion_correctiva["fechaPrevistaFin"] != System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                {
                    fecha_prevista_fin = (DateTime) dr_accion_correctiva["fechaPrevistaFin"];
                }

                fecha_primera_atencion = DateTime.MinValue;
                if ((dr_accion_correctiva["fechaAsignacion"] != DBNull.Value) &&
                    ((DateTime) dr_accion_correctiva["fechaAsignacion"] != System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                {
                    fecha_primera_atencion = (DateTime) dr_accion_correctiva["fechaAsignacion"];
                }

                // Looked up in both branches because the continuation changes its Enabled state
                // after a synchronous save.
                txtFechaNotificacion = (EditText) oView.FindViewById(Resource.Id.txtFechaNotificacion);
            }
            // Contact fields are copied here so the task works with these strings.
            persona_contacto = txtPersonaContacto.Text;
            telefono = txtTelefono.Text;
            email = txtEmail.Text;


            // The save runs on a thread pool task, and every change to views is left to the
            // continuation.
            Task.Factory.StartNew(() =>
            {
                // When a timer sync or a general sync is running, the whole body is skipped.
                // Nothing is saved, valido_obligatorios stays false, and the continuation shows
                // the missing-field toasts.
                if (!SincroTimer.Proceso && !DataProvider.SincronizandoGeneral)
                {
                    try
                    {
                        if (IDPrincipal == 0)
                        {
                            es_nuevo = true;
                            // The technician's first group by ascending IdObjeto becomes the group
                            // of the order; with no group it stays 0.
                            var tecnicosGrupoTecnico =
                                oTecnicoGrupoTecnicoNE.GetAll("IdObjTecnico=" + DataProvider.IdObjTecnico, "IdObjeto ASC");
                            int idObjGrupoTecnico = 0;
                            if (tecnicosGrupoTecnico.Count > 0)
                                idObjGrupoTecnico = tecnicosGrupoTecnico[0].IdObjGrupoTecnico;
                            drAccionCorrectiva = dtAccionCorrectiva.NewRow();
                            // A new local order gets a negative temporary id, one below the
                            // smallest id in the table, capped so it is always at most -1. For
                            // example, ids {-3, 5} give -4, and ids {5, 8} give -1. With an empty
                            // table the value stays -1.
                            var currentMin = -1;
                            if (dtAccionCorrectiva.Rows.Count > 0)
                            {
                                // Sorting the DefaultView leaves Rows in their order; the smallest
                                // id is read from the first row of the sorted view.
                                dtAccionCorrectiva.DefaultView.Sort = "IdObjeto ASC";
                                if (dtAccionCorrectiva.DefaultView.Count > 0)
                                {
                                    currentMin = (int) dtAccionCorrectiva.DefaultView[0]["IdObjeto"];
                                }
                                else
                                {
                                    // DefaultView hides deleted rows by default, so it can be
                                    // empty while Rows is not; then the id becomes -1.
                                    currentMin = 0;
                                }

                                if (currentMin > 0)
                                    currentMin = 0;
                                currentMin--;
                            }

                            // Because the row is passed by ref, the call may replace it; the id
                            // fields are set afterwards so they land on the row it leaves.
                            var strCodigo = oAccionCorrectivaNE.GenerarCodigoSiguiente(ref drAccionCorrectiva, idCentro,
                                DateTime.Today);
                            // The same negative number goes into all three id columns; the
                            // continuation reads IdObjeto back as the new IDPrincipal.
                            drAccionCorrectiva.SetField("IdObjeto", currentMin);
                            drAccionCorrectiva.SetField("IdCliente", currentMin);
                            drAccionCorrectiva.SetField("IdServer", currentMin);
                            drAccionCorrectiva.SetField("Codigo", strCodigo);
                            drAccionCorrectiva.SetField("FechaRegistro", DateTime.Now.ToDMY());
                            drAccionCorrectiva.SetField("IdObjGrupoTecnico", idObjGrupoTecnico);
                            drAccionCorrectiva.SetField("CodigoRevision", "");
                            drAccionCorrectiva.SetField("IdObjAccionCorrectiva_Vinculada", 0);
                            // The columns the data page reads the order back by: the zone and
                            // urgency picked, and no client or responsible technician of its own
                            // (the page takes the centre's).
                            drAccionCorrectiva.SetField("IdObjZona", idZona);
                            drAccionCorrectiva.SetField("IdObjUrgencia", idUrgencia);
                            drAccionCorrectiva.SetField("IdObjCliente", 0);
                            drAccionCorrectiva.SetField("IdObjTecnico_Responsable", 0);
                            // A new order starts in state 1 with cerrada 0 and no closure,
                            // assignment or resolving technician; reopening sets state 2 and
                            // cerrada 2.
                            drAccionCorrectiva.SetField("IdObjEstadoCorrectivo", 1);
                            drAccionCorrectiva.SetField("IdObjTecnico_Resuelve", 0);
                            drAccionCorrectiva.SetField("cerrada", 0);
                            drAccionCorrectiva.SetField("fechacierre", DateTime.MinValue);
                            drAccionCorrectiva.SetField("fechaasignacion", DateTime.MinValue);
                            // These planned-date defaults are replaced further down by the form
                            // dates or MinValue before the row is added.
                            drAccionCorrectiva.SetField("FechaPrevista", DateTime.Now.ToDMY());
                            drAccionCorrectiva.SetField("fechaPrevistaFin", DateTime.Now.ToDMY());
                            // The notification date is stored even when it is MinValue; the later
                            // step writes it only when a real date exists.
                            drAccionCorrectiva.SetField("fechaNotificacion", fecha_notificacion);
                            drAccionCorrectiva.SetField("tipoOrdenTrabajo", tipoOrdenTrabajo);
                            drAccionCorrectiva.SetField("planificada", intPlanificada);
                            if (tipoOrdenTrabajo == 1)
                                drAccionCorrectiva.SetField("IdObjConfiguracionAccionCorrectiva",
                                    IdObjConfiguracionCorrectivo);
                            else
                                drAccionCorrectiva.SetField("IdObjConfiguracionAccionCorrectiva",
                                    6); //Correctivo general hardcodeado porque no se puede saber que tipo de configuracion tipo instalacion seleccionara ya que se puede filtrar por centro, etc
                        }
                        else
                        {
                            // The row is reloaded inside the task; dr_accion_correctiva, read
                            // earlier, only supplied the ids and dates.
                            drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                            Global.GenerarIDSincroModificacion(drAccionCorrectiva, true);
                            // Null date columns become DateTime.MinValue to match the "no date"
                            // value used below, including the Field<DateTime> reads of the
                            // planning step.
                            if (drAccionCorrectiva["fechacierre"] == DBNull.Value)
                            {
                                drAccionCorrectiva.SetField("fechacierre", DateTime.MinValue);
                            }

                            // Runs for every save of an existing order, before the required fields
                            // are checked.
                            oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);

                            if (drAccionCorrectiva["FechaPrevista"] == DBNull.Value)
                            {
                                drAccionCorrectiva.SetField("FechaPrevista", DateTime.MinValue);
                            }

                            if (drAccionCorrectiva["fechaPrevistaFin"] == DBNull.Value)
                            {
                                drAccionCorrectiva.SetField("fechaPrevistaFin", DateTime.MinValue);
                            }

                            if (drAccionCorrectiva["fechaNotificacion"] == DBNull.Value)
                            {
                                drAccionCorrectiva.SetField("fechaNotificacion", DateTime.MinValue);
                            }
                        }

                        // Both branches normally assign the row; this check covers a null result
                        // from the lookup.
                        if (drAccionCorrectiva != null)
                        {
                            // Only the description is passed. When this returns false nothing is
                            // written, and the continuation lists the missing fields from the form
                            // state.
                            valido_obligatorios = ValidarObligatorio(descripcion_problema);
                            if (valido_obligatorios)
                            {
                                var sdirectorio = "";

                                // sdirectorio names the context of the risk check:
                                // accion_correctiva for type 1, instalacion otherwise.
                                if (tipoOrdenTrabajo == 1)
                                    sdirectorio = "accion_correctiva";
                                else
                                    sdirectorio = "instalacion";

                                // The client risk check runs only for new orders, only when both
                                // config flags are 1, and only once per risk acceptance. A check
                                // that returns no message sets bRiesgoAsumido, so the same call
                                // goes on to save; a warning waits for the user to accept it.
                                if (IDPrincipal == 0) //Si es nuevo verificamos riesgos
                                {
                                    var iConfig = oConfigNE.Get();
                                    var mensaje = "";
                                    // With either flag off the check is bypassed and the order is
                                    // saved at once.
                                    if (iConfig.SyncroprivoLor == 1 && iConfig.ControlaRiesgosCliente == 1)
                                    {
                                        // Once accepted, the check is not repeated; bNoTieneError
                                        // and bBloquearRiesgo keep the values of the check that
                                        // ran before.
                                        if (!bRiesgoAsumido)
                                        {
                                            bNoTieneError =
                                                Global.VerificarRiesgosCliente(oCentro, sdirectorio, oActivity,
                                                    out bBloquearRiesgo,
                                                    out mensaje);
                                            // For example, an empty message makes bRiesgoAsumido
                                            // true and the row is saved in this same call. A
                                            // non-empty message leaves it false, so nothing is
                                            // written; if there is no error and no block, the
                                            // continuation then opens the dialog with that
                                            // message.
                                            bRiesgoAsumido = mensaje == "";
                                            sMensajeRiesgo = mensaje;
                                        }
                                    }
                                    else
                                    {
                                        bRiesgoAsumido = true;
                                        bNoTieneError = true;
                                    }
                                }
                                else
                                {
                                    //Si no es nuevo no verificamos riesgos salvo que nunca se haya verificado
                                    bRiesgoAsumido = true;
                                    bNoTieneError = true;
                                }

                                // All three flags must allow it. For example, a check that fails
                                // makes bNoTieneError false, nothing is saved, and the
                                // continuation reports and resets.
                                if ((bRiesgoAsumido) && (bNoTieneError) && (!bBloquearRiesgo))
                                {
                                    // The field changes are grouped in one edit; an exception in
                                    // the UI continuation calls CancelEdit on this row.
                                    drAccionCorrectiva.BeginEdit();

                                    if (IDPrincipal == 0)
                                    {
                                        // Only new rows go through GenerarIDSincroAlta; existing
                                        // rows went through GenerarIDSincroModificacion when they
                                        // were loaded.
                                        Global.GenerarIDSincroAlta(drAccionCorrectiva);
                                    }

                                    // The description and notes are read from their views here,
                                    // inside the background task.
                                    drAccionCorrectiva.SetField("Descripcion", txtDescripcionProblema.Text);
                                    drAccionCorrectiva.SetField("notas", txtNotas.Text);

                                    // Both branches store either the form date or MinValue, so a
                                    // planned date that is empty or not a date leaves the column
                                    // as MinValue; for an existing order the stored value is
                                    // written back.
                                    if (fecha_prevista != DateTime.MinValue)
                                    {
                                        drAccionCorrectiva.SetField("FechaPrevista", fecha_prevista);
                                    }
                                    else
                                    {
                                        drAccionCorrectiva.SetField("FechaPrevista", DateTime.MinValue);
                                    }

                                    if (fecha_prevista_fin != DateTime.MinValue)
                                    {
                                        drAccionCorrectiva.SetField("fechaPrevistaFin", fecha_prevista_fin);
                                    }
                                    else
                                    {
                                        drAccionCorrectiva.SetField("fechaPrevistaFin", DateTime.MinValue);
                                    }

                                    // Written only when there is a date, so an empty value never
                                    // clears a stored assignment date.
                                    if (fecha_primera_atencion != DateTime.MinValue)
                                    {
                                        drAccionCorrectiva.SetField("fechaasignacion", fecha_primera_atencion);
                                    }

                                    if (fecha_notificacion != DateTime.MinValue)
                                    {
                                        drAccionCorrectiva.SetField("fechaNotificacion", fecha_notificacion);
                                    }

                                    drAccionCorrectiva.SetField("PersonaContacto", persona_contacto);
                                    drAccionCorrectiva.SetField("TelefonoContacto", telefono);
                                    drAccionCorrectiva.SetField("EmailContacto", email);
                                    drAccionCorrectiva.SetField("IdObjCentro", idCentro);
                                    // The zone goes into IdObjZona_Centro on every save; IdObjZona
                                    // was set only for new rows.
                                    drAccionCorrectiva.SetField("IdObjZona_Centro", idZona);
                                    try
                                    {
                                        // For installations a subtype is replaced by its parent
                                        // when that parent is top level. Example: type 12 with
                                        // parent 5, and 5 with parent 0, stores 5; if 5 had parent
                                        // 3, 12 stays. A top-level type stays as it is.
                                        if (tipoOrdenTrabajo == 2) //instalacion
                                        {
                                            var tipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString());
                                            if (tipoEquipamiento != null)
                                            {
                                                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                                                {
                                                    tipoEquipamiento =
                                                        oTipoEquipamientoNE.GetByID(tipoEquipamiento
                                                            .IdObjTipoEquipamiento_Padre.ToString());
                                                    if (tipoEquipamiento != null)
                                                    {
                                                        if (tipoEquipamiento.IdObjTipoEquipamiento_Padre == 0)
                                                        {
                                                            idTipoEquipamiento = tipoEquipamiento.IdObjeto;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                    }

                                    // idTipoEquipamiento is the selected type or its top-level
                                    // parent from the step above; an exception in that step leaves
                                    // the selected type.
                                    drAccionCorrectiva.SetField("IdObjTipoEquipamiento", idTipoEquipamiento);
                                    drAccionCorrectiva.SetField("IdObjNivelUrgencia", idUrgencia);
                                    drAccionCorrectiva.SetField("IdObjTipoFallo", idTipoFallo);
                                    // The current technician is written on every save, of new and
                                    // existing rows alike.
                                    drAccionCorrectiva.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                                    // An empty reference keeps whatever is stored.
                                    if (!string.IsNullOrEmpty(referenciaExterna))
                                        drAccionCorrectiva.SetField("referenciaExterna", referenciaExterna);
                                    drAccionCorrectiva.EndEdit();

                                    // A new row joins the table only after EndEdit; an existing
                                    // row already belongs to its table.
                                    if (IDPrincipal == 0)
                                    {
                                        dtAccionCorrectiva.Rows.Add(drAccionCorrectiva);
                                        try
                                        {
                                            // A planning row is made only for a new order when the
                                            // config requires it; any exception here is caught, so
                                            // saving the order goes on.
                                            if (new ConfigNE().Get().RequierePlanificacionTrabajoTecnico == 1)
                                            {
                                                var dtPlanificacion = oPlanificacionTrabajoTecnicoNE.GetDataTable();
                                                var drPlanificacion = dtPlanificacion.NewRow();
                                                var idPlanificacion = 0;
                                                idPlanificacion = dtPlanificacion.NewId();
                                                drPlanificacion.SetField("IdObjeto", idPlanificacion);
                                                drPlanificacion.SetField("IdCliente", idPlanificacion);
                                                drPlanificacion.SetField("IdServer", idPlanificacion);
                                                // The start is the planned date of the row, which is
                                                // MinValue when none was given.
                                                drPlanificacion.SetField("fechahorainicio",
                                                    drAccionCorrectiva.Field<DateTime>("fechaprevista"));
                                                if (drAccionCorrectiva["fechaprevistafin"] != DBNull.Value)
                                                    drPlanificacion.SetField("fechahorafin",
                                                        drAccionCorrectiva.Field<DateTime>("fechaprevistafin"));

                                                if (oCentro != null)
                                                    drPlanificacion.SetField("IdObjCentro", oCentro.IdObjeto);

                                                drPlanificacion.SetField("descripcion",
                                                    drAccionCorrectiva.Field<string>("descripcion"));
                                                drPlanificacion.SetField("cantidadEquipo", 0);
                                                drPlanificacion.SetField("idObjTecnico", DataProvider.IdObjTecnico);

                                                // The planning row is linked to the order by
                                                // document type, 101 for corrective and 102 for
                                                // installation, and by the order code.
                                                if (tipoOrdenTrabajo == 1)
                                                    drPlanificacion.SetField("idObjTipoDocumentoVinculado", 101);
                                                else
                                                    drPlanificacion.SetField("idObjTipoDocumentoVinculado", 102);

                                                drPlanificacion.SetField("CodigoDocumentoVinculado",
                                                    drAccionCorrectiva.Field<string>("codigo"));
                                                drPlanificacion.SetField("lanzada", 1);
                                                Global.GenerarIDSincroAlta(drPlanificacion); //Para que no se sincronice
                                                dtPlanificacion.Rows.Add(drPlanificacion);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                    }

                                    /*Guardamos/Actualizamos los tiempos en cabecera*/
                                    RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
                                    // Time header document type: 101 for corrective,
                                    // eTipoDocumentoOrdenTrabajo.Instalacion for installation.
                                    var objTipoDoc = (int) eTipoDocumentoOrdenTrabajo.CorrectivoGeneral; //TRABAJO CORRECTIVO
                                    if (tipoOrdenTrabajo == 2)
                                    {
                                        objTipoDoc = (int) eTipoDocumentoOrdenTrabajo.Instalacion;
                                    }

                                    // The centre is read back from the row, where idCentro was
                                    // written above.
                                    oRegistroTiempoTrabajoNE.GuardarCabeceraRegistroTiempos(
                                        drAccionCorrectiva.Field<string>("codigo"),
                                        objTipoDoc, drAccionCorrectiva.Field<int>("IdObjCentro"));

                                    // The change flag is reset just before the local changes are
                                    // stored.
                                    bSeModificoGeneral = false;
                                    var cantidad_cambios = 0.0;
                                    var mensaje_general = "";
                                    var mensaje_tipo_conflicto = "";
                                    // Local changes are stored first. The server sync follows only
                                    // when the connection is up and pSincronizar is true; both
                                    // operands are bools, so & gives the same result as &&.
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    DataProvider.ResstablecerConexion(true);
                                    if ((!DataProvider.Desconectado) & (pSincronizar))
                                    {
                                        DataProvider.GuardarGeneral(ref cantidad_cambios, ref mensaje_general,
                                            ref mensaje_tipo_conflicto);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends here; the continuation only acts on its text when it
                        // contains ERROR_APP_PROCESS.
                        mensaje_guardar = e.Message;
                    }
                }
            }).ContinueWith((task) =>
            {
                // Runs after the task whatever its outcome; all view work happens on the UI
                // thread.
                this.oActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        bIniciaGuardado = false;
                        Global.FinalizarTareaSincronizacion();
                        // Making bNoTieneError false sends the finally block into its failure
                        // branch, which skips its own "could not verify" message for this case.
                        if (mensaje_guardar.Contains("ERROR_APP_PROCESS"))
                        {
                            Toast.MakeText(oView.Context,
                                "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados",
                                ToastLength.Long).Show();
                            bNoTieneError = false;
                        }

                        // One toast per missing item; the zone is asked for only on type 1 orders
                        // whose zone selector is visible.
                        if (!valido_obligatorios)
                        {
                            if (oCentro == null)
                            {
                                Toast.MakeText(oView.Context, "Seleccione un centro", ToastLength.Short).Show();
                            }

                            if ((tipoOrdenTrabajo == 1) && (oZona == null) && (cmbZona.Visibility == ViewStates.Visible))
                            {
                                Toast.MakeText(oView.Context, "Seleccione un zona", ToastLength.Short).Show();
                            }

                            if (oTipoEquipamiento == null)
                            {
                                Toast.MakeText(oView.Context, "Seleccione un tipo de equipamiento", ToastLength.Short)
                                    .Show();
                            }

                            if (descripcion_problema == "")
                            {
                                Toast.MakeText(oView.Context, "Introduzca la descripción del problema",
                                    ToastLength.Short).Show();
                            }

                            if (oSeveridad == null)
                            {
                                Toast.MakeText(oView.Context, "Seleccione urgencia", ToastLength.Short).Show();
                            }
                        }
                        else if ((bNoTieneError) && (bRiesgoAsumido) && (!bBloquearRiesgo))
                        {
                            // For a new order this is the negative temporary id. The row is
                            // reloaded by it to show the stored code, and the activity is told the
                            // id.
                            IDPrincipal = drAccionCorrectiva.Field<int>("IdObjeto");
                            var txtCodigo = (TextView) oView.FindViewById(Resource.Id.txtCodigo);
                            drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                            txtCodigo.Text = (drAccionCorrectiva.Field<string>("Codigo"));
                            oActivity.UpdateID(IDPrincipal);

                            // Materials are preloaded only for new orders whose technician has a
                            // warehouse or when SyncroprivoLor is 0. Each MaterialTipoFallo row
                            // for the fault type of the order adds its product, quantity and
                            // notes, and updates the forecast listing.
                            if (es_nuevo)
                            {
                                var iConfig = oConfigNE.Get();
                                MaterialPrevisionEntidadListadoNE oMatNE = new MaterialPrevisionEntidadListadoNE();

                                if (TecnicoNE.TieneAlmacen() || iConfig.SyncroprivoLor == 0)
                                {
                                    var idTipoFalloRegistro = drAccionCorrectiva.Field<int>("IdObjTipoFallo");
                                    foreach (var dtr in oMaterialTipoFalloNE.GetDataTable().AsEnumerable()
                                        .Where(mtf => mtf.Field<int>("idObjTipoFallo").Equals(idTipoFalloRegistro))
                                        .ToList())
                                    {
                                        var sidProducto = dtr.Field<string>("idObjProducto");
                                        var dCantidad = dtr.Field<double>("cantidad");
                                        var sObservaciones = dtr.Field<string>("observaciones");
                                        int objTipo = 0;
                                        if (tipoOrdenTrabajo == 1)
                                        {
                                            objTipo = (int) eTipoDocumentoOrdenTrabajo.CorrectivoGeneral;
                                        }
                                        else
                                        {
                                            objTipo = (int) eTipoDocumentoOrdenTrabajo.Instalacion;
                                        }

                                        oAccionCorrectivaNE.AgregarMaterial(IDPrincipal, sidProducto, dCantidad, null,
                                            null, sObservaciones);
                                        oMatNE.ActualizarPrevisionListado(IDPrincipal, drAccionCorrectiva.Field<string>("Codigo"), objTipo, sidProducto);
                                    }
                                }
                            }

                            // Only a synchronous save refreshes the form: an empty attention date
                            // is filled from the stored first-attention date.
                            if (sincronico)
                            {
                                var txtFechaAtencion = (EditText) oView.FindViewById(Resource.Id.txtFechaAtencion);
                                if (txtFechaAtencion != null)
                                {
                                    var fecha_atencion = txtFechaAtencion.Text;
                                    if (fecha_atencion == "")
                                    {
                                        fecha_atencion = oAccionCorrectivaNE.GetFechaPrimeraAtencion(IDPrincipal);
                                        txtFechaAtencion.Text = fecha_atencion;
                                    }
                                }

                            }
                            if ((sincronico) && (txtFechaNotificacion != null))
                            {
                                // Editing the notification date depends on the technician's
                                // permission.
                                txtFechaNotificacion.Enabled = TecnicoNE.PermitirModificarFechaNotificacion();
                            }

                            if (es_nuevo && drAccionCorrectiva != null)
                            {
                                // For a new order, an automatic "working" activity is recorded
                                // against its code.
                                ControlActividad.RegistrarTrabajandoAutomatico(oActivity,
                                    drAccionCorrectiva.Field<string>("Codigo"));
                            }

                            // After a successful save the flags are left permissive.
                            bRiesgoAsumido = true;
                            bNoTieneError = true;
                        }

                        // These returns do not skip the finally block, so its flag reset, the
                        // dialog check and the end of the progress bar run on every path.
                        return;
                    }
                    catch (Exception e)
                    {
                        // An exception in the steps above cancels any pending edit on the row.
                        if (drAccionCorrectiva != null)
                        {
                            drAccionCorrectiva.CancelEdit();
                        }

                        return;
                    }
                    finally
                    {
                        // Cleared on every path.
                        bGuardandoRegistro = false;

                        // Success block, only for a synchronous, valid save with no risk issue. It
                        // shows the buttons that act on the saved order and the success toast; an
                        // exception here is caught and ignored.
                        if ((sincronico && valido_obligatorios) && (bNoTieneError && bRiesgoAsumido && (!bBloquearRiesgo)))
                        {
                            try
                            {
                                var btnAdjuntos = (ImageView) oActivity.FindViewById(Resource.Id.btnAdjuntos);
                                btnAdjuntos.Visibility =
                                    ViewStates.Visible; //Lo pegamos al final para evitar fallos por no guardar



                                ((ImageView) oActivity.FindViewById(Resource.Id.btnCentro)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnZona)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnEquipo)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnTecnico)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnGrupo)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnTFallo)).Visibility =
                                    ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnUrgencia)).Visibility =
                                    ViewStates.Visible;


                                ((ImageView) oActivity.FindViewById(Resource.Id.btnTE)).Visibility = ViewStates.Visible;
                                ((ImageView) oActivity.FindViewById(Resource.Id.btnTP)).Visibility = ViewStates.Visible;

                                // Planning also needs both the replan permission and the create
                                // permission.
                                if (TecnicoNE.PuedeRePlanificar() && TecnicoNE.PuedeCrearTrabajo())
                                {
                                    ((ImageView) oActivity.FindViewById(Resource.Id.btnPlanificar)).Visibility =
                                        ViewStates.Visible;
                                }

                                bRiesgoAsumido = true;
                                Toast.MakeText(oView.Context, "Los datos se han guardado correctamente",
                                    ToastLength.Long).Show();
                            }
                            catch (Exception e)
                            {
                            }
                        }

                        // Warning case: a risk message, no error, no block, not yet accepted. The
                        // dialog shows the message, and confirming calls the save again with both
                        // arguments true; that call skips the check and saves.
                        if (bNoTieneError && (!bRiesgoAsumido) && (valido_obligatorios) && (sMensajeRiesgo != "") &&
                            (!bBloquearRiesgo))
                        {
                          /*  Chequeamos con aviso*/
                            Dialog dialogConfirmacionRiesgo = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacionRiesgo.SetTitle("Telrator");
                            dialogConfirmacionRiesgo.SetCancelable(true);
                            dialogConfirmacionRiesgo.SetContentView(Resource.Layout.activity_dialog_riesgos);

                            TextView txtRiesgos =
                                (TextView) dialogConfirmacionRiesgo.FindViewById(Resource.Id.txtRiesgos);
                            txtRiesgos.Text = sMensajeRiesgo;
                            Button btnConfirmar = (Button) dialogConfirmacionRiesgo.FindViewById(Resource.Id.btnConfirmar);
                            btnConfirmar.Click += (a, b) =>
                            {
                                try
                                {
                                    // The repeated call returns once its background task has
                                    // started, so bGuardando is cleared before that save finishes.
                                    bGuardando = true;
                                    bRiesgoAsumido = true;
                                    GuardarFichaGeneral(true, true);
                                    bGuardando = false;
                                    dialogConfirmacionRiesgo.Dismiss();
                                }
                                catch (Exception e)
                                {
                                    Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                                }
                            };

                            Button btnCancelar = (Button) dialogConfirmacionRiesgo.FindViewById(Resource.Id.btnCancelar);
                            // Cancel only closes the dialog; bRiesgoAsumido stays false, so the
                            // next save of a new order runs the check again.
                            btnCancelar.Click += (a, b) => { dialogConfirmacionRiesgo.Dismiss(); };
                            dialogConfirmacionRiesgo.Show();
                        }
                        else if (!bNoTieneError || bBloquearRiesgo)
                        {
                            // An error with no message means the risk could not be verified; the
                            // user is told so and the client service reconnects, unless the
                            // ERROR_APP_PROCESS toast was shown already. Otherwise the check's
                            // message is shown.
                            if (!bNoTieneError && sMensajeRiesgo == "")
                            {
                                if (!mensaje_guardar.Contains("ERROR_APP_PROCESS"))
                                {
                                    Consola.MostrarMensaje("No se pudo verificar el riesgo del cliente", "",
                                        Entidades.Consola.TipoMensaje.ERROR);
                                    Sincronizacion.SyncroServiceCliente.Conectar();
                                }
                            }
                            else
                            {
                                Consola.MostrarMensaje(sMensajeRiesgo, "", Entidades.Consola.TipoMensaje.ERROR);    
                            }
                            
                            bRiesgoAsumido = false;
                            bNoTieneError = true;
                            bBloquearRiesgo = false; //Se vuelve a false si había bloqueado el riesgo para permitir avanzar a otras partes de la aplicación aunque se haya denegado el riesgo asumido
                        }

                        // Ended on every path, including the one that opens the risk dialog.
                        UIHelper.FinalizarProgressBar();
                    }
                });
            });
        }
        
        /// <summary>
        /// Asks for confirmation, then in the background puts the order back in state 2 with
        /// cerrada 2. It clears the closure date, both signatures, the client's identity fields and
        /// the resolving technician, then syncs. The UI continuation reloads the form and reports.
        /// Rotation is fixed while this runs.
        /// </summary>
        void abrir_correctivo(string motivo_reapertura) //Re-apertura de correctivo finalizado
        {
                 string mensaje_guardar = "";
                 Dialog dialogConfirmacion = new Dialog(oActivity, Resource.Style.MyTheme_Dialog);
                dialogConfirmacion.SetTitle("Telrator");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.activity_dialog_confirmacion);
                TextView texto = (TextView) dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                
                // The question depends on the order type, 1 corrective and anything else
                // installation.
                if (tipoOrdenTrabajo == 1) //CORRECTIVO
                    {
                        texto.Text = ("żEsta seguro de reabrir el correctivo?");
                    }
                    else  //INSTALACION
                    {
                        texto.Text = ("żEsta seguro de reabrir la instalación?");
                    }

            Button btnConfirmar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnConfirmar);
            btnConfirmar.Click += (sender, e) =>
            {
                try
                {
                    oMaterialTipoFalloNE.Tag=true;
                    IniciarTarea();
                    Global.FijarRotacion(this.oActivity);
                    // Rotation is fixed and the progress bar shown before the task; the
                    // continuation ends the bar and releases the rotation.
                    UIHelper.CrearProgressBar("Telrator", "Guardando, por favor espere...", 0, false, false, "Ocultar", false);
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            var drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                            // Called with false here, whereas the save passes true for an existing
                            // order.
                            Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);
                            drAccionCorrectiva.SetField("IdObjEstadoCorrectivo", 2);
                            drAccionCorrectiva.SetField("fechacierre", DateTime.MinValue);
                            drAccionCorrectiva.SetField<byte[]>("Firma", null);
                            drAccionCorrectiva.SetField<byte[]>("FirmaCliente", null);
                            drAccionCorrectiva.SetField("dnicliente", "");
                            drAccionCorrectiva.SetField("nombreapellidoscliente", "");
                            drAccionCorrectiva.SetField("IdObjTecnico_Resuelve", 0);
                            drAccionCorrectiva.SetField("cerrada", 2);
                            // The signature points and images held in memory are cleared too, so
                            // the reloaded form keeps no earlier signature.
                            oPointsCliente = null;
                            oPointsTecnico = null;
                            firma_cliente = null;
                            firma_tecnico = null;
                            double cantidad_cambios = 0;
                            string mensaje_general = "";
                            string mensaje_tipo_conflicto = "";
                            // The sync runs without looking at DataProvider.Desconectado; any
                            // exception ends in mensaje_guardar.
                            DataProvider.GuardarGeneral(ref cantidad_cambios, ref mensaje_general, ref mensaje_tipo_conflicto);
                        }
                        catch (Exception ex)
                        {
                            mensaje_guardar = ex.Message;
                        }
                
                    },tokenTask).ContinueWith((task) =>
                    {
                        // The task and its continuation both take tokenTask.
                        this.oActivity.RunOnUiThread(() =>
                        {
                            // The form is reloaded; an error in mensaje_guardar is shown
                            // instead of the success toast.
                            UIHelper.FinalizarProgressBar();

                            // The form is reloaded from the stored order before any message is
                            // shown.
                            CargarFichaDatosCorrectivo(null);
                            if (mensaje_guardar != "")
                            {
                                Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Short).Show();
                            }
                            else if (tipoOrdenTrabajo == 1)
                            {
                                Toast.MakeText(oActivity, "El correctivo se re abrio correctamente", ToastLength.Short).Show();
                            }
                            else
                            {
                                Toast.MakeText(oActivity, "La instalación se re abrio correctamente", ToastLength.Short).Show();
                            }
                            Global.QuitarFijacionRotacion(this.oActivity);
                        });
                        
                    }, tokenTask);

                    // The dialog closes as soon as the task starts, without waiting for it.
                    dialogConfirmacion.Dismiss();
                }
                catch (Exception e1)
                {
                    Consola.MostrarError(e1.Message, e1.TargetSite.Name.ToString(),"");
                }

                // Cleared when the click handler returns, while the task may still be running.
                bGuardando = false;
            };

            Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);
            btnCancelar.Click += (sender, e) =>
            {
                    // Cancelling also clears bGuardando, as the confirm path does.
                    bGuardando = false;
                    dialogConfirmacion.Dismiss();
            };
            dialogConfirmacion.Show();
        }
    }
}
