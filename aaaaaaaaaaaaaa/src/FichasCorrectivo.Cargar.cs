/*
 * Loads the general form of a corrective action into an Android view. It fetches the record row
 * for IDPrincipal and fills spinners with client, centre, zone, equipment-type, fault-type and
 * severity lists, choosing the equipment types from tipoOrdenTrabajo and a configuration id from 1
 * to 6. It then either copies the row's values into the controls and derives which controls may be
 * edited, or, when there is no row, sets defaults for a new corrective. If a previous view is
 * passed, it walks that view and the new one child by child at matching positions and copies text
 * and spinner selections across. The cargando flag is true while controls are filled, so the
 * TextChanged handlers do not mark the form as modified; click handlers for the date fields are
 * attached last, in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Graphics;
using Android.Net;
using Android.Text;

using FlatUI;
using SignaturePad;
using Plugin.FirebaseCrashlytics;


using Entidades;
using Negocio;
using Datos;


namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Static, so it is shared by every instance of the class. Cargar reads nearly all of its
        /// controls from this view, and the save-button delegate reads it again when it is clicked.
        /// </summary>
        public static View oView;
        /// <summary>
        /// Record row returned by GetAccionCorrectiva for IDPrincipal. Cargar treats null as a new
        /// corrective and takes the defaults branch. When it is not null, Cargar may fill its empty
        /// date columns.
        /// </summary>
        private DataRow oAccionCorrectiva;
        private Spinner cmbZona;
        private Spinner cmbTipoEquipamiento;
        private Spinner cmbCentro;
        /// <summary>
        /// Starts as true and is recomputed from the closed flag, the technician permission and the
        /// blocked centre once the record's state is known.
        /// </summary>
        private bool bEditable = true;
        /// <summary>
        /// True while Cargar is writing values into controls. Every TextChanged handler attached in
        /// Cargar checks it, so text set by code does not set bSeModificoGeneral.
        /// </summary>
        private bool cargando;
        private Spinner cmbCliente;
        /// <summary>
        /// Configuration mode, from 1 to 6, taken from the global configuration or from the record.
        /// It chooses how the equipment-type list is built, and the values 2, 4 and 6 hide the zone
        /// controls.
        /// </summary>
        private int IdObjConfiguracionCorrectivo;
        /// <summary>
        /// Raised only while restoring spinner selections from an old view, only for a new record
        /// (IDPrincipal is 0), and only when someone is subscribed.
        /// </summary>
        public event EventHandler<SelectItemComboEventArgs> SelectItemComboEvent;
        /// <summary>
        /// DateTime values behind the two planned-date text fields. Cargar takes them from the
        /// record, or from the current date for a new record.
        /// </summary>
        private DateTime fecha_prevista_fin_aux;
        private DateTime fecha_prevista_aux;
        private List<TipoFallo> oListTipoFallo;
        private List<Severidad> oListSeveridad;
        private TipoFalloNE oTipoFalloNE = new TipoFalloNE();
        private SeveridadNE oSeveridadNE = new SeveridadNE();
        /// <summary>
        /// Set when the technician may not create work. It keeps the notes field enabled even
        /// though every other editable field is disabled.
        /// </summary>
        private bool bSoloOservaciones;
        /// <summary>
        /// Fault type held by the record when the form was loaded, kept apart from oTipoFallo.
        /// </summary>
        private TipoFallo oTipoFalloAnterior;

        /// <summary>
        /// async void, so the caller cannot await it. Control returns to the caller at the first
        /// await that does not complete synchronously, and the form may still be filling after
        /// that. Exceptions inside the try are caught and written to the console, so they do not
        /// reach the caller.
        /// </summary>
        public async void Cargar(View oldView)
        {
            // Cleared before any control is filled by code.
            oActivity.userIsInteracting = false;

            // When no configuration record exists, a default one is built: object id 1 for order
            // type 1 and 6 for any other type. For an existing record, this value is replaced
            // further down by the record's own configuration column.
            ConfiguracionAccionCorrectiva oConfiguracionCorrectivo = new ConfiguracionAccionCorrectivaNE().Get();

            if (oConfiguracionCorrectivo == null)
            {

                oConfiguracionCorrectivo = new ConfiguracionAccionCorrectiva();
                if (tipoOrdenTrabajo == 1)
                {
                    oConfiguracionCorrectivo.IdObjeto = 1;
                }
                else
                {
                    oConfiguracionCorrectivo.IdObjeto = 6;
                }
            }

            IdObjConfiguracionCorrectivo = oConfiguracionCorrectivo.IdObjeto;

            // Reset on every load before the risk-check handler is attached.
            sMensajeRiesgo = "";

            // Removing the handler first means repeated calls to Cargar leave a single
            // subscription of FinVerificarRiesgo for this instance. Removing a handler that is not
            // subscribed has no effect.
            privoLor.Global.FinVerificaRiestgoCliente -= FinVerificarRiesgo;
            privoLor.Global.FinVerificaRiestgoCliente += FinVerificarRiesgo;

            // Declared outside the try so that the finally block, and the code after it, can
            // attach click handlers. They stay null if an exception is thrown before they are
            // looked up.
            TextView fecha_prevista = null;
            TextView fecha_fin = null;
            TextView txtFechaNotificacion = null;

            try
            {
                cargando = true; 



                // The save button belongs to the activity, not to oView. An anonymous delegate
                // cannot be detached later with -= because no reference to it is kept, so the
                // helper is called before the new delegate is attached.
                ImageView btnGuardar = (ImageView)oActivity.FindViewById(Resource.Id.imgBtnGuardarFichaGeneral);
                cEventHelper.RemoveEventHandler(btnGuardar, "Click");
                btnGuardar.Click += delegate (object sender, EventArgs e)
                {
                    // IDLayout is read when the button is clicked, not when Cargar runs, so the
                    // branch follows whatever layout is current at that moment.
                    switch (IDLayout)
                    {
                        case Resource.Layout.FichaCorrectivoGeneral:
                        case Resource.Layout.FichaCorrectivosVehiculoGeneral:
                        case Resource.Layout.FichaCorrectivoVehiculoRutinariaGeneral:
                            GuardarFichaGeneral(true, true);
                            break;
                        case Resource.Layout.FichaCorrectivosRutinariaGeneral:
                            TextView txtIDCorrectivo = (TextView)oView.FindViewById(Resource.Id.txtCorrectivo_IDCorrectivo);
                            break;
                        case Resource.Layout.FichaCorrectivosAscensores:
                            GuardarFichaGeneral(true, true);
                            break;
                        case Resource.Layout.FichaEquipo:
                            GuardarFichaEquipos(null);
                            break;

                    }
                };

                var btnConfiguracionCorrectivos = (FlatButton)oView.FindViewById(Resource.Id.btnConfiguracionCorrectivos);
                btnConfiguracionCorrectivos.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Removing before adding keeps one GuardarEvento subscription across repeated
                // loads. The same remove-then-add pattern is used for the other named handlers
                // below.
                btnConfiguracionCorrectivos.Click -= GuardarEvento;
                btnConfiguracionCorrectivos.Click += GuardarEvento;

                txtFechaNotificacion = (TextView)oView.FindViewById(Resource.Id.txtFechaNotificacion);
                fecha_prevista = (TextView)oView.FindViewById(Resource.Id.txtFechaPrevista);
                fecha_fin = (TextView)oView.FindViewById(Resource.Id.txtFechaPrevistaFin);
                TextView txtInicioTrabajoS = (TextView)oView.FindViewById(Resource.Id.txtInicioTrabajoS);

                TextView txtPersonaContactoCentro = (TextView)oView.FindViewById(Resource.Id.txtPersonaContactoCentro);
                TextView txtTelefonoContactoCentro = (TextView)oView.FindViewById(Resource.Id.txtTelefonoContactoCentro);
                TextView txtEmailContactoCentro = (TextView)oView.FindViewById(Resource.Id.txtEmailContactoCentro);

                txtReferenciaExterna = (TextView)oView.FindViewById(Resource.Id.txtReferenciaExterna);
                TextView txtObservacionesTecnicas = (TextView)oView.FindViewById(Resource.Id.txtObservacionesTecnicas);

                // FocusCampo is attached to these fields only. The planned end date and the
                // observations field do not get it.
                txtEmailContactoCentro.FocusChange += FocusCampo;
                txtInicioTrabajoS.FocusChange += FocusCampo;
                txtTelefonoContactoCentro.FocusChange += FocusCampo;
                fecha_prevista.FocusChange += FocusCampo;
                txtPersonaContactoCentro.FocusChange += FocusCampo;
                txtReferenciaExterna.FocusChange += FocusCampo;

                TextView txtDescripcionProblema = (TextView)oView.FindViewById(Resource.Id.txtDescripcionProblema);
                txtDescripcionProblema.FocusChange += FocusCampo;
                TextView txtNotas = (TextView)oView.FindViewById(Resource.Id.txtNotas);
                txtNotas.FocusChange += FocusCampo;

                // Each field gets a TextInputFilter. The external reference field is also limited
                // to 50 characters, and the length filter comes first in its array.
                txtEmailContactoCentro.SetFilters(new IInputFilter[] { new TextInputFilter() });
                txtTelefonoContactoCentro.SetFilters(new IInputFilter[] { new TextInputFilter() });
                txtPersonaContactoCentro.SetFilters(new IInputFilter[] { new TextInputFilter() });
                txtDescripcionProblema.SetFilters(new IInputFilter[] { new TextInputFilter() });
                txtReferenciaExterna.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50), new TextInputFilter() });
                txtNotas.SetFilters(new IInputFilter[] { new TextInputFilter() });

                // An empty description gets the red border. The border is switched to the normal
                // one once a saved record supplies text.
                if (txtDescripcionProblema.Text == "")
                {
                    txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.red_border_text_view_manual));
                }

                // The client list is loaded synchronously. The fault-type, severity and centre
                // lists are awaited one after another, so each query starts only after the
                // previous one ends.
                oListCliente = oClienteNE.GetAll("", "RazonSocial ASC", 0);
                oListTipoFallo = await oTipoFalloNE.GetAllAsync("", "Descripcion ASC", 0);
                oListSeveridad = await oSeveridadNE.GetAllAsync("", "Descripcion ASC", 0);
                oListCentro = await oCentroNE.GetAllAsync("", "Descripcion ASC", false);

                cmbCliente = (Spinner)oView.FindViewById(Resource.Id.txtCliente);
                // For client and centre, the last argument is true for an existing record and
                // false for a new one.
                CargarComboLista<Cliente>("Cliente", cmbCliente, oListCliente, "RazonSocial", IDPrincipal != 0);
                cmbCentro = (Spinner)oView.FindViewById(Resource.Id.txtCentro);
                CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", IDPrincipal != 0);

                cmbTipoEquipamiento = (Spinner)oView.FindViewById(Resource.Id.cmbTipoEquipamiento);

                // A null result sends the rest of the method into the new-record branch.
                oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                // codigoRevision starts as IDPrincipal and drops to 0 when the record's
                // CodigoRevision is null, DBNull or an empty string. For example, IDPrincipal 42
                // with CodigoRevision DBNull gives 0, and 42 with a non-empty code stays 42. It is
                // used only to build the last argument for the equipment-type and zone spinners.
                int codigoRevision = IDPrincipal;
                if(IDPrincipal != 0)
                {
                    if (oAccionCorrectiva["CodigoRevision"] == null || oAccionCorrectiva["CodigoRevision"] == DBNull.Value)
                    {
                        codigoRevision = 0;
                    }else if((oAccionCorrectiva["CodigoRevision"] as string) == "")
                    {
                        codigoRevision = 0;
                    }
                }

                // Zone list: for a record with a centre, only that centre's zones are loaded,
                // using a filter such as "IdObjCentro=7". For a record without a centre, any list
                // already loaded is kept, and all zones are loaded otherwise. A new record always
                // loads all zones.
                if (oAccionCorrectiva != null)
                {
                    // Called with the record's code. The finally block calls it again when the
                    // observations button exists.
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);
                    if (oAccionCorrectiva["IdObjCentro"] != DBNull.Value)
                    {
                        String sSQL = "IdObjCentro=" + oAccionCorrectiva.Field<int>("IdObjCentro");

                        oListZona = oZonaNE.GetAll(sSQL, "Descripcion ASC", 0);
                    }
                    else
                    {
                        if (oListZona == null)
                        {
                            oListZona = oZonaNE.GetAll("", "Descripcion ASC", 0);
                        }
                    }
                }
                else
                {
                    oListZona = oZonaNE.GetAll("", "Descripcion ASC", 0);
                }

                if (oAccionCorrectiva != null)
                {

                    // The record's own configuration column overrides the global one, and a DBNull
                    // value falls back to 6.
                    if (oAccionCorrectiva["IdObjConfiguracionAccionCorrectiva"] != DBNull.Value)
                    {
                        IdObjConfiguracionCorrectivo = oAccionCorrectiva.Field<int>("IdObjConfiguracionAccionCorrectiva");
                    }
                    else
                    {
                        IdObjConfiguracionCorrectivo = 6;
                    }
                    if (tipoOrdenTrabajo == 1)
                    {
                        // When the centre is the same as IdObjCentroAnterior and a list is already
                        // loaded, the empty branch keeps that list and does not query it again.
                        if (IdObjCentroAnterior != 0 && oAccionCorrectiva.Field<int>("IdObjCentro") == IdObjCentroAnterior && oListTipoEquipamiento != null)
                        {

                        }
                        else
                        {
                            // Every case asks for the types of the record's centre. Cases 1, 3 and
                            // 5 also pass the record's zone, while cases 2, 4 and 6 pass zone 0.
                            // Any value outside 1 to 6 leaves the list unchanged.
                            switch (IdObjConfiguracionCorrectivo)
                            {
                                case 1:
                                    //necesitaCentro = true, necesitaZona = true, mostrarSistema = true

                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), oAccionCorrectiva.Field<int>("IdObjZona_Centro"), true, false);
                                    // Keeps types that have SistemaHeredable set or are not a
                                    // system, so plain systems are dropped.
                                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Where(t => t.SistemaHeredable == 1 || t.Sistema == 0).ToList();
                                    break;
                                case 2:
                                    //necesitaCentro = true, necesitaZona = false, mostrarSistema = true
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), 0, true, false);
                                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Where(t => t.SistemaHeredable == 1 || t.Sistema == 0).ToList();
                                    break;
                                case 3:
                                    //necesitaCentro = false, necesitaZona = true, mostrarSistema = true
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), oAccionCorrectiva.Field<int>("IdObjZona_Centro"), true, false);
                                    // Keeps only system types, the opposite filter to cases 1 and
                                    // 2.
                                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Where(t => t.Sistema == 1).ToList();
                                    break;
                                case 4:
                                    //necesitaCentro = false, necesitaZona = true, mostrarSistema = false
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), 0, true, false);
                                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Where(t => t.Sistema == 1).ToList();
                                    break;
                                case 5:
                                    //necesitaCentro = false, necesitaZona = false, mostrarSistema = true

                                    List<TipoEquipamiento> oListTiposRaizZona = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);

                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), oAccionCorrectiva.Field<int>("IdObjZona_Centro"), true, false);
                                    // Each type is mapped to its parent root type. Types whose
                                    // parent is not in the root list drop out. The join returns
                                    // items of the root list itself, so when two children share a
                                    // parent the same instance repeats, and Distinct removes the
                                    // repeat. For example, children A and B with parent P give the
                                    // list [P].
                                    oListTipoEquipamiento = oListTipoEquipamiento.Join(oListTiposRaizZona, te => te.IdObjTipoEquipamiento_Padre, f => f.IdObjeto, (te, f) => f).Distinct().ToList();
                                    break;
                                case 6:
                                    //necesitaCentro = false, necesitaZona = false, mostrarSistema = false
                                    List<TipoEquipamiento> oListTiposRaizCentro = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);

                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oAccionCorrectiva.Field<int>("IdObjCentro"), 0, true, false);
                                    oListTipoEquipamiento = oListTipoEquipamiento.Join(oListTiposRaizCentro, te => te.IdObjTipoEquipamiento_Padre, f => f.IdObjeto, (te, f) => f).Distinct().ToList();


                                    break;
                            }
                        }
                    }
                    else
                    {
                        // For order types other than 1, only root equipment types are listed,
                        // whatever the configuration.
                        oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);

                    }

                }
                else
                {
                    if (tipoOrdenTrabajo == 1)
                    {
                        // New record, order type 1. In cases 1 to 4, a list that is already loaded
                        // is reused as it is and only re-sorted. Otherwise it is loaded; cases 3
                        // and 4 restrict the query to sistema=1.
                        switch (IdObjConfiguracionCorrectivo)
                        {
                            case 1:
                                //necesitaCentro = true, necesitaZona = true, mostrarSistema = true
                                if(oListTipoEquipamiento == null)
                                {
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1", "sistema ASC, orden ASC", 0);
                                }
                                // Select(t => t) is an identity projection. The list is ordered by
                                // Sistema and then by Orden. LINQ OrderBy is stable, so items with
                                // equal keys keep their earlier order.
                                oListTipoEquipamiento = oListTipoEquipamiento.Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
                                break;
                            case 2:
                                //necesitaCentro = true, necesitaZona = false, mostrarSistema = true
                                if (oListTipoEquipamiento == null)
                                {
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1", "sistema ASC, orden ASC", 0);

                                }
                                oListTipoEquipamiento = oListTipoEquipamiento.Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
                                break;
                            case 3:
                                //necesitaCentro = false, necesitaZona = true, mostrarSistema = true
                                if (oListTipoEquipamiento == null)
                                {
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 and sistema=1", "sistema ASC, orden ASC", 0);

                                }
                                oListTipoEquipamiento = oListTipoEquipamiento.Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
                                break;
                            case 4:
                                //necesitaCentro = false, necesitaZona = true, mostrarSistema = false
                                if (oListTipoEquipamiento == null)
                                {
                                    oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 and sistema=1", "sistema ASC, orden ASC", 0);
                                }
                                oListTipoEquipamiento = oListTipoEquipamiento.Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
                                break;
                            case 5:
                            case 6:
                                //necesitaCentro = false, necesitaZona = false, mostrarSistema = true
                                oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);
                                break;
                        }
                    }
                    else
                    {
                        oListTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND (IdObjTipoEquipamiento_Padre=0 or IdObjTipoEquipamiento_Padre=null)", "orden ASC", 0);
                    }
                }
                // The last argument is true only for an existing record with a non-empty revision
                // code.
                CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion", codigoRevision != 0);

                Spinner cmbTipoFallo = (Spinner)oView.FindViewById(Resource.Id.txtCorrectivo);
                CargarComboLista<TipoFallo>("Tipo de Correctivo", cmbTipoFallo, oListTipoFallo, "Descripcion", false);

                Spinner cmbSeveridad = (Spinner)oView.FindViewById(Resource.Id.txtNivelUrgencia);
                CargarComboLista<Severidad>("Nivel de Urgencia", cmbSeveridad, oListSeveridad, "Descripcion", false);





                if (oAccionCorrectiva != null)
                {


                    // The zone spinner is looked up and filled only for order type 1. For other
                    // order types, cmbZona keeps whatever reference an earlier load left in it.
                    if (tipoOrdenTrabajo == 1)
                    {
                        cmbZona = (Spinner)oView.FindViewById(Resource.Id.txtZona);

                        CargarComboLista<Zona>("Zona", cmbZona, oListZona, "Descripcion", codigoRevision != 0);
                    }

                    if (txtFechaNotificacion != null)
                    {
                        // bEditable is read here before it is recomputed further down, so at this
                        // point it holds its initial true or the value left by a previous load.
                        // The same control is looked up again below as txtenviadoPor, and its
                        // Enabled value is overwritten there.
                        txtFechaNotificacion.Enabled = TecnicoNE.PermitirModificarFechaNotificacion() && bEditable;
                    }


                    // The description is assigned again further down from the same column.
                    txtDescripcionProblema.Text = oAccionCorrectiva.Field<string>("descripcion");
                    if (txtDescripcionProblema.Text != "")
                    {
                        txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.borde_centro_text_view_manual));
                    }

                    var txtCodigoCorrectivo = (TextView)oView.FindViewById(Resource.Id.txtCodigoCorrectivo);
                    txtCodigoCorrectivo.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
                    txtCodigoCorrectivo.SetTypeface(null, TypefaceStyle.Bold);
                    txtCodigoCorrectivo.Text = oAccionCorrectiva.Field<string>("Codigo");

                    if (oAccionCorrectiva["observacionesTecnicas"] != DBNull.Value)
                    {
                        txtObservacionesTecnicas.Text = oAccionCorrectiva.Field<string>("observacionesTecnicas");
                    }




                    // State id 0 shows "Pendiente" in red. Ids 1 to 4 get red, gold, royal blue
                    // and dark green. Any other id shows its description and keeps the current
                    // text color.
                    int estado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    TextView estadoCorrectivo = (TextView)oView.FindViewById(Resource.Id.txtEstadoCorrectivo);
                    if (estadoCorrectivo != null)
                    {
                        if (estado != 0)
                        {
                            EstadoCorrectivo oEstadoCorrectivo = oEstadoCorrectivoNE.GetByID(estado.ToString());
                            if (oEstadoCorrectivo != null)
                            {
                                estadoCorrectivo.Text = "Estado: " + oEstadoCorrectivo.Descripcion;
                                switch (oEstadoCorrectivo.IdObjeto)
                                {
                                    case 1:
                                        estadoCorrectivo.SetTextColor(Color.Red);
                                        break;
                                    case 2:
                                        estadoCorrectivo.SetTextColor(Color.Gold);
                                        break;
                                    case 3:
                                        estadoCorrectivo.SetTextColor(Color.RoyalBlue);
                                        break;
                                    case 4:
                                        estadoCorrectivo.SetTextColor(Color.DarkGreen);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            estadoCorrectivo.SetTextColor(Color.Red);
                            estadoCorrectivo.Text = "Estado: Pendiente";
                        }
                    }

                    txtInicioTrabajoS.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(oAccionCorrectiva.Field<DateTime>("FechaRegistro"));


                    // A centre with Activo 0 sets bBloqueado and shows a message. Further down,
                    // bBloqueado disables editing and keeps the client, centre and zone buttons
                    // off.
                    oCentro = oCentroNE.GetByID(oAccionCorrectiva.Field<int>("IdObjCentro").ToString());
                    if (oCentro.Activo == 0)
                    {
                        bBloqueado = true;
                        Consola.MostrarMensaje("El centro actual esta desabilitado. Se debe activar para poder realizar las modificaciones", "", 0, true, false, false, false);
                    }

                    // Client and centre selection run only when the centre has a client id.
                    // Otherwise the client and centre buttons get no click handlers in this
                    // branch.
                    if (oCentro.IdObjCliente != null && oCentro.IdObjCliente != "")
                    {
                        oCliente = oClienteNE.GetByID(oCentro.IdObjCliente);
                        SeleccionarItemCombo<Cliente>(cmbCliente, oCentro.IdObjCliente, oListCliente, "IdObjeto");
                        SeleccionarItemCombo<Centro>(cmbCentro, oAccionCorrectiva.Field<int>("IdObjCentro").ToString(), oListCentro, "IdObjeto");


                        ImageView btnCliente = (ImageView)oView.FindViewById(Resource.Id.btnCliente);


                        // For an existing record the button is disabled, and it is enabled again
                        // only when four conditions all hold: no equipment is linked, the
                        // technician may create work, the state is below 3, and the centre is not
                        // blocked. For example, state 2 with no equipment enables it, while state
                        // 3 keeps it off.
                        if (IDPrincipal != 0)
                        {
                            btnCliente.Enabled = false;
                            if (oAccionCorrectivaNE.GetCantidadEquipamientos(IDPrincipal) == 0 && TecnicoNE.PuedeCrearTrabajo() && estado < 3 && !bBloqueado)
                            {
                                cmbCliente.Enabled = true;
                                btnCliente.Enabled = true;
                            }
                        }

                        btnCliente.Click -= this.BuscarCliente;
                        btnCliente.Click += this.BuscarCliente;


                        ImageView btnCentro = (ImageView)oView.FindViewById(Resource.Id.btnCentro);

                        // Same four conditions as for the client button, applied to the centre
                        // spinner and its button.
                        if (IDPrincipal != 0)
                        {
                            btnCentro.Enabled = false;
                            if (oAccionCorrectivaNE.GetCantidadEquipamientos(IDPrincipal) == 0 && TecnicoNE.PuedeCrearTrabajo() && estado < 3 && !bBloqueado)
                            {
                                cmbCentro.Enabled = true;
                                btnCentro.Enabled = true;
                            }
                        }

                        btnCentro.Click -= this.BuscarCentro;
                        btnCentro.Click += this.BuscarCentro;
                    }


                    if (tipoOrdenTrabajo == 1)
                    {
                        // Zone id 0 means no zone is selected, and oZona keeps its previous value.
                        if (oAccionCorrectiva.Field<int>("IdObjZona_Centro") != 0)
                        {
                            SeleccionarItemCombo<Zona>(cmbZona, oAccionCorrectiva.Field<int>("IdObjZona_Centro").ToString(), oListZona, "IdObjeto");
                            oZona = oZonaNE.GetByID(oAccionCorrectiva.Field<int>("IdObjZona_Centro").ToString());
                        }

                        var btnZona = (ImageView)oView.FindViewById(Resource.Id.btnZonaTarea);
                        // The enabling check repeats tipoOrdenTrabajo == 1, which is always true
                        // inside this block.
                        if (btnZona != null && IDPrincipal != 0)
                        {
                            btnZona.Enabled = false;
                            if (oAccionCorrectivaNE.GetCantidadEquipamientos(IDPrincipal) == 0 && TecnicoNE.PuedeCrearTrabajo() && tipoOrdenTrabajo == 1 && estado < 3 && !bBloqueado)
                            {
                                cmbZona.Enabled = true;
                                btnZona.Enabled = true;
                            }
                        }

                        btnZona.Click -= this.BuscarZona;
                        btnZona.Click += this.BuscarZona;
                    }

                    if (oAccionCorrectiva.Field<int>("IdObjTipoFallo") != 0)
                    {
                        SeleccionarItemCombo<TipoFallo>(cmbTipoFallo, oAccionCorrectiva.Field<int>("IdObjTipoFallo").ToString(), oListTipoFallo, "IdObjeto");
                        oTipoFallo = oTipoFalloNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoFallo").ToString());
                        //Guardar el anterior
                        oTipoFalloAnterior = oTipoFallo;
                    }

                    // The equipment-type spinner is selected before its Enabled value is decided,
                    // further down.
                    if (oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento") != 0)
                    {
                        SeleccionarItemCombo<TipoEquipamiento>(cmbTipoEquipamiento, oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(), oListTipoEquipamiento, "IdObjeto");
                        oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(), true);
                    }

                    if (oAccionCorrectiva.Field<int>("IdObjNivelUrgencia") != 0)
                    {
                        SeleccionarItemCombo<Severidad>(cmbSeveridad, oAccionCorrectiva.Field<int>("IdObjNivelUrgencia").ToString(), oListSeveridad, "IdObjeto");
                        oSeveridad = oSeveridadNE.GetByID(oAccionCorrectiva.Field<int>("IdObjNivelUrgencia").ToString());
                    }




                    // A DBNull date clears the text field. A stored DateTime.MinValue leaves both
                    // the text and the backing field untouched. The display is settled here,
                    // before the empty columns are filled below, so a null FechaPrevista shows an
                    // empty field even though the row then holds today's date.
                    if (oAccionCorrectiva["FechaPrevista"] != DBNull.Value && oAccionCorrectiva["FechaPrevista"] != null)
                    {
                        if (oAccionCorrectiva.Field<System.DateTime>("FechaPrevista") != System.DateTime.MinValue)
                        {
                            fecha_prevista_aux = oAccionCorrectiva.Field<System.DateTime>("FechaPrevista");
                            fecha_prevista.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(oAccionCorrectiva.Field<System.DateTime>("FechaPrevista"));
                        }
                    }
                    else
                    {
                        fecha_prevista.Text = "";
                    }


                    if (oAccionCorrectiva["FechaPrevistaFin"] != DBNull.Value && oAccionCorrectiva["FechaPrevistaFin"] != null)
                    {
                        if (oAccionCorrectiva.Field<System.DateTime>("FechaPrevistaFin") != System.DateTime.MinValue)
                        {
                            fecha_prevista_fin_aux = oAccionCorrectiva.Field<System.DateTime>("FechaPrevistaFin");
                            fecha_fin.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(oAccionCorrectiva.Field<System.DateTime>("FechaPrevistaFin"));
                        }
                    }
                    else
                    {
                        fecha_fin.Text = "";
                    }

                    // Records whether the row was Unchanged before the empty date columns are
                    // filled. Each fill is preceded by GenerarIDSincroModificacion on the row. If
                    // the row was Unchanged, AcceptChanges returns it to Unchanged afterwards. For
                    // example, a freshly loaded row with a null FechaPrevista ends Unchanged with
                    // today's date, while a row that was already Modified stays Modified.
                    bool state = true;
                    if (oAccionCorrectiva.RowState == DataRowState.Unchanged)
                    {
                        state = false;
                    }
                    if (oAccionCorrectiva["FechaPrevista"] == DBNull.Value || oAccionCorrectiva["FechaPrevista"] == null)
                    {
                        Global.GenerarIDSincroModificacion(oAccionCorrectiva, false);
                        // Null planned dates become today through ToDMY. Null closing and
                        // assignment dates become DateTime.MinValue.
                        oAccionCorrectiva.SetField<System.DateTime>("FechaPrevista", DateTime.Now.ToDMY());
                    }

                    if (oAccionCorrectiva["FechaPrevistaFin"] == DBNull.Value || oAccionCorrectiva["FechaPrevistaFin"] == null)
                    {
                        Global.GenerarIDSincroModificacion(oAccionCorrectiva, false);
                        oAccionCorrectiva.SetField<System.DateTime>("FechaPrevistaFin", DateTime.Now.ToDMY());

                    }

                    if (oAccionCorrectiva["fechacierre"] == DBNull.Value || oAccionCorrectiva["fechacierre"] == null)
                    {
                        Global.GenerarIDSincroModificacion(oAccionCorrectiva, false);
                        oAccionCorrectiva.SetField<System.DateTime>("fechacierre", DateTime.MinValue);

                    }

                    if (oAccionCorrectiva["fechaasignacion"] == DBNull.Value || oAccionCorrectiva["fechaasignacion"] == null)
                    {
                        Global.GenerarIDSincroModificacion(oAccionCorrectiva, false);
                        oAccionCorrectiva.SetField<System.DateTime>("fechaasignacion", DateTime.MinValue);
                    }

                    if (!state)
                    {
                        oAccionCorrectiva.AcceptChanges();
                    }
                    txtPersonaContactoCentro.Text = oAccionCorrectiva.Field<string>("PersonaContacto");
                    txtTelefonoContactoCentro.Text = oAccionCorrectiva.Field<string>("TelefonoContacto");
                    txtEmailContactoCentro.Text = oAccionCorrectiva.Field<string>("EmailContacto");


                    txtDescripcionProblema.Text = oAccionCorrectiva.Field<string>("descripcion");
                    txtNotas.Text = oAccionCorrectiva.Field<string>("notas");
                    txtReferenciaExterna.Text = oAccionCorrectiva.Field<string>("referenciaExterna");

                    // These handlers are attached after the texts above are assigned, so those
                    // assignments do not raise them. Edits made later set bSeModificoGeneral
                    // unless cargando is still true.
                    txtReferenciaExterna.TextChanged += delegate {
                        try
                        {
                            if (!cargando)
                            {
                                bSeModificoGeneral = true;
                            }

                        }
                        catch (Exception)
                        {

                        }
                    };

                    txtPersonaContactoCentro.TextChanged += delegate
                    {
                        try
                        {
                            if (!cargando) { bSeModificoGeneral = true; }

                        }
                        catch (Exception)
                        {

                        }
                    };
                    txtTelefonoContactoCentro.TextChanged += delegate
                    {
                        try
                        {
                            if (!cargando) { bSeModificoGeneral = true; }

                        }
                        catch (Exception)
                        {

                        }
                    };
                    txtEmailContactoCentro.TextChanged += delegate
                    {
                        try
                        {
                            if (!cargando) { bSeModificoGeneral = true; }

                        }
                        catch (Exception)
                        {

                        }
                    };
                    txtDescripcionProblema.TextChanged += delegate
                    {
                        try
                        {
                            if (!cargando) { bSeModificoGeneral = true; }

                        }
                        catch (Exception)
                        {

                        }
                    };
                    txtNotas.TextChanged += delegate
                    {
                        try
                        {
                            if (!cargando) { bSeModificoGeneral = true; }

                        }
                        catch (Exception)
                        {

                        }
                    };


                    // The description is checked again after its second assignment, so an empty
                    // saved description keeps the red border.
                    if (txtDescripcionProblema.Text == "")
                    {
                        txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.red_border_text_view_manual));
                    }



                    // The equipment-type spinner starts disabled and is enabled again only in the
                    // no-equipment branch below.
                    cmbTipoEquipamiento.Enabled = false;
                    // States 3 and 4 force cerrada to 1, whatever the column holds.
                    byte cerrada = oAccionCorrectiva.Field<byte>("cerrada");

                    if (estado == 3 || estado == 4)
                    {
                        cerrada = 1;
                    }

                    // Once any equipment is linked, equipment type, zone, centre and client are
                    // all locked.
                    if (oAccionCorrectivaNE.GetCantidadEquipamientos(IDPrincipal) > 0)
                    {
                        cmbTipoEquipamiento.Enabled = false;
                        if (tipoOrdenTrabajo == 1)
                        {
                            cmbZona.Enabled = false;
                        }
                        cmbCentro.Enabled = false;
                        cmbCliente.Enabled = false;
                    }
                    else
                    {
                        // Without linked equipment, order type 1 with an empty revision code
                        // (null, DBNull or an empty string) decides zone and equipment type
                        // separately. The zone is enabled unless cerrada is 1, the centre is
                        // blocked or the technician lacks permission. Equipment type is enabled
                        // only when cerrada is 0. For example, cerrada 2 with permission leaves
                        // the zone on and equipment type off. With a non-empty revision code both
                        // stay as set above.
                        if (tipoOrdenTrabajo == 1)
                        {
                            if (oAccionCorrectiva["CodigoRevision"] == null)
                            {
                                
                                cmbZona.Enabled = (cerrada == 1 || bBloqueado || !TecnicoNE.PuedeCrearTrabajo()) ? false : true;
                                cmbTipoEquipamiento.Enabled = (cerrada == 0 && !bBloqueado && TecnicoNE.PuedeCrearTrabajo()) ? true : false;
                            }
                            else if (oAccionCorrectiva["CodigoRevision"] == DBNull.Value)
                            {

                                cmbZona.Enabled = (cerrada == 1 || bBloqueado || !TecnicoNE.PuedeCrearTrabajo()) ? false : true;
                                cmbTipoEquipamiento.Enabled = (cerrada == 0 && !bBloqueado && TecnicoNE.PuedeCrearTrabajo()) ? true : false;
                            }
                            else if ((oAccionCorrectiva["CodigoRevision"] as string) == "")
                            {

                                cmbZona.Enabled = (cerrada == 1 || bBloqueado || !TecnicoNE.PuedeCrearTrabajo()) ? false : true;
                                cmbTipoEquipamiento.Enabled = (cerrada == 0 && !bBloqueado && TecnicoNE.PuedeCrearTrabajo()) ? true : false;
                            }
                        }
                    }


                    FlatButton btnReabrirCorrectivo = (FlatButton)oView.FindViewById(Resource.Id.btnReApertura);
                    if (btnReabrirCorrectivo != null)
                    {
                        btnReabrirCorrectivo.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // The reopen button is shown only for state 3, and its handler is attached
                        // only in that case.
                        if (estado == 3)
                        {
                            btnReabrirCorrectivo.Visibility = ViewStates.Visible;
                            btnReabrirCorrectivo.Click -= ReAbrirEvento;
                            btnReabrirCorrectivo.Click += ReAbrirEvento;
                        }
                        else
                        {
                            btnReabrirCorrectivo.Visibility = ViewStates.Gone;
                        }
                    }


                    bool able = false;

                    // cerrada 0 gives true, 1 gives false, and 2 gives true. Any other nonzero
                    // byte converts to true and gives false; for example, 5 gives false.
                    if (cerrada != 2)
                    {
                        able = !Convert.ToBoolean(cerrada);
                    }
                    else
                    {
                        able = true;
                    }

                    bEditable = able;

                    // Without permission, every field is disabled except notes, which stays
                    // enabled through bSoloOservaciones. A blocked centre also disables
                    // everything, but does not touch bSoloOservaciones.
                    if (!TecnicoNE.PuedeCrearTrabajo())
                    {
                        bEditable = false;
                        able = false;
                        bSoloOservaciones = true;
                    }

                    if (bBloqueado)
                    {
                        bEditable = false;
                        able = false;
                    }


                    cmbSeveridad.Enabled = able;
                    fecha_prevista.Enabled = able;

                    fecha_fin.Enabled = able;
                    cmbTipoFallo.Enabled = able;

                    txtDescripcionProblema.Enabled = able;
                    txtNotas.Enabled = able || bSoloOservaciones;
                    txtPersonaContactoCentro.Enabled = able;
                    txtTelefonoContactoCentro.Enabled = able;
                    txtEmailContactoCentro.Enabled = able;
                    txtReferenciaExterna.Enabled = able;

                    TextView txtnotificante = (TextView)oView.FindViewById(Resource.Id.txtMostrarNotificante);
                    if (txtnotificante != null)
                    {
                        txtnotificante.Enabled = able;
                        string mostrarNotificante = txtnotificante.Text;

                        // The first-attention date is fetched only when the field is empty, so
                        // text already in the control is kept. The string is parsed into
                        // fecha_asignacion_aux only when the fetch returns text.
                        if (mostrarNotificante == "")
                        {
                            mostrarNotificante = oAccionCorrectivaNE.GetFechaPrimeraAtencion(IDPrincipal);
                            txtnotificante.Text = mostrarNotificante;
                            if (mostrarNotificante != "")
                            {
                                fecha_asignacion_aux = mostrarNotificante.ToDateTime();
                            }
                        }


                    }

                    // Same resource id as txtFechaNotificacion, so this Enabled value replaces the
                    // one set from PermitirModificarFechaNotificacion. The notification date is
                    // fetched and parsed only when the field is empty.
                    TextView txtenviadoPor = (TextView)oView.FindViewById(Resource.Id.txtFechaNotificacion);
                    if (txtenviadoPor != null)
                    {
                        txtenviadoPor.Enabled = able;
                        string enviadoPor = txtenviadoPor.Text;

                        if (enviadoPor == "")
                        {
                            enviadoPor = oAccionCorrectivaNE.GetFechaNotificacion(IDPrincipal);
                            txtenviadoPor.Text = enviadoPor;
                            if (enviadoPor != "")
                            {
                                fecha_notificacion_aux = enviadoPor.ToDateTime();
                            }
                        }


                    }

                    int idAviso = 0;

                    if (oAccionCorrectiva["IdObjAviso"] != DBNull.Value)
                    {
                        idAviso = oAccionCorrectiva.Field<int>("IdObjAviso");
                    }

                    // When the record's notice has a linked breakdown, centre, client and zone are
                    // locked, whatever was decided above.
                    if (idAviso != 0)
                    {
                        if (new Negocio.ZALLENEX_AveriaNE().ExisteAveriaVinculadaAviso(idAviso))
                        {
                            cmbCentro.Enabled = false;
                            cmbCliente.Enabled = false;
                            cmbZona.Enabled = false;
                        }
                    }


                    {
                        // Runs for every order type. For configurations 2, 4 and 6, the zone
                        // spinner, its button and its label are hidden, and the client and centre
                        // containers get new TableLayout parameters with a layout weight of 0.13.
                        cmbZona = (Spinner)oView.FindViewById(Resource.Id.txtZona);
                        var btnZonaEquipo = (ImageView)oView.FindViewById(Resource.Id.btnZonaTarea);
                        TextView lblZona = (TextView)oView.FindViewById(Resource.Id.lblZonaCorrectivoTarea);

                        switch (IdObjConfiguracionCorrectivo)
                        {
                            case 2:
                            case 4:
                            case 6:
                                cmbZona.Visibility = ViewStates.Gone;
                                btnZonaEquipo.Visibility = ViewStates.Gone;
                                lblZona.Visibility = ViewStates.Gone;
                                float paraBilan = 0.13f;

                                LinearLayout contenedorCliente = (LinearLayout)(oView.FindViewById(Resource.Id.txtContainerCliente));
                                LinearLayout contenedorCentro = (LinearLayout)(oView.FindViewById(Resource.Id.txtContainerCentro));
                                contenedorCliente.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, paraBilan);
                                contenedorCentro.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, paraBilan);

                                break;
                        }
                        
                    }




                }
                else
                {
                    // New record: the notification, start and planned dates show the current date
                    // and time. The centre and zone spinners start disabled.
                    txtFechaNotificacion.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(DateTime.Now);

                    cmbCentro.Enabled = false;

                    if (tipoOrdenTrabajo == 1)
                    {
                        cmbZona = (Spinner)oView.FindViewById(Resource.Id.txtZona);
                        cmbZona.Enabled = false;

                        switch (IdObjConfiguracionCorrectivo)
                        {
                            case 2:
                            case 4:
                            case 6:
                                cmbZona.Visibility = ViewStates.Gone;
                                (oView.FindViewById(Resource.Id.btnZonaTarea)).Visibility = ViewStates.Gone;
                                (oView.FindViewById(Resource.Id.lblZonaCorrectivoTarea)).Visibility = ViewStates.Gone;
                                float paraBilan = 0.13f;

                                LinearLayout contenedorCliente = (LinearLayout)(oView.FindViewById(Resource.Id.txtContainerCliente));
                                LinearLayout contenedorCentro = (LinearLayout)(oView.FindViewById(Resource.Id.txtContainerCentro));
                                contenedorCliente.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, paraBilan);
                                contenedorCentro.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, paraBilan);

                                
                                break;
                        }
                    }

                    // Equipment type starts disabled for a new record. During a restore from an
                    // old view, it is enabled only after a zone is selected.
                    cmbTipoEquipamiento.Enabled = false;


                    TextView estadoCorrectivo = (TextView)oView.FindViewById(Resource.Id.txtEstadoCorrectivo);
                    estadoCorrectivo.SetTextColor(Color.Red);
                    estadoCorrectivo.Text = "Estado: Pendiente";

                    txtInicioTrabajoS.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(DateTime.Now);
                    fecha_prevista.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(DateTime.Now);
                    fecha_fin.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(DateTime.Now);


                    // The backing fields hold DateTime.Now.ToDMY(), while the text fields show the
                    // full date and time from DateTime.Now.
                    fecha_prevista_aux = DateTime.Now.ToDMY();
                    fecha_prevista_fin_aux = DateTime.Now.ToDMY();

                    txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.red_border_text_view_manual));

                    #region modificar los correctivos que se crean nuevos, tienen que quedar activados

                    //si es un nuevo
                    txtDescripcionProblema.TextChanged += this.TxtDescripcionProblema_TextChanged;
                    TipoFallo tFallo = oAccionCorrectivaNE.GetTipoFalloPorDefecto();
                    Severidad uFallo = oAccionCorrectivaNE.GetUrgenciaPorDefecto();
                    // Default fault type and urgency are selected only when the business layer
                    // returns one.
                    if (tFallo != null)
                    {
                        SeleccionarItemCombo<TipoFallo>(cmbTipoFallo, tFallo.IdObjeto.ToString(), oListTipoFallo, "IdObjeto");
                    }
                    if (uFallo != null)
                    {
                        SeleccionarItemCombo<Severidad>(cmbSeveridad, uFallo.IdObjeto.ToString(), oListSeveridad, "IdObjeto");
                    }
                    #endregion


                    ImageView btnCentro = (ImageView)oView.FindViewById(Resource.Id.btnCentro);
                    btnCentro.Click -= this.BuscarCentro;
                    btnCentro.Click += this.BuscarCentro;

                    ImageView btnCliente = (ImageView)oView.FindViewById(Resource.Id.btnCliente);
                    btnCliente.Click -= this.BuscarCliente;
                    btnCliente.Click += this.BuscarCliente;

                    ImageView btnZona = (ImageView)oView.FindViewById(Resource.Id.btnZonaTarea);
                    if (btnZona != null)
                    {
                        btnZona.Click -= this.BuscarZona;
                        btnZona.Click += this.BuscarZona;
                    }
                }

                // cargando is cleared before the copy starts, so text copied into fields whose
                // TextChanged handlers are attached above sets bSeModificoGeneral. For a new
                // record, copied description text also reaches CambiaCampo.
                if (oldView != null)
                {
                    try
                    {
                        cargando = false;
                        // The walk assumes both views have the same tree: RelativeLayout, then
                        // ScrollView, then a LinearLayout container, then LinearLayout rows, then
                        // fields. Children are paired only by index. If a cast fails because the
                        // two trees differ, the outer catch writes the message, and the remaining
                        // fields are not copied.
                        RelativeLayout vistaNueva = (RelativeLayout)oView;
                        RelativeLayout vistaAnterior = (RelativeLayout)oldView;
                        for (int nScroll = vistaAnterior.ChildCount, iScroll = 0; iScroll < nScroll; iScroll++)
                        {
                            ScrollView scrollAnterior = (ScrollView)vistaAnterior.GetChildAt(iScroll);
                            ScrollView scrollNuevo = (ScrollView)vistaNueva.GetChildAt(iScroll);
                            for (int nContenedor = scrollAnterior.ChildCount, iContenedor = 0; iContenedor < nContenedor; iContenedor++)
                            {
                                LinearLayout contenedorAnterior = (LinearLayout)scrollAnterior.GetChildAt(iContenedor);
                                LinearLayout contenedorNuevo = (LinearLayout)scrollNuevo.GetChildAt(iContenedor);
                                for (int nFila = contenedorAnterior.ChildCount, iFila = 0; iFila < nFila; iFila++)
                                {
                                    LinearLayout filaAnterior = (LinearLayout)contenedorAnterior.GetChildAt(iFila);
                                    LinearLayout filaNueva = (LinearLayout)contenedorNuevo.GetChildAt(iFila);
                                    for (int nCampo = filaAnterior.ChildCount, iCampo = 0; iCampo < nCampo; iCampo++)
                                    {
                                        View campoAnterior = filaAnterior.GetChildAt(iCampo);
                                        View campoNuevo = filaNueva.GetChildAt(iCampo);

                                        // Matches the exact runtime type name only, so subclasses
                                        // of EditText or Spinner are not copied.
                                        if (campoAnterior.GetType().ToString() == "Android.Widget.EditText")
                                        {
                                            EditText editAnterior = (EditText)campoAnterior;
                                            ((EditText)campoNuevo).SetText(editAnterior.Text, TextView.BufferType.Normal);
                                        }

                                        if (campoAnterior.GetType().ToString() == "Android.Widget.Spinner")
                                        {
                                            Spinner spinnerAnterior = (Spinner)campoAnterior;
                                            Spinner spinnerNuevo = (Spinner)campoNuevo;
                                            try
                                            {
                                                spinnerNuevo.SetSelection(spinnerAnterior.SelectedItemPosition);
                                            }
                                            catch (Exception exSeleccion)
                                            {
                                                // A failed selection is logged to the local log and
                                                // to Crashlytics, and the walk continues with the
                                                // next field.
                                                Datos.Log.RegisterException(exSeleccion);
                                                CrossFirebaseCrashlytics.Current.RecordException(exSeleccion);
                                            }
                                        }

                                        // A nested LinearLayout is walked one more level, and
                                        // EditText and Spinner children are copied the same way.
                                        if (campoAnterior.GetType().ToString() == "Android.Widget.LinearLayout")
                                        {
                                            LinearLayout grupoAnterior = (LinearLayout)campoAnterior;
                                            LinearLayout grupoNuevo = (LinearLayout)campoNuevo;
                                            for (int nElemento = grupoAnterior.ChildCount, iElemento = 0; iElemento < nElemento; iElemento++)
                                            {
                                                View elementoAnterior = grupoAnterior.GetChildAt(iElemento);
                                                View elementoNuevo = grupoNuevo.GetChildAt(iElemento);

                                                if (elementoAnterior.GetType().ToString() == "Android.Widget.EditText")
                                                {
                                                    EditText editElemento = (EditText)elementoAnterior;
                                                    ((EditText)elementoNuevo).SetText(editElemento.Text, TextView.BufferType.Normal);
                                                }

                                                if (elementoAnterior.GetType().ToString() == "Android.Widget.Spinner")
                                                {
                                                    Spinner comboAnterior = (Spinner)elementoAnterior;
                                                    Spinner comboNuevo = (Spinner)elementoNuevo;
                                                    comboNuevo.SetSelection(comboAnterior.SelectedItemPosition);
                                                    // The resource entry name of the new spinner's id
                                                    // decides whether it is the client, centre or zone
                                                    // spinner.
                                                    string nombreCombo = oView.Resources.GetResourceEntryName(comboNuevo.Id);
                                                    try
                                                    {
                                                        if (nombreCombo == "txtCliente" && comboAnterior.SelectedItemPosition != -1)
                                                        {
                                                            cmbCentro.Enabled = true;
                                                            // List index is the spinner position minus one; for
                                                            // example, position 3 picks item 2 of oListCliente.
                                                            // Selecting a client enables the centre spinner.
                                                            SelectItemComboEventArgs argsCliente = new SelectItemComboEventArgs(oListCliente[comboAnterior.SelectedItemPosition - 1]);
                                                            if (SelectItemComboEvent != null && IDPrincipal == 0)
                                                            {
                                                                SelectItemComboEvent(comboAnterior, argsCliente);
                                                            }
                                                        }

                                                        if (nombreCombo == "txtCentro" && comboAnterior.SelectedItemPosition != -1)
                                                        {
                                                            SelectItemComboEventArgs argsCentro = new SelectItemComboEventArgs(oListCentro[comboAnterior.SelectedItemPosition - 1]);
                                                            if (SelectItemComboEvent != null && IDPrincipal == 0)
                                                            {
                                                                SelectItemComboEvent(comboAnterior, argsCentro);
                                                            }
                                                            // For a new record the state stays 0, so the
                                                            // spinners are enabled unless the centre is blocked.
                                                            // States 3 and 4 lock them.
                                                            int estadoCentro = 0;
                                                            if (oAccionCorrectiva != null)
                                                            {
                                                                estadoCentro = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                                                            }
                                                            if (tipoOrdenTrabajo == 1)
                                                            {
                                                                cmbZona.Enabled = estadoCentro != 3 && estadoCentro != 4 && !bBloqueado;
                                                            }
                                                            cmbCentro.Enabled = estadoCentro != 3 && estadoCentro != 4 && !bBloqueado;
                                                        }

                                                        if (tipoOrdenTrabajo == 1 && nombreCombo == "txtZona" && comboAnterior.SelectedItemPosition != -1)
                                                        {
                                                            // Equipment type is enabled only when no equipment
                                                            // is linked and the technician may create work.
                                                            Zona zonaSeleccionada = oListZona[comboAnterior.SelectedItemPosition - 1];
                                                            if (oAccionCorrectivaNE.GetCantidadEquipamientos(IDPrincipal) == 0 && TecnicoNE.PuedeCrearTrabajo())
                                                            {
                                                                cmbTipoEquipamiento.Enabled = true;
                                                            }
                                                            SelectItemComboEventArgs argsZona = new SelectItemComboEventArgs(zonaSeleccionada);
                                                            if (SelectItemComboEvent != null && IDPrincipal == 0)
                                                            {
                                                                SelectItemComboEvent(comboAnterior, argsZona);
                                                            }
                                                            int estadoZona = 0;
                                                            if (oAccionCorrectiva != null)
                                                            {
                                                                estadoZona = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                                                            }
                                                            if (tipoOrdenTrabajo == 1)
                                                            {
                                                                cmbZona.Enabled = estadoZona != 3 && estadoZona != 4 && !bBloqueado;
                                                            }
                                                            cmbCentro.Enabled = estadoZona != 3 && estadoZona != 4 && !bBloqueado;
                                                        }
                                                    }
                                                    catch (Exception exCombo)
                                                    {
                                                        // Any exception while handling a combo is logged,
                                                        // and the remaining combo checks for that element
                                                        // are skipped.
                                                        Datos.Log.RegisterException(exCombo);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exVista)
                    {
                        Datos.Consola.WriteLine(exVista.Message);
                    }
                }

                // On the normal path cargando is cleared here, and it is also cleared in the
                // catch, so a failed load does not leave change tracking off.
                cargando = false;
            }
            catch (Exception ex)
            {
                cargando = false;
                // Only the message is written, and loading stops at the point of the exception, so
                // later controls keep their earlier state.
                Datos.Consola.WriteLine("Error al cargar correctivo:" + ex.Message);
            }
            finally
            {
                // The finally block runs even after an exception. A new record calls
                // AsignarVisibilidadColumnasTabla with false.
                if (oAccionCorrectiva == null)
                {
                    AsignarVisibilidadColumnasTabla(false);
                }

                // The date fields may still be null if the lookups were never reached, so they are
                // checked before their handlers are attached.
                if (fecha_prevista != null)
                {
                    fecha_prevista.Click -= clickFechaPrevista;
                    fecha_prevista.Click += clickFechaPrevista;
                }
                if (fecha_fin != null)
                {
                    fecha_fin.Click -= clickFechaPrevistaFin;
                    fecha_fin.Click += clickFechaPrevistaFin;
                }


                EditText fecha_atencion = (EditText)oView.FindViewById(Resource.Id.txtMostrarNotificante);
                if (fecha_atencion != null)
                {
                    fecha_atencion.Click -= clickFechaPrevistaPrimeraAtencion;
                    fecha_atencion.Click += clickFechaPrevistaPrimeraAtencion;
                }

                // The observations button is looked up on the activity. For an existing record,
                // RegistrarTrabajandoAutomatico is called a second time here.
                var btnEditarObservacionesCentro = (FlatButton)oActivity.FindViewById(Resource.Id.btnEditarObservacionesCentro);
                if (btnEditarObservacionesCentro != null)
                {
                    btnEditarObservacionesCentro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                    if(oAccionCorrectiva != null)
                    {
                        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);
                    }

                    btnEditarObservacionesCentro.Click -= clickEditarObservacionesCentro;
                    btnEditarObservacionesCentro.Click += clickEditarObservacionesCentro;
                }
            }

            // Runs after the try and finally complete, and only if the notification field was
            // found.
            if (txtFechaNotificacion != null)
            {
                txtFechaNotificacion.Click -= clickFechaNotificacion;
                txtFechaNotificacion.Click += clickFechaNotificacion;
            }
        }

        /// <summary>
        /// Subscribed in Cargar with remove-then-add, so this instance holds a single subscription
        /// to FinVerificaRiestgoCliente.
        /// </summary>
        private void FinVerificarRiesgo(object sender, EventArgs e)
        {
            // No action is defined for the end of the client's risk check.
        }

        /// <summary>
        /// Attached in Cargar only for a new record; it passes the sender and the arguments on to
        /// CambiaCampo unchanged.
        /// </summary>
        private void TxtDescripcionProblema_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CambiaCampo(sender, e);
        }

        /// <summary>
        /// Called from Cargar's finally block with false when there is no record row.
        /// </summary>
        private void AsignarVisibilidadColumnasTabla(bool pVisible)
        {
            // No column of the table is shown or hidden here.
        }
    }
}
