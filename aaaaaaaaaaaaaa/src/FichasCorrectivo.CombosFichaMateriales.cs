/*
 * Runs the spinner wiring and the materials forecast section of the corrective work order screen.
 * CargarComboLista fills a spinner with a blank first entry and stores the entities behind it in
 * oDicListas under the spinner's Id, so SpCombo_ItemSelected can turn a picked position back into
 * an entity. SpCombo_ItemSelected compares that entity with the one already held for its type and
 * raises SelectItemComboEvent only on a real change; picking the blank entry clears dependent
 * selections instead. CargarFichaMateriales chooses the product, prepares the units field, works
 * out editability from the order's state and starts CargarMateriales on a background thread behind
 * a progress bar. BtnGuardarPrevision_Click validates and stores the forecast, then locks the
 * product choice.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Android.Resource;
using static Android.Views.View;
using static Android.Widget.AdapterView;
using static Android.Widget.CompoundButton;
using Task = System.Threading.Tasks.Task;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Reference of the product whose forecast is shown. CargarFichaMateriales sets it from the
        /// chosen product's Referencia, and it is passed to the materials query and the save. While
        /// it is empty, BtnGuardarPrevision_Click refuses to save and asks for a material.
        /// </summary>
        private string IdObjProductoPrevision = "";
        /// <summary>
        /// Entities behind each spinner, keyed by the spinner's Id as text. CargarComboLista
        /// replaces the entry every time a spinner is refilled. SpCombo_ItemSelected reads it with
        /// position minus one, because position 0 is the inserted blank entry.
        /// </summary>
        private Dictionary<string, List<Datos.IBase>> oDicListas = new Dictionary<string, List<Datos.IBase>>();

        /// <summary>
        /// Shows or hides the date range controls of dialogFiltros and records the choice in
        /// historia_con_fecha. Exceptions are swallowed, so a missing view leaves the dialog as it
        /// was without any message.
        /// </summary>
        private void ChkFiltrarFechas_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                bool valor;
                // A null argument counts as unchecked, so the handler can be called directly with
                // null to hide the range and turn the date filter off.
                if (e != null)
                {
                    valor = e.IsChecked;
                }
                else
                {
                    valor = false;
                }

                TextView lblFiltrarFechas = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFiltrarFechas);
                FlatUI.FlatButton btnFecha = (FlatUI.FlatButton)dialogFiltros.FindViewById(Resource.Id.btnDesde);
                TextView lblHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblTxtHasta);
                FlatUI.FlatButton btnHasta = (FlatUI.FlatButton)dialogFiltros.FindViewById(Resource.Id.btnHasta);

                if (valor)
                {
                    lblFiltrarFechas.Visibility = ViewStates.Visible;
                    btnFecha.Visibility = ViewStates.Visible;
                    lblHasta.Visibility = ViewStates.Visible;
                    btnHasta.Visibility = ViewStates.Visible;
                    historia_con_fecha = true;
                }
                else
                {
                    // Invisible rather than Gone, so the hidden controls keep their space and the
                    // dialog layout does not shift when the box is toggled.
                    lblFiltrarFechas.Visibility = ViewStates.Invisible;
                    btnFecha.Visibility = ViewStates.Invisible;
                    lblHasta.Visibility = ViewStates.Invisible;
                    btnHasta.Visibility = ViewStates.Invisible;
                    historia_con_fecha = false;
                }

            }
            catch (System.Exception ex) {

            }
        }

        /// <summary>
        /// Fills a spinner from DataRows, reading the display text from the column named by
        /// pPropiedadMostrar. No blank entry is inserted, so position i shows row i. Each call
        /// attaches one more ItemSelected lambda to the spinner.
        /// </summary>
        private void CargarCombo(string pTipoItems, Spinner pCombo, List<DataRow> pListaItems, string pPropiedadMostrar)
        {
            try
            {
                var sItemsadapter = new ArrayAdapter<String>(oActivity.BaseContext, Android.Resource.Layout.SimpleSpinnerItem);
                for (int i = 0; i < pListaItems.Count; i++) {

                    var oItem = pListaItems[i];
                    // Field<string> requires the display column to hold a string or DBNull. Any
                    // other type throws, and the exception is rethrown to the caller.
                    sItemsadapter.Insert(oItem.Field<string>(pPropiedadMostrar), i);
                }
                    
                sItemsadapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                pCombo.Adapter = sItemsadapter;
                pCombo.Prompt = "Seleccione " + pTipoItems;


                pCombo.ItemSelected += (s, e) =>
                    {
                        long piTodos = Convert.ToInt64(pListaItems[(int)e.Id].Field<int>("IdObjeto"));
                    };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Generic loader used by the entity combos. Every item must be a Datos.IBase, or
        /// ConvertAll throws an InvalidCastException that is rethrown. The display text comes from
        /// GetPropertyValue on pPropiedadMostrar. With disabled set, the spinner uses the disabled
        /// item layout and stops taking input.
        /// </summary>
        public void CargarComboLista<T>(string pTipoItems, Spinner pCombo, List<T> pListaItems, string pPropiedadMostrar, bool disabled = false)
        {
            try
            {

                var oListadoBases = pListaItems.ConvertAll(x => (Datos.IBase)x);

                // Remove before Add because Dictionary.Add throws on a duplicate key. A refill
                // replaces the spinner's list rather than failing.
                if (oDicListas.ContainsKey(pCombo.Id.ToString()))
                {
                    oDicListas.Remove(pCombo.Id.ToString());
                }

                oDicListas.Add(pCombo.Id.ToString(), oListadoBases);

                Spinner pComboSpinner = pCombo;

                // The texts keep the order of oListadoBases, so the adapter entries line up with
                // the stored list once the blank entry is accounted for.
                IList<string> oListaTextos = oListadoBases.AsEnumerable().Select((oItem) => oItem.GetPropertyValue(pPropiedadMostrar).ToString()).ToList();

                ArrayAdapter sItemsadapter = null;
                if (disabled == false)
                {
                    sItemsadapter = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item, oListaTextos);
                    pCombo.Enabled = true;
                }
                else
                {
                    sItemsadapter = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item_disabled, oListaTextos);
                    pCombo.Enabled = false;
                }
                // The blank entry shifts every real item down by one. With three items, positions
                // 1, 2 and 3 map to list indexes 0, 1 and 2 in SpCombo_ItemSelected, and position
                // 0 means no selection.
                sItemsadapter.Insert("", 0);
                sItemsadapter.SetDropDownViewResource(Resource.Layout.spinner_item_dropdown);
                pComboSpinner.Adapter = sItemsadapter;
                pComboSpinner.Prompt = "Seleccione " + pTipoItems;
                if (pListaItems.Count > 0)
                {
                    // The Tag holds the runtime type name of the items, for example "Centro".
                    // SpCombo_ItemSelected matches it against nameof(...) when the blank entry is
                    // picked. An empty list leaves any earlier Tag in place.
                    pComboSpinner.Tag = pListaItems[0].GetType().Name;
                }

                // Clears the ItemSelected handlers through cEventHelper first. The -= then += pair
                // keeps repeated loads from attaching SpCombo_ItemSelected more than once.
                cEventHelper.RemoveEventHandler(pComboSpinner, "ItemSelected");
                pComboSpinner.ItemSelected -= SpCombo_ItemSelected;
                pComboSpinner.ItemSelected += SpCombo_ItemSelected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shared ItemSelected handler for every spinner filled by CargarComboLista. A real entry
        /// goes through a per-type check that decides whether the choice differs from the current
        /// one. The blank entry triggers a cascade of resets chosen by the spinner's Tag. Any
        /// exception, including a spinner never registered in oDicListas, is shown through
        /// Consola.MostrarError.
        /// </summary>
        private void SpCombo_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            try
            {
                Spinner spinner = (Spinner)sender;

                // The indexer throws KeyNotFoundException for a spinner that was not filled
                // through CargarComboLista. The catch below turns that into an error message.
                List<Datos.IBase> lstIBases = oDicListas[spinner.Id.ToString()];

                // With an empty list nothing happens, not even the reset branch for the blank
                // entry.
                if (lstIBases.Count > 0)
                {
                    // ArrayAdapter reports an item's position as its id, so e.Id is the spinner
                    // position and 0 is the blank entry.
                    if (e.Id > 0)
                    {
                        // Upper bound check: with 4 items, positions 1 to 4 are accepted and map
                        // to indexes 0 to 3.
                        if (e.Id <= lstIBases.Count)
                        {
                            bool continuar = true;
                            var item = lstIBases[(int)e.Id - 1];

                            // Picking the client already held in oCliente raises no event. When no
                            // client is held, any pick goes through.
                            if (item is Cliente)
                            {


                                var itemCliente = (Cliente)item;
                                if (oCliente != null)
                                {
                                    if (itemCliente.IdObjeto == oCliente.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                            }
                            if (item is Centro)
                            {
                                string mensaje = "";
                                var itemCentro = (Centro)item;
                                // The flag is reset on every site selection, including a
                                // re-selection of the same site. It ends up true only when the
                                // chosen site has RequierePresupuesto == 1. The block and budget
                                // notice is shown only for a site other than the current one.
                                requierePresupuesto = false;
                                {
                                    // Picking the current site again skips the block and budget
                                    // checks and the event. The budget flag is still restored from
                                    // that site.
                                    if (oCentro != null && itemCentro.IdObjeto == oCentro.IdObjeto)
                                    {
                                        continuar = false;
                                        requierePresupuesto = itemCentro.RequierePresupuesto == 1;

                                    }
                                    else
                                    {
                                        // Default text, used when only the client is blocked. A
                                        // block on the site itself overrides both the text and the
                                        // id. For example, client block 2 and site block 5 give
                                        // idTipoBloqueo 5 with the site wording.
                                        string motivoBloqueo = "- El cliente esta bloqueado";
                                        int idTipoBloqueo = 0;
                                        if (itemCentro.Cliente == null)
                                        {
                                            // Loads the client once and keeps it on the Centro
                                            // item, so later selections of the same item skip the
                                            // lookup.
                                            itemCentro.Cliente = oClienteNE.GetByID(itemCentro.IdObjCliente.ToString());
                                        }
                                        int idBloqueoCliente = itemCentro.Cliente.IdObjTipoBloqueo;
                                        if (idBloqueoCliente != 0)
                                        {
                                            idTipoBloqueo = idBloqueoCliente;
                                        }
                                        int idBloqueoCentro = itemCentro.IdObjTipoBloqueo;
                                        if (idBloqueoCentro != 0)
                                        {
                                            motivoBloqueo = "- El centro esta bloqueado";
                                            idTipoBloqueo = idBloqueoCentro;
                                        }
                                        Negocio.TipoBloqueoNE oTipoBloqueoNE = new Negocio.TipoBloqueoNE();
                                        // The block text is built only when the block type is
                                        // found. An unknown id therefore shows no block message.
                                        if (idTipoBloqueo != 0)
                                        {
                                            TipoBloqueo oTipoBloqueo = oTipoBloqueoNE.GetByID(idTipoBloqueo.ToString());
                                            if (oTipoBloqueo != null)
                                            {
                                                mensaje = motivoBloqueo + " por el siguiente motivo " + Environment.NewLine + oTipoBloqueo.Descripcion;
                                            }
                                        }
                                        // The budget notice follows any block text after a blank
                                        // line, or stands alone.
                                        if (itemCentro.RequierePresupuesto == 1)
                                        {
                                            if (mensaje != "")
                                            {
                                                mensaje = mensaje + Environment.NewLine + Environment.NewLine + "- El centro seleccionado requiere un presupuesto previo";
                                            }
                                            else
                                            {
                                                mensaje = "- El centro seleccionado requiere un presupuesto previo";
                                            }
                                            requierePresupuesto = true;
                                        }
                                        // The message is only informative. continuar stays true on
                                        // this path, so a blocked site is still selected and the
                                        // event still fires.
                                        if (mensaje != "")
                                        {
                                            Consola.MostrarMensaje(mensaje, "", 0, true, false, false, false);
                                        }
                                    }
                                }
                            }
                            // Same rule as for clients: picking the zone already held in oZona
                            // raises no event.
                            if (item is Zona)
                            {

                                var itemZona = (Zona)item;
                                if (oZona != null)
                                {
                                    if (itemZona.IdObjeto == oZona.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                            }
                            // Revisions are compared by Codigo, not IdObjeto. Picking the same
                            // code raises no event.
                            if (item is RevisionPlanificadaTecnico)
                            {

                                var itemRevision = (RevisionPlanificadaTecnico)item;
                                if (oRevisionPlanificadaTecnico != null && itemRevision != null && itemRevision.Codigo == oRevisionPlanificadaTecnico.Codigo)
                                {
                                    continuar = false;
                                }
                                if (itemRevision == null)
                                {
                                    continuar = false;
                                }
                                // With no revision held yet, the pick is stored directly in
                                // oRevisionPlanificadaTecnico and no event is raised. Only later
                                // changes notify listeners.
                                if (oRevisionPlanificadaTecnico == null && itemRevision != null)
                                {
                                    continuar = false;
                                    oRevisionPlanificadaTecnico = itemRevision;
                                }
                            }
                            // Severity, failure type and equipment type below all follow the same
                            // rule: no event when the pick has the same IdObjeto as the held
                            // value, an event otherwise, including when none is held.
                            if (item is Severidad)
                            {

                                var itemSeveridad = (Severidad)item;
                                if (oSeveridad != null)
                                {
                                    if (itemSeveridad.IdObjeto == oSeveridad.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                            }
                            if (item is TipoFallo)
                            {

                                var itemFallo = (TipoFallo)item;
                                if (oTipoFallo != null)
                                {
                                    if (itemFallo.IdObjeto == oTipoFallo.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                            }
                            if (item is TipoEquipamiento)
                            {

                                var itemTipoEquipamiento = (TipoEquipamiento)item;
                                if (oTipoEquipamiento != null)
                                {
                                    if (itemTipoEquipamiento.IdObjeto == oTipoEquipamiento.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                            }
                            // Unlike the other types, with no technician held the pick raises no
                            // event. The event fires only when switching from one technician to
                            // another.
                            if (item is Tecnico)
                            {

                                var itemTecnico = (Tecnico)item;
                                if (oTecnico != null)
                                {
                                    if (itemTecnico.IdObjeto == oTecnico.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                                else
                                {
                                    continuar = false;
                                }
                            }

                            // With no schedule type held, the pick explicitly goes through and
                            // raises the event.
                            if (item is TipoHorario)
                            {

                                var itemTipoHorario = (TipoHorario)item;
                                if (oTipoHorario != null)
                                {
                                    if (itemTipoHorario.IdObjeto == oTipoHorario.IdObjeto)
                                    {
                                        continuar = false;
                                    }
                                }
                                else
                                {
                                    continuar = true;
                                }
                            }
                            // bSeModificoGeneral is set before the handlers run. The event carries
                            // the picked entity, and sender is the spinner.
                            if (continuar)
                            {
                                bSeModificoGeneral = true;
                                SelectItemComboEventArgs si = new SelectItemComboEventArgs(item);
                                SelectItemComboEvent?.Invoke(sender, si);
                            }
                        }
                    }
                    else
                    {
                        // Blank entry picked: clears state by the spinner's Tag in a cascade.
                        // Cliente clears site, zone and equipment type; Centro clears zone and
                        // equipment type; Zona clears equipment type; a revision clears itself.
                        // Any other Tag, such as Severidad, leaves its held value unchanged.
                        Spinner spinnerCombo = (Spinner)sender;
                        if (spinnerCombo.Tag != null)
                        {
                            string tipoCombo = spinnerCombo.Tag.ToString();

                            switch (tipoCombo)
                            {
                                case nameof(Cliente):
                                    {
                                        // cmbZona is checked for null throughout, while cmbCentro
                                        // and cmbTipoEquipamiento are used directly.
                                        cmbCentro.Enabled = false;
                                        if (cmbZona != null)
                                        {
                                            cmbZona.Enabled = false;
                                            // An adapter with no items empties the dependent
                                            // spinner until it is loaded again.
                                            var sZonaadaptervacio = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                            cmbZona.Adapter = sZonaadaptervacio;
                                        }
                                        cmbTipoEquipamiento.Enabled = false;
                                        oTipoEquipamiento = null;
                                        oZona = null;
                                        oCentro = null;
                                        oCliente = null;

                                        var sCentroadaptervacio = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                        cmbCentro.Adapter = sCentroadaptervacio;

                                        var sTipoEquipamientoadaptervacio2 = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                        cmbTipoEquipamiento.Adapter = sTipoEquipamientoadaptervacio2;
                                    }
                                    break;
                                // The client and the site spinner itself stay as they are. Only
                                // the held site and the controls below it are reset.
                                case nameof(Centro):
                                    {
                                        if (cmbZona != null)
                                        {
                                            cmbZona.Enabled = false;
                                        }

                                        cmbTipoEquipamiento.Enabled = false;
                                        oTipoEquipamiento = null;
                                        oZona = null;
                                        oCentro = null;
                                        if (cmbZona != null)
                                        {
                                            var sZonaadaptervacio = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                            cmbZona.Adapter = sZonaadaptervacio;
                                        }

                                        var sTipoEquipamientoadaptervacio2 = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                        cmbTipoEquipamiento.Adapter = sTipoEquipamientoadaptervacio2;
                                    }
                                    break;
                                case nameof(Zona):
                                    {
                                        cmbTipoEquipamiento.Enabled = false;
                                        oTipoEquipamiento = null;
                                        oZona = null;

                                        var sTipoEquipamientoadaptervacio2 = new ArrayAdapter<String>(oActivity.BaseContext, Resource.Layout.spinner_item);
                                        cmbTipoEquipamiento.Adapter = sTipoEquipamientoadaptervacio2;
                                    }
                                    break;
                                case nameof(RevisionPlanificadaTecnico):
                                    {
                                        oRevisionPlanificadaTecnico = null;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the message with the name of the throwing method and the exception source.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Prepares the materials forecast section and does nothing when the order row for
        /// IDPrincipal is missing. A non-zero IdMaterialPrevisionListadoActual loads that forecast
        /// with its product locked. Otherwise the default material is offered and can be changed
        /// while the order is editable. Materials then load on a background thread, and the add and
        /// remove icons follow the order state.
        /// </summary>
        public void CargarFichaMateriales()
        {
            DataRow oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

            if (oAccionCorrectiva != null)
            {
                TextView txtTitulo = oView.FindViewById<TextView>(Resource.Id.txtTitulo);
                txtTitulo.SetTextSize(ComplexUnitType.Dip, 14);

                // tipoOrdenTrabajo 1 gives the corrective title; any other value gives the
                // installation title.
                if (tipoOrdenTrabajo == 1)
                {
                    txtTitulo.Text = "Previsiones y consumos de materiales de correctivo";
                }
                else
                {
                    txtTitulo.Text = "Previsiones y consumos de materiales de instalación";
                }
                
                // Products are kept sorted by Descripcion in oListProductos, which is also used to
                // find the selected product in the spinner.
                oListProductos = oProductoNE.GetAll();
                oListProductos = (from p in oListProductos.AsEnumerable()
                                  orderby p.Descripcion
                                  select p).ToList();

                Negocio.MaterialPrevisionEntidadListadoNE oNE = new MaterialPrevisionEntidadListadoNE();

                MaterialPrevisionEntidadListado mat = null;

                if (IdMaterialPrevisionListadoActual != 0)
                {
                    mat = oNE.GetByID(IdMaterialPrevisionListadoActual.ToString());
                }

                // The default material is used unless an existing forecast names its own product
                // by code.
                Producto material = oProductoNE.GetMaterialPorDefecto();
                if (mat != null)
                {
                    material = oProductoNE.GetByCodigo(mat.IdObjProducto);
                }

                if (material != null)
                {
                    // The Referencia goes into both IdObjProducto and IdObjProductoPrevision. The
                    // save and the materials query use the second.
                    IdObjProducto = material.Referencia;
                    IdObjProductoPrevision = IdObjProducto;
                    CargarComboProductoPrevision(false, false, IdObjProductoPrevision);

                    //cargar el producto seleccionado
                    Spinner spinner = (Spinner)oView.FindViewById(Resource.Id.cmbProductoPrevision);
                    this.SeleccionarItemCombo<Producto>(spinner, material.Referencia, this.oListProductos, "Referencia");
                }
                else
                {
                    // No product at all: the combo loads with an empty reference, and saving is
                    // refused until a material is chosen.
                    CargarComboProductoPrevision(false, false, "");
                }

                TextView txtUnidades, txtInstalado, txtPrevisto;
                txtUnidades = oView.FindViewById<TextView>(Resource.Id.txtUnidades);
                txtInstalado = oView.FindViewById<TextView>(Resource.Id.txtUnidadesSinDecimales);
                // The installed units field is hidden; only the planned units are shown.
                txtInstalado.Visibility = ViewStates.Gone;
                txtPrevisto = oView.FindViewById<TextView>(Resource.Id.txtUnidadesPrevistas);
                txtUnidades.Text = "0,00";
                oView.FindViewById<TextView>(Resource.Id.lblPrevisiones).Visibility = ViewStates.Gone;
                oView.FindViewById<TextView>(Resource.Id.lblPrevisiones).Click += LblPrevisiones_Click;
                oView.FindViewById<TextView>(Resource.Id.txtTitulo).Click += TxtTitulo_Click;

                ConfigNE oConfigNE = new ConfigNE();
                ConfigApp config = oConfigNE.Get();

                // The key listener limits typing to digits and both decimal separators. The save
                // turns ',' into '.' before parsing.
                txtUnidades.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
                txtUnidades.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,");

                // At most 7 characters in total, for example "1234,56".
                txtUnidades.SetFilters(new Android.Text.IInputFilter[]
                {new Android.Text.InputFilterLengthFilter(7),
                 new DecimalDigitsInputFilter(2)});

                if (mat != null)
                {
                    double instalado = 0;

                    // Format "0.00" uses the current culture's decimal separator, while the empty
                    // placeholders are written literally as "0,00".
                    txtUnidades.Text = string.Format("{0:0.00}", mat.UnidadesPrevistas);
                    txtInstalado.Text = string.Format("{0:0.00}", instalado);
                    txtPrevisto.Text = string.Format("{0:0.00}", mat.UnidadesPrevistas);
                    ((ImageView)oView.FindViewById(Resource.Id.imgCambiarProducto)).Visibility = ViewStates.Gone;
                    ((Spinner)oView.FindViewById(Resource.Id.cmbProductoPrevision)).Enabled = false;
                    // An existing forecast stays editable only while nothing has been consumed.
                    // For example, UnidadesConsumidas 1.5 disables both the units field and the
                    // save button.
                    txtUnidades.Enabled = mat.UnidadesConsumidas == 0;
                    Button btnGuardarPrevision = oView.FindViewById<Button>(Resource.Id.btnGuardarPrevision);

                    if (btnGuardarPrevision != null)
                    {
                        btnGuardarPrevision.Enabled = mat.UnidadesConsumidas == 0;
                    }


                }
                else
                {

                    txtUnidades.Text = "0,00";
                    txtPrevisto.Text = "0,00";

                    //Cambiar producto
                    ImageView imgCambiarProducto = oView.FindViewById<ImageView>(Resource.Id.imgCambiarProducto);
                    if (imgCambiarProducto != null)
                    {
                        // The order is read again to decide whether the product can be changed.
                        oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                        if(oAccionCorrectiva != null)
                        {
                            // Convert.ToBoolean on a byte is true for any non-zero value. The
                            // order is therefore editable only for cerrada 0, or for cerrada 2
                            // which is forced editable. States 3 and 4 force cerrada to 1. For
                            // example, cerrada 0 with state 3 becomes not editable.
                            byte cerrada = oAccionCorrectiva.Field<byte>("cerrada");

                            int idEstadoCorrectivo = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");

                            if (idEstadoCorrectivo == 3 || idEstadoCorrectivo == 4)
                            {
                                //Cerrado y fecha fin, seteamos el campo a 1 para que se ponga como no editable
                                cerrada = 1;
                            }

                            bool bModificable = !(Convert.ToBoolean(cerrada));
                            if (cerrada == 2) { bModificable = true; }
                            // bEditable is a shared field set here, and bBloqueado always
                            // overrides it to false.
                            bEditable = bModificable;

                            if (bBloqueado)
                            {
                                bEditable = false;
                            }

                            if (!bEditable)
                            {
                                imgCambiarProducto.Enabled = false;
                            }
                        }



                        // -= before += so a repeated load leaves one click handler on the icon.
                        imgCambiarProducto.Click -= BuscarProductoPrevision;
                        imgCambiarProducto.Click += BuscarProductoPrevision;
                    }

                    // Control de disponible en STOCK
                    if (config.SyncroprivoLor == 1 && Negocio.TecnicoNE.TieneAlmacen() && !Negocio.TecnicoNE.TieneAlmacenGeneral())
                    {
                        // The stock search icon is shown only when SyncroprivoLor is 1 and the
                        // technician has a warehouse but not the general one. Otherwise it keeps
                        // the visibility it had.
                        ImageView imgBuscarConStockPrevision = oView.FindViewById<ImageView>(Resource.Id.imgBuscarConStockPrevision);
                        if (imgBuscarConStockPrevision != null)
                        {
                            // Añado efecto CLICK al icono para que el usuario pueda interactuar
                            imgBuscarConStockPrevision.Touch += Global.TouchIcon;
                            imgBuscarConStockPrevision.Visibility = ViewStates.Visible;
                            imgBuscarConStockPrevision.Click -= BuscarConStockPrevision;
                            imgBuscarConStockPrevision.Click += BuscarConStockPrevision;
                        }
                    }
                }

                // Uses the order's Codigo column. oAccionCorrectiva may be the row read again
                // above.
                ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);

                //Cargamos el listado de materiales
                List<DataRow> oListMateriales = new List<DataRow>();
                if (IdMaterialPrevisionListadoActual != 0)
                {
                    oListMateriales = oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal, IdObjProductoPrevision);
                }

                List<string> oColumnas = new List<string>();
                oColumnas.Add("IdObjProducto + Descripcion");
                oColumnas.Add("Observaciones");
                oColumnas.Add("^Cantidad");
                List<string> oColumnasAlias = new List<string>();
                oColumnasAlias.Add("Producto");
                oColumnasAlias.Add("Observaciones");
                oColumnasAlias.Add("^UD");

                // The progress bar is shown on the calling thread before the background load
                // starts.
                UIHelper.CrearProgressBar("Cargando...", "Cargando materiales, por favor espere", 0, false, false, "Ocultar", false);

                // CargarMateriales runs on a new thread, so this method goes on at once.
                // oMaterialesAdapter checked below may still be null or the previous adapter at
                // that point.
                new Thread(() => CargarMateriales()).Start();

                ImageView imgMasCorrectivos = oView.FindViewById<ImageView>(Resource.Id.imgAgregarMaterial);
                // Same -= then += pattern, so repeated loads attach one handler per icon.
                imgMasCorrectivos.Click -= clickAgregarMaterial;
                imgMasCorrectivos.Click += clickAgregarMaterial;

                ImageView imgMenosCorrectivos = oView.FindViewById<ImageView>(Resource.Id.imgDelMaterial);
                imgMenosCorrectivos.Click -= clickQuitarMaterial;
                imgMenosCorrectivos.Click += clickQuitarMaterial;

                Button btnGuardarPrevision2 = oView.FindViewById<Button>(Resource.Id.btnGuardarPrevision);

                if (btnGuardarPrevision2 != null)
                {
                    btnGuardarPrevision2.Click -= BtnGuardarPrevision_Click;
                    btnGuardarPrevision2.Click += BtnGuardarPrevision_Click;
                }

                // Decides whether materials can be added, removed or edited. Failures here are
                // only written to the log.
                try
                {
                    if (oAccionCorrectiva != null)
                    {
                        byte cerrada = oAccionCorrectiva.Field<byte>("cerrada");

                        int idEstadoCorrectivo = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");

                        if (idEstadoCorrectivo == 3 || idEstadoCorrectivo == 4)
                        {
                            //Cerrado y fecha fin, seteamos el campo a 1 para que se ponga como no editable
                            cerrada = 1;
                        }

                        // Only this block maps cerrada 3 to 0. A value of 3 therefore leaves the
                        // add and remove icons enabled, while the product-change check above
                        // treats it as closed.
                        if(cerrada == 3)
                        {
                            cerrada = 0;
                        }

                        bool bModificable = !(Convert.ToBoolean(cerrada));
                        if (cerrada == 2) { bModificable = true; }

                        if (bBloqueado)
                        {
                            bModificable = false;
                        }

                        imgMasCorrectivos.Enabled = bModificable;
                        imgMenosCorrectivos.Enabled = bModificable;

                        // With no adapter yet, only the icons get the editability flag.
                        if(oMaterialesAdapter != null)
                        {
                            oMaterialesAdapter.Editable = bModificable;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Datos.Consola.WriteLine("Error al cargar materiales: " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Saves the planned units for the selected product on this order. The checks run in order:
        /// a product is chosen, a new forecast does not duplicate an existing one, and units were
        /// entered. Each failure shows a message and returns. After the update, the current
        /// forecast id is looked up and the product choice is locked. Exceptions are only logged,
        /// with no message to the user.
        /// </summary>
        private void BtnGuardarPrevision_Click(object sender, EventArgs e)
        {
            try
            {
                Negocio.MaterialPrevisionEntidadListadoNE nMaterial = new Negocio.MaterialPrevisionEntidadListadoNE();

                TextView txtUnidades = oView.FindViewById<TextView>(Resource.Id.txtUnidades);

                if (txtUnidades != null)
                {
                    if (IdObjProductoPrevision != "")
                    {
                        // The duplicate check applies only when creating a forecast (current id
                        // 0). Editing an existing one skips it.
                        if (IdMaterialPrevisionListadoActual == 0 && nMaterial.TienePrevision(IdObjProductoPrevision, IDPrincipal.ToString(), pTipo: 101))
                        {
                            Consola.MostrarMensaje("El articulo seleccionado ya tiene creada una prevision", "", 0, true, false, false, false);
                            return;
                        }

                        if (txtUnidades.Text != "")
                        {
                            TextView txtUnidadesPrevistas = oView.FindViewById<TextView>(Resource.Id.txtUnidadesPrevistas);
                            // The comma becomes a dot and the text is parsed with the invariant
                            // culture: "12,50" gives 12.5. "1.234,5" becomes "1.234.5" and throws
                            // FormatException, which the outer catch logs.
                            double unidades = Convert.ToDouble(txtUnidades.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            double UnidadesPrevistas = 0;

                            // The result comes back as an error text, empty on success. The
                            // resulting planned total comes back through the ref argument and is
                            // shown in txtUnidadesPrevistas.
                            string error = nMaterial.ActualizarUnidadesPrevistas(IdObjProductoPrevision, IDPrincipal.ToString(), pTipo: 101, pCantidad: unidades, ref UnidadesPrevistas);
                            if (error != "")
                            {
                                Consola.MostrarMensaje(error, "", 0, true, false, false, false);
                            }

                            // The local save here runs only when the update reported no error.
                            if (error == "")
                            {
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                            }

                            txtUnidadesPrevistas.Text = string.Format("{0:0.00}", UnidadesPrevistas);
                            txtUnidades.Text = string.Format("{0:0.00}", unidades);

                            string codigoTrabajo = "";
                            if (IDPrincipal != 0)
                            {
                                oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                            }
                            if (oAccionCorrectiva != null)
                            {
                                codigoTrabajo = oAccionCorrectiva.Field<string>("codigo");
                            }

                            // Finds the forecast record by product and order code, with single
                            // quotes doubled for the SQL literals. The first match becomes the
                            // current forecast, so later saves skip the duplicate check and
                            // CargarMateriales loads its materials.
                            List<MaterialPrevisionEntidadListado> lstMateriales = new MaterialPrevisionEntidadListadoNE().GetAll("IdObjProducto='" + (IdObjProductoPrevision ?? "").Replace("'", "''") + "' AND CodigoTrabajo='" + (codigoTrabajo ?? "").Replace("'", "''") + "'", "", 0);
                            if (lstMateriales.Count > 0)
                            {
                                IdMaterialPrevisionListadoActual = lstMateriales[0].IdObjeto;
                            }

                            ((Spinner)oView.FindViewById(Resource.Id.cmbProductoPrevision)).Enabled = false;

                            // Hides the change-product and stock search icons, so the product
                            // cannot be changed once its forecast exists.
                            ImageView imgBuscarProductoPrevision = oView.FindViewById<ImageView>(Resource.Id.imgCambiarProducto);

                            if (imgBuscarProductoPrevision != null)
                            {
                                imgBuscarProductoPrevision.Visibility = ViewStates.Gone;
                            }

                            ImageView imgBuscarConStockPrevision = oView.FindViewById<ImageView>(Resource.Id.imgBuscarConStockPrevision);

                            if (imgBuscarConStockPrevision != null)
                            {
                                imgBuscarConStockPrevision.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Introduzca las unidades previstas para el material", "", 0, true, false, false, false);
                            return;
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("Seleccione un material para poder guardar la prevision del mismo", "", 0, true, false, false, false);
                        return;
                    }
                }

                // Guardar en local los cambios hechos
                Global.GuardarCambiosLocalesGeneralDirecto(false);

                // Also reached when txtUnidades is not found, since the validation runs only when
                // the field exists.
                Toast.MakeText(oActivity, "Datos guardados correctamente", ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Toggles the materials list. Gone, and also Invisible, both become Visible.
        /// </summary>
        private void TxtTitulo_Click(object sender, EventArgs e)
        {
            LinearLayout llContentListaMateriales = (LinearLayout)oView.FindViewById(Resource.Id.llContentListaMateriales);
            if (llContentListaMateriales != null)
            {
                if (llContentListaMateriales.Visibility == ViewStates.Visible)
                {
                    llContentListaMateriales.Visibility = ViewStates.Gone;
                }
                else
                {
                    llContentListaMateriales.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Toggles the forecasts panel the same way: Visible becomes Gone, anything else becomes
        /// Visible.
        /// </summary>
        private void LblPrevisiones_Click(object sender, EventArgs e)
        {
            LinearLayout llContentPrevisiones = (LinearLayout)oView.FindViewById(Resource.Id.llContentPrevisiones);
            if (llContentPrevisiones != null)
            {
                if (llContentPrevisiones.Visibility == ViewStates.Visible)
                {
                    llContentPrevisiones.Visibility = ViewStates.Gone;
                }
                else
                {
                    llContentPrevisiones.Visibility = ViewStates.Visible;
                }
            }
        }
        

        /// <summary>Loads the order's materials into the materials list (CargarEventosMateriales closes the progress bar).</summary>
        private void CargarMateriales()
        {
            // Runs on the thread started by CargarFichaMateriales. When no forecast exists yet (id
            // 0), the materials list passed on stays empty.
            DataRow oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            List<DataRow> oListMateriales = new List<DataRow>();
            if (IdMaterialPrevisionListadoActual != 0)
                oListMateriales = oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal, IdObjProductoPrevision);
            CargarEventosMateriales(new List<string> { "IdObjProducto + Descripcion", "Observaciones", "^Cantidad" }, oListMateriales,
                new List<string> { "Producto", "Observaciones", "^UD" }, oConfigNE, oAccionCorrectiva);
        }
    }
}
