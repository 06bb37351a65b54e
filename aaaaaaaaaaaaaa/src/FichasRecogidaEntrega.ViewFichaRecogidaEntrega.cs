/*
 * Fills the closing sheet of a recogida or entrega record. It binds and length-limits the four
 * text fields and can copy their text from a previous view. It then loads the record chosen by
 * tipoTrabajo and IDPrincipal, works out the expected delivery date and fills the technician and
 * state spinners. Last it sets up two signature pads and an equipment summary. The record's state
 * code, together with bBloqueado, decides whether the sheet is locked (inputs disabled, stored
 * signature images shown) or editable (pads and fields enabled, touch and save handlers attached).
 * The pads live in static fields and are reused when their layout already holds one, so a rebuilt
 * sheet keeps the strokes.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Entidades;
using FlatUI;
using Negocio;
using SignaturePad;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;
namespace aaaaaaaaaaaaaa
{
	public partial class FichasRecogidaEntrega
	{
	    /// <summary>
	    /// Set only on the recogida path: the date part comes from today plus a configured number
	    /// of days, and the time of day comes from the record's FechaPrevista.
	    /// </summary>
	    DateTime dFechaPrevistaEntrega;
	    /// <summary>
	    /// Shared by every instance, and reassigned on each build, either to a new pad or to the
	    /// pad already sitting at child index 1 of its layout.
	    /// </summary>
	    static SignaturePadView mSignature, mSignatureCliente;
	    TecnicoNE oTecnicoNE = new TecnicoNE();
	    /// <summary>
	    /// The same loader supplies the state list for both recogidas and entregas.
	    /// </summary>
	    EstadoCorrectivoNE oEstadoRecogidaEntregaNE = new EstadoCorrectivoNE();
	    List<EstadoCorrectivo> oListEstado;
	    List<Tecnico> oListTecnico;
		/// <summary>
		/// A non-null oldView is the previous sheet, whose four text fields are copied into the
		/// fields of oView; with null, the notes come from the record instead. Being async void,
		/// callers cannot await it, and exceptions are caught by the outer handler.
		/// </summary>
		public async void ViewFichaRecogidaEntrega(View oldView = null)
		{
			// Becomes true only when the record's state code is 3 or 4; together with bBloqueado
			// it decides whether the sheet is locked.
			bool iblBloqueado = false;
			try
			{
				etObservCliente = (TextView)oView.FindViewById(Resource.Id.etObservCliente);
				etObservTecnico = (TextView)oView.FindViewById(Resource.Id.etObservTecnico);
				dtNombreApellido = (TextView)oView.FindViewById(Resource.Id.etNombreApellido);
				dtDniCliente = (TextView)oView.FindViewById(Resource.Id.etDniCliente);

				// Caps the DNI at 50 characters, the name at 250 and each note at 4000, with
				// TextInputFilter applied after the length filter.
				dtDniCliente.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50), new TextInputFilter() });
				dtNombreApellido.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(250), new TextInputFilter() });
				etObservTecnico.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(4000), new TextInputFilter() });
				etObservCliente.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(4000), new TextInputFilter() });

				if (oldView != null)
				{
					// If oldView lacks one of these ids, the null lookup throws at its SetText and
					// is ignored, so that field and those after it keep their current text.
					try
					{
						EditText etDniClienteOld = (EditText)oldView.FindViewById(Resource.Id.etDniCliente);
						EditText dtNombreApellidoOld = (EditText)oldView.FindViewById(Resource.Id.etNombreApellido);
						EditText etObservTecnicoOld = (EditText)oldView.FindViewById(Resource.Id.etObservTecnico);
						EditText etObservClienteOld = (EditText)oldView.FindViewById(Resource.Id.etObservCliente);

						dtDniCliente.SetText(etDniClienteOld.Text, TextView.BufferType.Normal);
						dtNombreApellido.SetText(dtNombreApellidoOld.Text, TextView.BufferType.Normal);
						etObservTecnico.SetText(etObservTecnicoOld.Text, TextView.BufferType.Normal);
						etObservCliente.SetText(etObservClienteOld.Text, TextView.BufferType.Normal);
					}
					catch (Exception)
					{
					}
				}
				// These focus handlers are added with += on every build.
				etObservTecnico.FocusChange += UIHelper.FocusCampo;
				etObservCliente.FocusChange += UIHelper.FocusCampo;
				dtNombreApellido.FocusChange += UIHelper.FocusCampo;
				dtDniCliente.FocusChange += UIHelper.FocusCampo;

				txtFechaCierre = (TextView)oView.FindViewById(Resource.Id.txtFechaCierre);
				txtFechaCierre.FocusChange += FocusCampo;
				drRecogidaEntrega = null;
				// tipoTrabajo 1 reads a recogida; any other value reads an entrega, both by
				// IDPrincipal.
				if (tipoTrabajo == 1)
				{
					drRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
				}
				else
				{
					drRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
				}

				// Stays 0 for entregas and for new recogidas, so the check further down binds the
				// date picker for a new recogida.
				int iCodEstado = 0;
				TextView etFechaPrevistaEntrega = (TextView)oView.FindViewById(Resource.Id.etFechaPrevistaEntrega);
				FlatButton btnFPE = (FlatButton)oView.FindViewById(Resource.Id.btnFPE);
				btnFPE.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
				// The button carries the date field in its Tag.
				btnFPE.Tag = etFechaPrevistaEntrega;
				// Entregas hide the equipment title block and get no expected date at all.
				if (tipoTrabajo != 1)
				{
					LinearLayout ll2 = (LinearLayout)oView.FindViewById(Resource.Id.sTituloEquiposPrevistos);
					if (ll2 != null)
						ll2.Visibility = ViewStates.Gone;
				}
				else
				{
					if (IDPrincipal == 0)
					{ //Nuevo (Calcular Fecha Prevista)
						if (tipoTrabajo == 1)
						{
							var oConfig = new ConfigNE().Get();
							// With a setting of 2 and a FechaPrevista time of 09:30:00, the result
							// is the day two days after today at 09:30:00; the date part of
							// FechaPrevista is dropped.
							DateTime tomorrow = DateTime.Now.AddDays(oConfig.diferenciaDiasEntregaAutoPlan);
							DateTime fp = drRecogidaEntrega.Field<DateTime>("FechaPrevista");
							dFechaPrevistaEntrega = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, fp.Hour, fp.Minute, fp.Second);
							etFechaPrevistaEntrega.Text = dFechaPrevistaEntrega.ToShortDateString2();
						}
					}
					else
					{
						if (drRecogidaEntrega != null)
						{
							if (tipoTrabajo == 1)
							{
								iCodEstado = drRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
								// Codes below 3 recompute the date as in the new case. Higher
								// codes show the stored FechaEntregaPrevista, and leave the field
								// untouched when that column is null.
								if (iCodEstado < 3)
								{
									var oConfig = new ConfigNE().Get();
									DateTime tomorrow = DateTime.Now.AddDays(oConfig.diferenciaDiasEntregaAutoPlan);
									DateTime fp = drRecogidaEntrega.Field<DateTime>("FechaPrevista");
									dFechaPrevistaEntrega = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, fp.Hour, fp.Minute, fp.Second);
									etFechaPrevistaEntrega.Text = dFechaPrevistaEntrega.ToShortDateString2();
								}
								else
								{
									if (drRecogidaEntrega["FechaEntregaPrevista"] != DBNull.Value)
									{
										dFechaPrevistaEntrega = drRecogidaEntrega.Field<DateTime>("FechaEntregaPrevista");
										etFechaPrevistaEntrega.Text = dFechaPrevistaEntrega.ToShortDateString2();
									}
								}
							}
						}
					}
				}
				// The picker is bound only for recogidas with a code under 3; removing before
				// adding keeps exactly one subscription across repeated builds.
				if (tipoTrabajo == 1 && iCodEstado < 3 && etFechaPrevistaEntrega != null)
				{
					etFechaPrevistaEntrega.Click -= clickFechaPrevistaEntrega;
					etFechaPrevistaEntrega.Click += clickFechaPrevistaEntrega;
					btnFPE.Click -= clickFechaPrevistaEntrega;
					btnFPE.Click += clickFechaPrevistaEntrega;
				}
				// Both lists are reloaded on each build; states come back in "Orden ASC" order.
				oListTecnico = await oTecnicoNE.GetAllAsync("", "", 0);
				oListEstado = await oEstadoRecogidaEntregaNE.GetAllAsync("", "Orden ASC", 0);
				Spinner spTecnico = (Spinner)oView.FindViewById(Resource.Id.spTecnico);
				if (spTecnico != null)
				{
					CargarComboLista<Tecnico>("Tecnico", spTecnico, oListTecnico, "NombreApellido");
					// Disabled, so the technician is set only by code, never by the user.
					spTecnico.Enabled = false;
				}
				Spinner spEstado = (Spinner)oView.FindViewById(Resource.Id.spEstado);
				if (spEstado != null)
				{
					CargarComboLista<EstadoCorrectivo>("Estado", spEstado, oListEstado, "Descripcion");
				}
				if (oListTecnico.Count > 0)
				{
					// Defaults are the logged technician in DataProvider.IdObjTecnico and the
					// first state in order; non-null, non-zero record values replace them further
					// down. oTecnico is fetched only for a non-zero id.
					SeleccionarItemCombo<Tecnico>(spTecnico, DataProvider.IdObjTecnico.ToString(),
					oListTecnico, "IdObjeto");

					if (DataProvider.IdObjTecnico != 0)
					{
						oTecnico = await oTecnicoNE.GetByIDAsync(DataProvider.IdObjTecnico.ToString());
					}
				}
				if (oListEstado.Count > 0)
				{
					SeleccionarItemCombo<EstadoCorrectivo>(spEstado, oListEstado[0].IdObjeto.ToString(),
					oListEstado, "IdObjeto");
				}
				if (drRecogidaEntrega != null)
				{
					// Registers the record's Codigo with ControlActividad for this activity.
					ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)drRecogidaEntrega["Codigo"]);
					// The stored FechaCierre is shown when it is neither null nor
					// DateTime.MinValue; otherwise the current time is shown.
					if (drRecogidaEntrega["FechaCierre"] != null && drRecogidaEntrega["FechaCierre"] != DBNull.Value)
					{
						if (((DateTime)drRecogidaEntrega["FechaCierre"]) != DateTime.MinValue)
							txtFechaCierre.Text = (drRecogidaEntrega.Field<DateTime>("FechaCierre")).ToFullDateString();
						else
							txtFechaCierre.Text = DateTime.Now.ToFullDateString();
					}
					else
						txtFechaCierre.Text = DateTime.Now.ToFullDateString();
					sbyte iblOcultarBotonCierre = 0;
					// Read again, now for entregas too, from the state column that matches the
					// type.
					iCodEstado = 0;
					if (tipoTrabajo == 1)  //Recogida
						iCodEstado = drRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
					else //Entrega
						iCodEstado = drRecogidaEntrega.Field<int>("IdObjEstadoEntrega");

					// Codes 3 and 4 lock the sheet; an entrega in state 2, for example, stays
					// editable unless bBloqueado is set. iblOcultarBotonCierre is only copied into
					// iblBloqueado.
					if (iCodEstado == 3 || iCodEstado == 4)
					{ //En Curso o Finalizado
						iblOcultarBotonCierre = 1;
					}

					if (iblOcultarBotonCierre == 1)
					{
						iblBloqueado = true;
					}
					else
					{
						iblBloqueado = false;
					}

					// The record's technician replaces the default only when the column is
					// non-null and non-zero; oTecnico then refers to that technician.
					if (!Convert.IsDBNull(drRecogidaEntrega["IdObjTecnico"]) && drRecogidaEntrega.Field<int>("IdObjTecnico") != 0)
					{
						SeleccionarItemCombo<Tecnico>(spTecnico, drRecogidaEntrega.Field<int>("IdObjTecnico").ToString(),
							oListTecnico, "IdObjeto");
						oTecnico = await oTecnicoNE.GetByIDAsync(drRecogidaEntrega.Field<int>("IdObjTecnico").ToString());
					}
					// Recogidas read IdObjEstadoRecogida and entregas IdObjEstadoEntrega;
					// oEstadoRecogidaEntrega is set only when the value is non-zero.
					if (tipoTrabajo == 1)
					{
						if (!Convert.IsDBNull(drRecogidaEntrega["IdObjEstadoRecogida"]) && drRecogidaEntrega.Field<int>("IdObjEstadoRecogida") != 0)
						{
							SeleccionarItemCombo<EstadoCorrectivo>(spEstado, drRecogidaEntrega.Field<int>("IdObjEstadoRecogida").ToString(),
								oListEstado, "IdObjeto");
							oEstadoRecogidaEntrega = await oEstadoRecogidaEntregaNE.GetByIDAsync(drRecogidaEntrega.Field<int>("IdObjEstadoRecogida").ToString());
						}
					}
					else
					{
						if (!Convert.IsDBNull(drRecogidaEntrega["IdObjEstadoEntrega"]) && drRecogidaEntrega.Field<int>("IdObjEstadoEntrega") != 0)
						{
							SeleccionarItemCombo<EstadoCorrectivo>(spEstado, drRecogidaEntrega.Field<int>("IdObjEstadoEntrega").ToString(),
								oListEstado, "IdObjeto");
							oEstadoRecogidaEntrega = await oEstadoRecogidaEntregaNE.GetByIDAsync(drRecogidaEntrega.Field<int>("IdObjEstadoEntrega").ToString());
						}
					}
					TextView txtFicha = (TextView)oView.FindViewById(Resource.Id.txtFicha);
					if (txtFicha != null)
					{
						txtFicha.Text = drRecogidaEntrega.Field<string>("Codigo");
					}
					LinearLayout lyFirmaTecnico = (LinearLayout)oView.FindViewById(Resource.Id.lyFirmaTecnico);
					LinearLayout lyFirmaCliente = (LinearLayout)oView.FindViewById(Resource.Id.lyFirmaCliente);

					// A layout with exactly one child has no pad yet, so a new pad is built, given
					// any held oPointsTecnico strokes and appended as child 1. Otherwise child 1
					// is cast back to the pad from an earlier build.
					if (lyFirmaTecnico.ChildCount == 1)
					{
						mSignature = new SignaturePadView(oActivity);
						mSignature.SetBackgroundColor(Color.White);
						mSignature.Caption.Text = "Firma de Técnico";
						mSignature.Caption.SetTypeface(Typeface.SansSerif, 0);
						mSignature.Caption.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
						mSignature.SignaturePrompt.Gravity = GravityFlags.Center;
						mSignature.DrawingCacheEnabled = true;
						mSignature.DrawingCacheBackgroundColor = Color.White;
						mSignature.SignaturePrompt.SetTypeface(Typeface.SansSerif, 0);
						mSignature.SignaturePrompt.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
						mSignature.BackgroundColor = Color.Rgb(255, 255, 255);
						mSignature.StrokeColor = Color.Black;
						mSignature.StrokeWidth = 3f;
						mSignature.Caption.SetTextColor(Color.LightGray);
						mSignature.SaveEnabled = true;
						// The background image is drawn at alpha 16 out of 255, so it stays faint
						// behind the strokes.
						mSignature.BackgroundImageView.SetAlpha(16);
						mSignature.BackgroundImageView.SetAdjustViewBounds(true);
						mSignature.BackgroundImageView.SetBackgroundColor(Color.White);

						if (oPointsTecnico != null)
							mSignature.LoadPoints(oPointsTecnico);
						lyFirmaTecnico.AddView(mSignature);
					}
					else
					{
						mSignature = (SignaturePadView)lyFirmaTecnico.GetChildAt(1);
					}

					// Touch handlers go only on editable sheets; removing first prevents a second
					// subscription when the pad is reused.
					if (!iblBloqueado && !bBloqueado)
					{
						mSignature.Touch -= MSignature_Touch;
						mSignature.Touch += MSignature_Touch;
					}

					// Same build-or-reuse rule as the technician pad, with the held oPointsCliente
					// strokes.
					if (lyFirmaCliente.ChildCount == 1)
					{
						mSignatureCliente = new SignaturePadView(oActivity);
						mSignatureCliente.SetBackgroundColor(Color.White);
						mSignatureCliente.Caption.Text = "Firma de Cliente";
						mSignatureCliente.Caption.SetTypeface(Typeface.SansSerif, 0);
						mSignatureCliente.Caption.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
						mSignatureCliente.SignaturePrompt.Gravity = GravityFlags.Center;
						mSignatureCliente.DrawingCacheEnabled = true;
						mSignatureCliente.DrawingCacheBackgroundColor = Color.White;
						mSignatureCliente.SaveEnabled = true;
						mSignatureCliente.SignaturePrompt.SetTypeface(Typeface.SansSerif, 0);
						mSignatureCliente.SignaturePrompt.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
						mSignatureCliente.BackgroundColor = Color.Rgb(255, 255, 255);
						mSignatureCliente.StrokeColor = Color.Black;
						mSignatureCliente.StrokeWidth = 3f;
						mSignatureCliente.Caption.SetTextColor(Color.LightGray);
						mSignatureCliente.BackgroundImageView.SetAlpha(16);
						mSignatureCliente.BackgroundImageView.SetAdjustViewBounds(true);
						mSignatureCliente.BackgroundImageView.SetBackgroundColor(Color.White);

						if (oPointsCliente != null)
							mSignatureCliente.LoadPoints(oPointsCliente);
						lyFirmaCliente.AddView(mSignatureCliente);
					}
					else
					{
						mSignatureCliente = (SignaturePadView)lyFirmaCliente.GetChildAt(1);
					}

					if (!iblBloqueado && !bBloqueado)
					{
						mSignatureCliente.Touch -= MSignatureCliente_Touch;
						mSignatureCliente.Touch += MSignatureCliente_Touch;
					}

					btnGuardarCierre = (FlatButton)oView.FindViewById(Resource.Id.btnGuardarCierre);
					btnGuardarCierre.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

					imgGuardarObservaciones = (Button)oView.FindViewById(Resource.Id.imgGuardarObservaciones);
					// This click handler is added with += on every build.
					imgGuardarObservaciones.Click += ImgGuardarObservaciones_Click;

					ImageView imgFirmaTecnico = (ImageView)oView.FindViewById(Resource.Id.imgFirmaTecnico);
					ImageView imgFirmaCliente = (ImageView)oView.FindViewById(Resource.Id.imgFirmaCliente);
					// By default the stored images are hidden and the pads are shown; the locked
					// branch swaps them back when the record holds signature bytes.
					imgFirmaTecnico.Visibility = ViewStates.Gone;
					imgFirmaCliente.Visibility = ViewStates.Gone;

					mSignature.Visibility = ViewStates.Visible;
					mSignatureCliente.Visibility = ViewStates.Visible;
					// A preview over a pad is emptied when no signature bytes are held, as after a reopen.
					if (firma_tecnico == null)
						((ImageView)oView.FindViewById(Resource.Id.ImgVistasFirma)).SetImageBitmap(null);
					if (firma_cliente == null)
						((ImageView)oView.FindViewById(Resource.Id.ImgVistasFirmaCliente)).SetImageBitmap(null);

					// A locked sheet disables every input and the observation button. The save
					// button is made Invisible, so it still takes up its space in the layout.
					if (iblBloqueado || bBloqueado)
					{
						mSignature.EnabledPad = false;
						mSignatureCliente.EnabledPad = false;
						dtDniCliente.Enabled = false;
						dtNombreApellido.Enabled = false;
						etObservTecnico.Enabled = false;
						etObservCliente.Enabled = false;
						btnGuardarCierre.Visibility = ViewStates.Invisible;
						imgGuardarObservaciones.Enabled = false;

						// When the Firma column holds bytes, they are decoded to a bitmap and
						// shown in place of the pad, which is hidden and loaded with a single
						// point at (0,0).
						var ms = drRecogidaEntrega["Firma"];
						if (!Convert.IsDBNull(ms) && ms != null)
						{
							var imageBytes = (byte[])ms;
							if (imageBytes != null)
							{
								Bitmap firma = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
								imgFirmaTecnico.SetImageBitmap(firma);
								imgFirmaTecnico.Visibility = ViewStates.Visible;
								mSignature.Visibility = ViewStates.Gone;
								List<PointF> lpoints = new List<PointF>();
								lpoints.Add(new PointF(0, 0));
								mSignature.LoadPoints(lpoints.ToArray());
							}
						}
						// Same handling for the FirmaCliente column and the client pad.
						var ms2 = drRecogidaEntrega["FirmaCliente"];
						if (!Convert.IsDBNull(ms2) && ms2 != null)
						{
							var imageBytes2 = (byte[])ms2;
							if (imageBytes2 != null)
							{
								Bitmap firma2 = BitmapFactory.DecodeByteArray(imageBytes2, 0, imageBytes2.Length);
								imgFirmaCliente.SetImageBitmap(firma2);
								imgFirmaCliente.Visibility = ViewStates.Visible;
								mSignatureCliente.Visibility = ViewStates.Gone;
								List<PointF> lpoints2 = new List<PointF>();
								lpoints2.Add(new PointF(0, 0));
								mSignatureCliente.LoadPoints(lpoints2.ToArray());
							}
						}
						// Locked sheets always show all four values from the record; Field<string>
						// gives null for a null column.
						etObservTecnico.Text = drRecogidaEntrega.Field<string>("observaciontecnico");
						etObservCliente.Text = drRecogidaEntrega.Field<string>("observacioncliente");
						dtDniCliente.Text = drRecogidaEntrega.Field<string>("dnicliente");
						dtNombreApellido.Text = drRecogidaEntrega.Field<string>("nombreapellidoscliente");
					}
					else
					{
						// Editable sheet with no previous view: fields are cleared first, and each pad
						// unless its signature's points are held (its touch opens no dialog then),
						// then notes are filled from the record only when the column is not null.
						// DNI and name are never loaded from the record here.
						if (oldView == null)
						{
							etObservTecnico.Text = "";
							etObservCliente.Text = "";
							dtDniCliente.Text = "";
							dtNombreApellido.Text = "";
							if (oPointsTecnico == null)
								mSignature.Clear();
							if (oPointsCliente == null)
								mSignatureCliente.Clear();
						}

						// Pads are enabled even when oldView is given, so strokes kept in a reused
						// pad stay editable.
						mSignature.EnabledPad = true;
						mSignatureCliente.EnabledPad = true;

						if (oldView == null && drRecogidaEntrega["observacioncliente"] != DBNull.Value)
							etObservCliente.Text = (string)drRecogidaEntrega["observacioncliente"];
						if (oldView == null && drRecogidaEntrega["observaciontecnico"] != DBNull.Value)
							etObservTecnico.Text = (string)drRecogidaEntrega["observaciontecnico"];

						// All text inputs are enabled here, matching the pads above.
						dtDniCliente.Enabled = true;
						dtNombreApellido.Enabled = true;
						etObservTecnico.Enabled = true;
						etObservCliente.Enabled = true;

						// The save button is shown again here, undoing the Invisible state from a
						// locked build.
						btnGuardarCierre.Visibility = ViewStates.Visible;

						// The clear buttons are kept in fields so they can be reached after this
						// method returns.
						btn_limpiar_firma = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma);
						btn_limpiar_firma.Enabled = true;
						btn_limpiar_firma_cliente = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma_cliente);
						btn_limpiar_firma_cliente.Enabled = true;

						// Any failure while refreshing the pads' drawable state is ignored.
						try
						{
							mSignatureCliente.RefreshDrawableState();
							mSignature.RefreshDrawableState();
						}
						catch (Exception)
						{
						}
					}
					// Looked up again so both locked and editable sheets get the theme; on locked
					// sheets the button is disabled.
					FlatButton btn_limpiar_firma2 = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma);
					if (btn_limpiar_firma2 != null)
					{
						btn_limpiar_firma2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
						if (iblBloqueado || bBloqueado)
						{
							btn_limpiar_firma2.Enabled = false;
						}
						// Clearing also re-enables the pad, hides any stored signature image and
						// shows the empty pad in its place.
						btn_limpiar_firma2.Click += delegate
						{
							mSignature.Clear();
							mSignature.EnabledPad = true;
							imgFirmaTecnico.Visibility = ViewStates.Gone;
							mSignature.Visibility = ViewStates.Visible;
						};
					}
					// Same treatment for the client pad's clear button.
					FlatButton btn_limpiar_firma_cliente2 = (FlatButton)oView.FindViewById(Resource.Id.btn_limpiar_firma_cliente);
					if (btn_limpiar_firma_cliente2 != null)
					{
						btn_limpiar_firma_cliente2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
						if (iblBloqueado || bBloqueado)
						{
							btn_limpiar_firma_cliente2.Enabled = false;
						}
						btn_limpiar_firma_cliente2.Click += delegate
						{
							mSignatureCliente.Clear();
							mSignatureCliente.EnabledPad = true;
							imgFirmaCliente.Visibility = ViewStates.Gone;
							mSignatureCliente.Visibility = ViewStates.Visible;
						};
					}

					// A click rebuilds the equipment summary as a single item_detalle row and
					// toggles whether it is shown.
					LinearLayout output_equipamientos = (LinearLayout)oView.FindViewById(Resource.Id.output_equipamientos);
					output_equipamientos.Click += async (a, b) =>
					{
						try
						{
							Random r = new Random();
							LayoutInflater layoutInflater_ = oActivity.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
							ScrollView ScrollView01 = (ScrollView)oView.FindViewById(Resource.Id.ScrollView01);

							LinearLayout ly_items_resumen = (LinearLayout)oView.FindViewById(Resource.Id.lyStockResumen);
							// The old row is removed first, so the summary always holds exactly
							// one row.
							ly_items_resumen.RemoveAllViews();

							// Read before the toggle below, so each click flips lyStockResumen and
							// ScrollView01 between Visible and Gone.
							int visibilidad = (int)ly_items_resumen.Visibility;

							LinearLayout item_detalle = (LinearLayout)layoutInflater_.Inflate(Resource.Layout.item_detalle, null);
							// Random.Next excludes its upper bound, so the id falls in 100..998.
							item_detalle.Id = r.Next(100, 999);
							TextView txtTitulo1 = (TextView)item_detalle.FindViewById(Resource.Id.txtTitulo1);
							TextView txtTitulo2 = item_detalle.FindViewById(Resource.Id.txtTitulo2) as TextView;

							txtTitulo1.Text = "Sistema";
							txtTitulo2.Text = "Equipos";

							TextView txtTexto1 = item_detalle.FindViewById(Resource.Id.txtTexto1) as TextView;
							TextView txtTexto2 = item_detalle.FindViewById(Resource.Id.txtTexto2) as TextView;

							int cant_recogidos = 0;
							int cant_entregados = 0;
							// Only items whose completion call returns 1 are counted. On a
							// recogida, fixed items count as Recogidos and propios as Entregados;
							// for an entrega the two are swapped.
							if (tipoTrabajo == 1)
							{
								// A recogida with three fixed items, two of them completed, and
								// one completed propio gives "Total:3 Recogidos:2 Entregados:1".
								List<DataRow> listEquipamientosFijos = oRecogidaNE.GetEquipamientos(IDPrincipal);
								if (listEquipamientosFijos.Count > 0)
								{
									foreach (DataRow dr in listEquipamientosFijos)
									{
										if (await oRecogidaNE.GetCompletadoAsync(IDPrincipal, (int)dr["IdObjeto"]) == 1)
										{
											cant_recogidos++;
										}
									}
								}
								List<DataRow> listEquipamientosPropios = oRecogidaNE.GetEquipamientosPropios(IDPrincipal);
								if (listEquipamientosPropios.Count > 0)
								{
									foreach (DataRow dr in listEquipamientosPropios)
									{
										if (await oRecogidaNE.GetCompletadoPropioAsync(IDPrincipal, (int)dr["IdObjeto"]) == 1)
										{
											cant_entregados++;
										}
									}
								}
							}
							else
							{
								List<DataRow> listEquipamientosFijos = oEntregaNE.GetEquipamientos(IDPrincipal);
								if (listEquipamientosFijos.Count > 0)
								{
									foreach (DataRow dr in listEquipamientosFijos)
									{
										if (await oEntregaNE.GetCompletadoAsync(IDPrincipal, (int)dr["IdObjeto"]) == 1)
										{
											cant_entregados++;
										}
									}
								}
								List<DataRow> listEquipamientosPropios = oEntregaNE.GetEquipamientosPropios(IDPrincipal);
								if (listEquipamientosPropios.Count > 0)
								{
									foreach (DataRow dr in listEquipamientosPropios)
									{
										if (await oEntregaNE.GetCompletadoPropioAsync(IDPrincipal, (int)dr["IdObjeto"]) == 1)
										{
											cant_recogidos++;
										}
									}
								}
							}

							// The row's first text is the description of oTipoEquipamiento.
							txtTexto1.Text = oTipoEquipamiento.Descripcion;
							txtTexto2.Text = "Total:" + (cant_recogidos + cant_entregados).ToString()
								+ " Recogidos:" + cant_recogidos.ToString()
								+ " Entregados:" + cant_entregados.ToString();

							ly_items_resumen.AddView(item_detalle);

							// A summary that was Gone before this click is shown; any other state
							// hides it.
							if (visibilidad == (int)ViewStates.Gone)
							{
								ly_items_resumen.Visibility = ViewStates.Visible;
								ScrollView01.Visibility = ViewStates.Visible;
							}
							else
							{
								ly_items_resumen.Visibility = ViewStates.Gone;
								ScrollView01.Visibility = ViewStates.Gone;
							}
						}
						catch (Exception ex)
						{
							Datos.Log.RegisterException(ex);
							Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
						}
					};

					// Runs the handler once during the build so the summary is filled; if it
					// starts Gone, this first run shows it.
					if (output_equipamientos != null)
					{
						output_equipamientos.PerformClick();
					}
					if (btnGuardarCierre != null)
					{
						// Removing before adding keeps a single save handler across repeated
						// builds.
						btnGuardarCierre.Click -= BtnGuardarCierre_Click;
						btnGuardarCierre.Click += BtnGuardarCierre_Click;
					}
				}
			}
			catch (Exception ex)
			{
				// The message and the failing method's name go to Consola, and the sheet is left
				// as far as it got.
				Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString());
			}
		}

        /// <summary>The closing page of the pickup or delivery (ViewFichaRecogidaEntrega).</summary>
        public void CargarFichaCierreRecogidaEntrega(View OldView)
        {
            // Not awaited, since the builder is async void: this returns as soon as the builder
            // reaches its first await, while the lists are still loading.
            ViewFichaRecogidaEntrega(OldView);
        }
	}
}
