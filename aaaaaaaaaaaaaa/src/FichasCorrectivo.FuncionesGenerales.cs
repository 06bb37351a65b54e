/*
 * Holds the shared state and general helpers of the corrective work-order form: the static fields
 * carry the open order's selections across instances and are reset by Limpiar before another order
 * opens. Taking a photo goes clickAgregarImagen (camera permission, then Foto.Capturar), while
 * GuardarFoto takes a captured file, asks for observations when it is an order image and hands the
 * bytes to HiloGuardarFoto, which saves them on a background task and then refreshes the lists on
 * the UI thread. The Cargar* methods fill the spinners of the add-work and add-material dialogs.
 * Their selection handlers write the chosen ids back into fields that the save helpers and other
 * code read. The remaining private helpers wrap oAccionCorrectivaNE calls for images, materials,
 * equipment and times on the current order IDPrincipal.
 */
using System;
using System.Data;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

using System.Timers;
using System.Collections.Generic;
using Android.Content.Res;

using System.Threading.Tasks;
using System.Linq;
using Android.Provider;
using System.Drawing;
using Plugin.Media.Abstractions;
using System.Drawing.Imaging;

using System.Security;
using System.Security.Permissions;
using System.Threading;
using Entidades;
using System.Runtime.CompilerServices;

using Android.Text;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Timers = System.Timers;


namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Technicians offered by the technician spinner, filled by CargarComboTecnicos; the
        /// spinner's item id is used directly as an index into this list.
        /// </summary>
        private List<Tecnico> oListTecnico;
        private Negocio.TecnicoNE oTecnicoNE = new Negocio.TecnicoNE();
        /// <summary>
        /// Search adapter whose Field CargarComboCampos keeps equal to strCampoBusquedaProducto, so
        /// the search column and the picker's display rule agree.
        /// </summary>
        private SearchAdapter oProductoBuscarAdapter;
        /// <summary>
        /// Column the product search runs on, starting as "a.descripcion"; CargarComboProducto
        /// reads it to decide whether a picked product fills the search box with its description or
        /// with its reference.
        /// </summary>
        private string strCampoBusquedaProducto = "a.descripcion";
        /// <summary>
        /// Action types shown by the action-type spinner in the same order, so a spinner position
        /// maps straight to an entry here.
        /// </summary>
        private List<TipoAccionIncidencia> oListTipoAccion;
        /// <summary>
        /// Id of the technician last chosen in the technician spinner.
        /// </summary>
        private int IdObjTecnico;
        private Negocio.ConfigNE oConfigNE = new Negocio.ConfigNE();
        /// <summary>
        /// Lots and their quantities handed unchanged to AgregarMaterial and EditarMaterial by
        /// GuardarMaterialAccionCorrectiva.
        /// </summary>
        private string[] lotes_seleccionados;
        private double[] cantidades_seleccionadas;

        /// <summary>
        /// Static, so all instances share one ProductoNE; CargarComboProducto uses it for the
        /// GetByCodigo lookup.
        /// </summary>
        private static Negocio.ProductoNE oProductoNE = new Negocio.ProductoNE();
        private static int IDLayout = 0;
        private static Dictionary<int, ItemGrd> oListItemsMateriales = new Dictionary<int, ItemGrd>();
        /// <summary>
        /// The order's current selections are static, so every instance of the form sees the same
        /// values until Limpiar clears them.
        /// </summary>
        private static Entidades.Cliente oCliente = null;
        private static Entidades.Centro oCentro = null;
        private static Entidades.Zona oZona = null;
        private static Severidad oSeveridad = null;
        private static TipoEquipamiento oTipoEquipamiento = null;
        private static TipoFallo oTipoFallo = null;
        private static RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = null;
        private static Entidades.AccionCorrectiva oAccionCorrectivaVinculada = null;
        private static Tecnico oTecnico = null;
        private static EstadoCorrectivo oEstadoCorrectivo = null;
        private static GrupoTecnico oGrupoTecnico = null;
        private static TipoHorario oTipoHorario = null;

        /// <summary>
        /// Public static catalogue lists; Limpiar leaves them as they are, so they persist from one
        /// order to the next.
        /// </summary>
        public static List<Entidades.Cliente> oListCliente = null;
        public static List<Entidades.Centro> oListCentro = null;
        public static List<Entidades.Zona> oListZona = null;
        public static List<TipoEquipamiento> oListTipoEquipamiento = null;

        /// <summary>
        /// Per-order image uri, equipment id and "general data changed" flag, all returned to their
        /// start values by Limpiar.
        /// </summary>
        public static string _imageUri = "";
        public static int _idequipo = 0;
        public static bool bSeModificoGeneral = false;

        /// <summary>
        /// Signature strokes and signature images of technician and customer; Limpiar clears all
        /// four.
        /// </summary>
        public static System.Drawing.PointF[] oPointsTecnico = null;
        public static System.Drawing.PointF[] oPointsCliente = null;
        public static byte[] firma_cliente = null;
        public static byte[] firma_tecnico = null;

        /// <summary>
        /// Closing, adding-equipment and saving flags; Limpiar does not reset them.
        /// </summary>
        private static bool bCerrando = false;
        public static bool bAgregandoEquipos = false;
        private static bool bGuardando = false;

        /// <summary>
        /// Kind of work order; CargarComboTecnicos compares it with TIPOS_SOURCE.PREVISION to pick
        /// the document type for planned technicians. Limpiar does not reset it.
        /// </summary>
        public static int tipoOrdenTrabajo = 1;

        //Control para la cancelacion de descarga de imagenes en segundo plano
        private static Dictionary<int, System.Threading.CancellationTokenSource> oDicSource = new Dictionary<int, System.Threading.CancellationTokenSource>();

        /// <summary>
        /// Budget-required flag for the order, set back to false by Limpiar.
        /// </summary>
        private static bool requierePresupuesto = false;

        /// <summary>
        /// Static lock flag that Limpiar does not reset.
        /// </summary>
        private static bool bBloqueado = false;

        /// <summary>
        /// Previous centre id, back to 0 in Limpiar.
        /// </summary>
        private static int IdObjCentroAnterior = 0;

        /// <summary>
        /// Equipment type and zone currently chosen, cleared by Limpiar.
        /// </summary>
        public static TipoEquipamiento oTipoEquipamientoActual = null;
        public static Entidades.Zona oZonaActual = null;

        /// <summary>
        /// Id of the material forecast list in use, 0 after Limpiar.
        /// </summary>
        public static int IdMaterialPrevisionListadoActual = 0;

        /// <summary>Clears what the last order left in the shared (static) state, before a new order opens.</summary>
        public static void Limpiar()
        {
            // Only the per-order fields are reset here; the catalogue lists, the closing and
            // saving flags, tipoOrdenTrabajo, bBloqueado, oDicSource, oListItemsMateriales and
            // documento_seleccionado keep their values.
            oCliente = null;
            oCentro = null;
            oZona = null;
            oSeveridad = null;
            oTipoEquipamiento = null;
            oTipoFallo = null;
            oRevisionPlanificadaTecnico = null;
            oAccionCorrectivaVinculada = null;
            oTecnico = null;
            oEstadoCorrectivo = null;
            oGrupoTecnico = null;
            oTipoHorario = null;
            _imageUri = "";
            _idequipo = 0;
            bSeModificoGeneral = false;
            oPointsTecnico = null;
            oPointsCliente = null;
            firma_cliente = null;
            firma_tecnico = null;
            requierePresupuesto = false;
            IdObjCentroAnterior = 0;
            oTipoEquipamientoActual = null;
            oZonaActual = null;
            IdMaterialPrevisionListadoActual = 0;
        }

        /// <summary>Starts a new background task of this form: tokenTask is its cancellation.</summary>
        private void IniciarTarea()
        {
            // Every call replaces tokenTask with the token of a fresh source, so work started
            // afterwards watches the new token rather than any earlier one.
            tokenTask = new System.Threading.CancellationTokenSource().Token;
        }

        private void SeleccionarItemCombo<T>(Spinner pCombo, string pId, List<T> pLista, string pCampoComparacion = "IdObjeto")
        {
            // Forwards unchanged to UIHelper.SeleccionarItemCombo; the comparison field defaults
            // to IdObjeto.
            UIHelper.SeleccionarItemCombo(pCombo, pId, pLista, pCampoComparacion);
        }

        #region funciones generales

        /// <summary>
        /// Handles a captured file: a null file does nothing, an order-camera image first asks for
        /// observations in a dialog, and any other Devolucion value is saved straight away with
        /// empty observations.
        /// </summary>
        internal void GuardarFoto(MediaFile pFile, int idEquipo, int idAccionCorrectiva, int Devolucion, ref Dialog pDialogoTexto)
        {
            try
            {
                if (pFile != null)
                {
                    // The bytes are read before any dialog opens, so the accept path and the
                    // direct path save the same data.
                    byte[] bitmapData = Global.getBytesMediaFile(pFile);
                    string observaciones_imagen = "";

                    // The caller's text dialog is dismissed before the observations dialog or the
                    // save starts.
                    if (pDialogoTexto != null)
                    {
                        pDialogoTexto.Dismiss();
                    }

                    if (Devolucion == Constantes.IMAGEN_ACCION_CORRECTIVA_CAMARA)
                    {
                        // Rotation stays fixed while the observations dialog is open; Cancel
                        // releases it here, and HiloGuardarFoto releases it only after a
                        // successful save.
                        Global.FijarRotacion(this.oActivity);

                        var dialog = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialog.SetTitle("Observaciones de imagen");
                        dialog.SetCancelable(true);
                        dialog.SetContentView(Resource.Layout.ObservacionesPdf);
                        TextView edValor = (TextView)dialog.FindViewById(Resource.Id.edValorAuxiliar);
                        // Observations are capped at 4000 characters and also pass through
                        // TextInputFilter.
                        edValor.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(4000), new TextInputFilter() });

                        Button bAceptar = (Button)dialog.FindViewById(Resource.Id.btnAceptarAux);
                        // The Accept handler writes the edited text into this copy and passes it
                        // to HiloGuardarFoto, so the saved observations are what the user typed at
                        // the moment of accepting.
                        var observaciones_imagen_copiaref = observaciones_imagen;
                        bAceptar.Click += (a, b) =>
                        {
                            try
                            {
                                observaciones_imagen_copiaref = edValor.Text;

                                // Saving starts in the background and the dialog closes at once,
                                // without waiting for the result.
                                HiloGuardarFoto(pFile, bitmapData, Devolucion, idEquipo, idAccionCorrectiva, observaciones_imagen_copiaref);

                                dialog.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                
                            }
                        };

                        Button bCancelar = (Button)dialog.FindViewById(Resource.Id.btnCancelarAux);
                        bCancelar.Click += (a, b) =>
                        {
                            try
                            {
                                try {
                                if (pFile != null)
                                {
                                    // Cancel deletes the captured file and disposes it; any
                                    // failure there is swallowed so the rotation release and the
                                    // dismiss below still run.
                                    System.IO.File.Delete(pFile.Path);
                                    pFile.Dispose();
                                    pFile = null;
                                }
                                }
                                catch (Exception ex) { 
                                }
                                Global.QuitarFijacionRotacion(this.oActivity);
                                dialog.Dismiss();
                            }
                            catch (Exception ex)
                            {
                            }
                        };

                        dialog.Show();
                    }
                    else
                    {
                        // Captures other than order images skip the dialog and keep empty
                        // observations.
                        HiloGuardarFoto(pFile, bitmapData, Devolucion, idEquipo, idAccionCorrectiva, observaciones_imagen);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown with the failing method's name and the exception source as the
                // title.
                Consola.MostrarError(ex.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Saves the image on a background task, then updates the UI. The continuation starts only
        /// after the first task finishes, so its read of the captured guardado sees the final
        /// value. Any exception in the save is swallowed and leaves guardado false, so nothing is
        /// refreshed, the file stays on disk and rotation stays fixed.
        /// </summary>
        private void HiloGuardarFoto(MediaFile pFile, byte[] bitmapData, int Devolucion, int idEquipo, int idAccionCorrectiva, string observaciones)
        {
            bool guardado = false;

            //Hilo en segundo plano
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A null or empty byte array saves nothing and leaves guardado false.
                    if (bitmapData != null && bitmapData.Length > 0)
                    {
                        // Equipment captures are stored against the equipment with empty text, and
                        // order images with the observations; any other Devolucion value saves
                        // nothing.
                        switch (Devolucion)
                        {
                            case Constantes.IMAGEN_EQUIPO_CAMARA:
                                {
                                    guardado = oAccionCorrectivaNE.GuardarNuevaCapturaEquipo(idEquipo, idAccionCorrectiva, "", bitmapData);
                                    break;
                                }
                            case Constantes.IMAGEN_ACCION_CORRECTIVA_CAMARA:
                                {
                                    guardado = oAccionCorrectivaNE.AgregarImagen(idAccionCorrectiva, observaciones, bitmapData);
                                    break;
                                }
                        }

                        if (guardado)
                        {
                            // Local changes are written only after a store call reports success.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            })
            //Hilo de tarea en segundo plano
            .ContinueWith((task) =>
            {
                //Actualización de UI en el hilo principal de la UI
                oActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        // Drops the lambda's reference to the image bytes once the save is over.
                        bitmapData = null;

                        if (guardado)
                        {
                            //Todo ha salido y se ha guardado correctamente
                            try
                            {
                                // The captured file is deleted only after a successful save; a
                                // failed save leaves it on disk.
                                if (pFile != null)
                                {
                                    System.IO.File.Delete(pFile.Path);
                                    pFile.Dispose();
                                    pFile = null;
                                }
                            }
                            catch (Exception ex) { }

                            switch (Devolucion)
                            {
                                case Constantes.IMAGEN_EQUIPO_CAMARA:
                                    {
                                        // Equipment captures refresh lstAsistencia in place, while
                                        // order images reload lstImagenes from GetImagenes for the
                                        // current order.
                                        var oAuxListView = (ListView)oView.FindViewById(Resource.Id.lstAsistencia);
                                        if (oAuxListView != null) { ((GeneralListViewAdapter<DataRow>)oAuxListView.Adapter).ActualizarLista(); }
                                        break;
                                    }
                                case Constantes.IMAGEN_ACCION_CORRECTIVA_CAMARA:
                                    {
                                        var oAuxListView = (ListView)oView.FindViewById(Resource.Id.lstImagenes);
                                        if (oAuxListView != null) { ((GeneralListViewAdapter<DataRow>)oAuxListView.Adapter).ActualizarListaItems(oAccionCorrectivaNE.GetImagenes(IDPrincipal)); }
                                        break;
                                    }
                            }

                            // The message says the data reached the server only when the sync
                            // client is not flagged as disconnected.
                            if (Sincronizacion.SyncroServiceCliente.Desconectado)
                                Global.showNotification("Los datos se han guardado correctamente", "Telrator", false, true);
                            else
                                Global.showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator", false, true);

                            // Rotation is released only on this success path.
                            Global.QuitarFijacionRotacion(this.oActivity);
                        }
                    }
                    catch (Exception e_ui) { }
                });
            });
        }

        public async void clickAgregarImagen(object sender, EventArgs ev)
        {
            PermissionStatus sCamara = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (sCamara != PermissionStatus.Granted)
                sCamara = await Permissions.RequestAsync<Permissions.Camera>();
            // The permission is requested when it isn't granted yet. The user gets a notice when
            // the camera status is still not Granted, and the capture runs only when it is.
            if (sCamara != PermissionStatus.Granted)
            {
                Global.showNotification(Global.getStringResource(Resource.String.textonoautorizadopermisocamara), Global.getStringResource(Resource.String.app_name), false, true);
            }
            else
            {
                // Capture also needs this second RequestAsync call to return Granted; Foto then
                // captures as an order-camera image for the current order IDPrincipal.
                PermissionStatus sCamaraEquipo = await Permissions.RequestAsync<Permissions.Camera>();
                if (sCamaraEquipo == PermissionStatus.Granted)
                {
                    Foto foto = new Foto(oActivity, "", "");
                    int idAccionCorrectiva = IDPrincipal;
                    await foto.Capturar(Constantes.IMAGEN_ACCION_CORRECTIVA_CAMARA, idAccionCorrectiva);
                }
            }
        }

        public void clickQuitarImagen(object sender, EventArgs ev)
        {
            Dialog dialogConfirmacion;
            try
            {
                // Nothing happens when the image list is empty.
                if (oAccionesImagenesAdapter.GetItems().Count > 0)
                {
                    //Registramos actividad
                    var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                    if (oAccionCorrectiva != null)
                    {
                        // Activity is recorded against the order's Codigo before the confirmation
                        // dialog is shown.
                        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAccionCorrectiva.Field<string>("Codigo"));
                    }

                    dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Quitar imagen");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.EliminarSincronizacion);
                    ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje)).Text = "¿Seguro quiere eliminar la imagen seleccionada?";

                    var btSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);
                    btSi.Click += (a, b) =>
                    {
                        try
                        {
                            // The id removed is the adapter's current selection when Yes is
                            // pressed.
                            int id = oAccionesImagenesAdapter.getSelectedId();
                            // On success the first-attention date is set, the image list is
                            // reloaded, local changes are saved and the selection moves to the
                            // first item. If the removal throws, the message is shown and the
                            // dialog stays open.
                            if (EliminarImagenAccionCorrectiva(id))
                            {
                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);

                                var oListAsistenciaItems = oAccionCorrectivaNE.GetImagenes(IDPrincipal);

                                oAccionesImagenesAdapter.ActualizarListaItems(oListAsistenciaItems);
                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                oAccionesImagenesAdapter.SetSelectedItem(0, false);
                            }
                            dialogConfirmacion.Dismiss();
                        }
                        catch (Exception e)
                        {
                            Consola.MostrarMensaje(e.Message, "");
                        }
                    };

                    var btNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                    btNo.Click += (a, b) =>
                    {
                        // No closes the dialog without changing anything.
                        dialogConfirmacion.Dismiss();
                    };

                    dialogConfirmacion.Show();
                }
            }
            catch (Exception e)
            {
                Consola.MostrarMensaje(e.Message, "");
            }
        }

        /// <summary>
        /// Fills the action-type spinner of the add-work dialog and does nothing when that dialog
        /// is not open. The preselected position is the entry whose IdObjeto equals the default's,
        /// or 0 when there is no default or no match: a default with IdObjeto 7 stored at index 2
        /// selects position 2.
        /// </summary>
        private void CargarComboTipoAccion(TipoAccionIncidencia oTipoAccionDefecto = null)
        {
            try
            {
                if (dialogAgregarTrabajo != null)
                {
                    //Create our object that will control the data stream to fill the spinner.
                    Negocio.TipoAccionIncidenciaNE oNegocio = new Negocio.TipoAccionIncidenciaNE();

                    oListTipoAccion = oNegocio.GetAll();

                    // Access the spinner
                    var spinner = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.spTipoAccion);
                    var adapter = new ArrayAdapter<string>(dialogAgregarTrabajo.Context, Android.Resource.Layout.SimpleSpinnerItem);

                    int posDefecto = 0;
                    for (int i = 0; i < oListTipoAccion.Count; i++)
                    {
                        TipoAccionIncidencia oItemAux = null;
                        oItemAux = oListTipoAccion[i];

                        if (oTipoAccionDefecto != null && oTipoAccionDefecto.IdObjeto == oItemAux.IdObjeto)
                        {
                            posDefecto = i;
                        }

                        // Inserting at i keeps the spinner in list order, so e.Id in the handler
                        // below indexes oListTipoAccion directly.
                        adapter.Insert(oItemAux.Descripcion, i);
                    }

                    adapter.SetDropDownViewResource(Resource.Layout.SpnrItem);
                    spinner.Adapter = adapter;
                    spinner.Prompt = "Seleccione tipo de accion";
                    spinner.ItemSelected += (sender, e) =>
                    {
                        try
                        {
                            // Picking an entry stores its IdObjeto in idTipoAccion; conversion or
                            // index errors are ignored.
                            idTipoAccion = Convert.ToInt32(oListTipoAccion[(int)e.Id].IdObjeto);
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                    spinner.SetSelection(posDefecto);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills the material picker of the add-material dialog. The product list is loaded once
        /// and reloaded only when refrescar is true.
        /// </summary>
        /// <param name="Local">The stock location the material dialog was opened for (the catalogue shown is the same).</param>
        public async void CargarComboProducto(bool refrescar = false,string pReferenciaEncontrada = "", string Local = "")
        {
            try
            {
                // Nothing is filled when the add-material dialog is not open.
                if (dialogAgregarMaterial != null)
                {
                    // This local ConfigNE is the one the selection handler below reads, not the
                    // field of the same name.
                    var oConfigNE = new Negocio.ConfigNE();

                    // The catalogue is loaded once and reused until refrescar asks for a reload.
                    if (oListProductos==null || refrescar)
                        oListProductos = await new Negocio.ProductoNE().GetAllAsync();

                    List<string> oLista = null;

                    // A reference found elsewhere is forced into the list exactly once. Entries
                    // with the same Referencia are removed and the catalogue product is added, or
                    // a placeholder with IdObjeto -1 when none exists: an unknown "X1" appears as
                    // "X1" in both reference and description.
                    if (!string.IsNullOrEmpty(pReferenciaEncontrada))
                    {
                        var oRef = oProductoNE.GetByCodigo(pReferenciaEncontrada);
                        if(oRef == null)
                        {
                            oRef = new Producto();
                            oRef.IdObjeto = -1;
                            oRef.Referencia = pReferenciaEncontrada;
                            oRef.Descripcion = pReferenciaEncontrada;
                        }

                        oListProductos = oListProductos.Where(t => t.Referencia != oRef.Referencia).AsEnumerable().OrderBy(p => p.Referencia).ToList();
                        oListProductos.Add(oRef);

                        oListProductos = oListProductos.AsEnumerable().OrderBy(p => p.Referencia).ToList();

                        // oLista holds the references in the same order as oListProductos, which
                        // keeps spinner position minus one equal to the product index.
                        oLista = oListProductos.AsEnumerable().OrderBy(p => p.Referencia).Select(p => p.Referencia).ToList();
                    }
                    else 
                    { 
                        oListProductos = oListProductos.AsEnumerable().OrderBy(p => p.Referencia).ToList();
                        oLista = oListProductos.AsEnumerable().OrderBy(p => p.Referencia).Select(p => p.Referencia).ToList();
                    }

                    // Access the spinner
                    var spProducto = (Spinner)dialogAgregarMaterial.FindViewById(Resource.Id.spProducto);
                    // The spinner is left disabled here.
                    spProducto.Enabled = false;
                    var adapter = new ArrayAdapter<string>(dialogAgregarMaterial.Context, Resource.Layout.SimpleSpinnerItem, oLista);
                    adapter.Insert("",0);

                    adapter.SetDropDownViewResource(Resource.Layout.SpnrItem);

                    spProducto.Adapter = adapter;
                    spProducto.Prompt = "Seleccione Material";
                    spProducto.ItemSelected += (sender, e) =>
                    {
                        // Position 0 is the blank entry, so product positions are one lower.
                        if (e.Id == 0) return;
                        int iProducto = (int)e.Id - 1;
                        // The search box gets the field the user did not search on: a reference
                        // search shows the description, a description search shows the reference,
                        // and an alias search leaves the box untouched.
                        if (strCampoBusquedaProducto == "a.referencia")
                        {
                            dialogAgregarMaterial.FindViewById<EditText>(Resource.Id.edBuscarProducto).Text = oListProductos[iProducto].Descripcion;
                        }
                        else if (strCampoBusquedaProducto == "a.descripcion")
                        {
                            dialogAgregarMaterial.FindViewById<EditText>(Resource.Id.edBuscarProducto).Text = oListProductos[iProducto].Referencia;
                        }

                        var edContenido = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.edContenido);
                        // The quantity box starts with the product's Cantidad.
                        edContenido.Text = oListProductos[iProducto].Cantidad.ToString();

                        // The configuration is read again on every selection. When sizes are
                        // requested but the product has no content type, the unit label keeps its
                        // previous text.
                        var oConfig = oConfigNE.Get();
                        if (oConfig.PedirTamanoMaterial == 1)
                        {
                            TipoContenido oContenido = oConfigNE.GetTipoContenidoProducto(oListProductos[iProducto].IdObjTipoContenido);
                            if (oContenido != null)
                            {
                                // When sizes are requested, the unit label is the content type's
                                // name up to the first space, so "kg bolsa" shows "kg". A name
                                // without a space is shown whole.
                                int iEspacio = oContenido.Nombre.IndexOf(" ");
                                dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.lblUnidad).Text = iEspacio >= 0 ? oContenido.Nombre.Substring(0, iEspacio) : oContenido.Nombre;
                            }
                        }
                        else
                        {
                            // Without size requests the unit is always shown as units.
                            dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.lblUnidad).Text = "ud(s)";
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills the technician spinner of the add-work dialog. Active technicians are used when
        /// the table has an activo column, and everyone otherwise or when the check throws. The
        /// list is then narrowed by group or by planning, depending on configuration.
        /// </summary>
        private void CargarComboTecnicos(Tecnico oTecnicoDefecto = null)
        {
            try
            {
                if (dialogAgregarTrabajo != null)
                {
                    try
                    {
                        if (oTecnicoNE.GetDataTable().Columns.Contains("activo"))
                        {
                            oListTecnico = oTecnicoNE.GetAll("activo=1");
                        }
                        else
                        {
                            oListTecnico = oTecnicoNE.GetAll();
                        }
                    }
                    catch (Exception ex)
                    {
                        oListTecnico = oTecnicoNE.GetAll();
                    }

                    if (oConfigNE.Get().RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // Without required planning, only members of the order's technician group
                        // remain: with group 3 and link rows (3,10), (3,12) and (4,10),
                        // technicians 10 and 12 are kept.
                        int idGrupoTecnico = oAccionCorrectiva.Field<int>("IdObjGrupoTecnico");
                        DataTable dtGruposTecnicos = new Negocio.TecnicoGrupoTecnicoNE().GetDataTable();
                        int[] idsTecnicosGrupo = dtGruposTecnicos.AsEnumerable().Where(t => t.Field<int>("IdObjGrupoTecnico").Equals(idGrupoTecnico)).Select(t => t.Field<int>("IdObjTecnico")).ToArray();
                        oListTecnico = oListTecnico.Where(te => idsTecnicosGrupo.Contains(te.IdObjeto)).ToList();
                    }
                    else
                    {
                        string codigo_trabajo = oAccionCorrectiva.Field<string>("Codigo");
                        int idTipoTrabajo = (int)Constantes.TIPOS_DOCUMENTOS.ACCION_CORRECTIVA;
                        // With planning required, links are looked up under the forecast document
                        // type for forecast orders and under the corrective-action type otherwise.
                        if (tipoOrdenTrabajo == (int)Constantes.TIPOS_SOURCE.PREVISION)
                        {
                            idTipoTrabajo = (int)Constantes.TIPOS_DOCUMENTOS.PREVISION;
                        }

                        DataTable oListTrabajos = new Negocio.PlanificacionTrabajoTecnicoNE().GetDataTable();

                        int[] idsTecnicos = null;
                        // An order with an empty Codigo accepts every technician who appears in
                        // any planning row; otherwise only those planned for this code and
                        // document type remain.
                        if (codigo_trabajo == "")
                        {
                            idsTecnicos = oListTrabajos.AsEnumerable().Select(p => p.Field<int>("IdObjTecnico")).Distinct().ToArray();
                        }
                        else
                        {
                            idsTecnicos = oListTrabajos.AsEnumerable().Where(p => p.Field<string>("CodigoDocumentoVinculado").Equals(codigo_trabajo) && p.Field<int>("IdobjTipoDocumentoVinculado").Equals(idTipoTrabajo)).Select(p => p.Field<int>("IdObjTecnico")).Distinct().ToArray();
                        }

                        // The active-only query runs here whatever the earlier column check found.
                        oListTecnico = oTecnicoNE.GetAll("activo=1");
                        oListTecnico = oListTecnico.Where(t => idsTecnicos.Contains(t.IdObjeto)).ToList();
                    }

                    // Access the spinner
                    var spTecnico = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.spTecnico);
                    var adapter = new ArrayAdapter<string>(dialogAgregarTrabajo.Context, Resource.Layout.SimpleSpinnerItem);

                    int posDefecto = 0;
                    for (int i = 0; i < oListTecnico.Count; i++)
                    {
                        Tecnico oItemAux = null;
                        oItemAux = oListTecnico[i];

                        if (oTecnicoDefecto != null && oTecnicoDefecto.IdObjeto == oItemAux.IdObjeto)
                        {
                            posDefecto = i;
                        }

                        // As with action types, insertion order matches oListTecnico, so e.Id
                        // indexes it in the handler below.
                        adapter.Insert(oItemAux.NombreApellido, i);
                    }

                    adapter.SetDropDownViewResource(Resource.Layout.SpnrItem);
                    spTecnico.Adapter = adapter;
                    spTecnico.Prompt = "Seleccione tecnico";
                    spTecnico.ItemSelected += (sender, e) =>
                    {
                        try
                        {
                            // The chosen technician's id goes to IdObjTecnico; errors are ignored.
                            IdObjTecnico = Convert.ToInt32(oListTecnico[(int)e.Id].IdObjeto);
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                    spTecnico.SetSelection(posDefecto);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills the given spinner with the search-field names in order. Positions 0, 1 and 2
        /// switch the search to reference, description and alias; any other position changes
        /// nothing.
        /// </summary>
        private void CargarComboCampos(Spinner pComboCampos, Context pContexto, List<string> oItems)
        {
            try
            {
                // Access the spinner
                var spinner = pComboCampos;
                var adapter = new ArrayAdapter<string>(pContexto, Android.Resource.Layout.SimpleSpinnerItem);

                int i = 0;
                foreach (string oItem in oItems)
                {
                    adapter.Insert(oItem, i);
                    i++;
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                spinner.Adapter = adapter;
                spinner.Prompt = "Seleccione campo de busqueda";
                spinner.ItemSelected += (sender, e) =>
                {
                    switch (e.Id)
                    {
                        case 0:
                            strCampoBusquedaProducto = "a.referencia";
                            // Field and strCampoBusquedaProducto are set together so the search
                            // column and CargarComboProducto's display rule agree.
                            oProductoBuscarAdapter.Field = "a.referencia";
                            break;
                        case 1:
                            strCampoBusquedaProducto = "a.descripcion";
                            oProductoBuscarAdapter.Field = "a.descripcion";
                            break;
                        case 2:
                            strCampoBusquedaProducto = "a.alias";
                            oProductoBuscarAdapter.Field = "a.alias";
                            break;
                    }
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region acciones sobre base datos local



        #region asistencias

        /// <summary>
        /// Reports only whether the current order IDPrincipal can be loaded; false when it is
        /// missing, and exceptions are rethrown.
        /// </summary>
        private bool GuardarImagenAccionCorrectiva(string pObservaciones, int pIdImagen = 0)
        {
            try
            {
                var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (oAccionCorrectiva != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A material id of 0 adds a new material to the current order and any other id edits that
        /// material. Both calls pass the selected lots and quantities from the fields. Returns
        /// false only when the order cannot be loaded.
        /// </summary>
        private bool GuardarMaterialAccionCorrectiva(string pIdProducto, double pCantidad, int pIdMaterial = 0, string pObservaciones = "", string pMarca = "", string pModelo = "")
        {
            try
            {
                var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (oAccionCorrectiva != null)
                {
                    if (pIdMaterial == 0)
                    { 
                        oAccionCorrectivaNE.AgregarMaterial(IDPrincipal,pIdProducto, pCantidad, lotes_seleccionados, cantidades_seleccionadas, pObservaciones, pMarca, pModelo, false); 
                    }
                    else
                    {
                        oAccionCorrectivaNE.EditarMaterial(pIdMaterial, IDPrincipal, pIdProducto, pCantidad, lotes_seleccionados, cantidades_seleccionadas, pObservaciones, pMarca, pModelo); 
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true once QuitarImagen returns; any exception propagates, so callers never see
        /// false.
        /// </summary>
        private bool EliminarImagenAccionCorrectiva(int idAccionCorrectivaImagen)
        {
            try
            {
                oAccionCorrectivaNE.QuitarImagen(idAccionCorrectivaImagen);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true once QuitarMaterial returns; errors propagate instead of giving false.
        /// </summary>
        private bool EliminarMaterialAccionCorrectiva(int idAccionCorrectivaMaterial)
        {
            try
            {
                oAccionCorrectivaNE.QuitarMaterial(idAccionCorrectivaMaterial);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes the equipment from the given order under the revision code; true on return,
        /// exceptions propagate.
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

        /// <summary>
        /// A time id of 0 adds a time entry to the current order and any other id edits that entry.
        /// Both pass an empty string and the schedule type, which defaults to 0. Returns false when
        /// the order cannot be loaded.
        /// </summary>
        private bool GuardarTiempoAccionCorrectiva(DateTime fecha, int pIdTipoAccion, string pDescripcionTrabajo, double pHorasNormales, double pHorasExtra, int pIdtecnico, int pIdTiempo = 0, int pIdTipoHorario = 0)
        {
            try
            {
                var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (oAccionCorrectiva != null)
                {
                    if (pIdTiempo == 0) 
                    { 
                        oAccionCorrectivaNE.AgregarTiempo(fecha, IDPrincipal, pDescripcionTrabajo, pHorasNormales, pHorasExtra, pIdTipoAccion, pIdtecnico, "", pIdTipoHorario); 
                    }
                    else 
                    { 
                        oAccionCorrectivaNE.EditarTiempo(fecha, pIdTiempo, IDPrincipal, pDescripcionTrabajo, pHorasNormales, pHorasExtra, pIdTipoAccion, pIdtecnico, "", pIdTipoHorario); 
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes the time entry from the current order IDPrincipal; true on return, exceptions
        /// propagate.
        /// </summary>
        private bool EliminarTiempoAccionCorrectiva(int idAccionCorrectivaTiempo)
        {
            try
            {
                oAccionCorrectivaNE.QuitarTiempo(IDPrincipal, idAccionCorrectivaTiempo);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion

        #endregion

        #region funciones para guardar y sincronizar correctivo

        /// <summary>
        /// A count of (1, 1) admits one holder at a time, and since the field is static it is
        /// shared by every instance of the form.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlimSincronizarGuardarCorrectivos = new SemaphoreSlim(1, 1);

        #endregion

        /// <summary>
        /// Static selected-document bytes that Limpiar does not clear.
        /// </summary>
        public static byte[] documento_seleccionado = null;
    }
}
