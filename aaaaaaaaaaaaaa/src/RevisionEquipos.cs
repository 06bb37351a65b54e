/*
 * Part of an Android activity that lists the equipment of one system type in a zone during a
 * planned revision and lets the user add, duplicate, review and bulk-edit it. Two mode flags,
 * _bModoEquiposInstalacion and _bModoEquiposCorrectivo, steer almost every method: in the normal
 * revision mode, equipment types are checked against locally stored revisions and the
 * AgregarEquipo screen is used; in either of the other modes those checks are skipped and
 * AgregarEquipoInstalacion is opened instead. Both add paths launch their screen with request code
 * 1030. Leaving goes through clickVolver, which builds the result intent and may ask about the
 * equipment group, and then through GuardarASalir, which saves changes locally and may synchronise
 * before finishing. Background work always runs on a Task, and its UI follow-up is marshalled back
 * with RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Datos;
using Entidades;
using Android.Views;
using System.Globalization;
using Negocio;
using Plugin.Media;
using Xamarin.Essentials;


namespace aaaaaaaaaaaaaa
{
	public partial class RevisionEquipos : Activity
	{
        /// <summary>
        /// Starts adding equipment. A pIdEquipo of 0 means a brand-new item; any other value is the
        /// id of an item to duplicate. For a heritable system with a new item, the user first picks
        /// a child type in a dialog. Every other case builds and launches the add screen directly.
        /// Because the method is async void, the outer try is the only thing that catches failures
        /// from the awaited queries.
        /// </summary>
        private async void AgregarEquipo(int pIdEquipo)
        {
            try
            {
                oListaEquipos = oAdapter.GetEquipamientos();


                // Duplication never enters this branch, even on a heritable system: the else
                // branch reads the type from the duplicated equipment instead.
                if (oTipoEquipamientoSistema.SistemaHeredable == 1 && pIdEquipo == 0)
                {

                    Dialog dialogTipoEq = new TelratorDialog(this);
                    dialogTipoEq.SetTitle("Seleccione tipo de equipamiento");
                    dialogTipoEq.SetCancelable(true);
                    // The back button can cancel the dialog, but a touch outside it cannot.
                    dialogTipoEq.SetCanceledOnTouchOutside(false);
                    dialogTipoEq.SetContentView(Resource.Layout.ComboTipoEquipamiento);

                    bool es_zona_nueva = true;
                    // Decides which filter applies to the child types further down.
                    es_zona_nueva = oZonaDetalleRevisionNE.EsZonaVaciaCreadaEnDispositivo(oRevisionPlanificada.FechaPrevista.ToUniversalTime(), oRevisionPlanificada.IdObjPeriodicidad, oRevisionPlanificada.IdObjCentro, oZona.IdObjeto, oRevisionPlanificada.Codigo);


                    List<Periodicidad> oListPeriodicidad = new List<Periodicidad>();
                    List<string> listPer = new List<string>();

                    // A comma-separated periodicity description becomes a SQL IN list of quoted
                    // literals, with embedded single quotes doubled. For example, "Mensual, Anual"
                    // yields Descripcion in ('Mensual','Anual'). Empty pieces are skipped.
                    if (oRevisionPlanificada.Periodicidad.Descripcion != null)
                    {
                        string[] words = oRevisionPlanificada.Periodicidad.Descripcion.Trim().Split(',');
                        foreach (string word in words)
                        {
                            if (word != "")
                            {
                                listPer.Add("'" + word.Trim().Replace("'", "''") + "'");
                            }
                        }

                        oListPeriodicidad = await oPeriodicidadNE.GetAllAsync("Descripcion in (" + string.Join(",", listPer.ToArray()) + ")");
                        // If no exact description matches, fall back to a LIKE search on the whole
                        // trimmed description.
                        if (oListPeriodicidad.Count == 0)
                        {
                            oListPeriodicidad = await oPeriodicidadNE.GetAllAsync("Descripcion LIKE '%" + oRevisionPlanificada.Periodicidad.Descripcion.Trim().Replace("'", "''") + "%'");
                        }
                    }
                    else
                    {
                        // With no description at all, every periodicity is used.
                        oListPeriodicidad = await oPeriodicidadNE.GetAllAsync();
                    }





                    Spinner spComboValores = (Spinner)dialogTipoEq.FindViewById(Resource.Id.spComboValores);

                    ArrayAdapter adapterEq = new ArrayAdapter<String>(this, Resource.Layout.MyTextView);
                    // Only non-general child types of this system that are visible on Android are
                    // fetched, ordered by their orden column.
                    List<TipoEquipamiento> oListTiposEquipamientoHijos = await oTipoEquipamientoNE.GetAllAsync("esGeneral=0 AND esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamientoSistema.IdObjeto.ToString(), "orden ASC");

                    List<TipoEquipamiento> oListTiposEquipamientosFinalHijos = new List<TipoEquipamiento>();

                    List<TipoEquipamiento> listTiposEquipamientos = new List<TipoEquipamiento>();

                    foreach (TipoEquipamiento oTipoEquipamientoHijoTmp in oListTiposEquipamientoHijos)
                    {
                        // In installation or corrective mode, every child type is offered. In
                        // normal mode, a type is offered only if a matching revision exists for
                        // this centre, date (UTC), periodicity, zone and code. For a zone newly
                        // created on the device, EstaProgramadoServerCentro must also return true
                        // for that type.
                        if (!_bModoEquiposCorrectivo && !_bModoEquiposInstalacion)
                        {
                            if (!es_zona_nueva)
                            {
                                if (oRevisionNE.GetRevisionCentroPorIdsNoIndividual(new int?(oRevisionPlanificada.IdObjCentro), new int?(oTipoEquipamientoHijoTmp.IdObjeto), oRevisionPlanificada.FechaPrevista.ToUniversalTime(), new int?(oRevisionPlanificada.IdObjPeriodicidad), new int?(oZonaDetalleRevision.IdObjZona), oRevisionPlanificada.Codigo) != null)
                                {
                                    listTiposEquipamientos.Add(oTipoEquipamientoHijoTmp);
                                }
                            }
                            else if (this.oRevisionNE.EstaProgramadoServerCentro(oTipoEquipamientoHijoTmp, oRevisionPlanificada.IdObjCentro, oListPeriodicidad, oRevisionPlanificada.Codigo) || this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                            {
                                if (oRevisionNE.GetRevisionCentroPorIdsNoIndividual(new int?(oRevisionPlanificada.IdObjCentro), new int?(oTipoEquipamientoHijoTmp.IdObjeto), oRevisionPlanificada.FechaPrevista.ToUniversalTime(), new int?(oRevisionPlanificada.IdObjPeriodicidad), new int?(oZonaDetalleRevision.IdObjZona), oRevisionPlanificada.Codigo) != null)
                                {
                                    listTiposEquipamientos.Add(oTipoEquipamientoHijoTmp);
                                }
                            }
                        }
                        else
                        {
                            listTiposEquipamientos.Add(oTipoEquipamientoHijoTmp);
                        }
                    }

                    // The adapter and oListTiposEquipamientosFinalHijos are filled in the same
                    // order, so a spinner position can index the list directly.
                    int iPos = 0;
                    oListTiposEquipamientosFinalHijos = new List<TipoEquipamiento>();

                    foreach (TipoEquipamiento oTipoEquipamientoTmp in listTiposEquipamientos)
                    {
                        adapterEq.Insert((oTipoEquipamientoTmp.Descripcion).ToString(), iPos);

                        oListTiposEquipamientosFinalHijos.Add(oTipoEquipamientoTmp);

                        iPos++;
                    }

                    adapterEq.SetDropDownViewResource(Resource.Layout.MyCheckbox);
                    spComboValores.Adapter = adapterEq;                    

                    dialogTipoEq.Show();

                    Button btnOk = (Button)dialogTipoEq.FindViewById(Resource.Id.btnAplicarCampo);

                    if (btnOk != null)
                    {

                        // The OK handler resolves the chosen type, checks that it is programmed,
                        // and then opens the add screen. The chooser dialog is dismissed at the
                        // end in every outcome.
                        btnOk.Click += (a, b) =>
                        {
                            try
                            {
                                // ArrayAdapter reports the row position as the item id, so
                                // SelectedItemId serves here as an index into the parallel list.
                                TipoEquipamiento oTipoEquipamiento = oListTiposEquipamientosFinalHijos[(int)spComboValores.SelectedItemId];

                                Revision oRevision = null;

                                // In normal mode, a null revision means the type is not programmed
                                // here. The user is then asked to confirm, and the confirm path
                                // goes to AgregarTipoEquipamientoNuevo. The block below is skipped
                                // in that case because oRevision stays null.
                                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                                {
                                    oRevision = oRevisionNE.GetRevisionCentroPorIdsNoIndividual(new int?(oRevisionPlanificada.IdObjCentro), new int?(oTipoEquipamiento.IdObjeto), oRevisionPlanificada.FechaPrevista.ToUniversalTime(), new int?(oRevisionPlanificada.IdObjPeriodicidad), new int?(this.oZonaDetalleRevision.IdObjZona), oRevisionPlanificada.Codigo);

                                    if (oRevision == null)
                                    {
                                        Dialog dialogConfirmacion = new TelratorDialog(this);
                                        dialogConfirmacion.SetTitle("Telrator");
                                        dialogConfirmacion.SetCancelable(true);
                                        dialogConfirmacion.SetContentView(Resource.Layout.ConfirmacionNuevoEq);
                                        TextView ctrlMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtContenido);
                                        ctrlMensaje.Text = "El tipo de equipamiento no esta programado en esta revision. ¿Seguro quiere agregarlo?";

                                        Button btnOkMensaje = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnOk);
                                        // Attaches the confirm handler only if the button has no
                                        // listener yet.
                                        if (!btnOkMensaje.HasOnClickListeners)
                                        {
                                            btnOkMensaje.Click += (c, i) =>
                                            {
                                                try
                                                {
                                                    this.AgregarTipoEquipamientoNuevo(pIdEquipo, oTipoEquipamiento, dialogConfirmacion, 0);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                                                }
                                            };
                                        }

                                        Button btnCancelarMensaje = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);

                                        btnCancelarMensaje.Click += (p, r) =>
                                        {
                                            dialogConfirmacion.Dismiss();
                                        };

                                        dialogConfirmacion.Show();
                                    }
                                }

                                // Installation and corrective modes proceed with a fixed count of
                                // 1. Normal mode needs at least one attribute counted for the
                                // revision and type. A count of 0 tells the user to synchronise
                                // the zone first.
                                if (oRevision != null || _bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                                {
                                    int iCant = 0;
                                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                                    {
                                        iCant = oAtributoRevisionNE.GetCountRevision(oRevision.IdObjeto, oTipoEquipamiento.IdObjeto);
                                    }
                                    else
                                    {
                                        iCant = 1;
                                    }

                                    if (iCant > 0)
                                    {
                                        this.AbrirPantallaAgregarEquipo(oRevision, pIdEquipo, oTipoEquipamiento);
                                    }
                                    else {
                                        Consola.MostrarMensaje("Para poder agregar el tipo de equipamiento seleccionado debe sincronizar primero la zona actual para obtener los datos de programación del mismo", "Telrator");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                            }

                            dialogTipoEq.Dismiss();
                        };
                    }

                    Button btnCancelar = (Button)dialogTipoEq.FindViewById(Resource.Id.btnCancelarCampo);

                    if (btnCancelar != null)
                    {
                        btnCancelar.Click += (a, b) =>
                        {
                            dialogTipoEq.Dismiss();
                        };
                    }
                }
                else
                {

                    // Reached for non-heritable systems, or when duplicating. The type id starts
                    // from the current oTipoEquipamiento, or 0 if there is none.
                    int iIdObjTipoEquipamiento = 0;

                    if (oTipoEquipamiento != null)
                    {
                        iIdObjTipoEquipamiento = oTipoEquipamiento.IdObjeto;
                    }

                    TipoEquipamiento oTipoEquipamientoNuevo = null;

                    // When duplicating, the type id is read from the existing equipment's
                    // IdObjTipoEquipamiento value. The matching type is loaded so its description
                    // can be used in the title.
                    if (pIdEquipo != 0)
                    {
                        Equipamiento oEquipoDuplicar = await oEquipamientoNE.GetByIDAsync(pIdEquipo.ToString());

                        iIdObjTipoEquipamiento = (int)oEquipoDuplicar.GetValor("IdObjTipoEquipamiento");

                        oTipoEquipamientoNuevo = oTipoEquipamientoNE.GetByID(iIdObjTipoEquipamiento.ToString());

                    }

                    Intent intentTipoEq = new Intent();

                    // Normal mode opens AgregarEquipo. The other modes open
                    // AgregarEquipoInstalacion and pass it extra context: the system and child
                    // type, zone, centre, and the planned revision as linked document of type 102.
                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {
                        intentTipoEq = new Intent(this.BaseContext, typeof(AgregarEquipo));

                    }
                    else
                    {
                        intentTipoEq = new Intent(this.BaseContext, typeof(AgregarEquipoInstalacion));
                        intentTipoEq.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientoSistema.IdObjeto);
                        intentTipoEq.PutExtra("IdObjTipoEquipamientoHijo", iIdObjTipoEquipamiento);
                        intentTipoEq.PutExtra("IdZona", oZona.IdObjeto);
                        intentTipoEq.PutExtra("IdObjCentro", oRevisionPlanificada.IdObjCentro);
                        intentTipoEq.PutExtra("IdObjDocumentoVinculado", oRevisionPlanificada.IdObjeto);
                        intentTipoEq.PutExtra("IdObjTipoDocumentoVinculado", 102);
                    }

                    Revision oRevisionTmp = null;

                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {

                        // Looks up the revision that matches the centre, type, date (UTC),
                        // periodicity, zone and code of the planned revision.
                        oRevisionTmp = oRevisionNE.GetRevisionCentroPorIdsNoIndividual(new int?(oRevisionPlanificada.IdObjCentro), new int?(iIdObjTipoEquipamiento), oRevisionPlanificada.FechaPrevista.ToUniversalTime(), new int?(oRevisionPlanificada.IdObjPeriodicidad), new int?(this.oZonaDetalleRevision.IdObjZona), oRevisionPlanificada.Codigo);

                        if (oRevisionTmp != null)
                        {

                            intentTipoEq.PutExtra("Filtro", "IdObjRevision=" + oRevisionTmp.IdObjeto);

                        }
                    }
                    else {
                        // Outside normal mode there is no stored revision, so a placeholder with
                        // id 0 makes IdRevisionEquipo equal 0.
                        oRevisionTmp = new Revision();
                        oRevisionTmp.IdObjeto = 0;
                    }


                    List<string> columnasTipoEq = new List<string>();

                    columnasTipoEq.Add("Alias");
                    columnasTipoEq.Add("editorValor");

                    intentTipoEq.PutStringArrayListExtra("Columnas", columnasTipoEq);

                    intentTipoEq.PutExtra("IdRevision", oRevisionPlanificada.IdObjeto);
                    intentTipoEq.PutExtra("IdZonaDetalle", oZonaDetalleRevision.IdObjeto.ToString());
                    // In normal mode, a type with no matching revision also yields 0.
                    intentTipoEq.PutExtra("IdRevisionEquipo", oRevisionTmp?.IdObjeto ?? 0);
                    intentTipoEq.PutExtra("IdTipoEquipo", iIdObjTipoEquipamiento);
                    intentTipoEq.PutExtra("IdEquipo", pIdEquipo);

                    if (pIdEquipo != 0)
                    {
                        intentTipoEq.PutExtra("Duplicar", 1);
                    }
                    else
                    {
                        intentTipoEq.PutExtra("Duplicar", 0);
                    }

                    intentTipoEq.PutExtra("Orden", "Orden ASC");

                    // For a non-heritable system, the title and filter come from the current
                    // oTipoEquipamiento. A heritable system only gets here when duplicating, so
                    // the title uses the duplicated item's type while the filter uses the system
                    // type.
                    if (oTipoEquipamientoSistema.SistemaHeredable == 0)
                    {
                        intentTipoEq.PutExtra("Titulo", "Agregar Equipo - " + oTipoEquipamiento.Descripcion);

                        intentTipoEq.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamiento.IdObjeto);
                    }
                    else
                    {
                        intentTipoEq.PutExtra("Titulo", "Agregar Equipo - " + oTipoEquipamientoNuevo.Descripcion);

                        intentTipoEq.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamientoSistema.IdObjeto);
                    }

                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {
                        // Only in normal mode is activity on the revision code recorded before the
                        // screen opens.
                        ControlActividad.RegistrarTrabajandoAutomatico(this, oRevisionPlanificada.Codigo);
                    }
                    // Request code 1030 is shared with AbrirPantallaAgregarEquipo, so both paths
                    // return through the same result code.
                    StartActivityForResult(intentTipoEq, 1030);

                    // The no-animation transition has its own try, so a failure there is ignored
                    // once the screen has already been started.
                    try
                    {
                        OverridePendingTransition(0, 0);
                    }
                    catch (Exception)
                    { }

                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
            }
        }




        /// <summary>
        /// Opens the add or duplicate screen for pTipoEquipamiento with request code 1030.
        /// oRevision may be null; the normal revision mode then passes 0 as its id.
        /// </summary>
        public void AbrirPantallaAgregarEquipo(Revision oRevision, int pIdEquipo, TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                Intent intentTipoEq = new Intent();

                // Normal mode passes the revision, the zone detail and the duplicate flag. The
                // other modes pass zone, centre, system type, the oTipoEquipamientoHijo field and
                // the linked document instead of pTipoEquipamiento's parent data.
                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    intentTipoEq = new Intent(this.BaseContext, typeof(AgregarEquipo));
                    intentTipoEq.PutExtra("IdRevision", oRevisionPlanificada.IdObjeto);
                    intentTipoEq.PutExtra("IdZonaDetalle", oZonaDetalleRevision.IdObjeto.ToString());
                    intentTipoEq.PutExtra("IdRevisionEquipo", oRevision?.IdObjeto ?? 0);
                    if (pIdEquipo != 0)
                    {
                        intentTipoEq.PutExtra("Duplicar", 1);
                    }
                    else
                    {
                        intentTipoEq.PutExtra("Duplicar", 0);
                    }
                }
                else
                {
                    intentTipoEq = new Intent(this.BaseContext, typeof(AgregarEquipoInstalacion));
                    intentTipoEq.PutExtra("IdZona", oZona.IdObjeto);
                    intentTipoEq.PutExtra("IdObjCentro", oRevisionPlanificada.IdObjCentro);
                    intentTipoEq.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientoSistema.IdObjeto);
                    intentTipoEq.PutExtra("IdObjTipoEquipamientoHijo", oTipoEquipamientoHijo.IdObjeto);
                    intentTipoEq.PutExtra("IdObjDocumentoVinculado", oRevisionPlanificada.IdObjeto);
                    intentTipoEq.PutExtra("IdObjTipoDocumentoVinculado", 102);

                }


                int iIdObjRevision = 0;

                if (oRevision != null)
                {
                    iIdObjRevision = oRevision.IdObjeto;
                }

                List<string> columnasTipoEq = new List<string>();

                columnasTipoEq.Add("Alias");
                columnasTipoEq.Add("editorValor");

                intentTipoEq.PutExtra("IdTipoEquipo", pTipoEquipamiento.IdObjeto);
                intentTipoEq.PutStringArrayListExtra("Columnas", columnasTipoEq);
                intentTipoEq.PutExtra("Orden", "Orden ASC");
                intentTipoEq.PutExtra("Titulo", "Agregar Equipo - " + pTipoEquipamiento.Descripcion);
                // The filter always uses the system type, regardless of which child type was
                // chosen.
                intentTipoEq.PutExtra("Filtro", "IdObjTipoEquipamiento=" + oTipoEquipamientoSistema.IdObjeto);
                intentTipoEq.PutExtra("IdEquipo", pIdEquipo);
                // Releases any rotation lock before leaving for the add screen. Errors in this
                // method are swallowed silently.
                Global.QuitarFijacionRotacion(this);
                StartActivityForResult(intentTipoEq, 1030);

                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (Exception)
                { }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Refreshes the list through the adapter field, if it has been set. Any error is ignored.
        /// </summary>
        public void ActualizarLista()
        {
            try
            {
                if (adapter != null)
                {
                    adapter.ActualizarLista();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restarts the screen by launching its own intent before finishing this instance, with no
        /// transition animation.
        /// </summary>
        private void RestartActivity()
        {
            try
            {
                this.StartActivity(this.Intent);
                this.Finish();
                OverridePendingTransition(0, 0);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Clears both lifecycle flags each time the activity pauses, before the base call.
        /// </summary>
        protected override void OnPause()
        {
            bOnCreate = false;

            bOnResult = false;

            base.OnPause();
        }






        /// <summary>
        /// Applies one predefined attribute value to every listed equipment of the given type.
        /// Attributes are gathered from all revisions that match the centre, type, date (UTC),
        /// periodicity, zone and code, and shown in a combo dialog. Apply asks for confirmation,
        /// then writes the value on a background task behind a progress bar.
        /// </summary>
        private void SeleccionarAtributoAplicarValorRevision(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<Revision> oListaRevisiones = oRevisionNE.GetRevisionesCentroPorIds(oRevisionPlanificada.IdObjCentro, pTipoEquipamiento.IdObjeto, oRevisionPlanificada.FechaPrevista.ToUniversalTime(), oRevisionPlanificada.IdObjPeriodicidad, oZonaDetalleRevision.IdObjZona, oRevisionPlanificada.Codigo);

                Dialog dialogComboCampos;

                // Rotation is locked while the dialogs are open. The cancel buttons and the end of
                // the background apply each release it.
                Global.FijarRotacion(this);


                dialogComboCampos = new TelratorDialog(this);
                dialogComboCampos.SetTitle("Telrator");
                dialogComboCampos.SetCancelable(true);
                List<AtributoRevision> listAtrib = oAtributoRevisionNE.GetAll(oListaRevisiones, "IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), "Orden Asc", true, true);

                // The combo layout is set, and its contents loaded, only when at least one
                // attribute exists.
                if (listAtrib.Count > 0)
                {
                    dialogComboCampos.SetContentView(Resource.Layout.CalificarAtributoRevisionCombo);
                    CargarComboDialogAtributoRevision(listAtrib, dialogComboCampos);
                }

                Button btnAplicar = (Button)dialogComboCampos.FindViewById(Resource.Id.btnAplicarCampo);

                btnAplicar.Click += (a, b) =>
                {
                    try
                    {
                        Global.FijarRotacion(this);

                        Dialog dialogConfirmacion = new TelratorDialog(this);
                        dialogConfirmacion.SetTitle("Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.ConfirmacionNuevoEq);
                        TextView ctrlMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtContenido);
                        ctrlMensaje.Text = "¿Seguro quiere cambiar el valor del atributo a todos los equipos?";

                        Button btnOkMensaje = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnOk);

                        btnOkMensaje.Click += (c, i) =>
                        {
                            try
                            {

                                dialogConfirmacion.Dismiss();

                                // The equipment list is reloaded from the adapter at confirm time,
                                // so the progress bar's maximum is the current item count.
                                oListaEquipos = oAdapter.GetEquipamientos();


                                string mensaje_error = "";

                                bool aplicar_todos = false;

                                // The chosen attribute and value are read from fields at the
                                // moment of confirmation. With no value selected, nothing is
                                // applied.
                                if (oValorPredefinidoSeleccionado != null)
                                {

                                    CrearProgressBar("Telrator", "Aplicando valor de atributo a todos los equipos, por favor espere...", oListaEquipos.Count, true, true);

                                    // The apply runs off the UI thread. Its result and error text
                                    // are captured locals, read in the continuation once the task
                                    // has finished.
                                    Task.Factory.StartNew(() => {

                                        aplicar_todos = AplicarValorAtributoTodos(oAtributoSeleccionado, oValorPredefinidoSeleccionado.Valor, ref mensaje_error);

                                    }).ContinueWith((task) =>
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            FinalizarProgressBar();

                                            // On success, the combo dialog closes. On failure it
                                            // stays open and the error text is shown.
                                            if (aplicar_todos)
                                            {
                                                FinAplicarValorAtributoTodos();

                                                if (dialogComboCampos != null)
                                                {
                                                    dialogComboCampos.Dismiss();
                                                }
                                            }
                                            else {
                                                Consola.MostrarMensaje(mensaje_error, "Telrator");
                                            }                                            

                                            Global.QuitarFijacionRotacion(this);
                                        });

                                    });


                                }
                            }
                            catch (Exception)
                            {
                            }
                        };

                        Button btnCancelarMensaje = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);

                        btnCancelarMensaje.Click += (c, i) =>
                        {
                            Global.QuitarFijacionRotacion(this);
                            dialogConfirmacion.Dismiss();
                            return;
                        };

                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");

                    }
                };

                Button btnCancelar = (Button)dialogComboCampos.FindViewById(Resource.Id.btnCancelarCampo);

                btnCancelar.Click += (a, b) =>
                {
                    Global.QuitarFijacionRotacion(this);
                    dialogComboCampos.Dismiss();
                };

                dialogComboCampos.Show();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Handles leaving the screen. It builds an "actualizar" result with the zone and system
        /// ids, a change flag and the "restaurada" value echoed back as "restaurar". It then either
        /// asks whether to keep viewing the current equipment group or goes straight to
        /// GuardarASalir.
        /// </summary>
        private void clickVolver()
        {
            try
            {
                Negocio.Global.StartClock("Iniciar salir de sistema de revision");

                SincroTimer.Activado = false;

                Data.DataService.PermitirGuardar = true;

                Intent intent = new Intent();
                intent.SetAction("actualizar");
                intent.PutExtra("idZonaActualizar", oZonaDetalleRevision.IdObjZona);
                intent.PutExtra("idSistemaActualizar", oTipoEquipamientoSistema.IdObjeto);

                if (oAdapter != null)
                {
                    // Once bHuboCambios is true it stays true; the adapter is asked only while it
                    // is false.
                    if (!bHuboCambios)
                    {
                        bHuboCambios = oAdapter.HuboCambios();
                    }
                }

                if (bHuboCambios)
                {
                    intent.PutExtra("HuboCambios", 1);

                    // Also raises the static change flag of DetalleRevisionListViewAdapter.
                    if (DetalleRevisionListViewAdapter.TieneCambios != true)
                    {
                        DetalleRevisionListViewAdapter.TieneCambios = true;
                    }
                }
                else
                {
                    intent.PutExtra("HuboCambios", 0);
                }
                intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                SetResult(Result.Ok, intent);


                // A non-zero intConjunto means a group is being viewed. "Si" returns its id, "No"
                // returns -1 and forces HuboCambios to 1, and with no group 0 is returned.
                if (intConjunto != 0)
                {
                    GrupoEquipamiento oGrupoEquipamiento = null;
                    oGrupoEquipamiento = oGrupoEquipamientoNE.GetByID(intConjunto.ToString());

                    Dialog dialogConfirmacion = new TelratorDialog(this);
                    dialogConfirmacion.SetTitle("Telrator");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.ConfirmacionNuevoEq);
                    TextView ctrlMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtContenido);
                    ctrlMensaje.Text = "¿Quiere seguir visualizando el conjunto " + oGrupoEquipamiento.Codigo + "?";

                    Button btnOkSeguir = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnOk);
                    btnOkSeguir.SetText("Si", TextView.BufferType.Normal);

                    btnOkSeguir.Click += (a, b) =>
                    {
                        intent.PutExtra("idConjunto", intConjunto);
                        GuardarASalir(intent);
                        dialogConfirmacion.Dismiss();
                    };

                    Button btnCancelarSeguir = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);
                    btnCancelarSeguir.SetText("No", TextView.BufferType.Normal);

                    btnCancelarSeguir.Click += (a, b) =>
                    {
                        intent.PutExtra("idConjunto", -1);
                        intent.PutExtra("HuboCambios", 1);
                        GuardarASalir(intent);
                        dialogConfirmacion.Dismiss();
                    };

                    dialogConfirmacion.Show();
                }
                else
                {
                    intent.PutExtra("idConjunto", 0);
                    GuardarASalir(intent);
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Thin wrapper that closes the progress bar.
        /// </summary>
        private void CerrarProgressBar()
        {
            FinalizarProgressBar();
        }

        /// <summary>The save on leaving failed: the progress bar closes and the screen stays open,
        /// with the zone still to sync.</summary>
        private void FinalizarProgressBarFallaGuardado(bool pRequiereSincronizarZona)
        {
            FinalizarProgressBar();
            Global.QuitarFijacionRotacion(this);
            Consola.MostrarMensaje("No se han podido guardar los cambios. Vuelva a intentarlo.", "Telrator", 0, true);
        }

        /// <summary>
        /// Saves and closes the screen. Nothing is saved unless there are revision changes,
        /// installation mode is on, or general changes exist. When syncing on exit (or in
        /// installation mode), Guardar runs on a background task after any running synchronisation
        /// is awaited. A success finishes the activity after a 500 ms delay; a failure leaves it
        /// open. Without syncing, the activity is disposed and finished at once, with
        /// RequiereSincronizarZona false and an empty date.
        /// </summary>
        private async void GuardarASalir(Intent pIntentActividad)
        {
            bool bResultadoGuardar = false;
            string mensaje_guardar = "";

            bool bRequiereSincronizarZona = true;

            DateTimeOffset? dFechaUltimaSincronizacion = null;
            
            try
            {
                if (DataProvider.ExistenCambiosRevision() || _bModoEquiposInstalacion || DetalleRevisionListViewAdapter.TieneCambiosGeneral)
                {

                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {
                        try
                        {
                            // In normal mode, revision changes are first written to the local
                            // changes file.
                            GestorArchivos.GuardarArchivoCambiosRevision(0, true);


                            Negocio.Global.StopClock("Fin guardar cambios de revision en local (offline)", true);

                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarMensaje(ex.Message, "");
                        }

                        Data.DataService.PermitirGuardar = true;
                        // Re-registers the current file's data set under its id. Remove comes
                        // first so that Add cannot fail on a key that already exists.
                        string sGenerarTokenSyncro = GestorArchivos.IDArchivoRevision;
                        GestorArchivos.dicArchivosRevision.Remove(sGenerarTokenSyncro);
                        GestorArchivos.dicArchivosRevision.Add(sGenerarTokenSyncro, GestorArchivos.ArchivoDatRevision.Ds);

                    }

                    if (pIntentActividad != null)
                    {
                        pIntentActividad.PutExtra("HuboCambios", 1);

                        if (DetalleRevisionListViewAdapter.TieneCambios != true)
                        {
                            DetalleRevisionListViewAdapter.TieneCambios = true;
                        }
                    }

                    // The progress bar and rotation lock are used only while the sync client is
                    // connected and a sync on exit applies.
                    if (!Sincronizacion.SyncroServiceCliente.Desconectado)
                    {
                        if (DataProvider.SincronizarAlSalirRevision || _bModoEquiposInstalacion || DetalleRevisionListViewAdapter.TieneCambiosGeneral)
                        {
                            Global.FijarRotacion(this);

                            CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...", 0);
                        }
                    }



                    if (DataProvider.SincronizarAlSalirRevision || _bModoEquiposInstalacion)
                    {

                        await Global.EsperarTareaSincronizacion();

                        await Task.Factory.StartNew(() =>
                        {
                            // The third argument is true in installation mode or when general
                            // changes exist. Both ref locals are filled by Guardar.
                            bResultadoGuardar = Guardar(ref bRequiereSincronizarZona, ref dFechaUltimaSincronizacion, _bModoEquiposInstalacion || DetalleRevisionListViewAdapter.TieneCambiosGeneral);
                        }).ContinueWith((task) =>
                        {
                            RunOnUiThread(() =>
                            {
                                // Runs on the UI thread after Guardar, paired with the earlier
                                // wait for a running synchronisation.
                                Global.FinalizarTareaSincronizacion();
                                mensaje_guardar = DataProvider.Mensaje;

                                if (bResultadoGuardar)
                                {
                                    // The Handler is created inside RunOnUiThread, so the delayed
                                    // close runs on the UI thread.
                                    HiloAuxiliar.HiloAux = new Handler();

                                    HiloAuxiliar.HiloAux.PostDelayed(() =>
                                    {
                                        if (this != null)
                                        {
                                            CerrarProgressBar();

                                            // The last-sync date is set to the current time here,
                                            // replacing whatever Guardar wrote into it.
                                            dFechaUltimaSincronizacion = DateTimeOffset.Now;

                                            Global.QuitarFijacionRotacion(this);

                                            if (pIntentActividad != null)
                                            {
                                                // Sync details are returned only when sync on exit
                                                // is enabled. An installation-mode save without it
                                                // returns just HuboCambios.
                                                if (DataProvider.SincronizarAlSalirRevision == true)
                                                {
                                                    pIntentActividad.PutExtra("RequiereSincronizarZona", bRequiereSincronizarZona);

                                                    pIntentActividad.PutExtra("FechaUltimaSincronizacion", dFechaUltimaSincronizacion.ToString());
                                                }
                                            }

                                            Dispose(true);

                                            this.Finish();

                                        }

                                    }, 500);
                                }
                                else
                                {
                                    // On failure the progress bar closes, rotation is released and
                                    // the user is told to retry. The activity stays open.
                                    bRequiereSincronizarZona = true;
                                    FinalizarProgressBarFallaGuardado(bRequiereSincronizarZona);
                                }

                            });

                        });

                    }
                    else
                    {
                        Dispose(true);

                        pIntentActividad.PutExtra("RequiereSincronizarZona", false);

                        pIntentActividad.PutExtra("FechaUltimaSincronizacion", "");

                        this.Finish();
                    }
                }
                else
                {

                    Dispose(true);

                    pIntentActividad.PutExtra("RequiereSincronizarZona", false);

                    pIntentActividad.PutExtra("FechaUltimaSincronizacion", "");

                    this.Finish();
                }
            }
            catch (Exception)
            {
            }
        }







        /// <summary>
        /// The selected equipment is read from the Tag of the row's camera icon, and its own Tag
        /// holds the position stored in posicion_actual. Adapter selection uses the list position.
        /// </summary>
        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                if (oAdapter != null)
                {
                    View v = e.View;
                    if (v != null)
                    {
                        oEquipamientoSelected = (Equipamiento)v.FindViewById<ImageView>(Resource.Id.imgIconCamera).Tag;
                        if (oEquipamientoSelected != null)
                        {
                            int posicion = (int)oEquipamientoSelected.Tag;
                            oAdapter.SetSelectedItem(e.Position, false, false);
                            posicion_actual = posicion;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In normal mode, a long press opens the review of the pressed equipment. In the other
        /// modes it opens the add screen with that equipment's id and no revision.
        /// </summary>
        void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                if (oAdapter != null)
                {
                    View v = e.View;
                    if (v != null)
                    {
                        oEquipamientoSelected = (Equipamiento)v.FindViewById<ImageView>(Resource.Id.imgIconCamera).Tag;
                        if (oEquipamientoSelected != null)
                        {
                            int posicion = (int)oEquipamientoSelected.Tag;
                            oAdapter.SetSelectedItem(e.Position, false, false);

                            if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                            {
                                oAdapter.EntrarARevisarEquipo(oEquipamientoSelected);
                            }
                            else
                            {
                                AbrirPantallaAgregarEquipo(null, oEquipamientoSelected.IdObjeto, oTipoEquipamiento);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }

        }
    }
}
