/*
 * Runs the equipment search for a revision. With search mode 2 it opens a barcode scanner
 * directly. Otherwise it shows a dialog where the user picks an equipment type, a configured field
 * and camera or keyboard input, and the value is then looked up zone by zone. BuscarEquipoGeneral
 * builds that dialog and its cascading spinners, and CargarComboDialogConfTipoEq refills the field
 * spinner whenever the chosen type changes. The keyboard path ends in BuscarEquipoEnZonas, while
 * the camera path leaves strAtributoBusqueda and bBusquedaGlobal set for the activity's scan
 * result callback. The _progressDialog field is shared by CrearProgressBar, AvanzarProgressBar,
 * FinalizarProgressBar and CancelarProgreso, whereas the zone search drives UIHelper's progress
 * bar instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Datos;
using Negocio;
using Entidades;
using Android.Content;
using Android.Text;
using Plugin.Media;
using Android.Graphics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.Provider;
using System.Net.NetworkInformation;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity, IDisposable
    {
        /// <summary>
        /// Fills the spConfTipoEq spinner of the given dialog with one entry per configured field.
        /// Each entry shows Alias when it is not empty and NombreAtributo otherwise. It preselects
        /// the first entry whose DefectoBusqueda is 1, or position 0 when none is flagged. Entries
        /// are inserted at positions 0, 1, 2 in list order, so a spinner position is also the index
        /// into the same list. The Aceptar handler in BuscarEquipoGeneral relies on that when it
        /// reads oListConfTipoEqBusqueda at the selected position. Exceptions are rethrown to the
        /// caller.
        /// </summary>
        private void CargarComboDialogConfTipoEq(List<Entidades.ConfTipoEq> pListaValores, Dialog dialogConfTipoEq)
        {
            try
            {
                ArrayAdapter pAdapterConfTipoEq = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item);
                int i = 0;
                bool encontradoDefecto = false;
                int posicionDefecto = 0;
                // A null list leaves the adapter empty; the spinner still receives it and
                // SetSelection(0) is applied to an empty spinner.
                if (pListaValores != null)
                {
                    foreach (Entidades.ConfTipoEq oConfTipoEq in pListaValores)
                    {
                        if (oConfTipoEq.Alias != "")
                        {
                            pAdapterConfTipoEq.Insert(oConfTipoEq.Alias.ToString(), i);
                        }
                        else
                        {
                            pAdapterConfTipoEq.Insert(oConfTipoEq.NombreAtributo.ToString(), i);

                        }
                        // encontradoDefecto keeps the first flagged entry. Example: if items 2 and
                        // 4 both have DefectoBusqueda 1, posicionDefecto ends as 2.
                        if (!encontradoDefecto && oConfTipoEq.DefectoBusqueda == 1)
                        {
                            posicionDefecto = i;
                            encontradoDefecto = true;
                        }
                        i++;
                    }
                }
                pAdapterConfTipoEq.SetDropDownViewResource(Resource.Layout.SpinnerItem2);
                Spinner oSpinnerConfTipoEq = dialogConfTipoEq.FindViewById<Spinner>(Resource.Id.spConfTipoEq);
                oSpinnerConfTipoEq.Adapter = pAdapterConfTipoEq;
                oSpinnerConfTipoEq.SetSelection(posicionDefecto);
                oSpinnerConfTipoEq.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {                  
                };
            }
            catch(Exception oEx)
            {
                throw oEx;
            }
        }
        /// <summary>
        /// Handler for the Ocultar button added by CrearProgressBar. It dismisses the progress
        /// dialog without disposing it and clears _progressDialog, so later AvanzarProgressBar and
        /// FinalizarProgressBar calls find null and do nothing. The dialogTexto closed here is the
        /// class field, not the keyboard dialog built in the Aceptar handler of
        /// BuscarEquipoGeneral, which is a local variable of the same name. When no progress dialog
        /// is open nothing happens, and any exception is ignored.
        /// </summary>
        public void CancelarProgreso(object sender, EventArgs e)
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                    if(dialogTexto != null)
                    {
                        dialogTexto.Dismiss();
                    }
                }
            }
            catch (Exception oEx)
            {
                
            }
        }
        /// <summary>
        /// Creates, configures and shows a new ProgressDialog stored in _progressDialog. Touching
        /// outside never closes it; pCancelable only controls the back button and the Ocultar
        /// button. Exceptions during creation are ignored, which leaves _progressDialog as far as
        /// it got.
        /// </summary>
        public void CrearProgressBar(string pTitulo, string pMensaje,int pMax = 0, bool pMostrarAvance = true, bool pCancelable = true)
        {
            try
            {
                _progressDialog = new ProgressDialog(this) { Indeterminate = false };
                _progressDialog.SetTitle(pTitulo);
                _progressDialog.SetMessage(pMensaje);
                _progressDialog.SetCancelable(pCancelable);
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetIcon(Resource.Drawable.logout);
                // The Ocultar button appears only for a cancelable dialog without a progress bar,
                // for example CrearProgressBar(t, m, 0, false, true).
                if (pCancelable && !pMostrarAvance)
                {
                    _progressDialog.SetButton("Ocultar", CancelarProgreso);
                }
                // With progress shown, the dialog becomes a horizontal bar from 0 to pMax that
                // AvanzarProgressBar moves one unit per call; pMax 4 needs four calls to fill it.
                // Without progress, it keeps the default indeterminate style.
                if (pMostrarAvance)
                {
                    _progressDialog.Max = pMax;
                    _progressDialog.Progress = 0;
                    _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                }
                _progressDialog.Show();
            }
            catch (Exception oEx)
            {
                
            }
        }
        /// <summary>
        /// Adds one to the bar of _progressDialog. It does nothing after FinalizarProgressBar or
        /// CancelarProgreso have cleared the field, so callers need no check of their own.
        /// </summary>
        public void AvanzarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Progress = _progressDialog.Progress + 1;
                }
            }
            catch (Exception oEx)
            {
                
            }
        }
        /// <summary>
        /// Dismisses and disposes the progress dialog, then clears the field. A second call finds
        /// null and does nothing.
        /// </summary>
        public void FinalizarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                    _progressDialog = null;
                }
            }
            catch (Exception oEx)
            {
                
            }
        }

        /// <summary>
        /// Starts an equipment search and returns at once. The returned string is always empty,
        /// because the result arrives later through the scanner's activity result or through
        /// BuscarEquipoEnZonas. Exceptions that escape either branch are rethrown to the caller.
        /// </summary>
        private string BuscarEquipoGeneral()
        {
            try
            {
                string pCampoABuscar = "";
                ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
                // Locks screen rotation. In this file it is released only by the two cancel
                // buttons and by the error path of BuscarEquipoEnZonas.
                Global.FijarRotacion(this);
                if (Config.getSearchMode() == 2)
                {
                    try
                    {

                        Intent intent = null;
                        // Tries the scanner package Global.PaqueteBarcode2 first. If starting it
                        // throws, the same intent is retried with Global.PaqueteBarcode. If that
                        // also throws, the first exception goes to the outer catch, which tells
                        // the user the barcode app is not installed. Request code 0 routes the
                        // scan back to the activity's result callback, and in this branch
                        // strAtributoBusqueda and bBusquedaGlobal keep their previous values.
                        try
                        {
                            intent = new Intent("com.google.zxing.client.android.SCAN");
                            intent.SetPackage(Global.PaqueteBarcode2);
                            StartActivityForResult(intent, 0);
                        }
                        catch (Exception oEx)
                        {
                            try
                            {
                                intent.SetPackage(Global.PaqueteBarcode);
                                StartActivityForResult(intent, 0);
                            }
                            catch { throw oEx; }
                        }
                    }
                    catch (Exception)
                    {
                        Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "");
                    }
                }
                else
                {
                    dialogTipoBusqueda = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogTipoBusqueda.SetTitle("Seleccione tipo de busqueda");
                    dialogTipoBusqueda.SetCancelable(true);
                    dialogTipoBusqueda.SetContentView(Resource.Layout.ZonaBuscarEquipo);                   
                    CheckBox oChkGlobal = (CheckBox)dialogTipoBusqueda.FindViewById(Resource.Id.chkTipoBusqueda_Global);
                    // Removing before adding leaves exactly one ChkBusquedaGlobal_CheckedChange
                    // subscription on this checkbox.
                    if (oChkGlobal != null)
                    {
                        oChkGlobal.CheckedChange -= ChkBusquedaGlobal_CheckedChange;
                        oChkGlobal.CheckedChange += ChkBusquedaGlobal_CheckedChange;
                    }
                    Spinner oSpinnerTipoEq = dialogTipoBusqueda.FindViewById<Spinner>(Resource.Id.spTipoEquipamiento);
                    ArrayAdapter spinnerArrayAdapterTipoEq = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item);
                    // Candidate types are those with Sistema=1 and a parent type, in their
                    // configured order.
                    List<TipoEquipamiento> oListadoTiposEquipamiento = oTipoEquipamientoNE.GetAll("Sistema=1 and (IdObjTipoEquipamiento_Padre <> 0 and IdObjTipoEquipamiento_Padre is not null)", "orden ASC");

                    List<TipoEquipamiento> oListTiposEquipamientoFinalSistema = new List<TipoEquipamiento>();
                    oZonaDetalleRevisionNE.EsZonaVaciaCreadaEnDispositivo(oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oRevision.IdObjCentro, 0, oRevision.Codigo);
                    int j = 0;
                    TipoEquipamiento oTipoEquSeleccionadoAux = null;
                    // Only types with something in this revision are offered. A heritable system
                    // type (SistemaHeredable 1) needs a zone detail of its own in the centre. Any
                    // other type needs at least one child type with revision detail rows. Each
                    // accepted type is inserted at position j and appended to
                    // oListTiposEquipamientoFinalSistema, so spinner position and list index stay
                    // equal.
                    foreach (TipoEquipamiento oTipoEquAux in oListadoTiposEquipamiento)
                    {
                        if (oTipoEquAux.SistemaHeredable == 1)
                        {
                            if (oZonaDetalleRevisionNE.ExisteZonaDetalleSistemaCentro(oRevision.FechaPrevista, oRevision.IdObjPeriodicidad, oRevision.IdObjCentro, oTipoEquAux.IdObjeto, oRevision.Codigo))
                            {
                                spinnerArrayAdapterTipoEq.Insert(oTipoEquAux.Descripcion.ToString(), j);
                                oListTiposEquipamientoFinalSistema.Add(oTipoEquAux);
                                j++;
                            }
                        }
                        else
                        {
                            // Counts the child types of this candidate that have revision detail
                            // rows; a count of one is enough for acceptance.
                            int contadorEquipamientosAsociadosZona = 0;
                            List<TipoEquipamiento> listaTiposEquipamiento = this.oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + oTipoEquAux.IdObjeto, "orden ASC");
                            foreach (TipoEquipamiento oTipoEquHijo in listaTiposEquipamiento)
                            {
                                if (oZonaDetalleRevisionNE.ExisteRevisionDetalleTipoEquipamiento(oRevision.FechaPrevista, oRevision.IdObjPeriodicidad, oRevision.IdObjCentro, oTipoEquHijo.IdObjeto, oRevision.Codigo))
                                {
                                    contadorEquipamientosAsociadosZona++;
                                }
                            }
                            if(contadorEquipamientosAsociadosZona > 0)
                            {
                                spinnerArrayAdapterTipoEq.Insert(oTipoEquAux.Descripcion.ToString(), j);
                                oListTiposEquipamientoFinalSistema.Add(oTipoEquAux);
                                j++;
                            }       
                        }
                        // Records the current loop type on each pass that ends with j equal to 1.
                        // If no type is accepted it stays null and no field list is preloaded.
                        if(j == 1)
                        {
                            oTipoEquSeleccionadoAux = oTipoEquAux;
                        }
                    }
                    List<Entidades.ConfTipoEq> oListConfTipoEq = null;
                    // Preloads the field spinner for that type and stores it in
                    // oTipoEquipamientoSeleccionado, which the Aceptar handler reads when the user
                    // makes no other selection.
                    if (oListadoTiposEquipamiento.Count > 0 && oTipoEquSeleccionadoAux != null)
                    {
                        oTipoEquipamientoSeleccionado = oTipoEquSeleccionadoAux;
                        oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamientoSeleccionado, false);

                        if (oListConfTipoEq.Count > 0)
                        {
                            CargarComboDialogConfTipoEq(oListConfTipoEq, dialogTipoBusqueda);
                        }
                    }
                    // Declared outside the handlers so that the child spinner handler, which
                    // captures this variable, indexes the list rebuilt on the latest parent
                    // selection.
                    List<TipoEquipamiento> oListTiposEquipamientoFinalHijos = new List<TipoEquipamiento>();
                    spinnerArrayAdapterTipoEq.SetDropDownViewResource(Resource.Layout.SpinnerItem2);
                    oSpinnerTipoEq.Adapter = spinnerArrayAdapterTipoEq;
                    oSpinnerTipoEq.ItemSelected += delegate (object ss, AdapterView.ItemSelectedEventArgs args)
                    {
                        try
                        {
                            // For an ArrayAdapter the item id equals the position, so args.Id
                            // indexes the parallel oListTiposEquipamientoFinalSistema list
                            // directly.
                            if (args.Id >= 0)
                            {
                                var oTipoEquipamiento = oListTiposEquipamientoFinalSistema[(int)args.Id];
                                if (oTipoEquipamiento != null)
                                {
                                    // A non-heritable type shows the child spinner and fills it
                                    // with the child types that have revision detail rows. As with
                                    // the parent list, insertion position i and list index stay
                                    // equal. The chosen child then becomes the searched type.
                                    if (oTipoEquipamiento.SistemaHeredable == 0)
                                    {
                                        Spinner oSpinnerTipoEquipamientoHijo = dialogTipoBusqueda.FindViewById<Spinner>(Resource.Id.spTipoEquipamientoHijo);
                                        oSpinnerTipoEquipamientoHijo.Visibility = ViewStates.Visible;
                                        dialogTipoBusqueda.FindViewById<TextView>(Resource.Id.lblEquipamientoHijo).Visibility = ViewStates.Visible;
                                        ArrayAdapter spinnerArrayAdapterTipoEquHijo = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem);
                                        List<TipoEquipamiento> oListadoTiposEquipamientoHijo = oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "orden ASC");
                                        oListTiposEquipamientoFinalHijos = new List<TipoEquipamiento>();
                                        int i = 0;
                                        foreach (TipoEquipamiento oTipoEquAux in oListadoTiposEquipamientoHijo)
                                        {
                                            if (oZonaDetalleRevisionNE.ExisteRevisionDetalleTipoEquipamiento(oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oRevision.IdObjCentro, oTipoEquAux.IdObjeto, oRevision.Codigo))
                                            {
                                                spinnerArrayAdapterTipoEquHijo.Insert(oTipoEquAux.Descripcion.ToString(), i);
                                                oListTiposEquipamientoFinalHijos.Add(oTipoEquAux);
                                                i++;
                                            }
                                        }
                                        spinnerArrayAdapterTipoEquHijo.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                        oSpinnerTipoEquipamientoHijo.Adapter = spinnerArrayAdapterTipoEquHijo;
                                        // Each child selection makes that child the searched type
                                        // and reloads the field spinner for it; a type without
                                        // configured fields leaves the previous field list in
                                        // place.
                                        oSpinnerTipoEquipamientoHijo.ItemSelected += (object st, AdapterView.ItemSelectedEventArgs argt) =>
                                        {
                                            try
                                            {
                                                if (argt.Id >= 0)
                                                {
                                                    oTipoEquipamientoSeleccionado = oListTiposEquipamientoFinalHijos[(int)argt.Id];                                                  
                                                    oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamientoSeleccionado, false);
                                                    if (oListConfTipoEq.Count > 0)
                                                    {
                                                        CargarComboDialogConfTipoEq(oListConfTipoEq, dialogTipoBusqueda);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                
                                            }
                                        };
                                    }
                                    else
                                    {
                                        // A heritable system type hides the child row and is
                                        // itself the searched type.
                                        dialogTipoBusqueda.FindViewById<Spinner>(Resource.Id.spTipoEquipamientoHijo).Visibility = ViewStates.Gone;
                                        dialogTipoBusqueda.FindViewById<TextView>(Resource.Id.lblEquipamientoHijo).Visibility = ViewStates.Gone;
                                        oTipoEquipamientoSeleccionado = oTipoEquipamiento;
                                        oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamientoSeleccionado, false);
                                        if (oListConfTipoEq.Count > 0)
                                        {
                                            CargarComboDialogConfTipoEq(oListConfTipoEq, dialogTipoBusqueda);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception oEx)
                        {
                            Datos.Consola.WriteLine("Error en busqueda general equipos " + oEx.Message);
                        }
                    };

                    // Reads the dialog choices, resolves the field to search, and then either
                    // launches the scanner or opens the text dialog.
                    dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnAceptar).Click += (object a, EventArgs b) =>
                    {
                        try
                        {
                            Dialog dialogTexto;
                            Spinner oSpinnerEquipoBuscar = null;
                            string strCampo = "";
                            string campoPintado = "";
                            int posicionConfDefecto = 0;
                            List<Entidades.ConfTipoEq> oListConfTipoEqBusqueda = new List<ConfTipoEq>();
                            // Field mode takes the shown field text and its position, and reloads
                            // the field list of the selected type so that position can be mapped
                            // back to an entry.
                            if (!oChkGlobal.Checked)
                            {
                                oSpinnerEquipoBuscar = dialogTipoBusqueda.FindViewById<Spinner>(Resource.Id.spConfTipoEq);
                                strCampo = oSpinnerEquipoBuscar.SelectedItem.ToString();
                                campoPintado = strCampo;
                                posicionConfDefecto = (int)oSpinnerEquipoBuscar.SelectedItemId;
                                oListConfTipoEqBusqueda = oConfTipoEqNE.GetAll(oTipoEquipamientoSeleccionado, false);
                            }
                            else
                            {
                                // Global search has no type; BuscarEquipoEnZonas then uses the
                                // global lookup, which does not read the type.
                                oTipoEquipamientoSeleccionado = null;
                            }

                            // In field mode a type without configured fields makes this click do
                            // nothing, and the dialog stays open.
                            if (oListConfTipoEqBusqueda.Count > 0 || oChkGlobal.Checked)
                            {
                                ConfTipoEq oConfTipoEq = null;
                                if (!oChkGlobal.Checked)
                                {
                                    // Uses the spinner position as the list index. strCampo
                                    // becomes NombreAtributo unless that is empty, while
                                    // campoPintado keeps the shown text for the title. Example: an
                                    // entry shown as "X" with NombreAtributo "Y" gives the title
                                    // "Buscar equipo por X" and searches field "Y".
                                    oConfTipoEq = oListConfTipoEqBusqueda[posicionConfDefecto];
                                    if (oConfTipoEq.NombreAtributo != "")
                                    {
                                        strCampo = oConfTipoEq.NombreAtributo;
                                    }
                                }
                                // The camera path closes the type dialog and saves the field and
                                // the global flag for the scan result callback. When global search
                                // is on, the field is replaced by the marker "$GlobalSearch$".
                                if (dialogTipoBusqueda.FindViewById<RadioButton>(Resource.Id.optCamara).Checked)
                                {
                                    
                                    dialogTipoBusqueda.Dismiss();
                                    try
                                    {
                                        Intent intent = null;
                                        try
                                        {
                                            intent = new Intent("com.google.zxing.client.android.SCAN");
                                            intent.SetPackage(Global.PaqueteBarcode2);
                                            strAtributoBusqueda = strCampo;
                                            bBusquedaGlobal = oChkGlobal.Checked;
                                            if (bBusquedaGlobal)
                                            {
                                                strAtributoBusqueda = "$GlobalSearch$";
                                            }
                                            StartActivityForResult(intent, 0);
                                        }
                                        catch (Exception oEx)
                                        {
                                            // Same package fallback as the direct scan branch.
                                            // bBusquedaGlobal was already set before the first
                                            // start attempt threw, so the fallback only needs to
                                            // reset strAtributoBusqueda.
                                            try
                                            {
                                                intent.SetPackage(Global.PaqueteBarcode);
                                                strAtributoBusqueda = strCampo;
                                                if (bBusquedaGlobal)
                                                {
                                                    strAtributoBusqueda = "$GlobalSearch$";
                                                }
                                                StartActivityForResult(intent, 0);
                                            }
                                            catch { throw oEx; }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "");
                                    }
                                }
                                // The keyboard path replaces the type dialog with a text dialog
                                // titled after the shown field name, or a global title.
                                if (dialogTipoBusqueda.FindViewById<RadioButton>(Resource.Id.optTeclado).Checked)
                                {
                                    
                                    dialogTipoBusqueda.Dismiss();
                                    dialogTexto = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    if (!oChkGlobal.Checked)
                                    {
                                        dialogTexto.SetTitle("Buscar equipo por " + campoPintado);
                                    }
                                    else
                                    {
                                        dialogTexto.SetTitle("Busqueda global de equipo");
                                    }
                                    dialogTexto.SetCancelable(true);
                                    dialogTexto.SetContentView(Resource.Layout.DialogoTexto);
                                    TextView oTxtAux = dialogTexto.FindViewById<TextView>(Resource.Id.txtTextoDialogo);
                                    // Data type 1 or 2 gives a numeric keyboard and 3 gives text.
                                    // Any other value keeps the input type from the DialogoTexto
                                    // layout, and global search (no field entry) uses text.
                                    if (oConfTipoEq != null)
                                    {
                                        switch (oConfTipoEq.IdObjTipoDato)
                                        {
                                            case 1:
                                                oTxtAux.InputType = InputTypes.ClassNumber;
                                                break;
                                            case 2:
                                                oTxtAux.InputType = InputTypes.ClassNumber;
                                                break;
                                            case 3:
                                                oTxtAux.InputType = InputTypes.ClassText;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        oTxtAux.InputType = InputTypes.ClassText;
                                    }
                                    
                                    dialogTexto.Show();
                                    // Empty input is ignored. The text dialog is passed along so
                                    // BuscarEquipoEnZonas closes it only when equipment is found;
                                    // otherwise it stays open for another try.
                                    dialogTexto.FindViewById<Button>(Resource.Id.btnAceptar).Click += (object c, EventArgs o) =>
                                    {
                                        TextView txtTextoDialogo = dialogTexto.FindViewById<TextView>(Resource.Id.txtTextoDialogo);
                                        var strValorABuscar = txtTextoDialogo.Text;
                                        if (txtTextoDialogo.Text != "")
                                        {
                                            BuscarEquipoEnZonas(dialogTexto, oTipoEquipamientoSeleccionado, strCampo, strValorABuscar, oChkGlobal.Checked);
                                        }
                                    };
                                    // Cancelling the text dialog releases the rotation lock taken
                                    // at the start.
                                    dialogTexto.FindViewById<Button>(Resource.Id.btnCancelarDialogo).Click += (object z, EventArgs ac) =>
                                    {
                                        Global.QuitarFijacionRotacion(this);
                                        dialogTexto.Dismiss();
                                    };
                                }
                            }                                                     
                        }
                        catch (Exception oEx)
                        {
                            // Errors from this handler are shown with the name of the method that
                            // threw, taken from TargetSite.
                            Consola.MostrarError(oEx.Message, oEx.TargetSite.Name.ToString(), "");
                        }
                    };
                    // Cancelling the type dialog releases the rotation lock and closes it.
                    dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnCancelarDialogo).Click += (object a, EventArgs b) =>
                    {
                        Global.QuitarFijacionRotacion(this);
                        dialogTipoBusqueda.Dismiss();
                    };
                    dialogTipoBusqueda.Show();
                }
                return pCampoABuscar;
            }
            catch (Exception oEx)
            {
                throw oEx;
            }
        }

        /// <summary>
        /// Checking the global box hides three rows: the field spinner row, the checkbox row and
        /// the row with the camera and keyboard options. Unchecking shows them again. Aceptar still
        /// reads whichever option was checked before they were hidden. It does nothing if
        /// dialogTipoBusqueda is null.
        /// </summary>
        private void ChkBusquedaGlobal_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                if (dialogTipoBusqueda != null)
                {
                    RelativeLayout relSpTipoEq = dialogTipoBusqueda.FindViewById<RelativeLayout>(Resource.Id.relSpConfTipoEq);
                    RelativeLayout relChkGlobal = (RelativeLayout)dialogTipoBusqueda.FindViewById(Resource.Id.relChkGlobal);
                    RelativeLayout relOptTipoBusqueda = (RelativeLayout)dialogTipoBusqueda.FindViewById(Resource.Id.relOptTipoBusqueda);
                    if (e.IsChecked)
                    {
                        relSpTipoEq.Visibility = ViewStates.Gone;
                        relChkGlobal.Visibility = ViewStates.Gone;
                        relOptTipoBusqueda.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        relSpTipoEq.Visibility = ViewStates.Visible;
                        relChkGlobal.Visibility = ViewStates.Visible;
                        relOptTipoBusqueda.Visibility = ViewStates.Visible;
                    }
                }
            }
            catch (Exception oEx)
            {
                Datos.Consola.WriteLine(oEx.Message);
            }
        }

        /// <summary>
        /// Looks through the zones of oListZonasFinal in order and stops at the first zone with any
        /// match for strValorABuscar. Global search uses BuscarEquipoGlobalAsyc across the centre.
        /// Otherwise BuscarEquipo matches pCampoABuscar within the given type, which then must not
        /// be null, or the loop throws and the message is shown. The loop runs off the UI thread
        /// and its outcome is handled on the UI thread afterwards.
        /// </summary>
        public void BuscarEquipoEnZonas(Dialog pDialogo,TipoEquipamiento oTipoEquipamientoSeleccionado,string pCampoABuscar,string strValorABuscar, bool pBusquedaGlobal = false, bool pBusquedaQR = false)
        {
            try
            {
                bBusquedaGlobal = pBusquedaGlobal;
                intIndiceEquipoBuscar = 0;
                bool encontrado = false;
                Entidades.Zona oZonaResultado = null;
                int[] idObjEquipamiento = null;
                string mensaje_error = "";
                // The bar's maximum is the zone count and it advances once per zone without a
                // match. Example: with three zones and a match in the second, the bar shows 1 when
                // it closes.
                UIHelper.CrearProgressBar("Telrator", "Buscando equipo...", oListZonasFinal.Count, true, false, "Ocultar", true);
                // StartNew with an async lambda yields a Task of Task. Unwrap makes the
                // continuation wait for the whole body, including the awaited global lookup. The
                // captured locals are written by the loop and read only in the continuation, after
                // it finishes.
                Task tarea = Task.Factory.StartNew(async () => {
                    try
                    {                                               

                        foreach (Entidades.Zona oZonaAux in oListZonasFinal)
                        {                            
                            // Loads the zone's revision data before searching it. It reuses the
                            // cached dataset from dicArchivosRevision plus its change file when
                            // the generated id is present, and opens it through DataProvider
                            // otherwise.
                            string id = GestorArchivos.GenerateIDArchivoRevision(
                            oRevision.IdObjCentro,
                            oRevision.Periodicidad.IdObjeto,
                            oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(),
                            oZonaAux.IdObjeto,
                            oRevision.Codigo,
                            true);
                            if (GestorArchivos.dicArchivosRevision.ContainsKey(id))
                            {
                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[id];
                                GestorArchivos.CargarArchivoCambiosRevision(id, false);                              
                            }else
                            {
                              
                                DataProvider.Open(
                                oRevision.IdObjCentro,
                                oRevision.Periodicidad.IdObjeto,
                                oRevision.FechaPrevista.ToUniversalTime(),
                                oZonaAux.IdObjeto,
                                oRevision.Codigo,
                                true);
                            }

                           
                            if (pBusquedaGlobal)
                            {
                                idObjEquipamiento =
                                    await oEquipamientoNE.BuscarEquipoGlobalAsyc(strValorABuscar,
                                    oRevision.IdObjCentro);
                            }
                            else
                            {
                                idObjEquipamiento = oEquipamientoNE.BuscarEquipo(strValorABuscar,
                                    pCampoABuscar, oTipoEquipamientoSeleccionado.IdObjeto, oRevision.IdObjCentro);
                            }
                            // Breaking here leaves the matching zone's data loaded and the zone in
                            // oZonaResultado for ConsultarEquipoEncontrado.
                            if (idObjEquipamiento != null && idObjEquipamiento.Length > 0)
                            {                              
                                encontrado = true;
                                oZonaResultado = oZonaAux;
                                break;
                            }
                            UIHelper.AvanzarProgressBar();
                        }
                    }
                    catch(Exception oEx)
                    {
                        // The first exception ends the loop; its message selects the error branch
                        // of the continuation.
                        mensaje_error = oEx.Message;
                    }
                }).Unwrap().ContinueWith(task =>
                {
                    // The continuation can run on a pool thread, so all dialog and message work is
                    // marshalled to the UI thread.
                    RunOnUiThread(() =>
                    {                       
                        try
                        {
                            if (mensaje_error == "")
                            {
                                if (encontrado)
                                {
                                    if (idObjEquipamiento != null)
                                    {
                                        // Removes repeated ids while keeping first-seen order; for
                                        // example [7, 7, 12] becomes [7, 12].
                                        idObjEquipamiento = idObjEquipamiento.AsEnumerable()
                                        .Select(e => e).Distinct().ToArray();
                                    }                                                                      
                                    ConsultarEquipoEncontrado(idObjEquipamiento, pCampoABuscar, oZonaResultado, pBusquedaQR);
                                    if (pDialogo != null)
                                    {
                                        pDialogo.Dismiss();
                                    }                                    
                                }
                                else
                                {
                                    // With no match, the revision data of the last zone loaded by
                                    // the loop is closed before the message.
                                    GestorArchivos.CloseZonaRevision(true);
                                    Consola.MostrarMensaje("No se encontro el equipo especificado", "Telrator");
                                }                               
                            }
                            else
                            {
                                // On a search error the rotation lock is released and the message
                                // is shown; the caller's dialog stays open.
                                Global.QuitarFijacionRotacion(this);
                                Consola.MostrarMensaje(mensaje_error, "Telrator");
                            }
                        }
                        catch (Exception oEx)
                        {
                            // Failures while handling the result are logged and reported to
                            // Crashlytics, not rethrown.
                            Datos.Consola.WriteLine(oEx.Message);
                            Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(oEx);
                        }
                        finally
                        {
                            // Runs for every outcome of the UI block, so the progress bar from
                            // UIHelper.CrearProgressBar is always closed.
                            UIHelper.FinalizarProgressBar();
                        }
                    });
                });
            }
            catch (Exception oEx)
            {
               
            }
        }
    }
}
