/*
 * Builds the data, actions and expenses tabs of an intervention sheet on an Android view, all for
 * the intervention whose id is passed in. Each Cargar method looks the intervention up again
 * through IntervencionPlanificadaTecnicoNE, copies its lists into static fields, and binds a
 * GridView to a nested adapter that reads those same statics, so a list must be stored before its
 * adapter is created. Adding or deleting an expense changes local storage, calls
 * DataProvider.UpdateGeneral, updates the connection indicator, then rebuilds the expenses
 * adapter. The static row caches are emptied by the constructor and after each expense change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Holds the host view and activity plus the intervention id, and one instance drives all three
    /// tabs. The list, count and cache fields below are static, so they are shared with every other
    /// instance and with the nested adapters.
    /// </summary>
    public class FichasIntervencion
    {
        Android.Views.View oView;
        Android.App.Activity oActivity;
        /// <summary>
        /// Id of the intervention shown; every lookup, every new expense and every tab launch here
        /// keys on it.
        /// </summary>
        int IDPrincipal;
        screen oScreen;

        private static ProgressDialog d = null;
        /// <summary>
        /// Row counts that the adapters report as Count. Whichever code replaces or shrinks
        /// oListGastos or oListAccionesIntervencion also sets the matching count, so the two stay
        /// equal.
        /// </summary>
        private static int intCantidadGastos = 0;
        private static int intCantidaAccionesIntervencion = 0;
        /// <summary>
        /// Caches of the TextViews drawn for each grid position, keyed by position and read back
        /// through IAdapterMax.GetItemGrd. Being static, they outlive an adapter, so they are
        /// cleared whenever a new adapter is set.
        /// </summary>
        private static Dictionary<int, ItemGrd> oListItemsGatos = new Dictionary<int, ItemGrd>();
        private static Dictionary<int, ItemGrd> oListItemsAcciones = new Dictionary<int, ItemGrd>();

        private GridView grdGastosTecnico;
        private GridView grdAccionesIntervencion;

        private List<TipoGastoIntervencion> oListTipoGastoIntervencion;

        /// <summary>
        /// Expense type picked in the add-expense spinner. It stays 0 until a selection fires, and
        /// 0 makes GuardarGastoIntervencion refuse to save.
        /// </summary>
        private int idTipoGasto = 0;
        /// <summary>
        /// IdObjeto of the expense row last tapped, or 0 for none. The delete button does nothing
        /// while it is 0, and it is reset to 0 after each add or delete.
        /// </summary>
        private long intIDGasto = 0;

        /// <summary>
        /// Mixed list of Incidencia and RevisionPlanificadaTecnico objects.
        /// GridAccionesIntervencionAdapter sizes its arrays from it in its field initializers, so
        /// it must not be null when that adapter is built.
        /// </summary>
        public static List<object> oListAccionesIntervencion;
        private Dialog dialogAgregarGasto;

        private Negocio.IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new Negocio.IntervencionPlanificadaTecnicoNE();
        private Negocio.IncidenciaNE oIncidenciaNE = new Negocio.IncidenciaNE();

        /// <summary>
        /// Expenses of the current intervention. GridGastosTecnicoAdapter reads it by position and
        /// sizes its id array from its count at construction.
        /// </summary>
        public static List<Entidades.GastoIntervencionTecnico> oListGastos;

        public FichasIntervencion(View pView, Activity pActivity, int pIDPrincipal)
        {
            oView = pView;
            oActivity = pActivity;
            IDPrincipal = pIDPrincipal;
            oScreen = new screen();
            // Clearing the static caches here drops rows cached by an earlier instance, whose
            // positions would otherwise be served to this sheet's grids.
            oListItemsGatos.Clear();
            oListItemsAcciones.Clear();
        }

        /// <summary>
        /// Returns the screen density of the activity's default display as an integer scale factor.
        /// </summary>
        public int getDensity()
        {
            Android.Views.Display display = this.oActivity.WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics outMetrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(outMetrics);
            // The cast truncates the float density, so 1.5 gives 1 and 2.625 gives 2.
            int Density = (int)outMetrics.Density;
            return Density;
        }
       


        /////////////////////////////////////
        ////////// FICHA DATOS  /////////
        /////////////////////////////////////
        public void CargarFichaDatosIntervencion()
        {
            // Fills the data tab from a fresh lookup of the intervention. The sync and start
            // buttons are hidden whatever the lookup returns, while the date and text fields are
            // filled only when an intervention is found.
            try
            {
                Negocio.IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new Negocio.IntervencionPlanificadaTecnicoNE();
                IntervencionPlanificadaTecnico oIntervencion = oIntervencionPlanificadaTecnicoNE.GetByID(IDPrincipal.ToString(), true);

                TextView txtNom = (TextView)oView.FindViewById(Resource.Id.txtNom);
                oScreen.Ajustar(txtNom, false);
                // The technician name comes from DataProvider, not from the intervention, so it is
                // shown even when the lookup returns null.
                txtNom.Text = DataProvider.getTecnico();

                ((Button)oView.FindViewById(Resource.Id.btnSincronizarCambios)).Visibility = ViewStates.Invisible;
                ((Button)oView.FindViewById(Resource.Id.btnIniciarIntervencion)).Visibility = ViewStates.Invisible;

                if (oIntervencion != null)
                {
                    TextView txtFechaInicio = (TextView)oView.FindViewById(Resource.Id.txtFechaInicioIntervencion);
                    txtFechaInicio.Text = oIntervencion.FechaInicio.ToShortDateString2();
                    oScreen.Ajustar(txtFechaInicio, false);

                    TextView txtFechaFin = (TextView)oView.FindViewById(Resource.Id.txtFechaFinIntervencion);
                    txtFechaFin.Text = oIntervencion.FechaFin.ToShortDateString2();
                    oScreen.Ajustar(txtFechaFin, false);

                    TextView txtTipo = (TextView)oView.FindViewById(Resource.Id.txtTipoIntervencion);                    
                    txtTipo.Text = oIntervencion.Modo;
                    oScreen.Ajustar(txtTipo, false);

                    TextView txtObservaciones = (TextView)oView.FindViewById(Resource.Id.txtObservacionesIntervencion);
                    txtObservaciones.Text = oIntervencion.Observaciones;
                    oScreen.Ajustar(txtObservaciones, false);

                    // Entry and exit dates are not read from the intervention; both start as
                    // today's date.
                    TextView txtFechaEntrada = (TextView)oView.FindViewById(Resource.Id.txtFechaEntradaIntervencion);
                    txtFechaEntrada.Text = DateTime.Today.ToShortDateString2();
                    oScreen.Ajustar(txtFechaEntrada, false);

                    TextView txtFechaSalida = (TextView)oView.FindViewById(Resource.Id.txtFechaSalidaIntervention);
                    txtFechaSalida.Text = DateTime.Today.ToShortDateString2();
                    oScreen.Ajustar(txtFechaSalida, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through Consola with the message and the name of the method
                // that threw, and the tab is left as far as it got.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Refreshes the activity's header: the last-sync text from DataProvider, plus the icon and
        /// label chosen by SyncroServiceCliente.Desconectado. It is called after an expense change
        /// when UpdateGeneral succeeds.
        /// </summary>
        private void ActualizarFechaSincro()
        {
            ((TextView)oActivity.FindViewById(Resource.Id.txtDetalleFecha)).Text = "Ultima sincro: " + DataProvider.GetLastSincro();
            if (Sincronizacion.SyncroServiceCliente.Desconectado)
            {
                ((ImageView)oActivity.FindViewById(Resource.Id.ico_conected)).SetImageResource(Resource.Drawable.disconected);
                TextView txtNoConectado = (TextView)this.oActivity.FindViewById(Resource.Id.txtNoConectadoCentral);
                // The label may be absent from the activity's layout, hence the null check here.
                if (txtNoConectado != null) txtNoConectado.Text = "No conectado a central";
            }
            else
            {
                ((ImageView)oActivity.FindViewById(Resource.Id.ico_conected)).SetImageResource(Resource.Drawable.ico_info_4);
                TextView txtNoConectado = (TextView)this.oActivity.FindViewById(Resource.Id.txtNoConectadoCentral);
                if (txtNoConectado != null) txtNoConectado.Text = "Conectado a central";
            }
        }
       

        /////////////////////////////////////
        ////////// FICHA ACCIONES  /////////
        /////////////////////////////////////
        public void CargarFichaAccionesIntervencion()
        {
            // Loads the intervention's actions into the static list, then binds the actions grid.
            // The adapter is created after the list and count are set because it sizes its arrays
            // from the list.
            try
            {
                Negocio.IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new Negocio.IntervencionPlanificadaTecnicoNE();
                IntervencionPlanificadaTecnico oIntervencion = oIntervencionPlanificadaTecnicoNE.GetByID(IDPrincipal.ToString(), true);

                // When no intervention is found, reading ListaAcciones throws, and the outer catch
                // reports it with the grid left unbound.
                oListAccionesIntervencion = oIntervencion.ListaAcciones;

                // A null action list becomes an empty one, so the adapter can still be built with
                // zero rows.
                if (oListAccionesIntervencion != null) intCantidaAccionesIntervencion = oListAccionesIntervencion.Count;
                else {
                    oListAccionesIntervencion = new List<object>();
                    intCantidaAccionesIntervencion = 0;
                }

                screen oScreen = new screen();
                TableRow rowGastos = (TableRow)oView.FindViewById(Resource.Id.rowSeccionAccionIntervencion);
                oScreen.AjustarTabla(rowGastos, false, false);

                TableRow rowAciones = (TableRow)oView.FindViewById(Resource.Id.rowBarraAccionesInt);
                oScreen.AjustarTabla(rowAciones, false, false);

                grdAccionesIntervencion = oView.FindViewById<GridView>(Resource.Id.grdAccionesIntervencion);
                grdAccionesIntervencion.SetNumColumns(1);
                grdAccionesIntervencion.Adapter = new GridAccionesIntervencionAdapter(oActivity.BaseContext, oScreen, this.IDPrincipal);

                // Tapping a row opens MainTabs for an incident. The type comes from the adapter's
                // intTipo array, which holds 0 for Incidencia and 1 for a preventive revision, and
                // preventive rows do nothing. The oIntervencion used for the extras is the one
                // captured when the tab was built.
                grdAccionesIntervencion.ItemClick += (sender, args) =>
                {
                    try
                    {
                        GridAccionesIntervencionAdapter oAdapter = (GridAccionesIntervencionAdapter)grdAccionesIntervencion.Adapter;
                        // GetTipo and GetItemId read arrays that GetView fills, so they hold real
                        // values only for positions already drawn, which a tapped row always has
                        // been.
                        long type = oAdapter.GetTipo(args.Position);
                        if (type == 0)
                        {
                            Incidencia oIncidencia = oIncidenciaNE.GetByID(grdAccionesIntervencion.Adapter.GetItemId(args.Position).ToString());
                            long intIDContenido = grdAccionesIntervencion.Adapter.GetItemId(args.Position);

                            Intent intMainTabs = new Intent();
                            intMainTabs = new Intent(oActivity.BaseContext, typeof(MainTabs));
                            intMainTabs.PutExtra("intTipoContenido", 2);
                            intMainTabs.PutExtra("intIDContenido", (int)intIDContenido);
                            intMainTabs.PutExtra("strCodigoContenido", oIncidencia.Codigo);
                            intMainTabs.PutExtra("strLblCodigoContenido", "Código:");
                            intMainTabs.PutExtra("intIDPadre", oIntervencion.IdObjeto);
                            intMainTabs.PutExtra("intIDCentro", oIntervencion.IdObjCentro);
                            intMainTabs.PutExtra("intIdLayoutBotonUno", Resource.Layout.FichaContenidoVacia);
                            intMainTabs.PutExtra("intIdLayoutBotonDos", Resource.Layout.DatosGenerales_Fichas);
                            intMainTabs.PutExtra("intIdLayoutBotonTres", Resource.Layout.FichaContenidoDiagnostico);
                            intMainTabs.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.FichaContenidoMateriales);
                            intMainTabs.PutExtra("BotonUnoText", "Datos Incidencia");
                            intMainTabs.PutExtra("BotonDosText", "Acciones Realizadas");
                            intMainTabs.PutExtra("BotonTresText", "Diagnostico");
                            intMainTabs.PutExtra("BotonCuatroText", "Materiales");
                            intMainTabs.AddFlags(ActivityFlags.NewTask);
                            // With ClearTop, a MainTabs instance already in the task has the
                            // activities above it closed instead of another one being stacked.
                            intMainTabs.AddFlags(ActivityFlags.ClearTop);
                            oActivity.StartActivity(intMainTabs);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }




        /////////////////////////////////////
        ////////// FICHA GASTOS  /////////
        /////////////////////////////////////
        public void CargarFichaGastosIntervencion()
        {
            // Loads the expenses, binds the expenses grid and wires the add and delete buttons.
            // Row selection, the add dialog and the delete confirmation all share intIDGasto and
            // the static oListGastos and intCantidadGastos.
            try
            {
                Negocio.IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new Negocio.IntervencionPlanificadaTecnicoNE();
                // A missing intervention throws here, and the error ends in the outer catch.
                oListGastos = oIntervencionPlanificadaTecnicoNE.GetByID(IDPrincipal.ToString(), true).GastosTecnico;

                // A null list is replaced by an empty one, so Count and the adapter's id array are
                // both zero.
                if (oListGastos != null) intCantidadGastos = oListGastos.Count;
                else
                {
                    oListGastos = new List<Entidades.GastoIntervencionTecnico>();
                    intCantidadGastos = 0;
                }

                screen oScreen = new screen();
                TableRow rowGastos = (TableRow)oView.FindViewById(Resource.Id.rowSeccionGastosIntervencion);
                oScreen.AjustarTabla(rowGastos, false, false);

                TableRow rowCuadroGastos = (TableRow)oView.FindViewById(Resource.Id.rowCuadroGastosIntervencion);
                oScreen.AjustarTabla(rowCuadroGastos, false, false);

                TableRow rowSubtotal = (TableRow)oView.FindViewById(Resource.Id.rowDatosGastosIntervencion);
                oScreen.AjustarTabla(rowSubtotal, false, false);

                grdGastosTecnico = oView.FindViewById<GridView>(Resource.Id.grdGastosTecnico);
                grdGastosTecnico.SetNumColumns(1);
                grdGastosTecnico.Adapter = new GridGastosTecnicoAdapter(oView.Context, oScreen);

                grdGastosTecnico.ItemClick += (sender, args) =>
                {
                    try
                    {
                        GridGastosTecnicoAdapter oAdapter = (GridGastosTecnicoAdapter)grdGastosTecnico.Adapter;
                        // Selection is stored as the expense's IdObjeto, not its position, so
                        // deletion can look the expense up in storage and then locate it in
                        // oListGastos.
                        intIDGasto = oAdapter.GetItemId(args.Position);
                        Comun.PintarFila(intIDGasto, grdGastosTecnico, oListGastos.Count, 3);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                ImageView btnAgregarGasto = (ImageView)oView.FindViewById(Resource.Id.btnAgregarGasto);
                btnAgregarGasto.Click += delegate
                {
                    try
                    {
                        //Ejecutar animacion del boton.
                        btnAgregarGasto.SetImageResource(Resource.Id.btnEliminarGasto);
                        btnAgregarGasto.RefreshDrawableState();
                        Thread.Sleep(100);
                        btnAgregarGasto.SetImageResource(Resource.Id.btnAgregarGasto);
                        btnAgregarGasto.RefreshDrawableState();

                        // A new dialog is built on every press, so the handlers below attach to
                        // fresh buttons and do not pile up across presses.
                        dialogAgregarGasto = new TelratorDialog(oView.Context,(int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogAgregarGasto.SetTitle("Agregar gasto");
                        dialogAgregarGasto.SetContentView(Resource.Layout.NuevoGasto);

                        if (dialogAgregarGasto != null)
                        {
                            ((Button)dialogAgregarGasto.FindViewById(Resource.Id.btnAceptarGasto)).Click += (object cS, EventArgs arg) =>
                            {
                                try
                                {
                                    if (dialogAgregarGasto != null)
                                    {
                                        TextView txtImporteGasto = (TextView)dialogAgregarGasto.FindViewById(Resource.Id.txtDlgImporteGasto);                                       
                                        TextView txtObservacionesGasto = (TextView)dialogAgregarGasto.FindViewById(Resource.Id.txtObservacionesIntervencion);
                                        Spinner spDlgGastos = (Spinner)dialogAgregarGasto.FindViewById(Resource.Id.spDlgGastos);

                                        // Commas become periods before parsing with the invariant
                                        // culture, so "12.5" and "12,5" read the same under any
                                        // device culture. An
                                        // unparsable amount throws and the empty catch leaves the
                                        // dialog open.
                                        double dblImporteGasto = double.Parse(txtImporteGasto.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                        // GuardarGastoIntervencion returns false when no type is
                                        // selected, and the dialog then stays open with its input
                                        // intact.
                                        if (GuardarGastoIntervencion(idTipoGasto, dblImporteGasto, txtObservacionesGasto.Text))
                                        {
                                            // After a save the list has been reread, so the cache
                                            // and the selection are cleared and a new adapter is
                                            // created. A fresh adapter is needed because its id
                                            // array is sized at construction: going from 3 to 4
                                            // expenses, an old array of length 3 has no slot for
                                            // position 3.
                                            oListItemsGatos.Clear();
                                            intIDGasto = 0;
                                            grdGastosTecnico.Adapter = new GridGastosTecnicoAdapter(oView.Context, oScreen);
                                            dialogAgregarGasto.Dismiss();
                                        }
                                    }
                                }
                                catch (Exception) { }
                            };

                            ((Button)dialogAgregarGasto.FindViewById(Resource.Id.btnCancelarGasto)).Click += (object cS, EventArgs arg) =>
                            {
                                if (dialogAgregarGasto != null) dialogAgregarGasto.Dismiss();
                            };
                        }

                        // The spinner is filled after the buttons are wired and before Show,
                        // reading dialogAgregarGasto, which holds this press's dialog.
                        CargarComboTipoGasto();
                        dialogAgregarGasto.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                ImageView btnEliminarGasto = (ImageView)oView.FindViewById(Resource.Id.btnEliminarGasto);
                btnEliminarGasto.Click += delegate
                {
                    try
                    {
                        // Deletion needs at least one expense and a selected row; otherwise the
                        // press is ignored without a message.
                        if (intCantidadGastos > 0 && intIDGasto != 0)
                        {
                            TelratorDialog dialogConfirmacion = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Eliminar gasto");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.DialogConfirmacion);

                            TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtDlgConfirmacionTexto);
                            txtMensaje.Text = "¿Seguro quiere eliminar el gasto seleccionado?";

                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptarGasto)).Click += (object cS, EventArgs arg) =>
                            {
                                try
                                {
                                    GridGastosTecnicoAdapter oAdapter = (GridGastosTecnicoAdapter)grdGastosTecnico.Adapter;
                                    if (intIDGasto != 0)
                                    {
                                        // The expense is removed from storage first. Only when it
                                        // was found there is it removed from oListGastos by
                                        // position and the count decremented, which keeps Count
                                        // equal to the list size without a reload.
                                        if (EliminarGastoIntervencion(Convert.ToInt32(intIDGasto)))
                                        {
                                            Int32 intPosicionLista = BuscarPosicionLista(Convert.ToInt32(intIDGasto));
                                            oListGastos.RemoveAt(intPosicionLista);
                                            intCantidadGastos = intCantidadGastos - 1;
                                            oListItemsGatos.Clear();
                                            intIDGasto = 0;
                                            // Rebuilding the adapter resizes its id array to the
                                            // smaller count; for example, going from 4 to 3 rows
                                            // gives a 3-element array.
                                            grdGastosTecnico.Adapter = new GridGastosTecnicoAdapter(oView.Context, oScreen);
                                        }
                                    }
                                    // The dialog closes whether or not the delete went through,
                                    // but an exception skips this line and the empty catch leaves
                                    // the dialog open.
                                    dialogConfirmacion.Dismiss();
                                }
                                catch (Exception) { }
                            };

                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelarGasto)).Click += (object cS, EventArgs arg) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };
                            dialogConfirmacion.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Linear search for the index of the first expense whose IdObjeto equals pId; for example,
        /// ids 7, 9, 12 and pId 9 give 1. With no match the loop runs to the end and the result
        /// equals the list's count.
        /// </summary>
        private Int32 BuscarPosicionLista(Int32 pId)
        {
            try
            {
                Int32 intPosicionLista = 0;
                foreach (Entidades.GastoIntervencionTecnico oGasto in oListGastos)
                {
                  if (oGasto.IdObjeto == pId) break;
                  intPosicionLista++;
                }
                return intPosicionLista;
            }
            catch (Exception ex)
            {
                throw ex;
            }            
        }

        /// <summary>
        /// Adapter for the expenses grid. It reads rows straight from the static oListGastos and
        /// reports intCantidadGastos as its count.
        /// </summary>
        public class GridGastosTecnicoAdapter : BaseAdapter,IAdapterMax
        {
            Context MyContext;
            screen oScreen;
            /// <summary>
            /// Ids by position, sized from the list at construction and filled as each row is
            /// drawn, so a list that grows afterwards needs a new adapter.
            /// </summary>
            int[] strIdObjeto = new int[oListGastos.Count];
            /// <summary>
            /// Stays true until a row past position 0 is drawn. While it is true, a redrawn row
            /// replaces its cached entry; after that, the first cached entry for each position is
            /// kept.
            /// </summary>
            bool bPisaItems;
            /// <summary>
            /// Counter for the background banding. It advances on each GetView call, not per
            /// position, and is shared by all rows of this adapter.
            /// </summary>
            int positionaux;

            Negocio.TipoGastoIntervencionNE oTipoGastoNE = new Negocio.TipoGastoIntervencionNE();

            public GridGastosTecnicoAdapter(Context _MyContext, screen pScreen)
            {
                MyContext = _MyContext;
                oScreen = pScreen;
                bPisaItems = true;
            }

            /// <summary>
            /// Returns 0 for a position whose row has not been drawn yet, because the array starts
            /// zeroed.
            /// </summary>
            public override long GetItemId(int position)
            {
                return strIdObjeto[position];
            }

            public override int Count
            {
                get { return intCantidadGastos; }
            }

            /// <summary>
            /// Always returns null; rows are reached through GetItemId and GetItemGrd instead.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            /// <summary>
            /// Returns the TextViews cached for a position, or null when that position has not been
            /// drawn.
            /// </summary>
            ItemGrd IAdapterMax.GetItemGrd(int position)
            {
                if (oListItemsGatos.ContainsKey(position))
                {
                    return oListItemsGatos[position];
                }
                return null;
            }

            /// <summary>
            /// A new row is inflated on every call and convertView is not reused. On any exception
            /// the method returns whatever row it had reached.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View row = convertView;
                try
                {
                    if (position > 0 & bPisaItems) bPisaItems = false;

                    row = ((LayoutInflater)MyContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.DatosGastosIntervenciones, null);
                    Entidades.GastoIntervencionTecnico oGasto = oListGastos[position];

                    if (oGasto != null)
                    {
                        TextView detImporte = (TextView)row.FindViewById(Resource.Id.detalleImporte);
                        detImporte.Text = oGasto.Importe.ToString();

                        TextView detGasto = (TextView)row.FindViewById(Resource.Id.detalleGasto);
                        // The type description is looked up each time the row is drawn; with no
                        // matching type the label keeps its inflated text.
                        TipoGastoIntervencion oTipoGasto = oTipoGastoNE.GetByID(oGasto.IdTipoGasto.ToString());

                        if(oTipoGasto != null)
                            detGasto.Text = oTipoGasto.Descripcion;

                        TextView detUnidad = (TextView)row.FindViewById(Resource.Id.detalleUnidad);
                        detUnidad.Text = "1";


                        // Banding follows the call count: counter values 0 to 3 get the darker
                        // blue and 4 to 5 the lighter one, then the counter wraps to 0. Six
                        // consecutive draws therefore give four dark rows and then two light ones,
                        // whatever their positions.
                        if (positionaux <= 3)
                        {
                            detImporte.SetBackgroundColor(Color.Rgb(192, 204, 255));
                            detGasto.SetBackgroundColor(Color.Rgb(192, 204, 255));
                            detUnidad.SetBackgroundColor(Color.Rgb(192, 204, 255));
                            positionaux++;
                        }
                        else
                        {
                            detImporte.SetBackgroundColor(Color.Rgb(226, 231, 255));
                            detGasto.SetBackgroundColor(Color.Rgb(226, 231, 255));
                            detUnidad.SetBackgroundColor(Color.Rgb(226, 231, 255));
                            positionaux++;

                            if (positionaux > 5)
                            {
                                positionaux = 0;
                            }
                        }

                        oScreen.AjustarTexto(Config.getRowSizeText(), new TextView[] { detImporte, detGasto, detUnidad });

                        ItemGrd oItem = new ItemGrd();
                        // The views are cached in the order type, unit, amount.
                        oItem.AddItems(position, new TextView[] { detGasto, detUnidad, detImporte });

                        // The first draw of a position adds its entry; later draws replace it only
                        // while bPisaItems holds.
                        if (!oListItemsGatos.ContainsKey(position))
                        {
                            oListItemsGatos.Add(position, oItem);
                        }
                        else
                        {
                            if (bPisaItems)
                            {
                                oListItemsGatos.Remove(position);
                                oListItemsGatos.Add(position, oItem);
                            }
                        }

                        // Recording the id here is what gives GetItemId a real value for this
                        // position.
                        strIdObjeto[position] = oGasto.IdObjeto;
                    }
                    return row;
                }
                catch (Exception)
                {
                    return row;
                }
            }
        }


        /// <summary>
        /// Adapter for the actions grid. Rows come from the static oListAccionesIntervencion, and
        /// each drawn row records the object's id and whether it is an Incidencia (0) or a
        /// preventive revision (1).
        /// </summary>
        public class GridAccionesIntervencionAdapter : BaseAdapter, IAdapterMax
        {
            Context MyContext;
            screen oScreen;
            /// <summary>
            /// Both arrays are sized from the action list when the adapter is built and are filled
            /// by GetView.
            /// </summary>
            int[] strIdObjeto = new int[oListAccionesIntervencion.Count];
            int[] intTipo = new int[oListAccionesIntervencion.Count];
            bool bPisaItems;
            /// <summary>
            /// Intervention id, used when a row's button reloads the intervention to fill the
            /// launch extras.
            /// </summary>
            int intIdPrincipal;

            public GridAccionesIntervencionAdapter(Context _MyContext, screen pScreen, int pIDPrincipal)
            {
                MyContext = _MyContext;
                oScreen = pScreen;
                bPisaItems = true;
                intIdPrincipal = pIDPrincipal;
            }

            public override long GetItemId(int position)
            {
                return strIdObjeto[position];
            }

            public override int Count
            {
                get { return intCantidaAccionesIntervencion; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            ItemGrd IAdapterMax.GetItemGrd(int position)
            {
                if (oListItemsAcciones.ContainsKey(position))
                {
                    return oListItemsAcciones[position];
                }
                return null;
            }

            /// <summary>
            /// Returns 0 for an Incidencia and 1 for a preventive revision. Positions not yet drawn
            /// also read 0, since the array starts zeroed.
            /// </summary>
            public long GetTipo(int position)
            {
                return intTipo[position];
            }

            /// <summary>
            /// Inflates a fresh row each call, fills it by the object's runtime type, caches its
            /// views and attaches the row button's handler.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View row = convertView;
                try
                {
                    if (position > 0 & bPisaItems) bPisaItems = false;

                    row = ((LayoutInflater)MyContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.DatosAccionesIntervenciones, null);
                    object oObjeto = oListAccionesIntervencion[position];
                    Incidencia oIncidencia = null;
                    Entidades.RevisionPlanificadaTecnico oPreventivo = null;

                    CheckBox chkRealizada = (CheckBox)row.FindViewById(Resource.Id.cheAccionIntervencion);
                    TextView detTipo = (TextView)row.FindViewById(Resource.Id.detalleTipoAcciones);
                    TextView detDescripcion = (TextView)row.FindViewById(Resource.Id.detalleDescripcionAccion );
                    TableRow rowTipo = (TableRow)row.FindViewById(Resource.Id.rowAccionIntervencion);
                    TableRow rowDescripcion = (TableRow)row.FindViewById(Resource.Id.rowAccionIntervencion2 );
                    TableRow rowCheck = (TableRow)row.FindViewById(Resource.Id.rowAccionIntervencion3);

                    oScreen.AjustarTabla(rowTipo, false,false);
                    oScreen.AjustarTabla(rowDescripcion, false, false);
                    oScreen.AjustarTabla(rowCheck, false, false);
                    oScreen.AjustarTexto(Config.getRowSizeText(), new TextView[] { detTipo, detDescripcion });

                    // Any object that is not an Incidencia is cast to RevisionPlanificadaTecnico.
                    // Any other type throws, and the catch returns the partly built row.
                    if (oObjeto is Incidencia)
                    {
                        oIncidencia = (Incidencia)oObjeto;
                    }
                    else
                    {
                        oPreventivo = (Entidades.RevisionPlanificadaTecnico)oObjeto;
                    }

                    if (oIncidencia != null)
                    {
                        // Rows of both kinds are shown checked.
                        chkRealizada.Checked = true;
                        detTipo.Text = "Incidencia";
                        detDescripcion.Text = oIncidencia.Problema;
                        intTipo[position] = 0;
                        strIdObjeto[position] = oIncidencia.IdObjeto;
                    }
                    else
                    {
                        chkRealizada.Checked = true;
                        detTipo.Text = "Preventivo";
                        detDescripcion.Text = oPreventivo.Concepto;
                        intTipo[position] = 1;
                        strIdObjeto[position] = oPreventivo.IdObjeto;
                    }

                    ItemGrd oItem = new ItemGrd();
                    // CheckBox derives from TextView, so it fits into the cached TextView array
                    // alongside the two labels.
                    oItem.AddItems(position, new TextView[] { chkRealizada, detTipo, detDescripcion });

                    if (!oListItemsAcciones.ContainsKey(position))
                    {
                        oListItemsAcciones.Add(position, oItem);
                    }
                    else
                    {
                        if (bPisaItems)
                        {
                            oListItemsAcciones.Remove(position);
                            oListItemsAcciones.Add(position, oItem);
                        }
                    }

                    View btnAddFoto = (View)row.FindViewById<ImageView>(Resource.Id.btnAccionesIntervencion);
                    // The position goes in the view's Tag so the handler can tell which row it
                    // belongs to. Because the button is freshly inflated, the handler is attached
                    // once per drawn row.
                    btnAddFoto.Tag = position;
                    btnAddFoto.Click += (sender, e) =>
                   {
                       // The intervention is reloaded on every press, so the extras come from
                       // current storage rather than from the load made when the tab was built.
                       IntervencionPlanificadaTecnico oIntervencion = new Negocio.IntervencionPlanificadaTecnicoNE().GetByID(this.intIdPrincipal.ToString(), true);
                       
                       
                       GridAccionesIntervencionAdapter oAdapter = this;
                       ImageView oImage = (ImageView)sender;
                       long type = oAdapter.GetTipo((int)oImage.Tag);
                       // Only incidents open MainTabs; presses on preventive rows do nothing.
                       if (type == 0)
                       {
                           int intPosicion = (int)oImage.Tag;
                           Incidencia oIncidenciaSel = new Negocio.IncidenciaNE().GetByID(oAdapter.GetItemId(intPosicion).ToString());
                           long intIDContenido = oAdapter.GetItemId((int)oImage.Tag);

                           Intent intMainTabs = new Intent();
                           intMainTabs = new Intent(this.MyContext, typeof(MainTabs));
                           intMainTabs.PutExtra("intTipoContenido", 2);
                           intMainTabs.PutExtra("intIDContenido", (int)intIDContenido);
                           intMainTabs.PutExtra("strCodigoContenido", oIncidenciaSel.Codigo);
                           intMainTabs.PutExtra("strLblCodigoContenido", "Código:");
                           intMainTabs.PutExtra("intIDPadre", oIntervencion.IdObjeto);
                           intMainTabs.PutExtra("intIDCentro", oIntervencion.IdObjCentro);
                           intMainTabs.PutExtra("intIdLayoutBotonUno", Resource.Layout.FichaContenidoVacia);
                           intMainTabs.PutExtra("intIdLayoutBotonDos", Resource.Layout.DatosGenerales_Fichas);
                           intMainTabs.PutExtra("intIdLayoutBotonTres", Resource.Layout.FichaContenidoDiagnostico);
                           intMainTabs.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.FichaContenidoMateriales);
                           intMainTabs.PutExtra("BotonUnoText", "Datos Incidencia");
                           intMainTabs.PutExtra("BotonDosText", "Acciones Realizadas");
                           intMainTabs.PutExtra("BotonTresText", "Diagnostico");
                           intMainTabs.PutExtra("BotonCuatroText", "Materiales");
                           intMainTabs.AddFlags(ActivityFlags.NewTask);
                           intMainTabs.AddFlags(ActivityFlags.ClearTop);
                           // The activity is started from the adapter's context, which
                           // CargarFichaAccionesIntervencion sets to the activity's base context.
                           this.MyContext.StartActivity(intMainTabs);
                       }
                   };


                    return row;
                }
                catch (Exception)
                {
                    return row;
                }
            }
        }

        /// <summary>
        /// Saves a new expense of type pTipoGasto for this intervention and the current technician,
        /// runs DataProvider.UpdateGeneral, then reloads the static expense list and count from
        /// storage. It returns false without saving when pTipoGasto is 0, and exceptions are
        /// rethrown to the caller's handler.
        /// </summary>
        private bool GuardarGastoIntervencion(Int32 pTipoGasto, Double pImporte, String pObservaciones)
        {
            try
            {

                Double dblLongTransaccion = 0;

                if (pTipoGasto != 0)
                {
                    TipoGastoIntervencion oTipoGasto = new Negocio.TipoGastoIntervencionNE().GetByID(pTipoGasto.ToString());

                    Negocio.GastoIntervencionTecnicoNE oGastoNe = new Negocio.GastoIntervencionTecnicoNE();
                    Entidades.GastoIntervencionTecnico oGasto = new Entidades.GastoIntervencionTecnico();

                    oGasto.IdIntervencion = IDPrincipal;
                    oGasto.IdTecnico = DataProvider.IdObjTecnico;
                    oGasto.Importe = pImporte;
                    oGasto.Fecha = DateTime.Now.ToDMY();
                    oGasto.Observaciones = pObservaciones;

                    if (oTipoGasto != null)
                    {
                        oGasto.Observaciones = pObservaciones;
                    }
                    else
                    {
                        oGasto.Observaciones = pObservaciones;
                    }

                    oGasto.IdTipoGasto = pTipoGasto;
                    // Guardar receives the new expense by ref.
                    oGastoNe.Guardar(ref oGasto);

                    string strTablas = "";
                    string strColumnas = "";

                    // The sync result only decides the indicator. The expense is already stored
                    // locally either way, and the method still returns true.
                    if (DataProvider.UpdateGeneral(false, ref dblLongTransaccion, ref strTablas, ref strColumnas, null))
                    {
                        ActualizarFechaSincro();
                    }
                    else
                    {
                        ((ImageView)oActivity.FindViewById(Resource.Id.ico_conected)).SetImageResource(Resource.Drawable.disconected);
                        TextView txtNoConectado = (TextView)this.oActivity.FindViewById(Resource.Id.txtNoConectadoCentral);
                        if (txtNoConectado != null) txtNoConectado.Text = "No conectado a central";
                    }

                    // The list is reread from storage rather than appended to, and the count is
                    // set to match, before the caller rebuilds the adapter.
                    oListGastos = new Negocio.IntervencionPlanificadaTecnicoNE().GetGastosTecnico(IDPrincipal);

                    if (oListGastos != null) intCantidadGastos = oListGastos.Count;
                    else
                    {
                        oListGastos = new List<Entidades.GastoIntervencionTecnico>();
                        intCantidadGastos = 0;
                    }

                    return true;
                }
                else return false;               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }//fin

        /// <summary>
        /// Deletes the stored expense with id pIdGasto and syncs the same way
        /// GuardarGastoIntervencion does. It returns false when no such expense is stored, and it
        /// leaves oListGastos for the caller to update.
        /// </summary>
        private bool EliminarGastoIntervencion(Int32 pIdGasto)
        {
            try
            {
                Double dblLongTransaccion = 0;

                Negocio.GastoIntervencionTecnicoNE oGastoNe = new Negocio.GastoIntervencionTecnicoNE();
                Entidades.GastoIntervencionTecnico oGasto = oGastoNe.GetByID(pIdGasto.ToString());

                if (oGasto != null)
                {
                    oGastoNe.Eliminar(ref oGasto);
                    string strTablas = "";
                    string strColumnas = "";

                    if (DataProvider.UpdateGeneral(false, ref dblLongTransaccion, ref strTablas, ref strColumnas, null))
                    {
                        ActualizarFechaSincro();
                    }
                    else
                    {
                        ((ImageView)oActivity.FindViewById(Resource.Id.ico_conected)).SetImageResource(Resource.Drawable.disconected);
                        TextView txtNoConectado = (TextView)this.oActivity.FindViewById(Resource.Id.txtNoConectadoCentral);
                        if (txtNoConectado != null) txtNoConectado.Text = "No conectado a central";
                    }

                    // True means the local delete ran, whether or not the sync succeeded.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }//fin


        /// <summary>
        /// Fills the add-expense spinner with all expense types in the order GetAll returns them.
        /// That list is kept in oListTipoGastoIntervencion so a selection's position maps back to a
        /// type.
        /// </summary>
        private void CargarComboTipoGasto()
        {
            try
            {
                if (dialogAgregarGasto != null)
                {
                    Negocio.TipoGastoIntervencionNE oTipoGastoNe = new Negocio.TipoGastoIntervencionNE();
                    oListTipoGastoIntervencion = oTipoGastoNe.GetAll();

                    Spinner spDlgContenidoGrupo = (Spinner)this.dialogAgregarGasto.FindViewById(Resource.Id.spDlgGastos);
                    var sAdapter = new ArrayAdapter<String>(dialogAgregarGasto.Context, Android.Resource.Layout.SimpleSpinnerItem);

                    for (int i = 0; i < oListTipoGastoIntervencion.Count; i++)
                    {
                        TipoGastoIntervencion oTipoGasto = null;
                        oTipoGasto = oListTipoGastoIntervencion[i];
                        // Inserting at i while i counts up appends each entry, so spinner position
                        // i matches list index i.
                        sAdapter.Insert(oTipoGasto.Descripcion, i);
                    }

                    sAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    spDlgContenidoGrupo.Adapter = sAdapter;
                    spDlgContenidoGrupo.Prompt = "Seleccione tipo de gasto";
                    spDlgContenidoGrupo.ItemSelected += (sender, e) =>
                     {
                         // For an ArrayAdapter the item id is the item's position, so e.Id indexes
                         // oListTipoGastoIntervencion; picking the third entry sets idTipoGasto to
                         // the IdObjeto of element 2.
                         idTipoGasto = (Int32)Convert.ToInt64(oListTipoGastoIntervencion[(int)e.Id].IdObjeto);
                     };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
