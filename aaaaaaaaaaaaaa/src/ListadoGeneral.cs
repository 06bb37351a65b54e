using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Android.App;
using Android.Widget;

using Entidades;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoGeneral<T> : Activity
    {
        /// <summary>A dialog with a text (pTexto) to write; its accept and cancel buttons run the
        /// given handlers. Rotation stays fixed while it is open.</summary>
        private Dialog DialogoTexto(string pTitulo, string pTexto, EventHandler pAceptar, EventHandler pCancelar)
        {
            // Rotation is fixed before the dialog exists; the cancel handlers of the text dialogs
            // (NuevaObservacion*, EdicionObservacion*, NuevaCorreccion) release it with
            // Global.QuitarFijacionRotacion.
            Global.FijarRotacion(this);
            Dialog dialogo = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogo.SetTitle(pTitulo);
            // Not cancelable, so back or an outside touch cannot close it; it closes only through
            // the accept or cancel handler.
            dialogo.SetCancelable(false);
            // The layout must provide edTexto2, btAceptar and btCancelar; the accept handlers
            // later read edTexto2 from this same dialog to get the typed text.
            dialogo.SetContentView(Resource.Layout.DialogoTexto);
            ((TextView)dialogo.FindViewById(Resource.Id.edTexto2)).Text = pTexto;
            ((Button)dialogo.FindViewById(Resource.Id.btAceptar)).Click += pAceptar;
            ((Button)dialogo.FindViewById(Resource.Id.btCancelar)).Click += pCancelar;
            // Returned without being shown, so the caller can store it in its handler object
            // first; the handlers need that reference to read the text and to Dismiss.
            return dialogo;
        }

        /// <summary>A question (pMensaje) whose yes and no buttons run the given handlers.</summary>
        private Dialog DialogoConfirmacion(string pMensaje, EventHandler pAceptar, EventHandler pCancelar)
        {
            // Unlike DialogoTexto, this dialog does not fix rotation, so its cancel handlers have
            // nothing to release.
            Dialog dialogo = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogo.SetTitle("Telrator");
            // Cancelable: back dismisses it without running either handler, and nothing is saved
            // or deleted.
            dialogo.SetCancelable(true);
            // The dialog_encuesta layout supplies tvMensaje and the same btAceptar and btCancelar
            // ids that DialogoTexto uses.
            dialogo.SetContentView(Resource.Layout.dialog_encuesta);
            ((TextView)dialogo.FindViewById(Resource.Id.tvMensaje)).Text = pMensaje;
            ((Button)dialogo.FindViewById(Resource.Id.btAceptar)).Click += pAceptar;
            ((Button)dialogo.FindViewById(Resource.Id.btCancelar)).Click += pCancelar;
            // Handlers may be null, as in PreguntaRecogerEquipo, where the buttons are wired
            // afterwards through FindViewById on the returned dialog.
            return dialogo;
        }

        /// <summary>
        /// Opens an empty text dialog whose accept creates a new technician observation for
        /// idRevision and stamps it with today's date, the technician and the listing's equipment.
        /// </summary>
        private void AgregarObservacionesTecnico(int idRevision)
        {
            // The handler keeps this listing so that, after saving, it can reach oAdapter to
            // refresh and oEquipamientoNE to set the revision's real start date.
            NuevaObservacionTecnico oNueva = new NuevaObservacionTecnico { idRevision = idRevision, oListado = this };
            // The dialog is assigned to the handler before Show, because btnAceptar_Click reads
            // edTexto2 through dialogTexto.
            oNueva.dialogTexto = DialogoTexto("Observación del técnico", "", oNueva.btnAceptar_Click, oNueva.btnCancelar_Click);
            oNueva.dialogTexto.Show();
        }

        /// <summary>
        /// Same flow as the technician version, but NuevaObservacionCliente saves a client
        /// observation, which carries no technician or equipment.
        /// </summary>
        private void AgregarObservacionesCliente(int idRevision)
        {
            NuevaObservacionCliente oNueva = new NuevaObservacionCliente { idRevision = idRevision, oListado = this };
            oNueva.dialogTexto = DialogoTexto("Observación del cliente", "", oNueva.btnAceptar_Click, oNueva.btnCancelar_Click);
            oNueva.dialogTexto.Show();
        }

        /// <summary>
        /// The text starts as the observation's current Descripcion; accepting writes the edited
        /// text back into this same pObservacion object before saving it.
        /// </summary>
        private void EditarObservacionTecnico(ObservacionRevisionTecnico pObservacion)
        {
            EdicionObservacionTecnico oEdicion = new EdicionObservacionTecnico { pObservacion = pObservacion, oListado = this };
            oEdicion.dialogTexto = DialogoTexto("Observación del técnico", pObservacion.Descripcion, oEdicion.btnAceptar_Click, oEdicion.btnCancelar_Click);
            oEdicion.dialogTexto.Show();
        }

        /// <summary>
        /// Client counterpart of EditarObservacionTecnico; pObservacion is changed in place by
        /// EdicionObservacionCliente.btnAceptar_Click.
        /// </summary>
        private void EditarObservacionCliente(ObservacionRevisionCliente pObservacion)
        {
            EdicionObservacionCliente oEdicion = new EdicionObservacionCliente { pObservacion = pObservacion, oListado = this };
            oEdicion.dialogTexto = DialogoTexto("Observación del cliente", pObservacion.Descripcion, oEdicion.btnAceptar_Click, oEdicion.btnCancelar_Click);
            oEdicion.dialogTexto.Show();
        }

        /// <summary>
        /// Only asks; the deletion happens in BorradoObservacionTecnico.btnAceptar_Click when the
        /// user confirms.
        /// </summary>
        private void EliminarObservacionTecnico(ObservacionRevisionTecnico pObservacion)
        {
            BorradoObservacionTecnico oBorrado = new BorradoObservacionTecnico { pObservacion = pObservacion, oListado = this };
            oBorrado.dialogConfirmacion = DialogoConfirmacion("¿Seguro que quiere eliminar esta observación?", oBorrado.btnAceptar_Click, oBorrado.btnCancelar_Click);
            oBorrado.dialogConfirmacion.Show();
        }

        /// <summary>
        /// Only asks; the deletion happens in BorradoObservacionCliente.btnAceptar_Click on
        /// confirmation.
        /// </summary>
        private void EliminarObservacionCliente(ObservacionRevisionCliente pObservacion)
        {
            BorradoObservacionCliente oBorrado = new BorradoObservacionCliente { pObservacion = pObservacion, oListado = this };
            oBorrado.dialogConfirmacion = DialogoConfirmacion("¿Seguro que quiere eliminar esta observación?", oBorrado.btnAceptar_Click, oBorrado.btnCancelar_Click);
            oBorrado.dialogConfirmacion.Show();
        }

        /// <summary>
        /// Only asks; BorradoCorreccion removes the result's correction on confirmation.
        /// </summary>
        private void EliminarCorreccion(Entidades.ResultadoRevisionCorreccion pCorreccion)
        {
            BorradoCorreccion oBorrado = new BorradoCorreccion { pCorreccion = pCorreccion, oListado = this };
            oBorrado.dialogConfirmacion = DialogoConfirmacion("¿Seguro que quiere eliminar esta corrección?", oBorrado.btnAceptar_Click, oBorrado.btnCancelar_Click);
            oBorrado.dialogConfirmacion.Show();
        }

        /// <summary>
        /// Only asks; BorradoMaterialPrevision refuses to delete when the forecast already has
        /// units consumed.
        /// </summary>
        private void EliminarPrevision(MaterialPrevisionEntidadListado pMaterialPrevision)
        {
            BorradoMaterialPrevision oBorrado = new BorradoMaterialPrevision { pMaterialPrevision = pMaterialPrevision, oListado = this };
            oBorrado.dialogConfirmacion = DialogoConfirmacion("¿Seguro que quiere eliminar esta previsión?", oBorrado.btnAceptar_Click, oBorrado.btnCancelar_Click);
            oBorrado.dialogConfirmacion.Show();
        }

        /// <summary>Adds a correction not yet applied to the result: the corrections of the spinner
        /// leave out those the result already has.</summary>
        private void AgregarCorreccion(int pIdResultadoRevision, int pIdRevision)
        {
            // The handler gets its own CorreccionNE, used here to build the choice list and later
            // in btnAceptar_Click to read the chosen correction by id.
            NuevaCorreccion oNueva = new NuevaCorreccion { oListado = this, IdResultadoRevision = pIdResultadoRevision, idRevision = pIdRevision, oCorreccionNE = new Negocio.CorreccionNE() };
            // Collects the correction ids already attached to this result; the filter is built
            // from the int id, for example "IdObjResultadoRevision=42".
            oNueva.ids_correcciones_existentes = oResultadoRevisionCorreccionNE.GetAll("IdObjResultadoRevision=" + pIdResultadoRevision).Select(c => c.IdObjCorreccion).ToArray();
            // NoExisteCorreccion reads ids_correcciones_existentes, so that array must be set on
            // the line above first. Example: corrections 1, 2 and 3 with 2 already attached leave
            // 1 and 3 in oListCorrecciones.
            oNueva.oListCorrecciones = oNueva.oCorreccionNE.GetAll().Where(oNueva.NoExisteCorreccion).ToList();
            // Resets the shared selection, so an earlier choice cannot carry over; accept treats 0
            // as no choice made.
            IdObjCorreccion = 0;
            Global.FijarRotacion(this);
            // This dialog uses the one-argument TelratorDialog constructor and shows its title
            // through txtTitulo in the layout instead of SetTitle.
            oNueva.dialogTexto = new TelratorDialog(this);
            oNueva.dialogTexto.SetContentView(Resource.Layout.dialogcorrecccion);
            ((TextView)oNueva.dialogTexto.FindViewById(Resource.Id.txtTitulo)).Text = "Nueva Corrección";
            Spinner spCorrecciones = (Spinner)oNueva.dialogTexto.FindViewById(Resource.Id.spinner_Correcciones);
            // The placeholder takes position 0, so every correction sits one position after its
            // index in oListCorrecciones; spCorrecciones_ItemSelected subtracts 1 to compensate.
            List<string> descripciones = new List<string> { "Seleccione una corrección" };
            descripciones.AddRange(oNueva.oListCorrecciones.Select(c => c.Descripcion));
            spCorrecciones.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, descripciones);
            // Picking an item writes the listing's IdObjCorreccion, which btnAceptar_Click reads
            // when the user confirms.
            spCorrecciones.ItemSelected += oNueva.spCorrecciones_ItemSelected;
            ((Button)oNueva.dialogTexto.FindViewById(Resource.Id.button_confirmar2)).Click += oNueva.btnAceptar_Click;
            ((Button)oNueva.dialogTexto.FindViewById(Resource.Id.button_cancelarTexto)).Click += oNueva.btnCancelar_Click;
            // Rotation was fixed above, and only the cancel handler releases it.
            oNueva.dialogTexto.Show();
        }

        /// <summary>The edit dialog of a correction, which reads the correction from its button's tag, the result's
        /// corrections and all the corrections.</summary>
        private void EditarCorreccion(Entidades.ResultadoRevisionCorreccion pCorreccion, int pIdResultadoRevision)
        {
            // Both listing fields are filled before the call below so the edit click handler has
            // the result's corrections and the full correction list ready.
            oResultadosCorrecciones = oResultadoRevisionCorreccionNE.GetAll("IdObjResultadoRevision=" + pIdResultadoRevision);
            oListCorrecciones = new Negocio.CorreccionNE().GetAll();
            // A new Button is created only to carry pCorreccion in its Tag and is passed as
            // sender, so the existing click handler can be run from code.
            ButtonEditarCorreccion_Click(new Button(this) { Tag = pCorreccion }, EventArgs.Empty);
        }

        /// <summary>The delete question of a material, which reads the material from its icon's tag.</summary>
        private void EliminarMaterialRevision(IMaterial pMaterial)
        {
            // The explicit cast to Java.Lang.Object throws InvalidCastException if the IMaterial
            // implementation is not a Java object.
            ButtonEliminarMaterialRevision_Click(new ImageView(this) { Tag = (Java.Lang.Object)pMaterial }, EventArgs.Empty);
        }

        /// <summary>
        /// A tap only marks the row as selected in the adapter; it opens nothing.
        /// </summary>
        private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            oAdapter.SetSelectedItem(e.Position);
        }

        /// <summary>
        /// Thin forward to UIHelper.
        /// </summary>
        private void FinalizarProgressBar()
        {
            UIHelper.FinalizarProgressBar();
        }

        /// <summary>
        /// Forwards to UIHelper; pCampoComparacion names the field of TItem compared against pId
        /// and defaults to "IdObjeto".
        /// </summary>
        private void SeleccionarItemCombo<TItem>(Spinner pCombo, string pId, List<TItem> pLista, string pCampoComparacion = "IdObjeto")
        {
            UIHelper.SeleccionarItemCombo(pCombo, pId, pLista, pCampoComparacion);
        }

        /// <summary>The listing its opener asks for (the extras: kind, revision, equipment, columns,
        /// filter, order, title), built by ConfiguracionListado; the listing's entity is the planned revision.</summary>
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // The opener may pass its own layout in "Layout"; without it the ListadoGeneral layout
            // is used.
            SetContentView(Intent.GetIntExtra("Layout", Resource.Layout.ListadoGeneral));
            Title = Intent.GetStringExtra("Titulo");
            IdTipoListado = Intent.GetIntExtra("IdTipoListado", 0);
            IdSubTipoListado = Intent.GetIntExtra("IdSubTipoListado", 0);
            // One extra feeds both IdRevision and IdEntidad.
            IdRevision = IdEntidad = Intent.GetIntExtra("IdRevision", 0);
            IdRevisionEquipo = Intent.GetIntExtra("IdRevisionEquipo", 0);
            IdResultadoRevision = Intent.GetIntExtra("IdResultadoRevision", 0);
            IdEquipo = Intent.GetIntExtra("IdEquipo", 0);
            // Multiple selection is off unless the opener asks for it, and the value is passed on
            // to ConfiguracionListado.
            _seleccion_multiple = Intent.GetBooleanExtra("SeleccionMultiple", false);
            // The configuration is read once here; NuevaCorreccion later reads its tieneTaller,
            // SyncroprivoLor and ControlaRiesgosCliente flags from this object.
            oConfig = new Negocio.ConfigNE().Get();
            oRevisionPlanificada = new Negocio.RevisionPlanificadaTecnicoNE().GetByID(IdRevision);
            int idZona = Intent.GetIntExtra("IdZona", 0), idSistema = Intent.GetIntExtra("IdObjTipoEquipamientoSistema", 0);
            // An id of 0 means the extra was not given, so the field stays null; both lookups take
            // the id as a string.
            oZona = idZona == 0 ? null : new Negocio.ZonaNE().GetByID(idZona.ToString());
            oTipoEquipamientoSistema = idSistema == 0 ? null : new Negocio.TipoEquipamientoNE().GetByID(idSistema.ToString());
            ConfiguracionListado oListado = new ConfiguracionListado
            {
                listado = this, IdTipoListado = IdTipoListado, IdSubTipoListado = IdSubTipoListado, bSeleccionMultiple = _seleccion_multiple,
                oColumnas = Intent.GetStringArrayListExtra("Columnas"), oColumnasAlias = Intent.GetStringArrayListExtra("ColumnasAlias"),
                strFiltro = Intent.GetStringExtra("Filtro"), strOrden = Intent.GetStringExtra("Orden")
            };
            // The configuration is fully set in the initializer above before it builds the
            // adapter; the column, filter and order extras pass through unchanged.
            oListado.CrearAdapter();
            // The add icon adds an item of the listing's kind.
            FindViewById(Resource.Id.imgAgregarItem).Click += oListado.AgregarItem;
            // Only the forecast-consumptions listing shows the forecast panel.
            if (IdTipoListado == (int)TipoListado.MaterialesPrevisionGeneralConsumos)
                MostrarPrevision(oListado);
        }

        /// <summary>The forecast the consumptions belong to (IdMaterialPrevisionListado, a new one with Nuevo): its
        /// product (chosen for a new one), planned and remaining units; its save icon stores the planned units
        /// (ConfiguracionListado.GuardarPrevision), and its add icon records a consumption of the product.</summary>
        private void MostrarPrevision(ConfiguracionListado oListado)
        {
            // The forecast panel is made visible only from this method.
            FindViewById(Resource.Id.llPrevision).Visibility = Android.Views.ViewStates.Visible;
            bNuevaPrevision = Intent.GetBooleanExtra("Nuevo", false);
            Spinner spProductoPrevision = FindViewById<Spinner>(Resource.Id.spProductoPrevision);
            // Sorted by description, with no blank entry, so spinner positions equal indexes in
            // oListProductos; CargarComboProducto later inserts a blank at 0 and shifts them by
            // one.
            oListProductos = oProductoNE.GetAll().OrderBy(p => p.Descripcion).ToList();
            spProductoPrevision.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, oListProductos.Select(p => p.Referencia + " " + p.Descripcion).ToList());
            // The lambda indexes oListProductos directly by e.Position, which only holds while the
            // spinner's list is the one built on the line above.
            spProductoPrevision.ItemSelected += (s, e) => IdObjProductoPrevision = oListProductos[e.Position].Referencia;
            // For a new forecast nothing is read and the fields below stay empty; otherwise the id
            // extra, default 0, is looked up as a string.
            MaterialPrevisionEntidadListado oPrevision = bNuevaPrevision ? null : new Negocio.MaterialPrevisionEntidadListadoNE().GetByID(Intent.GetIntExtra("IdMaterialPrevisionListado", 0).ToString());
            if (oPrevision != null)
            {
                IdObjProductoPrevision = oPrevision.IdObjProducto;
                spProductoPrevision.SetSelection(oListProductos.FindIndex(p => p.Referencia == oPrevision.IdObjProducto));
                // An existing forecast's product is locked; only a new one lets the user choose.
                spProductoPrevision.Enabled = false;
                FindViewById<TextView>(Resource.Id.txtCantidadPrevista).Text = string.Format("{0:0.00}", oPrevision.UnidadesPrevistas);
                // Remaining units are planned minus consumed, for example 10 planned and 3.5
                // consumed show "6.50".
                FindViewById<TextView>(Resource.Id.txtUnidadesRestantes).Text = string.Format("{0:0.00}", oPrevision.UnidadesPrevistas - oPrevision.UnidadesConsumidas);
            }
            // The save icon is stored on the configuration object, where GuardarPrevision is the
            // click handler attached next.
            oListado.imgGuardar = FindViewById<ImageView>(Resource.Id.imgGuardarPrevision);
            oListado.imgGuardar.Click += oListado.GuardarPrevision;
            // A consumption of the forecast's product, in the material dialog.
            FindViewById(Resource.Id.buttonAgregarMaterialRevision).Click += (s, e) => AgregarMaterial(IdRevisionEquipo, IdObjProductoPrevision, "", 1d, 0);
        }

        /// <summary>Back from a screen the listing opened (the consumptions of a forecast): the listing is read again.</summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Points Consola back at this activity after another screen had it.
            Consola.SetContext(this);
            // The null-conditional skips the refresh when no adapter was set.
            oAdapter?.ActualizarListaItems();
        }

        /// <summary>Leaving the listing saves it (Cerrar).</summary>
        public override void OnBackPressed()
        {
            // Back runs Cerrar with this activity as sender instead of the default back behaviour.
            Cerrar(this, EventArgs.Empty);
        }

        /// <summary>The product spinner of the material dialog.</summary>
        private Spinner spProducto
        {
            // Looked up on every access; it returns null until dialogAgregarMaterial has a content
            // view containing spProducto, which CargarDialogAgregarMaterial sets.
            get { return dialogAgregarMaterial.FindViewById<Spinner>(Resource.Id.spProducto); }
        }

        /// <summary>Lays out the material dialog and its product spinner; a material line
        /// (pMaterial an IMaterial) shows its product, quantity, brand, model and remarks.</summary>
        private void CargarDialogAgregarMaterial(object pMaterial, Negocio.MaterialPrevisionEntidadListadoNE pMaterialPrevisionNE, string pOrigen)
        {
            // The content view is set first so the spinner and the text fields below exist.
            dialogAgregarMaterial.SetContentView(Resource.Layout.AgregarMaterialRevision);
            // Any object that is not an IMaterial gives null, so IdObjProducto becomes "" and the
            // fields stay at their layout defaults.
            IMaterial oMaterial = pMaterial as IMaterial;
            IdObjProducto = oMaterial?.IdObjProducto ?? "";
            CargarComboProducto(false, true, IdObjProducto);
            // A material without a product stops here, so quantity, brand, model and remarks are
            // not filled.
            if (string.IsNullOrEmpty(IdObjProducto))
                return;
            ((EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad)).Text = oMaterial.Cantidad.ToString();
            ((EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtMarca)).Text = oMaterial.Marca;
            ((EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtModelo)).Text = oMaterial.Modelo;
            ((EditText)dialogAgregarMaterial.FindViewById(Resource.Id.editor)).Text = oMaterial.Observaciones;
        }

        /// <summary>Fills the product spinner with "Referencia Descripcion" after a blank entry (the
        /// products read again when refrescar); a reference found by a search is added when missing,
        /// and selected when pSeleccionar.</summary>
        private void CargarComboProducto(bool refrescar, bool pSeleccionar, string pReferenciaEncontrada)
        {
            // The product list is cached across calls and read again only when it has never been
            // loaded or when refrescar is true.
            if (oListProductos == null || refrescar)
                oListProductos = oProductoNE.GetAll();
            // GetByCodigo can find a product that GetAll did not return; an empty reference skips
            // the lookup.
            Producto oRef = string.IsNullOrEmpty(pReferenciaEncontrada) ? null : oProductoNE.GetByCodigo(pReferenciaEncontrada);
            // Matching on Referencia keeps the found product from being added twice when the combo
            // is reloaded.
            if (oRef != null && !oListProductos.Any(p => p.Referencia == oRef.Referencia))
                oListProductos.Add(oRef);
            // The list is sorted after the addition, so the added product takes its place by
            // description.
            oListProductos = oListProductos.OrderBy(p => p.Descripcion).ToList();
            List<string> oLista = oListProductos.Select(p => p.Referencia + " " + p.Descripcion).ToList();
            // The blank first entry makes every product's spinner position its list index plus 1.
            oLista.Insert(0, "");
            spProducto.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, oLista);
            // Removing before adding keeps repeated calls from stacking the same handler; removing
            // one that is not attached does nothing.
            spProducto.ItemSelected -= spProducto_ItemSelected;
            spProducto.ItemSelected += spProducto_ItemSelected;
            // The position is found by the same "Referencia Descripcion" text the list was built
            // from; for example, a product at index 3 is selected at position 4.
            if (pSeleccionar && oRef != null)
                spProducto.SetSelection(oLista.IndexOf(oRef.Referencia + " " + oRef.Descripcion));
        }

        /// <summary>The product spinner of pDialogo loaded again, pIdObjProducto selected. The last
        /// two values change nothing in that.</summary>
        private void CargarProductosDialog(Dialog pDialogo, Android.Content.Context pContexto, string pIdObjProducto, RevisionPlanificadaTecnico pRevision, int pValor1, int pValor2)
        {
            // Only the product id matters here: refrescar forces a fresh read of the products and
            // pSeleccionar selects it.
            CargarComboProducto(true, true, pIdObjProducto);
        }

        /// <summary>The material dialog for a new line: of the equipment's revision pIdRevision, or of
        /// the general revision when 0; with the product, lots and quantity given.</summary>
        private void AgregarMaterial(int pIdRevision, string pIdObjProducto, string pLotes, double pCantidad, int pOpcion)
        {
            // pIdRevision 0 gives a MaterialRevisionGeneral on the listing's IdRevision with
            // equipment 0; any other value gives a MaterialRevision on that revision and the
            // listing's IdEquipo.
            IMaterial oMaterial = pIdRevision == 0 ? new MaterialRevisionGeneral() : new MaterialRevision();
            oMaterial.IdObjRevision = pIdRevision == 0 ? IdRevision : pIdRevision;
            oMaterial.IdObjEquipamiento = pIdRevision == 0 ? 0 : IdEquipo;
            oMaterial.IdObjTecnico = DataProvider.IdObjTecnico;
            // The dialog is built first, and then the quantity box is overwritten with pCantidad,
            // for example "1" from MostrarPrevision.
            EditarMaterialRevision(oMaterial, pIdObjProducto, pLotes, pOpcion);
            ((EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad)).Text = pCantidad.ToString();
        }

        /// <summary>The material dialog for pMaterial (ButtonAgregarMaterialRevision_Click reads it from
        /// its icon's tag); a product given is selected and the lots given (pLotes) shown. pOpcion changes
        /// nothing in that.</summary>
        private void EditarMaterialRevision(IMaterial pMaterial, string pIdObjProducto, string pLotes, int pOpcion)
        {
            // A new ImageView carries the material in its Tag so the add-material click handler
            // can be reused to open the dialog.
            ButtonAgregarMaterialRevision_Click(new ImageView(this) { Tag = (Java.Lang.Object)pMaterial }, EventArgs.Empty);
            if (!string.IsNullOrEmpty(pIdObjProducto))
            {
                // Runs after the dialog is open, because CargarComboProducto reaches the spinner
                // through dialogAgregarMaterial; IdObjProducto is assigned afterwards so it holds
                // the requested product.
                CargarComboProducto(false, true, pIdObjProducto);
                IdObjProducto = pIdObjProducto;
            }
            // Lots are written only when given, so an empty pLotes leaves the field as the dialog
            // loaded it.
            if (!string.IsNullOrEmpty(pLotes))
                dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.txtNroSerieLote).Text = pLotes;
        }

        /// <summary>Returns the withdrawn equipment selected in the list to the screen that opened it.</summary>
        private void SeleccionarEquipoRetirado(int pIdEquipo)
        {
            Android.Content.Intent oResultado = new Android.Content.Intent();
            // The caller reads the chosen equipment from the "IdEquipo" extra of the result.
            oResultado.PutExtra("IdEquipo", pIdEquipo);
            // Result.Ok is set before Finish so the opener receives the extra in its
            // OnActivityResult.
            SetResult(Result.Ok, oResultado);
            Finish();
        }

        /// <summary>Asks whether to pick the equipment up in the pickup pRecogida; yes adds it
        /// (AgregarEquipoRecogida).</summary>
        private void PreguntaRecogerEquipo(DataRow pRecogida, int pIdEquipo)
        {
            // No handlers are passed; AgregarEquipoRecogida gets the dialog and both buttons and
            // wires them itself. The dialog is kept in the listing's dialogConfirmacion field.
            dialogConfirmacion = DialogoConfirmacion("¿Desea recoger el equipo?", null, null);
            AgregarEquipoRecogida(pIdEquipo, pRecogida, new Negocio.RecogidaNE(), dialogConfirmacion, (Button)dialogConfirmacion.FindViewById(Resource.Id.btAceptar), (Button)dialogConfirmacion.FindViewById(Resource.Id.btCancelar));
            dialogConfirmacion.Show();
        }

        private void CompletadoCorreccion_Click(object sender, EventArgs e)
        {
            try
            {
                // A non-editable listing ignores the check entirely, and nothing is stored.
                if (bEditable)
                {
                    // The click must arrive with ListadoEventArgs whose Parameter is the boxed int
                    // id of the result's correction.
                    int idItem = (int)((ListadoEventArgs)e).Parameter;
                    Entidades.ResultadoRevisionCorreccion oResultadoRevisionCorreccion = oResultadoRevisionCorreccionNE.GetByID(idItem.ToString());
                    // The CheckedTextView state maps to Completado, 1 when checked and 0 when not.
                    if (((CheckedTextView)sender).Checked)
                    {
                        oResultadoRevisionCorreccion.Completado = 1;
                    }
                    else
                    {
                        oResultadoRevisionCorreccion.Completado = 0;
                    }

                    // Any exception in the cast, the read or the save is caught by the empty catch
                    // below, with no message shown.
                    oResultadoRevisionCorreccionNE.Guardar(ref oResultadoRevisionCorreccion);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holds the state of one technician observation edit: the observation, the listing, the
        /// dialog and the text view read on accept.
        /// </summary>
        private sealed class EdicionObservacionTecnico
        {
            public ObservacionRevisionTecnico pObservacion;
            public ListadoGeneral<T> oListado;
            public TextView edValor;
            public Dialog dialogTexto;

            /// <summary>
            /// The observation is saved first; the revision file, the pending-changes file and the
            /// list are updated only if Guardar succeeds.
            /// </summary>
            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Negocio.ObservacionRevisionTecnicoNE oObservacionRevisionTecnicoNE = new Negocio.ObservacionRevisionTecnicoNE();
                    // The text view is found through dialogTexto, so the dialog must be assigned
                    // before a button can be clicked.
                    edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edTexto2);
                    // The caller's object is changed before Guardar, so the new text stays in
                    // memory even if saving fails.
                    pObservacion.Descripcion = edValor.Text;
                    // When Guardar returns false, nothing further runs and the dialog stays open.
                    if (oObservacionRevisionTecnicoNE.Guardar(ref pObservacion, false))
                    {
                        // PermitirGuardar is true only around SaveDataSourceChangesRevision and is
                        // set back to false right after.
                        Data.DataService.PermitirGuardar = true;
                        string sError = "";
                        Data.DataService.SaveDataSourceChangesRevision(ref sError);
                        Data.DataService.PermitirGuardar = false;

                        // Rows.Contains and Rows.Find look up by primary key, so the
                        // pending-changes table must have one on the observation id.
                        DataTable tablaRevisionPendiente = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "ObservacionRevisionTecnico");
                        if (tablaRevisionPendiente != null && tablaRevisionPendiente.Rows.Contains(pObservacion.IdObjeto))
                        {
                            // Keeps a not-yet-sent pending copy of this observation in step with
                            // the edited description.
                            tablaRevisionPendiente.Rows.Find(pObservacion.IdObjeto)["descripcion"] = pObservacion.Descripcion;
                            GestorArchivos.GuardarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, tablaRevisionPendiente);
                        }
                        // The list is refreshed before the dialog closes; on a failed save neither
                        // happens.
                        oListado.oAdapter.ActualizarListaItems();
                        dialogTexto.Dismiss();
                    }
                }
                catch (Exception ex)
                {

                    // An exception is only logged; the dialog stays open with the typed text.
                    Consola.WriteLine(ex.Message);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                // Releases the rotation that DialogoTexto fixed.
                Global.QuitarFijacionRotacion(oListado);
                dialogTexto.Dismiss();
            }
        }

        /// <summary>
        /// Client counterpart of EdicionObservacionTecnico: it uses ObservacionRevisionClienteNE
        /// and the "ObservacionRevisionCliente" pending-changes table.
        /// </summary>
        private sealed class EdicionObservacionCliente
        {
            public ObservacionRevisionCliente pObservacion;
            public ListadoGeneral<T> oListado;
            public TextView edValor;
            public Dialog dialogTexto;

            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Negocio.ObservacionRevisionClienteNE oObservacionRevisionClienteNE = new Negocio.ObservacionRevisionClienteNE();
                    edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edTexto2);
                    pObservacion.Descripcion = edValor.Text;
                    // As in the technician edit, a failed Guardar leaves the dialog open and
                    // writes neither file.
                    if (oObservacionRevisionClienteNE.Guardar(ref pObservacion, false))
                    {
                        string sError = "";
                        Data.DataService.PermitirGuardar = true;
                        Data.DataService.SaveDataSourceChangesRevision(ref sError);
                        Data.DataService.PermitirGuardar = false;

                        // Only the client table of pending changes is touched here.
                        DataTable tablaRevisionPendiente = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "ObservacionRevisionCliente");
                        if (tablaRevisionPendiente != null && tablaRevisionPendiente.Rows.Contains(pObservacion.IdObjeto))
                        {
                            tablaRevisionPendiente.Rows.Find(pObservacion.IdObjeto)["descripcion"] = pObservacion.Descripcion;
                            GestorArchivos.GuardarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, tablaRevisionPendiente);
                        }
                        oListado.oAdapter.ActualizarListaItems();
                        dialogTexto.Dismiss();
                    }
                }
                catch (Exception ex)
                {

                    Consola.WriteLine(ex.Message);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                Global.QuitarFijacionRotacion(oListado);
                dialogTexto.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one new client observation: the revision id, the listing and the text
        /// dialog.
        /// </summary>
        private sealed class NuevaObservacionCliente
        {
            public int idRevision;
            public ListadoGeneral<T> oListado;
            public Dialog dialogTexto;

            /// <summary>
            /// A new observation for idRevision is created with the typed text and today's date,
            /// then saved, after which the revision file is written.
            /// </summary>
            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Entidades.ObservacionRevisionCliente oObservacionRevisionCliente = new Entidades.ObservacionRevisionCliente();
                    oObservacionRevisionCliente.IdObjRevision = idRevision;
                    TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edTexto2);
                    oObservacionRevisionCliente.Descripcion = edValor.Text;
                    // The date is today's, formatted by the ToShortDateString2 extension.
                    oObservacionRevisionCliente.Fecha = DateTime.Today.ToShortDateString2();

                    Negocio.ObservacionRevisionClienteNE oObservacionRevisionClienteNE = new Negocio.ObservacionRevisionClienteNE();
                    // Guardar's result is not checked, so the file save, the start date and the
                    // refresh below run either way.
                    oObservacionRevisionClienteNE.Guardar(ref oObservacionRevisionCliente, false, true);

                    string sError = "";
                    Data.DataService.PermitirGuardar = true;
                    Data.DataService.SaveDataSourceChangesRevision(ref sError);

                    Data.DataService.PermitirGuardar = false;
                    // Adding an observation also calls EstablecerFechaInicioRealRevision for the
                    // revision; the edit and delete handlers in this file do not.
                    oListado.oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);

                    // Here the dialog closes before the refresh, the reverse of the edit handlers.
                    dialogTexto.Dismiss();
                    oListado.oAdapter.ActualizarListaItems();
                }
                catch (Exception ex)
                {
                    // Errors are shown through Consola.MostrarError together with the name of the
                    // method that threw.
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                Global.QuitarFijacionRotacion(oListado);
                dialogTexto.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one client observation delete confirmation.
        /// </summary>
        private sealed class BorradoObservacionCliente
        {
            public ObservacionRevisionCliente pObservacion;
            public ListadoGeneral<T> oListado;
            public Dialog dialogConfirmacion;

            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Negocio.ObservacionRevisionClienteNE oObservacionRevisionClienteNE = new Negocio.ObservacionRevisionClienteNE();
                    // Only when Eliminar succeeds are the revision file written, the list
                    // refreshed and the dialog closed; otherwise the question stays open.
                    if (oObservacionRevisionClienteNE.Eliminar(ref pObservacion, false))
                    {
                        string sError = "";
                        Data.DataService.PermitirGuardar = true;
                        Data.DataService.SaveDataSourceChangesRevision(ref sError);

                        Data.DataService.PermitirGuardar = false;

                        // The list is refreshed before the dialog is dismissed.
                        oListado.oAdapter.ActualizarListaItems();
                        dialogConfirmacion.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                // Cancel only closes; DialogoConfirmacion fixed no rotation.
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Technician counterpart of BorradoObservacionCliente, with the same save, refresh and
        /// dismiss order.
        /// </summary>
        private sealed class BorradoObservacionTecnico
        {
            public ObservacionRevisionTecnico pObservacion;
            public ListadoGeneral<T> oListado;
            public Dialog dialogConfirmacion;

            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Negocio.ObservacionRevisionTecnicoNE oObservacionRevisionTecnicoNE = new Negocio.ObservacionRevisionTecnicoNE();
                    // A false result from Eliminar leaves the confirmation open and the file
                    // unwritten.
                    if (oObservacionRevisionTecnicoNE.Eliminar(ref pObservacion, false))
                    {
                        string sError = "";
                        Data.DataService.PermitirGuardar = true;
                        Data.DataService.SaveDataSourceChangesRevision(ref sError);

                        Data.DataService.PermitirGuardar = false;

                        oListado.oAdapter.ActualizarListaItems();
                        dialogConfirmacion.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one delete confirmation for a correction attached to a revision
        /// result.
        /// </summary>
        private sealed class BorradoCorreccion
        {
            public Entidades.ResultadoRevisionCorreccion pCorreccion;
            public ListadoGeneral<T> oListado;
            public Dialog dialogConfirmacion;

            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Negocio.ResultadoRevisionCorreccionNE oResultadoRevisionCorreccionNE = new Negocio.ResultadoRevisionCorreccionNE();
                    // The deletion works on the ResultadoRevisionCorreccion; the catalogue
                    // correction itself is not touched.
                    if (oResultadoRevisionCorreccionNE.Eliminar(ref pCorreccion, false))
                    {
                        string sError = "";
                        Data.DataService.PermitirGuardar = true;
                        Data.DataService.SaveDataSourceChangesRevision(ref sError);

                        Data.DataService.PermitirGuardar = false;

                        oListado.oAdapter.ActualizarListaItems();
                        dialogConfirmacion.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one forecast delete confirmation; the forecast listing entry is
        /// deleted only after its MaterialPrevisionEntidad rows.
        /// </summary>
        private sealed class BorradoMaterialPrevision
        {
            public MaterialPrevisionEntidadListado pMaterialPrevision;
            public ListadoGeneral<T> oListado;
            public Dialog dialogConfirmacion;

            /// <summary>
            /// Doubles single quotes for the quoted filter literal, for example O'R becomes O''R;
            /// null stays null and concatenates as an empty string.
            /// </summary>
            private static string EscaparLiteral(string sValor)
            {
                return sValor == null ? null : sValor.Replace("'", "''");
            }

            internal void btnAceptar_Click(object sender, EventArgs e)
            {
                try
                {
                    // A forecast with any consumed units is refused: the dialog closes and a
                    // message is shown.
                    if (pMaterialPrevision.UnidadesConsumidas > 0)
                    {
                        dialogConfirmacion.Dismiss();
                        Consola.MostrarMensaje("El articulo seleccionado posee consumos informados, no se puede eliminar hasta que se eliminen los consumos");
                        return;
                    }

                    Negocio.MaterialPrevisionEntidadNE oMaterialPrevisionEntidadNE = new Negocio.MaterialPrevisionEntidadNE();
                    Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new Negocio.MaterialPrevisionEntidadListadoNE();
                    // Selects the entity rows with this product and the revision code of the
                    // listing's planned revision.
                    var lMaterialPrevisionEntidad = oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparLiteral(pMaterialPrevision.IdObjProducto) + "' AND codigoRevision='" + EscaparLiteral(oListado.oRevisionPlanificada.Codigo) + "'");
                    // Stays false when the query returns no rows, which sends control to the else
                    // branch below.
                    bool bRes = false;
                    MaterialPrevisionEntidad oMaterialPrevisionEntidad = null;
                    // Deletes the rows one by one; rows deleted before a failure stay deleted.
                    foreach (MaterialPrevisionEntidad oMP in lMaterialPrevisionEntidad)
                    {
                        oMaterialPrevisionEntidad = oMP;
                        bRes = oMaterialPrevisionEntidadNE.Eliminar(ref oMaterialPrevisionEntidad, false);
                        // The first failed delete ends the loop with bRes false.
                        if (!bRes)
                            break;
                    }

                    // bRes is true only when there was at least one row and every row was deleted.
                    if (bRes)
                    {
                        // bRes is already true at this point, so the refresh and dismiss below
                        // follow whatever this delete returns.
                        if (oMaterialPrevisionEntidadListadoNE.Eliminar(ref pMaterialPrevision, false))
                            bRes = true;
                        if (bRes)
                        {
                            oListado.oAdapter.ActualizarListaItems();

                            dialogConfirmacion.Dismiss();
                        }
                    }
                    else
                    {
                        // Reached when no rows matched or a row delete failed; in both cases the
                        // dialog closes.
                        dialogConfirmacion.Dismiss();
                        // With zero matching rows, the listing entry is deleted with true as the
                        // flag argument and the list refreshed; when a row delete failed, a
                        // message is shown instead.
                        if (lMaterialPrevisionEntidad.Count == 0)
                        {
                            oMaterialPrevisionEntidadListadoNE.Eliminar(ref pMaterialPrevision, true);
                            oListado.oAdapter.ActualizarListaItems();
                        }
                        else
                            Consola.MostrarMensaje("No se pudo eliminar la prevision del material");
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            internal void btnCancelar_Click(object sender, EventArgs e)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one new technician observation: the revision id, the listing and the
        /// text dialog.
        /// </summary>
        private sealed class NuevaObservacionTecnico
        {
            public int idRevision;
            public ListadoGeneral<T> oListado;
            public Dialog dialogTexto;

            internal void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    Entidades.ObservacionRevisionTecnico oObservacionRevisionTecnico = new Entidades.ObservacionRevisionTecnico();
                    oObservacionRevisionTecnico.IdObjRevision = idRevision;
                    TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edTexto2);
                    oObservacionRevisionTecnico.Descripcion = edValor.Text;
                    oObservacionRevisionTecnico.Fecha = DateTime.Today.ToShortDateString2();


                    // Stamped with the current technician from DataProvider.
                    oObservacionRevisionTecnico.IdObjTecnico = DataProvider.IdObjTecnico;
                    // Tied to the listing's equipment when it has one; otherwise the equipment id
                    // is 0.
                    if (oListado.IdEquipo != 0)
                    {
                        oObservacionRevisionTecnico.IdObjEquipamiento = oListado.IdEquipo;
                    }
                    else
                    {
                        oObservacionRevisionTecnico.IdObjEquipamiento = 0;
                    }
                    Negocio.ObservacionRevisionTecnicoNE oObservacionRevisionTecnicoNE = new Negocio.ObservacionRevisionTecnicoNE();

                    // Guardar's result is not checked, so the file write, the start date and the
                    // refresh below always run.
                    oObservacionRevisionTecnicoNE.Guardar(ref oObservacionRevisionTecnico, false, true);


                    Data.DataService.PermitirGuardar = true;
                    string sError = "";
                    Data.DataService.SaveDataSourceChangesRevision(ref sError);

                    Data.DataService.PermitirGuardar = false;
                    // As with client observations, adding sets the revision's real start date.
                    oListado.oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);

                    dialogTexto.Dismiss();
                    oListado.oAdapter.ActualizarListaItems();
                }
                catch (Exception ex)
                {
                    Consola.WriteLine(ex.Message);
                }
            }

            internal void btnCancelar_Click(object a, EventArgs b)
            {
                Global.QuitarFijacionRotacion(oListado);
                dialogTexto.Dismiss();
            }
        }

        /// <summary>
        /// Holds the state of one new-correction dialog: the result, the revision, the available
        /// corrections and the ids already attached.
        /// </summary>
        private sealed class NuevaCorreccion
        {
            public ListadoGeneral<T> oListado;
            public int IdResultadoRevision;
            public int idRevision;
            public Negocio.CorreccionNE oCorreccionNE;
            public Dialog dialogTexto;
            /// <summary>
            /// Filled in AgregarCorreccion before the list is filtered, and read by
            /// NoExisteCorreccion.
            /// </summary>
            public int[] ids_correcciones_existentes;
            public List<Entidades.Correccion> oListCorrecciones;

            /// <summary>
            /// The method is async void, so its awaits return to the UI. The try below catches
            /// errors from its own awaits, but not from the button delegate defined further down,
            /// which runs later.
            /// </summary>
            internal async void btnAceptar_Click(object a, EventArgs b)
            {
                try
                {
                    // 0 means the placeholder is selected; see the message at the end.
                    if (oListado.IdObjCorreccion != 0)
                    {
                        Entidades.ResultadoRevisionCorreccion oResultadoCorreccion = new Entidades.ResultadoRevisionCorreccion();
                        oResultadoCorreccion.IdObjResultadoRevision = IdResultadoRevision;
                        oResultadoCorreccion.IdObjCorreccion = oListado.IdObjCorreccion;
                        // The catalogue correction's code, description and workshop and
                        // replacement flags are copied into the new result row.
                        Entidades.Correccion oCorreccion = oCorreccionNE.GetByID(oListado.IdObjCorreccion.ToString());
                        oResultadoCorreccion.Codigo = oCorreccion.Codigo;
                        oResultadoCorreccion.Descripcion = oCorreccion.Descripcion;
                        oResultadoCorreccion.RequiereTaller = oCorreccion.RequiereTaller;
                        oResultadoCorreccion.RequiereEquipoSustitucion = oCorreccion.RequiereEquipoSustitucion;
                        // New corrections start as not completed; CompletadoCorreccion_Click
                        // toggles this value later.
                        oResultadoCorreccion.Completado = 0;
                        Negocio.ResultadoRevisionCorreccionNE oResultadoRevisionCorreccionNE = new Negocio.ResultadoRevisionCorreccionNE();
                        // Saved before the dialog closes and before any pickup logic, so the later
                        // branches work on a correction that already exists.
                        oResultadoRevisionCorreccionNE.Guardar(ref oResultadoCorreccion, false, true);


                        // The selection dialog closes before any pickup question is shown.
                        dialogTexto.Dismiss();
                        // A correction is saved to the revision file here unless both it and the
                        // configuration need the workshop; then saving waits until the user confirms a
                        // pickup in the dialog below.
                        if (!(oResultadoCorreccion.RequiereTaller == 1 && oListado.oConfig.tieneTaller == 1))
                        {
                            string sError = "";
                            Data.DataService.PermitirGuardar = true;
                            Data.DataService.SaveDataSourceChangesRevision(ref sError);

                            Data.DataService.PermitirGuardar = false;
                            oListado.oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);
                            oListado.oAdapter.ActualizarListaItems();
                        }


                        // Filled through the out parameter below, or by the async lookup when the
                        // equipment is not found in a pickup.
                        DataRow oRow = null;
                        if (oResultadoCorreccion.RequiereTaller == 1 && oListado.oConfig.tieneTaller == 1) //Recogemos los equipos como defectuosos, estados 1 y 2 no recogidos 3 y 4 recogidos 5 anulados
                        {
                            Negocio.RecogidaNE oRecogidaNE = new Negocio.RecogidaNE();
                            // Checks whether this equipment is already in a pickup for the
                            // revision code, system type and centre, returning that pickup's row.
                            bool bEquipoEnRecogida = oRecogidaNE.EstaEquipoEnRecogidaRevision(oListado.oRevisionPlanificada.Codigo, oListado.IdEquipo, oListado.oTipoEquipamientoSistema.IdObjeto, oListado.oRevisionPlanificada.IdObjCentro, out oRow);

                            if (bEquipoEnRecogida)
                            {
                                // The pickup's state read from its row decides, below, whether to
                                // ask about picking up.
                                int idEstadoRecogida = oRow.Field<int>("IdObjEstadoRecogida");
                                // When the equipment's pickup is already completed, the list is
                                // only refreshed and no question is asked.
                                if (oRecogidaNE.EstaEquipoEnRecogidaCompletado(oRow.Field<int>("IdObjeto"), oListado.IdEquipo))
                                {
                                    oListado.oAdapter.ActualizarListaItems();
                                }
                                else if (idEstadoRecogida < 3)
                                {
                                    // Only a pickup in a state below 3 leads to the question; a
                                    // state of 3 or more that is not completed leads to neither a
                                    // refresh nor a question.
                                    oListado.oAdapter.ActualizarListaItems();
                                    oListado.PreguntaRecogerEquipo(oRow, oListado.IdEquipo);
                                }

                            }
                            else
                            {
                                // Set only when the latest pickup of the revision is still open.
                                bool bPreguntarRecogida = false;

                                // Reads the latest pickup for the revision code, system type and
                                // centre, even though this equipment is not in it.
                                oRow = await oRecogidaNE.GetByCodigoRevisionUltimaAsync(oListado.oRevisionPlanificada.Codigo, oListado.oTipoEquipamientoSistema.IdObjeto, oListado.oRevisionPlanificada.IdObjCentro);
                                // An existing pickup still below state 3 is reused by asking to
                                // add the equipment to it.
                                if (oRow != null && oRow.Field<int>("IdObjEstadoRecogida") < 3)
                                {
                                    bPreguntarRecogida = true;
                                }

                                if (bPreguntarRecogida)
                                {
                                    oListado.oAdapter.ActualizarListaItems();
                                    oListado.PreguntaRecogerEquipo(oRow, oListado.IdEquipo);
                                }
                                else
                                {
                                    // With no open pickup, a new question dialog is built inline,
                                    // with the same layout as DialogoConfirmacion, offering to
                                    // generate one.
                                    Dialog dialogConfirmacion = new TelratorDialog(oListado, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogConfirmacion.SetTitle("Telrator");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_encuesta);

                                    TextView textView = (TextView)dialogConfirmacion.FindViewById(Resource.Id.tvMensaje);
                                    textView.Text = "La corrección agregada requiere taller. ¿Quiere generar una recogida para el equipamiento actual?";

                                    Button btnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btAceptar);
                                    // Runs later, when the user taps yes; it is outside the
                                    // surrounding try, so its errors are not caught there.
                                    btnAceptar.Click += async delegate (object sender, EventArgs e)
                                    {
                                        // The client-risk check applies only when both
                                        // configuration flags are 1; otherwise the operation
                                        // counts as allowed.
                                        if (oListado.oConfig.SyncroprivoLor == 1 && oListado.oConfig.ControlaRiesgosCliente == 1)
                                        {
                                            var oRecogidaActual = await oRecogidaNE.GetByCodigoRevisionAsync(oListado.oRevisionPlanificada.Codigo, oListado.oTipoEquipamientoSistema.IdObjeto, oListado.oRevisionPlanificada.Centro.IdObjeto);

                                            // The check runs only when the revision has no current
                                            // pickup; otherwise the flags keep their earlier
                                            // values.
                                            if (oRecogidaActual == null)
                                            {
                                                string sMensajeRiesgo = "";
                                                // bRiesgoAsumido makes the check run at most once
                                                // per listing, because it is set to true right after
                                                // the first call.
                                                if (!oListado.bRiesgoAsumido)
                                                {
                                                    // Returns whether there was no error, and gives out
                                                    // whether to block and the message; all three are
                                                    // kept on the listing.
                                                    oListado.bNoTieneError = privoLor.Global.VerificarRiesgosCliente(oListado.oRevisionPlanificada.Centro, "recogida", oListado, out oListado.bBloquearOperacion, out sMensajeRiesgo);
                                                    oListado.bRiesgoAsumido = true;
                                                    oListado.sMensajeRiesgo = sMensajeRiesgo;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            oListado.bRiesgoAsumido = true;
                                            oListado.bNoTieneError = true;
                                        }

                                        // When there is no error and the operation is not blocked,
                                        // the revision file is written, a service for this
                                        // equipment is generated, and the pickup question follows.
                                        if (oListado.bNoTieneError)
                                        {
                                            // This is the point where the deferred file save for a
                                            // workshop correction happens.
                                            if (!oListado.bBloquearOperacion)
                                            {
                                                string sError = "";
                                                Data.DataService.PermitirGuardar = true;
                                                Data.DataService.SaveDataSourceChangesRevision(ref sError);

                                                Data.DataService.PermitirGuardar = false;
                                                oListado.oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);
                                                oListado.oAdapter.ActualizarListaItems();

                                                Negocio.ServicioNE oServicioNE = new Negocio.ServicioNE();
                                                // The service is generated for a single equipment,
                                                // whose id is passed as a string in the code list.
                                                int idEquipo = oListado.IdEquipo;
                                                List<string> codigosEquipos = new List<string>();
                                                codigosEquipos.Add(idEquipo.ToString());
                                                bool RecogidaLogistica = false;
                                                bool bSinRevisar = false;
                                                bool bMantenimientoTiempo = false;
                                                int idObjGrupoTecnico = 0;
                                                // The technician group comes from the first row of
                                                // the Revision table in the revision file when it
                                                // exists; otherwise it is 0.
                                                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("Revision"))
                                                {
                                                    DataTable dtRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"];
                                                    if (dtRevision.Rows.Count > 0)
                                                    {
                                                        idObjGrupoTecnico = (int)dtRevision.Rows[0]["idObjGrupoTecnico"];
                                                    }
                                                }
                                                DataRow drServicio = null;

                                                // drServicio is filled by reference and stays null
                                                // when no service was generated, which skips the
                                                // steps below.
                                                oServicioNE.GenerarServicioRevision(oListado.oRevisionPlanificada.Codigo, oListado.oRevisionPlanificada.Centro, oListado.oTipoEquipamientoSistema, codigosEquipos,
                                               new List<string>(), RecogidaLogistica, bSinRevisar, bMantenimientoTiempo, ref drServicio, idObjGrupoTecnico);

                                                // The time-record header uses the new service's
                                                // Codigo and the planned revision's centre.
                                                if (drServicio != null)
                                                {
                                                    Negocio.RegistroTiempoTrabajoNE oRegTiempoNE = new Negocio.RegistroTiempoTrabajoNE();
                                                    oRegTiempoNE.GuardarCabeceraRegistroTiempos(drServicio.Field<string>("Codigo"), 105, oListado.oRevisionPlanificada.IdObjCentro);

                                                    // Local changes are saved after the time header so
                                                    // both are stored before the pickup question.
                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                    oListado.oAdapter.ActualizarListaItems();
                                                    // The new service row is what PreguntaRecogerEquipo
                                                    // receives as the pickup row.
                                                    oListado.PreguntaRecogerEquipo(drServicio, oListado.IdEquipo);
                                                }
                                            }
                                            else
                                            {
                                                // A blocked operation shows the risk message, after
                                                // which the flags are reset.
                                                if (oListado.bBloquearOperacion)
                                                {
                                                    Consola.MostrarMensaje(oListado.sMensajeRiesgo);
                                                }
                                                // The reset leaves bRiesgoAsumido true, so later
                                                // accepts on this listing do not call
                                                // VerificarRiesgosCliente again.
                                                oListado.bRiesgoAsumido = true;
                                                oListado.sMensajeRiesgo = "";
                                                oListado.bBloquearOperacion = false;
                                            }


                                        }
                                        else
                                        {
                                            // When the risk check reports an error, the correction
                                            // saved above is removed.
                                            oResultadoRevisionCorreccionNE.Eliminar(ref oResultadoCorreccion, false);
                                            // Disconnection gets its own message; otherwise the
                                            // stored risk message is shown when there was an error
                                            // or a block.
                                            if (DataProvider.Desconectado)
                                            {
                                                Consola.MostrarMensaje("No se puede crear el trabajo porque no se pudo verificar el riesgo actual del cliente. Verifique la conexion a internet y vuelva a intentarlo");
                                            }
                                            else if (oListado.bNoTieneError == false || oListado.bBloquearOperacion)
                                            {
                                                Consola.MostrarMensaje(oListado.sMensajeRiesgo);
                                            }
                                            // The flags are reset the same way as in the blocked
                                            // branch.
                                            oListado.bRiesgoAsumido = true;
                                            oListado.sMensajeRiesgo = "";
                                            oListado.bBloquearOperacion = false;
                                        }

                                        // Every path through the yes handler ends by closing the
                                        // question.
                                        dialogConfirmacion.Dismiss();

                                    };
                                    Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btCancelar);
                                    // No just refreshes and closes; the correction saved earlier
                                    // stays, and no file save runs on this path.
                                    btnCancelar.Click += delegate (object sender, EventArgs e)
                                    {

                                        // The list is refreshed so the newly saved correction
                                        // appears.
                                        oListado.oAdapter.ActualizarListaItems();

                                        dialogConfirmacion.Dismiss();

                                    };
                                    dialogConfirmacion.Show();
                                }


                            }
                        }
                        else
                        {
                            // Non-workshop path; it refreshes again after the earlier refresh,
                            // guarded against a null adapter.
                            if (oListado.oAdapter != null)
                                oListado.oAdapter.ActualizarListaItems();
                        }
                    }
                    else
                    {

                        // With no correction chosen, the selection dialog stays open.
                        Consola.MostrarMensaje("Seleccione una corrección");
                    }
                }

                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                }
            }

            /// <summary>
            /// Releases the rotation that AgregarCorreccion fixed.
            /// </summary>
            internal void btnCancelar_Click(object a, EventArgs b)
            {
                Global.QuitarFijacionRotacion(oListado);
                dialogTexto.Dismiss();
            }

            /// <summary>
            /// Linear search of the attached ids; for example, with {2, 5}, correction 5 returns
            /// false and correction 3 returns true.
            /// </summary>
            internal bool NoExisteCorreccion(Entidades.Correccion c)
            {
                return !ids_correcciones_existentes.Contains(c.IdObjeto);
            }

            /// <summary>
            /// For an ArrayAdapter, e.Id equals the position, so 0 is the placeholder and position
            /// n maps to oListCorrecciones[n - 1].
            /// </summary>
            internal void spCorrecciones_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
            {
                // Example: position 2 selects oListCorrecciones[1], and its IdObjeto becomes the
                // listing's IdObjCorreccion.
                if (e.Id > 0)
                {
                    oListado.IdObjCorreccion = oListCorrecciones[(int)e.Id - 1].IdObjeto;
                }
                else
                {
                    oListado.IdObjCorreccion = 0;
                }
            }
        }
    }
}
