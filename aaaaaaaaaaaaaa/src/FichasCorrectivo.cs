/*
 * Builds and runs the closure form for a work order, either corrective maintenance or
 * installation, inside the MainTabsCorrectivos activity. CargarFichaCierreCorrectivo reads the
 * order row drAccionCorrectiva through oAccionCorrectivaNE. It fills the text fields, the
 * technician and state spinners and two signature pads from that row. It then uses the cerrada
 * flag, the state id and bBloqueado to decide whether the form is editable or read-only. The
 * handlers it wires clear signatures, toggle an equipment summary and save the closure. Saving
 * validates on the UI thread, waits for synchronization, writes the row on a background task and
 * locks the form again on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using System.Threading.Tasks;
using Android.Util;
using System.Data;
using Android.Graphics;
using Entidades;
using Negocio;
using System.Drawing;
using Android.Views;
using SignaturePad;
using Datos;
using FlatUI;
using Android.Content;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;

using static Android.Views.View;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Technician signature pad. It is created once per panel and reused on later loads because
        /// it is found again as child 1 of pnFirmaTecnico. The clear and save handlers read it.
        /// </summary>
        private SignaturePad.SignaturePadView mSignature;
        /// <summary>
        /// Client signature pad, kept in pnFirmaCliente the same way as mSignature. Its IsBlank
        /// value decides whether a mandatory client signature is present.
        /// </summary>
        private SignaturePad.SignaturePadView mSignatureCliente;
        /// <summary>
        /// States loaded in "Orden ASC" order. The first entry is the default selection when the
        /// row has no state of its own.
        /// </summary>
        private List<EstadoCorrectivo> oListEstado;
        /// <summary>
        /// Used to list the states and to reload oEstadoCorrectivo, both at load time and after a
        /// successful save.
        /// </summary>
        private EstadoCorrectivoNE oEstadoCorrectivoNE = new EstadoCorrectivoNE();

        /// <summary>tipoOrdenTrabajo: 1 corrective (maintenance), 2 installation; eTipoDocumentoOrdenTrabajo: their document types (101, 102).</summary>
        public enum eTipoOrdenTrabajo { Mantenimiento = 1, Instalacion = 2 }
        public enum eTipoDocumentoOrdenTrabajo { CorrectivoGeneral = 101, Instalacion = 102 }

        /// <summary>
        /// Only stores its arguments; nothing is loaded until CargarFichaCierreCorrectivo is
        /// called. The activity is cast to MainTabsCorrectivos, so passing any other activity type
        /// throws InvalidCastException right here.
        /// </summary>
        public FichasCorrectivo(View pView, Android.App.Activity pActivity, int pIdLayout, int pIDPrincipal, bool pBloqueado)
        {
            oView = pView;
            oActivity = (MainTabsCorrectivos)pActivity;
            IDLayout = pIdLayout;
            IDPrincipal = pIDPrincipal;
            bBloqueado = pBloqueado;
        }

        /// <summary>
        /// Populates the closure form from the order identified by IDPrincipal. It can be called
        /// again on a new view: pass the previous view as oldView to carry over typed text. Every
        /// failure inside is caught by the outer handler and shown through Consola.MostrarError, so
        /// the form can be left half filled.
        /// </summary>
        public void CargarFichaCierreCorrectivo(View oldView = null)
        {
            try
            {
                // Set from the computed cerrada value further down, but the editable or read-only
                // decisions below test cerrada directly.
                bool bCerrada = false;

                dtDniCliente = oView.FindViewById<EditText>(Resource.Id.dtDniCliente_Cierre);
                dtNombreApellido = oView.FindViewById<EditText>(Resource.Id.dtNombreApellido_Cierre);
                etObservTecnico = oView.FindViewById<EditText>(Resource.Id.etObservTecnico_Cierre);
                etObservCliente = oView.FindViewById<EditText>(Resource.Id.etObservCliente_Cierre);

                // Caps input length at 50 characters for the DNI, 250 for the name and 4000 for
                // each observation field. TextInputFilter is applied after the length filter on
                // every field.
                dtDniCliente.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(50), new TextInputFilter() });
                dtNombreApellido.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(250), new TextInputFilter() });
                etObservTecnico.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(4000), new TextInputFilter() });
                etObservCliente.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(4000), new TextInputFilter() });


                // All the closure-specific setup below, including pads, buttons and the save
                // handler, runs only when this row is non-null. With no row, only the text fields,
                // spinners and date view get wired.
                drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                // Carries the text of the four fields over from a previous view, so typing
                // survives a reload. If oldView lacks any of these ids, FindViewById returns null
                // and reading Text throws; the empty catch then drops the rest of the copy
                // silently.
                if (oldView != null)
                {
                    try
                    {
                        var oldDniCliente = oldView.FindViewById<EditText>(Resource.Id.dtDniCliente_Cierre);
                        var oldNombreApellidosCliente = oldView.FindViewById<EditText>(Resource.Id.dtNombreApellido_Cierre);
                        var oldObservacionesTecnico = oldView.FindViewById<EditText>(Resource.Id.etObservTecnico_Cierre);
                        var oldObservacionesCliente = oldView.FindViewById<EditText>(Resource.Id.etObservCliente_Cierre);
                        dtDniCliente.SetText(oldDniCliente.Text, TextView.BufferType.Normal);
                        dtNombreApellido.SetText(oldNombreApellidosCliente.Text, TextView.BufferType.Normal);
                        etObservTecnico.SetText(oldObservacionesTecnico.Text, TextView.BufferType.Normal);
                        etObservCliente.SetText(oldObservacionesCliente.Text, TextView.BufferType.Normal);
                    }
                    catch (Exception) { }
                }

                // These focus handlers and the one on txtFechaCierre are attached on every call to
                // this method.
                etObservTecnico.FocusChange += UIHelper.FocusCampo;
                etObservCliente.FocusChange += UIHelper.FocusCampo;
                dtNombreApellido.FocusChange += UIHelper.FocusCampo;
                dtDniCliente.FocusChange += UIHelper.FocusCampo;

                // The date view uses this class's own FocusCampo handler rather than UIHelper's,
                // so its focus behaviour differs from the text fields above.
                txtFechaCierre = oView.FindViewById<TextView>(Resource.Id.txtFechaCierre_FichaCorrectivo);
                txtFechaCierre.FocusChange += FocusCampo;

                oListTecnico = oTecnicoNE.GetAll();
                oListEstado = oEstadoCorrectivoNE.GetAll("", "Orden ASC");

                var cboTecnico = oView.FindViewById<Spinner>(Resource.Id.cbTecnico_Cierre);

                // The technician spinner is display-only. The selected technician comes from
                // DataProvider.IdObjTecnico or from the row's IdObjTecnico_Resuelve, never from
                // user input here.
                if (cboTecnico != null)
                {
                    CargarComboLista("Tecnico", cboTecnico, oListTecnico, "NombreApellido");
                    cboTecnico.Enabled = false;
                }

                var cboEstado = oView.FindViewById<Spinner>(Resource.Id.cbEstado_FichaCorrectivo);
                if (cboEstado != null)
                    CargarComboLista("Estado del Correctivo", cboEstado, oListEstado, "Descripcion");

                // Preselects the logged technician. oTecnico stays unset when
                // DataProvider.IdObjTecnico is 0, and the save handler then refuses to close.
                if (oListTecnico.Count > 0)
                {
                    SeleccionarItemCombo(cboTecnico, DataProvider.IdObjTecnico.ToString(), oListTecnico, "IdObjeto");
                    if (DataProvider.IdObjTecnico != 0)
                        oTecnico = oTecnicoNE.GetByID(DataProvider.IdObjTecnico.ToString());
                }
                // Defaults the state spinner to the first state by Orden. A non-zero
                // IdObjEstadoCorrectivo in the row overrides this further down.
                if (oListEstado.Count > 0)
                    SeleccionarItemCombo(cboEstado, oListEstado[0].IdObjeto.ToString(), oListEstado, "IdObjeto");

                if (drAccionCorrectiva != null)
                {
                    // Marks automatic working activity for this order's Codigo. The successful
                    // save calls RegistrarParadaAutomatico to end it.
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)drAccionCorrectiva["Codigo"]);

                    // Shows the stored close date only when it is present and not
                    // DateTime.MinValue. A null, DBNull or MinValue date all fall back to the
                    // current time, so an unclosed order shows "now" as a suggested close date.
                    if (drAccionCorrectiva["FechaCierre"] != null && drAccionCorrectiva["FechaCierre"] != DBNull.Value)
                    {
                        if (drAccionCorrectiva.Field<DateTime>("FechaCierre") != DateTime.MinValue)
                        {
                            txtFechaCierre.Text = drAccionCorrectiva.Field<DateTime>("FechaCierre").ToFullDateString();
                        }
                        else
                        {
                            txtFechaCierre.Text = DateTime.Now.ToFullDateString();
                        }
                    }
                    else
                    {
                        txtFechaCierre.Text = DateTime.Now.ToFullDateString();
                    }

                    // Unboxing with (byte) needs the column to hold a byte. Any other stored type
                    // throws InvalidCastException, which is caught by the outer catch.
                    byte cerrada = 0;
                    if (drAccionCorrectiva["cerrada"] != DBNull.Value)
                        cerrada = (byte)drAccionCorrectiva["cerrada"];
                    else
                        cerrada = 0;

                    // Field<int> throws if this column is DBNull, even though the DBNull check on
                    // the same column only happens further down.
                    int EstadoActual = drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    // States 3 and 4 force the closed value whatever the flag holds. State 3 is
                    // also what a successful save writes, together with cerrada 1.
                    if (EstadoActual == 3 || EstadoActual == 4)
                        cerrada = 1;
                    // Runs only when the state was not 3 or 4, because those already set cerrada
                    // to 1. Example: flag 3 with state 2 gives 0, an open form. A flag of 2 is
                    // left as 2, and every later test only compares against 1, so 2 also behaves
                    // as open.
                    if (cerrada == 3)
                        cerrada = 0;

                    if (cerrada == 1)
                        bCerrada = true;
                    else
                        bCerrada = false;

                    // A stored resolving technician replaces the default selection and the
                    // oTecnico loaded from DataProvider.
                    if (drAccionCorrectiva["IdObjTecnico_Resuelve"] != DBNull.Value && drAccionCorrectiva.Field<int>("IdObjTecnico_Resuelve") != 0)
                    {
                        SeleccionarItemCombo(cboTecnico, drAccionCorrectiva.Field<int>("IdObjTecnico_Resuelve").ToString(), oListTecnico, "IdObjeto");
                        oTecnico = oTecnicoNE.GetByID(drAccionCorrectiva.Field<int>("IdObjTecnico_Resuelve").ToString());
                    }
                    // A non-zero stored state replaces the default first-by-Orden selection and
                    // loads oEstadoCorrectivo for it.
                    if (drAccionCorrectiva["IdObjEstadoCorrectivo"] != DBNull.Value && drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo") != 0)
                    {
                        SeleccionarItemCombo(cboEstado, drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo").ToString(), oListEstado, "IdObjeto");
                        oEstadoCorrectivo = oEstadoCorrectivoNE.GetByID(drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo").ToString());
                    }
                    TextView txtCodigo_FichaCorrectivo = oView.FindViewById<TextView>(Resource.Id.txtCodigo_FichaCorrectivo);
                    if (txtCodigo_FichaCorrectivo != null)
                        txtCodigo_FichaCorrectivo.Text = drAccionCorrectiva.Field<string>("Codigo");

                    LinearLayout pnFirmaTecnico = oView.FindViewById<LinearLayout>(Resource.Id.pnFirmaTecnico);
                    LinearLayout pnFirmaCliente = oView.FindViewById<LinearLayout>(Resource.Id.pnFirmaCliente);
                    // The panel is expected to hold one child from the layout before any pad is
                    // added. The pad appended here becomes child 1, and later loads reuse it
                    // through GetChildAt(1) instead of stacking new pads.
                    if (pnFirmaTecnico.ChildCount == 1)
                    {
                        mSignature = new SignaturePadView(oActivity);
                        mSignature.SetBackgroundColor(Color.White);
                        mSignature.Caption.Text = "Firma de Técnico";
                        mSignature.Caption.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                        mSignature.Caption.SetTextSize(ComplexUnitType.Sp, 14);
                        mSignature.SignaturePrompt.Gravity = GravityFlags.Center;
                        mSignature.DrawingCacheEnabled = true;
                        mSignature.DrawingCacheBackgroundColor = Color.White;
                        mSignature.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                        mSignature.SignaturePrompt.SetTextSize(ComplexUnitType.Sp, 14);

                        mSignature.BackgroundColor = Color.Rgb(255, 255, 255);
                        mSignature.StrokeColor = Color.Black;
                        mSignature.StrokeWidth = 3;
                        mSignature.Caption.SetTextColor(Color.LightGray);
                        mSignature.SaveEnabled = true;
                        mSignature.BackgroundImageView.SetAlpha(16);
                        mSignature.BackgroundImageView.SetAdjustViewBounds(true);
                        mSignature.BackgroundImageView.SetBackgroundColor(Color.White);

                        // Restores strokes held in oPointsTecnico into a freshly created pad. The
                        // clear button sets oPointsTecnico back to null.
                        if (oPointsTecnico != null)
                            mSignature.LoadPoints(oPointsTecnico);

                        pnFirmaTecnico.AddView(mSignature);
                    }
                    else
                    {
                        mSignature = (SignaturePadView)pnFirmaTecnico.GetChildAt(1);
                    }

                    // Touch handlers go only on pads of an open, unblocked order. The handler is
                    // removed before it is added, so a reused pad does not end up with it twice.
                    if (cerrada != 1 && !bBloqueado)
                    {
                        mSignature.Touch -= MSignature_Touch;
                        mSignature.Touch += MSignature_Touch;
                    }
                    // Same creation and reuse rule as the technician pad, using pnFirmaCliente and
                    // oPointsCliente.
                    if (pnFirmaCliente.ChildCount == 1)
                    {
                        mSignatureCliente = new SignaturePadView(oActivity);
                        mSignatureCliente.SetBackgroundColor(Color.White);
                        mSignatureCliente.Caption.Text = "Firma de Cliente";
                        mSignatureCliente.Caption.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                        mSignatureCliente.Caption.SetTextSize(ComplexUnitType.Sp, 14);
                        mSignatureCliente.SignaturePrompt.Gravity = GravityFlags.Center;
                        mSignatureCliente.DrawingCacheEnabled = true;
                        mSignatureCliente.DrawingCacheBackgroundColor = Color.White;
                        mSignatureCliente.SaveEnabled = true;
                        mSignatureCliente.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
                        mSignatureCliente.SignaturePrompt.SetTextSize(ComplexUnitType.Sp, 14);
                        mSignatureCliente.BackgroundColor = Color.Rgb(255, 255, 255);
                        mSignatureCliente.StrokeColor = Color.Black;
                        mSignatureCliente.StrokeWidth = 3;
                        mSignatureCliente.Caption.SetTextColor(Color.LightGray);
                        mSignatureCliente.BackgroundImageView.SetAlpha(16);
                        mSignatureCliente.BackgroundImageView.SetAdjustViewBounds(true);
                        mSignatureCliente.BackgroundImageView.SetBackgroundColor(Color.White);

                        if (oPointsCliente != null)
                            mSignatureCliente.LoadPoints(oPointsCliente);

                        pnFirmaCliente.AddView(mSignatureCliente);
                    }
                    else
                    {
                        mSignatureCliente = (SignaturePadView)pnFirmaCliente.GetChildAt(1);
                    }

                    if (cerrada != 1 && !bBloqueado)
                    {
                        mSignatureCliente.Touch -= MSignatureCliente_Touch;
                        mSignatureCliente.Touch += MSignatureCliente_Touch;
                    }

                    // FlatButton cast: the layout element with this id must be a FlatButton, or
                    // the cast throws and the outer catch ends the setup.
                    btnGuardarCierre = (FlatButton)oView.FindViewById(Resource.Id.btnGuardarCierreCorrectivo);
                    btnGuardarCierre.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                    imgGuardarObservaciones = (Button)oView.FindViewById(Resource.Id.imgGuardarObservaciones);
                    // This click subscription is added again on each call, without removing
                    // earlier ones.
                    imgGuardarObservaciones.Click += ImgGuardarObservaciones_Click;

                    imgFirmaTecnico = (ImageView)oView.FindViewById(Resource.Id.imgFirmaTecnico);
                    imgFirmaCliente = (ImageView)oView.FindViewById(Resource.Id.imgFirmaCliente);

                    // Baseline state before the closed check: live pads shown, stored-signature
                    // images hidden. The closed branch may swap a pad for its image.
                    imgFirmaTecnico.Visibility = ViewStates.Gone;
                    imgFirmaCliente.Visibility = ViewStates.Gone;
                    mSignature.Visibility = ViewStates.Visible;
                    mSignatureCliente.Visibility = ViewStates.Visible;

                    // Read-only mode for a closed order (cerrada 1) or a blocked one (bBloqueado).
                    // Every input is disabled and the save button hidden, but the view keeps its
                    // space because it is set to Invisible.
                    if (cerrada == 1 || bBloqueado)
                    {
                        mSignature.EnabledPad = false;
                        mSignatureCliente.EnabledPad = false;
                        dtDniCliente.Enabled = false;
                        dtNombreApellido.Enabled = false;
                        etObservTecnico.Enabled = false;
                        etObservCliente.Enabled = false;
                        btnGuardarCierre.Visibility = ViewStates.Invisible;
                        imgGuardarObservaciones.Enabled = false;

                        // Shows a stored technician signature as a decoded bitmap in place of the
                        // pad. The pad is hidden and loaded with a single point at the origin.
                        if (drAccionCorrectiva["Firma"] != DBNull.Value && drAccionCorrectiva["Firma"] != null)
                        {
                            byte[] firmatest = (byte[])drAccionCorrectiva["Firma"];
                            if (firmatest != null)
                            {
                                var ImagenStr = Android.Graphics.BitmapFactory.DecodeByteArray(firmatest, 0, firmatest.Length);
                                imgFirmaTecnico.SetImageBitmap(ImagenStr);
                                imgFirmaTecnico.Visibility = ViewStates.Visible;
                                mSignature.Visibility = ViewStates.Gone;

                                List<PointF> points = new List<PointF>();
                                points.Add(new PointF(0, 0));

                                mSignature.LoadPoints(points.ToArray());
                            }
                        }

                        // Same swap for the stored client signature, using the FirmaCliente
                        // column, imgFirmaCliente and mSignatureCliente.
                        if (drAccionCorrectiva["FirmaCliente"] != DBNull.Value && drAccionCorrectiva["FirmaCliente"] != null)
                        {
                            byte[] firmatest = (byte[])drAccionCorrectiva["FirmaCliente"];
                            if (firmatest != null)
                            {
                                var ImagenStr = Android.Graphics.BitmapFactory.DecodeByteArray(firmatest, 0, firmatest.Length);
                                imgFirmaCliente.SetImageBitmap(ImagenStr);
                                imgFirmaCliente.Visibility = ViewStates.Visible;
                                mSignatureCliente.Visibility = ViewStates.Gone;

                                List<PointF> points = new List<PointF>();
                                points.Add(new PointF(0, 0));

                                mSignatureCliente.LoadPoints(points.ToArray());
                            }
                        }

                        // Field<string> returns null for DBNull, so missing values leave these
                        // fields empty instead of throwing. Any text carried over from oldView is
                        // replaced by the stored values.
                        etObservTecnico.Text = drAccionCorrectiva.Field<string>("observaciontecnico");
                        etObservCliente.Text = drAccionCorrectiva.Field<string>("observacioncliente");
                        dtDniCliente.Text = drAccionCorrectiva.Field<string>("dnicliente");
                        dtNombreApellido.Text = drAccionCorrectiva.Field<string>("nombreapellidoscliente");
                    }
                    else
                    {
                        // On a first load, without oldView, stale text and strokes from a reused
                        // view are wiped. On a reload they are kept so the user's input survives.
                        if (oldView == null)
                        {
                            etObservTecnico.Text = "";
                            etObservCliente.Text = "";
                            dtDniCliente.Text = "";
                            dtNombreApellido.Text = "";
                            mSignature.Clear();
                            mSignatureCliente.Clear();
                        }
                        // Stored observations still replace the field text when present, even when
                        // oldView text was just copied. The DNI and name fields keep their copied
                        // values.
                        if (drAccionCorrectiva["observacioncliente"] != DBNull.Value)
                            etObservCliente.Text = (string)drAccionCorrectiva["observacioncliente"];
                        if (drAccionCorrectiva["observaciontecnico"] != DBNull.Value)
                            etObservTecnico.Text = (string)drAccionCorrectiva["observaciontecnico"];

                        mSignature.EnabledPad = true;
                        mSignatureCliente.EnabledPad = true;
                        dtDniCliente.Enabled = true;
                        dtNombreApellido.Enabled = true;
                        etObservTecnico.Enabled = true;
                        etObservCliente.Enabled = true;
                        btnGuardarCierre.Visibility = ViewStates.Visible;
                        imgGuardarObservaciones.Enabled = true;
                        // Both clear buttons are looked up by id and re-enabled, undoing any
                        // disabling left from an earlier closed or blocked load of the same view.
                        oView.FindViewById<Button>(Resource.Id.btn_limpiar_firma_cliente).Enabled = true;
                        oView.FindViewById<Button>(Resource.Id.btn_limpiar_firma).Enabled = true;

                        //Forzar repintado en pantalla
                        try
                        {
                            mSignatureCliente.RefreshDrawableState();
                            mSignature.RefreshDrawableState();
                        }
                        catch (Exception) { }
                    }

                    // Clearing the technician signature drops the pad strokes, oPointsTecnico and
                    // the captured bytes in firma_tecnico. If the client pad is also blank, the
                    // order is reopened.
                    btn_limpiar_firma = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma);
                    if (btn_limpiar_firma != null)
                    {
                        btn_limpiar_firma.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // The button stays attached but disabled for closed or blocked orders, so
                        // its handler cannot be reached there.
                        if (cerrada == 1 || bBloqueado)
                        {
                            btn_limpiar_firma.Enabled = false;
                        }

                        // This anonymous delegate cannot be unsubscribed, so each call of
                        // CargarFichaCierreCorrectivo on the same view adds another one.
                        btn_limpiar_firma.Click += delegate
                        {
                            try
                            {
                                if (!mSignature.IsBlank)
                                {
                                    mSignature.Clear();
                                }

                                oPointsTecnico = null;
                                firma_tecnico = null;

                                imgFirmaTecnico.Visibility = ViewStates.Gone;

                                // Reopening needs both pads blank. Clearing one signature while
                                // the other is still drawn only empties that pad.
                                if (mSignature.IsBlank && mSignatureCliente.IsBlank)
                                {
                                    mSignature.EnabledPad = true;
                                    mSignatureCliente.EnabledPad = true;
                                    dtDniCliente.Enabled = true;
                                    dtNombreApellido.Enabled = true;
                                    etObservCliente.Enabled = true;
                                    etObservTecnico.Enabled = true;
                                    btnGuardarCierre.Visibility = ViewStates.Visible;
                                    btnGuardarCierre.Enabled = true;
                                    mSignature.Visibility = ViewStates.Visible;
                                    mSignatureCliente.Visibility = ViewStates.Visible;

                                    // Reopening marks the row as modified, sets cerrada back to 0
                                    // and nulls both stored signatures. On the next load the
                                    // computed cerrada is then 0 unless the state is still 3 or 4,
                                    // in which case the form is read-only again.
                                    Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);
                                    drAccionCorrectiva.SetField<byte>("cerrada", 0);
                                    drAccionCorrectiva["firma"] = DBNull.Value;
                                    drAccionCorrectiva["firmacliente"] = DBNull.Value;
                                }
                            }
                            catch (Exception) { }
                        };
                    }

                    // Mirror of the technician clear button for the client pad, resetting
                    // firma_cliente and oPointsCliente and reopening under the same both-blank
                    // rule.
                    btn_limpiar_firma_cliente = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma_cliente);
                    if (btn_limpiar_firma_cliente != null)
                    {
                        btn_limpiar_firma_cliente.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        if (cerrada == 1 || bBloqueado)
                        {
                            btn_limpiar_firma_cliente.Enabled = false;
                        }

                        btn_limpiar_firma_cliente.Click += delegate
                        {
                            try
                            {
                                if (!mSignatureCliente.IsBlank)
                                {
                                    mSignatureCliente.Clear();
                                }

                                firma_cliente = null;
                                oPointsCliente = null;

                                imgFirmaCliente.Visibility = ViewStates.Gone;

                                // Same reopening rule as the technician button: both pads must be
                                // blank before the row is reset.
                                if (mSignature.IsBlank && mSignatureCliente.IsBlank)
                                {
                                    mSignature.EnabledPad = true;
                                    mSignatureCliente.EnabledPad = true;
                                    dtDniCliente.Enabled = true;
                                    dtNombreApellido.Enabled = true;
                                    etObservCliente.Enabled = true;
                                    etObservTecnico.Enabled = true;
                                    btnGuardarCierre.Visibility = ViewStates.Visible;
                                    btnGuardarCierre.Enabled = true;
                                    mSignature.Visibility = ViewStates.Visible;
                                    mSignatureCliente.Visibility = ViewStates.Visible;

                                    Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);
                                    drAccionCorrectiva.SetField<byte>("cerrada", 0);
                                    drAccionCorrectiva["firma"] = DBNull.Value;
                                    drAccionCorrectiva["firmacliente"] = DBNull.Value;
                                }
                            }
                            catch (Exception) { }
                        };
                    }

                    // The cast and the Click subscription run before the null check further down,
                    // so that check never prevents a failure here.
                    LinearLayout imgmostrarmaquinaria = (LinearLayout)oView.FindViewById(Resource.Id.imgmostrarmaquinaria);
                    // Each click rebuilds the equipment summary from scratch and then toggles its
                    // visibility. Errors are logged locally and to Crashlytics instead of being
                    // shown.
                    imgmostrarmaquinaria.Click += (sender, arg) =>
                    {
                        try
                        {
                            // Generated item ids fall in 100..998 because Random.Next excludes its
                            // upper bound. Ids are not checked for uniqueness among siblings.
                            var rnd = new Random();

                            // get the layout inflater
                            var inflater = (LayoutInflater)oActivity.GetSystemService(Context.LayoutInflaterService);
                            var scrollView = (ScrollView)oView.FindViewById(Resource.Id.scrollView);
                            LinearLayout linearListaEquipamientos = (LinearLayout)oView.FindViewById(Resource.Id.linearListaEquipamientos);
                            // Previous rows are removed before rebuilding. The visibility captured
                            // just below still reflects the state before this click.
                            linearListaEquipamientos.RemoveAllViews();

                            var visible = linearListaEquipamientos.Visibility;
                            // System branch: a maintenance order (tipoOrdenTrabajo 1) whose
                            // equipment type is a root (parent 0) with Sistema 1. Here one row is
                            // added per child type of that root. Every other case falls to the
                            // single-row branch.
                            if (tipoOrdenTrabajo == 1 && oTipoEquipamiento.IdObjTipoEquipamiento_Padre == 0 && oTipoEquipamiento.Sistema == 1)
                            {
                                foreach (TipoEquipamiento oSistemaFamilia in oTipoEquipamientoNE.GetAll($"IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto))
                                {
                                    var item = (LinearLayout)inflater.Inflate(Resource.Layout.detalles_equipamiento_ficha_correctivo, null);
                                    item.Id = rnd.Next(100, 999);
                                    TextView txt0 = (TextView)item.FindViewById(Resource.Id.txt0Titulo);
                                    TextView txt1 = (TextView)item.FindViewById(Resource.Id.txt1Titulo);
                                    txt0.Text = "Sistema";
                                    txt1.Text = "Equipos";

                                    TextView txtFamiliaDesc = (TextView)item.FindViewById(Resource.Id.txtFamiliaDesc);
                                    TextView txtEquiposResolver = (TextView)item.FindViewById(Resource.Id.txtEquiposResolver);
                                    var cuenta_terminado = 0;
                                    var cuenta_pendientes = 0;
                                    var dt = oTipoEquipamientoNE.GetDataTable();

                                    // Joins the order's equipment rows to their equipment types on
                                    // IdObjTipoEquipamiento = IdObjeto. It keeps only equipment
                                    // whose type's parent is the current child type. Field<int>
                                    // throws if any joined type has a DBNull parent.
                                    var equiposPendientes = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal).AsEnumerable()
                                        .Join(dt.AsEnumerable(), (e) => e.Field<int>("IdObjTipoEquipamiento"), (t) => t.Field<int>("IdObjeto"), (e, t) => new { e, t })
                                        .Where(eq => eq.t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(oSistemaFamilia.IdObjeto))
                                        .Select(ev => ev.e)
                                        .ToList();
                                    // Child types without equipment on this order add no row. If
                                    // none match, the list stays empty but is still toggled.
                                    if (equiposPendientes.Count > 0)
                                    {
                                        foreach (DataRow orow in equiposPendientes)
                                        {
                                            // GetTerminado returning exactly 1 counts as resolved;
                                            // every other return value counts as pending. Example:
                                            // three equipments returning 1, 0, 1 give "Total:3
                                            // Resueltos:2 Pendientes:1".
                                            if (oAccionCorrectivaNE.GetTerminado(IDPrincipal, (int)orow["IdObjeto"]) == 1)
                                                cuenta_terminado++;
                                            else
                                                cuenta_pendientes++;
                                        }

                                        txtFamiliaDesc.Text = oSistemaFamilia.Descripcion;
                                        txtEquiposResolver.Text = "Total:" + (cuenta_terminado + cuenta_pendientes).ToString() + " Resueltos:" + cuenta_terminado.ToString() + " Pendientes:" + cuenta_pendientes.ToString();
                                        linearListaEquipamientos.AddView(item);
                                    }
                                }
                            }
                            else
                            {
                                // Single-row branch: one summary for the order's own equipment
                                // type. Counts are computed from all its equipment without any
                                // type filter.
                                var item = (LinearLayout)inflater.Inflate(Resource.Layout.detalles_equipamiento_ficha_correctivo, null);
                                item.Id = rnd.Next(100, 999);
                                TextView txt0 = (TextView)item.FindViewById(Resource.Id.txt0Titulo);
                                TextView txt1 = (TextView)item.FindViewById(Resource.Id.txt1Titulo);
                                if (tipoOrdenTrabajo == 1)
                                {
                                    txt0.Text = "Sistema";
                                    txt1.Text = "Equipos";
                                }
                                else
                                {
                                    // Installation orders and other non-maintenance orders get a
                                    // "Familia" label and no counts. The counts below are still
                                    // computed but not displayed for them.
                                    txt0.Text = "Familia";
                                    txt1.Text = "";
                                }
                                TextView txtFamiliaDesc = (TextView)item.FindViewById(Resource.Id.txtFamiliaDesc);
                                TextView txtEquiposResolver = (TextView)item.FindViewById(Resource.Id.txtEquiposResolver);
                                var cuenta_terminado = 0;
                                var cuenta_pendientes = 0;
                                var equiposPendientes = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal);
                                if (equiposPendientes.Count > 0)
                                {
                                    foreach (DataRow orow in equiposPendientes)
                                    {
                                        if (oAccionCorrectivaNE.GetTerminado(IDPrincipal, (int)orow["IdObjeto"]) == 1)
                                            cuenta_terminado++;
                                        else
                                            cuenta_pendientes++;
                                    }
                                }

                                txtFamiliaDesc.Text = oTipoEquipamiento.Descripcion;
                                if (tipoOrdenTrabajo == 1)
                                {
                                    txtEquiposResolver.Text = "Total:" + (cuenta_terminado + cuenta_pendientes).ToString() + " Resueltos:" + cuenta_terminado.ToString() + " Pendientes:" + cuenta_pendientes.ToString();
                                }
                                else
                                {
                                    // FindViewById returns null when the item has no such link,
                                    // and the empty catch then swallows the resulting exception.
                                    txtEquiposResolver.Text = "";
                                    try
                                    {
                                        //Quitar el link de equipos finalizados
                                        item.FindViewById<LinearLayout>(Resource.Id.verequipamientosfinalizadoslink).Visibility = ViewStates.Gone;
                                    }
                                    catch (Exception) { }
                                }
                                linearListaEquipamientos.AddView(item);
                            }



                            // Pure toggle on the state captured before the rebuild: hidden becomes
                            // shown and shown becomes hidden. The scroll view always follows the
                            // list.
                            if (visible == ViewStates.Gone)
                            {
                                linearListaEquipamientos.Visibility = ViewStates.Visible;
                                scrollView.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                linearListaEquipamientos.Visibility = ViewStates.Gone;
                                scrollView.Visibility = ViewStates.Gone;
                            }
                        }
                        catch (Exception ex)
                        {
                            Datos.Log.RegisterException(ex);
                            Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                        }
                    };

                    // Fires the handler once during setup, so the summary is built immediately. If
                    // the list starts hidden in the layout, it ends up shown.
                    if (imgmostrarmaquinaria != null)
                    {
                        imgmostrarmaquinaria.PerformClick();
                    }

                    if (btnGuardarCierre != null)
                    {
                        // Async save handler. bCerrando blocks a second save while one is running.
                        // It is reset on failed validation and in the UI continuation, so an
                        // exception thrown before either point leaves it set.
                        EventHandler EventoGuardarCierre = async delegate
                        {
                            try
                            {
                                if (!bCerrando)
                                {
                                    bCerrando = true;

                                    bool AntesDeGuardar = true;

                                    // The checks do not stop at the first failure. Every failed
                                    // rule shows its own toast, and any single failure cancels the
                                    // save.
                                    if (oTecnico == null)
                                    {
                                        AntesDeGuardar = false;
                                        Toast.MakeText(oActivity, "Seleccione el técnico de cierre", ToastLength.Short).Show();
                                    }

                                    if (mSignature.IsBlank)
                                    {
                                        AntesDeGuardar = false;
                                        Toast.MakeText(oActivity, "La firma del técnico no puede estar vacia", ToastLength.Short).Show();
                                    }

                                    // 101 and 102 match eTipoDocumentoOrdenTrabajo. Any
                                    // tipoOrdenTrabajo other than installation is treated as 101,
                                    // so an unexpected value is checked against the
                                    // AccionCorrectiva signature rule.
                                    int TipoDocumento = 101;
                                    if (tipoOrdenTrabajo == (int)eTipoOrdenTrabajo.Instalacion)
                                        TipoDocumento = 102;

                                    if (TipoDocumento == 101)
                                    {
                                        // Whether the client signature is required comes from
                                        // configuration per document type. Only pad blankness is
                                        // checked, not whether firma_cliente holds bytes.
                                        if (ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.AccionCorrectiva))
                                        {
                                            if (mSignatureCliente.IsBlank)
                                            {
                                                AntesDeGuardar = false;

                                                Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.Instalacion))
                                        {
                                            if (mSignatureCliente.IsBlank)
                                            {
                                                AntesDeGuardar = false;

                                                Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
                                            }
                                        }
                                    }

                                    if (AntesDeGuardar)
                                    {
                                        // Screen rotation is pinned for the whole save. It is
                                        // released at the end of the UI continuation after either
                                        // outcome.
                                        Global.FijarRotacion(oActivity);

                                        // Signature bytes come from firma_tecnico and
                                        // firma_cliente as they stand now, not from the pads. All
                                        // view values are read here on the UI thread so the
                                        // background task never touches views.
                                        var firmatecnico = firma_tecnico;
                                        var firmacliente = firma_cliente;
                                        var mensaje_guardar = "";

                                        var observaciontecnico = etObservTecnico.Text;
                                        var observacioncliente = etObservCliente.Text;

                                        var dnicliente = dtDniCliente.Text;
                                        var nombre_cliente = dtNombreApellido.Text;

                                        var fechacierre = "";
                                        // An empty date text falls back to the current time in the
                                        // HH:MM format. A non-empty but unparsable text is handled
                                        // later by falling back to today's date.
                                        if (txtFechaCierre.Text != "")
                                        {
                                            fechacierre = txtFechaCierre.Text;
                                        }
                                        else
                                        {
                                            fechacierre = DateTime.Now.ToFullDateHHMMString();
                                        }

                                        UIHelper.CrearProgressBar("Telrator", "Guardando cierre, por favor espere...", 0, false, false, "Ocultar", false);

                                        // Waits for any running synchronization before changing
                                        // the row, so the sync cannot read it half written.
                                        // FinalizarTareaSincronizacion in the continuation ends
                                        // this exclusive phase.
                                        IniciarTarea();

                                        await Global.EsperarTareaSincronizacion();

                                        // The body catches everything and keeps only the message.
                                        // Its continuation therefore sees a completed task, and
                                        // mensaje_guardar alone decides between the error and
                                        // success paths.
                                        await Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                // Marks the row as modified for synchronization
                                                // before any field changes are written.
                                                Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);

                                                //Restablecer la fecha prevista que antes se cargaba al inicio en memoria
                                                try
                                                {
                                                    // Refills planned dates that are null on this row
                                                    // from the table copy with the same key.
                                                    // Rows.Contains and Rows.Find need a primary key on
                                                    // that table; if the lookup throws, the empty catch
                                                    // leaves the dates as they are.
                                                    var dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();
                                                    if (drAccionCorrectiva.IsNull("Fechaprevista") && dtAccionCorrectiva.Rows.Contains(IDPrincipal))
                                                    {
                                                        var correctivo = dtAccionCorrectiva.Rows.Find(IDPrincipal);
                                                        if (!correctivo.IsNull("FechaPrevista"))
                                                        {
                                                            var valor = correctivo.Field<DateTime>("FechaPrevista");
                                                            drAccionCorrectiva.SetField<DateTime>("FechaPrevista", valor);
                                                        }
                                                    }

                                                    //Restablecer la fecha prevista que antes se cargaba al inicio en memoria
                                                    if (drAccionCorrectiva.IsNull("FechaprevistaFin") && dtAccionCorrectiva.Rows.Contains(IDPrincipal))
                                                    {
                                                        var correctivo = dtAccionCorrectiva.Rows.Find(IDPrincipal);
                                                        if (!correctivo.IsNull("FechaprevistaFin"))
                                                        {
                                                            var valor = correctivo.Field<DateTime>("FechaprevistaFin");
                                                            drAccionCorrectiva.SetField<DateTime>("FechaprevistaFin", valor);
                                                        }
                                                    }
                                                }
                                                catch (Exception) { }

                                                //Fecha en la que el tecnico empezo atender el correctivo
                                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);

                                                drAccionCorrectiva.SetField<string>("observaciontecnico", observaciontecnico);
                                                drAccionCorrectiva.SetField<string>("observacioncliente", observacioncliente);

                                                // A null byte array stored with SetField becomes
                                                // DBNull in the column, so an unsigned client pad
                                                // saves as no signature.
                                                drAccionCorrectiva.SetField<byte[]>("Firma", firmatecnico);
                                                drAccionCorrectiva.SetField<byte[]>("FirmaCliente", firmacliente);
                                                drAccionCorrectiva.SetField<string>("dnicliente", dnicliente);
                                                drAccionCorrectiva.SetField<string>("nombreapellidoscliente", nombre_cliente);
                                                // If the displayed date text cannot be parsed,
                                                // today's date at midnight is stored instead of
                                                // failing the save.
                                                DateTime fechacerramiento;
                                                try
                                                {
                                                    fechacerramiento = fechacierre.ToDateTimeTime();
                                                }
                                                catch (Exception)
                                                {
                                                    fechacerramiento = DateTime.Today;
                                                }

                                                drAccionCorrectiva.SetField<DateTime>("FechaCierre", fechacerramiento);
                                                // oTecnico cannot be null here because validation
                                                // required it. The check only guards against later
                                                // changes to that rule.
                                                if (oTecnico != null)
                                                    drAccionCorrectiva.SetField<int>("IdObjTecnico_Resuelve", oTecnico.IdObjeto);

                                                // State 3 together with cerrada 1 makes the next
                                                // load treat the order as closed. Loading maps state
                                                // 3 to closed even without the flag.
                                                drAccionCorrectiva.SetField<int>("IdObjEstadoCorrectivo", 3);
                                                drAccionCorrectiva.SetField<byte>("cerrada", 1);

                                                //Seguimiento de equipos
                                                drAccionCorrectiva.SetField<byte>("planificada", 1); //Seguimiento cerrado

                                                //Fecha en la que el tecnico terminó de realizar el correctivo
                                                oAccionCorrectivaNE.EstablecerFechaFinReal(drAccionCorrectiva.Field<int>("IdObjeto"));

                                                var tempValor = 0.00;
                                                var tempFam = "";
                                                var tempEmp = "";
                                                // Tries to restore the connection first. When it
                                                // stays disconnected, GuardarGeneral is skipped and
                                                // the edits stay only on the row, while the success
                                                // message is still shown. The three ref values are
                                                // not read afterwards.
                                                DataProvider.ResstablecerConexion(true);
                                                if (!DataProvider.Desconectado)
                                                {
                                                    DataProvider.GuardarGeneral(ref tempValor, ref tempFam, ref tempEmp);
                                                }

                                                // Refreshes the shared state object to state 3 so
                                                // other code sees the closed state.
                                                oEstadoCorrectivo = oEstadoCorrectivoNE.GetByID("3");
                                            }
                                            catch (Exception ex)
                                            {
                                                mensaje_guardar = ex.Message;
                                            }

                                        }, tokenTask).ContinueWith(task =>
                                        {
                                            // Views may only be touched on the UI thread, so all
                                            // follow-up runs through RunOnUiThread. The
                                            // continuation gets tokenTask as well, so cancelling
                                            // it can skip this block.
                                            oActivity.RunOnUiThread(() =>
                                            {
                                                if (imgGuardarObservaciones != null)
                                                {
                                                    imgGuardarObservaciones.Enabled = false;
                                                }

                                                // Ends the synchronization phase started by
                                                // IniciarTarea and EsperarTareaSincronizacion, and
                                                // releases the reentry guard, on both outcomes.
                                                Global.FinalizarTareaSincronizacion();

                                                bCerrando = false;

                                                // A failed save shows only the message. The inputs
                                                // stay enabled so the user can retry.
                                                if (mensaje_guardar != "")
                                                {
                                                    try
                                                    {
                                                        UIHelper.FinalizarProgressBar();
                                                        Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Short).Show();
                                                    }
                                                    catch (Exception) { }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        UIHelper.FinalizarProgressBar();

                                                        // Success text depends on the order type. Any value
                                                        // other than maintenance gets the installation
                                                        // message.
                                                        if (tipoOrdenTrabajo == (int)eTipoOrdenTrabajo.Mantenimiento)
                                                        {
                                                            Toast.MakeText(oActivity, "El cierre del correctivo se ha guardado correctamente", ToastLength.Short).Show();
                                                        }
                                                        else
                                                        {
                                                            Toast.MakeText(oActivity, "El cierre de la instalación se ha guardado correctamente", ToastLength.Short).Show();
                                                        }

                                                        // After a successful save the form is locked like a
                                                        // closed order. etObservTecnico and
                                                        // imgGuardarObservaciones are the only inputs not
                                                        // touched here, and imgGuardarObservaciones was
                                                        // already disabled above.
                                                        mSignature.EnabledPad = false;
                                                        mSignatureCliente.EnabledPad = false;
                                                        dtDniCliente.Enabled = false;
                                                        dtNombreApellido.Enabled = false;
                                                        etObservCliente.Enabled = false;
                                                        btnGuardarCierre.Visibility = ViewStates.Invisible;
                                                        btn_limpiar_firma_cliente.Enabled = false;
                                                        btn_limpiar_firma.Enabled = false;
                                                        // Ends the automatic activity started by
                                                        // RegistrarTrabajandoAutomatico when the form was
                                                        // loaded.
                                                        ControlActividad.RegistrarParadaAutomatico(oActivity);
                                                    }
                                                    catch (Exception) { }
                                                }

                                                Global.QuitarFijacionRotacion(oActivity);
                                            });
                                        }, tokenTask);
                                    }
                                    else
                                    {
                                        // Releases the guard on failed validation so the user can
                                        // correct the form and press save again.
                                        bCerrando = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Toast.MakeText(oActivity, ex.Message, ToastLength.Short).Show();
                            }
                        };

                        // EventoGuardarCierre is a new delegate instance on every call, so this
                        // removal only matches a subscription of this same instance.
                        btnGuardarCierre.Click -= EventoGuardarCierre;
                        btnGuardarCierre.Click += EventoGuardarCierre;
                    }
                }
            }
            catch (Exception ex)
            {
                // TargetSite can be null for some exceptions, which would make this line throw
                // from inside the catch block.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString());
            }
        }
    }
}
