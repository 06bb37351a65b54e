using System;
using System.Collections.Generic;
#if __ANDROID_97__
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using SupportFragment = AndroidX.Fragment.App.Fragment;
using Google.Android.Material.FloatingActionButton;
#endif
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Entidades;
using Java.Lang;
using Negocio;
using Object = Java.Lang.Object;
using Android.Text;
using Java.Util;
using Android.Content.PM;
using FlatUI;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text.Method;
using Data;
using Exception = System.Exception;

namespace aaaaaaaaaaaaaa
{
    partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter
    {
        public void AgregarQuitarCorrecciones(int idResultadoRevision, AtributoRevision pAtributoRevision)
        {
            try
            {


                ResultadoRevision oResultadoRevision = oResultadoRevisionNE.GetByID2(idResultadoRevision);
                if ((byte)oResultadoRevision.GetValor("resuelto") == 0)
                {
                    if (DataProvider.ExistenCambiosRevision())
                    {
                        DataService.PermitirGuardar = true;
                        string sResultado = "";
                        DataService.SaveDataSourceChangesRevision(ref sResultado);
                        DataService.PermitirGuardar = false;
                    }

                    Intent oIntent = new Intent();
                    List<string> oIColum = new List<string>();
                    List<string> oIAlias = new List<string>();
                    oIntent = new Intent(_activity.BaseContext, typeof(ListadoResultadoRevisionCorreccion));

                    oIColum.Add("Codigo");
                    oIColum.Add("Descripcion");
                    if (oConfig.tieneTaller == 1)
                    {
                        oIColum.Add("RequiereTaller");
                        oIColum.Add("RequiereEquipoSustitucion");
                    }
                    oIAlias.Add("Código");
                    oIAlias.Add("Descripción");
                    if (oConfig.tieneTaller == 1)
                    {
                        oIAlias.Add("Taller");
                        oIAlias.Add("Equipo Sustitución");
                    }
                    oIntent.PutStringArrayListExtra("Columnas", oIColum);
                    oIntent.PutStringArrayListExtra("ColumnasAlias", oIAlias);
                    oIntent.PutExtra("IdTipoListado", 6);
                    oIntent.PutExtra("IdRevision", oRevisionPlan.IdObjeto);
                    oIntent.PutExtra("IdRevisionEquipo", idRevision);
                    oIntent.PutExtra("IdZonaDetalle", _IdZonaDetalle.ToString());
                    oIntent.PutExtra("IdEquipo", idEquipo);
                    oIntent.PutExtra("IdResultadoRevision", idResultadoRevision);
                    oIntent.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientoPadre.IdObjeto);
                    oIntent.PutExtra("IdObjTipoEquipamientoHijo", oTipoEquipamiento.IdObjeto);
                    oIntent.PutExtra("Filtro", "idObjResultadoRevision =" + idResultadoRevision.ToString());
                    oIntent.PutExtra("Orden", "IdObjeto Desc");
                    oIntent.PutExtra("Titulo", "Correcciones [" + pAtributoRevision.Descripcion + " - " + pAtributoRevision.Descripcion + "]");
                    oIntent.PutExtra("SeleccionMultiple", 1);
                    oIntent.AddFlags(ActivityFlags.BroughtToFront);
                    _activity.StartActivityForResult(oIntent, 3000);
                }
                else
                    Consola.MostrarMensaje("No se pueden Añadir / Quitar Correcciones porque la Anomalía está marcada como Resuelta");

            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "Telrator");
            }
        }


        private void AbrirDialogFecha(Dialog pDialog, TextView pTextViewOrigen)
        {
            try
            {
                pDialog.SetContentView(Resource.Layout.TelratorDialogFecha);

                TextView tvItemSelFecha = pTextViewOrigen;
                var edValorFecha = (DatePicker)pDialog.FindViewById(Resource.Id.pdiacfeha_editvalorfecha);
                if (tvItemSelFecha.Text.Trim() != "")
                {
                    if (tvItemSelFecha.Text == "01/01/1900")
                    {
                        edValorFecha.DateTime = DateTime.Today;
                    }
                    else
                    { 
                        edValorFecha.DateTime = StringExtensions.ToDateTime(tvItemSelFecha.Text);
                    }
                }
                else
                    edValorFecha.DateTime = DateTime.Today;

                var btnCancelar = (Button)pDialog.FindViewById(Resource.Id.pdiacedit_btncancelar);
                if (btnCancelar != null)
                {
                    btnCancelar.Click += (a, b) =>
                    {
                        click = false;
                        pDialog.Dismiss();
                    };
                }
                var btnAceptar = (Button)pDialog.FindViewById(Resource.Id.pdiacedit_btnok);
                if (btnAceptar != null)
                {
                    btnAceptar.Click += (a, b) =>
                    {
                        try
                        {
                            click = false;
                            UpdateCampoEdicion(edValorFecha.DateTime);
                            pDialog.Dismiss();
                        }
                        catch (Exception)
                        {
                        }
                    };
                }

                var btnFormaLimpiarcion = (Button)pDialog.FindViewById(Resource.Id.pdiacfeha_btnlimpiar);
                if (btnFormaLimpiarcion != null)
                {
                    btnFormaLimpiarcion.Click += (a, b) =>
                    {
                        try
                        {
                            click = false;
                            tvItemSelFecha.Text = "";
                            UpdateCampoEdicion(null);
                            pDialog.Dismiss();
                        }
                        catch (Exception)
                        {
                        }
                    };
                }

                pDialog.Show();
            }
            catch (Exception)
            {
            }
        }


        internal void editarValorEquipamiento(TextView txtAtributoNoRevisable, ConfTipoEq oAtributoNoRevisable, ImageView pImagenLapiz = null)
        {
            Dialog dialog;
            ConfTipoEq oConfTipoEqSeleccionado;
            bool bEsBoolean;
            Spinner spComboValoresBooleanos;

            try
            {
                if (bEditable)
                {

                    oAtributoRevisionEditado = null;
                    intIdAtributoRevisionSeleccionado = 0;
                    txtAtributoNoRevisableEditado = txtAtributoNoRevisable;
                    txtAtributoNoRevisableEditado.Tag = pImagenLapiz;
                    oCampoEditado = oAtributoNoRevisable;
                    oConfTipoEqSeleccionado = oAtributoNoRevisable;

                    var oLista = oConfValoresNE.GetAll("IdObjConfTipoEq = " + oConfTipoEqSeleccionado.IdObjeto);
                    dialog = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    if (oConfTipoEqSeleccionado.Alias != "")
                        dialog.SetTitle(oConfTipoEqSeleccionado.Alias);
                    else
                        dialog.SetTitle(oConfTipoEqSeleccionado.NombreAtributo);

                    TextView txtTitulo = null;
                    dialog.SetCancelable(true);
                    bEsBoolean = false;
                    spComboValoresBooleanos = null;

                    if (oLista.Count == 0 || oConfTipoEqSeleccionado.IdObjTipoDato != 3)
                    {
                        switch (oConfTipoEqSeleccionado.IdObjTipoDato)
                        {
                            case 1:
                                dialog.SetContentView(Resource.Layout.TelratorDialogEditNumeros);
                                txtTitulo = dialog.FindViewById<TextView>(Resource.Id.pdiacedittext_txtcabecera);
                                txtTitulo.Visibility = ViewStates.Visible;
                                if (oConfTipoEqSeleccionado.Alias != "")
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.Alias, TextView.BufferType.Normal);
                                else
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.NombreAtributo, TextView.BufferType.Normal);

                                EditText edHora = (EditText)dialog.FindViewById(Resource.Id.pdicedit_edtxtvalor);
                                edHora.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned;
                                edHora.Text = txtAtributoNoRevisable.Text;
                                edHora.SetFilters(new Android.Text.IInputFilter[] { new InputFilterMinMax(int.MinValue.ToString(), int.MaxValue.ToString()) });
                                break;
                            case 2:
                                dialog.SetContentView(Resource.Layout.TelratorDialogEditText);
                                txtTitulo = dialog.FindViewById<TextView>(Resource.Id.pdiacedittext_txtcabecera);
                                txtTitulo.Visibility = ViewStates.Visible;
                                if (oConfTipoEqSeleccionado.Alias != "")
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.Alias, TextView.BufferType.Normal);
                                else
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.NombreAtributo, TextView.BufferType.Normal);

                                EditText edTexto = (EditText)dialog.FindViewById(Resource.Id.pdicedit_edtxtvalor);
                                edTexto.Text = txtAtributoNoRevisable.Text;
                                break;
                            case 3:
                                dialog.SetContentView(Resource.Layout.TelratorDialogEditNumeros);
                                txtTitulo = dialog.FindViewById<TextView>(Resource.Id.pdiacedittext_txtcabecera);
                                txtTitulo.Visibility = ViewStates.Visible;
                                if (oConfTipoEqSeleccionado.Alias != "")
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.Alias, TextView.BufferType.Normal);
                                else
                                    txtTitulo.SetText(oConfTipoEqSeleccionado.NombreAtributo, TextView.BufferType.Normal);

                                edTexto = (EditText)dialog.FindViewById(Resource.Id.pdicedit_edtxtvalor);
                                edTexto.InputType = Android.Text.InputTypes.ClassText;
                                edTexto.Text = txtAtributoNoRevisable.Text;
                                if (oConfTipoEqSeleccionado.Longitud > 0)
                                    edTexto.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(oConfTipoEqSeleccionado.Longitud), new TextInputFilter() });
                                else
                                    edTexto.SetFilters(new Android.Text.IInputFilter[] { new TextInputFilter() });
                                break;
                            case 4:
                                dialog.SetContentView(Resource.Layout.TelratorDialogCombos);
                                spComboValoresBooleanos = (Spinner)dialog.FindViewById(Resource.Id.pdiacc_lsComboValores);
                                FlatButton btnFormaRadioboolean = (FlatButton)dialog.FindViewById(Resource.Id.pdiacc_btnformaradio);
                                if (btnFormaRadioboolean != null)
                                {
                                    btnFormaRadioboolean.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                                    btnFormaRadioboolean.Visibility = ViewStates.Gone;
                                }

                                ArrayAdapter oAdapterboolean = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleSpinnerItem);
                                oAdapterboolean.Insert("NO", 0);
                                oAdapterboolean.Insert("SI", 1);
                                oAdapterboolean.SetDropDownViewResource(Resource.Layout.TelratorDialogCombosItem);
                                spComboValoresBooleanos.Adapter = oAdapterboolean;
                                spComboValoresBooleanos.SetSelection(0);
                                bEsBoolean = true;

                                break;
                            case 5:
                                dialog.SetContentView(Resource.Layout.TelratorDialogFecha);

                                TextView tvItemSelFecha = txtAtributoNoRevisable;
                                var edValorFecha = (DatePicker)dialog.FindViewById(Resource.Id.pdiacfeha_editvalorfecha);
                                if (tvItemSelFecha.Text != "")
                                {
                                    fechaseleccionada = StringExtensions.ToDateTime(tvItemSelFecha.Text);
                                    edValorFecha.DateTime = StringExtensions.ToDateTime(tvItemSelFecha.Text);
                                }

                                else
                                    edValorFecha.DateTime = DateTime.Today;

                                var btnCancelar = (Button)dialog.FindViewById(Resource.Id.pdiacedit_btncancelar);
                                if (btnCancelar != null)
                                {
                                    btnCancelar.Click += (a, b) =>
                                    {
                                        click = false;
                                        dialog.Dismiss();
                                    };
                                }
                                var btnAceptar = (Button)dialog.FindViewById(Resource.Id.pdiacedit_btnok);
                                if (btnAceptar != null)
                                {
                                    btnAceptar.Click += (a, b) =>
                                    {
                                        try
                                        {
                                            click = false;

                                            UpdateCampoEdicion(edValorFecha.DateTime);
                                            dialog.Dismiss();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    };
                                }

                                var btnFormaLimpiarcion = (Button)dialog.FindViewById(Resource.Id.pdiacfeha_btnlimpiar);
                                if (btnFormaLimpiarcion != null)
                                {
                                    btnFormaLimpiarcion.Click += (a, b) =>
                                    {
                                        try
                                        {
                                            click = false;
                                            tvItemSelFecha.Text = "";
                                            UpdateCampoEdicion(null);
                                            dialog.Dismiss();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    };
                                }

                                dialog.Show();

                                break;
                            default:
                                dialog.SetContentView(Resource.Layout.TelratorDialogEditNumeros);
                                break;
                        }

                        var btnAceptaredit = (Button)dialog.FindViewById(Resource.Id.pdiacedit_btnok);
                        if (btnAceptaredit != null)
                        {
                            btnAceptaredit.Click += (a, b) =>
                            {
                                try
                                {
                                    click = false;
                                    if (oConfTipoEqSeleccionado.IdObjTipoDato != 5)
                                    {
                                        var edValorTexto = (EditText)dialog.FindViewById(Resource.Id.pdicedit_edtxtvalor);
                                        var txtItemSelTexto = txtAtributoNoRevisable;
                                        if (!bEsBoolean)
                                        {
                                            txtItemSelTexto.Text = edValorTexto.Text;
                                        }
                                        else
                                        {
                                            txtItemSelTexto.Text = spComboValoresBooleanos.SelectedItem.ToString();
                                        }
                                        GuardarAtributoNoRevisable(txtItemSelTexto.Text, oAtributoNoRevisable);
                                        dialog.Dismiss();
                                    }
                                }
                                catch (Exception)
                                {
                                    Consola.MostrarMensaje("El valor introducido no tiene el formato correcto", "", 0, true);
                                }
                            };

                        }
                    }
                    else
                    {
                        dialog.SetContentView(Resource.Layout.TelratorDialogCombos);
                        Spinner spComboValores = (Spinner)dialog.FindViewById(Resource.Id.pdiacc_lsComboValores);
                        ArrayAdapter oAdapterValores = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleSpinnerItem);
                        TextView tvItemSel = txtAtributoNoRevisable;
                        string sValorActual = tvItemSel.Text;
                        int iPosicionSeleccionada = 0;
                        int iPosicion = 0;
                        foreach (ConfValor oConfValorLista in oLista)
                        {
                            oAdapterValores.Insert(oConfValorLista.Valor.ToString(), iPosicion);
                            if (sValorActual == oConfValorLista.Valor.ToString())
                                iPosicionSeleccionada = iPosicion;
                            iPosicion++;
                        }
                        oAdapterValores.SetDropDownViewResource(Resource.Layout.TelratorDialogCombosItem);
                        spComboValores.Adapter = oAdapterValores;
                        spComboValores.SetSelection(iPosicionSeleccionada);

                        var btnAceptarValor = (Button)dialog.FindViewById(Resource.Id.pdiacedit_btnok);
                        btnAceptarValor.Click += (a, b) =>
                        {
                            try
                            {
                                if (oConfTipoEqSeleccionado.Longitud <= 0 || spComboValores.SelectedItem.ToString().Length <= oConfTipoEqSeleccionado.Longitud)
                                {
                                    tvItemSel.Text = spComboValores.SelectedItem.ToString();
                                }
                                else
                                {
                                    try
                                    {
                                        tvItemSel.Text = spComboValores.SelectedItem.ToString().Substring(0, oConfTipoEqSeleccionado.Longitud);
                                        Consola.MostrarMensaje("La longitud maxima de caracteres permitida para esta caracteristica es de (" + oConfTipoEqSeleccionado.Longitud.ToString() + "). Verifique que se ha configurado en el servidor la longitud necesaria para soportar los valores seleccionados");
                                    }
                                    catch (Exception)
                                    {
                                        tvItemSel.Text = spComboValores.SelectedItem.ToString();
                                    }
                                }
                                GuardarAtributoNoRevisable(tvItemSel.Text, oAtributoNoRevisable);
                                dialog.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                            }
                        };
                    }


                    var btnFormaCancelaredit = (Button)dialog.FindViewById(Resource.Id.pdiacedit_btncancelar);
                    if (btnFormaCancelaredit != null)
                    {
                        btnFormaCancelaredit.Click += (a, b) =>
                        {
                            dialog.Dismiss();
                        };
                    }

                    var btnFormaRadioboolean2 = (FlatButton)dialog.FindViewById(Resource.Id.pdiacc_btnformaradio);
                    if (btnFormaRadioboolean2 != null)
                    {
                        btnFormaRadioboolean2.Click += (a, b) =>
                        {
                            Dialog dialog2;

                            dialog2 = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialog2.SetTitle("Introduzca nuevo valor");



                            dialog2.SetCancelable(true);
                            dialog2.SetContentView(Resource.Layout.TelratorDialogEditNumeros);

                            Button btnAceptarEdit2 = (Button)dialog2.FindViewById(Resource.Id.pdiacedit_btnok);
                            if (btnAceptarEdit2 != null)
                            {
                                btnAceptarEdit2.Click += (c, f) =>
                                {
                                    try
                                    {
                                        var txtItemSelTexto = txtAtributoNoRevisable;
                                        string valor2 = txtItemSelTexto.Text;
                                        var edValorTexto = (EditText)dialog2.FindViewById(Resource.Id.pdicedit_edtxtvalor);
                                        txtItemSelTexto.Text = edValorTexto.Text;
                                        ConfValor oConfValor = new ConfValor();
                                        oConfValor.IdObjConfTipoEq = oConfTipoEqSeleccionado.IdObjeto;
                                        oConfValor.Valor = edValorTexto.Text;
                                        int Longitud = (oConfTipoEqSeleccionado.Longitud);

                                        string description = edValorTexto.Text.ToLower();
                                        description = description.Replace("'", "''");
                                        if (description != "")
                                        {
                                            if ((oConfValoresNE.GetCount("IdObjConfTipoEq = " + oConfTipoEqSeleccionado.IdObjeto + " and valor='" + description.Trim() + "'") == 0))
                                            {
                                                if (Longitud <= 0 || description.Length <= Longitud)
                                                {
                                                    oConfValoresNE.Guardar(ref oConfValor, true, true);

                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                                    GuardarAtributoNoRevisable(txtItemSelTexto.Text, oAtributoNoRevisable);
                             
                                                    dialog2.Dismiss();
                                                    dialog.Dismiss();
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("La definicion del atributo permite solo valores menores y iguales a " + Longitud.ToString() + " caracteres", "Telrator", 0, true);

                                                }
                                            }
                                            else
                                            {
                                                txtItemSelTexto.Text = valor2;
                                                Consola.MostrarMensaje("El valor introducido ya existe", "Telrator", 0, true);

                                            }
                                        }
                                        else
                                        {

                                            Consola.MostrarMensaje("Introduzca un valor", "Telrator", 0, true);

                                        }



                                    }
                                    catch (Exception ex)
                                    {

                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                    }
                                };

                            }

                            Button btnAceptarFormaCancelar2 = (Button)dialog2.FindViewById(Resource.Id.pdiacedit_btncancelar);
                            if (btnAceptarFormaCancelar2 != null)
                            {
                                btnAceptarFormaCancelar2.Click += (s, t) =>
                                {
                                    dialog2.Dismiss();
                                };
                            }
                            dialog2.Show();
                        };
                    }
                    if (oConfTipoEqSeleccionado.IdObjTipoDato != 5)
                        dialog.Show();

                }
            }
            catch (Exception ex)
            {


                Consola.WriteLine(ex.ToString());
            }
        }


    }
}
