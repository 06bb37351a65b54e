/*
 * Runs the equipment side of a corrective-action form. It has centre and zone search dialogs that
 * fill the form's `ViewHolder`, a background download of the equipment list, and a picker activity
 * whose grid columns come from the equipment type's attribute configuration. It also unlinks
 * equipment behind a confirmation, and opens the add/edit equipment screen. The methods share form
 * state: `dialogBuscar` lets only one search dialog be open at a time, and the rotation lock is
 * held while a dialog is up. `oTipoEquipamiento`, `oTipoEquipamientoActual`, `oZonaActual`,
 * `oCentro` and `IDPrincipal` decide which type, zone, centre and action every call works on. The
 * picker returns with request code 1100 and the equipment editor with 1030.
 */
#region Using
using System;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Entidades;
using Negocio;

using Android.App;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using FlatUI;
#endregion
namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Type lookups shared by every method here: `GetByID`, `EsFamilia` and the child-type
        /// queries through `GetAll`.
        /// </summary>
        private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        /// <summary>
        /// Supplies the per-type attribute configuration that `AgregarEquipos` turns into picker
        /// column names and headers.
        /// </summary>
        private ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();

        /// <summary>The views of the form that the centre and zone searches fill.</summary>
        public class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Kept in `oView.Tag`; the search handlers cast the tag back to this type, so the form
            /// view must carry a `ViewHolder` before a search can complete.
            /// </summary>
            public TextView txtCentro;
            public TextView txtZona;
            /// <summary>
            /// Stays hidden until a centre is chosen; `BuscarCentro` makes it visible so a zone can
            /// then be searched.
            /// </summary>
            public View ToolZona;
        }

        /// <summary>Forgets the images (files) and the anomaly counts shown: they belong to the centre or zone chosen before.</summary>
        private void LimpiarFicha_Archivos_Anomalias()
        {
            // The anomaly counts and image list describe the previous centre or zone, so they are
            // dropped as soon as a new one is picked.
            oDicAnomaliasEquipo.Clear();
            // Both the adapter field and the list's adapter are cleared, so nothing stale is
            // drawn; the null check covers a form whose image list was never created.
            oAccionesImagenesAdapter = null;
            if (lstImagenes != null)
                lstImagenes.Adapter = null;
        }

        #region Formulario
        /// <summary>
        /// A non-null `dialogBuscar` means a search dialog is already showing, so repeated taps do
        /// nothing. Every exit path sets it back to null and releases the rotation lock; a new exit
        /// path must do both, or no later search can open.
        /// </summary>
        public void BuscarCentro(object sender, EventArgs e)
        {
            if (dialogBuscar == null)
            {
                // Rotation stays locked while the dialog is up, so the activity is not recreated
                // under it. `QuitarFijacionRotacion` on each close path undoes this.
                Global.FijarRotacion(oActivity);

                dialogBuscar = new TelratorDialogCustom(oActivity);
                dialogBuscar.SetTitle("Buscar Centro");
                // With cancel off, the back key cannot close the dialog behind the code's back;
                // only selection or the accept button close it, and both reset `dialogBuscar`.
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.FichaSimpleDialog);

                TextView oLabelAviso = (TextView)dialogBuscar.FindViewById(Resource.Id.tvDialogFichaSimple);
                oLabelAviso.Text = "Introduzca descripcion:";
                oLabelAviso.Visibility = ViewStates.Visible;

                // Without a client, the filter stays empty and the search is not narrowed by
                // client or active state.
                string filtro = "";
                if (oCliente != null)
                {
                    // Limits results to the current client's centres; `ISNULL(activo,0)=1` treats
                    // a missing active flag as inactive.
                    filtro = " IdObjCliente='" + oCliente.IdObjeto + "' AND ISNULL(activo,0)=1";
                }

                AutoCompleteTextView TextBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.txtBuscar);
                ProgressBar oProgressBar = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.pbSearchLoading);
                // Searches the code-plus-description expression on the Centro table and sorts by
                // description ascending. Only this centre search sets `UsarOperadorIzquierda`; the
                // zone search leaves it unset.
                SearchAdapter autocompletar = new SearchAdapter(oActivity, TextBuscar, "Codigo + descripcion", "Centro", 30, filtro, "descripcion", "ASC", "", "") { LoadingIndicator = oProgressBar, UsarOperadorIzquierda = true };
                autocompletar.SelectItemEvent += delegate (object sender2, EventArgs e2)
                {                    
                    string value = (sender2 as TextView).Text.ToString();

                    if (value != null || value.Trim() != "")
                    {
                        try
                        {
                            // The chosen object comes from the adapter's `ActividadSelected`, not
                            // from the typed text; the typed text only gates entry into this
                            // block.
                            Centro oCentro = (Centro)autocompletar.ActividadSelected;
                            // The images and anomalies are cleared before the view changes.
                            // Choosing a centre then empties the zone text and tag, because a zone
                            // only has meaning inside its centre, and shows the zone tool for the
                            // next search.
                            LimpiarFicha_Archivos_Anomalias();                            
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtCentro.Text = oCentro.DescripcionCodigo;
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtCentro.Tag = oCentro;
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtZona.Tag = null;
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtZona.Text = "";
                            ((FichasCorrectivo.ViewHolder)oView.Tag).ToolZona.Visibility = ViewStates.Visible;

                            // Shows the remove-centre button now that a centre is held in
                            // `txtCentro.Tag`.
                            oView.FindViewById<ImageButton>(Resource.Id.bt_quitar_centro).Visibility = ViewStates.Visible;                            
                            // Dismisses the dialog, nulls the field and unlocks rotation, in that
                            // order, so the next search can open a fresh dialog.
                            dialogBuscar.Dismiss();
                            dialogBuscar = null;
                            Global.QuitarFijacionRotacion(oActivity);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                };

                // Closes the dialog without reading any selection, so pressing it leaves the form
                // as it was; it is the way out of this non-cancelable dialog.
                FlatButton btnBuscarCentro = (FlatButton)dialogBuscar.FindViewById(Resource.Id.btn_aceptar);
                btnBuscarCentro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnBuscarCentro.Click += (object se, EventArgs ev) =>
                {

                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                    Global.QuitarFijacionRotacion(oActivity);
                };
                dialogBuscar.Show();
                UIHelper.SetFullScreenDialog(dialogBuscar);

            }
        }

        /// <summary>
        /// Same single-dialog rule and rotation lock as `BuscarCentro`. A chosen zone fills only
        /// `txtZona`; the centre fields are left alone.
        /// </summary>
        public void BuscarZona(object sender, EventArgs e)
        {
            if (dialogBuscar == null)
            {
                Global.FijarRotacion(oActivity);

                dialogBuscar = new TelratorDialogCustom(oActivity);
                dialogBuscar.SetTitle("Buscar Zona");
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.FichaSimpleDialog);

                TextView oLabelAviso = (TextView)dialogBuscar.FindViewById(Resource.Id.tvDialogFichaSimple);
                oLabelAviso.Text = "Introduzca descripcion:";
                oLabelAviso.Visibility = ViewStates.Visible;

                string filtro = "";
                // The filter reads the `oCentro` field, not `txtCentro.Tag`, so zones are narrowed
                // to whichever centre that field holds; when it is null, the filter stays empty.
                if (oCentro != null)
                {
                    filtro = " IdObjCentro='" + oCentro.IdObjeto.ToString() + "'";
                }

                AutoCompleteTextView TextBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.txtBuscar);
                ProgressBar oProgressBar = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.pbSearchLoading);
                // Searches description on the Zona table, sorted by description ascending, with no
                // left-operator option set.
                SearchAdapter autocompletar = new SearchAdapter(oActivity, TextBuscar, "descripcion", "Zona", 30, filtro, "descripcion", "ASC", "", "") { LoadingIndicator = oProgressBar };
                autocompletar.SelectItemEvent += delegate (object sender2, EventArgs e2)
                {
                    string value = (sender2 as TextView).Text.ToString();
                    if (value != null || value.Trim() != "")
                    {
                        try
                        {
                            // The selection object is cast to `Zona`; the previous images and
                            // anomalies are cleared first, as with a centre.
                            Zona oZona = (Zona)autocompletar.ActividadSelected;
                            LimpiarFicha_Archivos_Anomalias();                            
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtZona.Text = oZona.Descripcion;
                            ((FichasCorrectivo.ViewHolder)oView.Tag).txtZona.Tag = oZona;
                            // Shows the remove-zone button once a zone is stored in `txtZona.Tag`.
                            oView.FindViewById<ImageButton>(Resource.Id.bt_quitar_zona).Visibility = ViewStates.Visible;

                            dialogBuscar.Dismiss();
                            dialogBuscar = null;
                            Global.QuitarFijacionRotacion(oActivity);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                };
                // Like the centre dialog, this button only closes and resets state; no zone is
                // applied.
                FlatButton btnBuscarZona = (FlatButton)dialogBuscar.FindViewById(Resource.Id.btn_aceptar);
                btnBuscarZona.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnBuscarZona.Click += (object se, EventArgs ev) =>
                {

                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                    Global.QuitarFijacionRotacion(oActivity);
                };
                dialogBuscar.Show();
                UIHelper.SetFullScreenDialog(dialogBuscar);                
            }
        }
        #endregion

        #region Pestañas
        /// <summary>
        /// Turns saving on in the data service only for the length of the download. The `finally`
        /// block turns it off again whether the call returns or throws, so the flag never stays on
        /// after this method. The business call takes the centre first and the zone second.
        /// `pParaPreventivo` defaults to true when callers omit it, as `ClickAgregarEquipos` does.
        /// </summary>
        public string DescargarEquipos(int idZona, int idCentro, bool pParaPreventivo = true)
        {
            try
            {
                Data.DataService.PermitirGuardar = true;
                Negocio.RevisionHistoricoCentroNE oPlanificadaNE = new Negocio.RevisionHistoricoCentroNE();
                return oPlanificadaNE.DescargarEquipos(idCentro, idZona, "Equipamiento", pParaPreventivo);
            }
            catch (Exception oError)
            {
                throw oError;
            }
            finally
            {
                Data.DataService.PermitirGuardar = false;
            }
        }

        #region Equipos
        /// <summary>
        /// Builds the equipment picker request. It picks which type id to show, builds two parallel
        /// lists (column names and their headers), attaches the revision, centre, zone and action
        /// context, and starts `ListadoEquiposConAnomalias` with request code 1100.
        /// `oAccionCorrectiva` is the caller's row; its `CodigoRevision` field is changed in memory
        /// here.
        /// </summary>
        public void AgregarEquipos(DataRow oAccionCorrectiva)
        {
            Intent intent;
            List<string> Columnas;
            List<string> Alias;
            int IdTipoEquipamiento;

            try
            {
                // When the action row is found, its code is recorded as being worked on before the
                // picker opens.
                DataRow oAccion = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (oAccion != null)
                {
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAccion.Field<string>("Codigo"));
                }

                intent = new Intent(oActivity.BaseContext, typeof(ListadoEquiposConAnomalias));
                Columnas = new List<string>();
                Alias = new List<string>();
                // Starts from the type stored on the action row; the branches below may replace it
                // with the type selected on the form.
                IdTipoEquipamiento = oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");


                // If the action's type is a family, the type in use becomes
                // `oTipoEquipamientoActual` when one is selected. A "Tipo de Equipamiento" column
                // is added only if that type is heritable. Example: action type 5 is a family, and
                // current type 12 has `SistemaHeredable` 1, so the id becomes 12 and the grid
                // starts with the type column.
                if (oTipoEquipamientoNE.EsFamilia(oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(), true).IdObjeto))
                {
                    if (oTipoEquipamientoActual != null)
                    {
                        IdTipoEquipamiento = oTipoEquipamientoActual.IdObjeto;
                        var tipofamilia = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true);

                        if (tipofamilia.SistemaHeredable == 1)
                        {
                            Columnas.Add("TipoEquipamiento");
                            Alias.Add("Tipo de Equipamiento");
                        }
                    }
                }
                else
                {
                    //Si el tipo es sistema heredable, agregamos la columna tipo de equipamiento a la grilla
                    if (oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true).SistemaHeredable == 1)
                    {
                        // A heritable non-family type keeps its own id and gains the type column,
                        // since its equipment can be of several child types.
                        Columnas.Add("TipoEquipamiento");
                        Alias.Add("Tipo de Equipamiento");
                    }
                    else// Si no es sistema heredable, buscamos si existe otro TipoEquipamiento definido por el usuario
                    {
                        // A non-heritable, non-family type is replaced by the form's current type
                        // when there is one; no extra column is added.
                        if (oTipoEquipamientoActual != null)
                        {
                            IdTipoEquipamiento = oTipoEquipamientoActual.IdObjeto;
                            var tt = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true);
                        }
                    }
                }

                //obtengo los parametros del equipo
                List<ConfTipoEq> ListaConfTipoEq = null;

                //Veo si el tipo de equipo tiene configurado PARAMETROS HEREDABLES (exe: para GAMA)
                var tipoGama = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true);
                // Attribute columns come from the parent's configuration when the type has a
                // parent that is heritable; otherwise, and when the parent id is 0, they come from
                // the type's own configuration.
                TipoEquipamiento tipoPadre = null;
                if (tipoGama.IdObjTipoEquipamiento_Padre != 0)
                {
                    tipoPadre = oTipoEquipamientoNE.GetByID(tipoGama.IdObjTipoEquipamiento_Padre.ToString(), true);
                    if (tipoPadre.SistemaHeredable == 1)
                    {
                        ListaConfTipoEq = oConfTipoEqNE.GetAll(tipoPadre, true);
                    }
                    else
                    {
                        ListaConfTipoEq = oConfTipoEqNE.GetAll(tipoGama, true);
                    }
                }
                else
                {
                    ListaConfTipoEq = oConfTipoEqNE.GetAll(tipoGama, true);
                }

                // Names are added in the configuration's order, after the optional type column.
                foreach (ConfTipoEq datoConfiguracion in ListaConfTipoEq)
                {
                    Columnas.Add(datoConfiguracion.NombreAtributo);
                }


                // A second pass over the same list in the same order keeps `Alias[i]` matched to
                // `Columnas[i]`. An empty alias falls back to the attribute name, so every column
                // gets a header.
                foreach (ConfTipoEq datoConfiguracion in ListaConfTipoEq)
                {
                    if (datoConfiguracion.Alias != "")
                    {
                        Alias.Add(datoConfiguracion.Alias);
                    }
                    else
                    {
                        Alias.Add(datoConfiguracion.NombreAtributo);
                    }
                }
                intent.PutStringArrayListExtra("Columnas", Columnas);
                intent.PutStringArrayListExtra("ColumnasAlias", Alias);
                intent.PutExtra("Titulo", "Seleccione uno o mas equipos");

                // With a planned revision, the picker shows anomalies for that revision code. The
                // action row's `CodigoRevision` is brought in line with it when the two differ.
                if (oRevisionPlanificadaTecnico != null)
                {
                    intent.PutExtra("ConAnomalias", 1);
                    intent.PutExtra("CodigoRevision", oRevisionPlanificadaTecnico.Codigo);

                    string CodRevAccionCo = oAccionCorrectiva.Field<string>("CodigoRevision");
                    if (oRevisionPlanificadaTecnico.Codigo != CodRevAccionCo)
                    {
                        oAccionCorrectiva.SetField("CodigoRevision", oRevisionPlanificadaTecnico.Codigo);
                    }
                }
                else
                {
                    // Without a planned revision, anomalies are off and an empty code is sent. The
                    // row's `CodigoRevision` is set to null, so the revision code does not carry
                    // over.
                    intent.PutExtra("ConAnomalias", 0);
                    intent.PutExtra("CodigoRevision", "");
                    oAccionCorrectiva.SetField("CodigoRevision", (string)null);
                }

                intent.PutExtra("idCentro", oAccionCorrectiva.Field<int>("IdObjCentro"));

                // The zone selected on the form wins over the zone stored on the action row.
                if (oZonaActual != null)
                    intent.PutExtra("idZona", oZonaActual.IdObjeto);
                else
                    intent.PutExtra("idZona", oAccionCorrectiva.Field<int>("IdObjZona_Centro"));

                intent.PutExtra("idTipoEquipamiento", IdTipoEquipamiento);
                intent.PutExtra("idAccionCorrectiva", oAccionCorrectiva.Field<int>("IdObjeto"));

                // With `ClearTop` plus `SingleTop`, an existing picker instance on the back stack
                // is brought to the top and reused, not started a second time.
                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.BroughtToFront);
                intent.AddFlags(ActivityFlags.ClearTop);
                // The picker's result comes back to the activity under request code 1100.
                oActivity.StartActivityForResult(intent, 1100);


            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Decides whether the equipment list must be downloaded first. A planned revision opens
        /// the picker directly. Otherwise it tries to connect: when online, it downloads in the
        /// background and then opens the picker. When offline, it opens the picker only if a
        /// download flag already exists for this zone and centre.
        /// </summary>
        public void ClickAgregarEquipos(object sender, EventArgs ev)
        {
            int idZona;
            int idCentro;
            string mensaje;
            DataRow oAccionCorrectiva;
            
            // Read before the `try`, so a failure loading the row is not caught by this handler's
            // `catch`.
            oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            try
            {
                idZona = 0;
                // Zone resolution matches `AgregarEquipos`: the form's current zone first, then
                // the action row's zone.
                if (oZonaActual != null)
                    idZona = oZonaActual.IdObjeto;
                else
                    idZona = oAccionCorrectiva.Field<int>("IdObjZona_Centro");
                idCentro = oAccionCorrectiva.Field<int>("IdObjCentro");
                mensaje = "";
                if (oRevisionPlanificadaTecnico == null)
                {
                    Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                    this.IniciarTarea();

                    if (!DataProvider.Desconectado)
                    {
                        // A progress bar covers the download; it is closed in the continuation on
                        // the UI thread.
                        UIHelper.CrearProgressBar("Telrator", "Descargando equipos, por favor espere...", 0, false, false, "Ocultar", false);

                        // DescargarEquipos runs on a background task; when it completes, the
                        // continuation closes the progress bar on the UI thread and, unless the
                        // download threw, opens the picker.
                        Task.Factory.StartNew<string>(() => this.DescargarEquipos(idZona, idCentro), tokenTask)
                            .ContinueWith(x =>
                            {
                                // `tokenTask` is passed to both the task and `ContinueWith`. If it
                                // is cancelled before the download ends, the continuation is
                                // cancelled too and this progress bar is not closed from here.
                                this.IniciarTarea();

                                oActivity.RunOnUiThread(() =>
                                {
                                    UIHelper.FinalizarProgressBar();
                                    // A faulted download only closes the progress bar; the picker
                                    // opens only after a download that did not throw.
                                    if (!x.IsFaulted)
                                    {
                                        try
                                        {
                                            AgregarEquipos(oAccionCorrectiva);
                                        }
                                        catch (Exception e)
                                        {
                                            // Errors raised while building or starting the picker
                                            // are shown to the user, not left on the task.
                                            Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                                        }
                                    }
                                });

                            }, tokenTask);
                    }
                    else
                    {
                        // The flag check is the offline fallback: equipment downloaded on an
                        // earlier connection lets the picker open without a network.
                        if (!GestorArchivos.ExisteBanderaEquipos(idZona, idCentro))
                        {
                            Consola.MostrarMensaje("Se necesita conexion para realizar esta operacion", "Telrator", 0, true, false, false, false);
                        }
                        else
                        {
                            AgregarEquipos(oAccionCorrectiva);
                        }
                    }
                }
                else
                {
                    AgregarEquipos(oAccionCorrectiva);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlinks the selected equipment from the current action after the user confirms. It sets
        /// the first-attention date, saves local changes, and reloads the list filtered to the
        /// current type and zone. Nothing happens when the list is empty.
        /// </summary>
        public void clickQuitarEquipo(object sender, EventArgs ev)
        {
            try
            {
                Dialog dialogConfirmacion;

                if (oEquiposAdapter.GetItems().Count > 0)
                {
                    // The action is recorded as being worked on as soon as the dialog is offered,
                    // before the user confirms.
                    DataRow oAccion = this.oAccionCorrectivaNE.GetAccionCorrectiva(this.IDPrincipal);
                    if (oAccion != null)
                    {
                        ControlActividad.RegistrarTrabajandoAutomatico(this.oActivity, oAccion.Field<string>("Codigo"));
                    }

                    dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Quitar equipamiento");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.FichaConfirmacionQuitar);

                    TextView lblDescripcion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.tvFichaConfirmacionQuitarDato);
                    lblDescripcion.Text = "¿Seguro quiere desvincular el equipamiento seleccionado con el correctivo actual?";

                    Button btnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.bt_dialogFDPibe_aceptar);
                    btnAceptar.Click += (object a, EventArgs b) =>
                    {
                        try
                        {
                            if (oEquiposAdapter != null)
                            {
                                int idEquipamiento = oEquiposAdapter.getSelectedId();
                                string cod_rev_plani = "";

                                // `oAccionCorrectiva` here is the class field; it is loaded on
                                // first use and reused after that.
                                if (oAccionCorrectiva == null)
                                    oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(this.IDPrincipal);

                                // A null or `DBNull` revision code is sent as an empty string, so
                                // the delete call always gets a string.
                                if (oAccionCorrectiva["CodigoRevision"] != null && oAccionCorrectiva["CodigoRevision"] != DBNull.Value)
                                    cod_rev_plani = oAccionCorrectiva.Field<string>("CodigoRevision").ToString();


                                // The date, the save and the list refresh happen only when the
                                // delete reports success.
                                if (EliminarEquipamientoAccionCorrectiva(this.IDPrincipal, idEquipamiento, cod_rev_plani))
                                {
                                    oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(this.IDPrincipal);
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                    var oListaEquipos = oAccionCorrectivaNE.GetEquipamientos(this.IDPrincipal);

                                    // The reloaded list is narrowed to what the current tab shows.
                                    // For a heritable type, that is equipment of any visible,
                                    // non-general child type in the current zone; otherwise it is
                                    // equipment of exactly that type in the current zone. Example:
                                    // type 7 is heritable with children 8 and 9, so rows of type 8
                                    // or 9 in `oZonaActual` stay.
                                    if (oTipoEquipamientoActual != null)
                                    {
                                        TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoActual;
                                        if (oTipoEquipamiento.SistemaHeredable == 1)
                                        {
                                            List<TipoEquipamiento> listaTiposHijos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto.ToString(), "sistema asc, orden asc");
                                            int[] idsTiposHijos = listaTiposHijos.AsEnumerable().Select(te => te.IdObjeto).ToArray();

                                            oListaEquipos = oListaEquipos.AsEnumerable().Where(e => idsTiposHijos.Contains(e.Field<int>("IdObjTipoEquipamiento")) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto)).ToList();
                                        }
                                        else
                                        {
                                            oListaEquipos = oListaEquipos.AsEnumerable().Where(e => e.Field<int>("IdObjTipoEquipamiento").Equals(oTipoEquipamiento.IdObjeto) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto)).ToList();
                                        }



                                    }

                                    // If equipment remains, the list is refreshed and the first
                                    // row is selected so an item is always selected.
                                    if (oListaEquipos.Count > 0)
                                    {
                                        oEquiposAdapter.ActualizarListaItems(oListaEquipos);
                                        oEquiposAdapter.SetSelectedItem(0, false);
                                    }
                                    else
                                    {
                                        // With no equipment left, the zone spinner is enabled
                                        // again so another zone can be chosen, and the list is
                                        // emptied.
                                        Spinner comboZona = oView.FindViewById<Spinner>(Resource.Id.pestFichas_zonasSpinner);
                                        comboZona.Enabled = true;

                                        oEquiposAdapter.ActualizarListaItems(oListaEquipos);
                                    }
                                }
                            }

                            // The dialog closes only after the whole accept path runs; if anything
                            // throws, the error is shown and the dialog stays open.
                            dialogConfirmacion.Dismiss();
                        }
                        catch (Exception e)
                        {
                            Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                        }
                    };

                    Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.bt_dialogFDPibe_cancelar);
                    btnCancelar.Click += (object a, EventArgs b) =>
                    {
                        dialogConfirmacion.Dismiss();
                    };
                    dialogConfirmacion.Show();
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Id 0 tells `AgregarEquipo` to create new equipment, not edit existing equipment.
        /// </summary>
        public void clickAltaEquipo(object sender, EventArgs ev)
        {
            try
            {
                AgregarEquipo(0);
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Edits the selected equipment only when there is a selection with a non-zero id.
        /// </summary>
        public void clickModificarEquipo(object sender, EventArgs ev)
        {
            try
            {
                if (oEquiposAdapter.Count > 0)
                {
                    int IdEquipo = oEquiposAdapter.getSelectedId();
                    if (IdEquipo != 0)
                    {
                        DataRow oEquipamiento = this.oAccionCorrectivaNE.GetEquipamiento(IdEquipo);
                        // Both flags are read as `byte`, so the row's columns must hold that type
                        // or `Field` throws.
                        byte activo = oEquipamiento.Field<byte>("activo");
                        byte excluirrevision = oEquipamiento.Field<byte>("excluirrevision");

                        // Only the combination inactive (0) and excluded from revision (1) blocks
                        // editing; an inactive item that is not excluded can still be edited.
                        if (activo == 0 && excluirrevision == 1)
                        {
                            Consola.MostrarMensaje("No se puede modificar el equipo porque fue dado de baja en el inventario", "", 0, true, false, false, false);
                        }
                        else
                        {
                            AgregarEquipo(IdEquipo);
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("Seleccione el equipo a modificar", "", 0, true, false, false, false);
                    }
                }
                else
                {
                    Consola.MostrarMensaje("Seleccione el equipo a modificar", "", 0, true, false, false, false);
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Opens the add/edit equipment screen. For new equipment on a heritable system, the user
        /// first picks a child type from a dialog, which then calls `AbrirPantallaAgregarEquipo`.
        /// Every other case works out the system and child type ids here and starts
        /// `AgregarEquipoInstalacion` with request code 1030.
        /// </summary>
        private void AgregarEquipo(int pIdEquipo)
        {
            try
            {
                // Family status is always judged on the form's base type `oTipoEquipamiento`, not
                // on the current selection.
                bool EsFamilia = oTipoEquipamientoNE.EsFamilia(oTipoEquipamiento.IdObjeto);

                TipoEquipamiento oTipoEquipamientoix = null;
                // The working type is the form's current type when one is set, otherwise the base
                // type.
                if (oTipoEquipamientoActual != null)
                {
                    oTipoEquipamientoix = oTipoEquipamientoActual;
                }
                else
                {
                    oTipoEquipamientoix = oTipoEquipamiento;
                }

                // The child-type dialog appears only when three things hold: the working type is
                // heritable, the equipment is new (id 0), and the base type is a system.
                if (oTipoEquipamientoix.SistemaHeredable == 1 && pIdEquipo == 0 && oTipoEquipamiento.Sistema == 1) //HERENCIA //esto pasa solo si el tipo heredable es una FAMILIA DE SISTEMAS
                {
                    Android.App.Dialog dialogTipoEq = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogTipoEq.SetTitle("Seleccione tipo de equipamiento");
                    dialogTipoEq.SetCancelable(true);
                    dialogTipoEq.SetCanceledOnTouchOutside(false);

                    dialogTipoEq.SetContentView(Resource.Layout.EligeTipoEquipo);
                    List<Periodicidad> listPeriodo = new List<Periodicidad>();
                    List<string> listmostrarPeriodo = new List<string>();
                    Spinner spComboValores = (Spinner)dialogTipoEq.FindViewById(Resource.Id.sp_TipoEquipo_Tipo);
                    ArrayAdapter adapter = new ArrayAdapter<string>(oActivity, Resource.Layout.GeneralSpinnerItem);


                    // For a family base type, the children are taken from the current type.
                    if (EsFamilia)
                    {
                        oTipoEquipamientoix = oTipoEquipamientoActual;
                    }

                    // Only non-general, app-visible child types are offered, in their configured
                    // order.
                    List<TipoEquipamiento> listaTipoEquipamientoHijos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamientoix.IdObjeto.ToString(), "orden ASC");
                    List<TipoEquipamiento> listaTipoEquipamientoHijosFinal = new List<TipoEquipamiento>();

                    foreach (TipoEquipamiento pCodDocumento in listaTipoEquipamientoHijos)
                    {
                        listaTipoEquipamientoHijosFinal.Add(pCodDocumento);
                    }


                    List<TipoEquipamiento> oListTiposEquipamientosFinalHijos = new List<TipoEquipamiento>();
                    int contador = 0;
                    // Inserting at `contador` puts item i at spinner position i, keeping the
                    // spinner aligned with `oListTiposEquipamientosFinalHijos`.
                    foreach (TipoEquipamiento tipoEQ in listaTipoEquipamientoHijosFinal)
                    {
                        adapter.Insert(tipoEQ.Descripcion.ToString(), contador);
                        oListTiposEquipamientosFinalHijos.Add(tipoEQ);
                        contador++;
                    }

                    adapter.SetDropDownViewResource(Resource.Layout.GeneralSpinnerDropDownItem);
                    spComboValores.Adapter = adapter;
                    // The dialog is shown before the handlers are attached; clicks are dispatched
                    // later on this same UI thread, so the handlers are in place before any tap.
                    dialogTipoEq.Show();


                    Button btnAceptar = (Button)dialogTipoEq.FindViewById(Resource.Id.GenBtnEliTETabOk);
                    if (btnAceptar != null)
                    {
                        btnAceptar.Click += (object a, EventArgs b) =>
                        {
                            try
                            {
                                // An `ArrayAdapter`'s item id is its position, so `SelectedItemId`
                                // indexes the parallel list directly.
                                TipoEquipamiento oTipoEquipamientoHeader = oListTiposEquipamientosFinalHijos[(int)spComboValores.SelectedItemId];

                                Revision oRevision = null;
                                // A null revision makes `AbrirPantallaAgregarEquipo` use revision
                                // id 0.
                                this.AbrirPantallaAgregarEquipo(oRevision, pIdEquipo, oTipoEquipamientoHeader);
                            }
                            catch (Exception e)
                            {
                                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                            }

                            // The dialog closes even when opening the editor failed; the error has
                            // already been shown.
                            dialogTipoEq.Dismiss();
                        };

                    }

                    Button btnCancelar = (Button)dialogTipoEq.FindViewById(Resource.Id.GenBtnEliTETabCancel);
                    if (btnCancelar != null)
                    {
                        btnCancelar.Click += (object a, EventArgs b) =>
                        {
                            dialogTipoEq.Dismiss();
                        };
                    }

                }
                else //NO ES HERENCIA
                {
                    // Non-heritable path, and also the path for editing any existing equipment.
                    int IdTipoEquipamiento = 0;
                    if (oTipoEquipamiento != null)
                        IdTipoEquipamiento = oTipoEquipamiento.IdObjeto;

                    TipoEquipamiento oTipoEquipamientohijo = null;
                    TipoEquipamiento oTipoEquipParaGraficar = null;

                    EsFamilia = oTipoEquipamientoNE.EsFamilia(oTipoEquipamiento.IdObjeto);
                    if (EsFamilia)
                    {
                        oTipoEquipamientoix = oTipoEquipamientoActual;
                    }

                    // When editing, the type comes from the stored equipment. For new equipment,
                    // it comes from the working type when the base type is a system, and from the
                    // base type otherwise; that type also supplies the title.
                    if (pIdEquipo != 0)
                    {
                        IdTipoEquipamiento = (int)oEquipamientoNE.GetByID(pIdEquipo.ToString(), true).GetValor("IdObjTipoEquipamiento");
                        oTipoEquipParaGraficar = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true);
                    }
                    else
                    {
                        if (oTipoEquipamiento.Sistema == 1)
                        {
                            oTipoEquipParaGraficar = oTipoEquipamientoix;
                            IdTipoEquipamiento = oTipoEquipamientoix.IdObjeto;
                        }
                        else
                        {
                            oTipoEquipParaGraficar = oTipoEquipamiento;
                            IdTipoEquipamiento = oTipoEquipamiento.IdObjeto;
                        }
                    }

                    // Finds the system type sent to the editor. A heritable working type is itself
                    // the system. Otherwise, a heritable parent becomes the system; when the
                    // parent is not heritable, the equipment's own type is used. Example: working
                    // type 20 has heritable parent 10, so the system is 10 and the child is
                    // `IdTipoEquipamiento`.
                    if (oTipoEquipamientoix.SistemaHeredable == 0)
                    {
                        TipoEquipamiento oTipoEquipamientoPadreVarios = oTipoEquipamientoNE.GetByID(oTipoEquipamientoix.IdObjTipoEquipamiento_Padre.ToString(), true);

                        if (oTipoEquipamientoPadreVarios.SistemaHeredable == 0)
                        {
                            oTipoEquipamientohijo = oTipoEquipamientoNE.GetByID(IdTipoEquipamiento.ToString(), true);
                        }
                        else
                        {
                            oTipoEquipamientohijo = oTipoEquipamientoPadreVarios;
                        }
                    }
                    else
                    {
                        oTipoEquipamientohijo = oTipoEquipamientoNE.GetByID(oTipoEquipamientoix.IdObjeto.ToString(), true);
                    }
                    Intent intent = new Intent();
                    intent = new Intent(oActivity.BaseContext, typeof(AgregarEquipoInstalacion));
                    // The zone is taken from `oZona` when set, otherwise from `oZonaActual`; the
                    // centre is sent only when `oCentro` is set.
                    if (oZona != null)
                    {
                        intent.PutExtra("IdZona", oZona.IdObjeto);
                    }
                    else
                    {
                        intent.PutExtra("IdZona", oZonaActual.IdObjeto);
                    }

                    if (oCentro != null)
                    {
                        intent.PutExtra("IdObjCentro", oCentro.IdObjeto);
                    }

                    // Links the new or edited equipment to this action through its id and a fixed
                    // document type.
                    intent.PutExtra("IdObjDocumentoVinculado", IDPrincipal);
                    intent.PutExtra("IdObjTipoDocumentoVinculado", 101);

                    // This empty revision exists only to send `IdRevisionEquipo` 0; this path has
                    // no revision.
                    Revision oRevision = null;
                    oRevision = new Revision();
                    oRevision.IdObjeto = 0;

                    List<string> Columnas = new List<string>();
                    Columnas.Add("Alias");
                    Columnas.Add("editorValor");
                    // The editor is given two fixed columns, alias and value editor.
                    intent.PutStringArrayListExtra("Columnas", Columnas);


                    intent.PutExtra("IdRevision", 0);
                    intent.PutExtra("IdZonaDetalle", "0");
                    intent.PutExtra("IdRevisionEquipo", oRevision.IdObjeto);
                    intent.PutExtra("IdTipoEquipo", IdTipoEquipamiento);
                    intent.PutExtra("IdEquipo", pIdEquipo);
                    intent.PutExtra("Duplicar", 0);
                    intent.PutExtra("Orden", "Orden ASC");
                    // Id 0 means the screen adds equipment; any other id means it edits, and the
                    // title says which.
                    if (pIdEquipo == 0)
                    {
                        intent.PutExtra("Titulo", "Agregar Equipo - " + oTipoEquipParaGraficar.Descripcion);
                    }
                    else
                    {
                        intent.PutExtra("Titulo", "Editar Equipo - " + oTipoEquipParaGraficar.Descripcion);
                    }

                    // The system id and the filter use the resolved system type, while the child
                    // id carries the equipment type.
                    intent.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientohijo.IdObjeto);
                    intent.PutExtra("IdObjTipoEquipamientoHijo", IdTipoEquipamiento);
                    intent.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamientohijo.IdObjeto.ToString());
                    // Shares request code 1030 with `AbrirPantallaAgregarEquipo`, so both paths
                    // return through the same result handling.
                    oActivity.StartActivityForResult(intent, 1030);

                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }

        }
        /// <summary>
        /// Starts the equipment editor for a child type chosen in `AgregarEquipo`'s dialog. The
        /// system id and the filter use the base type, or the form's current type when the base
        /// type is a family. The child id, title and `IdTipoEquipo` all use `pTipoEquipamiento`. A
        /// null `oRevision` gives revision id 0.
        /// </summary>
        public void AbrirPantallaAgregarEquipo(Revision oRevision, int pIdEquipo, TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent(oActivity.BaseContext, typeof(AgregarEquipoInstalacion));
                if (oZona != null)
                {
                    intent.PutExtra("IdZona", oZona.IdObjeto);
                }
                else
                {
                    intent.PutExtra("IdZona", oZonaActual.IdObjeto);
                }

                if (oCentro != null)
                {
                    intent.PutExtra("IdObjCentro", oCentro.IdObjeto);
                }

                // Family status is judged on the base type, as in `AgregarEquipo`.
                if (oTipoEquipamientoNE.EsFamilia(oTipoEquipamiento.IdObjeto) == false)
                {
                    intent.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamiento.IdObjeto);
                    intent.PutExtra("IdObjTipoEquipamientoHijo", pTipoEquipamiento.IdObjeto);
                }
                else
                {
                    intent.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientoActual.IdObjeto);
                    intent.PutExtra("IdObjTipoEquipamientoHijo", pTipoEquipamiento.IdObjeto);
                }

                intent.PutExtra("IdObjDocumentoVinculado", IDPrincipal);
                intent.PutExtra("IdObjTipoDocumentoVinculado", 101);
                int idRevis = 0;
                if (oRevision != null)
                {
                    idRevis = oRevision.IdObjeto;
                }
                List<string> Columnas = new List<string>();
                Columnas.Add("Alias");
                Columnas.Add("editorValor");

                intent.PutExtra("IdTipoEquipo", pTipoEquipamiento.IdObjeto);
                intent.PutStringArrayListExtra("Columnas", Columnas);
                intent.PutExtra("Orden", "Orden ASC");
                intent.PutExtra("Titulo", "Agregar Equipo - " + pTipoEquipamiento.Descripcion);
                // The filter matches the system id sent above, so the editor lists attributes of
                // the same type it records as the system.
                if (oTipoEquipamientoNE.EsFamilia(oTipoEquipamiento.IdObjeto) == false)
                {
                    intent.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamiento.IdObjeto.ToString());
                }
                else
                {
                    intent.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamientoActual.IdObjeto.ToString());
                }

                intent.PutExtra("IdEquipo", pIdEquipo);
                // Releases the rotation lock before leaving for the editor.
                Global.QuitarFijacionRotacion(oActivity);
                // The result comes back under request code 1030, the same code `AgregarEquipo`
                // uses.
                oActivity.StartActivityForResult(intent, 1030);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #endregion
    }
}
