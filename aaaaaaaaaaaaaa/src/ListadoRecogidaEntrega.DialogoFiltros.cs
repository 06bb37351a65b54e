/*
 * Shows the filter dialog for the list of pickups or deliveries, reacts to the dates picked in it,
 * saves and syncs pending changes when leaving, and builds the list with its click handlers.
 * FichasRecogidaEntrega.tipoTrabajo decides throughout whether pickups (value 1) or deliveries
 * (any other value) are handled. The dialog, the two date pickers and the background filter run
 * share filtroTipoFecha, filtroEstado, dFechaDesdeActual, dFechaHastaActual and titulofiltro. The
 * filter run reloads the data on a worker thread and then pushes the new list into the adapter on
 * the UI thread, so CargarList must have created the adapter before the Filtrar button is pressed.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FlatUI;
using Android.Util;
using Negocio;
using Entidades;
using Datos;

namespace aaaaaaaaaaaaaa
{
	public partial class ListadoRecogidaEntrega<T> : Activity
	{
	    /// <summary>
	    /// Set to today before the dialog is built; only its Year is read, to build the default
	    /// range shown in the date labels.
	    /// </summary>
	    private DateTime date;
	    /// <summary>
	    /// Replaced with the result of SetFiltroTorreDeControl each time a pickup filter runs;
	    /// Clear empties the previous list object first, so any other holder of that reference also
	    /// sees it empty.
	    /// </summary>
	    private System.Collections.Generic.List<DataRow> recogidasTodas = new System.Collections.Generic.List<DataRow>();
	    /// <summary>
	    /// Delivery counterpart of recogidasTodas, refreshed the same way when tipoTrabajo is not
	    /// 1.
	    /// </summary>
	    private System.Collections.Generic.List<DataRow> entregasTodas = new System.Collections.Generic.List<DataRow>();

		/// <summary>
		/// Muestra el diálogo del fitro de lista de recogidas
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void ListadoRecogidaEntrega_FilterEvent(object sender, EventArgs e)
		{
			// A new dialog is built on every tap, so its handlers below are attached to fresh
			// views each time; any failure while building is reported and the dialog is not shown.
			try
			{
				// 1. Actualizamo el dialogo de filtro con la data actual entes de mostrarlo
				dialogFiltros = new TelratorDialog(this);
                
				// Value 1 selects the pickup wording; every other value falls to the delivery
				// wording, and the same test is repeated in the progress text and the reload
				// below.
				if(FichasRecogidaEntrega.tipoTrabajo == 1)
				{
					dialogFiltros.SetTitle("Filtrar recogidas");
				}
				else
				{
					dialogFiltros.SetTitle("Filtrar entregas");
				}

				dialogFiltros.SetCancelable(true); // Cancelar al hacer click fuera

				// The layout must be set before any FindViewById call on the dialog, because those
				// lookups search the dialog's content view.
				dialogFiltros.SetContentView(Resource.Layout.FiltraListaRecEntRedesign);

				// FILTRO POR TIPO DE FECHA
				TextView lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
				FlatButton btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaDesde);
				btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

				TextView lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
				FlatButton btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaHasta);
				btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

				// The pickers pass 1 for the start date and 2 for the end date; the chosen date
				// comes back through SelectFechaEvent, whose handler treats Tipo 1 as start and
				// anything else as end.
				btnFechaDesde.Click += delegate (object s, EventArgs args)
				{
					UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, dialogFiltros);
				};

				btnFechaHasta.Click += delegate (object s1, EventArgs args1)
				{
					UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, dialogFiltros);
				};

                // Assigned again further down before it is read, so the year used for the default
                // labels is taken at that point.
                date = DateTime.Today;
				// The layout may lack this group, hence the null check; then the date buttons keep
				// their default enabled state.
				RadioGroup rgTipoFiltroFecha = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgTipoFiltroFecha);

				if (rgTipoFiltroFecha != null)
				{
					// Checking and then clearing resets the group before the right button is set
					// below. The listener maps the checked button id back to 0 or 1 before
					// storing it, so the same cases decide which date buttons are enabled.
					rgTipoFiltroFecha.Check(filtroTipoFecha);
					rgTipoFiltroFecha.ClearCheck();
					// Case 0 checks the programmed-delivery-date button and disables both date
					// buttons; case 1 checks the planning-date button and enables them; any other
					// value leaves nothing checked and the buttons untouched.
					switch (filtroTipoFecha)
					{
						case 0:
							((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbFechaEntregaProgramada)).Checked = true;
							btnFechaDesde.Enabled = false;
							btnFechaHasta.Enabled = false;
							break;
						case 1:
							((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbFechaPlanificacion)).Checked = true;
							btnFechaDesde.Enabled = true;
							btnFechaHasta.Enabled = true;
							break;
						default:
							break;
					}

					// Ocultamos el filtro de fecha del técnico
					if(oConfig.RequierePlanificacionTrabajoTecnico == 0)
						rgTipoFiltroFecha.Visibility = ViewStates.Gone;

					// Redraws the group after its checked state was changed in code.
					rgTipoFiltroFecha.RefreshDrawableState();
					// Attached after the initial Checked assignments, so setting the starting
					// selection above does not run this handler.
					rgTipoFiltroFecha.CheckedChange += delegate (object s, RadioGroup.CheckedChangeEventArgs args)
					{
						// Any id that matches neither button, such as the -1 a cleared group
						// reports, keeps the current filtroTipoFecha.
						int tipoMarcado = args.CheckedId == Resource.Id.rbFechaEntregaProgramada ? 0 : (args.CheckedId == Resource.Id.rbFechaPlanificacion ? 1 : filtroTipoFecha);
						// The buttons are re-enabled or disabled only when the type actually
						// changes; re-checking the same button does nothing.
						if(filtroTipoFecha != tipoMarcado)
						{
							filtroTipoFecha = tipoMarcado;
							switch(filtroTipoFecha)
							{
								case 0:
									btnFechaDesde.Enabled = false;
									btnFechaHasta.Enabled = false;
									break;
								case 1:
									btnFechaDesde.Enabled = true;
									btnFechaHasta.Enabled = true;
									break;
								default:
									break;
							}
						}
					}; // Fin comprobación radioButton FECHAS	
				}

				// The reset runs before the subscription on the next line, so whatever it clears
				// cannot drop this dialog's handler.
				UIHelper.ResetDateEvents();
				UIHelper.SelectFechaEvent += HandleSelectFechaFiltroRecogidas; // Al elegir la fecha se actualiza el campo de texto

                date = DateTime.Today;
                // An empty fechamin shows the whole current year, e.g. 01/01/Y and 31/12/Y for
                // year Y; only the label text is set, and dFechaDesdeActual and dFechaHastaActual
                // keep their values.
                if(fechamin == "")
				{
					lblFechaDesde.Text = "01/01/" + date.Year.ToString();
					lblFechaHasta.Text = "31/12/" + date.Year.ToString();
				}
				else
				{
					// Otherwise the labels show the range held in the shared date fields,
					// formatted with ToShortDateString2.
					lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();
					lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();
				}

				FlatButton btnCancelarEdicion = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnCerrarFiltro);
				btnCancelarEdicion.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

				// Closing releases the rotation with the same call the other exit paths use;
				// nothing selected in the dialog is undone.
				btnCancelarEdicion.Click += (s, ev) => 
              {
                  try
                  {
									    Global.QuitarFijacionRotacion(this);
                                        dialogFiltros.Dismiss();
                  }
                  catch (Exception ex)
                  {
                      Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                  }
              };

				// FILTRO POR ESTADO
				RadioGroup rgEstado = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgEstado);
				// The state filter follows the same check, clear and set pattern as the date-type
				// group above.
				if(rgEstado != null)
				{
					rgEstado.Check(filtroEstado);
					rgEstado.ClearCheck();

					// Mapping used both ways: 0 pending, 1 done, 2 in progress, 3 planned, 4 not
					// done; any other value leaves no button checked.
					switch(filtroEstado)
					{
						case 1:
							((RadioButton)rgEstado.FindViewById(Resource.Id.rbRealizadas)).Checked = true;
							break;
						case 0:
							((RadioButton)rgEstado.FindViewById(Resource.Id.rbPendientes)).Checked = true;
							break;
						case 2:
							((RadioButton)rgEstado.FindViewById(Resource.Id.rbEnProceso)).Checked = true;
							break;
						case 3:
							((RadioButton)rgEstado.FindViewById(Resource.Id.rbPlanificadas)).Checked = true;
							break;
						case 4:
							((RadioButton)rgEstado.FindViewById(Resource.Id.rbNoRealizadas)).Checked = true;
							break;
						default:
							break;
					}

					rgEstado.RefreshDrawableState();
					rgEstado.CheckedChange += delegate (object s, RadioGroup.CheckedChangeEventArgs args)
					{
						// Turns the checked id back into the 0–4 code; an unknown id keeps the
						// current filtroEstado.
						int estadoMarcado = args.CheckedId == Resource.Id.rbPendientes ? 0
							: args.CheckedId == Resource.Id.rbRealizadas ? 1
							: args.CheckedId == Resource.Id.rbEnProceso ? 2
							: args.CheckedId == Resource.Id.rbPlanificadas ? 3
							: args.CheckedId == Resource.Id.rbNoRealizadas ? 4
							: filtroEstado;
						if(filtroEstado != estadoMarcado)
						{
							filtroEstado = estadoMarcado;
						}
					};
				}

				//cargamos el botón de filtro con los centros disponibles y el area para poder
				//seleccionarlas aunque no tenga nada en el listado
				if(oListClientes.Count > 0)
				{

                  CargarComboCentro(oListClientes[0].IdObjeto, dialogFiltros);
					if(oListCentros.Count > 0)            
                 
						UIHelper.CargarComboArea(oListRecogidasEntregas, new int[] { oListCentros[0].IdObjeto }, oListCentros, ref oListAreaFiltros, dialogFiltros);

                 
				}
				// The client combo is filled whether or not any clients are loaded.
				CargarComboCliente(dialogFiltros);

				// The three lists below become restriction strings for the search buttons.
				// Example: clients 5 and 9 give "  IdObjeto in ('5','9')", centers 3 and 7 give "
				// IdObjeto in (3,7)"; client ids are quoted, center and area ids are not.
				string aux_a = "";
				string aux_c = "";
				string aux_cl = "";

				foreach(Entidades.Cliente cliente in oListClientes)
				{
					if(aux_cl == "")
						aux_cl = "'" + cliente.IdObjeto.ToString() + "'";
					else
						aux_cl = aux_cl + ",'" + cliente.IdObjeto.ToString() + "'";
				}
				foreach(Centro centro in oListCentros)
				{
					if(aux_c == "")
                       aux_c = centro.IdObjeto.ToString();
					else
						aux_c = aux_c + "," + centro.IdObjeto.ToString();
				}

				foreach(Area area in oListAreas)
				{
					if(aux_a == "")
						aux_a = area.IdObjeto.ToString();
					else
						aux_a = aux_a + "," + area.IdObjeto.ToString();
				}

				// An empty list leaves its string empty, so no clause is produced rather than an
				// "in ()" with nothing inside.
				if(aux_a != "")
					aux_a = "  IdObjeto in (" + aux_a + ")";

				if(aux_c != "")
					aux_c = "  IdObjeto in (" + aux_c + ")";

				if(aux_cl != "")
					aux_cl = "  IdObjeto in (" + aux_cl + ")";

				ImageView btnBuscarSpinnerCliente = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarSpinnerCliente);
				ImageView btnBuscarSpinnerCentro2 = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarSpinnerCentro2);
				ImageView btnBuscarSpinnerArea2 = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarSpinnerArea2);

                // Buscadores
                Spinner sp_centro2 = (Spinner)dialogFiltros.FindViewById(Resource.Id.sp_centro2);
				// The spinner carries its restriction string and the search button carries the
				// spinner, which is how the shared UIHelper search handler knows which spinner to
				// fill and which ids to allow.
				sp_centro2.Tag = aux_c;
				btnBuscarSpinnerCentro2.Tag = sp_centro2;
				// Removing before adding keeps a single subscription if the same view already had
				// this handler.
				btnBuscarSpinnerCentro2.Click -= UIHelper.BuscarCentro;
				btnBuscarSpinnerCentro2.Click += UIHelper.BuscarCentro;

				Spinner spnCliente = (Spinner)dialogFiltros.FindViewById(Resource.Id.spnCliente);
				spnCliente.Tag = aux_cl;
				btnBuscarSpinnerCliente.Tag = spnCliente;
				btnBuscarSpinnerCliente.Click -= UIHelper.BuscarCliente;
				btnBuscarSpinnerCliente.Click += UIHelper.BuscarCliente;

				Spinner sp_area2 = (Spinner)dialogFiltros.FindViewById(Resource.Id.sp_area2);
				sp_area2.Tag = aux_a;
				btnBuscarSpinnerArea2.Tag = sp_area2;
				btnBuscarSpinnerArea2.Click -= UIHelper.BuscarArea;
				btnBuscarSpinnerArea2.Click += UIHelper.BuscarArea;

				// After the reset, each update handler is removed and added again so it is
				// subscribed exactly once.
				UIHelper.ResetFilterEvents();
				UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
				UIHelper.BuscarClienteUpdateEvent += ManejadorBuscarClienteUpdate; // Al usar el buscador de Clientes para el filtro, al seleccionar un cliente se actualiza

				UIHelper.BuscarCentroUpdateEvent -= ManejadorBuscarCentroUpdate;
				UIHelper.BuscarCentroUpdateEvent += ManejadorBuscarCentroUpdate; // Al usar el buscador de Centros para el filtro, al seleccionar un centro se actualiza

								FlatButton btnFiltrarListado = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFiltroRecEnt);
								btnFiltrarListado.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

				// Pressing Filtrar shows a progress bar on the UI thread, then does the reload on
				// a separate thread.
				btnFiltrarListado.Click += (s, ev) =>
				{
					try
					  {

                          if(FichasRecogidaEntrega.tipoTrabajo == 1)
                          {
                              UIHelper.CrearProgressBar("Filtro", "Actualizando listado de recogidas, por favor espere", 0, false, false, "Ocultar", false);
                          }
                          else
                          {
                              UIHelper.CrearProgressBar("Filtro", "Actualizando listado de entregas, por favor espere", 0, false, false, "Ocultar", false);
                          }
                        var no_hay_datos = false;
						// The reload runs off the UI thread; every adapter, action bar and
						// progress bar update inside it is sent back through RunOnUiThread.
						new System.Threading.Thread(delegate ()
						{
							try{

								if(FichasRecogidaEntrega.tipoTrabajo == 1)
                        		{
                        			// Reloads all records for the current technician, then filters
                        			// them by centros, the current date range and estadoAux; the
                        			// result replaces oListRecogidasEntregas from this worker
                        			// thread.
                        			recogidasTodas.Clear();
									recogidasTodas = oRecogidaNE.SetFiltroTorreDeControl(DataProvider.IdObjTecnico);
                             		oListRecogidasEntregas = FiltrarListaRecogidasEntregas(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux);
								}
                              else
                              {
                                  entregasTodas.Clear();
                                  entregasTodas = oEntregaNE.SetFiltroTorreDeControl(DataProvider.IdObjTecnico);
                                  oListRecogidasEntregas = FiltrarListaRecogidasEntregas(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux);
                              }

                              // With no results a message is shown, and the adapter still gets the
                              // empty list so the old rows disappear.
                              if (oListRecogidasEntregas.Count == 0)
                              {
                                  if(FichasRecogidaEntrega.tipoTrabajo == 1)
                                  {
                                      Consola.MostrarMensaje("No se encontraron recogidas para los criterios especificados", GetString(Resource.String.app_name));
                                  }
                                  else
                                  {
                                      Consola.MostrarMensaje("No se encontraron entregas para los criterios especificados", GetString(Resource.String.app_name));
                                  }

                                  RunOnUiThread(new Action(() =>
                                   {
                                       adapter.ListaRecogidaEntrega = oListRecogidasEntregas;
                                       adapter.ActualizarLista();
                                   }));
								  
                              }
                              else
                              {
                                  RunOnUiThread(new Action(() =>
                                  {
                                      adapter.ListaRecogidaEntrega = oListRecogidasEntregas;
                                      adapter.ActualizarLista();
                              }));
                              }
                              

                              // The title shows the range used, e.g. start D1 and end D2 give "[
                              // D1 - D2 ]" with both dates in ToShortDateString2 format.
                              titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
								RunOnUiThread(() => {
                                  configureActionBar();
                                  UIHelper.FinalizarProgressBar();
                              });
							   
							}catch (Exception ex)
							{
								// Errors from loading or filtering are reported here; the finally
								// block still closes the progress bar.
								Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
							}
							finally
                         {
                              // Runs whether or not loading failed; on success
                              // FinalizarProgressBar is also queued on the UI thread above.
                              UIHelper.FinalizarProgressBar();
                             Global.QuitarFijacionRotacion(this); 
                         }

						}).Start();

						

					  }
					  catch (Exception ex)
					  {
					      // Only covers creating and starting the thread; exceptions raised inside
					      // the thread are caught by its own handler.
					      Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
					  }
				};
				
				dialogFiltros.Show(); // Mostrar diálogo del filtro
			}
			catch (Exception ex)
			{
				Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
			}
		} // Fin evento pulsar icono de filtro

		/// <summary>
		/// Manejadors the select fecha.
		/// </summary>
		/// <param name="Sender">Sender.</param>
		/// <param name="e1">E1.</param>
		void HandleSelectFechaFiltroRecogidas(object Sender, SelectFechaEventArgs e1)
		{
			// Handles a date picked in the filter dialog and applies it at once to the shared
			// range and the action bar title.
			try
			{
				// Tipo 1 comes from the start-date picker; any other value, including 2 from the
				// end-date picker, sets the end date.
				if (e1.Tipo == 1)
				{
					dFechaDesdeActual = e1.Fecha;

				}
				else
				{
					dFechaHastaActual = e1.Fecha;
				}

				// Shows the filter dialog again after the picker closes; it is null until the
				// filter has been opened at least once.
				if (dialogFiltros != null)
				{
					dialogFiltros.Show();
				}

				// The title reflects the new range right away, even before Filtrar is pressed.
				titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
				configureActionBar();
			}
			catch (Exception ex)
			{ }
		}//fin metodo

		/// <summary>
		/// Al pulsar el botón 'Atrás' envía los cambios pendientes al servidor y cierra la actividad
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		async void ListadoRecogidaEntrega_OnBack(object sender, EventArgs e)
		{
			try
			{
                // HasChanges is true when the DataSet holds rows added, modified or deleted since
                // its last AcceptChanges; without changes the activity closes at once.
                if(GestorArchivos.ArchivoDat.Ds.HasChanges())
                {
                    // The progress bar and rotation lock appear only when the client is connected
                    // and syncing on exit is enabled.
                    if(!Sincronizacion.SyncroServiceCliente.Desconectado && DataProvider.SincronizarAlSalirRevision) {
                        Global.FijarRotacion(this);
                        UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan enviando los cambios al servidor...", 0, false, false, "Ocultar", false);
                    }
                    
                    // When syncing on exit is enabled the save is attempted even while
                    // disconnected, just without the progress bar.
                    if (DataProvider.SincronizarAlSalirRevision)
                    {
						string mensaje_guardar = "";

						// Waits for the task this call returns before starting the save;
						// FinalizarTareaSincronizacion in the continuation ends it.
						await Global.EsperarTareaSincronizacion();
						// The save runs on a worker thread; GuardarGeneral returns success and
						// fills progress, message and errors through its ref arguments.
						await Task.Factory.StartNew(delegate ()
						{
							try
							{
								string errores = "", sMensaje = ""; double porc = 0; bool bGuardado = DataProvider.GuardarGeneral(ref porc, ref mensaje_guardar, ref errores);

								// On failure the errors are appended to the message; on success
								// TrabajosDescargados is reset and UpdateGeneral runs with the
								// same ref variables.
								if (!bGuardado)
								{
									mensaje_guardar += errores;
								}
								else
								{
									DataProvider.TrabajosDescargados = false;

									DataProvider.UpdateGeneral(false, ref porc, ref sMensaje, ref errores);
								}
							}
							catch (Exception ex)
							{
								// A failure shows the progress bar again; the continuation below
								// still runs and closes it.
								UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan enviando los cambios al servidor...", 0, false, false, "Ocultar", false);
							}
						}).ContinueWith(task =>
						{
							// ContinueWith runs whether the task finished or failed; the UI steps
							// go back to the UI thread and Finish closes the activity last.
							RunOnUiThread(new Action(() =>
							{
								UIHelper.FinalizarProgressBar();

								Global.FinalizarTareaSincronizacion();
								Global.QuitarFijacionRotacion(this);

								Finish();
							}));
						});
					}
					else
					{				
						// With syncing on exit disabled, the activity closes and the pending
						// changes stay in the local DataSet.
						Finish();
					}
                    
                }
                else
                {
                    Finish();
                }
			}
			catch (Exception ex)
			{
            }
		} // Fin evento OnBack

		/// <summary>
		/// Cargars the list.
		/// </summary>
		void CargarList()
		{
			// The adapter is created before the UI-thread block so it exists as soon as CargarList
			// returns; the filter run later swaps its ListaRecogidaEntrega.
			adapter = new RecogidaEntregaListViewAdapter(this, this, oListRecogidasEntregas);

			// Activity.RunOnUiThread runs the action immediately when already on the UI thread,
			// and queues it otherwise.
			RunOnUiThread(new Action(() =>
			{
				try
				{
					// Fills the filter lists from the records currently loaded, before the list
					// view gets its adapter.
					CargarListasFiltrosAsync(oListRecogidasEntregas);

					lstRecogidasEntregas = (ListView)FindViewById(Resource.Id.lstRecogidasEntregas);
					lstRecogidasEntregas.Adapter = adapter;

					// A long press reads the record id from the item's btnSeguimiento Tag; a
					// missing button or an id of 0 does nothing.
					lstRecogidasEntregas.ItemLongClick += (sender, e) => // Al pulsar sobre una recogida de la lista
					{
						try
						{
							ImageView btnSeguimiento = (ImageView)e.View.FindViewById(Resource.Id.btnSeguimiento);

							if (btnSeguimiento != null)
							{
								// The Tag must hold a boxed int, or the cast throws and the empty
								// catch below drops the long press.
								int IdObjeto = (int)btnSeguimiento.Tag;
								if (IdObjeto != 0)
								{
									// Gestión del seguimiento
									// En el configurador se dispondran de dos (2) opciones para gestionar el seguimiento:
									// 1.- Preguntar al pulsar (en cada ocasión)
									// 2.- Disparar directamente (se pone a "1" el parámetro para "Seguimiento Automático")
									if (Global.PreguntarSeguimiento()) // Pregunatmos para el seguimiento
									{
										// Both buttons store preguntar_seguimiento as 0, so the
										// question is asked only once; they differ only in storing
										// seguimiento_automatico as 1 or 0, and both then open the
										// record.
										Android.App.Dialog dialogConfirmacion;
										dialogConfirmacion = new TelratorDialog(this);
										dialogConfirmacion.SetTitle("Seguimiento de Actividad");
										dialogConfirmacion.SetCancelable(true); // Cancelar al hacer click fuera
										dialogConfirmacion.SetContentView(Resource.Layout.alert_dialog);
										TextView lblMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblMensaje);
										lblMensaje.Text = "¿Quiere activar el seguimiento de actividad automático?";

										Button btnAlertAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptarAlert);
										Button btnAlertCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelarAlert);

										btnAlertAceptar.Click += (a, b) =>
										{
											try
											{
												dialogConfirmacion.Dismiss();
												GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
												DataProvider.PreguntarSeguimiento = false;

												GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1); // Activamos el seguimiento automático
												DataProvider.SeguimientoAutomatico = true;

												// The record is looked up again by id, from the
												// pickup or the delivery source depending on
												// tipoTrabajo.
												if (FichasRecogidaEntrega.tipoTrabajo == 1)
												{
													EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this, false);// Entramos en la recogida
												}
												else
												{
													EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);  // Entramos en la entrega
												}
											}
											catch (Exception ex)
											{
												Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
											}
										};

										btnAlertCancelar.Click += (a, b) =>
										{
											try
											{
												dialogConfirmacion.Dismiss();
												GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
												DataProvider.PreguntarSeguimiento = false;

												GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0); // No activamos el seguimiento automático
												DataProvider.SeguimientoAutomatico = false;

												if (FichasRecogidaEntrega.tipoTrabajo == 1)
												{
													EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this, false);// Entramos en la recogida
												}
												else
												{
													EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);  // Entramos en la entrega
												}
											}
											catch (Exception ex)
											{
												Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
											}
										};
										// Cancelling by tapping outside closes the dialog without
										// saving any setting and without opening the record.
										dialogConfirmacion.Show();
									}
									else
									{
										// With no question pending, the long-pressed record opens
										// directly.
										try
										{
											if (FichasRecogidaEntrega.tipoTrabajo == 1)
											{

												EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this, false);// Entramos en la recogida
											}
											else
											{
												EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);  // Entramos en la entrega
											}
										}
										catch (Exception ex)
										{
											Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
										}

									}//FIN PREGUNTAR SEGUIM
								} // Fin comprobación objeto recogida o entrega asociado
							} // Fin comprobación botón
						}
						catch (Exception)
						{
						}
					}; // fin lstRecogidasEntregas.ItemLongClick
					// A tap delivers the record object with the event, so no lookup by id is
					// needed; it is cast to Recogida.
					adapter.RecogidaClickEvent += (object sender, RecogidaEntregaListViewAdapter.RecogidaClickEventArgs e) => // Al pulsar sobre una recogida de la lista
					{
						if (Global.PreguntarSeguimiento()) // Pregunatmos para el seguimiento
						{
							Android.App.Dialog dialogConfirmacion;
							dialogConfirmacion = new TelratorDialog(this);
							dialogConfirmacion.SetTitle("Seguimiento de Actividad");
							dialogConfirmacion.SetCancelable(true); // Cancelar al hacer click fuera
							dialogConfirmacion.SetContentView(Resource.Layout.alert_dialog);
							TextView lblMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblMensaje);
							lblMensaje.Text = "¿Quiere activar el seguimiento de actividad automático?";

							Button btnAlertAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptarAlert);
							Button btnAlertCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelarAlert);

							btnAlertAceptar.Click += (a, b) =>
							{
								try
								{
									dialogConfirmacion.Dismiss();
									GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
									DataProvider.PreguntarSeguimiento = false;

									GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1); // Activamos el seguimiento automático
									DataProvider.SeguimientoAutomatico = true;

									EntrarRecogida((Recogida)e.Objeto, this, false);
								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
								}
							};

							btnAlertCancelar.Click += (a, b) =>
							{
								try
								{
									dialogConfirmacion.Dismiss();
									GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
									DataProvider.PreguntarSeguimiento = false;

									GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0); // No activamos el seguimiento automático
									DataProvider.SeguimientoAutomatico = false;

									EntrarRecogida((Recogida)e.Objeto, this, false);

								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
								}
								// The dialog is dismissed at the start of the handler too, so it
								// is already closed when this line runs.
								dialogConfirmacion.Dismiss();
							};

							dialogConfirmacion.Show();
						}
						else
						{
							try
							{
								EntrarRecogida((Recogida)e.Objeto, this, false);
							}
							catch (Exception ex)
							{
								Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
							}
						}
					}; // fin Se ha creado un elemento en el evento Click

					// Delivery counterpart of the tap handler above: same question flow, with the
					// object cast to Entrega and opened with EntrarEntrega.
					adapter.EntregaClickEvent += (object sender, RecogidaEntregaListViewAdapter.EntregaClickEventArgs e) => // Al pulsar sobre una recogida de la lista
					{
						if (Global.PreguntarSeguimiento()) // Pregunatmos para el seguimiento
						{
							Android.App.Dialog dialogConfirmacion;
							dialogConfirmacion = new TelratorDialog(this);
							dialogConfirmacion.SetTitle("Seguimiento de Actividad");
							dialogConfirmacion.SetCancelable(true); // Cancelar al hacer click fuera
							dialogConfirmacion.SetContentView(Resource.Layout.alert_dialog);
							TextView lblMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblMensaje);
							lblMensaje.Text = "¿Quiere activar el seguimiento de actividad automático?";

							Button btnAlertAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptarAlert);
							Button btnAlertCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelarAlert);

							btnAlertAceptar.Click += (a, b) =>
							{
								try
								{
									dialogConfirmacion.Dismiss();
									GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
									DataProvider.PreguntarSeguimiento = false;

									GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1); // Activamos el seguimiento automático
									DataProvider.SeguimientoAutomatico = true;

									EntrarEntrega((Entrega)e.Objeto, this);
								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
								}
							};

							btnAlertCancelar.Click += (a, b) =>
							{
								try
								{
									dialogConfirmacion.Dismiss();
									GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0); // No volvemos a preguntar
									DataProvider.PreguntarSeguimiento = false;

									GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0); // No activamos el seguimiento automático
									DataProvider.SeguimientoAutomatico = false;

									EntrarEntrega((Entrega)e.Objeto, this);

								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
								}
								dialogConfirmacion.Dismiss();
							};

							dialogConfirmacion.Show();
						}
						else
						{
							try
							{
								EntrarEntrega((Entrega)e.Objeto, this);
							}
							catch (Exception ex)
							{
								Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
							}
						}
					}; // fin Se ha creado un elemento en el evento Click

					// Tells the list view to redraw from the adapter's current data.
					adapter.NotifyDataSetChanged();
				}
				catch (Exception ex)
				{
					Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
				}
				finally
				{
					// Runs whether or not the setup failed, closing the progress bar and releasing
					// the rotation for the load that called CargarList.
					UIHelper.FinalizarProgressBar();
					
                    Global.QuitarFijacionRotacion(this);
                }


			}));

			
		}// FIN Load
	}

}
