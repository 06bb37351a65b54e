/*
 * Builds the list screen for recogidas or entregas when the activity is created. It wires the
 * toolbar icons (add, filter, refresh, send and exit), loads the rows for the current mode,
 * narrows them, and works out the date range shown in the action bar. It then fills the ListView
 * adapter on a worker thread. The static FichasRecogidaEntrega.tipoTrabajo picks the mode: 1 uses
 * oRecogidaNE and the recogida texts, and any other value uses oEntregaNE. The filter dialog
 * writes its choices into shared fields (filtroTipoFecha, filtroEstado, dFechaDesdeActual,
 * dFechaHastaActual), and FiltrarListaRecogidasEntregas reads them when Filtrar is pressed. A
 * saved bundle reapplies the stored dates, centres and state before the list is first shown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Runtime;

using Negocio;
using System.Threading.Tasks;
using FlatUI;
using Sincronizacion;
using Entidades;
using System.Threading;
using AndroidX.Core.App;
using BaseNegocio;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoRecogidaEntrega<T> : Activity
	{
        /// <summary>
        /// Configuration read once in OnCreate. Its RequierePlanificacionTrabajoTecnico flag
        /// decides where the date range comes from: 0 uses the rows' FechaPrevista, any other value
        /// uses the technician planning table. A value of 0 also hides the date-type radio group in
        /// the filter dialog.
        /// </summary>
        private ConfigApp oConfig;
        /// <summary>
        /// Rows backing the list. It is replaced, not appended to, when loaded, then narrowed by
        /// the edit-permission check and reordered by planning date before being given to the
        /// adapter. It starts as an empty list, so the Count checks in OnCreate never meet null.
        /// </summary>
        private List<DataRow> oListRecogidasEntregas = new List<DataRow>();
        /// <summary>
        /// Start of the range given to FiltrarListaRecogidasEntregas. It can be set from the rows,
        /// the planning table, the saved bundle or the date picker callback.
        /// </summary>
        private DateTime dFechaDesdeActual;
        /// <summary>
        /// End of the same range. In the planning branch it is moved to 23:59:59 of its day when it
        /// falls at midnight.
        /// </summary>
        private DateTime dFechaHastaActual;
        /// <summary>
        /// Text form of the range start, shown in the title after a restore. It stays empty until a
        /// range is worked out or read from the bundle.
        /// </summary>
        private string dFechaDesdeAux = "";
        private string dFechaHastaAux = "";
        /// <summary>
        /// Filter dialog, built anew on every tap of the filter icon. It is kept in a field so the
        /// date picker callback can show it again after a date is chosen.
        /// </summary>
        private TelratorDialog dialogFiltros;
		/// <summary>
		/// Runs almost entirely on the UI thread. Only the adapter construction and the filter and
		/// save work move to worker threads, and each returns through RunOnUiThread. The method is
		/// async void because the general catch awaits Global.RecargarRepositorioGeneral.
		/// </summary>
		protected override async void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				// The layout must be set before the FindViewById calls below; without it they find
				// no views.
				SetContentView(Resource.Layout.listado_recogidasdesktop);

				// Create your application here
				Consola.SetContext(this);

				#region Captura de cierres forzados
				Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
				{
				};
				#endregion


				// UIHelper is given this activity and oMenuConfig before any of its pickers,
				// combos or progress bars are used in the handlers below.
				UIHelper.Init(this, oMenuConfig);
				UIHelper.StartMonitorConnection();

				oConfig = oConfigNE.Get();
				// Clears the revision data set and id held by GestorArchivos, so the list screen
				// starts with no revision loaded.
				GestorArchivos.ArchivoDatRevision.Ds = null;
				GestorArchivos.IDArchivoRevision = "";

				var strColumn = Intent.GetStringArrayListExtra("Columnas");
				var titulo = FindViewById<TextView>(Resource.Id.lblTituloListadoRecogidas);
				if (titulo != null)
				{
					// Mode 1 shows the recogidas title. Any other mode value shows the entregas
					// title.
					if (FichasRecogidaEntrega.tipoTrabajo == 1)
					{
						titulo.Text = "Listado de Recogidas";
					}
					else
					{
						titulo.Text = "Listado de Entregas";
					}

				}

				var imgAñadirIcono = FindViewById<ImageView>(Resource.Id.imgAñadirIcono);
				// The two checks are independent: either entrega mode (2) or a technician who may
				// not create work hides the add icon.
				if (FichasRecogidaEntrega.tipoTrabajo == 2)
				{
					imgAñadirIcono.Visibility = ViewStates.Gone;
				}
				if (!TecnicoNE.PuedeCrearTrabajo())
				{
					imgAñadirIcono.Visibility = ViewStates.Gone;
				}
				imgAñadirIcono.Touch += Global.TouchIcon;
				// Passing null to EntrarRecogida or EntrarEntrega asks for a new record rather
				// than an existing one.
				imgAñadirIcono.Click += (sender, e) =>
				{
					try
					{
						// A new recogida also needs SePermiteEdicionEquipos; without it only a
						// message is shown. In entrega mode the screen opens directly.
						if (FichasRecogidaEntrega.tipoTrabajo == 1)
						{
							if (TecnicoNE.SePermiteEdicionEquipos())
							{
								EntrarRecogida(null, this);
							}
							else
							{
								Consola.MostrarMensaje("No se encuentra activado el acceso a esta función para el usuario actual", "Telrator", 0, true);
							}
						}
						else
						{
							EntrarEntrega(null, this);
						}
					}
					catch (Exception ex)
					{

					}
				};

				var imgFiltrarIcono = FindViewById<ImageView>(Resource.Id.imgFiltrarIcono);
				imgFiltrarIcono.Touch += Global.TouchIcon;

				imgFiltrarIcono.Click += (sender, e) =>
				{
					try
					{

						// A new dialog is built on each tap, so the views, handlers and combos
						// below are set up again every time.
						dialogFiltros = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
						if (FichasRecogidaEntrega.tipoTrabajo == 1)
						{
							dialogFiltros.SetTitle("Filtrar recogidas");
						}
						else
						{
							dialogFiltros.SetTitle("Filtrar entregas");
						}
						dialogFiltros.SetCancelable(true);
						dialogFiltros.SetContentView(Resource.Layout.dialog_filtrorecogidasdesktop);

						var lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesdeEntrega);
						var btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaDesde);
						btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
						var lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHastaEntrega);
						var btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaHasta);
						btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

						btnFechaDesde.Click += (a, b) =>
						{
							// tipoFecha records which end of the range is being picked. The same 1
							// or 2 is passed to SeleccionarFecha and comes back as e1.Tipo in
							// SelectFechaEvent.
							tipoFecha = 1;
							UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, this.dialogFiltros);

						};
						btnFechaHasta.Click += (a, b) =>
						{
							tipoFecha = 2;
							UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, this.dialogFiltros);

						};
						date = DateTime.Today;

						RadioGroup rgTipoFiltroFecha = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgTipoFiltroFecha);
						if (rgTipoFiltroFecha != null)
						{

							// filtroTipoFecha is stored as a child index, taken from IndexOfChild
							// in the change handler, not as a view id. The switch maps index 0 to
							// rbCreada with the date buttons disabled, and index 1 to
							// rbCorresponde with them enabled.
							rgTipoFiltroFecha.Check(filtroTipoFecha);
							// quitamos el seleccionado
							rgTipoFiltroFecha.ClearCheck();
							int idx = filtroTipoFecha;

							switch (idx)
							{
								case 0:
									RadioButton opTodosTF = (RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbCreada);
									opTodosTF.Checked = true;
									btnFechaDesde.Enabled = false;
									btnFechaHasta.Enabled = false;
									break;
								case 1:
									RadioButton opPorDefectoTF = (RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbCorresponde);
									opPorDefectoTF.Checked = true;
									btnFechaDesde.Enabled = true;
									btnFechaHasta.Enabled = true;

									break;

							}
							// When planning is not required, the date-type choice is hidden, but
							// its stored value is still restored above.
							if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
							{
								rgTipoFiltroFecha.Visibility = ViewStates.Gone;
							}
							// lo forzamos a que lo repinte
							rgTipoFiltroFecha.RefreshDrawableState();
							// The listener is attached after the saved choice is restored, so
							// those checks made from code do not run it.
							rgTipoFiltroFecha.CheckedChange += (s, p) =>
							{
								try
								{
									int checkedId = p.CheckedId;
									View radioButton = rgTipoFiltroFecha.FindViewById(checkedId);
									filtroTipoFecha = rgTipoFiltroFecha.IndexOfChild(radioButton);


									// Example: choosing the second radio button gives index 1 and
									// enables both date buttons. Any other index disables them.
									btnFechaDesde.Enabled = (filtroTipoFecha == 1) ? true : false;
									btnFechaHasta.Enabled = (filtroTipoFecha == 1) ? true : false;
								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
								}
							};
						}

						// The date events are reset before subscribing, because this handler is
						// added again each time the dialog opens.
						UIHelper.ResetDateEvents();
						UIHelper.SelectFechaEvent += (sender2, e1) =>
						{
							try
							{
								// Tipo 1 moves the start of the range and any other value moves
								// the end. The dialog is then shown again and the action bar title
								// is rebuilt as "[ desde - hasta ]".
								if (e1.Tipo == 1)
								{
									dFechaDesdeActual = e1.Fecha;
								}
								else
								{
									dFechaHastaActual = e1.Fecha;
								}
								if (dialogFiltros != null)
								{
									dialogFiltros.Show();
								}
								titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
								configureActionBar();
							}
							catch (Exception ex)
							{

							}
						};

						date = DateTime.Today;
						// An empty fechamin means no range was worked out at load (no rows, or no
						// planning table), so the labels show 1 January to 31 December of the
						// current year. Only the label texts change here; dFechaDesdeActual and
						// dFechaHastaActual keep their values.
						if (fechamin == "")
						{
							lblFechaDesde.Text = "01/01/" + this.date.Year;
							lblFechaHasta.Text = "31/12/" + this.date.Year;
						}
						else
						{

							lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();
							lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();
						}

						FlatButton btnCancelar = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnCancelarCalendario);
						btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
						btnCancelar.Click += (s, ev) =>
						{
							try
							{
								// Cancel releases the rotation lock before dismissing, and no
								// filter is applied.
								Global.QuitarFijacionRotacion(this);
								dialogFiltros.Dismiss();
							}
							catch (Exception ex)
							{
								Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
							}
						};

						RadioGroup rgEstado = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgEstado);
						if (rgEstado != null)
						{

							// filtroEstado is also a child index. Indexes 0 to 4 select the five
							// state radio buttons in layout order; any other value leaves none
							// checked after ClearCheck.
							rgEstado.Check(filtroEstado);
							// quitamos el seleccionado
							rgEstado.ClearCheck();
							int idx = filtroEstado;

							switch (idx)
							{
								case 0:
									RadioButton op1 = (RadioButton)rgEstado.FindViewById(Resource.Id.rbTecnicoTrajoRecogida);
									op1.Checked = true;
									break;
								case 1:
									RadioButton op2 = (RadioButton)rgEstado.FindViewById(Resource.Id.rbClienteDejaRecogida);
									op2.Checked = true;
									break;
								case 2:
									RadioButton op3 = (RadioButton)rgEstado.FindViewById(Resource.Id.rbNoCorrespondeRecogida);
									op3.Checked = true;
									break;
								case 3:
									RadioButton op4 = (RadioButton)rgEstado.FindViewById(Resource.Id.rbTecnicoOtrosTrabajos);
									op4.Checked = true;
									break;
								case 4:
									RadioButton op5 = (RadioButton)rgEstado.FindViewById(Resource.Id.rbClienteAvisadoRecogida);
									op5.Checked = true;
									break;
							}
							// lo forzamos a que lo repinte
							rgEstado.RefreshDrawableState();
							rgEstado.CheckedChange += (s, p) =>
							{
								try
								{
									int checkedId = p.CheckedId;
									View radioButton = rgEstado.FindViewById(checkedId);
									// The stored index is what the Filtrar handler tests: 4 and 5
									// get a special check, and any other value just closes the
									// progress bar.
									filtroEstado = rgEstado.IndexOfChild(radioButton);

								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
								}
							};

						}

						// Centres are loaded only when clients exist, and areas only when centres
						// exist, each for the first entry of its list.
						if (oListClientes.Count > 0)
						{
							CargarComboCentro(oListClientes[0].IdObjeto, this.dialogFiltros);

							if (oListCentros.Count > 0)
							{
								var act = new int[] { oListCentros[0].IdObjeto };
								// oListAreaFiltros is passed by ref, so CargarComboArea can
								// replace the list this class holds.
								UIHelper.CargarComboArea(oListRecogidasEntregas, act, oListCentros, ref oListAreaFiltros, this.dialogFiltros);
							}
						}

						CargarComboCliente(this.dialogFiltros);


						// These three strings become SQL-style IN clauses stored on the spinners.
						// A list that stays empty leaves "" and so adds no clause.
						var wherecentro = "";
						var wherearea = "";
						var wherecliente = "";

						foreach (var item in oListClientes)
						{

							if (wherecliente == "")
							{
								// Client ids are quoted and centre and area ids are not. Example:
								// clients 3 and 8 give "  IdObjeto in ('3','8')", and centres 4
								// and 9 give "  IdObjeto in (4,9)".
								wherecliente = "'" + item.IdObjeto + "'";
							}
							else
							{

								wherecliente = wherecliente + ",'" + item.IdObjeto + "'";
							}

						}



						foreach (var item in oListCentros)
						{

							if (wherecentro == "")
							{
								wherecentro = "" + item.IdObjeto + "";
							}
							else
							{

								wherecentro = wherecentro + "," + item.IdObjeto;
							}

						}

						foreach (var item in oListAreas)
						{
							if (wherearea == "")
							{
								wherearea = "" + item.IdObjeto + "";
							}
							else
							{
								wherearea = wherearea + "," + item.IdObjeto;
							}
						}

						if (wherearea != "")
						{
							wherearea = "  IdObjeto in (" + wherearea + ")";
						}

						if (wherecentro != "")
						{
							wherecentro = "  IdObjeto in (" + wherecentro + ")";
						}

						if (wherecliente != "")
						{
							wherecliente = "  IdObjeto in (" + wherecliente + ")";
						}


						var btnbuscarcliente = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarCliente);
						var btnbuscarcentro = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarCentro);
						var btnbuscararea = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarArea);
						var spinnerfiltrocentro = (Spinner)dialogFiltros.FindViewById(Resource.Id.cmbCentros);
						// The clause goes in the spinner's Tag and the spinner goes in the search
						// button's Tag, so UIHelper.BuscarCentro can reach both from its sender.
						// Removing the handler before adding it keeps at most one subscription per
						// button.
						spinnerfiltrocentro.Tag = "" + wherecentro;
						btnbuscarcentro.Tag = spinnerfiltrocentro;
						btnbuscarcentro.Click -= UIHelper.BuscarCentro;
						btnbuscarcentro.Click += UIHelper.BuscarCentro;

						var spinnerfiltrocliente = (Spinner)dialogFiltros.FindViewById(Resource.Id.cmbClientes);
						spinnerfiltrocliente.Tag = "" + wherecliente;
						btnbuscarcliente.Tag = spinnerfiltrocliente;
						btnbuscarcliente.Click -= UIHelper.BuscarCliente;
						btnbuscarcliente.Click += UIHelper.BuscarCliente;

						var spinnerfiltroarea = (Spinner)dialogFiltros.FindViewById(Resource.Id.cmbArea);
						spinnerfiltroarea.Tag = "" + wherearea;
						btnbuscararea.Tag = spinnerfiltroarea;
						btnbuscararea.Click -= UIHelper.BuscarArea;
						btnbuscararea.Click += UIHelper.BuscarArea;

						// Filter events are reset, then this activity's client and centre update
						// handlers are removed and added again, so only one copy of each stays
						// subscribed.
						UIHelper.ResetFilterEvents();

						UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
						UIHelper.BuscarClienteUpdateEvent += ManejadorBuscarClienteUpdate;
						UIHelper.BuscarCentroUpdateEvent -= ManejadorBuscarCentroUpdate;
						UIHelper.BuscarCentroUpdateEvent += ManejadorBuscarCentroUpdate;

						FlatButton btnFiltrar = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFiltrar);
						btnFiltrar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
						// Filtrar shows a progress bar and moves the work to a new thread: it
						// applies FiltrarListaRecogidasEntregas with the current centres, range
						// and state, then runs the state-specific check.
						btnFiltrar.Click += (a, b) =>
						{
							try
							{
								if (FichasRecogidaEntrega.tipoTrabajo == 1)
								{
									UIHelper.CrearProgressBar("Filtro", "Actualizando listado de recogidas, por favor espere", 0,
										false, false, "Ocultar");
								}
								else
								{
									UIHelper.CrearProgressBar("Filtro", "Actualizando listado de entregas, por favor espere", 0,
										false, false, "Ocultar");
								}
								bool no_hay_datos = false;
								new Thread(() =>
								{
									FiltrarListaRecogidasEntregas(centros, dFechaDesdeActual, dFechaHastaActual, filtroEstado);
									// In recogida mode, state 4 checks recogidas and state 5
									// checks entregas; entrega mode swaps the two. An empty list
									// ends the progress bar and shows a message on the UI thread.
									// A non-empty list offers a sync button.
									if (FichasRecogidaEntrega.tipoTrabajo == 1)
									{
										if (filtroEstado == 4)
										{
											List<Entidades.Recogida> oListRecogidasInicial2 = (List<Entidades.Recogida>)this.oRecogidaNE.GetAllList(false);
											if (oListRecogidasInicial2.Count() == 0)
											{
												no_hay_datos = true;
												UIHelper.FinalizarProgressBar();
												RunOnUiThread(new Action(delegate ()
												{
													Consola.MostrarMensaje("No existen datos para los filtros seleccionados. Por favor seleccione otros filtros." +
														"Para que la aplicación procese her peticiones solicitudes debe de cerrar esta ventana.", "Atención!!!", ConsoleMensajeDuration.Medium, true);
												}));
											}
											else
											{//AVISAR FALLO

												#region Avisar Fallo
												var idx = lstRecogidasEntregas.FirstVisiblePosition;
												// The Sincronizar button runs
												// DataProvider.GuardarGeneral on another thread. On
												// the UI thread, an empty err clears the local
												// database and any other err is shown, and the
												// progress bar closes in both cases.
												Consola.MostrarMensajeBoton1("El técnico ha avisado de una recogida que ya ha sido procesada. Sincronice la aplicación con el servidor.", "Atención!!!", 0, true, "Sincronizar", resultado =>
												{
													try
													{
														UIHelper.CrearProgressBar("Insertando...", "Insertando datos en el servidor", 0, true, false, "Ocultar");
														new Thread(() =>
														{
															double bytes = 0;
															string err = "";
															string bytes_desc = "";
															// bytes, err and bytes_desc are passed by ref, and
															// only err is read after the call.
															DataProvider.GuardarGeneral(ref bytes, ref err, ref bytes_desc);
															RunOnUiThread(new Action(delegate ()
															{
																if (string.IsNullOrEmpty(err))
																	DataProvider.LimpiarBBDDLocal();
																else
																	Consola.MostrarMensaje(err, "Atención!!!", 0, true);
																UIHelper.FinalizarProgressBar();
															}));
														}).Start();
													}
													catch (Exception ex)
													{
														UIHelper.FinalizarProgressBar();
														Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
													}
												});
												#endregion


											}
										}
										else
										{
											// State 5 in recogida mode reads every entrega through
											// oEntregaNE.GetAllList(false) and follows the same
											// empty or sync pattern.
											if (filtroEstado == 5)
											{
												List<Entidades.Entrega> oListRecogidasInicial3 = (List<Entidades.Entrega>)this.oEntregaNE.GetAllList(false);
												if (oListRecogidasInicial3.Count() == 0)
												{
													no_hay_datos = true;
													UIHelper.FinalizarProgressBar();
													RunOnUiThread(new Action(delegate ()
													{
														Consola.MostrarMensaje("No existen datos para los filtros seleccionados. Por favor seleccione otros filtros." +
														"Para que la aplicación procese her peticiones solicitudes debe de cerrar esta ventana.", "Atención!!!", ConsoleMensajeDuration.Medium, true);
													}));
												}
												else
												{//AVISAR FALLO
													#region Avisar Fallo
													var idx = lstRecogidasEntregas.FirstVisiblePosition;
													Consola.MostrarMensajeBoton1("El técnico ha avisado de una recogida que ya ha sido procesada. Sincronice la aplicación con el servidor.", "Atención!!!", 0, true, "Sincronizar", resultado =>
													{
														try
														{
															UIHelper.CrearProgressBar("Insertando...", "Insertando datos en el servidor", 0, true, false, "Ocultar");
															new Thread(() =>
															{
																double bytes = 0;
																string err = "";
																string bytes_desc = "";
																DataProvider.GuardarGeneral(ref bytes, ref err, ref bytes_desc);
																RunOnUiThread(new Action(delegate ()
																{
																	if (string.IsNullOrEmpty(err))
																		DataProvider.LimpiarBBDDLocal();
																	else
																		Consola.MostrarMensaje(err, "Atención!!!", 0, true);
																	UIHelper.FinalizarProgressBar();
																}));
															}).Start();
														}
														catch (Exception ex)
														{
															UIHelper.FinalizarProgressBar();
															Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
														}
													});
													#endregion


												}
											}
											else
											{
												// Any state other than 4 or 5 only closes the
												// progress bar; the list change comes from
												// FiltrarListaRecogidasEntregas alone.
												UIHelper.FinalizarProgressBar();
												no_hay_datos = true;
											}
										}
									}
									else
									{
										// Entrega mode, state 4: reads every entrega and follows
										// the same empty or sync pattern.
										if (filtroEstado == 4)
										{
											List<Entidades.Entrega> oListRecogidasInicial2 = (List<Entidades.Entrega>)this.oEntregaNE.GetAllList(false);
											if (oListRecogidasInicial2.Count() == 0)
											{
												no_hay_datos = true;
												UIHelper.FinalizarProgressBar();
												RunOnUiThread(new Action(delegate ()
												{
													Consola.MostrarMensaje("No existen datos para los filtros seleccionados. Por favor seleccione otros filtros." +
														"Para que la aplicación procese her peticiones solicitudes debe de cerrar esta ventana.", "Atención!!!", ConsoleMensajeDuration.Medium, true);
												}));
											}
											else
											{//AVISAR FALLO
												#region Avissar Fallo
												var idx = lstRecogidasEntregas.FirstVisiblePosition;
												Consola.MostrarMensajeBoton1("El técnico ha avisado de una recogida que ya ha sido procesada. Sincronice la aplicación con el servidor.", "Atención!!!", 0, true, "Sincronizar", resultado =>
												{
													try
													{
														UIHelper.CrearProgressBar("Insertando...", "Insertando datos en el servidor", 0, true, false, "Ocultar");
														new Thread(() =>
														{
															double bytes = 0;
															string err = "";
															string bytes_desc = "";
															DataProvider.GuardarGeneral(ref bytes, ref err, ref bytes_desc);
															RunOnUiThread(new Action(delegate ()
															{
																if (string.IsNullOrEmpty(err))
																	DataProvider.LimpiarBBDDLocal();
																else
																	Consola.MostrarMensaje(err, "Atención!!!", 0, true);
																UIHelper.FinalizarProgressBar();
															}));
														}).Start();
													}
													catch (Exception ex)
													{
														UIHelper.FinalizarProgressBar();
														Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
													}
												});

												#endregion


											}
										}
										else
										{
											// Entrega mode, state 5: reads every recogida through
											// oRecogidaNE.GetAllList(false) and follows the same
											// empty or sync pattern.
											if (filtroEstado == 5)
											{
												List<Entidades.Recogida> oListRecogidasInicial3 = (List<Entidades.Recogida>)this.oRecogidaNE.GetAllList(false);
												if (oListRecogidasInicial3.Count() == 0)
												{
													no_hay_datos = true;
													UIHelper.FinalizarProgressBar();
													RunOnUiThread(new Action(delegate ()
													{
														Consola.MostrarMensaje("No existen datos para los filtros seleccionados. Por favor seleccione otros filtros." +
														"Para que la aplicación procese her peticiones solicitudes debe de cerrar esta ventana.", "Atención!!!", ConsoleMensajeDuration.Medium, true);
													}));
												}
												else
												{//AVISAR FALLO
													#region Avisar Fallo
													var idx = lstRecogidasEntregas.FirstVisiblePosition;
													Consola.MostrarMensajeBoton1("El técnico ha avisado de una recogida que ya ha sido procesada. Sincronice la aplicación con el servidor.", "Atención!!!", 0, true, "Sincronizar", resultado =>
													{
														try
														{
															UIHelper.CrearProgressBar("Insertando...", "Insertando datos en el servidor", 0, true, false, "Ocultar");
															new Thread(() =>
															{
																double bytes = 0;
																string err = "";
																string bytes_desc = "";
																DataProvider.GuardarGeneral(ref bytes, ref err, ref bytes_desc);
																RunOnUiThread(new Action(delegate ()
																{
																	if (string.IsNullOrEmpty(err))
																		DataProvider.LimpiarBBDDLocal();
																	else
																		Consola.MostrarMensaje(err, "Atención!!!", 0, true);
																	UIHelper.FinalizarProgressBar();
																}));
															}).Start();
														}
														catch (Exception ex)
														{
															UIHelper.FinalizarProgressBar();
															Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
														}
													});
													#endregion


												}
											}
											else { UIHelper.FinalizarProgressBar(); }
										}

									}


								}).Start();

							}
							catch (Exception ex)
							{
								Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
							}
						};

						// The dialog is shown only after all its handlers and combos are in place.
						dialogFiltros.Show();

					}
					catch (Exception ex)
					{
						Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
					}
				};

				imgActualizarIcono = FindViewById<ImageView>(Resource.Id.imgActualizarIcono);
				imgActualizarIcono.LongClick += null;
				// A long press goes through ImgActualizarIcono_LongClick, which calls the same
				// click handler attached below with the icon's Tag set.
				imgActualizarIcono.LongClick += this.ImgActualizarIcono_LongClick;

				imgActualizarIcono.Click += imgActualizarIcono_Click;
				imgActualizarIcono.Click += (sender, e) =>
				{
				};

				var enviarIcono = FindViewById<ImageView>(Resource.Id.imgInsertarIcono);
				enviarIcono.Touch += Global.TouchIcon;

				// Closes the screen. When the data set holds unsaved changes and
				// DataProvider.SincronizarAlSalirRevision is on, the changes are sent to the
				// server first. In every other case the activity finishes at once.
				enviarIcono.Click += async (sender, e) =>
				{
					try
					{
						if (GestorArchivos.ArchivoDat.Ds.HasChanges())
						{
							// The rotation lock and progress bar are set only when connected. The
							// save below still runs when SincronizarAlSalirRevision is on, whether
							// connected or not.
							if (!SyncroServiceCliente.Desconectado && DataProvider.SincronizarAlSalirRevision)
							{
								Global.FijarRotacion(this);
								UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan enviando los cambios al servidor...", 0, false, false, "Ocultar");
							}

							if (DataProvider.SincronizarAlSalirRevision)
							{
								string mensaje_guardar = "";
								// Waits for any sync task already running.
								// Global.FinalizarTareaSincronizacion in the continuation is the
								// matching release.
								await Global.EsperarTareaSincronizacion();
								await Task.Factory.StartNew(() =>
								{
									// The save is skipped while SincroTimer.Proceso is true. An
									// exception is caught into mensaje_guardar, so the
									// continuation always runs and the activity still finishes.
									if (!SincroTimer.Proceso)
									{
										try
										{
											double bytes = 0;
											string err = "";
											string bytes_desc = "";
											DataProvider.GuardarGeneral(ref bytes, ref err, ref bytes_desc);
										}
										catch (Exception ex)
										{
											mensaje_guardar = ex.Message;
										}
									}
								}).ContinueWith(task =>
								{
									// ContinueWith runs off the UI thread, so the progress bar,
									// rotation lock and Finish are passed back through
									// RunOnUiThread.
									RunOnUiThread(new Action(() =>
									{
										UIHelper.FinalizarProgressBar();
										Global.FinalizarTareaSincronizacion();
										Global.QuitarFijacionRotacion(this);
										this.Finish();
									}));
								});
							}
							else
							{
								this.Finish();
							}

						}
						else
						{
							this.Finish();
						}
					}
					catch (Exception ex)
					{
					}

				};

				// Mode 1 loads every recogida row and any other mode loads every entrega row, each
				// as DataRow.
				if (FichasRecogidaEntrega.tipoTrabajo == 1)
				{
					oListRecogidasEntregas = oRecogidaNE.GetAllDataRow();
				}
				else
				{
					oListRecogidasEntregas = oEntregaNE.GetAllDataRow();
				}

				if (!TecnicoNE.SePermiteEdicionEquipos())
				{
					// Without edit permission, only rows with a non-null, non-empty CodigoRevision
					// stay in the list.
					oListRecogidasEntregas = oListRecogidasEntregas.AsEnumerable().Where(x => x["CodigoRevision"] != System.DBNull.Value && x["CodigoRevision"].ToString() != "")
						.Select(r => r).ToList();
				}

				// With no rows, fechamin, fechamax and titulofiltro keep their earlier values, and
				// the filter dialog then falls back to the whole current year.
				if (oListRecogidasEntregas.Count > 0)
				{
					if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
					{
						// Rows with a null FechaPrevista are skipped. Example: rows dated on days
						// 5, 2 and 9 of a month give a start on day 2 and an end on day 9. If
						// every FechaPrevista is null, FirstOrDefault makes both ends
						// DateTime.MinValue.
						DateTime dFechaDesde = oListRecogidasEntregas.AsEnumerable().Where(x => x["FechaPrevista"] != System.DBNull.Value)
						.Select(c => c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
						DateTime dFechaHasta = dFechaDesde;
						foreach (DataRow dato in oListRecogidasEntregas.AsEnumerable().Where(x => x["FechaPrevista"] != System.DBNull.Value))
						{
							if (dato.Field<DateTime>("FechaPrevista") > dFechaHasta)
								dFechaHasta = dato.Field<DateTime>("FechaPrevista");

							if (dato.Field<DateTime>("FechaPrevista") < dFechaDesde)
								dFechaDesde = dato.Field<DateTime>("FechaPrevista");
						}
						fechamin = dFechaDesde.ToShortDateString2();
						fechamax = dFechaHasta.ToShortDateString2();
						dFechaDesdeActual = dFechaDesde;
						dFechaHastaActual = dFechaHasta;
						dFechaDesdeAux = fechamin;
						dFechaHastaAux = fechamax;
						titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
					}
					else
					{
						DateTime dFechaDesde = DateTime.Today;
						DateTime dFechaHasta = DateTime.Today;
						// tipotrabajo is the IdObjTipoDocumentoVinculado value matched in the
						// planning table: 105 by default, 107 when tipoTrabajo is 2.
						int tipotrabajo = 105;
						if (FichasRecogidaEntrega.tipoTrabajo == 2)
						{
							tipotrabajo = 107;
						}

						var dtplanificaciontrabajotecnico = oPlanificarTrabajoTecnicoNE.GetDataTable();
						if (dtplanificaciontrabajotecnico != null)
						{
							List<DataRow> oListPlanificarTrabajo = new List<DataRow>();


							// Only rows whose Codigo has a planning entry for the current
							// technician (matched on CodigoDocumentoVinculado) stay in the list;
							// unplanned rows drop out.
							foreach (DataRow oRecogidaEntrega in oListRecogidasEntregas)
							{
								if (dtplanificaciontrabajotecnico.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico") == DataProvider.IdObjTecnico &&
										f.Field<string>("CodigoDocumentoVinculado") == oRecogidaEntrega.Field<string>("Codigo")).Any())
								{
									oListPlanificarTrabajo.Add(oRecogidaEntrega);
								}
							}

							List<Trabajo> oListAux = new List<Trabajo>();
							foreach (DataRow oRecogidaEntrega in oListPlanificarTrabajo)
							{
								// Each kept row takes the earliest fechahorainicio among its own
								// planning entries. A row planned at 10:00 and 08:00 is sorted by
								// 08:00.
								DateTime min_fecha =
								dtplanificaciontrabajotecnico.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico") == DataProvider.IdObjTecnico &&
										f.Field<string>("CodigoDocumentoVinculado") == oRecogidaEntrega.Field<string>("Codigo")).Select(f => f.Field<DateTime>("fechahorainicio")).Min<DateTime>();

								Trabajo r_dr = new Trabajo();
								r_dr.Item = oRecogidaEntrega;
								r_dr.FechaPlanificador = min_fecha;
								oListAux.Add(r_dr);
							}

							oListPlanificarTrabajo.Clear();
							// Rows are put in ascending planned order through the Trabajo wrapper,
							// then unwrapped back into the same list that replaces
							// oListRecogidasEntregas.
							oListAux = oListAux.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();
							foreach (var dr in oListAux)
							{
								oListPlanificarTrabajo.Add((DataRow)dr.Item);

							}
							this.oListRecogidasEntregas = oListPlanificarTrabajo;

							// The range covers this technician's entries of the chosen type: the
							// earliest start date and the latest end date, both cut to the day.
							// With no such entries, both ends stay today.
							if (dtplanificaciontrabajotecnico.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
							{
								dFechaDesde = dtplanificaciontrabajotecnico.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo))
									.Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
									.Select(f => f.Field<DateTime>("fechahorainicio").Date).Min();
								dFechaHasta = dtplanificaciontrabajotecnico.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo))
									.Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
									.Select(f => f.Field<DateTime>("fechahorafin").Date).Max();

							}

							// The title strings are taken before the end time is moved, so they
							// show the day only.
							fechamin = dFechaDesde.ToShortDateString2();
							fechamax = dFechaHasta.ToShortDateString2();
							// Example: a last planned end on day 12 at midnight becomes day 12 at
							// 23:59:59, so work on that day falls inside the range.
							if (dFechaHasta.Hour == 0 && dFechaHasta.Minute == 0 && dFechaHasta.Second == 0)
							{
								dFechaHasta = dFechaHasta.AddHours(23);
								dFechaHasta = dFechaHasta.AddMinutes(59);
								dFechaHasta = dFechaHasta.AddSeconds(59);
							}

							dFechaDesdeActual = dFechaDesde;
							dFechaHastaActual = dFechaHasta;
							dFechaDesdeAux = fechamin;
							dFechaHastaAux = fechamax;
						}
						// When the planning table is null, fechamin and fechamax are not set here,
						// so this title uses their earlier values.
						titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
					}

				}


				// The title built above is drawn before any bundle restore changes it.
				configureActionBar();

				if (bundle != null)
				{
					// Both saved dates default to today's short date. GetInt gives 0 when "estado"
					// is missing.
					var dFechaDesde = bundle.GetString("dFechaDesde", DateTime.Today.ToShortDateString2());
					var dFechaHasta = bundle.GetString("dFechaHasta", DateTime.Today.ToShortDateString2());
					var varCentros = bundle.GetIntArray("centros");
					var estado = bundle.GetInt("estado");

					dFechaDesdeAux = dFechaDesde;
					dFechaHastaAux = dFechaHasta;
					centros = varCentros;
					estadoAux = estado;

					try
					{
						// A saved date that cannot be parsed falls back to today for the range
						// used in filtering.
						dFechaDesdeActual = dFechaDesdeAux.ToDateTime();
					}
					catch (Exception e)
					{
						dFechaDesdeActual = DateTime.Today;
						dFechaDesde = DateTime.Today.ToShortDateString2();
					}

					try
					{
						dFechaHastaActual = dFechaHastaAux.ToDateTime();
					}
					catch (Exception e)
					{
						dFechaHastaActual = DateTime.Today;
						dFechaHasta = DateTime.Today.ToShortDateString2();
					}

					// On restore, the filter runs on the UI thread with the saved centres, range
					// and state, before the adapter is built below.
					FiltrarListaRecogidasEntregas(varCentros, dFechaDesdeActual,
						dFechaHastaActual, estado);
					titulofiltro = "[ " + dFechaDesdeAux + " - " + dFechaHastaAux + " ]";

					configureActionBar();
				}

				// oListRecogidasEntregasInicial keeps the first loaded list. On a restore it keeps
				// the instance already held, unless that is null.
				if (bundle == null || oListRecogidasEntregasInicial == null)
				{
					oListRecogidasEntregasInicial = this.oListRecogidasEntregas;
				}

				// Rotation stays locked while the list loads. The finally block of the UI callback
				// below releases it and closes the progress bar, even after an error.
				Global.FijarRotacion(this);

				if (FichasRecogidaEntrega.tipoTrabajo == 1)
				{
					UIHelper.CrearProgressBar("Telrator", "Cargando listado de recogidas, por favor espere", 0,
						false, false, "Ocultar");
				}
				else
				{
					UIHelper.CrearProgressBar("Telrator", "Cargando listado de entregas, por favor espere", 0,
						false, false, "Ocultar");
				}

				new Thread(() =>
				{
					// The adapter is built on a worker thread with the final row list. Views are
					// touched only inside RunOnUiThread.
					adapter = new RecogidaEntregaListViewAdapter(this, this, oListRecogidasEntregas);

					RunOnUiThread(new Action(() =>
					{
						try
						{
							// Filter lists are loaded from the same rows before the adapter is
							// attached.
							CargarListasFiltros(oListRecogidasEntregas);

							lstRecogidasEntregas = (ListView)FindViewById(Resource.Id.lstRecogidasEntregas);
							lstRecogidasEntregas.Adapter = adapter;

							lstRecogidasEntregas.ItemLongClick += (sender, e) =>
							{
								try
								{
									// The record id comes from the Tag of the row's entry image.
									// An id of 0 or a missing image opens nothing.
									ImageView iv = e.View.FindViewById<ImageView>(Resource.Id.imgEntrarRecogidaEntrega);
									if (iv != null)
									{
										int IdObjeto = (int)iv.Tag;
										if (IdObjeto != 0)
										{
											// When tracking has to be asked about, both answers
											// save preguntar_seguimiento as 0 and clear
											// DataProvider.PreguntarSeguimiento. They differ only
											// in seguimiento_automatico (1 for yes, 0 for no), and
											// each then opens the record.
											if (Global.PreguntarSeguimiento())
											{
												Android.App.Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

												dialogConfirmacion.SetTitle("Seguimiento de Actividad");
												dialogConfirmacion.SetCancelable(true);
												dialogConfirmacion.SetContentView(Resource.Layout.dialogpregunta);

												var lblPregunta = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblDialogPreguntaConfirma);
												lblPregunta.Text = "¿Quiere activar el seguimiento de actividad automático?";

												var YesButton = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSI);
												YesButton.Click += (a, b) =>
												{
													try
													{
														dialogConfirmacion.Dismiss();
														GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
														DataProvider.PreguntarSeguimiento = false;
														GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1);
														DataProvider.SeguimientoAutomatico = true;
														if (FichasRecogidaEntrega.tipoTrabajo == 1)
														{
															EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this);
														}
														else
														{
															EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);
														}
													}
													catch (Exception ex)
													{
														Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
													}
												};

												var btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNO);
												btnNo.Click += (a, b) =>
												{
													try
													{
														dialogConfirmacion.Dismiss();
														GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
														DataProvider.PreguntarSeguimiento = false;
														GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0);
														DataProvider.SeguimientoAutomatico = false;
														if (FichasRecogidaEntrega.tipoTrabajo == 1)
														{
															EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this);
														}
														else
														{
															EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);
														}
													}
													catch (Exception ex)
													{
														Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
													}
												};
												dialogConfirmacion.Show();
											}
											else
											{
												try
												{
													if (FichasRecogidaEntrega.tipoTrabajo == 1)
													{
														EntrarRecogida(oRecogidaNE.GetByID(IdObjeto.ToString()), this);
													}
													else
													{
														EntrarEntrega(oEntregaNE.GetByID(IdObjeto.ToString()), this);
													}
												}
												catch (Exception ex)
												{
													Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
												}
											}
										}
									}
								}
								catch (Exception ex)
								{
								}
							};

							// Registramos el evento del RecogidaClickEvent que ocurrirá en el adapter
							// Event Recogida
							adapter.RecogidaClickEvent += (sender, e) =>
							{
								// Taps raised by the adapter carry the record in e.Objeto. The
								// early return means that when the question is asked, the recogida
								// opens only from one of the dialog buttons.
								if (Global.PreguntarSeguimiento())
								{
									Android.App.Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

									dialogConfirmacion.SetTitle("Seguimiento de Actividad");
									dialogConfirmacion.SetCancelable(true);
									dialogConfirmacion.SetContentView(Resource.Layout.dialogpregunta);

									var lblPregunta = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblDialogPreguntaConfirma);
									lblPregunta.Text = "¿Quiere activar el seguimiento de actividad automático?";

									var YesButton = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSI);
									YesButton.Click += (a, b) =>
									{
										try
										{
											dialogConfirmacion.Dismiss();
											GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
											DataProvider.PreguntarSeguimiento = false;
											GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1);
											DataProvider.SeguimientoAutomatico = true;
											EntrarRecogida((Recogida)e.Objeto, this);
										}
										catch (Exception ex)
										{
											Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
										}
									};

									var btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNO);
									btnNo.Click += (a, b) =>
									{
										try
										{
											dialogConfirmacion.Dismiss();
											GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
											DataProvider.PreguntarSeguimiento = false;
											GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0);
											DataProvider.SeguimientoAutomatico = false;
											EntrarRecogida((Recogida)e.Objeto, this);
										}
										catch (Exception ex)
										{
											Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
										}
										dialogConfirmacion.Dismiss();
									};
									dialogConfirmacion.Show();
									return;
								}

								try
								{
									EntrarRecogida((Recogida)e.Objeto, this);
								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
								}
							};
							//Event Entrega
							adapter.EntregaClickEvent += (sender, e) =>
							{
								// Same flow for entregas, with e.Objeto cast to Entrega and opened
								// through EntrarEntrega.
								if (Global.PreguntarSeguimiento())
								{
									Android.App.Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

									dialogConfirmacion.SetTitle("Seguimiento de Actividad");
									dialogConfirmacion.SetCancelable(true);
									dialogConfirmacion.SetContentView(Resource.Layout.dialogpregunta);

									var lblPregunta = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblDialogPreguntaConfirma);
									lblPregunta.Text = "¿Quiere activar el seguimiento de actividad automático?";

									var YesButton = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionSI);
									YesButton.Click += (a, b) =>
									{
										try
										{
											dialogConfirmacion.Dismiss();
											GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
											DataProvider.PreguntarSeguimiento = false;
											GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 1);
											DataProvider.SeguimientoAutomatico = true;
											EntrarEntrega((Entrega)e.Objeto, this);
										}
										catch (Exception ex)
										{
											Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
										}
									};

									var btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmacionNO);
									btnNo.Click += (a, b) =>
									{
										try
										{
											dialogConfirmacion.Dismiss();
											GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", 0);
											DataProvider.PreguntarSeguimiento = false;
											GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", 0);
											DataProvider.SeguimientoAutomatico = false;
											EntrarEntrega((Entrega)e.Objeto, this);
										}
										catch (Exception ex)
										{
											Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
										}
										dialogConfirmacion.Dismiss();
									};
									dialogConfirmacion.Show();
									return;
								}

								try
								{
									EntrarEntrega((Entrega)e.Objeto, this);
								}
								catch (Exception ex)
								{
									Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
								}
							};

							// Attaching the adapter and then notifying makes the list draw the
							// rows it was built with.
							adapter.NotifyDataSetChanged();
						}
						catch (Exception ex)
						{
							Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
						}
						finally
						{
							UIHelper.FinalizarProgressBar();
							Global.QuitarFijacionRotacion(this);
						}
					}));
				}).Start();


			}
			catch (Java.Lang.SecurityException)
			{
				// A missing permission shows a message and then opens this package's system
				// settings page through a "package:" URI.
				Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator", 0, true);
				Intent applicationDetailsSettingsIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
					Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
				StartActivity(applicationDetailsSettingsIntent);

			}
            catch (System.Exception er) 
			{
				try
				{
					// An empty IdTecnico is taken here as lost state. The error is logged and the
					// general repository is reloaded. On success, the intent is marked with
					// "restaurada" = 1, the user is asked whether to exit, and OnCreate is run
					// again with null bundles.
					if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
					{
						Datos.Consola.WriteLine($"Se detecto un cierre forzado de la app desde el SO por el error: {er.Message}");
						Datos.Consola.WriteLine($"El detalle del error es el siguiente: {er.ToString()}");
						Datos.Log.RegisterException(er);
						bool result = await Global.RecargarRepositorioGeneral();
						if (result)
						{
							this.Intent.PutExtra("restaurada", 1);
							Global.PreguntarSalirApp(this,
							"Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano."
							+ " Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado."
							+ " Si después de unos segundos no se reinicia, ábrala manualmente."
							+ " ¿Desea salir?");
							this.OnCreate(null,null);
						}
						else
						{
							try
							{
								// If reloading fails, a forced full collection runs, every
								// activity in the task is finished, and the process is killed.
								System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
								System.GC.GetTotalMemory(true);
							}
							catch (System.Exception ex)
							{

							}
							ActivityCompat.FinishAffinity(this);
							Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
						}

					}
					else
                    {
						// With a known technician id the exception is only recorded, and the
						// screen stays as far as creation got.
						Datos.Log.RegisterException(er);
					}
				}
				catch (Exception er2)
				{

				}				
			}
		}

		/// <summary>A long press on the refresh icon syncs in full mode (a Tag on the icon).</summary>
		private void ImgActualizarIcono_LongClick(object sender, View.LongClickEventArgs e)
		{
			// The Tag is 1 only while imgActualizarIcono_Click runs from here. Resetting it to
			// null means a plain tap calls the same handler with no Tag set.
			imgActualizarIcono.Tag = 1;
			imgActualizarIcono_Click(sender, e);
			imgActualizarIcono.Tag = null;
		}
	}

}
