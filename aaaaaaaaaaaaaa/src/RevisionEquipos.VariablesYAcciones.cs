/*
 * Part of the equipment-review activity: it holds the activity's business-layer objects and screen
 * state, runs a modal progress dialog and handles toolbar and dialog actions. The progress helpers
 * share the one _progressDialog field, so the intended order is CrearProgressBar, then any number
 * of AvanzarProgressBar calls, then FinalizarProgressBar. Pickup and corrective-action selection
 * both build column and alias lists from the type's ConfTipoEq configuration and start a list
 * activity for a result under request code 2006, 2007 or 1100. Equipment is removed from a
 * corrective action only after a confirmation dialog, and saving runs Guardar on a background task
 * with SincroTimer paused until the UI thread turns it back on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using Newtonsoft.Json;
using Plugin.FirebaseCrashlytics;
using static aaaaaaaaaaaaaa.Global;
using Debug = System.Diagnostics.Debug;

namespace aaaaaaaaaaaaaa
{
	public partial class RevisionEquipos : Activity, IDisposable
	{
		#region Variables y objetos

		/// <summary>
		/// Builds a new ProgressDialog, stores it in _progressDialog and shows it. Any dialog
		/// already held in the field is replaced without being dismissed. With pMostrarAvance it is
		/// a horizontal bar that runs from 0 to pMax, and AvanzarProgressBar steps it; without it
		/// no maximum is set. Any exception while building or showing the dialog is swallowed, so
		/// the caller gets no sign that no dialog is showing.
		/// </summary>
		public void CrearProgressBar(string pTitulo, string pMensaje, int pMax, bool pMostrarAvance = true, bool pCancelable = true)
		{
			try
			{
				_progressDialog = new ProgressDialog(this) { Indeterminate = false };
				_progressDialog.SetTitle(pTitulo);
				_progressDialog.SetCancelable(pCancelable);
				_progressDialog.SetMessage(pMensaje);
				// A tap outside the dialog never closes it; when pCancelable is true, only the
				// back key can.
				_progressDialog.SetCanceledOnTouchOutside(false);
				_progressDialog.SetIcon(Resource.Mipmap.icon);
				// The "Ocultar" button appears only on a cancelable dialog without steps, which is
				// what the two-argument overload creates. CancelarProgreso only hides the dialog,
				// so FinalizarProgressBar must still be called to release it.
				if (pCancelable && !pMostrarAvance) _progressDialog.SetButton("Ocultar", CancelarProgreso);
				if (pMostrarAvance)
				{
					_progressDialog.Max = pMax;
					_progressDialog.Progress = 0;
					_progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
				}
				_progressDialog.Show();
			}
			catch (Exception)
			{

			}
		}

		/// <summary>The progress dialog's "Ocultar" button: the dialog is hidden, the work goes on.</summary>
		private void CancelarProgreso(object sender, DialogClickEventArgs e)
		{
			_progressDialog?.Hide();
		}

		/// <summary>A progress dialog without steps that the user can hide.</summary>
		public void CrearProgressBar(string pTitulo, string pMensaje)
		{
			CrearProgressBar(pTitulo, pMensaje, 0, false, true);
		}

		/// <summary>
		/// Adds one step to the bar. For a dialog created with pMax 10, ten calls fill it. The call
		/// does nothing when no dialog is held, for example after FinalizarProgressBar or when
		/// CrearProgressBar failed.
		/// </summary>
		public void AvanzarProgressBar()
		{
			try
			{
				if (_progressDialog == null) return;
				_progressDialog.Progress += 1;
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Dismisses and disposes the dialog and sets the field back to null. After that,
		/// AvanzarProgressBar does nothing and a second call here stops at the null check.
		/// </summary>
		public void FinalizarProgressBar()
		{
			try
			{

				if (_progressDialog == null) return;
				_progressDialog.Dismiss();
				_progressDialog.Dispose();
				_progressDialog = null;
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// One business-layer object per entity, created with the activity and shared by every
		/// method of this class.
		/// </summary>
		private CentroNE oCentroNE = new CentroNE();
		private PeriodicidadNE oPeriodicidadNE = new PeriodicidadNE();
		private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
		private ZonaNE oZonaNE = new ZonaNE();
		private GrupoEquipamientoNE oGrupoEquipamientoNE = new GrupoEquipamientoNE();
		private ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
		private EquipamientoNE oEquipamientoNE = new EquipamientoNE();
		private ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
		private RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new RevisionPlanificadaTecnicoNE();
		private RevisionNE oRevisionNE = new RevisionNE();
		private ObservacionRevisionClienteNE oObservacionRevisionClienteNE = new ObservacionRevisionClienteNE();
		private ObservacionRevisionTecnicoNE oObservacionRevisionTecnicoNE = new ObservacionRevisionTecnicoNE();
		private AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
		private ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
		private CapturaRevisionNE oCapturaRevisionNE = new CapturaRevisionNE();
		private ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new ValorPredefinidoAtribNE();
		private AccionValorPredefinidoAtribNE oAccionValorPredefinidoAtribNE = new AccionValorPredefinidoAtribNE(null);
		private CapturaRevisionNE oCapturaNE = new CapturaRevisionNE();
		private ConfigNE oConfigNE = new ConfigNE();
		private RecogidaNE oRecogidaNE = new RecogidaNE();
		private AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();

		private Dictionary<string, ValorPredefinidoAtrib> oDicValoresPredefinidos = new Dictionary<string, ValorPredefinidoAtrib>();
		private Dictionary<int, List<ValorPredefinidoAtrib>> oDicListValoresPredefinidos = new Dictionary<int, List<ValorPredefinidoAtrib>>();
		private Dictionary<int, ValorPredefinidoAtrib> oDicValoresPredefinidosDefecto = new Dictionary<int, ValorPredefinidoAtrib>();
		private Dictionary<int, AtributoRevision> oDicAtributosRevision = new Dictionary<int, AtributoRevision>();

		private string _obsevacion_fotos_defecto = "";
		private bool bEditable = true;
		private bool historia_con_fecha = true;
		private RevisionPlanificadaTecnico oRevisionPlanificada;
		private ZonaDetalleRevision oZonaDetalleRevision;
		private Zona oZona;
		private TipoEquipamiento oTipoEquipamiento, oTipoEquipamientoSistema, oTipoEquipamientoHijo;
		private RevisionListViewAdapter adapter, oAdapter;
		private ListView lstEquipos;
		private ProgressDialog _progressDialog;
		private Dialog dialogFiltros;
		/// <summary>
		/// The two mode flags decide in ProcesarEquipoLeido whether a read item opens for review or
		/// for editing.
		/// </summary>
		private bool _bModoEquiposInstalacion, _bModoEquiposCorrectivo, bHuboCambios, bOnCreate, bOnResult, bRestaurada, bRestaura, guardando;
		private int IdRevision, intConjunto, intCantEquipos, intSacandoFoto, tipoFecha;
		private List<Equipamiento> oListaEquipos;
		private AtributoRevision oAtributoSeleccionado;
		private List<ValorPredefinidoAtrib> oListValoresPredefinidosAtributoSeleccionado;
		private ValorPredefinidoAtrib oValorPredefinidoSeleccionado;
		private DataRow drAccionCorrectiva;
		private IMenu oMenu;
		private NAVISION_MasterMind_Config oMasterMindConfig;
		/// <summary>
		/// These fields are static, so every instance of the activity shares them and they outlive
		/// a recreated activity.
		/// </summary>
		static DateTime dFechaDesdeActual, dFechaHastaActual;
		static CancellationToken tokenTask;
		static Java.IO.File _file, _dir;
		private string strAtributoBusqueda;
		private Controles oControles;
		private DataProviderRevisionEquipos dataProviderEquipos;

		#endregion

		/// <summary>
		/// Shows or hides the from/to date labels and buttons in dialogFiltros and stores the
		/// choice in historia_con_fecha. A null event argument counts as unchecked, so it hides the
		/// controls and turns date filtering off. Invisible keeps the space of the controls in the
		/// layout. If dialogFiltros has not been built, the lookups throw and the catch ignores the
		/// error.
		/// </summary>
		private void ChkFiltrarFechas_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				bool bMarcada = false;
				if (e != null) bMarcada = e.IsChecked;
				else bMarcada = false;

				TextView txvFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
				FlatUI.FlatButton btnFechaDesde = (FlatUI.FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFiltrarPorFecha);

				TextView lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
				FlatUI.FlatButton btnFechaHasta = (FlatUI.FlatButton)dialogFiltros.FindViewById(Resource.Id.lblDateTimeHasta);

				if (bMarcada)
				{
					txvFechaDesde.Visibility = ViewStates.Visible;
					btnFechaDesde.Visibility = ViewStates.Visible;
					lblFechaHasta.Visibility = ViewStates.Visible;
					btnFechaHasta.Visibility = ViewStates.Visible;
					historia_con_fecha = true;
				}
				else
				{
					txvFechaDesde.Visibility = ViewStates.Invisible;
					btnFechaDesde.Visibility = ViewStates.Invisible;
					lblFechaHasta.Visibility = ViewStates.Invisible;
					btnFechaHasta.Visibility = ViewStates.Invisible;
					historia_con_fecha = false;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Opens ListadoEquiposRecogidaEntrega so the user can choose equipment for a pickup. Only
		/// items from the adapter list that EstaEquipoEnRecogidaRevision reports as not yet in a
		/// pickup for this planned revision, type and centre are offered. pPropio chooses request
		/// code 2006 over 2007; the filter text is the same either way. Exceptions are rethrown to
		/// the caller.
		/// </summary>
		public void SeleccionarEquiposRecogida(bool pPropio = false)
		{
			try
			{
				Intent equipos = new Intent(BaseContext, typeof(ListadoEquiposRecogidaEntrega));
				List<string> campos = new List<string>();
				List<string> alias = new List<string>();
				string tiposEquipamientos = "";

				// A local RecogidaNE is used for the checks below in place of the oRecogidaNE
				// field.
				RecogidaNE oRecogidaNE = new RecogidaNE();
				string IdsEquipos = "";
				List<Equipamiento> oListadoEquipamientos = oAdapter.GetEquipamientos();

				DataRow oRecogida = null;
				// Builds a comma list of ids. For example, with items 5, 7 and 9 where only 7 is
				// already in a pickup, the result is "5,9". If every item is already in a pickup,
				// IdsEquipos stays empty and the filter becomes "IdObjeto IN ()".
				foreach (Equipamiento oEquipamiento in oListadoEquipamientos)
				{
					if (!oRecogidaNE.EstaEquipoEnRecogidaRevision(oRevisionPlanificada.Codigo, oEquipamiento.IdObjeto, oTipoEquipamiento.IdObjeto, oRevisionPlanificada.IdObjCentro, out oRecogida))
					{
						if (IdsEquipos == "")
							IdsEquipos = oEquipamiento.IdObjeto.ToString();
						else
							IdsEquipos += "," + oEquipamiento.IdObjeto;
					}
				}

				ConfTipoEq ctpOrden = null;
				List<ConfTipoEq> oListaConfTipoEq = null;
				List<TipoEquipamiento> oListaTiposEquipamiento = new List<TipoEquipamiento>();
				TipoEquipamiento oTipoEq = oTipoEquipamiento;
				// A heritable system type gets a leading "TipoEquipamiento" column and collects
				// its visible, non-general child types. Its columns and default attribute come
				// from the system type itself.
				if (oTipoEq.SistemaHeredable == 1)
				{
					campos.Add("TipoEquipamiento");
					alias.Add("Tipo de Equipamiento");
					foreach (TipoEquipamiento oTipoEquipamientoH in oTipoEquipamientoNE.GetAll($"esGeneral=0 AND esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre={oTipoEq.IdObjeto}", "", 0))
					{
						oListaTiposEquipamiento.Add(oTipoEquipamientoH);
					}
					ctpOrden = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEq);
					oListaConfTipoEq = oConfTipoEqNE.GetAll(oTipoEq, true);
				}
				else
				{
					oListaTiposEquipamiento.Add(oTipoEq);
					oListaConfTipoEq = oConfTipoEqNE.GetAll(oTipoEq, true);
					ctpOrden = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEq);
					// A non-heritable type with no default attribute borrows the default and the
					// columns from a heritable parent. If the parent is not heritable, ctpOrden
					// stays null and no "Orden" extra is sent below.
					if (ctpOrden == null)
					{
						// A non-heritable type with no default attribute falls back to a heritable
						// parent. If there is no such parent, ctpOrden stays null and no "Orden"
						// extra is sent.
						TipoEquipamiento oTPPadre = oTipoEquipamientoNE.GetByID(oTipoEq.IdObjTipoEquipamiento_Padre.ToString(), true);
						if (oTPPadre != null && oTPPadre.SistemaHeredable == 1)
						{
							ctpOrden = oConfTipoEqNE.GetAtributoPorDefecto(oTPPadre);
							oListaConfTipoEq = oConfTipoEqNE.GetAll(oTPPadre, true);
						}
					}
				}
				foreach (TipoEquipamiento oItem in oListaTiposEquipamiento)
				{
					if (string.IsNullOrEmpty(tiposEquipamientos))
						tiposEquipamientos = oItem.IdObjeto.ToString();
					else
						tiposEquipamientos += "," + oItem.IdObjeto.ToString();
				}
				// Columns and aliases are filled in the same order, so alias i labels column i.
				// For a heritable type, both lists begin with the extra subtype entry.
				foreach (ConfTipoEq item in oListaConfTipoEq)
				{
					campos.Add(item.NombreAtributo);
				}
				foreach (ConfTipoEq item in oListaConfTipoEq)
				{
					// An alias is lowered and passed through UpperCaseFirst; an empty alias falls
					// back to the attribute name.
					if (item.Alias != "")
						alias.Add(item.Alias.ToLower().UpperCaseFirst());
					else
						alias.Add(item.NombreAtributo);
				}

				if (pPropio)
					equipos.PutExtra("Filtro", $"IdObjeto IN ({IdsEquipos})");
				else
					equipos.PutExtra("Filtro", $"IdObjeto IN ({IdsEquipos})");

				// Sorts the picker ascending by the default attribute, as "X ASC" for an attribute
				// named X.
				if (ctpOrden != null)
					equipos.PutExtra("Orden", $"{ctpOrden.NombreAtributo} ASC");
				equipos.PutExtra("Titulo", GetString(Resource.String.string_seleccione_uno_o_mas_equipos));
				equipos.PutExtra("TituloBarra", GetString(Resource.String.string_generar_recogida_equipos));
				equipos.PutExtra("IdLayoutBoton", Resource.Mipmap.iconoAgregarBoton);
				equipos.PutExtra("idTipoEquipamiento", oTipoEquipamiento.IdObjeto);
				equipos.PutExtra("IdCentro", oRevisionPlanificada.IdObjCentro);
				equipos.PutExtra("MensajeConfirmacion", GetString(Resource.String.string_genere_recogida_tipo_seleccionado_revision));
				equipos.PutStringArrayListExtra("Columnas", campos);
				equipos.PutStringArrayListExtra("ColumnasAlias", alias);
				equipos.PutExtra("AccionReturn", "generar_recogida");

				// NoHistory keeps the picker out of the back stack once the user leaves it.
				equipos.AddFlags(ActivityFlags.BroughtToFront);
				equipos.AddFlags(ActivityFlags.NoHistory);
				equipos.AddFlags(ActivityFlags.MultipleTask);
				// The picker's result comes back through the activity's OnActivityResult under
				// this request code.
				if (pPropio)
				{
					StartActivityForResult(equipos, 2006);
				}
				else
				{
					StartActivityForResult(equipos, 2007);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Routes an item found by a read. In plain review mode it opens the item's revision; in
		/// installation or corrective mode it opens the item's editor. Errors are written to the
		/// console and recorded in Crashlytics, not rethrown.
		/// </summary>
		public void ProcesarEquipoLeido(Equipamiento pEquipamiento)
		{
			try
			{
				if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
					oAdapter.EntrarARevisarEquipo(pEquipamiento);
				else
					oAdapter.AbrirPantallaEditarEquipo(pEquipamiento);
			}
			catch (Exception ex)
			{
				Datos.Consola.WriteLine(ex.Message);
				CrossFirebaseCrashlytics.Current.RecordException(ex);
			}
		}

		/// <summary>
		/// Opens ListadoEquiposConAnomalias under request code 1100 to add equipment to the
		/// corrective action in the given row, passing its centre, zone, type and id. The subtype
		/// column depends on the row's own type. The configured columns come from the activity's
		/// oTipoEquipamiento, or from that type's parent when the parent is heritable. Exceptions
		/// are rethrown.
		/// </summary>
		public void AgregarEquiposAccionCorrectiva(DataRow oAccionCorrectiva)
		{
			try
			{
				Intent equipos = new Intent(BaseContext, typeof(ListadoEquiposConAnomalias));
				List<string> camposLista = new List<string>();
				List<string> columnasAlias = new List<string>();
				if (oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString()).SistemaHeredable == 1)
				{
					camposLista.Add("TipoEquipamiento");
					columnasAlias.Add("Tipo de Equipamiento");
				}
				List<ConfTipoEq> listaCampos = null;
				oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString());
				TipoEquipamiento oTipoPadre = null;
				if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
				{
					oTipoPadre = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());
					if (oTipoPadre.SistemaHeredable == 1)
					{
						listaCampos = oConfTipoEqNE.GetAll(oTipoPadre, true);
					}
					else
					{
						listaCampos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
					}
				}
				else
				{
					listaCampos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
				}
				foreach (ConfTipoEq item in listaCampos)
				{
					camposLista.Add(item.NombreAtributo);
				}
				foreach (ConfTipoEq item in listaCampos)
				{
					if (item.Alias != "")
						columnasAlias.Add(item.Alias);
					else
						columnasAlias.Add(item.NombreAtributo);
				}

				equipos.PutStringArrayListExtra("Columnas", camposLista);
				equipos.PutStringArrayListExtra("ColumnasAlias", columnasAlias);
				equipos.PutExtra("Titulo", GetString(Resource.String.string_seleccione_uno_o_mas_equipos));
				string CodigoRevision = oAccionCorrectiva.Field<string>("CodigoRevision");
				// An action linked to a revision code asks for items with anomalies in that
				// revision. Otherwise ConAnomalias is 0, and the row's code is set to null, which
				// changes the caller's DataRow.
				if (!string.IsNullOrEmpty(CodigoRevision))
				{
					equipos.PutExtra("ConAnomalias", 1);
					equipos.PutExtra("CodigoRevision", CodigoRevision);
				}
				else
				{
					equipos.PutExtra("ConAnomalias", 0);
					equipos.PutExtra("CodigoRevision", "");
					oAccionCorrectiva.SetField<string>("CodigoRevision", null);
				}
				equipos.PutExtra("idCentro", oAccionCorrectiva.Field<int>("IdObjCentro"));
				equipos.PutExtra("idZona", oAccionCorrectiva.Field<int>("IdObjZona_Centro"));
				equipos.PutExtra("idTipoEquipamiento", oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento"));
				equipos.PutExtra("idAccionCorrectiva", oAccionCorrectiva.Field<int>("IdObjeto"));
				equipos.AddFlags(ActivityFlags.BroughtToFront);
				equipos.AddFlags(ActivityFlags.NoHistory);
				equipos.AddFlags(ActivityFlags.MultipleTask);
				StartActivityForResult(equipos, 1100);
				// A failure to turn off the transition animation is ignored here, so it does not
				// reach the outer catch after the activity has already started.
				try
				{
					OverridePendingTransition(0, 0);
				}
				catch (Exception) { }
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private static string _imageUri = "";

		/// <summary>
		/// Asks for confirmation before unlinking the adapter's selected equipment from the
		/// corrective action in drAccionCorrectiva. It returns before showing any dialog when the
		/// list is empty. Before asking, it records automatic work on the action's Codigo through
		/// ControlActividad. Errors are shown through Consola.MostrarError.
		/// </summary>
		public void clickQuitarEquipo(object sender, EventArgs ev)
		{
			try
			{
				int IDPrincipal = drAccionCorrectiva.Field<int>("IdObjeto");
				if (oAdapter.GetEquipamientos().Count <= 0) return;

				var oAcc = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
				if (oAcc != null)
					ControlActividad.RegistrarTrabajandoAutomatico(this, oAcc.Field<string>("Codigo"));

				TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
				dialogConfirmacion.SetTitle(GetString(Resource.String.string_quitar_equipamiento));
				dialogConfirmacion.SetCancelable(true);
				dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmar_quitar_equipamiento_accioncorrectiva);

				TextView txvPregunta = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txvPregunta);
				txvPregunta.Text = string.Format("¿Seguro quiere desvincular el {0} seleccionado con el correctivo actual?", Global.oConfig.NombreEquipamiento);
				Button btnQuitar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnQuitar);
				// On confirm, the link is removed using the row's revision code, or "" when that
				// column is null or DBNull. The first-attention date is then set, local changes
				// are saved and the list is reloaded, and the first remaining item is selected if
				// any remain. An exception leaves the dialog open.
				btnQuitar.Click += new EventHandler((a, b) =>
				{
					try
					{
						int IDEquipamiento = oAdapter.GetSeletectId();
						string pCodigoRevision = "";
						if (drAccionCorrectiva["CodigoRevision"] != null && drAccionCorrectiva["CodigoRevision"] != DBNull.Value)
						{
							pCodigoRevision = drAccionCorrectiva.Field<string>("CodigoRevision");
						}
						if (EliminarEquipamientoAccionCorrectiva(IDPrincipal, IDEquipamiento, pCodigoRevision))
						{
							oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
							Global.GuardarCambiosLocalesGeneralDirecto();

							if (oAccionCorrectivaNE.GetEquipamientos(IDPrincipal).Count > 0)
							{
								oAdapter.ActualizarListaEquipos();
								oAdapter.SetSelectedItem(0);
							}
							else
							{
								oAdapter.ActualizarListaEquipos();
							}
						}

						dialogConfirmacion.Dismiss();
					}
					catch (Exception e)
					{
						Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
					}
				});
				Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);
				btnCancelar.Click += new EventHandler((a, b) =>
				{
					dialogConfirmacion.Dismiss();
				});
				dialogConfirmacion.Show();
			}
			catch (Exception e)
			{
				Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
			}
		}

		static Equipamiento oEquipamientoSelected = null;
		static int posicion_actual = 0;
		static TipoEquipamiento oTipoEquipoSeleccionado = null;
		static ConfigApp oConfig = null;
		static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();

		/// <summary>
		/// Returns true once QuitarEquipo completes. A failure is rethrown, not turned into false,
		/// so callers get either true or an exception.
		/// </summary>
		private bool EliminarEquipamientoAccionCorrectiva(int idAccionCorrectiva, int idEquipamiento, string pCodigoRevision)
		{
			try
			{
				oAccionCorrectivaNE.QuitarEquipo(idAccionCorrectiva, idEquipamiento, pCodigoRevision);
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#region Acciones

		/// <summary>
		/// Handles a search or code-read result. A found item is opened for review whatever the
		/// mode, unlike ProcesarEquipoLeido. An argument of another type fails the cast and is only
		/// logged. The finally always lifts the rotation lock through QuitarFijacionRotacion.
		/// </summary>
		private void EquipoEncontrado(object sender, EventArgs arg)
		{
			try
			{
				EquipoEncontradoArgs args = (EquipoEncontradoArgs)arg;
				if (args != null && args.Equipamiento != null)
				{
					oAdapter.EntrarARevisarEquipo(args.Equipamiento);
				}
			}
			catch (Exception e)
			{
				Datos.Consola.WriteLine("Error al encontrar equipo busqueda lectura qr o codigo barras:" + e.Message);
			}
			finally
			{
				QuitarFijacionRotacion(this);
			}
		}

		private string barcode = "";

		/// <summary>
		/// Does nothing unless DataProvider reports changes. Guardar then runs on a pool task with
		/// SincroTimer off and DataService.PermitirGuardar on. The continuation runs whether
		/// Guardar returned or threw. It moves to the UI thread, turns the timer back on and, only
		/// if Guardar returned true, shows a notification whose text depends on whether sync is
		/// disconnected.
		/// </summary>
		private void GuardarRevision(object a, EventArgs b)
		{
			try
			{
				bool bGuardar = false;
				if (DataProvider.ExistenCambiosRevision())
				{
					Task.Factory.StartNew(() =>
					{
						SincroTimer.Activado = false;
						Data.DataService.PermitirGuardar = true;
						try
						{
							bool bPregunta = false;
							DateTimeOffset? dtoFechaEjecucion = null;
							bGuardar = Guardar(ref bPregunta, ref dtoFechaEjecucion, false);

						}
						catch (Exception e)
						{
							Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
						}
					}).ContinueWith((task) =>
					{
						RunOnUiThread(() =>
						{
							SincroTimer.Activado = true;

							if (bGuardar)
							{
								if (Sincronizacion.SyncroServiceCliente.Desconectado)
									showNotification("Los datos se han guardado correctamente", "Telrator");
								else
									showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator");
							}
						});
					});

				}
			}
			catch (Exception e)
			{
				Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
			}
		}

		private void Volver(object sender, EventArgs e)
		{
			clickVolver();
		}

		/// <summary>
		/// Toolbar entry for a pickup. It uses request code 2007 and swallows any error from
		/// building the picker, so a failure leaves the screen unchanged.
		/// </summary>
		private void GenerarRecogida(object sender, EventArgs e)
		{
			try
			{
				SeleccionarEquiposRecogida(false);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Adds equipment to the current corrective action, so drAccionCorrectiva must already be
		/// set. Errors rethrown by AgregarEquiposAccionCorrectiva are shown through
		/// Consola.MostrarError.
		/// </summary>
		private void AgregarEquiposCorrectivo(object s, EventArgs ev)
		{
			try
			{
				AgregarEquiposAccionCorrectiva(drAccionCorrectiva);
			}
			catch (Exception e)
			{
				Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
			}
		}

		#endregion Acciones
	}
}
