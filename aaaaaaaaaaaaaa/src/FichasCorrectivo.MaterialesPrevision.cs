/*
 * Loads and edits the material forecasts of a corrective-action sheet. It decides whether they may
 * be changed, lets the user pick a product and records a consumed quantity. Product choice flows
 * through a shared product cache (oListProductos) and two selected references. IdObjProducto is
 * set by the forecast combo, and IdObjProductoPrevision is set by both that combo and the search
 * dialog. clickAgregarMaterialPrevision resets IdMaterialPrevisionListadoActual to 0 before
 * opening the new-material view, and clickAgregarMaterial uses that 0 to refuse a second forecast
 * for a product that already has one. Stock lookup can sync the stock tables in the background
 * before opening the stock query screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Entidades;
using Android.Net;
using Android.Text;
using Android.Text.Method;
using Java.Util;
using Android.Graphics;
using System.Data;
using Android.Hardware;
using Android.Util;
using System.Threading;
using System.Threading.Tasks;
using BaseNegocio;
using Negocio;
using Plugin.Media.Abstractions;
using Object = System.Object;


namespace aaaaaaaaaaaaaa{
	public partial class FichasCorrectivo{
        /// <summary>
        /// The add-material dialog currently open; its Save and Cancel handlers dismiss it and set
        /// it back to null.
        /// </summary>
        private TelratorDialog dialogAgregarMaterial;
        /// <summary>
        /// Cached product catalogue shared by the forecast combo and the add-material dialog;
        /// clickAgregarMaterial loads it when null, and CargarComboProductoPrevision reloads it
        /// when it is empty or a refresh is asked for.
        /// </summary>
        private List<Producto> oListProductos;
        /// <summary>
        /// Referencia of the product chosen in the forecast combo, or "" when the blank first row
        /// is selected; the Save button refuses to save while it is "".
        /// </summary>
        private string IdObjProducto = "";


	    /// <summary>
	    /// Opens the stock query screen (request code 5002) for the current order's code. When
	    /// online it first reconnects and syncs the stock tables in the background, then opens the
	    /// screen from the UI-thread continuation. When already offline it opens the screen
	    /// straight away.
	    /// </summary>
	    public void BuscarConStockPrevision(Object sender, EventArgs e) {
		    try{

			    if (!DataProvider.Desconectado){

				    // Reconnecting can itself set DataProvider.Desconectado, so the flag is read
				    // again right after; if the connection fails, only the error message is shown
				    // and no screen is opened.
				    Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);

				    if (DataProvider.Desconectado){
					    Consola.MostrarMensaje("No se puede sincronizar en este momento. Por favor, inténtelo más tarde.", "Error al sincronizar", 0, false, true, false);
				    }
				    else{


					    SincroTimerGPS.Activado = false;
					    string mensaje_sincronizacion = "";
					    String mensaje_privolor = "";
					    double dPorcSincro = 0;

					    Global.ActualizacionEnCurso = true;
					    Global.FechaIniciarActualizacion = System.DateTime.Now;

					    // A cancelled token would cancel the task below at once, so a fresh token
					    // is stored for this and later syncs.
					    if (tokenTask.IsCancellationRequested){
						    var tokenSource = new System.Threading.CancellationTokenSource();
						    tokenTask = tokenSource.Token;
					    }

					    // Only the tables in this list are passed to the sync.
					    List<string> oLista = new List<string>();
					    oLista.Add("TablaSincronizar");
					    oLista.Add("RegistroEliminado");
					    oLista.Add("StockMovil");
					    oLista.Add("StockMovilLotes");
					    oLista.Add("StockMovilAsignado");
					    oLista.Add("DocumentosprivoLor");

					    Global.FijarRotacion(oActivity);
					    UIHelper.CrearProgressBar("Telrator", "Sincronizando stock. Por favor espere...", 0, false, false,
						    "Ocultar");

					    // The message and percentage locals are captured by the lambdas. The
					    // values the background sync writes through ref are therefore the ones the
					    // UI-thread continuation passes to FinIniciarSincronizar.
					    var taskMensajes = Task.Factory.StartNew(() => {

						    return Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion,
							    ref mensaje_privolor, ref dPorcSincro, false, oLista);
					    }, tokenTask).ContinueWith(task => {


						    // Everything after the sync touches views and starts an activity, so
						    // it is marshalled back to the UI thread.
						    oActivity.RunOnUiThread(() => {
							    try{

								    Global.FinIniciarSincronizar(mensaje_sincronizacion, mensaje_privolor,
									    dPorcSincro);
								    UIHelper.FinalizarProgressBar();
							    }
							    catch (Exception ev){

							    }
							    finally{
								    // The stock screen is opened in finally, so it appears even
								    // when finishing the sync throws; that exception is swallowed.
								    Intent notificationIntent = new Intent();
								    notificationIntent = new Intent(oActivity, typeof(ConsultaStock));

								    // The two lists are paired by position: the two
								    // placeholder-resolved article columns are shown as "Código"
								    // and "Descripción", while Stock and Reservas keep their
								    // names.
								    var Columnas = new List<string>();
								    var ColumnasAlias = new List<string>();
								    Columnas.Add(DataProvider.Get("{$CodigoArticulo$}"));
								    Columnas.Add(DataProvider.Get("{$DescripcionArticulo$}"));
								    Columnas.Add("Stock");
								    Columnas.Add("Reservas");

								    ColumnasAlias.Add("Código");
								    ColumnasAlias.Add("Descripción");
								    ColumnasAlias.Add("Stock");
								    ColumnasAlias.Add("Reservas");

								    notificationIntent.PutExtra("Filtro", "");
								    notificationIntent.PutExtra("Titulo", "Existencias");
								    notificationIntent.PutExtra("TituloBarra", "Existencias");
								    notificationIntent.PutExtra("EsBusqueda", true);
								    notificationIntent.PutStringArrayListExtra("Columnas",Columnas);
								    notificationIntent.PutStringArrayListExtra("ColumnasAlias", ColumnasAlias);

								    // The order's Codigo is read fresh from the corrective action
								    // IDPrincipal and sent as CodigoTrabajo.
								    var oAcciones = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
								    var CodigoTrabajo = oAcciones.Field<String>("Codigo");
								    
								    notificationIntent.PutExtra("CodigoTrabajo", CodigoTrabajo);
								    notificationIntent.PutExtra("IdArticulo", "");

								    // With ClearTop and SingleTop, an existing ConsultaStock
								    // instance in the task is brought forward and the activities
								    // above it are cleared, instead of a second copy being
								    // created.
								    notificationIntent.AddFlags(ActivityFlags.BroughtToFront);
								    notificationIntent.AddFlags(ActivityFlags.SingleTop);
								    notificationIntent.AddFlags(ActivityFlags.ClearTop);
								    oActivity.StartActivityForResult(notificationIntent, 5002);

							    }
						    });

					    }, tokenTask);
				    }
			    }
			    else{

				    // Offline path: the same intent as the online continuation, built without any
				    // sync.
				    Intent notificationIntent = new Intent();
				    notificationIntent = new Intent(oActivity, typeof(ConsultaStock));

				    var Columnas = new List<string>();
				    var ColumnasAlias = new List<string>();
				    Columnas.Add(DataProvider.Get("{$CodigoArticulo$}"));
				    Columnas.Add(DataProvider.Get("{$DescripcionArticulo$}"));
				    Columnas.Add("Stock");
				    Columnas.Add("Reservas");

				    ColumnasAlias.Add("Código");
				    ColumnasAlias.Add("Descripción");
				    ColumnasAlias.Add("Stock");
				    ColumnasAlias.Add("Reservas");

				    notificationIntent.PutExtra("Filtro", "");
				    notificationIntent.PutExtra("Titulo", "Existencias");
				    notificationIntent.PutExtra("TituloBarra", "Existencias");
				    notificationIntent.PutExtra("EsBusqueda", true);
				    notificationIntent.PutStringArrayListExtra("Columnas",Columnas);
				    notificationIntent.PutStringArrayListExtra("ColumnasAlias", ColumnasAlias);

				    var oAcciones = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
				    var CodigoTrabajo = oAcciones.Field<String>("Codigo");

				    notificationIntent.PutExtra("CodigoTrabajo", CodigoTrabajo);
				    notificationIntent.PutExtra("IdArticulo", "");

				    notificationIntent.AddFlags(ActivityFlags.BroughtToFront);
				    notificationIntent.AddFlags(ActivityFlags.SingleTop);
				    notificationIntent.AddFlags(ActivityFlags.ClearTop);
				    oActivity.StartActivityForResult(notificationIntent, 5002);

			    }
		    }
		    catch (Exception ex){
			    // Any error here, including a failed order lookup, is only logged.
			    Datos.Consola.WriteLine(ex.Message);
		    }


	    }


	    /// <summary>
	    /// Shows a top-anchored dialog for finding the forecast product by code, description or
	    /// alias. Picking a result rebuilds the forecast combo so it contains that product, then
	    /// selects it there.
	    /// </summary>
	    public void BuscarProductoPrevision(object sender, System.EventArgs e){
		    
		    // dialogBuscar goes back to null on selection or cancel, so further calls do nothing
		    // while a search dialog is open.
		    if (dialogBuscar == null){
			    Global.FijarRotacion(oActivity);
			    dialogBuscar = new TelratorDialogCustom(oActivity);

			    try{
				    // Moving the window to the top and clearing DimBehind keeps the form
				    // underneath visible; failures here are ignored and the dialog still opens.
				    Window window = dialogBuscar.Window;
				    WindowManagerLayoutParams wlp = window.Attributes;
				    wlp.Gravity = GravityFlags.Top;
				    wlp.Flags &= ~WindowManagerFlags.DimBehind;
				    window.Attributes = wlp;
			    }
			    catch (Exception exception){

			    }


			    dialogBuscar.SetTitle("Buscar Material");
			    dialogBuscar.SetCancelable(false);
			    dialogBuscar.SetContentView(Resource.Layout.buscar_articulostock);

			    TextView txtDescripcion = (TextView) dialogBuscar.FindViewById(Resource.Id.txtDe);
			    txtDescripcion.Text = "Introduzca descripcion:";
			    txtDescripcion.Visibility = ViewStates.Visible;

			    ((TextView) dialogBuscar.FindViewById(Resource.Id.txt_cp_search))
				    .Visibility = ViewStates.Visible;


			    Spinner spCampos = (Spinner) dialogBuscar.FindViewById(Resource.Id.sp_buscar_articulostock);
			    spCampos.Visibility = ViewStates.Visible;

			    var ConsultaArticulo = "";

			    // Field names offered in the spinner as search criteria.
			    var camposBusqueda = new List<String>{"Codigo", "Descripcion", "Alias"};

			    CargarComboCampos(spCampos, dialogBuscar.Context, camposBusqueda);
			    
			    
			    var txt = (AutoCompleteTextView) dialogBuscar.FindViewById(Resource.Id.txtdialg_buscar_articulostock);

			    var loadingIndicator =
				    (ProgressBar) dialogBuscar.FindViewById(Resource.Id
					    .ProgressBar_buscar_articulostock);

			    oProductoBuscarAdapter = new SearchAdapter(oActivity, txt, strCampoBusquedaProducto, "Producto", 30,ConsultaArticulo ,"descripcion","ASC", "alias","");
			    oProductoBuscarAdapter.LoadingIndicator = loadingIndicator;
			    oProductoBuscarAdapter.SelectItemEvent +=
				    new SearchAdapter.SelectItemEventHandler((object sen, SelectItemEventArgs ev) => {

					    try{

						    // The chosen Referencia is passed to CargarComboProductoPrevision,
						    // which puts that product in the combo even if it was missing from the
						    // cached list.
						    var sItemSeleccionado = ev.Parameter["Referencia"].ToString();

						    CargarComboProductoPrevision(true, false, sItemSeleccionado);
						    IdObjProductoPrevision = sItemSeleccionado;

						    Spinner spClientes = (Spinner) oView.FindViewById(Resource.Id.cmbProductoPrevision);
						    // Selection happens only after the combo is rebuilt, because
						    // rebuilding replaces the spinner's adapter.
						    SeleccionarItemCombo<Producto>(spClientes, sItemSeleccionado, oListProductos, "Referencia");
						    // Clearing dialogBuscar allows the next call to open a dialog; if
						    // anything above throws, the exception is swallowed and the dialog
						    // stays open.
						    dialogBuscar.Dismiss();
						    dialogBuscar = null;
						    Global.QuitarFijacionRotacion(oActivity);

					    }
					    catch (Exception exception){

					    }


				    });

			    var btnCancelar = (FlatUI.FlatButton) dialogBuscar.FindViewById(Resource.Id.btnsignIn1);
			    btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
			    // Cancel releases the dialog and the rotation lock the same way a selection does.
			    btnCancelar.Click += (se, ev) => {

				    dialogBuscar.Dismiss();
				    dialogBuscar = null;
				    Global.QuitarFijacionRotacion(oActivity);

			    };


			    dialogBuscar.Show();
			    UIHelper.SetFullScreenDialog(dialogBuscar);
		    }
        }

        /// <summary>
        /// Rebuilds the forecast-material spinner from oListProductos. Each row is labelled
        /// "Referencia Descripcion", rows are sorted by description and a blank first row is added.
        /// When pReferenciaEncontrada is given, that product is fetched by code and placed in the
        /// list exactly once. Selecting a row writes its Referencia into IdObjProducto and
        /// IdObjProductoPrevision.
        /// </summary>
        public void CargarComboProductoPrevision(bool refrescar = false, bool seleccionar_por_defecto = false,
			string pReferenciaEncontrada = ""){
			try{
				// The cache is reloaded only when it already exists; the load for a null cache
				// happens in clickAgregarMaterial.
				if (oListProductos != null){
					if (oListProductos.Count == 0 || refrescar){
						ProductoNE oProductosNE = new ProductoNE();
						oListProductos = oProductosNE.GetAll();
					}
				}

				List<String> oListaProductos = null;

				if (pReferenciaEncontrada != ""){

					var oRef = oProductoNE.GetByCodigo(pReferenciaEncontrada);

					// Any entry with the same Referencia is removed before the fetched one is
					// added. This avoids a duplicate row when the product was already cached, and
					// adds it when it was not.
					oListProductos = oListProductos.AsEnumerable()
						.Where(p => p.Referencia != oRef.Referencia)
						.OrderBy(p => p.Descripcion)
						.ToList();
					oListProductos.Add(oRef);
					oListProductos = oListProductos.AsEnumerable()
						.OrderBy(p => p.Descripcion)
						.ToList();

					oListaProductos = (from row in oListProductos.AsEnumerable().OrderBy(p => p.Descripcion)
						select row.Referencia + " " + row.Descripcion).ToList();

				}
				else{
					oListaProductos = (from row in oListProductos.AsEnumerable().OrderBy(p => p.Descripcion)
						select row.Referencia + " " + row.Descripcion).ToList();

				}

				var sp_material = (Spinner) oView.FindViewById(Resource.Id.cmbProductoPrevision);

				ArrayAdapter adapter = new ArrayAdapter<String>(oActivity, 2131427379, oListaProductos);
				// The blank row at position 0 means nothing is chosen, and every real product
				// moves one place down.
				adapter.Insert("", 0);
				adapter.SetDropDownViewResource(2131427382);
				sp_material.Adapter = adapter;
				sp_material.Prompt = "Seleccione Material";

				sp_material.ItemSelected += delegate(object sender, AdapterView.ItemSelectedEventArgs e){
					// For an ArrayAdapter the item id equals its position, so an id above 0 means
					// a real product rather than the blank row.
					if (e.Id > 0){
						try{
							var sElemento = (string)sp_material.GetItemAtPosition(e.Position);
							// The label is matched back by rebuilding "Referencia Descripcion" for
							// each cached product, and the first match wins. For example,
							// Referencia "A1" with Descripcion "Tubo" matches the row "A1 Tubo".
							var oElemento = oListProductos.AsEnumerable().Where(p => (p.Referencia + " " + p.Descripcion).Equals(sElemento)).FirstOrDefault();
							IdObjProducto = oElemento.Referencia;
							IdObjProductoPrevision = IdObjProducto;
						}
						catch (Exception exception){
						
						}
			
					}
					else{
						// Choosing the blank row clears only IdObjProducto; IdObjProductoPrevision
						// keeps its last value.
						IdObjProducto = "";
					}
				};


			}

			catch (Exception e){
				throw e;
			}
		}
        
        /// <summary>
        /// Loads the forecast materials of order IDPrincipal and computes bEditable from its closed
        /// flag and state. It starts the listing on a background thread, wires the add-material
        /// button, and sets whether that button and the adapter allow editing.
        /// </summary>
        public void CargarFichaMaterialesPrevision(){
	        oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);


	        if (oAccionCorrectiva != null){

		        if (oAccionCorrectiva["cerrada"] != DBNull.Value){

			        // Editability rules: cerrada 0 or 3 is editable, 1 is not, and 2 (verified) is
			        // editable, but a state of 3 or 4 forces cerrada to 1. For example, cerrada 3
			        // with state 1 becomes 0, so editable; cerrada 2 with state 4 becomes 1, so
			        // read-only.
			        var tipo = oAccionCorrectiva.Field<Byte>("cerrada");

			        var bModificar = !Convert.ToBoolean(tipo);

			        var iEstado = oAccionCorrectiva.Field<Int32>("IdObjEstadoCorrectivo");
		        
			        if (iEstado == 3 || iEstado == 4){
				        tipo = 1;
			        }


			        if (tipo == 2){
				        //La ficha esta verificada
				        bModificar = true;
			        }
			        else{
				        if (tipo == 3){
					        // Convert.ToBoolean treats any nonzero byte as true, so mapping 3 to 0
					        // is what makes that value editable.
					        tipo = 0;
				        }


				        //no está autorizada la modificación.
				        bModificar = !Convert.ToBoolean(tipo);
			        }

			        // bEditable is updated only when cerrada is not DBNull; otherwise it keeps its
			        // previous value.
			        bEditable = bModificar;
		        }

		        var oConfig = new Negocio.ConfigNE().Get();

		        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);


		        List<String> oColumnas = new List<String>();
		        List<String> oColumnasAlias = new List<String>();
		       

		        // Columns and aliases are paired by position, and the two article columns take
		        // their aliases from DataProvider placeholders.
		        oColumnas.Add("IdObjProducto");
		        oColumnas.Add("Articulo");
		        oColumnas.Add("^UnidadesPrevistas");
		        oColumnas.Add("^UnidadesConsumidas");


		        oColumnasAlias.Add(DataProvider.Get("{$CodigoArticulo$}"));
		        oColumnasAlias.Add(DataProvider.Get("{$DescripcionArticulo$}"));
		        oColumnasAlias.Add("Unidades Previstas");
		        oColumnasAlias.Add("Unidades Consumidas");

		        var oMaterialPrevisionListadoNE = new MaterialPrevisionEntidadListadoNE();
		        // Forecasts are filtered by the order's IdObjeto, not by IDPrincipal.
		        var oListMateriales = oMaterialPrevisionListadoNE.GetAll($"IdEntidad = {oAccionCorrectiva.Field<int>("IdObjeto")}");


		        UIHelper.CrearProgressBar("Cargando...", "Cargando materiales, por favor espere");
		        // The progress bar is created before the thread starts; the 200 ms pause comes
		        // before CargarListado runs.
		        new Thread(() => {

			        Thread.Sleep(200);
			        CargarListado();

		        }).Start();

		        // The list of the order's forecast materials, built on that thread.
		        void CargarListado() {
		        	CargarMaterialesListado(oColumnas, oListMateriales, oColumnasAlias, oAccionCorrectiva);
		        }



		        var btnAgregarMaterial = (ImageView) oView.FindViewById(Resource.Id.btn_inflater_accion_correctiva_materiales_agregar_material);

		        // Removing the handler before adding it keeps a single subscription when this
		        // method runs again on the same view.
		        btnAgregarMaterial.Click -= clickAgregarMaterialPrevision;

		        btnAgregarMaterial.Click += clickAgregarMaterialPrevision;

		        try{
			        if (oAccionCorrectiva != null){
				        // Repeats the editability rules above, then bBloqueado can force
				        // read-only. Here cerrada has no DBNull check, so a null value makes
				        // Field<Byte> throw; the catch only logs it and leaves the button and
				        // adapter as they were.
				        var tipo = oAccionCorrectiva.Field<Byte>("cerrada");

				        var bModificar = !Convert.ToBoolean(tipo);

				        var iEstado = oAccionCorrectiva.Field<Int32>("IdObjEstadoCorrectivo");
				       
				        if (iEstado == 3 || iEstado == 4){
					        tipo = 1;
				        }


				        if (tipo == 2){
					        //La ficha esta verificada
					        bModificar = true;
				        }
				        else{
					        if (tipo == 3){
						        tipo = 0;
					        }

					        //no está autorizada la modificación.
					        bModificar = !Convert.ToBoolean(tipo);
				        }


				        if (bBloqueado){
					        bModificar = false;
				        }

				        btnAgregarMaterial.Enabled = bModificar;

				        // When there is no adapter, only the button is updated.
				        if (oMaterialesAdapter != null){
					        oMaterialesAdapter.Editable = bModificar;
				        }
			        }
		        }
		        catch (Exception e){

			        Datos.Consola.WriteLine("Error al cargar materiales: " + e.Message);
		        }
	        }

        }

        /// <summary>
        /// Añade un material a la lista de materiales de una acción correctiva
        /// </summary>
        public void clickAgregarMaterial(Object sender, EventArgs ev){
	        // Opens the add-material dialog for the current forecast product. It refuses when
	        // SyncroprivoLor is 1 and the technician has no warehouse. It also refuses when a new
	        // forecast is being created (IdMaterialPrevisionListadoActual is 0) and this product
	        // already has one for the order.
	        try{

		        var Local = "";
		        // A caller may pass a string as sender; it is forwarded to CargarComboProducto as
		        // Local, otherwise Local is "".
		        if (sender is string){
			        Local = (string) sender;
		        }

		        var oConfigNE = new Negocio.ConfigNE();
		        ConfigApp oConfig = oConfigNE.Get();


		        // With SyncroprivoLor set to 1, consuming material requires the technician to have
		        // a warehouse.
		        if (Negocio.TecnicoNE.TieneAlmacen() == false && oConfig.SyncroprivoLor == 1){
			        Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material", "",
				        0, true);
			        return;
		        }

		       
		        var _oMaterialPrevisionEntidadNE = new MaterialPrevisionEntidadNE();
		        // Single quotes in the reference are doubled so the value stays inside the filter
		        // literal, so "AB'1" becomes "AB''1"; a null reference is treated as "".
		        List<MaterialPrevisionEntidad> _oListMateriales =
			        _oMaterialPrevisionEntidadNE.GetAll($"IdObjProducto='{(IdObjProductoPrevision ?? "").Replace("'", "''")}' AND IdObjAccionCorrectiva={IDPrincipal}",
				        "");

		        // With no existing forecast, the materials button is clicked through code if it is
		        // present, and the dialog still opens.
		        if (_oListMateriales.Count == 0){
			        Button btnMat = (Button) oView.FindViewById(Resource.Id.btn_materiales);
			        btnMat?.PerformClick();
		            
		        }
		        else if (IdMaterialPrevisionListadoActual == 0){
			        Consola.MostrarMensaje("El articulo seleccionado ya tiene creada una prevision", "", 0, true);
			        return;
		        }
		        

		        dialogAgregarMaterial = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);

		        try{
			        // Same top placement without dimming as the search dialog; failures are
			        // ignored.
			        Window window = dialogAgregarMaterial.Window;
			        WindowManagerLayoutParams wlp = window.Attributes;
			        wlp.Gravity = GravityFlags.Top;
			        wlp.Flags &= ~WindowManagerFlags.DimBehind;
			        window.Attributes = wlp;
		        }
		        catch (Exception exception){

		        }


		        dialogAgregarMaterial.SetTitle("Agregar Material");
		        dialogAgregarMaterial.SetContentView(Resource.Layout.dialog_acciontecnica_materiales);
		        if (dialogAgregarMaterial != null){

			        //muestro implementado y cantidad implementada para cada privolor dependiedo de la autorizacion.
			        if (oConfig.SyncroprivoLor == 1){
				        var reserva =
					        dialogAgregarMaterial.FindViewById<LinearLayout>(Resource.Id
						        .lay_add_acc_tec_linear_reserva);
				        var lote =
					        dialogAgregarMaterial.FindViewById<LinearLayout>(Resource.Id
						        .lay_add_acc_tec_linear_lote);

				        reserva.Visibility = ViewStates.Visible;
				        lote.Visibility = ViewStates.Visible;



				        var imp =
					        dialogAgregarMaterial.FindViewById<LinearLayout>(Resource.Id
						        .lay_dialog_mat_impl);
				        var cantdoimpl =
					        dialogAgregarMaterial.FindViewById<LinearLayout>(Resource.Id
						        .lay_dialog_mat_can_impl);
				        
				        imp.Visibility = ViewStates.Visible;
				        cantdoimpl.Visibility = ViewStates.Visible;
			        }

			        var oCorrectivo = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

			        if (oCorrectivo != null){
				        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oCorrectivo.Field<String>("Codigo"));
			        }

			        var txt_cantidad =
				        (TextView) dialogAgregarMaterial.FindViewById(Resource.Id.dialg_cantidad);
			        // Digits, point, comma and minus are accepted, and the length filter caps the
			        // text at 7 characters.
			        txt_cantidad.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
			        txt_cantidad.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,-");
			        txt_cantidad.SetFilters(new IInputFilter[]{
				        new Android.Text.InputFilterLengthFilter(7), new DecimalDigitsInputFilter(2)
			        });

			        var editorOrservaciones =
				        (EditText) dialogAgregarMaterial.FindViewById(Resource.Id.dia_mat_pr_observaciones);
			        editorOrservaciones.SetFilters(new IInputFilter[]{
				        new Android.Text.InputFilterLengthFilter(500), new TextInputFilter()
			        });

			        var txt_lote =
				        dialogAgregarMaterial.FindViewById<EditText>(Resource.Id.txt_customer_lot);
			        var txt_reserve =
				        (EditText) dialogAgregarMaterial.FindViewById(Resource.Id.txt_customer_reserve);
			        txt_lote.SetFilters(new IInputFilter[]{
				        new Android.Text.InputFilterLengthFilter(100), new TextInputFilter()
			        });
			        txt_reserve.SetFilters(new IInputFilter[]{
				        new Android.Text.InputFilterLengthFilter(100), new TextInputFilter()
			        });


			        var btnGuardar =
				        dialogAgregarMaterial.FindViewById<Button>(Resource.Id.dial_act_tec_save);
			        if (!btnGuardar.HasOnClickListeners){
				        btnGuardar.Click += (a, b) => {

					        try{
						        if (dialogAgregarMaterial != null){


							        // Product is checked before quantity. Every press of Save ends
							        // in the finally below, which closes the dialog even when a
							        // toast asks for missing input.
							        if (IdObjProducto != ""){
								        if (txt_cantidad.Text != ""){

									        // Commas become points and the text is parsed with the
									        // invariant culture, so "1,5" and "1.5" both give 1.5.
									        // Text such as "-" throws, which shows the error
									        // message and closes the dialog.
									        double cantidad = Convert.ToDouble(txt_cantidad.Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
									        var observaciones = editorOrservaciones.Text;
									        var lote = "";
									        var reserve = "";

									        // Lot and reserve are read only when SyncroprivoLor is
									        // 1, the one case where their fields are shown;
									        // otherwise empty strings are saved.
									        if (oConfig.SyncroprivoLor == 1){
										        var edtLote =
											        (EditText) dialogAgregarMaterial.FindViewById(Resource.Id
												        .txt_customer_lot);
										        var edtReserva =
											        (EditText) dialogAgregarMaterial.FindViewById(Resource.Id
												        .txt_customer_reserve);
										        lote = edtLote.Text.ToString();
										        reserve = edtReserva.Text.ToString();
									        }



									        if (GuardarMaterialAccionCorrectiva(IdObjProducto, cantidad, 0,
										        observaciones, lote, reserve)){
										        // After a successful save, the first-attention date
										        // is set and the adapter is refreshed with this
										        // order's materials for the forecast product. Local
										        // changes are then persisted.
										        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);

										        oMaterialesAdapter.ActualizarListaItems(
											        oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal,
												        IdObjProductoPrevision));
										 
										        Global.GuardarCambiosLocalesGeneralDirecto(false);

										        // Units consumed for this product on this order
										        // decide whether the forecast can still change. The
										        // forecast text and materials button stay enabled
										        // only while the count is 0, so after consuming 2
										        // units both are disabled.
										        var oUnidadesMaterials = new MaterialPrevisionEntidadListadoNE().GetUnidadesConsumidas(IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));

										        var txPrevision = (TextView) oView.FindViewById(Resource.Id
											        .txt_prevision_visible);
										        txPrevision.Enabled = oUnidadesMaterials == 0 ? true : false;
										        
										        Button btnMat = (Button) oView.FindViewById(Resource.Id
											        .btn_materiales);
										        if (btnMat != null){
											        btnMat.Enabled = oUnidadesMaterials == 0 ? true : false;
										        }
									        }
								        }
								        else{
									        Toast.MakeText(oView.Context,
											        "Introduzca la cantidad de material", ToastLength.Short)
										        .Show();
								        }
							        }
							        else{
								        Toast.MakeText(oView.Context, "Seleccione un material", ToastLength.Short).Show();
							        }
						        }
					        }
					        catch (Exception e){
						        Consola.MostrarMensaje(e.Message, "", 0, true);
					        }
					        finally{
						        // This always runs, so pressing Save always releases the rotation
						        // lock and closes the dialog.
						        Global.QuitarFijacionRotacion(oActivity);
						        if (dialogAgregarMaterial != null){
							        dialogAgregarMaterial.Dismiss();
							        dialogAgregarMaterial = null;
						        }
					        }
				        };
			        }

			        var btnCancelar =
				        dialogAgregarMaterial.FindViewById<Button>(Resource.Id.dial_act_tec_cancel);
			        btnCancelar.Click += (a, b) => {
				        if (dialogAgregarMaterial != null){
					        Global.QuitarFijacionRotacion(oActivity);
					        dialogAgregarMaterial.Dismiss();
					        dialogAgregarMaterial = null;
				        }
			        };
		        }

		        // The plain product search is hidden, but it is still wired with a single handler.
		        var imgbuscar =
			        (ImageView) dialogAgregarMaterial.FindViewById(Resource.Id
				        .btn_dialog_acc_tec_search_mat);
		        if (imgbuscar != null){
			        imgbuscar.Visibility = ViewStates.Gone;

			        imgbuscar.Click -= BuscarProducto;

			        imgbuscar.Click += BuscarProducto;
		        }



		        if (oConfig.SyncroprivoLor == 1){
			        // The stock search is offered only to technicians with their own warehouse
			        // that is not a general one. It opens BuscarConStock, not
			        // BuscarConStockPrevision.
			        if (Negocio.TecnicoNE.TieneAlmacen() == true && Negocio.TecnicoNE.TieneAlmacenGeneral() == false){
				        var imgbuscarStock =
					        (ImageView) dialogAgregarMaterial.FindViewById(Resource.Id
						        .btn_dialog_acc_tec_search_stock);
				        if (imgbuscarStock != null){
					        imgbuscarStock.Visibility = ViewStates.Visible;


					        imgbuscarStock.Click -= BuscarConStock;
					        imgbuscarStock.Click += BuscarConStock;
				        }
			        }


		        }

		        // oListProductos is filled here if it is still null, before the dialog's combo is
		        // loaded.
		        if (oListProductos == null){
			        Negocio.ProductoNE oProductosNE = new Negocio.ProductoNE();
			        oListProductos = oProductosNE.GetAll();
		        }

		        CargarComboProducto(Local: Local);

		        var oProductoPorDefecto = oProductoNE.GetMaterialPorDefecto();
		        Spinner spMat = (Spinner) dialogAgregarMaterial.FindViewById(Resource.Id.sp_material);

		        // The default material is selected first and the forecast product, when set,
		        // afterwards, so the forecast product wins.
		        if (oProductoPorDefecto != null){
			        SeleccionarItemCombo<Producto>(spMat, oProductoPorDefecto.Referencia, oListProductos, "Referencia");
		        }

		        if (IdObjProductoPrevision != ""){
			        SeleccionarItemCombo<Producto>(spMat, IdObjProductoPrevision, oListProductos, "Referencia");
		        }

		        dialogAgregarMaterial.Show();

	        }
	        catch (Exception e){
		        // Errors are reported with the name of the method that threw.
		        Consola.MostrarError(e.Message, e.TargetSite.Name.ToString());
	        }

        }


        /// <summary>
        /// Starts a new forecast. The id 0 makes clickAgregarMaterial reject products that already
        /// have a forecast for this order, and the nuevo_material layout is then loaded into the
        /// content area.
        /// </summary>
        public void clickAgregarMaterialPrevision(Object sender, EventArgs ev){
	        try{
		        IdMaterialPrevisionListadoActual = 0;
		        oActivity.CargarVistaContenido(oActivity.btnCuatro,Resource.Layout.nuevo_material , true);
	        }
	        catch (Exception e){
		        Consola.MostrarError(e.Message, e.TargetSite.Name.ToString());
	        }
        }

        
	}
	
}
