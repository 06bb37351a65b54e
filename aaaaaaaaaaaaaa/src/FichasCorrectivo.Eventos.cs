/*
 * Handles the user events of a corrective or installation work-order form. It opens and closes a
 * summary panel of resolved and pending equipment and sends the save button to the save routine
 * for the visible layout. It also marks general data as modified when the user edits it, and runs
 * a chain of search dialogs: client, then centre, then zone. Each choice refills the dependent
 * combos of centres, zones and equipment types. The handlers share the selected oCliente, oCentro
 * and oZona, the oListTipoEquipamiento list and the open dialogBuscar, and most of them close that
 * dialog and release the screen-rotation lock through Global.QuitarFijacionRotacion when they
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using Plugin.FirebaseCrashlytics;
using Sincronizacion;
using AlertDialog = Android.App.AlertDialog;
using System.Data.SqlClient;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Business object for zones: looks up a zone by id and lists the zones of a centre, and
        /// its cache is cleared after a remote zone search so the next GetAll reads the newly
        /// synced rows.
        /// </summary>
        private ZonaNE oZonaNE = new ZonaNE();
        /// <summary>
        /// Business object for centres, used when a client or a centre is chosen to fetch that
        /// centre and to list the active centres.
        /// </summary>
        private CentroNE oCentroNE = new CentroNE();
        /// <summary>
        /// Set to true each time observations are added to an equipment from the equipment list.
        /// </summary>
        private bool bHayCambiosFichaEquipos;

        /// <summary>
        /// Rebuilds the equipment summary rows on every call and then flips the panel's visibility,
        /// so the rows are rebuilt even when the tap only hides the panel.
        /// </summary>
        private void MostrarOcultarEquipos(object sender, EventArgs args)
        {
            try
            {
                // Gives each inflated row a view id from 100 to 998, because Next excludes its
                // upper bound; two rows can get the same id.
                Random rnd = new Random();

                LayoutInflater layoutInflater = (LayoutInflater)oActivity.GetSystemService(Context.LayoutInflaterService);

                ScrollView scroll = (ScrollView)oView.FindViewById(Resource.Id.scrollCorrectivos);
                LinearLayout linearLayout = (LinearLayout)oView.FindViewById(Resource.Id.linearEquiposListadoView);

                // Clears the old rows first, so repeated taps do not stack copies of the same
                // summary.
                linearLayout.RemoveAllViews();

                // Keeps the visibility from before any change, because the toggle at the end
                // depends on it.
                int AuxVisibility = (int)linearLayout.Visibility;

                // For order type 1 with a top-level type flagged as Sistema, one row is built for
                // each child family; every other case builds a single row for the whole record.
                if (tipoOrdenTrabajo == 1 && oTipoEquipamiento.IdObjTipoEquipamiento_Padre == 0 && oTipoEquipamiento.Sistema == 1)
                {
                    // Child types are those whose parent id equals the current type's id.
                    foreach (TipoEquipamiento oSistemaFamilia in oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "", 0))
                    {
                        LinearLayout rendererEquipamientoCorrectivo = (LinearLayout)layoutInflater.Inflate(Resource.Layout.Fichas_Correctivo_Equipos_ItemSistemaFamilia, null);

                        rendererEquipamientoCorrectivo.Id = rnd.Next(100, 999);

                        TextView txtTitulo = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoItemTitular);
                        TextView txtSubTitulo = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoItemSubtitular);

                        txtTitulo.Text = "Sistema";
                        txtSubTitulo.Text = "Equipos";

                        TextView txtFamilia = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoFamiliaValor);
                        TextView txtEquiposPendientes = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoEquiposPdValor);

                        int EquiposTotal = 0;
                        int EquiposPendientes = 0;

                        // The full type table is needed so that each equipment's type can be
                        // matched to its parent type.
                        DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();


                        // Keeps only this record's equipment whose type has the current family as
                        // parent. Example: equipment of types 7 and 9, where only type 7 has this
                        // family as parent, leaves just the first row.
                        var dtAccionCorrectiva = oAccionCorrectivaNE.GetEquipamientos(this.IDPrincipal);
                        dtAccionCorrectiva = dtAccionCorrectiva
                                            .AsEnumerable()
                                            .Join(
                                                dtTipoEquipamiento.AsEnumerable(),
                                                e => e.Field<Int32>("IdObjTipoEquipamiento"),
                                                t => t.Field<Int32>("IdObjeto"),
                                                (e, t) => new { e, t })
                                            .Where(eq => eq.t.Field<Int32>("IdObjTipoEquipamiento_Padre").Equals(oSistemaFamilia.IdObjeto))
                                            .Select(ev => ev.e).ToList();

                        // A family with no matching equipment adds no row, so the panel only lists
                        // families that have work.
                        if (dtAccionCorrectiva
                            .Count > 0)
                        {
                            foreach (DataRow oFila in dtAccionCorrectiva)
                            {
                                // A GetTerminado result of 1 counts as resolved and any other
                                // value as pending; EquiposTotal holds the resolved count.
                                // Example: 3 finished and 2 not gives "Total:5 Resueltos:3
                                // Pendientes:2".
                                if (oAccionCorrectivaNE.GetTerminado(IDPrincipal, (int)oFila["IdObjeto"]) == 1)
                                {
                                    EquiposTotal++;
                                }
                                else
                                {
                                    EquiposPendientes++;
                                }
                            }
                            txtFamilia.Text = oSistemaFamilia.Descripcion;
                            txtEquiposPendientes.Text = "Total:" + (EquiposTotal + EquiposPendientes) + " Resueltos:" + EquiposTotal + " Pendientes:" + EquiposPendientes;

                            linearLayout.AddView(rendererEquipamientoCorrectivo);
                        }
                    }
                }
                else
                {
                    // Single row that counts all of this record's equipment, whatever its family.
                    LinearLayout rendererEquipamientoCorrectivo = (LinearLayout)layoutInflater.Inflate(Resource.Layout.Fichas_Correctivo_Equipos_ItemSistemaFamilia, null);

                    rendererEquipamientoCorrectivo.Id = rnd.Next(100, 999);

                    TextView txtTitulo = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoItemTitular);
                    TextView txtSubTitulo = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoItemSubtitular);

                    // Order type 1 gets the system and equipment labels; other order types get a
                    // family label and no subtitle.
                    if (tipoOrdenTrabajo == 1)
                    {
                        txtTitulo.Text = "Sistema";
                        txtSubTitulo.Text = "Equipos";
                    }
                    else
                    {
                        txtTitulo.Text = "Familia";
                        txtSubTitulo.Text = "";
                    }

                    TextView txtFamilia = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoFamiliaValor);
                    TextView txtEquiposPendientes = (TextView)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.
fichasCorrectivoEquiposListadoEquiposPdValor);

                    int EquiposTotal = 0;
                    int EquiposPendientes = 0;

                    List<DataRow> listadoFilasSistema = new List<DataRow>();
                    // The empty list is at once replaced by the rows returned for this record.
                    listadoFilasSistema = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal);

                    if (listadoFilasSistema
                        .Count > 0)
                    {
                        foreach (DataRow oFila in listadoFilasSistema)
                        {
                            if (oAccionCorrectivaNE.GetTerminado(IDPrincipal, (int)oFila["IdObjeto"]) == 1)
                            {
                                EquiposTotal++;
                            }
                            else
                            {
                                EquiposPendientes++;
                            }
                        }
                    }

                    // The row shows the description of the current equipment type rather than a
                    // child family.
                    txtFamilia.Text = oTipoEquipamiento.Descripcion;

                    if (tipoOrdenTrabajo == 1)
                    {
                        txtEquiposPendientes.Text = "Total:" + (EquiposTotal + EquiposPendientes) + " Resueltos:" + EquiposTotal + " Pendientes:" + EquiposPendientes;
                    }
                    else
                    {
                        // For order types other than 1 the counts are computed but not shown. The
                        // pending-count container is hidden, and a failure to find it is swallowed
                        // so the row is still added.
                        txtEquiposPendientes.Text = "";

                        try
                        {
                            LinearLayout linearpendientes = (LinearLayout)rendererEquipamientoCorrectivo.FindViewById(Resource.Id.fichasCorrectivoEquiposListadoEquiposPdLabel);
                            linearpendientes.Visibility = ViewStates.Gone;
                        }
                        catch (Exception)
                        {
                        }
                    }


                    linearLayout.AddView(rendererEquipamientoCorrectivo);
                }
                

                // Gone opens both the list and its scroll view; any other state, visible or
                // invisible, hides both.
                if (AuxVisibility == (int)ViewStates.Gone)
                {
                    linearLayout.Visibility = ViewStates.Visible;
                    scroll.Visibility = ViewStates.Visible;
                }
                else
                {
                    linearLayout.Visibility = ViewStates.Gone;
                    scroll.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                // Errors go to the local log and to Crashlytics, and the panel keeps whatever
                // state it had reached.
                Log.RegisterException(ex);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        #region Grabar Ficha
        /// <summary>
        /// Runs when the reopen task ends; its task argument is not read. All work is sent to the
        /// UI thread because it touches views. It reloads the form, shows a message worded for the
        /// order type and releases the rotation lock.
        /// </summary>
        private void FinalizarReabrirFicha(Task task)
        {
            oActivity.RunOnUiThread(() => {
                UIHelper.FinalizarProgressBar();

                this.CargarFichaDatosCorrectivo(null);

                if (tipoOrdenTrabajo == 1)
                {
                    Toast.MakeText(oActivity, "El correctivo se re abrio correctamente", ToastLength.Short).Show();
                }
                else
                {
                    Toast.MakeText(oActivity, "La instalación se re abrio correctamente", ToastLength.Short).Show();
                }

                Global.QuitarFijacionRotacion(oActivity);
            });
        }

        /// <summary>
        /// Compares IDLayout with fixed layout constants. Two of them share the general save, with
        /// both flags true, and one saves the equipment tab; values that are not listed do nothing.
        /// </summary>
        private void Guardar_Click(object sender, EventArgs e)
        {

            switch (IDLayout)
            {
                case 2131427376:
                    TextView txtReferenciaIncidencia = (TextView)oView.FindViewById(Resource.Id.txtFichasCorrectivoDatosCmbReferencia);
                    break;
                case 2131427394:
                case 2131427397:
                    this.GuardarFichaGeneral(true, true);
                    break;
                case 2131427428:
                    this.GuardarFichaEquipos(null);
                    break;
            }
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Edits set bSeModificoGeneral only while the form is not loading, so text filled in by
        /// the code during a load is not taken as a user change. The handlers for the other five
        /// general fields follow the same rule.
        /// </summary>
        private void CampoGeneral1_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CampoGeneral2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CampoGeneral3_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CampoGeneral4_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CampoGeneral5_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CampoGeneral6_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uses the Referencia of the chosen row as the product id. It reloads the product combo
        /// with that product, stores the id in IdObjProducto and selects it in the spinner of the
        /// add-material dialog, which must therefore be open.
        /// </summary>
        private void BuscarProducto_SelectItem(Object sen, SelectItemEventArgs ev)
        {
            try
            {
                string producto = ev.Parameter.Field<string>("Referencia").ToString();
                CargarComboProducto(true, producto);
                IdObjProducto = producto;
                Spinner cmbProducto = (Spinner)dialogAgregarMaterial.FindViewById(Resource.Id.cmbProductoDialAgregarMaterial);
                SeleccionarItemCombo<Producto>(cmbProducto, producto, oListProductos, "Referencia");
                // CierreForzado is set before Dismiss, and the field is then nulled so later
                // handlers see no open search dialog.
                this.dialogBuscar.CierreForzado = true;
                this.dialogBuscar.Dismiss();
                this.dialogBuscar = null;

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Closes the product search without a selection, in the same order as a selection; this
        /// handler does not release the rotation lock.
        /// </summary>
        private void BuscarProducto_Cancel(Object se, EventArgs ev)
        {
            this.dialogBuscar.CierreForzado = true;
            this.dialogBuscar.Dismiss();
            this.dialogBuscar = null;
        }

        /// <summary>
        /// Loads the chosen client, refills the client combo sorted by RazonSocial and selects it.
        /// It then limits the centre combo to that client's active centres. The last argument
        /// passed to CargarComboLista is whether IDPrincipal is non-zero.
        /// </summary>
        private void BuscarCliente_SelectItem(Object sen, SelectItemEventArgs ev)
        {
            try
            {
                DataRow dr = ev.Parameter;
                string cliente = dr.Field<string>("IdObjeto").ToString();
                oCliente = oClienteNE.GetByID(cliente);

                oListCliente = oClienteNE.GetAll("", "RazonSocial ASC", 0);
                CargarComboLista<Cliente>("Cliente", cmbCliente, oListCliente, "RazonSocial", this.IDPrincipal != 0);
                SeleccionarItemCombo<Cliente>(cmbCliente, dr.Field<string>("IdObjeto").ToString(), oListCliente, "IdObjeto");
                
                // The client id is written inside quotes in the filter, while centre ids elsewhere
                // are written as numbers.
                oListCentro = oCentroNE.GetAll("IdObjCliente='" + oCliente.IdObjeto + "' AND activo=1", "Descripcion ASC", true);
                CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", this.IDPrincipal != 0);
                
                this.dialogBuscar.Dismiss();
                this.dialogBuscar = null;
                Global.QuitarFijacionRotacion(oActivity);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; if the failure comes before Dismiss, the
                // search dialog stays open.
                Datos.Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Closes the search dialog with no selection and releases the rotation lock.
        /// </summary>
        private void Buscar_Cancel(Object se, EventArgs ev)
        {
            this.dialogBuscar.Dismiss();
            this.dialogBuscar = null;
            Global.QuitarFijacionRotacion(oActivity);
        }

        /// <summary>
        /// Loads the chosen centre, refills the centre combo and selects the centre. It loads the
        /// centre's zones, fetching them from the server when none are stored locally, and then
        /// reloads the equipment-type combo. For order type 1 the types are fetched in the
        /// background.
        /// </summary>
        private void BuscarCentro_SelectItem(Object sen, SelectItemEventArgs ev)
        {
            try
            {
                DataRow dr = ev.Parameter;
                string centro = dr.Field<int>("IdObjeto").ToString();
                oCentro = oCentroNE.GetByID(centro);

                // With no client chosen every active centre is listed; with a client, only that
                // client's active centres are.
                if (oCliente == null)
                {
                    oListCentro = oCentroNE.GetAll("activo=1", "Descripcion ASC", false);
                }
                else
                {
                    oListCentro = oCentroNE.GetAll("IdObjCliente='" + oCliente.IdObjeto + "' AND activo=1", "Descripcion ASC", true);
                }

                CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", this.IDPrincipal != 0);

                // With no client chosen, the client combo is set from the centre row's
                // IdObjCliente so the two combos agree; oCliente itself is left null.
                if (oCliente == null)
                {
                    SeleccionarItemCombo<Cliente>(cmbCliente, dr.Field<string>("IdObjCliente").ToString(), oListCliente, "IdObjeto");
                }

                SeleccionarItemCombo<Centro>(cmbCentro, dr.Field<int>("IdObjeto").ToString(), oListCentro, "IdObjeto");
                oListZona = oZonaNE.GetAll("IdObjCentro=" + oCentro.IdObjeto, "Descripcion ASC", 0);
                

                // When the centre has no local zones and the app is online, up to 30 zones of the
                // centre are searched on the server. The zone cache is then cleared and the list
                // read again. Offline, the list stays empty.
                if (oListZona.Count == 0)
                {
                    if (!DataProvider.Desconectado)
                    {
                        SyncroServiceCliente.Search("", "Zona", "IdObjeto", "IdObjCentro =" + oCentro.IdObjeto, 30, "IdObjeto", "ASC", false);
                        oZonaNE.ClearCache();
                        oListZona = oZonaNE.GetAll("IdObjCentro=" + oCentro.IdObjeto, "Descripcion ASC", 0);
                    }
                }
                if (tipoOrdenTrabajo == 1)
                {
                    cmbZona = (Spinner)FichasCorrectivo.oView.FindViewById(Resource.Id.cmbFichasCorrectivoDatosZona);
                    CargarComboLista<Zona>("Zona", cmbZona, oListZona, "Descripcion");
                    // Stops the GPS sync timer and starts the task before the background work.
                    // Rotation is fixed so the screen is not rebuilt while the progress bar is
                    // shown.
                    SincroTimerGPS.Activado = false;
                    IniciarTarea();
                    DataTable dtTipoEquipamientoZonaServer = null;
                    Global.FijarRotacion(oActivity);
                    UIHelper.CrearProgressBar("Telrator", "Obteniendo datos de tipos de equipamiento del centro. Por favor espere...", 0, false, false, "Ocultar");
                    Task.Factory.StartNew(() =>
                    {

                        if (DataProvider.Desconectado)
                        {
                            // Offline, the combo gets the local top-level types that are not
                            // general and are visible on Android, in orden order.
                            oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)  order by orden asc", "orden ASC", 0);
                        }
                        else
                        {
                            // When online, the server zone mapping keeps only the types linked to
                            // oZona when it is a zone of this centre, or to any zone of the centre
                            // otherwise. The join on ids reorders oListTipoEquipamiento to
                            // follow the orden ordering of idsTipoEquipamiento.
                            dtTipoEquipamientoZonaServer = Sincronizacion.SyncroServiceCliente.GetTipoEquipamientoZonaDataTable(oCentro.IdObjeto);
                            // Loads every non-general, visible type sorted by Descripcion; the
                            // join below then filters and reorders it.
                            oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1", "Descripcion ASC", 0);
                            DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();
                            
                            var dt = dtTipoEquipamiento.AsEnumerable().Join(dtTipoEquipamientoZonaServer.AsEnumerable(), c => c.Field<int>("IdObjeto"), cp => cp.Field<int>("IdObjTipoEquipamiento"), (tipo, tipoZona) => new { tipo, tipoZona });
                            // The zone filter applies only when oZona is one of the zones of the
                            // centre just selected.
                            Zona zonaCentro = oZona != null ? oListZona.FirstOrDefault(z => z.IdObjeto == oZona.IdObjeto) : null;
                            // Example: type A with orden 2 on zone 5 and type B with orden 1 on
                            // zone 6. With zonaCentro id 5 only A is kept; with no zonaCentro the
                            // order is B, A.
                            var idsTipoEquipamiento = dt.Where(fila => fila.tipo.Field<int>("esGeneral") == 0 && fila.tipo.Field<bool>("esVisibleAppAndroid") == true && (zonaCentro == null || fila.tipoZona.Field<int>("IdObjZona") == zonaCentro.IdObjeto) && (fila.tipo.Field<int>("IdObjTipoEquipamiento_Padre") == 0 || fila.tipo.Field<int>("IdObjTipoEquipamiento_Padre") == null)).Select(fila => fila.tipo).OrderBy(s => s.Field<int>("orden")).Select(s => s.Field<int>("IdObjeto")).ToList();
                            oListTipoEquipamiento = idsTipoEquipamiento.Join(oListTipoEquipamiento, id => id, t => t.IdObjeto, (id, t) => t).ToList();
                        }                        
                    }, tokenTask).ContinueWith((task) =>
                    {
                        oActivity.RunOnUiThread(() =>
                        {
                            UIHelper.FinalizarProgressBar();
                            // The fetch progress bar is replaced by a second one while the combo
                            // is filled.
                            UIHelper.CrearProgressBar("Telrator", "Cargando tipos de equipamiento del centro. Por favor espere...", 0, false, false, "Ocultar");

                            Spinner cmbTipoEquipamiento = (Spinner)FichasCorrectivo.oView.FindViewById(Resource.Id.cmbFichasCorrectivoDatosTipoEquipamiento);
                            // With types found, the equipment adapter and the selected
                            // oTipoEquipamiento are reset, so no earlier type choice carries over
                            // to the new centre.
                            if (oListTipoEquipamiento.Count > 0)
                            {
                                oEquiposAdapter = null;
                                CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion");
                                oTipoEquipamiento = null;
                            }
                            else
                            {

                                // With no types found, an alert is shown. Its OK button opens a
                                // second listing alert with the same message and an empty list,
                                // and the combo is refilled with the cleared list.
                                string Mensaje = "No se han encontrado tipos de equipamiento para ese centro por favor revisar en authoriza.";
                                AlertDialog.Builder dialog = new AlertDialog.Builder(oActivity);
                                AlertDialog alert = dialog.Create();
                                alert.SetTitle("Telrator");
                                alert.SetIcon(Resource.Drawable.Logo512px);
                                alert.SetButton("OK", (s, args) =>
                                {
                                    AlertConfirmarListado oAlertConfirmarListado = new AlertConfirmarListado(oActivity);

                                    oAlertConfirmarListado.SetParams("", "Telrator", Resource.Drawable.Logo512px, Resource.Layout.Alert_Listado, Resource.Id.alertListado, 690);
                                    oAlertConfirmarListado.txtMensaje = Mensaje;
                                    oAlertConfirmarListado.mostrarCancelar = false;
                                    oAlertConfirmarListado.mostrarAceptar = true;
                                    oAlertConfirmarListado.ListadoEquipos = new List<HistoricoRevisionPlanificacion>();
                                    oAlertConfirmarListado.Mostrar();
                                    oAlertConfirmarListado = null;
                                });
                                alert.SetMessage(Mensaje);
                                alert.Show();
                                oListTipoEquipamiento.Clear();
                                oEquiposAdapter = null;
                                CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion");
                            }
                            // For order type 1 the search dialog is closed here, after the
                            // background work, rather than right after the selection.
                            this.dialogBuscar.Dismiss();
                            this.dialogBuscar = null;
                            Global.QuitarFijacionRotacion(oActivity);
                            UIHelper.FinalizarProgressBar();
                        });
                    }, tokenTask);
                }
                else
                {
                    // For other order types the root types are loaded only when a centre exists
                    // and no zone is chosen; otherwise the type combo is left unchanged.
                    if (oCentro  != null)
                    {
                        if (oZona == null)
                        {
                            oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);

                            Spinner cmbTipoEquipamiento = (Spinner)FichasCorrectivo.oView.FindViewById(Resource.Id.cmbFichasCorrectivoDatosTipoEquipamiento);
                            CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion");
                        }
                        
                    }
                    
                    this.dialogBuscar.Dismiss();
                    this.dialogBuscar = null;
                    Global.QuitarFijacionRotacion(oActivity);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads the chosen zone and refills the zone combo with every zone, not only the centre's,
        /// before selecting it.
        /// </summary>
        private void BuscarZona_SelectItem(Object sen, SelectItemEventArgs ev)
        {
            try
            {
                DataRow dr = ev.Parameter;
                string zona = dr.Field<int>("IdObjeto").ToString();
                oZona = oZonaNE.GetByID(zona);
                oListZona = oZonaNE.GetAll("", "Descripcion ASC", 0);
                CargarComboLista<Zona>("Zona", cmbZona, oListZona, "Descripcion", this.IDPrincipal != 0);
                SeleccionarItemCombo<Zona>(cmbZona, dr.Field<int>("IdObjeto").ToString(), oListZona, "IdObjeto");

                // Types are reloaded only when both a centre and a zone are known.
                if (oCentro != null)
                {
                    if (oZona != null)
                    {
                        if (tipoOrdenTrabajo == 1)
                        {
                            // IdObjConfiguracionCorrectivo picks the filter: 1 keeps the
                            // centre-zone types that are inheritable systems or not systems, 3
                            // keeps only systems, and 5 maps them to their parent root types. Any
                            // other value leaves the previous list in the combo.
                            switch (IdObjConfiguracionCorrectivo)
                            {
                                case 1:
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto, oZona.IdObjeto, true);
                                    oListTipoEquipamiento = oListTipoEquipamiento.Where(t => t.SistemaHeredable == 1 || t.Sistema == 0).ToList();
                                    break;
                                case 3:
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto, oZona.IdObjeto, true);
                                    oListTipoEquipamiento = oListTipoEquipamiento.Where(t => t.Sistema == 1).ToList();
                                    break;
                                case 5:
                                    List<TipoEquipamiento> oListEquipamientoSistemaHeredable = new List<TipoEquipamiento>();
                                    oListEquipamientoSistemaHeredable = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto, oZona.IdObjeto, true);
                                    // Example: centre-zone types with parents 4, 4 and 8, with
                                    // roots 4 and 8 present, give root 4 and root 8 once each. The
                                    // order follows the centre-zone list.
                                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Join(oListEquipamientoSistemaHeredable.AsEnumerable(), te => te.IdObjTipoEquipamiento_Padre, f => f.IdObjeto, (te, f) => f).Distinct<TipoEquipamiento>().ToList();
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Other order types use the top-level types without regard to the
                            // zone.
                            oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);
                        }

                        
                        Spinner cmbTipoEquipamiento = (Spinner)FichasCorrectivo.oView.FindViewById(Resource.Id.cmbFichasCorrectivoDatosTipoEquipamiento);
                        CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion");
                    }
                }
                // The search dialog is closed and rotation released only when no exception
                // occurred.
                this.dialogBuscar.Dismiss();
                this.dialogBuscar = null;
                Global.QuitarFijacionRotacion(oActivity);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Logica

        /// <summary>
        /// Takes a photo with the rear camera, at quality 40 and a largest side of 2000 pixels,
        /// outside the album. A camera failure is only logged. Saving runs on the UI thread, for
        /// the equipment in _idequipo and this record, with code 1001.
        /// </summary>
        private async void TomarFotoEquipo()
        {
            Plugin.Media.Abstractions.MediaFile oFoto = null;
            try
            {
                var oCamara = Plugin.Media.CrossMedia.Current;
                oFoto = await oCamara.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "Telrator", SaveToAlbum = false, CompressionQuality = 40, CustomPhotoSize = 50, PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight, MaxWidthHeight = 2000, DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear });
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al tomar foto de atributo:" + ex.Message);
            }
            oActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (oFoto != null)
                    {
                        int IdObjAccionCorrectiva = this.IDPrincipal;
                        Dialog oDialog = null;
                        // The dialog passed by reference starts as null.
                        GuardarFoto(oFoto, _idequipo, IdObjAccionCorrectiva, 1001, ref oDialog);
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        /// <summary>
        /// With a planned technician revision, a click takes a photo for the equipment whose id
        /// comes in the event parameter. Without one, the same click adds observations and marks
        /// the equipment tab as changed. Both paths run only when the form is editable.
        /// </summary>
        private async void FotoEquipo_Click(object sender, EventArgs e)
        {
            try
            {
                if (oRevisionPlanificadaTecnico != null)
                {
                    if (this.bEditable)
                    {
                        // The equipment id is kept in _idequipo, which TomarFotoEquipo also reads
                        // when it saves.
                        _idequipo = Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                        var oCamara = Plugin.Media.CrossMedia.Current;
                        var oFoto = await oCamara.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "Telrator", SaveToAlbum = false, CompressionQuality = 40, CustomPhotoSize = 50, PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight, MaxWidthHeight = 2000, DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear });
                        if (oFoto != null)
                        {
                            int IdObjAccionCorrectiva = this.IDPrincipal;
                            Dialog oDialog = null;
                            GuardarFoto(oFoto, _idequipo, IdObjAccionCorrectiva, 1001, ref oDialog);

                        }
                    }
                }
                else
                {
                    if (this.bEditable)
                    {
                        ImageView imgAnteponer = (ImageView)sender;
                        var eventAgregarObsEquipo = (ListadoEventArgs)e;

                        AgregarObservaciones(imgAnteponer, eventAgregarObsEquipo);
                        bHayCambiosFichaEquipos = true;
                    }
                }

            }
            catch (Java.Lang.SecurityException security)
            {
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator");
                oActivity.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Adds observations for the equipment of the clicked image and marks the equipment tab as
        /// changed, only when the form is editable.
        /// </summary>
        private void ObservacionesEquipo_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.bEditable)
                {
                    ImageView imgAnteponer = (ImageView)sender;
                    var eventAgregarObsEquipo = (ListadoEventArgs)e;
                    AgregarObservaciones(imgAnteponer, eventAgregarObsEquipo);
                    bHayCambiosFichaEquipos = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Marks the tapped row as selected in the equipment adapter; it does nothing when there is
        /// no adapter or no row view.
        /// </summary>
        private void ListadoEquipos_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                if (oEquiposAdapter != null && e.View != null)
                    oEquiposAdapter.SetSelectedItem(e.Position, true);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        /// <summary>
        /// Closes the add-material dialog and releases the rotation lock; it does nothing when the
        /// dialog is already closed.
        /// </summary>
        private void CancelarAgregarMaterial_Click(object sender, EventArgs e)
        {
            if (this.dialogAgregarMaterial != null)
            {
                Global.QuitarFijacionRotacion(oActivity);
                this.dialogAgregarMaterial.Dismiss();
                this.dialogAgregarMaterial = null;
            }

        }
    }
}
