/*
 * Manages the equipment list of one pickup or delivery record, chosen by IDPrincipal and
 * tipoTrabajo (1 means pickup, anything else means delivery). It covers adding equipment by
 * barcode, adding the technician's own equipment, removing equipment, and loading the list into
 * oEquiposAdapter. For deliveries, every add and remove action first checks that the workshop
 * state IdObjEstadoTaller is 4. Adding own equipment and removing equipment first make sure the
 * record has an almacén, asking the user for one if it has none. Removal then asks for
 * confirmation before it deletes and refills the adapter. CargarFichaEquipos sets
 * oTipoEquipamiento and oEquiposAdapter, and the other handlers read both, so it has to run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using FlatUI;
using Java.IO;
using Negocio;
using Plugin.FirebaseCrashlytics;
using Xamarin.Essentials;
using static Android.Resource;

namespace aaaaaaaaaaaaaa
{
	public partial class FichasRecogidaEntrega
	{
	    /// <summary>
	    /// Id of the record this screen works on. It is looked up with oRecogidaNE.GetRecogida when
	    /// tipoTrabajo is 1 and with oEntregaNE.GetEntrega otherwise.
	    /// </summary>
	    public int IDPrincipal = 0;
	    RecogidaNE oRecogidaNE = new RecogidaNE();
	    /// <summary>
	    /// Stays null until CargarFichaEquipos creates it. After that it is only refilled, and the
	    /// remove handlers read the selected row's id from it.
	    /// </summary>
	    GeneralListViewAdapter<DataRow> oEquiposAdapter = null;
		/// <summary>
		/// Opens the barcode-reading dialog. Each confirmed reading is passed to
		/// oActivity.AgregarEquipoLector together with the default search attributes of the
		/// record's equipment type.
		/// </summary>
		public void ClickAgregarEquiposCodigoBarras2(object sender, EventArgs ev)
		{
			try
			{
				//evento click agregar equipos por codigo de barras
				int estado = 4;


				// For pickups the fetched row is not used, so estado stays 4 and the gate below
				// always lets the user through.
				if(tipoTrabajo == 1)
				{
					oRecogidaNE.GetRecogida(this.IDPrincipal);
				}
				else
				{
					DataRow oEntregaTemp = oEntregaNE.GetEntrega(this.IDPrincipal);
					if(oEntregaTemp != null)
					{
						// This reads the workshop state from the oRecogidaEntrega row the class
						// holds, and only when GetEntrega found the delivery. If no delivery row
						// is found, estado keeps its value of 4.
						estado = (int)oRecogidaEntrega["IdObjEstadoTaller"];
					}
				}


				// Only state 4 allows adding. Any other state shows the message saying the
				// workshop work has to be finished first.
				if(estado == 4)
				{
					// Captured by both the cancel button and the key handler. The key handler only
					// processes Enter while this is false.
					bool pBuscandoEquipo = false;
					try
					{
						string barcode = "";
						// The dialog cannot be cancelled by tapping outside it, so it closes only
						// through Cancelar or a successful reading.
						TelratorDialog dialogLectura = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Lectura);
						dialogLectura.SetTitle("Telrator");
						dialogLectura.SetCancelable(false);
						dialogLectura.SetContentView(Resource.Layout.cargaequipolector);

						Button oBtnCancelar = (Button)dialogLectura.FindViewById(Resource.Id.btnCancelar);
						if(oBtnCancelar != null)
						{
							oBtnCancelar.Click += (a, b) => {
								try
								{
									pBuscandoEquipo = false;
									dialogLectura.Dismiss();
								}
								catch(Exception e)
								{
								}
							};
						}

						var txtLectura = (EditText)dialogLectura.FindViewById(Resource.Id.txtLecturaEditText);
						if(txtLectura != null)
						{
							Button oBtnLectura = (Button)dialogLectura.FindViewById(Resource.Id.btnaceptar);
							if(oBtnLectura != null)
							{
								// Aceptar sends a synthetic Enter key-down into the text field.
								// Text typed by hand therefore goes through the same KeyPress path
								// as a scanner that ends its input with Enter.
								oBtnLectura.Click += (a, b) => {
									try
									{
										// enviamos la tecla enter
										KeyEvent e2 = new KeyEvent(0, 0,
											KeyEventActions.Down, Keycode.Enter, 0, 0, 0,
											0, KeyEventFlags.SoftKeyboard | KeyEventFlags.KeepTouchMode);
										txtLectura.DispatchKeyEvent(e2);
									}
									catch(Exception ex)
									{
										Datos.Consola.WriteLine(ex.Message);
										CrossFirebaseCrashlytics.Current.RecordException(ex);
									}
								};
							}

							// The field starts empty, so a new reading never joins onto leftover
							// text.
							txtLectura.Text = "";

							//para no cargar dos veces el evento del atag no sea nulo no se carga pq sino se duplica el evento
							if(txtLectura.Tag == null)
							{
								//le cargamos el evento pq ha de buscar el equipamineto al dar enter tras cargar el cod de barras
								txtLectura.KeyPress += ((sender2, e) =>
								{
									// Other keys stay unhandled so the EditText processes them
									// normally. Handled is set to true only after an Enter has
									// been processed, which keeps the field from taking that Enter
									// as input.
									e.Handled = false;
									if(e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
									{
										if(!pBuscandoEquipo)
										{
											// cogemos la lista de atributos por defecto
											List<Entidades.ConfTipoEq> pListaAtributosPorDefecto = null;

											// The search attributes come from the nearest
											// heritable type. If the type itself has
											// SistemaHeredable 1, its own defaults are used.
											// Otherwise its parent is loaded by
											// IdObjTipoEquipamiento_Padre: a heritable parent
											// gives its defaults, and a non-heritable parent falls
											// back to the type's own defaults.
											var mTipoEquipamiento = oTipoEquipamiento;

											// si es sistema heredable cogemos los atributos del sistema
											if(mTipoEquipamiento.SistemaHeredable == 1)
											{
												pListaAtributosPorDefecto = oConfTipoEqNE.GetAtributosPorDefecto(mTipoEquipamiento);
											}
											else // si no es sistema heredable pero pertenece a un sistema heredable cogemos el que tiene acceso a los atributos
											{
												TipoEquipamiento tipoEquipamientoAux = oTipoEquipamientoNE.GetByID(mTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);

												// si el padre es sistema heredable cogemos los atributos por defecto del mismo
												if(tipoEquipamientoAux.SistemaHeredable == 1)
												{
													pListaAtributosPorDefecto = oConfTipoEqNE.GetAtributosPorDefecto(tipoEquipamientoAux);
												}
												else // si no son sistema heredable el padre ni el propio probablemente se hayan añadido atributos en uno de ellos
												{
													pListaAtributosPorDefecto = oConfTipoEqNE.GetAtributosPorDefecto(mTipoEquipamiento);
												}
											}

											// With no default search attribute, a barcode cannot
											// be matched to equipment. The reading is thrown away
											// and a toast says so.
											if(pListaAtributosPorDefecto.Count > 0)
											{
												if(txtLectura != null)
												{
													barcode = txtLectura.Text;
												}

												// Windows line breaks become plain \n before the
												// split.
												if(barcode.Contains("\r\n"))
												{
													barcode = barcode.Replace("\r\n", "\n");
												}

												// Only the first line of the text is used as the
												// barcode. If the first line is empty, nothing
												// happens and the text stays in the field.
												string[] lines = barcode.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

												if(lines.Length > 0)
												{
													if(lines[0] != "")
													{
														// The field is cleared only when AgregarEquipoLector
														// reports success. After a failed reading the text
														// stays so it can be corrected.
														if(oActivity.AgregarEquipoLector(lines[0], pListaAtributosPorDefecto))
														{
															barcode = "";
															txtLectura.Text = "";

															Toast.MakeText(this.oActivity, "Se agrego el equipo", ToastLength.Short).Show();
															// Dismissing and then showing again leaves the
															// dialog open with an empty field, ready for the
															// next scan.
															dialogLectura.Dismiss();
															dialogLectura.Show();
														}
													}
												}
												else
												{
													Toast.MakeText(this.oActivity, "Introduzca o lea con el dispositivo el valor de la etiqueta del equipo", ToastLength.Long).Show();
													barcode = "";
													txtLectura.Text = "";
												}
											}
											else
											{
												Toast.MakeText(this.oActivity, "No se ha definido un campo de busqueda por defecto para el sistema", ToastLength.Long).Show();
												barcode = "";
												txtLectura.Text = "";
											}

											e.Handled = true;
										}
									}
								});
							}

							//le asignamos la tag al objeto para saber que ya se ha cargado el evento encima
							txtLectura.Tag = 1;
						}

						// Focus goes to the reading field so a scanner's keystrokes land in it
						// straight away.
						dialogLectura.Show();
						txtLectura.RequestFocus();
					}
					catch(Exception ex)
					{
						// Errors while building the dialog are shown to the user. Errors from the
						// outer gate are swallowed silently.
						Consola.MostrarMensaje(ex.Message, "");
					}
				}
				else
				{
					global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "");
				}
			}
			catch(Exception e)
			{
			}
		}


		/// <summary>
		/// Same state gate as the barcode handler, then SeleccionarAlmacenAgregar with propios set
		/// to true.
		/// </summary>
		public void ClickAgregarEquiposPropios(object sender, EventArgs ev)
		{
			try
			{
				int estado = 4;


				if(tipoTrabajo == 1)
				{
					oRecogidaNE.GetRecogida(this.IDPrincipal);
				}
				else
				{
					DataRow oEntregaTemp = oEntregaNE.GetEntrega(this.IDPrincipal);
					if(oEntregaTemp != null)
					{
						estado = (int)oRecogidaEntrega["IdObjEstadoTaller"];
					}
				}


				if(estado == 4)
				{
					this.SeleccionarAlmacenAgregar(true);
				}
				else
				{
					global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "");
				}
			}
			catch(Exception e)
			{
			}
		}

		/// <summary>
		/// Makes sure the record has an almacén, tries to download the centre's equipment, and then
		/// calls AgregarEquipos. If the record has no almacén yet, it first asks for one, saves it
		/// and calls itself again.
		/// </summary>
		public void SeleccionarAlmacenAgregar(bool propios)
		{
			try
			{
				DataRow oRecogidaEntrega = null;
				Entidades.Almacen oAlmacenSeleccionado = null;

				if(tipoTrabajo == 1)
				{
					oRecogidaEntrega = oRecogidaNE.GetRecogida(this.IDPrincipal);
				}
				else
				{
					oRecogidaEntrega = oEntregaNE.GetEntrega(this.IDPrincipal);
				}

				int idAlmacenActual = 0;
				// A null IdObjAlmacen is treated the same as 0, which means no almacén has been
				// assigned.
				if(oRecogidaEntrega["IdObjAlmacen"] != System.DBNull.Value)
				{
					idAlmacenActual = oRecogidaEntrega.Field<int>("IdObjAlmacen");
				}

				if(idAlmacenActual == 0)
				{
					Dialog dialogAlmacen = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
					dialogAlmacen.SetTitle("Seleccione el almacen del técnico");
					dialogAlmacen.SetCancelable(true);
					dialogAlmacen.SetContentView(Resource.Layout.seleccionaralmacenentrega);

					Spinner spinner = (Spinner)dialogAlmacen.FindViewById(Resource.Id.sp_listaalmacen);
					AlmacenNE almacenNE = new AlmacenNE();
					var oListAlmacen = almacenNE.GetAll("", "", 0);
					oAlmacenSeleccionado = null;

					Global.CargarComboListaItems<Almacen>("Almacen", spinner, oListAlmacen, "Descripcion");
					spinner.SetSelection(0);
					// The spinner's item id is used as an index into oListAlmacen, so the
					// spinner's order must match the order of that list.
					spinner.ItemSelected += ((object sender, AdapterView.ItemSelectedEventArgs e) =>
					{
						try
						{
							if(e.Id >= 0)
							{
								oAlmacenSeleccionado = oListAlmacen[(int)e.Id];
							}
							else
							{
								oAlmacenSeleccionado = null;
							}
						}
						catch(Exception x)
						{
						}
					});

					Button oBtnAceptar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnAceptar);
					// Accepting with nothing selected only shows "Seleccione un almacen" and
					// leaves the dialog open.
					oBtnAceptar.Click += (a, b) =>
					{
						if(oAlmacenSeleccionado != null)
						{
							oRecogidaEntrega.SetField("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
							// The almacén is written to the local row and then saved through
							// oRecogidaNE. This happens the same way for pickups and deliveries.
							oRecogidaNE.EstablecerAlmacenEntrega(oRecogidaEntrega, oAlmacenSeleccionado.IdObjeto);

							// The recursive call loads the row again. When it now finds a non-zero
							// almacén, it takes the download path below.
							this.SeleccionarAlmacenAgregar(propios);

							dialogAlmacen.Dismiss();
						}
						else
						{
							global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("Seleccione un almacen", "");
						}
					};

					Button oBtnCancelar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnCancelar);
					oBtnCancelar.Click += (a, b) =>
					{
						dialogAlmacen.Dismiss();
					};

					dialogAlmacen.Show();
				}
				else
				{
					// Equipment is synced per centre. This record's IdObjCentro is the only centre
					// that gets synced.
					int idCentro = oRecogidaEntrega.Field<int>("IdObjCentro");

					// The connection is re-checked first, so DataProvider.Desconectado below
					// reflects the current network state.
					DataProvider.ResstablecerConexion(true);

					// IniciarTarea is paired with TerminarTarea in the continuation, which runs
					// whether or not the download succeeds.
					this.IniciarTarea();
					if(!DataProvider.Desconectado)
					{
						UIHelper.CrearProgressBar("Telrator", "Descargando equipos, por favor espere...", 0);

						// Written by the background task and read in the continuation.
						// ContinueWith starts the continuation only after the task has finished,
						// so the read sees the final value.
						string mensaje = "";
						Task.Factory.StartNew(() =>
						{
							//hay que ponerlo aqui dentro
							{
								try
								{
									//bajar equipos
									string pExtra = "";

									// The list holds only the record's centre, so the loop runs
									// once.
									List<int> oListIdCentro = new List<int>() { idCentro };

									if(oListIdCentro.Count > 0)
									{
										foreach(int pCentro in oListIdCentro)
										{
											pExtra = "";
											// A flag file for the centre marks that its equipment
											// has already been downloaded. If the flag exists,
											// pExtra stays empty and nothing is requested.
											if(!GestorArchivos.ExisteBanderaEquipos(0, pCentro))
											{
												pExtra += "idequipo:0&";
											}

											if(pExtra != "")
											{
												string GData = "";
												if(pExtra != "")
												{
													// For centre 17 without a flag, GData becomes
													// "pExtra:idequipo:0&&pIdCentro:17".
													GData = "pExtra:" + pExtra + "&";
												}
												GData += "pIdCentro:" + pCentro;

												DataProvider NuevoBloqueDatosDescarga = new DataProvider(this.oActivity);
												// A false return from InformaPost sets mensaje,
												// which the continuation then shows as the reason
												// for the failure.
												if(NuevoBloqueDatosDescarga.InformaPost("MetodoGetSincFiltroEquipoMasivo", GData, true, false))
												{
													if(NuevoBloqueDatosDescarga.EstadoSincronizar == ResultadoSincronizar.SincronizacionCorrecta)
													{
														//comprobar que tenga compatibilidad el equipo con el tipo
														List<ConfTipoEq> oListAtributos = new ConfTipoEqNE().GetAll(oTipoEquipamiento, false);
														// Equipment is stored locally only if the record's
														// equipment type has attributes configured.
														if(oListAtributos.Count > 0)
														{
															EquipamientoNE equipamientoNE = new EquipamientoNE();
															List<DataRow> lista = equipamientoNE.GetListaPorGrupoID(NuevoBloqueDatosDescarga.Respuesta);

															List<DataRow> listaFinal = new List<DataRow>();
															// A row is kept if its table has a column named
															// after any attribute's alias, or after its name
															// when the alias is empty. The break keeps each row
															// from being added more than once.
															foreach(DataRow fila in lista)
															{
																string columnaNombre = "";
																foreach(ConfTipoEq oAtributo in oListAtributos)
																{
																	if(oAtributo.Alias != "")
																	{
																		columnaNombre = oAtributo.Alias;
																	}
																	else
																	{
																		columnaNombre = oAtributo.NombreAtributo;
																	}

																	if(fila.Table.Columns.Contains(columnaNombre))
																	{
																		listaFinal.Add(fila);
																		break;
																	}
																}
															}

															if(listaFinal.Count > 0)
															{
																equipamientoNE.ActualizarListaItems(listaFinal);
															}
														}

														if(ControlActividad.ModoPruebas) { this.oActivity.MostrarMensaje("Recibidos los equipos de la ficha (GetSincFiltroEquipoMasivo) de forma correcta"); }
														// The flag is written only after a correct sync.
														// Later calls skip the download for this centre.
														GestorArchivos.GuardarArchivoBanderaEquipos(0, pCentro); //de esta forma se cargan todos los equipos actualizados de la BD
													}
													else if(NuevoBloqueDatosDescarga.EstadoSincronizar == ResultadoSincronizar.ConexionEstable)
													{
														// Connection and server errors are reported only in
														// test mode. In normal use they leave mensaje empty.
														if(ControlActividad.ModoPruebas) { this.oActivity.MostrarMensaje("No hay conexion (GetSincFiltroEquipoMasivo)"); }
													}
													else if(NuevoBloqueDatosDescarga.EstadoSincronizar == ResultadoSincronizar.SolicitudConError)
													{
														if(ControlActividad.ModoPruebas) { this.oActivity.MostrarMensaje("Error al guardar los equipos en la ficha (GetSincFiltroEquipoMasivo)"); }
													}
												}
												else
												{
													//no se ha recibido nada
													mensaje = "No se han recibido los centros";
												}
											}
										}
									}
								}
								catch(Exception e)
								{
									if(ControlActividad.ModoPruebas) { this.oActivity.MostrarMensaje("Error al descargar "); }
								}
							}

						}, tokenTask).ContinueWith((task) =>
						{
							// Runs after the download whatever its outcome. AgregarEquipos is
							// posted to the UI thread because the continuation may run on a worker
							// thread.
							this.TerminarTarea();


							if(mensaje != "")
							{
								Global.MostrarMensaje("No se pudieron descargar los equipos actualizados del centro porque " + mensaje + ".", "Telrator");
							}
							else if(task.Status == TaskStatus.Faulted)
							{
								Global.MostrarMensaje("No se pudieron descargar los equipos actualizados del centros porque no se dispone de conexion", "Telrator");
							}

							Global.OcultarProgressBar();

							oActivity.RunOnUiThread(() =>
							{
								AgregarEquipos(oRecogidaEntrega, propios, idAlmacenActual);
							});
						}, tokenTask);
					}
					else
					{
						// When offline, the user is warned only if the centre has never been
						// downloaded. AgregarEquipos still runs on whatever data is stored
						// locally.
						if(!GestorArchivos.ExisteBanderaEquipos(0, idCentro))
						{
							global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("No se pudieron descargar los equipos actualizados del centro porque no se dispone de conexion", "Telrator");
						}
						this.AgregarEquipos(oRecogidaEntrega, propios, idAlmacenActual);
					}
				}

			}
			catch(Exception e)
			{
			}
		}

		/// <summary>
		/// Removes the selected equipment from the record. It does nothing when the list is empty,
		/// and it asks for an almacén first if the record has none.
		/// </summary>
		public void clickQuitarEquipo(object sender, EventArgs ev)
		{
			try
			{
				int estado = 4;
				if(this.oEquiposAdapter.GetItems().Count > 0)
				{
					DataRow dataRow = null;
					if(tipoTrabajo == 1)
					{
						dataRow = oRecogidaNE.GetRecogida(this.IDPrincipal);
					}
					else
					{
						dataRow = oEntregaNE.GetEntrega(this.IDPrincipal);

						// Deliveries take the workshop state from the freshly loaded row. Pickups
						// keep the value 4.
						estado = (int)dataRow["IdObjEstadoTaller"];
					}

					if(estado == 4)
					{
						//regsitrar en trabajando
						if(dataRow != null)
						{
							// Marks the record's Codigo as the one currently being worked on
							// before anything is changed.
							ControlActividad.RegistrarTrabajandoAutomatico(oActivity, dataRow.Field<string>("Codigo"));
						}

						int idAlmacenActual = 0;

						if(dataRow["IdObjAlmacen"] != System.DBNull.Value)
						{
							idAlmacenActual = dataRow.Field<int>("IdObjAlmacen");
						}

						// Same almacén prompt as SeleccionarAlmacenAgregar, except that accepting
						// goes straight on to the removal confirmation.
						if(idAlmacenActual == 0)
						{
							Dialog dialogAlmacen = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
							dialogAlmacen.SetTitle("Seleccione el almacen del técnico");
							dialogAlmacen.SetCancelable(true);
							dialogAlmacen.SetContentView(Resource.Layout.seleccionaralmacenentrega);

							Spinner spinner = (Spinner)dialogAlmacen.FindViewById(Resource.Id.sp_listaalmacen);
							AlmacenNE almacenNE = new AlmacenNE();

							var oListAlmacen = almacenNE.GetAll("", "", 0);
							Entidades.Almacen oAlmacenSeleccionado = null;

							Global.CargarComboListaItems<Almacen>("Almacen", spinner, oListAlmacen, "Descripcion");
							spinner.SetSelection(0);
							spinner.ItemSelected += ((object sender2, AdapterView.ItemSelectedEventArgs e2) =>
							{
								try
								{
									if(e2.Id >= 0)
									{
										oAlmacenSeleccionado = oListAlmacen[(int)e2.Id];
									}
									else
									{
										oAlmacenSeleccionado = null;
									}
								}
								catch(Exception x)
								{
								}
							});

							Button oBtnAceptar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnAceptar);
							oBtnAceptar.Click += (a, b) =>
							{
								if(oAlmacenSeleccionado != null)
								{
									// The chosen almacén is stored on the oRecogidaEntrega row the
									// class holds and saved through oRecogidaNE.
									oRecogidaEntrega.SetField("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
									oRecogidaNE.EstablecerAlmacenEntrega(oRecogidaEntrega, oAlmacenSeleccionado.IdObjeto);

									QuitarEquipo();

									dialogAlmacen.Dismiss();
								}
								else
								{
									global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("Seleccione un almacen", "");
								}
							};

							Button oBtnCancelar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnCancelar);
							oBtnCancelar.Click += (a, b) =>
							{
								dialogAlmacen.Dismiss();
							};

							dialogAlmacen.Show();
						}
						else
						{
							QuitarEquipo();
						}
					}
					else
					{
						global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "");
					}
				}
			}
			catch(Exception e)
			{
				// Unlike the add handlers, errors here are shown to the user together with the
				// name of the failing method.
				Consola.MostrarError(e.Message, e.TargetSite.Name);
			}
		}

		/// <summary>
		/// Asks for confirmation, then deletes the adapter's selected equipment from the pickup or
		/// delivery. After a deletion it marks the work as started, saves local changes and refills
		/// the list.
		/// </summary>
		public void QuitarEquipo()
		{
			// Dialog para preguntar si quiere eliminar el equipamiento
			Dialog dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
			dialogConfirmacion.SetTitle("Quitar equipamiento");
			dialogConfirmacion.SetCancelable(true);
			dialogConfirmacion.SetContentView(Resource.Layout.dialogsimple);

			var texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textoDialog);

			texto.Text = "¿Seguro quiere quitar el equipamiento seleccionado?";


			Button oBtnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnaceptar);
			oBtnAceptar.Click += (a, b) => {
				try
				{
					if(tipoTrabajo == 1)
					{
						// The selected row is read only when the user confirms, so the row
						// selected at that moment is the one removed.
						int idEquipamiento = oEquiposAdapter.getSelectedId();
						if(this.EliminarEquipamientoRecogida(this.IDPrincipal, idEquipamiento))
						{
							// Runs only after a successful deletion, so a failed deletion neither
							// marks the pickup as started nor saves anything.
							oRecogidaNE.ComenzarRecogida(this.IDPrincipal);
							Global.GuardarCambiosLocalesGeneralDirecto(false);

							List<DataRow> equipos = oRecogidaNE.GetEquipamientos(this.IDPrincipal);

							// Selecting row 0 keeps a valid selection after the refill, so
							// getSelectedId has a target the next time. An empty list is refilled
							// without selecting anything.
							if(equipos.Count > 0)
							{
								oEquiposAdapter.ActualizarListaItems(equipos);
								oEquiposAdapter.SetSelectedItem(0, false);
							}
							else
							{
								oEquiposAdapter.ActualizarListaItems(equipos);
							}
						}
					}
					else
					{
						int idEquipamiento = oEquiposAdapter.getSelectedId();
						if(this.EliminarEquipamientoEntrega(this.IDPrincipal, idEquipamiento))
						{
							oEntregaNE.ComenzarEntrega(this.IDPrincipal);
							Global.GuardarCambiosLocalesGeneralDirecto(false);

							List<DataRow> oListEquipos = oEntregaNE.GetEquipamientos(this.IDPrincipal);

							if(oListEquipos.Count > 0)
							{
								oEquiposAdapter.ActualizarListaItems(oListEquipos);
								oEquiposAdapter.SetSelectedItem(0, false);
							}
							else
							{
								oEquiposAdapter.ActualizarListaItems(oListEquipos);
							}
						}
					}

					// Dismissed whether or not the deletion succeeded. If an exception is thrown,
					// the dialog stays open after the error is shown.
					dialogConfirmacion.Dismiss();
				}
				catch(Exception e)
				{
					Consola.MostrarError(e.Message, e.TargetSite.Name);
				}
			};

			Button oBtnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btncancelar);
			oBtnCancelar.Click += (a, b) => {
				dialogConfirmacion.Dismiss();
			};

			dialogConfirmacion.Show();
		}


		/// <summary>
		/// Same gate, almacén prompt and flow as clickQuitarEquipo, but it ends in
		/// QuitarEquipoPropio, which works on the technician's own equipment.
		/// </summary>
		public void clickQuitarEquipoPropio(object sender, EventArgs ev)
		{
			try
			{
				int estado = 4;
				if(this.oEquiposAdapter.GetItems().Count > 0)
				{
					DataRow dataRow = null;
					if(tipoTrabajo == 1)
					{
						dataRow = oRecogidaNE.GetRecogida(this.IDPrincipal);
					}
					else
					{
						dataRow = oEntregaNE.GetEntrega(this.IDPrincipal);

						estado = (int)dataRow["IdObjEstadoTaller"];
					}

					if(estado == 4)
					{
						//regsitrar en trabajando
						if(dataRow != null)
						{
							ControlActividad.RegistrarTrabajandoAutomatico(oActivity, dataRow.Field<string>("Codigo"));
						}

						int idAlmacenActual = 0;

						if(dataRow["IdObjAlmacen"] != System.DBNull.Value)
						{
							idAlmacenActual = dataRow.Field<int>("IdObjAlmacen");
						}

						if(idAlmacenActual == 0)
						{
							Dialog dialogAlmacen = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
							dialogAlmacen.SetTitle("Seleccione el almacen del técnico");
							dialogAlmacen.SetCancelable(true);
							dialogAlmacen.SetContentView(Resource.Layout.seleccionaralmacenentrega);

							Spinner spinner = (Spinner)dialogAlmacen.FindViewById(Resource.Id.sp_listaalmacen);
							AlmacenNE almacenNE = new AlmacenNE();

							var oListAlmacen = almacenNE.GetAll("", "", 0);
							Entidades.Almacen oAlmacenSeleccionado = null;

							Global.CargarComboListaItems<Almacen>("Almacen", spinner, oListAlmacen, "Descripcion");
							spinner.SetSelection(0);
							spinner.ItemSelected += ((object sender2, AdapterView.ItemSelectedEventArgs e2) =>
							{
								try
								{
									if(e2.Id >= 0)
									{
										oAlmacenSeleccionado = oListAlmacen[(int)e2.Id];
									}
									else
									{
										oAlmacenSeleccionado = null;
									}
								}
								catch(Exception x)
								{
								}
							});

							Button oBtnAceptar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnAceptar);
							oBtnAceptar.Click += (a, b) =>
							{
								if(oAlmacenSeleccionado != null)
								{
									oRecogidaEntrega.SetField("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
									oRecogidaNE.EstablecerAlmacenEntrega(oRecogidaEntrega, oAlmacenSeleccionado.IdObjeto);

									QuitarEquipoPropio();

									dialogAlmacen.Dismiss();
								}
								else
								{
									global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("Seleccione un almacen", "");
								}
							};

							Button oBtnCancelar = (Button)dialogAlmacen.FindViewById(Resource.Id.BtnCancelar);
							oBtnCancelar.Click += (a, b) =>
							{
								dialogAlmacen.Dismiss();
							};

							dialogAlmacen.Show();
						}
						else
						{
							QuitarEquipoPropio();
						}
					}
					else
					{
						global::aaaaaaaaaaaaaa.Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "");
					}
				}
			}
			catch(Exception e)
			{
				Consola.MostrarError(e.Message, e.TargetSite.Name);
			}
		}

		/// <summary>
		/// Counterpart of QuitarEquipo for own equipment. It deletes through the Propio methods and
		/// refills the adapter with GetEquipamientosPropios instead of GetEquipamientos.
		/// </summary>
		public void QuitarEquipoPropio()
		{
			// Dialog para preguntar si quiere eliminar el equipamiento
			Dialog dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
			dialogConfirmacion.SetTitle("Quitar equipamiento propio");
			dialogConfirmacion.SetCancelable(true);
			dialogConfirmacion.SetContentView(Resource.Layout.dialogsimple);

			var texto = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textoDialog);

			texto.Text = "¿Seguro quiere quitar el equipamiento seleccionado?";


			Button oBtnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnaceptar);
			oBtnAceptar.Click += (a, b) => {
				try
				{
					if(tipoTrabajo == 1)
					{
						int idEquipamiento = oEquiposAdapter.getSelectedId();
						if(this.EliminarEquipamientoRecogidaPropio(this.IDPrincipal, idEquipamiento))
						{
							oRecogidaNE.ComenzarRecogida(this.IDPrincipal);
							Global.GuardarCambiosLocalesGeneralDirecto(false);

							List<DataRow> equipos = oRecogidaNE.GetEquipamientosPropios(this.IDPrincipal);

							if(equipos.Count > 0)
							{
								oEquiposAdapter.ActualizarListaItems(equipos);
								oEquiposAdapter.SetSelectedItem(0, false);
							}
							else
							{
								oEquiposAdapter.ActualizarListaItems(equipos);
							}
						}
					}
					else
					{
						int idEquipamiento = oEquiposAdapter.getSelectedId();
						if(this.EliminarEquipamientoEntregaPropio(this.IDPrincipal, idEquipamiento))
						{
							oEntregaNE.ComenzarEntrega(this.IDPrincipal);
							Global.GuardarCambiosLocalesGeneralDirecto(false);

							List<DataRow> oListEquipos = oEntregaNE.GetEquipamientosPropios(this.IDPrincipal);

							if(oListEquipos.Count > 0)
							{
								oEquiposAdapter.ActualizarListaItems(oListEquipos);
								oEquiposAdapter.SetSelectedItem(0, false);
							}
							else
							{
								oEquiposAdapter.ActualizarListaItems(oListEquipos);
							}
						}
					}

					dialogConfirmacion.Dismiss();
				}
				catch(Exception e)
				{
					Consola.MostrarError(e.Message, e.TargetSite.Name);
				}
			};

			Button oBtnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btncancelar);
			oBtnCancelar.Click += (a, b) => {
				dialogConfirmacion.Dismiss();
			};

			dialogConfirmacion.Show();
		}

		/// <summary>
		/// Loads the record, wires the buttons, sets oTipoEquipamiento, works out the list columns
		/// from its attributes, and fills or creates oEquiposAdapter. If pLeerEquipo is true, it
		/// then opens the barcode dialog.
		/// </summary>
		public void CargarFichaEquipos(View OldView = null, bool pLeerEquipo = false)
		{
			try
			{
				DataRow oRecogidaEntrega = null;

				if(tipoTrabajo == 1)
				{
					oRecogidaEntrega = oRecogidaNE.GetRecogida(this.IDPrincipal);
				}
				else
				{
					oRecogidaEntrega = oEntregaNE.GetEntrega(this.IDPrincipal);
				}

				busqueda_equipo_propio = false;

				// Every load starts with no pending changes on the equipment page.
				this.bHayCambiosFichaEquipos = false;
				Spinner spinnerEquipos = (Spinner)oView.FindViewById(Resource.Id.spinner_equipos);
				FlatButton oBtnAgregarEquipos = (FlatButton)oView.FindViewById(Resource.Id.btnAgregarEquipo);
				if(oBtnAgregarEquipos != null)
				{
					oBtnAgregarEquipos.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
					// Each handler is removed before it is added. Calling this method again
					// therefore never attaches a second handler to the same button.
					oBtnAgregarEquipos.Click -= this.ClickAgregarEquipos;
					oBtnAgregarEquipos.Click += this.ClickAgregarEquipos;
				}

				FlatButton oBtnAgregarEquiposCodigoBarras = (FlatButton)oView.FindViewById(Resource.Id.buttonAgregarEquipo);
				if(oBtnAgregarEquiposCodigoBarras != null)
				{
					oBtnAgregarEquiposCodigoBarras.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
					oBtnAgregarEquiposCodigoBarras.Click -= this.ClickAgregarEquiposCodigoBarras;
					oBtnAgregarEquiposCodigoBarras.Click += this.ClickAgregarEquiposCodigoBarras;
				}

				FlatButton oBtnAgregarEquiposCodigoBarras2 = (FlatButton)oView.FindViewById(Resource.Id.buttonAgregarEquipo2);
				if(oBtnAgregarEquiposCodigoBarras2 != null)
				{
					oBtnAgregarEquiposCodigoBarras2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
					oBtnAgregarEquiposCodigoBarras2.Click -= this.ClickAgregarEquiposCodigoBarras2;
					oBtnAgregarEquiposCodigoBarras2.Click += this.ClickAgregarEquiposCodigoBarras2;
				}

				FlatButton oBtnQuitarEquipo = (FlatButton)oView.FindViewById(Resource.Id.btnQuitarEquipo);
				if(oBtnQuitarEquipo != null)
				{
					oBtnQuitarEquipo.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
					oBtnQuitarEquipo.Click -= this.clickQuitarEquipo;
					oBtnQuitarEquipo.Click += this.clickQuitarEquipo;
				}


				if(oRecogidaEntrega != null)
				{
					//cogemos el codigo de control actividad
					ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oRecogidaEntrega["Codigo"]);

					int estado = 0;

					if(tipoTrabajo == 1)
					{
						estado = oRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
					}
					else
					{
						estado = oRecogidaEntrega.Field<int>("IdObjEstadoEntrega");
					}

					// States 3 and 4 make the record read-only. For example, estado 3 gives entero
					// 1, so Editable is false; estado 2 gives entero 0, so Editable is true.
					var entero = (estado == 3 || estado == 4) ? Convert.ToByte(1) : Convert.ToByte(0);

					bool Editable = (!Convert.ToBoolean(entero));

					this.bEditable = Editable;

					// A locked screen is read-only whatever the record's state.
					if(bBloqueado)
					{
						this.bEditable = false;
						Editable = false;
					}

					oBtnAgregarEquipos.Enabled = Editable;
					oBtnAgregarEquiposCodigoBarras.Enabled = Editable;
					oBtnQuitarEquipo.Enabled = Editable;
					oBtnAgregarEquiposCodigoBarras2.Enabled = Editable;

					List<DataRow> oListEquipos = new List<DataRow>();
					if(tipoTrabajo == 1)
					{
						oListEquipos = oRecogidaNE.GetEquipamientos(oRecogidaEntrega.Field<int>("IdObjeto"));
					}
					else
					{
						oListEquipos = oEntregaNE.GetEquipamientos(oRecogidaEntrega.Field<int>("IdObjeto"));
					}

					List<string> listaColumnas = new List<string>();
					List<string> listaColumnasAlias = new List<string>();

					Dictionary<int, TipoEquipamiento> oListTipoEquipamientos = new Dictionary<int, TipoEquipamiento>();

					//cargar el tipo de equipamiento
					oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString(), true);

					// si es sistema heredable cogemos los atributos del sistema
					if(oTipoEquipamiento.SistemaHeredable == 1)
					{
						// For a heritable type, the first column shows each row's equipment type.
						// Its header comes first in the alias list so the two lists stay aligned.
						listaColumnas.Add("TipoEquipamiento");
						listaColumnasAlias.Add("Tipo de Equipamiento");

						// The visible, non-general child types of this system are collected by id.
						// ContainsKey keeps any duplicate id from making Add throw.
						var lista = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto.ToString(), "sistema asc, orden asc", 0);
						foreach(TipoEquipamiento tipoEquipamiento in lista)
						{
							if(!oListTipoEquipamientos.ContainsKey(tipoEquipamiento.IdObjeto))
								oListTipoEquipamientos.Add(tipoEquipamiento.IdObjeto, tipoEquipamiento);
						}
					}

					TipoEquipamiento tipoEquipamientoAux = null;
					List<ConfTipoEq> listaAtributos = null;

					// The list columns follow the same rule as the barcode search. A heritable
					// parent supplies the attributes; otherwise the type's own attributes are
					// used.
					if(oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
					{//si es heredable cogemos los atributos
						tipoEquipamientoAux = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);

						// si el padre es sistema heredable cogemos los atributos por defecto del mismo
						if(tipoEquipamientoAux.SistemaHeredable == 1)
						{
							listaAtributos = oConfTipoEqNE.GetAll(tipoEquipamientoAux, true);
						}
						else // si no son sistema heredable el padre ni el propio probablemente se hayan añadido atributos en uno de ellos
						{
							listaAtributos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
						}
					}
					else
					{
						listaAtributos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
					}

					// The names and the header aliases are added in the same order, so index i of
					// both lists describes the same column. An attribute named "Serie" with an
					// empty alias gives the column "Serie" and the header "Serie".
					foreach(Entidades.ConfTipoEq oAtributoPorDefecto in listaAtributos)
					{
						listaColumnas.Add(oAtributoPorDefecto.NombreAtributo);
					}
					foreach(Entidades.ConfTipoEq oAtributoPorDefecto in listaAtributos)
					{
						if(oAtributoPorDefecto.Alias != "")
						{
							listaColumnasAlias.Add(oAtributoPorDefecto.Alias);
						}
						else
						{
							listaColumnasAlias.Add(oAtributoPorDefecto.NombreAtributo);
						}
					}

					// Checked rows are cleared only on a fresh load, when no previous view is
					// passed.
					if(OldView == null)
						GeneralListViewAdapter<DataRow>.ClearChecks();

					{
						// The thread only posts work to the UI thread. The list fill therefore
						// runs after this method, and after any PerformClick below, has returned.
						UIHelper.CrearProgressBar("Telrator", "Cargando equipos, por favor espere...", 0);
						new Thread(new ThreadStart(delegate
						{
							oActivity.RunOnUiThread(() =>
							{
								Global.OcultarProgressBar();
								// Once the adapter exists it is reused and only refilled. Columns,
								// aliases and the editable flag are therefore fixed by whatever
								// the first load used. The own page puts its own list's adapter
								// in oEquiposAdapter, so after it this page makes a new one.
								if(this.oEquiposAdapter is Adapters.AdaptadorCargaEquipamientoRecogidaEntrega)
								{
									this.oEquiposAdapter.ActualizarListaItems(oListEquipos);
								}
								else
								{
									// The list's editable flag comes from estado alone, so
									// bBloqueado does not change it.
									byte enteroLista = (byte)((estado == 3 || estado == 4) ? 1 : 0);

									bool editableLista = (!Convert.ToBoolean(enteroLista));
									this.oEquiposAdapter = new Adapters.AdaptadorCargaEquipamientoRecogidaEntrega(this.oActivity, oListEquipos, listaColumnas, listaColumnasAlias, editableLista, true);
									// The screen's handlers and the rows' completed check, as AdaptadorEquiposFicha hooks them.
									new AdaptadorEquiposFicha { estado = estado, oLista = new ListaEquiposFicha { oRecogidaEntrega = oRecogidaEntrega, oFicha = this } }.EnlazarEventos();
									this.oEquiposAdapter.TextoCheck = "Completado";
									((Adapters.AdaptadorCargaEquipamientoRecogidaEntrega)this.oEquiposAdapter).ItemLongClick += this.LstEquipos_ItemLongClick;

									var listEquipo = ((HorizontalScrollView)oView.FindViewById(Resource.Id.layout_Equipos)).FindViewById<LinearLayout>(Resource.Id.lista_equipamiento);

									((Adapters.AdaptadorCargaEquipamientoRecogidaEntrega)this.oEquiposAdapter).PrepareBindViewHolderAlmacen(listEquipo, ref oView, new Adapters.DataRowViewHolderCheckAlmacen(null, oActivity, this.oEquiposAdapter));

									((Adapters.AdaptadorCargaEquipamientoRecogidaEntrega)this.oEquiposAdapter).StrongClickHandler = delegate
									{
										// A strong click selects the current position again
										// through SetSelectedItem.
										if(this.oEquiposAdapter != null) this.oEquiposAdapter.SetSelectedItem(this.oEquiposAdapter.SelectedPosition, false);
									};
								}
							});
						})).Start();
					}
				}

				// The barcode dialog opens straight after loading. Its click handler runs before
				// the posted list fill.
				if(pLeerEquipo)
				{
					oBtnAgregarEquiposCodigoBarras2.PerformClick();
				}
			}
			catch(Exception e)
			{
				Consola.WriteLine(e.Message);
			}
		}
	}
}
