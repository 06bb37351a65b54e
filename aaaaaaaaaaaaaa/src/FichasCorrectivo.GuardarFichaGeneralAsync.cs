// The shorter copy of FichasCorrectivo.GuardarFichaGeneral;
// FichasCorrectivo.GuardarFichaGeneral.cs holds the fullest one (with the client risk check). Left out of the build (see the csproj).
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Entidades;
using Negocio;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Serializacion;
using SignaturePad;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using PointF = System.Drawing.PointF;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
	{
        /// <summary>
        /// Saves a new order's general data. It runs only when the form changed or IDPrincipal is
        /// 0, and bGuardandoRegistro blocks a second concurrent save. Because the method is async
        /// void, callers cannot await it, and callers that set bGuardando around it clear that flag
        /// before the save finishes. The insert runs off the UI thread, after any running sync task
        /// has finished. The success message is shown by the continuation even when the insert
        /// failed.
        /// </summary>
        public async void GuardarFichaGeneral(bool sincronico = true,bool pSincronizar = true)
        {
            // When the form is unchanged and an id already exists, nothing is written and only
            // Global.FinalizarTarea runs, from the outer else.
            if (bSeModificoGeneral || this.IDPrincipal == 0)
            {
                // The flag is raised before the first await, so a second call that arrives while
                // this one waits for sync or for the insert takes the else branch and does not
                // start a second insert.
                if (!this.bGuardandoRegistro)
                {
                    // Every form field below is read through oView. Without a view nothing is read
                    // or saved, and bGuardandoRegistro is left as it was.
                    if (oView != null)
                    {
                        // Raised outside the try so that both catch blocks can lower it again on
                        // failure.
                        this.bGuardandoRegistro = true;

                        DataTable dtAccionCorrectiva = null;
                        DataRow drAccionCorrectiva = null;
                        try
                        {
                            TecnicoGrupoTecnicoNE oTecnicoGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();
                            // The table is fetched here on the calling thread. The background task
                            // later uses it only to create the new row, so its schema defines the
                            // columns written below.
                            dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();

                            // Each id stays 0 when its selection object is null. For example, with
                            // no centre chosen, IdObjCentro is stored as 0, not DBNull.
                            int idZona = 0;
                            int idCentro = 0;
                            int idCliente = 0;
                            if (oCentro != null)
                                idCentro = oCentro.IdObjeto;

                            if (oZona != null)
                                idZona = oZona.IdObjeto;

                            if (oCliente != null)
                                idCliente = oCliente.IdObjeto;


                            // The urgency id comes from oSeveridad. Like the ids above, each of
                            // these stays 0 when nothing was selected.
                            int idUrgencia = 0;
                            int idTipoEquipamiento = 0;
                            int idTipoFallo = 0;
                            if (oSeveridad != null)
                                idUrgencia = oSeveridad.IdObjeto;

                            if (oTipoEquipamiento != null)
                                idTipoEquipamiento = oTipoEquipamiento.IdObjeto;

                            if (oTipoFallo != null)
                                idTipoFallo = oTipoFallo.IdObjeto;

                            #region Datos Generales de la averia
                            // All view access happens here, before the background task starts. The
                            // task lambda only uses the strings and dates captured from these
                            // controls, because Android views must be read on the UI thread.
                            TextView txtDescripcionProblema = oView.FindViewById<TextView>(Resource.Id.txtDescripcionProblema);
                            TextView txtNotas = oView.FindViewById<TextView>(Resource.Id.txtNotas);
                            TextView txtPersonaContacto = oView.FindViewById<TextView>(Resource.Id.txtPersonaContacto);
                            TextView txtTelefono = oView.FindViewById<TextView>(Resource.Id.txtTelefono);
                            TextView txtEmail = oView.FindViewById<TextView>(Resource.Id.txtEmail);
                            TextView txtFechaPrevista = oView.FindViewById<TextView>(Resource.Id.txtFechaPrevista);
                            TextView txtFechaPrevistaFin = oView.FindViewById<TextView>(Resource.Id.txtFechaPrevistaFin);
                            EditText txtFechaAsignacion = oView.FindViewById<EditText>(Resource.Id.txtFechaAsignacion);
                            EditText txtFechaNotificacion = oView.FindViewById<EditText>(Resource.Id.txtFechaNotificacion);
                            string descripcion_problema = txtDescripcionProblema.Text;
                            string nota = txtNotas.Text;
                            bool valido_obligatorios = false;
                            string mensaje_guardar = "";

                            TextView txtReferenciaExterna = oView.FindViewById<TextView>(Resource.Id.txtReferenciaExterna);
                            

                            // Stays "" when the field is blank and is stored unchanged as
                            // ReferenciaExterna.
                            string referenciaExterna = "";
                            if (txtReferenciaExterna.Text != "")
                                referenciaExterna = txtReferenciaExterna.Text;

                            // Only this branch writes anything. Every path calls FinalizarTarea,
                            // sometimes twice. Note that bGuardandoRegistro is reset only on
                            // failure, so a successful save keeps further saves blocked until the
                            // next load.
                            if (this.IDPrincipal == 0 || bSeModificoGeneral)
                            {
                                

                                // Each date defaults to DateTime.MinValue ("no date") and takes
                                // the cached *_aux value only if its text field is not empty.
                                DateTime? fecha_prevista = DateTime.MinValue;
                                DateTime? fecha_prevista_fin = DateTime.MinValue;
                                DateTime? fecha_primera_atencion = DateTime.MinValue;
                                DateTime? fecha_notificacion = DateTime.MinValue;

                                string persona_contacto = "";
                                string telefono = "";
                                string email = "";
                                
                                // The text is never parsed; it only decides whether the date is
                                // used. When it is, the stored value is the cached
                                // fecha_prevista_aux field, so the text and the cached value must
                                // agree.
                                if (txtFechaPrevista.Text != "")
                                    fecha_prevista = fecha_prevista_aux;

                                if (txtFechaPrevistaFin.Text != "")
                                    fecha_prevista_fin = fecha_prevista_fin_aux;

                                if (txtFechaAsignacion.Text != "")
                                    fecha_primera_atencion = fecha_asignacion_aux;

                                if (txtFechaNotificacion.Text != "")
                                    fecha_notificacion = fecha_notificacion_aux;

                                // The contact fields are copied exactly as typed, and an empty
                                // field stays "".
                                persona_contacto = txtPersonaContacto.Text;
                                telefono = txtTelefono.Text;
                                email = txtEmail.Text;
                                
                                bIniciaGuardado = true;

                                // A tipoOrdenTrabajo of 1 selects the corrective action wording.
                                // Any other value, including 0, gets the installation wording.
                                if (tipoOrdenTrabajo == 1)
                                {
                                    UIHelper.CrearProgressBar("Telrator", "Guardando accion correctiva, por favor espere...", 0, false, false, "", false);
                                }
                                else
                                {
                                    UIHelper.CrearProgressBar("Telrator", "Guardando instalación, por favor espere...", 0, false, false, "", false);
                                }
                                bool es_nuevo = false;

                                #region Se procede con la creacion de la averia

                                // Awaited before IniciarTarea so the insert never overlaps a
                                // running sync. Execution then resumes on the caller's context, so
                                // the task below is started from there.
                                await Global.EsperarTareaSincronizacion();

                                // Paired with the Global.FinalizarTarea in the finally block
                                // inside the task.
                                IniciarTarea();
                                // If tokenTask is already cancelled, the lambda never runs, so
                                // neither the insert nor its FinalizarTarea happens. The
                                // continuation shares the token and is cancelled as well. Awaiting
                                // it then throws TaskCanceledException, which the outer catch
                                // handles by lowering bGuardandoRegistro.
                                await Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // Runs on a pool thread, so from here to the end of the
                                        // lambda, no code may touch oView or its controls.
                                        UIHelper.EstablecerMensajeProgressBar("Telrator", "Guardando registro...");
                                        Entidades.AccionCorrectiva ob = null;

                                        // The entity is built from the current year, and the row
                                        // starts in state 1 with no technical group and no close
                                        // date.
                                        ob = new Entidades.AccionCorrectiva(DateTime.Now.Year.ToString());
                                        // NewRow only gives a row with the table's columns. The
                                        // row is passed to Save below instead of being added to
                                        // the table here.
                                        drAccionCorrectiva = dtAccionCorrectiva.NewRow();
                                        
                                        // These are fixed starting values for every new order:
                                        // state 1, no technical group, and no close or
                                        // first-attention date.
                                        drAccionCorrectiva["IdObjEstado"] = 1;
                                        drAccionCorrectiva["IdObjGrupoTecnico"] = DBNull.Value;
                                        drAccionCorrectiva["IdObjZona"] = idZona;
                                        drAccionCorrectiva["IdObjCentro"] = idCentro;
                                        drAccionCorrectiva["IdObjUrgencia"] = idUrgencia;
                                        drAccionCorrectiva["IdObjTipoFallo"] = idTipoFallo;
                                        drAccionCorrectiva["IdObjTipoEquipamiento"] = idTipoEquipamiento;

                                        drAccionCorrectiva["FechaCierre"] = DBNull.Value;
                                        drAccionCorrectiva["FechaPrimeraAtencion"] = DBNull.Value;

                                        drAccionCorrectiva["Descripcion"] = descripcion_problema;
                                        drAccionCorrectiva["CoberturaTecnica"] = "";
                                        drAccionCorrectiva["RutaInformeTecnico"] = "";
                                        // Only the planned dates and the assignment date come from
                                        // the form. FechaNotificacion is always stored as null for
                                        // a new order.
                                        drAccionCorrectiva["FechaPrevista"] = fecha_prevista;
                                        drAccionCorrectiva["FechaPrevistaFin"] = fecha_prevista_fin;
                                        
                                        drAccionCorrectiva["FechaAsignacion"] = fecha_primera_atencion;
                                        drAccionCorrectiva["PersonaContacto"] = persona_contacto;
                                        drAccionCorrectiva["Telefono"] = telefono;
                                        drAccionCorrectiva["Email"] = email;

                                        // All location and identity fields are copied from
                                        // oRevisionPlanificadaTecnico. If it is null, the first
                                        // access throws, the catch inside the task runs, and
                                        // nothing is saved.
                                        drAccionCorrectiva["Provincia"] = oRevisionPlanificadaTecnico.Provincia;
                                        drAccionCorrectiva["Localidad"] = oRevisionPlanificadaTecnico.Localidad;
                                        drAccionCorrectiva["Calle"] = oRevisionPlanificadaTecnico.Calle;
                                        drAccionCorrectiva["Portal"] = oRevisionPlanificadaTecnico.Portal;
                                        drAccionCorrectiva["Escalera"] = oRevisionPlanificadaTecnico.Escalera;
                                        drAccionCorrectiva["Planta"] = oRevisionPlanificadaTecnico.Planta;
                                        drAccionCorrectiva["Puerta"] = oRevisionPlanificadaTecnico.Puerta;
                                        drAccionCorrectiva["NumFavorito"] = oRevisionPlanificadaTecnico.NumFavorito;

                                        // Both flags start as "N" for a new order.
                                        drAccionCorrectiva["Cambios_EnServicioTecnico"] = "N";
                                        drAccionCorrectiva["Vinculada"] = "N";

                                        drAccionCorrectiva["FechaNotificacion"] = DBNull.Value;

                                        drAccionCorrectiva["ReferenciaExterna"] = referenciaExterna;

                                        // If the responsible technician, looked up by the
                                        // revision's Oficial, is unknown, the object id is stored
                                        // as null and the numeric id as 0.
                                        Tecnico oTecnicoResponsable = oTecnicoGrupoTecnicoNE.GetTecnico(oRevisionPlanificadaTecnico.Oficial);
                                        if (oTecnicoResponsable != null)
                                        {
                                            drAccionCorrectiva["IdObjTecnico_Responsable"] = oTecnicoResponsable.IdObjeto;
                                            drAccionCorrectiva["IdTecnico_Responsable"] = oTecnicoResponsable.IdObjeto;
                                        }
                                        else
                                        {
                                            drAccionCorrectiva["IdObjTecnico_Responsable"] = DBNull.Value;
                                            drAccionCorrectiva["IdTecnico_Responsable"] = 0;
                                        }

                                        // No closing operator and no resolving technician exist
                                        // yet. The first is 0 and the second is DBNull.
                                        drAccionCorrectiva["IdOperario_Cierra"] = 0;
                                        drAccionCorrectiva["IdObjTecnico_Resuelve"] = DBNull.Value;

						        		// The registration date, and FDate which copies it, are
						        		// the assignment date formatted as text. When no
						        		// assignment date was entered, this is MinValue.
						        		drAccionCorrectiva["Fecha_Registro"] = (fecha_primera_atencion).ToFullDateTimeString2();
                                        
                                        // A copy of the same string, so Fecha_Registro and FDate
                                        // are identical when the order is created.
                                        drAccionCorrectiva["FDate"] = drAccionCorrectiva["Fecha_Registro"];
                                        drAccionCorrectiva["IdCentro_Aux"] = oRevisionPlanificadaTecnico.IdCentro_Aux;
                                        drAccionCorrectiva["CAE"] = oRevisionPlanificadaTecnico.CAE;

                                        drAccionCorrectiva["Codigo"] = oRevisionPlanificadaTecnico.Codigo;

                                        drAccionCorrectiva["Latitud"] = oRevisionPlanificadaTecnico.Latitud;
                                        drAccionCorrectiva["Longitud"] = oRevisionPlanificadaTecnico.Longitud;

                                        drAccionCorrectiva["Motivo"] = "";

                                        drAccionCorrectiva["ReferenciaCatastral"] = oRevisionPlanificadaTecnico.ReferenciaCatastral;
                                        drAccionCorrectiva["VPO"] = oRevisionPlanificadaTecnico.VPO;
                                        drAccionCorrectiva["Orden"] = oRevisionPlanificadaTecnico.Orden;
                                        drAccionCorrectiva["EnviadaOrden"] = oRevisionPlanificadaTecnico.EnviadaOrden;
                                        drAccionCorrectiva["RecepCertificado"] = oRevisionPlanificadaTecnico.RecepCertificado;

                                        ((BaseNE<AccionCorrectiva>)oAccionCorrectivaNE).Save(ob, drAccionCorrectiva);
                                        // Must run after Save, because it reads the id that Save
                                        // established. The operation log and technician saves
                                        // below rely on IDPrincipal. If the new id is non-zero, a
                                        // later call skips saving unless bSeModificoGeneral is
                                        // set.
                                        IDPrincipal = ((BaseNE<AccionCorrectiva>)oAccionCorrectivaNE).GetIDEstablecido();

                                        // Generated for the same row, after Save and before local
                                        // changes are persisted.
                                        Global.GenerarIDSincroModificacion(drAccionCorrectiva, false, "");

                                        // Links the saved entity back to the revision object that
                                        // supplied the address data.
                                        oRevisionPlanificadaTecnico.AccionCorrectiva = ob;
                                        // Local changes are persisted before the operation record
                                        // and technician rows, which depend on the new
                                        // IDPrincipal, are written.
                                        Global.GuardarCambiosLocalesGeneralDirecto(false);

                                        // Records a Creado operation for the id just assigned.
                                        new OperacionTecnicoNE().AltaOperacionAccionCorrectiva(IDPrincipal, EnumOperacion.Creado);

                                        // Runs on the background thread, after IDPrincipal is set.
                                        GuardarTecnicosAccionCorrectiva();                                       

                                        // The deferred general save is called last, after every
                                        // local write for this order.
                                        Global.GuardarGeneralDiferido(oActivity);
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception here is caught inside the lambda, so the
                                        // task still finishes normally and the continuation runs.
                                        // One example is an unknown column name in the table.
                                        bGuardandoRegistro = false;
                                        
                                        Consola.MostrarError(ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name, "");
                                    }
                                    finally
                                    {
                                        Global.FinalizarTarea();
                                    }
                                }, tokenTask).ContinueWith((t) =>
                                {
                                    // The continuation gets no result from the task, so this
                                    // message does not depend on what happened inside it.
                                    UIHelper.MostrarMensaje("Telrator", "Datos guardados correctamente.");
                                }, tokenTask);
                                #endregion                                
                            }
                            #endregion
                        }
                        catch (Exception)
                        {
                            // Reached by exceptions thrown before the task starts, such as a null
                            // control from FindViewById, or by a cancelled token when the
                            // continuation is awaited.
                            bGuardandoRegistro = false;
                        }
                        finally
                        {
                            // Runs once the awaited continuation ends, whatever the outcome, and
                            // after the FinalizarTarea inside the task.
                            Global.FinalizarTarea();
                        }
                    }
                }
                else
                {
                    // A save is already in progress, so this call only runs FinalizarTarea and
                    // returns.
                    Global.FinalizarTarea();
                }
            }
            else
            {
                Global.FinalizarTarea();
            }
        }
    }
}
