/*
 * Builds the notice pages shown inside MainTabsAvisos: each Cargar method reads the notice
 * identified by IDPrincipal through AvisoNE and fills the view held in the static oView. The list
 * pages share Mostrar, which binds rows to lstAviso and returns it so the caller can attach its
 * own tap handler. Every edit opens AbrirDialogo, or the close dialog, and hands an AvisoNE call
 * to Guardar. Guardar runs that call, closes the dialog, asks the activity to reload its current
 * content and queues a deferred general save. bBloqueado is read each time a button or dialog is
 * built, so a close done here affects only dialogs opened afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Negocio;
using SignaturePad;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The pages of a notice (Aviso) in MainTabsAvisos, filled by CargadorFichas: its data (and its
    /// close), its activities, its messages, its documents, and a preview of it in the page's web
    /// view. Every change goes through AvisoNE; the page is then loaded again and the changes sent.
    /// A locked notice (bBloqueado: pre-closed, closed or dismissed) is shown read-only.
    /// </summary>
    public class FichasAvisos
    {
        /// <summary>
        /// Static, so every FichasAvisos instance reads and writes the same view: the one passed to
        /// the most recently constructed instance.
        /// </summary>
        public static View oView;
        /// <summary>
        /// The activity that owns the dialogs; Guardar casts it to MainTabsAvisos, so it must be
        /// one.
        /// </summary>
        private Activity oActivity;
        private int IDLayout;
        /// <summary>
        /// The notice id; every AvisoNE lookup and change on these pages is scoped to it.
        /// </summary>
        private int IDPrincipal;
        /// <summary>
        /// Read whenever buttons or dialogs are built, and set to true by BtnCerrarAviso_Click once
        /// the close is saved, so dialogs opened from this instance afterwards are read-only.
        /// </summary>
        private bool bBloqueado;
        /// <summary>
        /// Each instance has its own AvisoNE, and all reads and changes on these pages go through
        /// it.
        /// </summary>
        private AvisoNE oAvisoNE = new AvisoNE();

        /// <summary>The names of the states (AvisoNE.EstadoAviso, from 1).</summary>
        private static readonly string[] strEstados = { "Pendiente", "En trámite", "Precerrado", "Cerrado", "Desestimado" };

        /// <summary>
        /// Only stores its arguments; nothing is read or shown until one of the Cargar methods is
        /// called.
        /// </summary>
        public FichasAvisos(View pView, Activity pActivity, int pIdLayout, int pIDPrincipal, bool pBloqueado)
        {
            oView = pView;
            oActivity = pActivity;
            IDLayout = pIdLayout;
            IDPrincipal = pIDPrincipal;
            bBloqueado = pBloqueado;
        }

        /// <summary>
        /// Fills the data page from the notice row: code, registration date as dd/MM/yyyy HH:mm,
        /// state name and description. Null dates or states show as empty text.
        /// </summary>
        public void CargarFichaDatosAvisos()
        {
            DataRow drAviso = oAvisoNE.GetAviso(IDPrincipal);
            // A notice that is not found stops here, so the close button keeps its layout state
            // and gets no handler.
            if (drAviso == null) return;
            ((TextView)oView.FindViewById(Resource.Id.txtCodigoAviso)).Text = drAviso.Field<string>("Codigo");
            ((TextView)oView.FindViewById(Resource.Id.txtFechaRegistroAviso)).Text = drAviso["FechaRegistro"] == DBNull.Value ? "" : drAviso.Field<DateTime>("FechaRegistro").ToString("dd/MM/yyyy HH:mm");
            ((TextView)oView.FindViewById(Resource.Id.txtEstadoAviso)).Text = drAviso["IdObjEstadoAviso"] == DBNull.Value ? "" : strEstados[drAviso.Field<int>("IdObjEstadoAviso") - 1];
            ((TextView)oView.FindViewById(Resource.Id.txtDescripcion)).Text = drAviso.Field<string>("Descripcion");
            // Hidden on a locked notice; the handler below is still attached, but a hidden button
            // cannot be tapped.
            oView.FindViewById(Resource.Id.btnCerrarAviso).Visibility = bBloqueado ? ViewStates.Gone : ViewStates.Visible;
            // Attached with +=, so it adds to any handler an earlier call left on the same view.
            oView.FindViewById(Resource.Id.btnCerrarAviso).Click += BtnCerrarAviso_Click;
        }

        /// <summary>
        /// Activities and messages share one list page; only the type passed differs.
        /// </summary>
        public void CargarFichaActividades()
        {
            CargarActividadesMensajes(AvisoNE.TipoAviso.ActividadInterna);
        }

        /// <summary>
        /// Same path as activities, with the Mensaje type, which changes the source list, the row
        /// lookup and the dialog title.
        /// </summary>
        public void CargarFichaMensajes()
        {
            CargarActividadesMensajes(AvisoNE.TipoAviso.Mensaje);
        }

        /// <summary>
        /// Its documents: a row opens its caption to be edited (the document keeps its image) or
        /// removed; the add button takes a photo.
        /// </summary>
        public void CargarFichaDocumentos()
        {
            // Rows are listed by fecha and observacion; the tapped item's id (e.Id) is used as the
            // document id below.
            ListView lstAviso = Mostrar(oAvisoNE.GetAvisoDocumentos(IDPrincipal), "fecha", "observacion");
            lstAviso.ItemClick += (s, e) =>
            {
                // The row is read again on each tap, so the dialog shows the stored caption and
                // the edit can pass back the stored image bytes unchanged.
                DataRow drDocumento = oAvisoNE.GetDocumento(IDPrincipal, (int)e.Id);
                if (drDocumento != null)
                    AbrirDialogo("Documento", drDocumento.Field<string>("observacion"),
                        pTexto => oAvisoNE.EditarDocumento((int)e.Id, IDPrincipal, pTexto, drDocumento.Field<byte[]>("documento")),
                        () => oAvisoNE.QuitarDocumento((int)e.Id));
            };
            // The add button is shared with the activity and message pages; each page attaches its
            // own handler to it.
            oView.FindViewById(Resource.Id.btnAgregarAviso).Visibility = bBloqueado ? ViewStates.Gone : ViewStates.Visible;
            oView.FindViewById(Resource.Id.btnAgregarAviso).Click += BtnAgregarDocumento_Click;
        }

        /// <summary>The notice as a page: its code, description and activities.</summary>
        public void CargarVisorWeb()
        {
            // Same lookup as the data page: a missing notice leaves the web view as it was.
            DataRow drAviso = oAvisoNE.GetAviso(IDPrincipal);
            if (drAviso == null) return;
            // Each activity becomes one list item of fecha, nombre and descripcion; with no
            // activities the list is just an empty ul element.
            string strHtml = "<h3>" + drAviso["Codigo"] + "</h3><p>" + drAviso["Descripcion"] + "</p><ul>"
                + string.Concat(oAvisoNE.GetAvisoActividades(IDPrincipal).Select(a => "<li>" + a["fecha"] + " " + a["nombre"] + ": " + a["descripcion"] + "</li>")) + "</ul>";
            // LoadData takes the markup string directly as text/html in UTF-8, so no file or URL
            // is involved.
            oView.FindViewById<WebView>(Resource.Id.webView).LoadData(strHtml, "text/html", "UTF-8");
        }

        /// <summary>Internal activities or messages (one table, told apart by tipoAviso): a row opens it to be edited or removed.</summary>
        private void CargarActividadesMensajes(AvisoNE.TipoAviso pTipo)
        {
            // This one flag picks the source list, the single-row lookup on tap and the dialog
            // title.
            bool bActividad = pTipo == AvisoNE.TipoAviso.ActividadInterna;
            // Both kinds are shown with the same three columns: fecha, nombre and descripcion.
            ListView lstAviso = Mostrar(bActividad ? oAvisoNE.GetAvisoActividades(IDPrincipal) : oAvisoNE.GetAvisoMensajes(IDPrincipal), "fecha", "nombre", "descripcion");
            string strTitulo = bActividad ? "Actividad" : "Mensaje";
            lstAviso.ItemClick += (s, e) =>
            {
                // The tapped item's id is captured once and passed to the lookup, the edit and the
                // remove.
                int intIdActividad = (int)e.Id;
                DataRow drActividad = bActividad ? oAvisoNE.GetAvisoActividad(IDPrincipal, intIdActividad) : oAvisoNE.GetAvisoMensaje(IDPrincipal, intIdActividad);
                // When the lookup returns no row, the tap does nothing.
                if (drActividad != null)
                    AbrirDialogo(strTitulo, drActividad.Field<string>("descripcion"),
                        pTexto => oAvisoNE.EditarActividadMensaje(intIdActividad, "", pTexto),
                        () => oAvisoNE.QuitarActividadMensaje(intIdActividad));
            };
            // Hidden on a locked notice, as on the documents page.
            oView.FindViewById(Resource.Id.btnAgregarAviso).Visibility = bBloqueado ? ViewStates.Gone : ViewStates.Visible;
            // Adding opens an empty dialog with no remove action; the new entry is stored with
            // this page's type (pTipo), so an activity added here never shows on the messages
            // page.
            oView.FindViewById(Resource.Id.btnAgregarAviso).Click += (s, e) =>
                AbrirDialogo(strTitulo, "", pTexto => oAvisoNE.AgregarActividadMensaje(IDPrincipal, "", pTexto, pTipo), null);
        }

        /// <summary>
        /// Takes a rear-camera photo, resized so its larger side is at most 2000 pixels and
        /// compressed at quality 40, reads the file into memory and then asks for a caption. The
        /// document is stored only when that caption dialog is saved.
        /// </summary>
        private async void BtnAgregarDocumento_Click(object sender, EventArgs e)
        {
            try
            {
                var oFoto = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "Telrator", SaveToAlbum = false, CompressionQuality = 40, CustomPhotoSize = 50, PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight, MaxWidthHeight = 2000, DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear });
                // A cancelled capture returns null, and nothing else happens.
                if (oFoto != null)
                {
                    // The whole file is held in memory until the caption dialog is saved or
                    // dismissed.
                    byte[] documento = File.ReadAllBytes(oFoto.Path);
                    AbrirDialogo("Documento", "", pTexto => oAvisoNE.AgregarDocumento(IDPrincipal, pTexto, documento), null);
                }
            }
            catch (Exception ex)
            {
                // Camera and file errors are shown through Consola; an exception escaping an async
                // void handler would otherwise end the process.
                Consola.MostrarError(ex.Message, "BtnAgregarDocumento_Click", "");
            }
        }

        /// <summary>
        /// Closes the notice in the state chosen (pre-closed, closed or dismissed) with the client's
        /// signature, which is kept among its documents; the configuration may make it compulsory.
        /// </summary>
        private void BtnCerrarAviso_Click(object sender, EventArgs e)
        {
            Dialog oDialog = new Dialog(oActivity);
            oDialog.SetContentView(Resource.Layout.DialogCierreAviso);
            oDialog.SetTitle("Cerrar aviso");
            Spinner cmbEstado = (Spinner)oDialog.FindViewById(Resource.Id.cmbEstadoAviso);
            // Only the states from PreCerrado onward are offered; if PreCerrado is 3, Skip(2)
            // leaves Precerrado, Cerrado and Desestimado, in that order.
            cmbEstado.Adapter = new ArrayAdapter<string>(oActivity, Android.Resource.Layout.SimpleSpinnerItem, strEstados.Skip((int)AvisoNE.EstadoAviso.PreCerrado - 1).ToList());
            SignaturePadView oFirma = (SignaturePadView)oDialog.FindViewById(Resource.Id.firmaClienteAviso);
            oFirma.Caption.Text = "Firma del cliente";
            oDialog.FindViewById(Resource.Id.btnAceptarCierreAviso).Click += delegate
            {
                // The signature rule is checked before anything is written, and the dialog stays
                // open when it fails.
                if (ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.Aviso) && oFirma.IsBlank)
                {
                    Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
                    return;
                }
                // The spinner position is an offset from PreCerrado, matching the list built
                // above: position 0 gives PreCerrado, position 2 gives PreCerrado + 2.
                int intEstado = (int)AvisoNE.EstadoAviso.PreCerrado + cmbEstado.SelectedItemPosition;
                // Both writes run inside Guardar, so an exception is reported and the dialog stays
                // open; a signature stored before a failing close stays among the documents.
                Guardar(oDialog, () =>
                {
                    if (!oFirma.IsBlank)
                    {
                        using (var ms = new MemoryStream())
                        {
                            // The pad image is encoded as PNG into memory; PNG is lossless, so the
                            // quality value 100 has no effect.
                            oFirma.GetImage(true, true).Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, ms);
                            oAvisoNE.AgregarDocumento(IDPrincipal, "Firma del cliente", ms.ToArray());
                        }
                    }
                    oAvisoNE.CerrarAviso(IDPrincipal, DateTime.Now.ToDMY(), intEstado);
                    // Set after the close, before Guardar reloads the content, so dialogs opened
                    // later from this instance are read-only.
                    bBloqueado = true;
                });
            };
            oDialog.FindViewById(Resource.Id.btnCancelarCierreAviso).Click += delegate { oDialog.Dismiss(); };
            oDialog.Show();
        }

        /// <summary>
        /// The entry's text in a dialog: pGuardar (when given) saves the text typed, pEliminar (when
        /// given) removes it; on a locked notice it is only shown.
        /// </summary>
        private void AbrirDialogo(string pTitulo, string pTexto, Action<string> pGuardar, Action pEliminar)
        {
            Dialog oDialog = new Dialog(oActivity);
            oDialog.SetContentView(Resource.Layout.DialogAvisoActividad);
            oDialog.SetTitle(pTitulo);
            EditText txtDescripcion = (EditText)oDialog.FindViewById(Resource.Id.txtDescripcionAviso);
            txtDescripcion.Text = pTexto;
            // Editable only when a save action was given and the notice is not locked.
            txtDescripcion.Enabled = pGuardar != null && !bBloqueado;
            Button btnGuardar = (Button)oDialog.FindViewById(Resource.Id.btnGuardarAviso);
            Button btnEliminar = (Button)oDialog.FindViewById(Resource.Id.btnEliminarAviso);
            // Each button shows only for an action that was given, so add dialogs (pEliminar null)
            // never show remove, and locked notices show neither.
            btnGuardar.Visibility = pGuardar == null || bBloqueado ? ViewStates.Gone : ViewStates.Visible;
            btnEliminar.Visibility = pEliminar == null || bBloqueado ? ViewStates.Gone : ViewStates.Visible;
            // The text is read when Save is tapped, so the typed value is what reaches pGuardar.
            btnGuardar.Click += delegate { Guardar(oDialog, () => pGuardar(txtDescripcion.Text)); };
            // Remove goes through Guardar too, so the page reloads and changes are sent after it
            // as after a save.
            btnEliminar.Click += delegate { Guardar(oDialog, pEliminar); };
            oDialog.FindViewById(Resource.Id.btnCancelarAviso).Click += delegate { oDialog.Dismiss(); };
            oDialog.Show();
        }

        /// <summary>Makes the change, shows the page again and sends the changes to the server.</summary>
        private void Guardar(Dialog pDialog, Action pCambio)
        {
            try
            {
                // The change runs first; if it throws, the dialog stays open and nothing is
                // reloaded or sent.
                pCambio();
                pDialog.Dismiss();
                ((MainTabsAvisos)oActivity).CargarVistaContenido(MainTabsAvisos.CurrentButton);
                // Reached only after the change and the reload succeeded.
                Global.GuardarGeneralDiferido(oActivity);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "Guardar", "");
            }
        }

        /// <summary>
        /// Builds a read-only GeneralListViewAdapter over the rows with the given columns, binds it
        /// to lstAviso and returns the list so the caller can attach its ItemClick handler.
        /// </summary>
        private ListView Mostrar(List<DataRow> pFilas, params string[] pColumnas)
        {
            var oAdapter = new GeneralListViewAdapter<DataRow>(oActivity, oActivity, pColumnas.ToList(), "", "", "", pFilas, false, pColumnas.ToList());
            oAdapter.Editable = false;
            ListView lstAviso = (ListView)oView.FindViewById(Resource.Id.lstAviso);
            lstAviso.Adapter = oAdapter;
            return lstAviso;
        }
    }
}
