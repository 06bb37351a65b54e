// The second copy of RevisionEquipos.OnCreate (the "Revision" layout);
// RevisionEquipos.OnCreate.cs holds the fullest one ("EquiposListado"). Left out of the build (see the csproj).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Datos;
using Entidades;
using Android.Views;
using System.Globalization;
using Negocio;
using Plugin.Media;
using Xamarin.Essentials;


namespace aaaaaaaaaaaaaa
{
	public partial class RevisionEquipos : Activity
    {
        /// <summary>
        /// Loads the zone, zone detail, planned revision and system from the intent ids, then wires
        /// the back, centre, calendar and alert controls.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            try
            {
                // Lookups must be loaded before the lookup lists below are read.
                DataProvider.WaitCargarLookup();

                SetContentView(Resource.Layout.Revision);

                oCulture = new CultureInfo("es-ES");

                int IdZona = Intent.GetIntExtra("IdZona", 0);

                int IdZonaDetalle = Intent.GetIntExtra("IdZonaDetalle", 0);

                int IdObjTipoEquipamientoSistema = Intent.GetIntExtra("IdObjTipoEquipamientoSistema", 0);



                IdRevision = Intent.GetIntExtra("IdRevision", 0);

                ZonaNE oZonaNE = new ZonaNE();

                oZona = oZonaNE.GetByID(IdZona.ToString());

                oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();

                oZonaDetalleRevision = (ZonaDetalleRevision)await oZonaDetalleRevisionNE.GetByIDAsync(IdZonaDetalle.ToString());
                RevisionPlanificadaNE oRevisionPlanificadaNE = new RevisionPlanificadaNE();

                // The planned revision is found through the zone detail, not from the IdRevision
                // extra.
                oRevisionPlanificada = (RevisionPlanificadaTecnico)oRevisionPlanificadaNE.GetByID(oZonaDetalleRevision.IdObjRevision.ToString());

                oTipoEquipamientoNE = new TipoEquipamientoNE();

                oTipoEquipamientoSistema = oTipoEquipamientoNE.GetByID(Intent.GetIntExtra("IdObjTipoEquipamientoSistema", 0).ToString());


                Button btnAtras = (Button)FindViewById(Resource.Id.btnAtras);

                btnAtras.Click += (a, b) =>
                {
                    this.clickVolver();

                };

                List<Lookup> oListAlerta = new List<Lookup>();

                List<Lookup> oListDisponibilidad = new List<Lookup>();

                List<Lookup> oListEstadoPreventivo = new List<Lookup>();

                List<Lookup> oListEstadoPreventivo2 = new List<Lookup>();

                List<Lookup> oListRiesgoCorrectivo = new List<Lookup>();




                LookupNE oLookupNE = new LookupNE();
                // Only alert lookups of the previous zone-detail category whose Valor is the alert
                // constant are used to fill the alert dialog.
                oListAlerta = oLookupNE.GetAll("IdCategoria=" + Constantes.Categorias.PREVIO_ZONADETALLEREVISION + " AND Valor='" + Constantes.Lookup.ALERTA + "'");
                oListDisponibilidad = oLookupNE.GetAll("IdCategoria=" + ZonaDetalleRevision.CATEGORIA_DISPONIBILIDAD + "");
                oListEstadoPreventivo = oLookupNE.GetAll("IdCategoria=" + ZonaDetalleRevision.CATEGORIA_ESTADO_PREVENTIVO + "");
                oListEstadoPreventivo2 = oLookupNE.GetAll("IdCategoria=" + ZonaDetalleRevision.CATEGORIA_ESTADO_PREVENTIVO + "");

                oListRiesgoCorrectivo = oLookupNE.GetAll("IdCategoria=" + ZonaDetalleRevision.CATEGORIA_RIESGO_CORRECTIVO + "");

                btnAbrirCentro.Click += (aa, ee) =>
                {
                    AbrirCentro();
                };

                txtCentroSeccion.Text = oRevisionPlanificada.Centro.Codigo + " - " + oRevisionPlanificada.Centro.Descripcion;


                // A zone detail that already has a server revision id is always flagged for detail
                // review. If attribute data is loaded, a detail that is not fully reviewed is
                // flagged as well.
                if (oZonaDetalleRevision.IdObjRevisionServidor != 0)
                {
                    _bRevisarDetalle = true;
                }

                oRevisionNE = new RevisionNE();
                if (DetalleRevisionListViewAdapter.ListaAtributos != null)
                {
                    if (!oZonaDetalleRevision.EsTotalmenteRevisada())
                    {
                        _bRevisarDetalle = true;
                    }
                }


                oPeriodicidadNE = new PeriodicidadNE();

                oGrupoEquipamientoNE = new GrupoEquipamientoNE();

                obtenerFechaCalendario();

                Button btnFechaCalendario = (Button)FindViewById(Resource.Id.btnCalendarioSistema);

                btnFechaCalendario.Click += delegate
                {
                    MostrarCalendario();
                };

                ramaSeleccionada = new RamaArbolConductos();


                oListaEquipos = await oAdapter.GetEquipamientosSistema();

                oAtributoRevisionNE = new AtributoRevisionNE();

                adapter = new RevisionListViewAdapter(this, oAdapter, oZonaDetalleRevision, oZona, oTipoEquipamientoSistema);

                // The selected equipment is static, so it is cleared here and a selection from an
                // earlier screen does not carry over.
                RevisionEquipos.oEquipamientoSelected = null;

                // The alert dialog sets the zone alert, its deadline and observations, then saves
                // the zone detail.
                txtAlertaRevision.Click += (aaa, bbb) =>
                {

                    // Rotation stays fixed while the dialog is open.
                    Global.FijarRotacion(this);

                    Dialog dialogCambiarEstado = new TelratorDialog(this);

                    dialogCambiarEstado.SetTitle("Telrator");

                    dialogCambiarEstado.SetCancelable(true);

                    dialogCambiarEstado.SetContentView(Resource.Layout.CambiarEstadoRevision);
                    TextView lblFechaLimite = (TextView)dialogCambiarEstado.FindViewById(Resource.Id.lblFechaLimite);

                    Spinner spAlertaRevision = (Spinner)dialogCambiarEstado.FindViewById(Resource.Id.spCalifAlerta);


                    txtFecLimite = (TextView)dialogCambiarEstado.FindViewById(Resource.Id.txtFecLimite);

                    txtFecLimite.TextChanged += (ss, ee) =>
                    {
                        // Days left = ceil(deadline + 1 day − now), plus one when that is not
                        // negative. Example: a deadline of today with the time now 10:00 gives
                        // ceil(0.58) = 1, shown as "2 d.". A past deadline gives a negative value
                        // with no extra day added.
                        double dDiasRestantes = Math.Ceiling((oConvertirNumerosK.convertirFecha(txtFecLimite.Text).AddDays(1).ToLocalTime() - DateTime.Now).TotalDays);
                        if (dDiasRestantes >= 0)
                        {
                            dDiasRestantes += 1;
                        }
                        lblFechaLimite.Text = dDiasRestantes + " d.";
                    };


                    spAlertaRevision.ItemSelected += (ss, ee) =>
                    {
                        TextView sender = (TextView)dialogCambiarEstado.FindViewById(Resource.Id.txtFecLimite);
                        sender.Focusable = true;
                        sender.FocusableInTouchMode = true;

                        // Position 0 means no alert. The date is cleared and the deadline controls
                        // are hidden. Any other position shows them.
                        if (spAlertaRevision.SelectedItemPosition == 0)
                        {

                            txtFecLimite.Text = "";
                            dialogCambiarEstado.FindViewById(Resource.Id.btnFecLimite).Visibility = ViewStates.Invisible;
                            dialogCambiarEstado.FindViewById(Resource.Id.linearLayoutLimite).Visibility = ViewStates.Invisible;

                        }
                        else
                        {
                            dialogCambiarEstado.FindViewById(Resource.Id.btnFecLimite).Visibility = ViewStates.Visible;
                            dialogCambiarEstado.FindViewById(Resource.Id.linearLayoutLimite).Visibility = ViewStates.Visible;

                        }
                    };

                    // A stored alert preselects the spinner and shows the deadline. This
                    // assignment is overwritten below by the local-time form of the same date.
                    if (oZonaDetalleRevision.IdObjLookupAlerta != 0)
                    {
                        spAlertaRevision.SetSelection(oConvertirNumerosK.buscarPosicionComboLookupId(oListAlerta, oZonaDetalleRevision.IdObjLookupAlerta));
                        dialogCambiarEstado.FindViewById(Resource.Id.btnFecLimite).Visibility = ViewStates.Visible;

                        dialogCambiarEstado.FindViewById(Resource.Id.linearLayoutLimite).Visibility = ViewStates.Visible;

                        txtFecLimite.Text = oZonaDetalleRevision.FechaLimite.GetValueOrDefault().ToShortDateString();
                    }
                    else
                    {
                        dialogCambiarEstado.FindViewById(Resource.Id.btnFecLimite).Visibility = ViewStates.Invisible;

                        dialogCambiarEstado.FindViewById(Resource.Id.linearLayoutLimite).Visibility = ViewStates.Invisible;
                    }


                    // A new converter is created here. The dialog handlers use it after the dialog
                    // opens.
                    oConvertirNumerosK = new ConversionNumero();

                    System.Nullable<DateTimeOffset> fDisponibleHasta = null;


                    if (oZonaDetalleRevision.FechaLimite != null)
                    {
                        fDisponibleHasta = new DateTimeOffset(oZonaDetalleRevision.FechaLimite.GetValueOrDefault().ToLocalTime());
                        txtFecLimite.Text = fDisponibleHasta.GetValueOrDefault().DateTime.ToShortDateString();
                    }


                    Button btnOk = (Button)dialogCambiarEstado.FindViewById(Resource.Id.btnOkSelEstado);

                    btnOk.Click += (aa, ee) =>
                    {
                        try
                        {
                            EditText txtObservacionesRevision = (EditText)dialogCambiarEstado.FindViewById(Resource.Id.txtObservaciones);

                                // SelectedItemId is used as the index into oListAlerta, so the
                                // spinner has to list the alerts in that list's order.
                                oZonaDetalleRevision.IdObjLookupAlerta = (int)oConvertirNumerosK.convertirlookupIdLetraANumero(oListAlerta[(int)spAlertaRevision.SelectedItemId].IdObjeto);

                                // An empty date box leaves fDisponibleHasta as it was loaded from
                                // the stored deadline.
                                if (!String.IsNullOrEmpty(txtFecLimite.Text.Trim()))
                                {
                                    fDisponibleHasta = new DateTimeOffset(oConvertirNumerosK.convertirFecha(txtFecLimite.Text));
                                }

                                oZonaDetalleRevision.FechaLimite = fDisponibleHasta;



                                oZonaDetalleRevision.Observaciones = txtObservacionesRevision.Text;
                                
                                // The change is recorded as modified before the zone detail is
                                // saved.
                                Global.guardarRegistroCadaCambio(this, ZonaDetalleRevision.TABLA, oZonaDetalleRevision.IdObjeto, oZonaDetalleRevision.Version, DetalleRevisionListViewAdapter.ESTADO_MODIFICADO, true, oRevisionPlanificada.Codigo);
                                
                                
                                
                                oZonaDetalleRevision.InsertSelectedFieldsLookup();

                                oZonaDetalleRevision.Save();

                                // The revisar-ahora alert value also triggers an immediate review
                                // of the zone's equipment.
                                if (oZonaDetalleRevision.IdObjLookupAlerta == VALOR_REVISAR_AHORA)
                                {
                                    RevisarAhora(oZonaDetalleRevision, oZona.IdObjeto, oRevisionPlanificada.IdObjCentro, oZonaDetalleRevision.IdObjZona, oAdapter);
                                }


                                TextView lblAlerta = (TextView)this.FindViewById(Resource.Id.txtAlertaRevision);
                                TextView lblFechaLimite = (TextView)this.FindViewById(Resource.Id.lblFechaLimite);


                                // The screen's alert and days labels are refreshed from the saved
                                // values, not from the dialog.
                                lblAlerta.Text = oZonaDetalleRevision.CalcularCalificacionLetrasZona(oZonaDetalleRevision.IdObjLookupAlerta);




                                if (!String.IsNullOrEmpty(txtFecLimite.Text.Trim()))
                                {
                                    lblFechaLimite.Text = oZonaDetalleRevision.CalcularDiasRevision(txtFecLimite.Text) + " d.";
                                }
                                else
                                {
                                    lblFechaLimite.Text = "";

                                }
                            

                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarMensaje(ex.Message, "Telrator");

                        }

                        // The dialog closes even when saving throws. The error has already been
                        // shown by then.
                        dialogCambiarEstado.Dismiss();
                    };


                    Button btnCancelarCalifRevision = (Button)dialogCambiarEstado.FindViewById(Resource.Id.btnCancelarSelEstado);

                    btnCancelarCalifRevision.Click += (aa, ee) =>
                    {
                        dialogCambiarEstado.Dismiss();
                    };

                    dialogCambiarEstado.Show();

                };

                cambiarColoresTextoCalificacion();

                // Records activity on the revision when the screen opens.
                ControlActividad.RegistrarTrabajandoAutomatico(this, oRevisionPlanificada.Codigo);

                oEquipamientoNE = new EquipamientoNE();
                oRevisionNE = new RevisionNE();

                oAtributoRevisionNE = new AtributoRevisionNE();

            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje("Ocurrio un error al ingresar a la revision. Error: " + ex.Message, "Telrator");
            }
        }
    }
}
