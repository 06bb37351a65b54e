/*
 * Drives three lists of a corrective-action record that share one ListView (listViewObjPadre) and
 * one fixed header area: planned materials, consumed materials and the logged work-time entries.
 * Each Finalizar… method sets the adapter's row icons and header, then attaches edit or delete
 * handlers. Those handlers open confirmation or edit dialogs, write through the business objects,
 * and reload the adapter. The data changes end with Global.GuardarCambiosLocalesGeneralDirecto,
 * and each Finalizar… method closes the progress bar in finally. Shared state comes from the
 * partial class: oView, oActivity, oColumnas, bEditable, IDPrincipal and the oAccionCorrectiva
 * row. The file also handles the add-material dialog's accept button, a stock lookup launched
 * after a data sync, and a date picker used by the time-entry dialog.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using BaseNegocio;
using Negocio;
using Entidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Actividad que gestionará ls fichas de materiales correctivos
    /// </summary>
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Adapter for the work-time rows; built by CrearAdaptadorAccionesTiempos from
        /// oListAccionesTiempos and rebound in FinalizarActualizarAccionesTiempos.
        /// </summary>
        private GeneralListViewAdapter<DataRow> oAccionesTiemposAdapter;
        /// <summary>
        /// Adapter for consumed-material rows; its selected row id is what the delete confirmation
        /// removes.
        /// </summary>
        private GeneralListViewAdapter<DataRow> oMaterialesAdapter;
        /// <summary>
        /// Column names shared by all three adapters; each CreateFixedHeader call builds one header
        /// cell per entry.
        /// </summary>
        private List<string> oColumnas;
        /// <summary>
        /// Progress value passed by ref to the sync calls in MostrarMaterial, updated there and
        /// then handed to Global.FinIniciarSincronizar.
        /// </summary>
        private double dPorcSincro;
        /// <summary>
        /// Adapter for planned-material (prevision) rows; reloaded after deletions by filtering on
        /// IdEntidad equal to the action's IdObjeto.
        /// </summary>
        private GeneralListViewAdapter<Entidades.MaterialPrevisionEntidadListado> oMaterialesPrevisionAdapter;
        /// <summary>
        /// List passed to Global.IniciarActualizarLista when the stock lookup syncs data.
        /// </summary>
        private List<string> oLista;
        private List<DataRow> oListAccionesTiempos;
        /// <summary>
        /// Display aliases for oColumnas, passed to the time-entry adapter in the same order as the
        /// column names.
        /// </summary>
        private List<string> oColumnasAlias;
        private ListView lstAccionesTiempos;
        /// <summary>
        /// Quantity field read by the add-material accept handler; its text is parsed with the
        /// current culture.
        /// </summary>
        private TextView txt_cantidad;
        private EditText editorOrservaciones;
        private ListView lstMateriales;
        /// <summary>
        /// Reused to reload the planned-material list after a deletion.
        /// </summary>
        private MaterialPrevisionEntidadListadoNE oMaterialPrevisionListadoNE = new MaterialPrevisionEntidadListadoNE();
        /// <summary>
        /// Source of the schedule-type list for the time-entry dialog spinner.
        /// </summary>
        private TipoHorarioNE oTipoHorarioNE = new TipoHorarioNE();
        private ListView lstMaterialesPrevision;


        /// <summary>
        /// Este método se ejecuta cuando se va a mostrar los datos detalles del material
        /// </summary>
        private void FinalizarActualizarMaterialesPrevision()
        {
            try
            {
                // All three list setups look up the same view id, so the list bound most recently
                // is the one shown.
                this.lstMaterialesPrevision = (ListView)oView.FindViewById(Resource.Id.listViewObjPadre);
                this.lstMaterialesPrevision.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                // The edit icon appears only for editors, while the delete icon is always shown;
                // the delete handler checks bEditable itself, so a non-editor's tap does nothing.
                this.oMaterialesPrevisionAdapter.MostrarIcono1 = this.bEditable;
                this.oMaterialesPrevisionAdapter.MostrarIcono2 = true; //Mostrar icono borrar
                this.oMaterialesPrevisionAdapter.MostrarIcono3 = false;
                this.oMaterialesPrevisionAdapter.FontSizeCabecera = 13;
                // Header is sized from oColumnas.Count and placed into linLayoutCabeceraListView
                // of the current view.
                this.oMaterialesPrevisionAdapter.CreateFixedHeader(oColumnas.Count, oView, Resource.Id.linLayoutCabeceraListView);
                this.oMaterialesPrevisionAdapter.EditEvent += delegate (object sender, System.EventArgs e)
                {                    
                };

                //Evento que se ejecuta cuando se pulsa sobre el icono 2 de la fila
                this.oMaterialesPrevisionAdapter.DeleteEvent += delegate (object sender, System.EventArgs e)
                {
                    try
                    {
                        //Si el usuario posee permisos para editar
                        if (this.bEditable)
                        {
                            // The adapter puts the tapped row's MaterialPrevisionEntidadListado
                            // into args.Parameter; the cast fails if the event carries anything
                            // else, and the outer catch reports it.
                            ListadoEventArgs args = (ListadoEventArgs)e;
                            MaterialPrevisionEntidadNE oMaterialPrevisionNE = new MaterialPrevisionEntidadNE();
                            MaterialPrevisionEntidadListado pMaterialPrevision = ((MaterialPrevisionEntidadListado)args.Parameter);

                            //Declarar el dialog de confirmacion de eliminar
                            Dialog dialogConfirmacion = new TelratorDialog(this.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            // The confirmation dialog can be dismissed by back or outside touch
                            // because it is cancelable.
                            dialogConfirmacion.SetTitle("Eliminar prevision");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.ManejoPermisosConfirmacionEliminarDialog);
                            ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_mensaje)).Text = "¿Seguro quiere eliminar las previsiones de material seleccionado?";
                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionEliminarAceptar)).Click += delegate (object a, System.EventArgs b)
                            {
                                // On accept, a prevision with consumed units is refused. Otherwise
                                // every detail prevision for this product and action is deleted,
                                // then the listing row, and the list is reloaded.
                                try
                                {
                                    //Comprobar si tiene unidades consumidas
                                    if (pMaterialPrevision.UnidadesConsumidas > 0)
                                    {
                                        // The dialog is closed before the message so the message
                                        // is not hidden behind it.
                                        dialogConfirmacion.Dismiss();
                                        Consola.MostrarMensaje("El articulo seleccionado posee consumos informados, no se puede eliminar hasta que se eliminen los consumos", "");
                                    }                                
                                    else
                                    {
                                        MaterialPrevisionEntidadNE oMaterialPrevisionEntidadNE = new MaterialPrevisionEntidadNE();
                                        MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new MaterialPrevisionEntidadListadoNE();

                                        //Obtengo todas las previsiones
                                        List<MaterialPrevisionEntidad> lMaterialPrevision = oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + pMaterialPrevision.IdObjProducto?.Replace("'", "''") + "' AND IdObjAccionCorrectiva=" + this.IDPrincipal);
                                        // The detail query above doubles single quotes in the
                                        // product id, so an id like O'R becomes 'O''R' and stays
                                        // one literal. The flag starts false, so an empty result
                                        // skips the loop and goes to the else branch.
                                        bool recibidoEliminarSincro = false;
                                        MaterialPrevisionEntidad oMaterialPrevision = null;

                                        //Recorrer cada previsión de material
                                        foreach (MaterialPrevisionEntidad p in lMaterialPrevision)
                                        {
                                            oMaterialPrevision = p;
                                            // Each detail is deleted with false as the second
                                            // argument. The loop stops at the first failure, and
                                            // details deleted before it stay deleted.
                                            recibidoEliminarSincro = oMaterialPrevisionEntidadNE.Eliminar(ref oMaterialPrevision, false);
                                            if (!recibidoEliminarSincro) { break; }
                                        }

                                        // Reaches true only when at least one detail existed and
                                        // every one was deleted.
                                        if (recibidoEliminarSincro)
                                        {
                                            // Removes the listing row itself once its detail
                                            // previsions are gone.
                                            if (oMaterialPrevisionEntidadListadoNE.Eliminar(ref pMaterialPrevision, false))                                        
                                            {
                                                recibidoEliminarSincro = true;
                                            }

                                            if (recibidoEliminarSincro)
                                            {                                            
                                                // Reloads the whole planned list for the action
                                                // (IdEntidad = its IdObjeto) and replaces the
                                                // adapter's items.
                                                List<MaterialPrevisionEntidadListado> oListMaterialPrevision = oMaterialPrevisionListadoNE.GetAll("IdEntidad = " + oAccionCorrectiva.Field<int>("IdObjeto"));
                                                this.oMaterialesPrevisionAdapter.ActualizarListaItems(oListMaterialPrevision);
                                                dialogConfirmacion.Dismiss();
                                            }
                                        }
                                        else
                                        {
                                            dialogConfirmacion.Dismiss();

                                            // Tells a failed detail delete (details exist) apart
                                            // from a listing row that has no details at all.
                                            if (lMaterialPrevision.Count != 0)
                                            {
                                                Consola.MostrarMensaje("No se pudo eliminar la prevision del material", "");
                                            }
                                            else
                                            {
                                                // With no details to remove, the listing row is
                                                // deleted directly with true as the second argument,
                                                // and the list is refreshed without a message.
                                                oMaterialPrevisionEntidadListadoNE.Eliminar(ref pMaterialPrevision, true);

                                                //Acutalizar listado de previsiones
                                                List<MaterialPrevisionEntidadListado> oListMaterialPrevision = oMaterialPrevisionListadoNE.GetAll("IdEntidad = " + oAccionCorrectiva.Field<int>("IdObjeto"));
                                                this.oMaterialesPrevisionAdapter.ActualizarListaItems(oListMaterialPrevision);                                            
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Errors are shown with their message and the name of the
                                    // method that threw.
                                    Consola.MostrarError(exception.Message, exception.TargetSite.Name.ToString());
                                }
                            };

                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionEliminarCancelar)).Click += delegate (object a, System.EventArgs b)
                            {
                                // Cancel only closes the dialog; nothing is deleted.
                                dialogConfirmacion.Dismiss();
                            };

                            // Handlers are attached before Show so the first tap is already
                            // handled.
                            dialogConfirmacion.Show();
                        }
                    }
                    catch (Exception exception)
                    {
                        Consola.MostrarError(exception.Message, exception.TargetSite.Name.ToString());
                    }
                };

                // A tap only marks the row as selected; editing and deleting go through the row
                // icons.
                this.lstMaterialesPrevision.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
                {
                    if (this.oMaterialesPrevisionAdapter != null)
                    {
                        if (e.View != null)
                        {
                            // Rows whose view is null are not selected.
                            this.oMaterialesPrevisionAdapter.SetSelectedItem(e.Position, true);
                        }
                    }
                };

                this.lstMaterialesPrevision.ItemLongClick += delegate (object sender, AdapterView.ItemLongClickEventArgs e)
                {
                };

                //Mostramos el listado
                this.lstMaterialesPrevision.Adapter = this.oMaterialesPrevisionAdapter;
                // Forces a redraw so the icon flags set above take effect on visible rows.
                this.oMaterialesPrevisionAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on success and on failure, so the progress indicator never stays on screen
                // after this setup.
                UIHelper.FinalizarProgressBar();
            }
        }

        /// <summary>
        /// Magueamos los clicks de los materiales
        /// </summary>
        private void FinalizarActualizarMateriales()
        {
            try
            {
                // Rebinds the shared list view to the consumed-material adapter.
                this.lstMateriales = (ListView)oView.FindViewById(Resource.Id.listViewObjPadre);
                this.lstMateriales.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                // Same icon rule as the planned list: edit only for editors, delete always visible
                // but guarded by bEditable in the handler.
                this.oMaterialesAdapter.MostrarIcono1 = this.bEditable;
                this.oMaterialesAdapter.MostrarIcono2 = true; //Mostrar icono borrar
                this.oMaterialesAdapter.MostrarIcono3 = false;
                this.oMaterialesAdapter.FontSizeCabecera = 13;
                // The header comes from oColumnas, the same column list the other two lists use.
                this.oMaterialesAdapter.CreateFixedHeader(oColumnas.Count, oView, Resource.Id.linLayoutCabeceraListView);
                this.oMaterialesAdapter.EditEvent += delegate (object sender, System.EventArgs e)
                {                    
                };

                //Evento que se ejecuta cuando se pulsa sobre el icono 2 de la fila
                this.oMaterialesAdapter.DeleteEvent += delegate (object sender, System.EventArgs e)
                {
                    //Si el usuario posee permisos para editar
                    if (this.bEditable)
                    {                        
                        //Declarar el dialog de confirmacion de eliminar
                        Dialog dialogConfirmacion = new TelratorDialog(this.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Eliminar material");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.ManejoPermisosConfirmacionEliminarDialog);
                        ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_mensaje)).Text = "¿Seguro quiere eliminar el material seleccionado?";

                        //En el caso de la confirmación
                        ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionEliminarAceptar)).Click += delegate (object a, System.EventArgs b)
                        {
                            try
                            {
                                // The id comes from the adapter's current selection, not from the
                                // event, so the deleted row is the one last selected through
                                // ItemClick.
                                int id = this.oMaterialesAdapter.getSelectedId();
                                // When the delete fails, nothing is refreshed, but the dialog
                                // still closes below.
                                if (EliminarMaterialAccionCorrectiva(id))
                                {
                                    //Establecer fecha primer atención
                                    oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);

                                    //Guardar un movimiento
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                    // Reloads consumed materials for this action, limited by
                                    // IdObjProductoPrevision.
                                    List<DataRow> oDataRow = oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal, IdObjProductoPrevision);
                                    this.oMaterialesAdapter.ActualizarListaItems(oDataRow);
                                    // Selects the first row with false as the second argument,
                                    // unlike the true used on taps.
                                    this.oMaterialesAdapter.SetSelectedItem(0, false); //No quiero que se deseleccionen las firmas

                                    //Comprobar que no se han consumido unidades
                                    MaterialPrevisionEntidadListadoNE oMaterialPrevisionNE = new MaterialPrevisionEntidadListadoNE();
                                    // Totals of consumed and planned units for the product within
                                    // this action's Codigo.
                                    double dUnidadesConsumidas = oMaterialPrevisionNE.GetUnidadesConsumidas(IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                    double dUnidadesPrevistas = oMaterialPrevisionNE.GetUnidadesPrevistas(IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));

                                    // The main quantity field can only be edited while no units
                                    // are consumed, e.g. 0 consumed enables it and 2.5 disables
                                    // it.
                                    oView.FindViewById<TextView>(Resource.Id.txt_cantidad).Enabled = dUnidadesConsumidas == 0;

                                    //Si no se han consumido unidades, se eliminan tambien las previsiones
                                    if (dUnidadesConsumidas == 0 && dUnidadesPrevistas == 0)
                                    {
                                        // With nothing consumed and nothing planned, the product's
                                        // planned listing is removed too, and a second save
                                        // records that change.
                                        oMaterialPrevisionNE.EliminarPrevisionListado(IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));

                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    }

                                    // The button is looked up by id and may be absent from the
                                    // current layout, so it is only toggled when found.
                                    Button btnListado = oView.FindViewById<Button>(Resource.Id.btn_operario);
                                    if (btnListado != null)
                                    {
                                        btnListado.Enabled = dUnidadesConsumidas == 0;
                                    }
                                }

                                //Cerramos el dialog
                                dialogConfirmacion.Dismiss();                                
                            }
                            catch (Exception exception)
                            {
                                // Any error is reported, and the dialog stays open because the
                                // dismiss above is skipped.
                                Consola.MostrarError(exception.Message, exception.TargetSite.Name.ToString());
                            }
                        };

                        ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionEliminarCancelar)).Click += delegate (object a, System.EventArgs b)
                        {
                            // Cancel closes the dialog without deleting.
                            dialogConfirmacion.Dismiss();
                        };

                        // Shown only for editors; non-editors get no dialog at all.
                        dialogConfirmacion.Show();
                    }
                };

                this.lstMateriales.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
                {
                    if (this.oMaterialesAdapter != null)
                    {
                        if (e.View != null)
                        {
                            // Selection set here is what getSelectedId returns in the delete
                            // confirmation.
                            this.oMaterialesAdapter.SetSelectedItem(e.Position, true);
                        }
                    }
                };

                this.lstMateriales.ItemLongClick += delegate (object sender, AdapterView.ItemLongClickEventArgs e)
                {
                };

                //Mostramos el listado
                this.lstMateriales.Adapter = this.oMaterialesAdapter;
                // Redraws the list so the new icon settings apply.
                this.oMaterialesAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Closes the progress indicator whether or not the setup threw.
                UIHelper.FinalizarProgressBar();
            }
        }

        /// <summary>
        /// Crea el adaptador de las acciones realizadas y muestra el listado
        /// </summary>
        private void CrearAdaptadorAccionesTiempos()
        {
            // Builds the adapter with title "Listado de Acciones Realizadas", the column names,
            // the aliases and oListAccionesTiempos as rows.
            oAccionesTiemposAdapter = new GeneralListViewAdapter<DataRow>(oActivity.BaseContext, oActivity, oColumnas, "", "", "Listado de Acciones Realizadas", oListAccionesTiempos, false, oColumnasAlias);
            // View binding is marshalled to the UI thread, so this method can be called from a
            // worker thread.
            oActivity.RunOnUiThread(() => FinalizarActualizarAccionesTiempos());
        }

        /// <summary>
        /// Actualiza la lista de acciones_tiempos
        /// </summary>
        private void FinalizarActualizarAccionesTiempos()
        {
            try
            {
                // Rebinds the shared list view to the work-time entries.
                this.lstAccionesTiempos = (ListView)oView.FindViewById(Resource.Id.listViewObjPadre);
                lstAccionesTiempos.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                // Only the edit icon can appear here; delete and the third icon are hidden.
                oAccionesTiemposAdapter.MostrarIcono1 = bEditable;
                oAccionesTiemposAdapter.MostrarIcono2 = false;
                oAccionesTiemposAdapter.MostrarIcono3 = false;
                oAccionesTiemposAdapter.CreateFixedHeader(oColumnas.Count, oView, Resource.Id.linLayoutCabeceraListView);

                // The adapter is assigned before its handlers are attached.
                this.lstAccionesTiempos.Adapter = oAccionesTiemposAdapter;

                // Editing a time entry decides editability from the action's state, then opens a
                // prefilled dialog whose accept button validates the input and saves the entry.
                oAccionesTiemposAdapter.EditEvent += delegate (object sender, EventArgs e)
                {
                    // args.Parameter holds the time entry's id, converted to int further down.
                    ListadoEventArgs args = (ListadoEventArgs)e;

                    try
                    {                        
                        //Guardamos el estado en el que está
                        byte EstadoActual = oAccionCorrectiva.Field<byte>("cerrada");
                        // The action's state id; states 3 and 4 are treated as closed below.
                        int Estado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                                                
                        //Considera como cerrada la accion Finalizado
                        if(Estado == 3 || Estado == 4)
                        {
                            // For example, cerrada = 0 with state 3 becomes 1, so the record is
                            // read-only.
                            EstadoActual = 1;
                        }

                        // A cerrada value of 3 counts as open; this only applies when the state is
                        // not 3 or 4, since those already set 1.
                        if (EstadoActual == 3)
                        {
                            EstadoActual = 0;
                        }

                        //Es editable?
                        bool bEditableFicha = !Convert.ToBoolean(EstadoActual);

                        // Convert.ToBoolean returns true for any nonzero byte, so 2 would read as
                        // closed; this override makes cerrada = 2 editable.
                        if (EstadoActual == 2)
                        {
                            bEditableFicha = true;
                        }

                        // A blocked record is read-only no matter what the state says.
                        if(bBloqueado)
                        {
                            bEditableFicha = false;
                        }

                        // Stored on the adapter and checked below; when false, the dialog is built
                        // but never filled or shown.
                        oAccionesTiemposAdapter.Editable = bEditableFicha;                        
                        
                        // Locks screen rotation while the dialog is open. The accept and cancel
                        // handlers release it.
                        Global.FijarRotacion(oActivity);
                        
                        dialogAgregarTrabajo = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogAgregarTrabajo.SetTitle("Editar accion");
                        dialogAgregarTrabajo.SetContentView(Resource.Layout.FichaCorrectivoAgregarAccionDialog);

                        if (dialogAgregarTrabajo != null)
                        {
                            if (oAccionesTiemposAdapter.Editable)
                            {
                                //Registrar control horario Iniciando trabajo
                                ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAccionCorrectiva.Field<string>("Codigo"));

                                TipoAccionIncidenciaNE oTipoAccionNE = new TipoAccionIncidenciaNE();
                                // The id of the time entry being edited; it is used to load its
                                // values and passed back when saving.
                                int idTiempo = Convert.ToInt32(args.Parameter);

                                EditText txt_horas = (EditText)dialogAgregarTrabajo.FindViewById(Resource.Id.editTextSincronizar);
                                EditText txt_horas_extra = (EditText)dialogAgregarTrabajo.FindViewById(Resource.Id.editTextUsuarioServidor);
                                // Numeric keyboard with sign and decimal flags; the key listener
                                // allows both '.' and ',' so either separator can be typed.
                                txt_horas.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
                                txt_horas.KeyListener = DigitsKeyListener.GetInstance("0123456789.,-");
                                txt_horas_extra.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
                                txt_horas_extra.KeyListener = DigitsKeyListener.GetInstance("0123456789.,-");

                                TextView txt_descripcion = (TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_descripcion);
                                // Description is capped at 4000 characters and also passes through
                                // TextInputFilter.
                                txt_descripcion.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(4000), new TextInputFilter() });

                                TextView dtFecha = (TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_fecha);

                                // The edit dialog is passed as the picker's origin so
                                // AbrirDialogFecha can show it again when the picker closes.
                                dtFecha.Click += delegate (object sender2, System.EventArgs e2)
                                {
                                    //Muestra el selector de fecha
                                    Android.App.Dialog DialogFecha = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    DialogFecha.SetContentView(Resource.Layout.FieldDate);
                                    DialogFecha.SetTitle("Fecha");
                                    AbrirDialogFecha(DialogFecha, dtFecha, dialogAgregarTrabajo);
                                };

                                //Buscar las horas por defecto
                                DataRow oTiempo = oAccionCorrectivaNE.GetAccionTiempo(IDPrincipal, idTiempo);
                                // Each stored value is copied only when the column is not null, so
                                // missing values leave the field empty.
                                if (oTiempo["HorasNormales"] != DBNull.Value)
                                {
                                    txt_horas.Text = oTiempo["HorasNormales"].ToString();
                                }

                                if (oTiempo["HorasExtra"] != DBNull.Value)
                                {
                                    txt_horas_extra.Text = oTiempo["HorasExtra"].ToString();
                                }

                                if (oTiempo["DescripcionTrabajo"] != DBNull.Value)
                                {
                                    txt_descripcion.Text = oTiempo["DescripcionTrabajo"].ToString();
                                }

                                if (oTiempo["fecha"] != DBNull.Value)
                                {
                                    // The date is shown with ToShortDateString2, the format
                                    // AbrirDialogFecha parses back.
                                    dtFecha.Text = oTiempo.Field<DateTime>("fecha").ToShortDateString2();
                                }

                                // The default action type is used unless the entry stores its own.
                                TipoAccionIncidencia oTipoAccionTiempo = oTipoAccionNE.GetTipoPorDefecto();
                                if (oTiempo["IdObjTipoAccion"] != DBNull.Value)
                                {
                                    oTipoAccionTiempo = oTipoAccionNE.GetByID(oTiempo["IdObjTipoAccion"].ToString());
                                }
                                // Fills the action-type spinner and preselects oTipoAccionTiempo.
                                CargarComboTipoAccion(oTipoAccionTiempo);

                                //Cargar combo tecnico
                                Tecnico oTecnico = null;
                                // When no technician is stored, null is passed and the combo gets
                                // no preselection from this entry.
                                if (oTiempo["IdObjTecnico"] != DBNull.Value)
                                {
                                    oTecnico = oTecnicoNE.GetByID(oTiempo["IdObjTecnico"].ToString());
                                }
                                CargarComboTecnicos(oTecnico);


                                //Añadir comprobación para privolor. Que salga el tipo de horario y obligar a seleccionar una entrada si esta activado
                                ConfigApp pParametroConfig = new ConfigNE().Get();
                                // SyncroprivoLor switches on the schedule-type field. When it is
                                // not configured the value is 0, and the spinner stays hidden.
                                byte privolor = pParametroConfig.SyncroprivoLor;

                                // Dejamos la interfaz que no estaba metida al if de privolor y que se rellene según lo que haya, que en caso de que privolor no esté configurado, saldrá 0.
                                Spinner cajatipohorario = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.spinner_tipo_horario);
                                // Only with the value 1 does the label appear and the spinner get
                                // filled with every schedule type under the title "Tipo de
                                // Horario".
                                if (privolor == 1)
                                {
                                    TextView lbl_tipo_horario = (TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.lbl_tipo_horario);
                                    lbl_tipo_horario.Visibility = ViewStates.Visible;
                                    cajatipohorario.Visibility = ViewStates.Visible;
                                    List<TipoHorario> LTipoHorario = oTipoHorarioNE.GetAll();
                                    CargarComboLista<TipoHorario>("Tipo de Horario", cajatipohorario, LTipoHorario, "Descripcion", false);
                                }

                                //Traigo la lista para usarla para el ItemSelected del Spinner
                                oListTipoAccion = oTipoAccionNE.GetAll();
                                // Spinner for the action type; the id used on save, idTipoAccion,
                                // comes from the class state.
                                Spinner cmbTipoAccion = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.cjxTipoAccion);
                                object IdTipoAccionTiempo = oTiempo["IdObjTipoAccion"];
                                var IdTipoAccionNulo = DBNull.Value;

                                // Creo la lista para el tipo de horario
                                List<TipoHorario> oListadoTipoHorario = null;
                                // Same spinner id as cajatipohorario above, looked up again for
                                // preselection.
                                Spinner oCajadeTipoHorario = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.spinner_tipo_horario);

                                if (privolor == 1) //Convierto en parámetro la consulta del privolor
                                {
                                    // A fresh list is loaded here to match the stored
                                    // IdObjTipoHorario against the IdObjeto property.
                                    oListadoTipoHorario = oTipoHorarioNE.GetAll();
                                    if (oTiempo["IdObjTipoHorario"] != DBNull.Value)
                                    {
                                        SeleccionarItemCombo<TipoHorario>(oCajadeTipoHorario, oTiempo["IdObjTipoHorario"].ToString(), oListadoTipoHorario, "IdObjeto");
                                    }
                                }

                                //Evento para el boton de aceptar del formativo
                                ((Button)dialogAgregarTrabajo.FindViewById(Resource.Id.btnConfirmacionEliminarAceptar)).Click += delegate (object a, System.EventArgs b)
                                {
                                    // Checks run in order: some hours, a description, an action
                                    // type, a positive total, then a schedule type when enabled.
                                    // The first failure shows a toast and leaves the dialog open.
                                    try
                                    {
                                        // One of the two hours fields is enough; an empty one
                                        // counts as 0 below.
                                        if (txt_horas.Text != "" || txt_horas_extra.Text != "")
                                        {
                                            if (txt_descripcion.Text != "")
                                            {
                                                if (dialogAgregarTrabajo != null)
                                                {
                                                    double dHorasNormales = 0;
                                                    if (txt_horas.Text.Trim() != "")
                                                    {
                                                        // Commas become dots and parsing uses the invariant
                                                        // culture, so "1,5" gives 1.5. Text that still
                                                        // fails, like "1.000,5" becoming "1.000.5", throws
                                                        // and is reported by the catch below.
                                                        dHorasNormales = Convert.ToDouble(txt_horas.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                                    }

                                                    double dHorasExtra = 0;
                                                    if (txt_horas_extra.Text.Trim() != "")
                                                    {
                                                        dHorasExtra = Convert.ToDouble(txt_horas_extra.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                                    }

                                                    // Defaults to today when no date is chosen.
                                                    DateTime dtDate = DateTime.Now.ToDMY();
                                                    // Empty text and the two placeholder dates are
                                                    // treated as no date, so today is kept.
                                                    if (dtFecha.Text != "" && dtFecha.Text != "01/01/0001" && dtFecha.Text != "01/01/1900")
                                                    {
                                                        // Any other text is parsed as the entry's date.
                                                        dtDate = dtFecha.Text.ToDateTimeTime();
                                                    }

                                                    //comprobar la seleccionar del combo tipo accion
                                                    if (idTipoAccion != 0)
                                                    {
                                                        //Si las horas no son 0
                                                        if (dHorasNormales + dHorasExtra > 0)
                                                        {
                                                            //Obtenemos la id del tipo de horario, si entra en el if, IdObjeto puede ser nulo.
                                                            int TipoHorario = 0;
                                                            // oTipoHorario, when set, provides the schedule-type
                                                            // id; otherwise it stays 0.
                                                            bool paso = true;
                                                            if (oTipoHorario != null)
                                                            {
                                                                TipoHorario = oTipoHorario.IdObjeto;
                                                            }

                                                            //Validar que no selecciona el nulo
                                                            if (privolor == 1 && TipoHorario == 0)
                                                            {
                                                                // With the schedule type enabled, 0 means nothing
                                                                // was chosen, so saving is blocked.
                                                                paso = false;
                                                                Toast.MakeText(oView.Context, "Seleccione un tipo de horario", ToastLength.Short).Show();
                                                            }

                                                            if (paso)
                                                            {
                                                                //Buscar el tipo de accion por el id
                                                                TipoAccionIncidencia oTipoAccion = oTipoAccionNE.GetByID(idTipoAccion.ToString());

                                                                // Saves over the entry with this idTiempo. On
                                                                // success the list is reloaded from the database,
                                                                // the change is stored locally and the dialog
                                                                // closes; on failure it stays open.
                                                                if (GuardarTiempoAccionCorrectiva(dtDate, idTipoAccion, txt_descripcion.Text, dHorasNormales, dHorasExtra, IdObjTecnico, idTiempo, TipoHorario))
                                                                {

                                                                    List<DataRow> oDataRow = oAccionCorrectivaNE.GetAccionTiempos(IDPrincipal);
                                                                    oAccionesTiemposAdapter.ActualizarListaItems(oDataRow);
                                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                                    //Cerramos el dialog
                                                                    dialogAgregarTrabajo.Dismiss();
                                                                    // The field is cleared so the cancel handler and
                                                                    // later edits know no dialog is open.
                                                                    dialogAgregarTrabajo = null;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Negative hours are allowed only while the total
                                                            // stays positive, e.g. 3 and -1 pass, but 2 and -2
                                                            // sum to 0 and are rejected.
                                                            Toast.MakeText(oView.Context, "Introduzca la cantidad de horas mayor a 0", ToastLength.Short).Show();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Toast.MakeText(oView.Context, "Seleccione un tipo de acción", ToastLength.Short).Show();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Toast.MakeText(oView.Context, "Introduzca una descripción para el trabajo", ToastLength.Short).Show();
                                            }
                                        }
                                        else
                                        {
                                            Toast.MakeText(oView.Context, "Introduzca la cantidad de horas", ToastLength.Short).Show();
                                        }

                                        // Rotation is released after every accept attempt,
                                        // including validation failures where the dialog stays
                                        // open.
                                        Global.QuitarFijacionRotacion(oActivity);
                                    }
                                    catch (Exception exception)
                                    {
                                        // Parse and save errors are shown instead of closing the
                                        // dialog.
                                        Consola.MostrarError(exception.Message, exception.TargetSite.Name.ToString());
                                    }
                                };

                                ((Button)dialogAgregarTrabajo.FindViewById(Resource.Id.btnConfirmacionEliminarCancelar)).Click += delegate (object a, System.EventArgs b)
                                {
                                    // Guards against a dialog already closed and cleared by a
                                    // successful accept.
                                    if (dialogAgregarTrabajo != null)
                                    {
                                        //Cerramos el dialog
                                        dialogAgregarTrabajo.Dismiss();
                                        dialogAgregarTrabajo = null;
                                    }

                                    Global.QuitarFijacionRotacion(oActivity);
                                };

                                // Shown only in the editable branch.
                                dialogAgregarTrabajo.Show();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                //Evento de click de las acciones_tiempos
                oAccionesTiemposAdapter.DeleteEvent += delegate (object sender, EventArgs e)
                {
                    // Deleting time entries does nothing beyond reading the arguments; the delete
                    // icon is hidden for this list anyway.
                    ListadoEventArgs args = (ListadoEventArgs)e;
                };

                this.lstAccionesTiempos.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
                {
                    if (oAccionesTiemposAdapter != null)
                    {
                        if (e.View != null)
                        {
                            // Rows whose view is null are not selected.
                            oAccionesTiemposAdapter.SetSelectedItem(e.Position, true);
                        }
                    }
                };

                this.lstAccionesTiempos.ItemLongClick += delegate (object sender, AdapterView.ItemLongClickEventArgs e)
                {
                };

                // Redraws so the icon settings apply to visible rows.
                oAccionesTiemposAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The progress indicator closes even if binding threw.
                UIHelper.FinalizarProgressBar();
            }
        }

        /// <summary>
        /// En el caso de la confirmación agregar material
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void Agregarbtn_btnPopupMaterialesAceptar_Click(object a, System.EventArgs b)
        {
            try
            {
                // Reads the cached Global.pConfig, unlike the time-entry dialog, which loads the
                // config through ConfigNE.
                ConfigApp oConfig = Global.pConfig;
                // Does nothing when no add-material dialog is open.
                if (this.dialogAgregarMaterial != null)
                {
                    //Guardar datos
                    if (this.IdObjProducto != "")
                    {
                        if (this.txt_cantidad.Text != "")
                        {
                            // Parsed with the current culture, so the decimal separator typed must
                            // match the device's locale; bad text throws and is shown by the catch
                            // below.
                            double dCantidad = Convert.ToDouble(this.txt_cantidad.Text);
                            string Observaciones = this.editorOrservaciones.Text;

                            string txt_DelivaryNote = "";
                            string txt_Serie = "";
                            // The delivery note and serial number are read only when SyncroprivoLor
                            // is 1; otherwise they are saved as empty strings.
                            if (oConfig.SyncroprivoLor == 1)
                            {
                                // Both fields are read from the add-material dialog, not from
                                // oView.
                                EditText txt_DelivaryNote_Control = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_delivary_note);
                                EditText txt_Serie_Control = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_serie);
                                txt_DelivaryNote = txt_DelivaryNote_Control.Text;
                                txt_Serie = txt_Serie_Control.Text;
                            }

                            // La flag es clave para que los materiales no cambien de sitio cuando se cambia la de materiales a materiales previstos
                            if (GuardarMaterialAccionCorrectiva(IdObjProducto, dCantidad, 0, Observaciones, txt_DelivaryNote, txt_Serie))
                            {
                                // After a successful save, the first-attention date is set, the
                                // consumed list is reloaded and the change is stored locally.
                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                oMaterialesAdapter.ActualizarListaItems(oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal, IdObjProductoPrevision));
                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                MaterialPrevisionEntidadListadoNE oMaterialPrevisionNE = new MaterialPrevisionEntidadListadoNE();
                                // Recomputes consumed units so the main quantity field and the
                                // btn_operario button are enabled only while none are consumed.
                                double dUnidadesConsumidas = oMaterialPrevisionNE.GetUnidadesConsumidas(IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                oView.FindViewById<TextView>(Resource.Id.txt_cantidad).Enabled = dUnidadesConsumidas == 0;
                                Button btnListado = oView.FindViewById<Button>(Resource.Id.btn_operario);
                                if (btnListado != null)
                                {
                                    btnListado.Enabled = dUnidadesConsumidas == 0;
                                }                                
                            }                            
                        }
                        else
                        {
                            // The return still runs finally, so a missing quantity shows the toast
                            // and the dialog closes.
                            Toast.MakeText(oView.Context, "Introduzca la cantidad de material", ToastLength.Short).Show();
                            return;
                        }
                    }
                    else
                    {
                        // Same as above: with no material chosen the toast shows and the dialog
                        // closes.
                        Toast.MakeText(oView.Context, "Seleccione un material", ToastLength.Short).Show();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is shown as a message; the dialog is still closed in finally.
                Consola.MostrarMensaje(e.Message);
            }
            finally
            {
                // Releases the rotation lock, then closes and clears the dialog on every path.
                Global.QuitarFijacionRotacion(oActivity);

                //Cerramos el dialog
                if (this.dialogAgregarMaterial != null)
                {
                    this.dialogAgregarMaterial.Dismiss();
                    this.dialogAgregarMaterial = null;
                }
            }
        }

        /// <summary>
        /// Lanza la actividad de consulta del stock
        /// </summary>
        private void MostrarMaterial()
        {
            // Starts a server sync before the list refresh below.
            Global.SincronizarDatosServidor(false, false, ref dPorcSincro);

            // These strings are filled by ref inside the task and read by the continuation once
            // the task is done.
            string mensaje_sincronizacion = "", mensaje_privolor = "";

            //Iniciar la actualización de lista tras la sincroniazación        
            Task<bool> task = new Task<bool>(() => Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, oLista));
            // The list update runs on a worker thread; the continuation handles the UI work.
            task.Start();

            // ContinueWith runs however the task ended, so the stock screen opens even if the
            // update failed.
            task.ContinueWith(delegate
            {
                oActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        // Reports the sync outcome and closes the progress indicator; errors here
                        // are swallowed so the launch in finally still happens.
                        Global.FinIniciarSincronizar(mensaje_sincronizacion, mensaje_privolor, dPorcSincro, true);
                        UIHelper.FinalizarProgressBar();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        //Mostrar material
                        var intent = new Intent(this.oActivity, typeof(ConsultaStock));

                        // Four columns for the stock list, with aliases in the same order: code,
                        // description, stock and reservations.
                        List<string> oColumnasGenericas = new List<string>();
                        List<string> oColumnasAliasGenericas = new List<string>();
                        oColumnasGenericas.Add("CodigoArticulo");
                        oColumnasGenericas.Add("DescripcionArticulo");
                        oColumnasGenericas.Add("Stock");
                        oColumnasGenericas.Add("Reservas");

                        oColumnasAliasGenericas.Add("Código");
                        oColumnasAliasGenericas.Add("Descripción");
                        oColumnasAliasGenericas.Add("Stock");
                        oColumnasAliasGenericas.Add("Reservas");

                        // An empty filter and EsBusqueda false open the stock list for viewing
                        // rather than as a search.
                        intent.PutExtra("Filtro", "");
                        intent.PutExtra("Titulo", "Existencias");
                        intent.PutExtra("TituloBarra", "Existencias");
                        intent.PutExtra("EsBusqueda", false);
                        intent.PutStringArrayListExtra("Columnas", oColumnasGenericas);
                        intent.PutStringArrayListExtra("ColumnasAlias", oColumnasAliasGenericas);

                        // Reloads the action row to send its Codigo as CodigoTrabajo.
                        DataRow pOT = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                        intent.PutExtra("CodigoTrabajo", pOT.Field<string>("Codigo"));
                        // The article id sent is IdObjProductoPrevision, the same one that limits
                        // the consumed-material list.
                        intent.PutExtra("IdArticulo", IdObjProductoPrevision);

                        // ClearTop with SingleTop reuses an existing stock screen on the back
                        // stack instead of stacking a new one.
                        intent.AddFlags(ActivityFlags.SingleTop);
                        intent.AddFlags(ActivityFlags.BroughtToFront);
                        intent.AddFlags(ActivityFlags.ClearTop);

                        // The result comes back to this activity with request code 5001.
                        oActivity.StartActivityForResult(intent, 5001);
                    }
                });
            });
        }

        /// <summary>
        /// The date picker for a text view (as ParteDiarioAsistenciaGestion's): empty or 01/01/1900 starts at today,
        /// only dates from 2000 on are taken, and pOrigen, when given, is shown again after closing.
        /// </summary>
        internal void AbrirDialogFecha(Dialog pDialog, TextView pTextViewOrigen, Dialog pOrigen = null)
        {
            // Replaces whatever layout the caller set, e.g. FieldDate from the time-entry dialog,
            // with fecha_dialog.
            pDialog.SetContentView(Resource.Layout.fecha_dialog);
            DatePicker edValorFecha = (DatePicker)pDialog.FindViewById(Resource.Id.edValorFecha);
            // Any other text is parsed with ToDateTime, so it must be in the format
            // ToShortDateString2 writes.
            edValorFecha.DateTime = pTextViewOrigen.Text.Trim() == "" || pTextViewOrigen.Text == "01/01/1900" ? System.DateTime.Today : pTextViewOrigen.Text.ToDateTime();
            ((Button)pDialog.FindViewById(Resource.Id.btnCancelaFecha)).Click += (a, b) =>
            {
                pDialog.Dismiss();
                // Cancel leaves the text unchanged and brings back the origin dialog.
                pOrigen?.Show();
            };
            ((Button)pDialog.FindViewById(Resource.Id.btnAceptaFecha)).Click += (a, b) =>
            {
                // For example, choosing 1999 shows the message and keeps the picker open without
                // changing the text.
                if (edValorFecha.DateTime.Year >= 2000)
                {
                    pTextViewOrigen.Text = edValorFecha.DateTime.ToShortDateString2();
                    pDialog.Dismiss();
                }
                else
                    Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000");
                // The origin dialog is shown after both outcomes, so after a rejected date it
                // reappears while the picker is still open.
                pOrigen?.Show();
            };
            // Handlers are attached before the picker is shown.
            pDialog.Show();
        }
    }
}
