/*
 * Fills the general data page of a pickup or delivery from its stored row, or prepares an empty
 * page for a new job, and decides which fields the user may still edit. Instanciar loads the
 * client, centre, warehouse and equipment type lists, reads the row chosen by tipoTrabajo and
 * IDPrincipal, fills the combos and text fields, and locks fields by job state, equipment count,
 * centre activity and technician rights. While it runs, cargando is true so the TextChanged
 * handlers it attaches leave bSeModificoGeneral alone. When an earlier view is passed, the values
 * shown there are copied into the new view tree by position. Several results land in static fields
 * (oCentro, oAlmacen, oCliente, oTipoEquipamiento, bBloqueado), and clickEditarObservacionesCentro
 * later reads oCentro and oTipoEquipamiento.
 */
using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using System.Linq;
using FlatUI;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Row of the pickup or delivery being shown. It stays null for a new job or when no row is
        /// found, and that null decides which branch of Instanciar runs and whether its finally
        /// block hides the QR, OK and KO buttons.
        /// </summary>
        DataRow oRecogidaEntrega = null;
        /// <summary>
        /// True while Instanciar fills the form. Every exit path of Instanciar sets it back to
        /// false: the normal end, the catch, and the start of the oldView copy.
        /// </summary>
        bool cargando = false;
        /// <summary>
        /// Set by Instanciar for an existing row: false when the job state is 3 or 4, when
        /// TecnicoNE.PuedeCrearTrabajo() returns false, or when bBloqueado is set, and true
        /// otherwise. For a new job it keeps its previous value.
        /// </summary>
        public bool bEditable = true;
        Spinner cmbCliente, cmbCentro, cmbAlmacen, cmbTipoEquipamiento;
        ClienteNE oClienteNE = new ClienteNE();
        AlmacenNE oAlmacenNE = new AlmacenNE();
        /// <summary>
        /// Set when the technician may not create jobs. It keeps txtObservacion enabled while the
        /// other fields are locked.
        /// </summary>
        bool bSoloOservaciones = false;
        /// <summary>
        /// Planned start date read from the row, or the ToDMY value of the current time for a new
        /// job. fecha_prevista_fin_aux plays the same part for the end date.
        /// </summary>
        DateTime fecha_prevista_aux;
        /// <summary>
        /// Builds the page in order: wire the save buttons, load the lists, read the row, fill and
        /// lock the fields, copy values from oldView if one is given, then attach the date and
        /// notes handlers in finally. Being async void, it cannot be awaited by callers. Any
        /// exception that reaches the outer catch is only written to the console.
        /// </summary>
        public async void Instanciar(View oldView)
        {
            // Declared outside the try so the finally block can still attach the date pickers when
            // loading fails after these views were found.
            TextView txtFechaPrevista = null;
            TextView txtFechaPrevistaFin = null;
            try
            {
                cargando = true;

                ((ImageView)oActivity.FindViewById(Resource.Id.save_icon_header)).Click -= GuardarCabeceraEvento;
                ((ImageView)oActivity.FindViewById(Resource.Id.save_icon_header)).Click += GuardarCabeceraEvento;

                var guardar = (FlatButton)oView.FindViewById(Resource.Id.bt_guardar);
                guardar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Each handler is removed before it is added, so calling Instanciar again on the
                // same view does not make one tap save twice.
                guardar.Click -= GuardarEvento;
                guardar.Click += GuardarEvento;

                //set datos fecha de prevista de recogida
                txtFechaPrevista = (TextView)oView.FindViewById(Resource.Id.txtFechaPrevista);
                txtFechaPrevistaFin = (TextView)oView.FindViewById(Resource.Id.txtFechaPrevistaFin);
                TextView txtFechaRegistro = (TextView)oView.FindViewById(Resource.Id.txtFechaRegistro);
                txtFechaRegistro.FocusChange += FocusCampo;
                txtFechaPrevista.FocusChange += FocusCampo;
                                                                
                TextView txtDescripcion = (TextView)oView.FindViewById(Resource.Id.txtDescripcion);
                txtDescripcion.FocusChange -= FocusCampo;
                txtDescripcion.FocusChange += FocusCampo;
                //Para filtrar las teclas prohibidas
                txtDescripcion.SetFilters(new IInputFilter[] { new TextInputFilter() });
                
                TextView txtObservacion = (TextView)oView.FindViewById(Resource.Id.txtObservacion);
                txtObservacion.FocusChange -= FocusCampo;
                txtObservacion.FocusChange += FocusCampo;
                //Para filtrar las teclas prohibidas
                txtObservacion.SetFilters(new IInputFilter[] { new TextInputFilter() });
                
                // An empty description shows the input_obligatorio background. The row branch
                // switches it to input_selector once it has loaded text.
                if (txtDescripcion.Text == "")
                {
                    txtDescripcion.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.input_obligatorio));
                }
         
                // The client and centre lists are read on every call. The warehouse list is
                // reloaded only when it is null or empty, so an earlier non-empty list is reused.
                oListCliente = await oClienteNE.GetAllAsync("", "RazonSocial ASC");
                oListCentro = await oCentroNE.GetAllAsync("", "Descripcion ASC", false);
                if (oListAlmacen == null) { oListAlmacen = await oAlmacenNE.GetAllAsync("", "descripcion asc"); }
                else
                    if (oListAlmacen.Count == 0) oListAlmacen = await oAlmacenNE.GetAllAsync("", "descripcion asc");
              
            // A tipoTrabajo of 1 reads a pickup through oRecogidaNE; any other value reads a
            // delivery through oEntregaNE. A null result sends the code down the new-job branch.
            if (tipoTrabajo == 1) { oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal); }
            else { oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal); }
       

            cmbCliente = (Spinner)oView.FindViewById(Resource.Id.cmbCliente);
            // The last argument is true for an existing job (IDPrincipal not 0). The warehouse
            // combo always passes false.
            CargarComboLista("Cliente", cmbCliente, oListCliente, "RazonSocial", (IDPrincipal != 0));

            cmbCentro = (Spinner)oView.FindViewById(Resource.Id.cmbCentro);
            CargarComboLista("Centro", cmbCentro, oListCentro, "Descripcion", (IDPrincipal != 0));
           
            cmbAlmacen = (Spinner)oView.FindViewById(Resource.Id.cmbAlmacen);
            CargarComboLista("Almacen", cmbAlmacen, oListAlmacen, "Descripcion", false);
            

            cmbTipoEquipamiento = (Spinner)oView.FindViewById(Resource.Id.cmbTipoEquipamiento);


            // Copy of IDPrincipal. It supplies the last argument of the equipment type combo and,
            // when negative, triggers the workshop message near the end of the row branch.
            int queBloqueoPuse = this.IDPrincipal;
            // Runs only for an existing row, keyed by its Codigo column.
            if (oRecogidaEntrega != null)
            { ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oRecogidaEntrega["Codigo"]);
            }

            if (oRecogidaEntrega != null)
            {

                // The equipment type list is reused when the row's centre matches the centre of
                // the last load and the list exists. For example, if IdObjCentroAnterior is 12 and
                // the row's IdObjCentro is 12, no query runs. Otherwise the list for that centre
                // is read, sorted by Sistema then Orden, and IdObjCentroAnterior is updated. A
                // value of 0 in IdObjCentroAnterior always forces the load.
                if (IdObjCentroAnterior != 0 && oRecogidaEntrega.Field<int>("IdObjCentro") == IdObjCentroAnterior && oListTipoEquipamiento != null) { }
                else
                {
                    oListTipoEquipamiento = await oTipoEquipamientoNE.GetTiposEquiposCentroZonaAsync(oRecogidaEntrega.Field<int>("IdObjCentro"));
                    oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
                    IdObjCentroAnterior = oRecogidaEntrega.Field<int>("IdObjCentro");
                }
            }
            else { if (oListTipoEquipamiento == null) { oListTipoEquipamiento = await oTipoEquipamientoNE.GetAllAsync("esGeneral=0 AND esVisibleAppAndroid=1", "sistema ASC, orden ASC"); }
                // For a new job the list filtered by esGeneral=0 AND esVisibleAppAndroid=1 is read
                // only when it is null, then sorted again by Sistema and Orden on each call.
                if (oListTipoEquipamiento != null) oListTipoEquipamiento = oListTipoEquipamiento.AsEnumerable().Select(t => t).OrderBy(x => x.Sistema).ThenBy(x => x.Orden).ToList();
            }
            
            // Filled after the list is settled, because which list is used depends on whether a
            // row was found.
            CargarComboLista("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion", (queBloqueoPuse != 0));
           

            // Existing-row branch: fill the fields from the row, add default dates, then work out
            // the lock state.
            if (oRecogidaEntrega != null)
            {
                //set datos del combo de cliente
                txtDescripcion.Text = oRecogidaEntrega.Field<string>("descripcion");
                // Non-empty text replaces the mandatory background set earlier.
                if (txtDescripcion.Text != "")
                {
                     txtDescripcion.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.input_selector));
                }

                TextView txtCodigo = (TextView)oView.FindViewById(Resource.Id.txtCodigo);
                txtCodigo.SetTextSize(ComplexUnitType.Dip, 15);
                txtCodigo.SetTypeface(null, TypefaceStyle.Bold);
                txtCodigo.Text = oRecogidaEntrega.Field<string>("Codigo");
                int intEstadoEntregaRecibo = 0; ;
                // The state column depends on the job kind: IdObjEstadoRecogida for pickups,
                // IdObjEstadoEntrega for deliveries. The same choice is repeated below for the
                // lock and reopen checks.
                if (tipoTrabajo == 1)
                    intEstadoEntregaRecibo = oRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
                else intEstadoEntregaRecibo = oRecogidaEntrega.Field<int>("IdObjEstadoEntrega");
                               
                TextView txtEstadoEntrega = (TextView)oView.FindViewById(Resource.Id.txtEstadoEntrega);
                if (txtEstadoEntrega != null)
                {
                    // A non-zero state is looked up to get its description and colour.
                    if (intEstadoEntregaRecibo != 0)
                    {
                        EstadoCorrectivo oEstadoEntreRecibo = this.oEstadoRecogidaEntregaNE.GetByID(intEstadoEntregaRecibo.ToString());
                        if (oEstadoEntreRecibo != null)
                        {
                            txtEstadoEntrega.Text = "Estado: " + oEstadoEntreRecibo.Descripcion;
                            // A state whose IdObjeto is outside 1 to 4 keeps the label's current
                            // colour.
                            switch (oEstadoEntreRecibo.IdObjeto) 
                            {
                                case 1://pendiente = 1
                                    txtEstadoEntrega.SetTextColor(Color.Red);
                                    break;
                                case 2://| En Curso = 2
                                    txtEstadoEntrega.SetTextColor(Color.Gold);
                                    break;
                                case 3://| Programada = 3
                                    txtEstadoEntrega.SetTextColor(Color.RoyalBlue);
                                    break;
                                case 4://Cerrada = 4
                                    txtEstadoEntrega.SetTextColor(Color.DarkGreen);
                                    break;
                            }
                        }
                    }
                    else {
                        // A state id of 0 is shown as Pendiente in red without a lookup.
                        txtEstadoEntrega.SetTextColor(Color.Red);
                        txtEstadoEntrega.Text = "Estado: Pendiente";
                    }
                }
                txtFechaRegistro.Text =  oRecogidaEntrega.Field<DateTime>("FechaRegistro").ToFullDateHHMMString();
                // Stored in a static field, so it outlives this view. It is read below to lock the
                // form, choose the client and allow reopening.
                FichasRecogidaEntrega.oCentro = oCentroNE.GetByID(oRecogidaEntrega.Field<int>("IdObjCentro").ToString());
                                                
                //set datos del combo de almacen
                if (oRecogidaEntrega["IdObjAlmacen"] != System.DBNull.Value)
                {
                    try
                    {
                        // A failing lookup is ignored and leaves oAlmacen at its earlier value.
                        // The combo is still selected from the list when the list has entries.
                        FichasRecogidaEntrega.oAlmacen = oAlmacenNE.GetByID(oRecogidaEntrega.Field<int>("IdObjAlmacen").ToString());
                    }
                    catch (Exception ex) { }
                    if (oListAlmacen.Count > 0)
                        SeleccionarItemCombo(cmbAlmacen, oRecogidaEntrega.Field<int>("IdObjAlmacen").ToString(), oListAlmacen, "IdObjeto");
                }
                //fin set datos del combo de almacen
                //para que no deje grabar u enblue si el centro esta inactivo
                if (FichasRecogidaEntrega.oCentro != null && FichasRecogidaEntrega.oCentro.Activo == 0)
                {
                    // An inactive centre (Activo 0) sets the static bBloqueado, which later forces
                    // bEditable and bEsModificable to false. The message appears each time such a
                    // job is loaded.
                    FichasRecogidaEntrega.bBloqueado = true;
                    Consola.MostrarMensaje("El centro actual esta desabilitado. Se debe activar para poder realizar las modificaciones", "", 0, true);
                }
                // The client is taken from the centre's IdObjCliente, not from the row. With a
                // null or empty client id, neither the client nor the centre combo is selected,
                // and the centre search button is not wired.
                if (FichasRecogidaEntrega.oCentro != null && (FichasRecogidaEntrega.oCentro.IdObjCliente != null) && (FichasRecogidaEntrega.oCentro.IdObjCliente != ""))
                {                  
                   
                        FichasRecogidaEntrega.oCliente = oClienteNE.GetByID(FichasRecogidaEntrega.oCentro.IdObjCliente);
                        SeleccionarItemCombo(cmbCliente, FichasRecogidaEntrega.oCentro.IdObjCliente, oListCliente, "IdObjeto");
                        SeleccionarItemCombo(cmbCentro, oRecogidaEntrega.Field<int>("IdObjCentro").ToString(), oListCentro, "IdObjeto");
                    
                    ImageView btnBuscarCentro = (ImageView)oView.FindViewById(Resource.Id.btnBuscarCentro);

                    // An existing job cannot change its centre through search, but the handler is
                    // still attached.
                    if (IDPrincipal != 0)
                    {
                        btnBuscarCentro.Enabled = false;
                    }

                    btnBuscarCentro.Click -= BuscarCentro;
                        btnBuscarCentro.Click += BuscarCentro;
                    }
             
                    // An IdObjTipoEquipamiento of 0 leaves the combo and oTipoEquipamiento
                    // untouched.
                    if (oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento") != 0)
                    {
                        SeleccionarItemCombo(cmbTipoEquipamiento, oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString(), oListTipoEquipamiento, "IdObjeto");
                        FichasRecogidaEntrega.oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString(),true);
                    }

                 // The planned date is shown only when it is neither null nor DateTime.MinValue.
                 // For MinValue the text is left as it was. For null it is cleared, and a default
                 // is written into the row below.
                 if (oRecogidaEntrega["FechaPrevista"] != System.DBNull.Value && oRecogidaEntrega["FechaPrevista"] != null)
                {
                    // This cast relies on the column holding a DateTime once the null checks pass.
                    if ((DateTime)oRecogidaEntrega["FechaPrevista"] != DateTime.MinValue)
                    {
                        fecha_prevista_aux = oRecogidaEntrega.Field<DateTime>("FechaPrevista");
                        txtFechaPrevista.Text = oRecogidaEntrega.Field<DateTime>("FechaPrevista").ToFullDateHHMMString();
                    }
                }
                else txtFechaPrevista.Text = "";
                //set datos de la fecha fin prevista de recogida
                if (oRecogidaEntrega["FechaPrevistaFin"] != System.DBNull.Value && oRecogidaEntrega["FechaPrevistaFin"] != null)
                {
                    if ((DateTime)oRecogidaEntrega["FechaPrevistaFin"] != DateTime.MinValue)
                    {
                        fecha_prevista_fin_aux = oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin");
                        txtFechaPrevistaFin.Text = oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin").ToFullDateHHMMString();
                    }
                }
                else txtFechaPrevistaFin.Text = "";

                

                // Remembers whether the row was Unchanged before the defaults below are written.
                // Example: an Unchanged row with a null FechaPrevista gets DateTime.Now, and
                // AcceptChanges then returns it to Unchanged, so the default alone does not count
                // as an edit. A row that was already Added or Modified keeps its pending state.
                bool cambiarRowStateNoModificado = true;
                if (oRecogidaEntrega.RowState == DataRowState.Unchanged)
                {
                    cambiarRowStateNoModificado = false;
                }

                if ((oRecogidaEntrega["FechaPrevista"] == System.DBNull.Value) || (oRecogidaEntrega["FechaPrevista"] == null))
                {                  
                        
                       // GenerarIDSincroModificacion is called before each default is written into
                       // the row.
                       Global.GenerarIDSincroModificacion(oRecogidaEntrega, false);
                     
                        oRecogidaEntrega.SetField<DateTime>("FechaPrevista", DateTime.Now);
                }

                if ((oRecogidaEntrega["FechaPrevistaFin"] == System.DBNull.Value) || (oRecogidaEntrega["FechaPrevistaFin"] == null))
                {
                    Global.GenerarIDSincroModificacion(oRecogidaEntrega, false);
                    oRecogidaEntrega.SetField<DateTime>("FechaPrevistaFin", DateTime.Now);
                }

                if ((oRecogidaEntrega["fechacierre"] == System.DBNull.Value) || (oRecogidaEntrega["fechacierre"] == null))
                {
                    Global.GenerarIDSincroModificacion(oRecogidaEntrega, false);
                    // A null close date becomes DateTime.MinValue, the value the planned date
                    // checks above treat as empty.
                    oRecogidaEntrega.SetField<DateTime>("fechacierre", DateTime.MinValue);
                }

                if (!cambiarRowStateNoModificado)
                {
                  // Commits every change made to the row since the check above, including the
                  // defaults.
                  oRecogidaEntrega.AcceptChanges();
                }

                txtDescripcion.Text = oRecogidaEntrega.Field<string>("descripcion");
                txtObservacion.Text = oRecogidaEntrega.Field<string>("observacion");

                if (txtDescripcion.Text == "")
                {
                   txtDescripcion.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.input_obligatorio));
                }

                // Attached after the row values are in place. The handler flags bSeModificoGeneral
                // only when cargando is false, and that includes text copied from oldView below,
                // because cargando is cleared before that copy. Exceptions inside the handler are
                // swallowed.
                txtDescripcion.TextChanged += delegate 
                {
                    try
                    {
                        if (!cargando) { FichasRecogidaEntrega.bSeModificoGeneral = true; }
                    }catch(Exception ex)
                    { }
                };
                txtObservacion.TextChanged += delegate 
                {
                    try
                    {
                        if (!cargando) { FichasRecogidaEntrega.bSeModificoGeneral = true; }
                    }
                    catch (Exception ex)
                    { }
                };

                // The equipment type of an existing job is never editable from this page.
                cmbTipoEquipamiento.Enabled = false; //tipoequipamiento

                int estado = 0;
                if (tipoTrabajo == 1)
                    estado = oRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
                else estado = oRecogidaEntrega.Field<int>("IdObjEstadoEntrega");
             
                byte bloqueado = 0;

                // States 3 and 4 make the main fields read-only through bEsModificable below.
                if (estado == 3 || estado == 4) //programada o cerrada
                    bloqueado = 1;

                // Sums the job's equipment of both kinds for the current IDPrincipal. Any
                // equipment at all, for example 0 of one kind plus 2 of the other, locks the
                // client, centre and type combos.
                int cantEquipamientosOtracambioobservacion=0;
                if(tipoTrabajo == 1)
                    cantEquipamientosOtracambioobservacion = oRecogidaNE.GetCantidadEquipamientos(IDPrincipal);
                else cantEquipamientosOtracambioobservacion = oEntregaNE.GetCantidadEquipamientos(IDPrincipal);
                int cantEquipamientosPropios = 0;
                if(tipoTrabajo == 1)                
                    cantEquipamientosPropios = oRecogidaNE.GetCantidadEquipamientosPropios(IDPrincipal);
                else cantEquipamientosPropios = oEntregaNE.GetCantidadEquipamientosPropios(IDPrincipal);
                cantEquipamientosOtracambioobservacion = cantEquipamientosOtracambioobservacion + cantEquipamientosPropios;

                if (cantEquipamientosOtracambioobservacion > 0)
                {
                    cmbTipoEquipamiento.Enabled = false;
                    cmbCentro.Enabled = false;
                    cmbCliente.Enabled = false;
                                       
                }

                // Hidden unless the job is in state 3. In that state it is shown, and wired to
                // ReAbrirEvento only when the centre is active.
                Button btnReAbrir = (Button)oView.FindViewById(Resource.Id.btnReAbrir);
                btnReAbrir.Visibility = ViewStates.Gone;
                if (btnReAbrir != null)
                {
                    if (estado == 3)
                    {
                        bool puedeReabrir = true;
                        // Checks the centre's activity again here, so the inactive-centre message
                        // can appear a second time for a state 3 job.
                        if (FichasRecogidaEntrega.oCentro != null && FichasRecogidaEntrega.oCentro.Activo == 0)
                        {
                            Consola.MostrarMensaje("El centro actual esta desabilitado. Se debe activar para poder realizar las modificaciones", "", 0, true);
                            puedeReabrir = false;
                        }

                        btnReAbrir.Visibility = ViewStates.Visible;
                        // For an inactive centre the button is visible, but this call attaches no
                        // ReAbrirEvento handler to it.
                        if (puedeReabrir)
                        {
                            btnReAbrir.Click -= ReAbrirEvento;
                            btnReAbrir.Click += ReAbrirEvento;
                        }
                    }
                    else btnReAbrir.Visibility = ViewStates.Gone;
                }


                // bloqueado is 0 or 1, so bEsModificable is true only for states other than 3 and
                // 4.
                var bEsModificable = !System.Convert.ToBoolean(bloqueado);
                bEditable = bEsModificable;
                
                // A technician who may not create jobs gets a read-only form except for
                // observations.
                if(!TecnicoNE.PuedeCrearTrabajo())
                {
                    bEditable = false;
                    bEsModificable = false;
                    bSoloOservaciones = true;

                }

                // Applied after the rights check, so a blocked centre also locks a job that the
                // state would allow editing.
                if(FichasRecogidaEntrega.bBloqueado == true)
                {
                    bEditable = false;
                    bEsModificable = false;
                }
                {

                    // txtObservacion stays enabled when bSoloOservaciones is set, even if
                    // bBloqueado has locked everything else.
                    txtFechaPrevista.Enabled = bEsModificable;
                    txtFechaPrevistaFin.Enabled = bEsModificable;
                    txtDescripcion.Enabled = bEsModificable;
                    txtObservacion.Enabled = bEsModificable || bSoloOservaciones;
                    cmbAlmacen.Enabled = bEsModificable;
                    // A delivery whose IdObjEstadoTaller is not 4 is fully locked: every field,
                    // the save button, and the QR, OK, KO and header save icons are hidden. This
                    // applies whatever the state and rights worked out above.
                    if (tipoTrabajo != 1 && oRecogidaEntrega.Field<int>("IdObjEstadoTaller") != 4)
                    {
                        try
                        {
                            txtFechaPrevista.Enabled = false;
                            txtFechaPrevistaFin.Enabled = false;
                            txtDescripcion.Enabled = false;
                            txtObservacion.Enabled = false;
                            cmbAlmacen.Enabled = false;
                            cmbTipoEquipamiento.Enabled = false;
                            cmbCentro.Enabled = false;
                            cmbCliente.Enabled = false;
                            guardar.Enabled = false;
                            ImageView btnQR = (ImageView)oActivity.FindViewById(Resource.Id.btnQR);
                            ImageView btnOK = (ImageView)oActivity.FindViewById(Resource.Id.btnOK);
                            ImageView btnKO = (ImageView)oActivity.FindViewById(Resource.Id.btnKO);
                            ImageView btnGuardarCabecera = (ImageView)oActivity.FindViewById(Resource.Id.save_icon_header);

                            btnQR.Visibility = ViewStates.Gone;
                            btnOK.Visibility = ViewStates.Gone;
                            btnKO.Visibility = ViewStates.Gone;
                            btnGuardarCabecera.Visibility = ViewStates.Gone;
                        }
                        catch (System.Exception ex)
                        { }
                        finally {
                            // In finally, so it runs even when finding the header icons throws.
                            // The message is shown only when the id copied at the start is
                            // negative.
                            if(queBloqueoPuse < 0)
                            Consola.MostrarMensaje("La entrega no puede ser realizada hasta que se de por cerrado el trabajo de taller vinculado. Sincronice todos los datos con el servidor si el mismo ya fue cerrado", "", 0, true);
                        }
                    }

                }           
            }else
            {
                // New-job branch. The centre and type combos start disabled; the oldView copy
                // below re-enables the centre when a client was already chosen there.
                cmbCentro.Enabled = false;
                cmbTipoEquipamiento.Enabled = false;

                TextView txtEstadoEntrega = (TextView)oView.FindViewById(Resource.Id.txtEstadoEntrega);
                txtEstadoEntrega.SetTextColor(Color.Red);
                txtEstadoEntrega.Text = "Estado: Pendiente";

                // All three dates show the current time, formatted the same way as the stored
                // dates in the row branch.
                txtFechaRegistro.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(System.DateTime.Now);
                txtFechaPrevista.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(System.DateTime.Now);
                txtFechaPrevistaFin.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(System.DateTime.Now);

                fecha_prevista_aux = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                fecha_prevista_fin_aux = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                txtDescripcion.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.input_obligatorio));
                // In this branch only the description gets a change handler.
                txtDescripcion.TextChanged += delegate {
                    try
                    {
                        if (!cargando) { FichasRecogidaEntrega.bSeModificoGeneral = true; }
                    }
                    catch (Exception ex)
                    { }
                };

                // Both search buttons stay enabled only when IDPrincipal is 0. A non-zero id with
                // no row found disables them but keeps their handlers.
                ImageView btnBuscarCentro = (ImageView)oView.FindViewById(Resource.Id.btnBuscarCentro);
                if (IDPrincipal != 0)
                {
                    btnBuscarCentro.Enabled = false;
                }
                btnBuscarCentro.Click -= BuscarCentro;
                btnBuscarCentro.Click += BuscarCentro;

                ImageView btnBuscarCliente = (ImageView)oView.FindViewById(Resource.Id.btnBuscarCliente);
                if (IDPrincipal != 0)
                {
                    btnBuscarCliente.Enabled = false;
                }
                btnBuscarCliente.Click -= BuscarCliente;
                btnBuscarCliente.Click += BuscarCliente;


            }
            // Copies values from the previous view into the new one by child position. Both roots
            // are cast to RelativeLayout, their children to ScrollView, and two levels below those
            // to LinearLayout. Any cast or index mismatch throws, which stops the whole copy and
            // is only written to the console.
            if (oldView != null)
            {
                try
                {
                    // Cleared before copying, so text written into fields with change handlers
                    // marks the form as modified.
                    cargando = false;
                    var hijo = (RelativeLayout)oView;
                    var padre = (RelativeLayout)oldView;

                    for (int h = 0; h < padre.ChildCount; ++h)
                    {
                        var hijoScroll = (ScrollView)padre.GetChildAt(h);
                        var hijoScrollView = (ScrollView)hijo.GetChildAt(h);

                        for (int i = 0; i < hijoScroll.ChildCount; ++i)
                        {
                            var hijo2 = (LinearLayout)hijoScroll.GetChildAt(i);
                            var hijo2View = (LinearLayout)hijoScrollView.GetChildAt(i);

                            for (int j = 0; j < hijo2.ChildCount; ++j)
                            {
                                var hijo3 = (LinearLayout)hijo2.GetChildAt(j);
                                var hijo3View = (LinearLayout)hijo2View.GetChildAt(j);

                                for (int k = 0; k < hijo3.ChildCount; ++k)
                                {
                                    //PARA EL EDIT TEXT CODIGO
                                    if (hijo3.GetChildAt(k).GetType().ToString() == "Android.Widget.EditText")
                                    {
                                        // The match is on the exact runtime type name, so a
                                        // subclass of EditText or Spinner is not copied.
                                        EditText editText = ((EditText)hijo3.GetChildAt(k));

                                        ((EditText)hijo3View.GetChildAt(k)).SetText(editText.Text, TextView.BufferType.Normal);

                                    }
                                    //PARA LOS SPINNERS
                                    if (hijo3.GetChildAt(k).GetType().ToString() == "Android.Widget.Spinner")
                                    {
                                        Spinner spinner = ((Spinner)hijo3.GetChildAt(k));
                                        Spinner spinnerView = (Spinner)hijo3View.GetChildAt(k);
                                        try

                                        {
                                            // A failed selection here is logged and sent to
                                            // Crashlytics, and the loop goes on with the next
                                            // child.
                                            spinnerView.SetSelection(spinner.SelectedItemPosition);

                                        }
                                        catch (Exception ex)
                                        {
                                            Datos.Log.RegisterException(ex);
                                            CrossFirebaseCrashlytics.Current.RecordException(ex);
                                        }


                                    }

                                    if (hijo3.GetChildAt(k).GetType().ToString() == "Android.Widget.LinearLayout")
                                    {

                                        var linearLayout = ((LinearLayout)hijo3.GetChildAt(k));
                                        var linearLayoutView = (LinearLayout)hijo3View.GetChildAt(k);

                                        for (int l = 0; l < linearLayout.ChildCount; ++l)
                                        {
                                            //PARA EL EDIT TEXT CODIGO
                                            if (linearLayout.GetChildAt(l).GetType().ToString() == "Android.Widget.EditText")
                                            {
                                                EditText editText = ((EditText)linearLayout.GetChildAt(l));

                                                ((EditText)linearLayoutView.GetChildAt(l)).SetText(editText.Text, TextView.BufferType.Normal);

                                            }
                                            //PARA LOS SPINNERS
                                            if (linearLayout.GetChildAt(l).GetType().ToString() == "Android.Widget.Spinner")
                                            {
                                                // This nested spinner copy has no own try, so a
                                                // failure here ends the whole copy at the outer
                                                // catch.
                                                Spinner spinner = ((Spinner)linearLayout.GetChildAt(l));
                                                Spinner spinnerView = (Spinner)linearLayoutView.GetChildAt(l);
                                                spinnerView.SetSelection(spinner.SelectedItemPosition);
                                                // Spinners are told apart by their resource entry
                                                // names, txtCliente and txtCentro. Other spinners
                                                // only get their position copied.
                                                string resourceview = oView.Resources.GetResourceEntryName(spinnerView.Id);
                                                                                                
                                                    try
                                                    {
                                                        if (resourceview == "txtCliente" && spinner.SelectedItemPosition != -1)
                                                        {
                                                            this.cmbCentro.Enabled = true;
                                                            // The combo position is one ahead of the list index,
                                                            // so position 3 maps to oListCliente[2]. Position 0
                                                            // gives index -1, which throws and is logged by the
                                                            // catch below.
                                                            SelectItemComboEventArgs itemArgs = new SelectItemComboEventArgs(oListCliente[spinner.SelectedItemPosition - 1]);
                                                            // SelectItemComboEvent is raised only for a new job
                                                            // and only when it has subscribers.
                                                            if (this.SelectItemComboEvent != null && this.IDPrincipal == 0) { this.SelectItemComboEvent(spinner, itemArgs); }
                                                        }
                                                        if (resourceview == "txtCentro" && spinner.SelectedItemPosition != -1)
                                                        {
                                                            SelectItemComboEventArgs itemArgsCentro = new SelectItemComboEventArgs(oListCentro[spinner.SelectedItemPosition - 1]);
                                                            if (this.SelectItemComboEvent != null && this.IDPrincipal == 0) { this.SelectItemComboEvent(spinner, itemArgsCentro); }
                                                            int estadoCentroAux = 0;
                                                            if (oRecogidaEntrega != null) { if (tipoTrabajo == 1) estadoCentroAux = oRecogidaEntrega.Field<int>("IdObjEstadoRecogida"); else estadoCentroAux = oRecogidaEntrega.Field<int>("IdObjEstadoEntrega"); }
                                                            // The centre combo is enabled unless the state is 3
                                                            // or 4 or the centre is blocked. For a new job
                                                            // estadoCentroAux stays 0, so only bBloqueado can
                                                            // disable it.
                                                            cmbCentro.Enabled = !(estadoCentroAux == 3 || estadoCentroAux == 4) && !FichasRecogidaEntrega.bBloqueado; //cerrada o prog 
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    { Datos.Log.RegisterException(ex); }
                                                }

                                        }
                                    }

                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is written; the values copied before the failure stay in
                    // the new view.
                    Consola.WriteLine(ex.Message);

                }




            }
            // Reached only when nothing above threw. The outer catch resets cargando but does not
            // make this call.
            Global.QuitarFijacionRotacion(oActivity);
            cargando = false;
           
        }
        catch (Exception ex)
        {
            // Resets the flag so a failed load does not leave the change handlers muted.
            cargando = false;
            Consola.WriteLine("Error al cargar recogida o entrega:" + ex.Message);
        }
        finally {
            // Runs on success and failure alike. Without a row the QR, OK and KO icons are hidden.
            if (oRecogidaEntrega == null)
            {
                ((ImageView)oActivity.FindViewById(Resource.Id.btnQR)).Visibility = ViewStates.Gone;
                ((ImageView)oActivity.FindViewById(Resource.Id.btnOK)).Visibility = ViewStates.Gone;
                ((ImageView)oActivity.FindViewById(Resource.Id.btnKO)).Visibility = ViewStates.Gone;
            }

            // Each date field is wired only when it was found before any failure. The earlier
            // removal keeps repeated loads from opening two dialogs per tap.
            if (txtFechaPrevista != null) { 
                txtFechaPrevista.Click -= clickFechaPrevista;
                txtFechaPrevista.Click += clickFechaPrevista;
            }

            if (txtFechaPrevistaFin != null) { 
                txtFechaPrevistaFin.Click -= clickFechaPrevistaFin;
                txtFechaPrevistaFin.Click += clickFechaPrevistaFin;
            }


            // The notes button may be absent from the layout. When present, it is themed, activity
            // is registered again for an existing row, and its handler is rewired.
            FlatButton btnEditarEquipCentObsCentro = (FlatButton)oView.FindViewById(Resource.Id.btnEditarEquipCentObsCentro);
            if (btnEditarEquipCentObsCentro != null)
            {
                btnEditarEquipCentObsCentro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                if (oRecogidaEntrega != null)
                {
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oRecogidaEntrega["Codigo"]);
                }
                btnEditarEquipCentObsCentro.Click -= clickEditarObservacionesCentro;
                btnEditarEquipCentObsCentro.Click += clickEditarObservacionesCentro;
            }

        }
    }

        /// <summary>The data page of the pickup or delivery: the general form (Instanciar).</summary>
        public void CargarFichaDatosRecogidaEntrega(View OldView)
        {
            // Instanciar is async void, so this returns at the first awaited load, before the page
            // is filled.
            Instanciar(OldView);
        }

        /// <summary>Saves the general form of the pickup or delivery.</summary>
        public void GuardarEvento(object sender, EventArgs ev)
        {
            // Saves the main record the same way the header icon does on the data layouts.
            GuardarFichaGeneral(true);
        }

        /// <summary>Handles the header save icon (save_icon_header).</summary>
        public void GuardarCabeceraEvento(object sender, EventArgs ev)
        {
            // The header save depends on the tab in front: the data page saves the main
            // record, the equipment pages save equipment, and the closing page saves its
            // notes as its own button does.
            switch (MainTabsRecogidasEntregas.intCurrentLayout)
            {
                case Resource.Layout.recogida_entrega_activity:
                case Resource.Layout.recepcion_devolucion_activity:
                case Resource.Layout.RecogidaDetalles:
                case Resource.Layout.EntregaDetalles:
                    GuardarFichaGeneral(true);
                    break;
                case Resource.Layout.lista_equipamientos_activity:
                case Resource.Layout.RecogidaEquipamiento:
                case Resource.Layout.RecogidaEquipamientoPropio:
                case Resource.Layout.EntregaEquipamiento:
                case Resource.Layout.EntregaEquipamientoPropio:
                    GuardarFichaEquipos(null);
                    break;
                // On the photo layout, the header icon saves notes only while
                // imgGuardarObservaciones is enabled. Any layout not listed in the switch does
                // nothing.
                case Resource.Layout.FotoRecogidaEntrega:
                    if (imgGuardarObservaciones.Enabled)
                        ImgGuardarObservaciones_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Reopens a closed pickup or delivery as RegenerarRecogida does: after its confirmation the
        /// close data are cleared, and the job is saved and sent.
        /// </summary>
        public void ReAbrirEvento(object sender, EventArgs ev)
        {
            RegenerarRecogida();
        }

        /// <summary>Marks the field that has the focus, as the other forms do.</summary>
        public void FocusCampo(object sender, View.FocusChangeEventArgs e)
        {
            // Picks the focus drawable when the field gains focus and the cancelable one when it
            // loses it. Any exception, for example a sender that is not a TextView, is ignored.
            try
            {
                ((TextView)sender).SetBackgroundDrawable(oActivity.Resources.GetDrawable(e.HasFocus ? Resource.Drawable.textViewCampoNormalFoco : Resource.Drawable.textViewCampoNormalCancelable));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Opens the planned date and time dialog (SeleccionFechaPrevista) for the tapped field.</summary>
        public void clickFechaPrevista(object sender, EventArgs e)
        {
            // A new SeleccionFechaPrevista and dialog are built on each tap, so handlers added to
            // the dialog buttons never pile up. The dialog receives this page and the tapped
            // field, and its time picker uses the 24-hour view.
            var oSeleccion = new SeleccionFechaPrevista { oFicha = this, txtFechaPrevista = (TextView)sender, dialog = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera) };
            oSeleccion.dialog.SetTitle("Fecha Prevista");
            oSeleccion.dialog.SetCancelable(true);
            oSeleccion.dialog.SetContentView(Resource.Layout.lecturafechaprevista);
            oSeleccion.edValorHora = oSeleccion.dialog.FindViewById<TimePicker>(Resource.Id.timepickerFechaPrevista);
            oSeleccion.edValorHora.SetIs24HourView(Java.Lang.Boolean.True);
            oSeleccion.dialog.FindViewById<Button>(Resource.Id.btnAceptar).Click += oSeleccion.Aceptar;
            oSeleccion.dialog.FindViewById<Button>(Resource.Id.btnCancelar).Click += oSeleccion.Cancelar;
            oSeleccion.dialog.FindViewById<Button>(Resource.Id.btnNulo).Click += oSeleccion.Limpiar;
            oSeleccion.dialog.Show();
        }

        /// <summary>Opens the editor of the selected centre's notes, with the job's equipment type.</summary>
        public void clickEditarObservacionesCentro(object sender, EventArgs e)
        {
            // Without a selected centre only a message is shown. The type list passed on is empty
            // when oTipoEquipamiento is null, or holds that single type otherwise.
            if (oCentro != null)
                Global.EditarObservacionCentro(oActivity, oCentro, null, oTipoEquipamiento != null ? new System.Collections.Generic.List<TipoEquipamiento> { oTipoEquipamiento } : new System.Collections.Generic.List<TipoEquipamiento>(), true);
            else
                Consola.MostrarMensaje("No se ha seleccionado un centro", "");
        }
    }
}
