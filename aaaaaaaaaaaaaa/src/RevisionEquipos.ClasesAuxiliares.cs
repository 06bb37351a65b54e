/*
 * Nested helpers of the equipment-review activity that carry state between UI callbacks and
 * background tasks. In the photo flow, FotoObservaciones opens an observations dialog,
 * DialogoObservaciones reads the image bytes on accept and starts GuardadoCaptura on a background
 * task, and its continuation returns to the UI thread to close the progress bar and update the
 * gallery badge. In the bulk-review flow, ConfirmacionRevisarTodos counts already-reviewed
 * equipment and starts RevisionMasiva in the background, which reports back on the UI thread. The
 * helpers are chained by back-references (dialogo.foto, confirmacion.contexto) and reach the
 * activity through contexto.this_. FuncionesComunes supplies row filters and selectors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using Datos;
using System.Net.Http;
using AlertDialog = Android.App.AlertDialog;
using File = System.IO.File;

namespace aaaaaaaaaaaaaa
{
	public partial class RevisionEquipos : Activity
	{
		/// <summary>
		/// One instance is shared with the dialog and the saver, so clearing file or bitmapData
		/// here is seen by both.
		/// </summary>
		private sealed class FotoObservaciones
		{
			public MediaFile @file;
			public byte[] bitmapData;
			public Controles contexto;

			/// <summary>
			/// Opens the dialog only when a file was captured and otherwise just logs. Exceptions
			/// while building the dialog are swallowed. The finally ends the progress bar on every
			/// path, whether or not the dialog appears.
			/// </summary>
			internal void MostrarDialogoObservaciones()
			{
				try
				{
					if (@file != null)
					{
						DialogoObservaciones dialogo = new DialogoObservaciones();
						dialogo.foto = this;
						// Rotation stays locked while the dialog is open. It is released in the
						// finally blocks of AceptarObservaciones and CancelarObservaciones.
						Global.FijarRotacion(this.contexto.this_);
						dialogo.dialogTexto = new TelratorDialog(this.contexto.this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
						dialogo.dialogTexto.SetTitle("Observaciones de imagen");
						dialogo.dialogTexto.SetCancelable(true);
						dialogo.dialogTexto.SetContentView(Resource.Layout.DialogObservacionesEquipo);

						dialogo.edValor = (TextView)dialogo.dialogTexto.FindViewById(Resource.Id.edValorTextoDialogObs);
						dialogo.oTipoEquipoCaptura = null;
						// A SistemaHeredable of 1 stores the system type with the capture. Any
						// other value, for example 0, stores the child type.
						if (this.contexto.this_.oTipoEquipamientoSistema.SistemaHeredable == 1)
						{
							dialogo.oTipoEquipoCaptura = this.contexto.this_.oTipoEquipamientoSistema;
						}
						else
						{
							dialogo.oTipoEquipoCaptura = this.contexto.this_.oTipoEquipamientoHijo;
						}
						// A missing zone gives 0. The same value is used both when saving and in
						// the gallery count filter.
						dialogo.idZona = 0;
						if (this.contexto.this_.oZona != null)
						{
							dialogo.idZona = this.contexto.this_.oZona.IdObjeto;
						}
						((Button)dialogo.dialogTexto.FindViewById(Resource.Id.btnAceptarObsEquipo)).Click += dialogo.AceptarObservaciones;
						((Button)dialogo.dialogTexto.FindViewById(Resource.Id.btnCancelarObsEquipo)).Click += dialogo.CancelarObservaciones;
						dialogo.dialogTexto.Show();
					}
					else
					{
						Datos.Consola.WriteLine("Se cancela la foto");
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					this.contexto.this_.FinalizarProgressBar();
				}
			}

			public FotoObservaciones()
			{
			}
		}

		/// <summary>
		/// Per-dialog state. The equipment type and zone are fixed when the dialog opens, and the
		/// saver reads them from here.
		/// </summary>
		private sealed class DialogoObservaciones
		{
			public TextView edValor;
			public TipoEquipamiento oTipoEquipoCaptura;
			public int idZona;
			public Dialog dialogTexto;
			public FotoObservaciones foto;

			/// <summary>
			/// Reads the file bytes before starting the save, so the background task works only on
			/// bytes in memory. The dialog is dismissed right after the task starts, without
			/// waiting for it. The finally runs after the await, so activity registration and the
			/// rotation unlock happen even if the read throws.
			/// </summary>
			internal async void AceptarObservaciones(object a, EventArgs b)
			{
				try
				{
					GuardadoCaptura guardado = new GuardadoCaptura();
					guardado.dialogo = this;
					if (this.foto.file != null)
					{
						this.foto.bitmapData = await Global.getBytesMediaFileAsync(this.foto.file);
					}
					guardado.oCaptura = null;
					this.foto.contexto.this_.CrearProgressBar("Guardando imagen", "Por favor espere...");
					// The continuation runs whether or not GuardarCaptura throws, so
					// ActualizarGaleria always closes the progress bar.
					Task.Factory.StartNew(guardado.GuardarCaptura).ContinueWith(guardado.AlTerminarGuardado);
					this.dialogTexto.Dismiss();
				}
				catch (System.Exception e)
				{
					Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
				}
				finally
				{
					ControlActividad.RegistrarTrabajandoAutomatico(this.foto.contexto.this_, this.foto.contexto.codigo_revision);
					Global.QuitarFijacionRotacion(this.foto.contexto.this_);
				}
			}

			/// <summary>
			/// Deletes the temporary photo, disposes the media file and nulls it, then dismisses
			/// the dialog. The dismiss is repeated in finally so the dialog closes even if the
			/// deletion throws.
			/// </summary>
			internal void CancelarObservaciones(object a, EventArgs b)
			{
				try
				{
					if (this.foto.file != null)
					{
						File.Delete(this.foto.file.Path);
						this.foto.file.Dispose();
						this.foto.file = null;
					}
					if (this.dialogTexto != null)
					{
						this.dialogTexto.Dismiss();
					}
				}
				catch (Exception ex)
				{
					Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
				}
				finally
				{
					if (this.dialogTexto != null)
					{
						this.dialogTexto.Dismiss();
					}
					Global.QuitarFijacionRotacion(this.foto.contexto.this_);
				}
			}

			public DialogoObservaciones()
			{
			}
		}

		/// <summary>
		/// oCaptura stays null unless the save returns a record. That null decides whether the
		/// counter increment, local persistence, file deletion and gallery update happen.
		/// </summary>
		private sealed class GuardadoCaptura
		{
			public CapturaRevision oCaptura;
			public DialogoObservaciones dialogo;
			public Action accionUi;

			internal void GuardarCaptura()
			{
				// With null or zero-length bytes nothing is saved, so oCaptura stays null and the
				// gallery is left untouched.
				if (this.dialogo.foto.bitmapData != null && this.dialogo.foto.bitmapData.Length != 0)
				{
					// Saves only while intSacandoFoto is 0. A successful save increments it, so a
					// later call with the counter above 0 leaves oCaptura null.
					if (this.dialogo.foto.contexto.this_.intSacandoFoto == 0)
					{
						// When no equipment is selected, the revision-equipment id passed to the
						// save is 0.
						int intIdRevisionEquipo = 0;
						if (oEquipamientoSelected != null) {
							intIdRevisionEquipo = this.dialogo.foto.contexto.this_.oAdapter.GetIdRevisionEquipamiento (oEquipamientoSelected);
						}
						this.oCaptura = this.dialogo.foto.contexto.this_.oCapturaNE.GuardarNuevaCapturaEquipo(intIdRevisionEquipo,DataProvider.IdObjTecnico, 0,this.dialogo.edValor.Text, this.dialogo.foto.bitmapData, 0, this.dialogo.oTipoEquipoCaptura.IdObjeto, this.dialogo.idZona, this.dialogo.foto.contexto.this_.oRevisionPlanificada.Codigo, this.dialogo.foto.file.Path);
					}
					if (this.oCaptura != null)
					{
						// After a stored capture, the counter is bumped and local changes are
						// persisted. Then the temporary file is deleted, and deletion errors are
						// only logged.
						this.dialogo.foto.contexto.this_.intSacandoFoto++;
						Global.GuardarCambiosLocales();
						try
						{
							if (this.dialogo.foto.file != null)
							{
								File.Delete(this.dialogo.foto.file.Path);
								this.dialogo.foto.bitmapData = null;
							}
						}
						catch (Exception e)
						{
							Consola.WriteLine(e.ToString());
						}
					}
				}
			}

			/// <summary>
			/// Runs on a pool thread. Views may only be touched on the UI thread, so the update is
			/// posted with RunOnUiThread.
			/// </summary>
			internal void AlTerminarGuardado(Task task)
			{
				this.dialogo.foto.contexto.this_.RunOnUiThread(this.ActualizarGaleria);
			}

			internal void ActualizarGaleria()
			{
				this.dialogo.foto.contexto.this_.FinalizarProgressBar();
				if (this.oCaptura != null)
				{
					var ivAdjuntoPanel = this.dialogo.foto.contexto.this_.FindViewById<ImageView>(Resource.Id.imageGalleryEquipos);
					if (ivAdjuntoPanel != null)
					{
						// Counts captures for this revision, zone and system type that have no
						// equipment and no revision attribute (0 or null). The filter is built by
						// string concatenation.
						int cantidadImagenes = this.dialogo.foto.contexto.this_.oCapturaNE.GetCount("CodigoRevision='" + this.dialogo.foto.contexto.this_.oRevisionPlanificada.Codigo + "' AND IdObjZona=" + this.dialogo.idZona + " AND IdObjTipoEquipamiento = " + this.dialogo.foto.contexto.this_.oTipoEquipamientoSistema.IdObjeto + "  AND (IdObjEquipamiento=0 or IdObjEquipamiento is null) AND (IdObjAtributoRevision=0 or IdObjAtributoRevision is null)");
						// Only a positive count changes the icon. For example, 3 matching rows
						// give a light-blue tint and a bubble showing 3.
						if (cantidadImagenes > 0)
						{
							ivAdjuntoPanel.SetColorFilter(Color.LightBlue, PorterDuff.Mode.Multiply);
							Global.CrearBurbujaEnIcono(this.dialogo.foto.contexto.this_, ivAdjuntoPanel, cantidadImagenes,Resource.Drawable.BubbleImagen,21,10,11);
						}
					}
					// The stored image URI is reset only after a successful save.
					RevisionEquipos._imageUri = "";
				}
			}

			public GuardadoCaptura()
			{
			}
		}

		private sealed class ConfirmacionRevisarTodos
		{
			public Dialog dialogConfirmacion;
			public Controles contexto;

			/// <summary>
			/// Refreshes the equipment list and counts the entries whose status in the adapter
			/// dictionary is 2. Equipment missing from the dictionary counts as not reviewed. For
			/// example, 5 items with 2 at status 2 give 2 &lt; 5, so a progress dialog with Max 5
			/// is shown.
			/// </summary>
			internal void Confirmar(object a, EventArgs b)
			{
				RevisionMasiva revision = new RevisionMasiva();
				revision.confirmacion = this;
				this.dialogConfirmacion.Dismiss();
				this.contexto.this_.oListaEquipos = this.contexto.this_.oAdapter.GetEquipamientos();
				revision.revisar_todos = false;
				revision.cant_revisados = 0;
				revision.ya_revisados = false;
				var dic = this.contexto.this_.oAdapter.GetDicRevisadoEquipos();

				foreach (Equipamiento equipamiento in this.contexto.this_.oListaEquipos)
				{
					if (dic.ContainsKey(equipamiento.IdObjeto))
					{
						if (dic[equipamiento.IdObjeto] == 2)
						{
							revision.cant_revisados += 1;
						}
					}

				}

				// When every item is already reviewed no progress dialog is created, and Revisar
				// sets ya_revisados instead.
				if (revision.cant_revisados < this.contexto.this_.oListaEquipos.Count)
				{
					this.contexto.this_._progressDialog = new Android.App.ProgressDialog(this.contexto.this_)
					{
						Indeterminate = false
					};
					this.contexto.this_._progressDialog.SetTitle("Revisando equipos");
					this.contexto.this_._progressDialog.SetMessage("Revisando equipos, por favor espere...");
					this.contexto.this_._progressDialog.Max = this.contexto.this_.oListaEquipos.Count;
					this.contexto.this_._progressDialog.SetCancelable(false);
					this.contexto.this_._progressDialog.Progress = 0;
					this.contexto.this_._progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
					this.contexto.this_._progressDialog.Show();
				}

				// These are reset before the task starts because RevisarTodos fills them by ref.
				revision.bMostrarMensajeRevisionParcial = false;
				revision.oListAtributosFaltan = new List<string>();
				revision.sAtributosQueFaltan = "";
				Task.Factory.StartNew(revision.Revisar).ContinueWith(revision.AlTerminarRevision);
			}

			internal void Cancelar(object sender, EventArgs e)
			{
				this.dialogConfirmacion.Dismiss();
			}

			public ConfirmacionRevisarTodos()
			{
			}
		}

		/// <summary>
		/// Carries the bulk-review results from the background task to the UI-thread report.
		/// </summary>
		private sealed class RevisionMasiva
		{
			public int cant_revisados;
			public bool revisar_todos;
			public List<string> oListAtributosFaltan;
			public bool bMostrarMensajeRevisionParcial;
			public bool ya_revisados;
			public string sAtributosQueFaltan;
			public ConfirmacionRevisarTodos confirmacion;
			public Action accionUi;

			internal void Revisar()
			{
				// Uses the same comparison as Confirmar. RevisarTodos gets the list and the flag
				// by ref so it can add missing attribute names and mark partial-only equipment.
				if (this.cant_revisados < this.confirmacion.contexto.this_.oListaEquipos.Count)
				{
					this.revisar_todos = this.confirmacion.contexto.this_.RevisarTodos(ref this.oListAtributosFaltan, ref this.bMostrarMensajeRevisionParcial);
				}
				else
				{
					this.ya_revisados = true;
				}
			}

			internal void AlTerminarRevision(Task task)
			{
				this.confirmacion.contexto.this_.RunOnUiThread(this.MostrarResultado);
			}

			/// <summary>
			/// When the items were not all reviewed beforehand, FinRevisarTodos is called whatever
			/// RevisarTodos returned. Messages are shown only when it returned true.
			/// </summary>
			internal void MostrarResultado()
			{
				if (!this.ya_revisados)
				{
					if (this.revisar_todos)
					{
						// A failed local save shows the warning and skips the attribute and
						// completion messages.
						bool bGuardadoCorrecto = Global.GuardarCambiosLocales();
						if (!bGuardadoCorrecto)
						{
							Consola.MostrarMensaje("Hubo un problema al guardar los datos en el dispositivo. No sigua realizando la revision si sigue recibiendo este mensaje y reinicie la aplicación", "Telrator", 0, true, false, false, false);
						}
						else
						{
							if (this.oListAtributosFaltan.Count > 0)
							{
								// Removes duplicate names, since several items can lack the same
								// attribute, then prefixes each name with a newline. For example,
								// ["A","B","A"] becomes a newline followed by A, then a newline
								// followed by B.
								this.oListAtributosFaltan = this.oListAtributosFaltan.Select(a => a).Distinct().ToList<string>();
								foreach (string attrib in this.oListAtributosFaltan)
								{
									this.sAtributosQueFaltan = this.sAtributosQueFaltan + System.Environment.NewLine + attrib;
								}
								Consola.MostrarMensajeConScroll(string.Concat(new string[]
								{
									"Algunos equipos no pudieron ser marcados como revisados",
									System.Environment.NewLine,
									System.Environment.NewLine,
									"Se han encontrado los siguientes atributos pendientes de informar: ",
									System.Environment.NewLine,
									this.sAtributosQueFaltan
								}), "Telrator",0,true,false,false,false);

							}
							else
							{
								Consola.MostrarMensaje("La revision de todos los equipos se ha completado","TELRATOR",0,true,false,false,false);
							}
							// This message is shown in addition to the completion or
							// missing-attribute message.
							if (this.bMostrarMensajeRevisionParcial)
							{
								Consola.MostrarMensajeConScroll("Algunos equipos no pudieron ser marcados como revisados porque solo pueden ser revisados de manera parcial desde la App","",0,true,false,false,false);
							}
						}
					}
					this.confirmacion.contexto.this_.FinRevisarTodos();
				}
				else
				{
					Consola.MostrarMensaje("Todos los equipos ya se encuentran revisados", "Telrator",0,true,false,false,false);
				}
			}

			public RevisionMasiva()
			{
			}
		}

		/// <summary>
		/// Of the static members, only Instancia is assigned here. Its methods are the row
		/// predicates and selectors.
		/// </summary>
		[Serializable]
		private sealed class FuncionesComunes
		{
			public static EventHandler<RaiseThrowableEventArgs> ManejadorExcepcion;

			public static Func<DataRow, bool> FiltroFila1;

			public static Func<string, string> SelectorTexto;

			public static Func<Equipamiento, int> SelectorEquipamiento;

			public static EventHandler<AdapterView.ItemSelectedEventArgs> ManejadorSeleccionItem;

			public static Func<Revision, int> SelectorRevision;

			public static Func<ValorPredefinidoAtrib, bool> FiltroValorPredefinido;

			public static Func<DataRow, bool> FiltroFila2;

			public static Func<DataRow, bool> FiltroFila3;

			public static Func<DataRow, bool> FiltroFila4;

			public static Func<DataRow, bool> FiltroFila5;

			public static SincroTimer.SincroEventHandler ManejadorSincro;

			public static readonly RevisionEquipos.FuncionesComunes Instancia = new RevisionEquipos.FuncionesComunes();

			public FuncionesComunes()
			{
			}

			/// <summary>
			/// Persists local changes when a throwable is raised, and swallows any exception so the
			/// handler itself cannot throw.
			/// </summary>
			internal void GuardarAlLanzarExcepcion(System.Object sender, RaiseThrowableEventArgs args)
			{
				try
				{
					Global.GuardarCambiosLocales();
				}
				catch (System.Exception)
				{
				}
			}

			/// <summary>
			/// A row is current when it is neither Detached nor Deleted. Reading the current values
			/// of a Deleted row throws in ADO.NET, so this check must come before any field access.
			/// EsFilaVigente2 and EsFilaVigente3 apply the same test.
			/// </summary>
			internal bool EsFilaVigente(DataRow dataRow)
			{
				return dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted);
			}

			internal string Identidad(string a)
			{
				return a;
			}

			internal int IdEquipamiento(Equipamiento e)
			{
				return e.IdObjeto;
			}

			internal int IdRevision(Revision r)
			{
				return r.IdObjeto;
			}

			internal bool EsValorPorDefecto(ValorPredefinidoAtrib va)
			{
				// Compares Defecto with the byte value 1 through Equals.
				return va.Defecto.Equals((byte)1);
			}

			internal bool EsFilaVigente2(DataRow dataRow)
			{
				return dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted);
			}

			/// <summary>
			/// Compares tipoaveria with the literal string "NULL", not with DBNull, and requires
			/// ValorRevision to be DBNull.
			/// </summary>
			internal bool EsAtributoSinRevisar(DataRow x)
			{
				return Equals(x["tipoaveria"], "NULL") && x["ValorRevision"] == DBNull.Value;
			}

			internal bool EsFilaVigente3(DataRow dataRow)
			{
				return dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted);
			}

			/// <summary>
			/// True when ValorRevision holds a value or tipoaveria is the string "NULL".
			/// </summary>
			internal bool EsAtributoRevisado(DataRow x)
			{
				return x["ValorRevision"] != DBNull.Value || Equals(x["tipoaveria"], "NULL");
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private partial struct EstadoOnCreate
		{
			public int estado;

			public AsyncVoidMethodBuilder builder;

			public RevisionEquipos this_;

			public Bundle bundle;

			private TaskAwaiter<bool> awaiter;
		}
	}
}
