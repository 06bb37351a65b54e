/*
 * Handles the materials button of the revision-detail screen, reloads the expandable
 * revision-detail list, and closes the screen from the signing dialog. When the adapter is
 * editable, the button first checks the revision's work state. It then tries to connect. Online,
 * it syncs a fixed set of tables on a background task and opens ListadoMaterialesGeneralPrevision
 * from the UI thread. Offline, it opens that screen at once. CargarListaDetalleRevision refreshes
 * the adapter and re-expands the groups recorded in
 * DetalleRevisionListViewAdapter.dicGruposExpandidos, which its GroupExpand handler fills in turn.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Datos;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        /// <summary>
        /// Does nothing when the adapter is not editable. The whole body sits in a try with an
        /// empty catch, so any failure, including an awaited cancellation of tokenTask, ends the
        /// click silently.
        /// </summary>
        private async void BtnMaterialesGeneral_Click(object sender, EventArgs e)
        {
            try
            {
                if (oAdapter.Editable)
                {
                    // The check only applies when OrdenSAP holds a real order. For null, "" or "0"
                    // it is skipped. Otherwise the user is warned and the method stops unless
                    // VerificarTrabajando reports the revision's work as started.
                    if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !Negocio.NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                    {
                        Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad", "", 0, true, false, false, false);
                        return;
                    }
                    Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                    // The result of Conectar is read through DataProvider.Desconectado, which
                    // picks between syncing first and opening the listing directly.
                    if (!DataProvider.Desconectado)
                    {
                        // The GPS sync timer is switched off before the materials sync begins.
                        SincroTimerGPS.Activado = false;
                        string mensaje_sincronizacion = "";
                        string mensaje_privolor = "";
                        double dPorcSincro = 0;
                        // Waits for any running sync before IniciarTarea.
                        // FinalizarTareaSincronizacion in the finally block below closes this
                        // pair, whatever the outcome.
                        await Global.EsperarTareaSincronizacion();
                        IniciarTarea();

                        // Limits IniciarActualizarLista to these five table names instead of a
                        // full sync.
                        List<string> oLista = new List<string>();
                        oLista.Add("RegistroEliminado");
                        oLista.Add("TablaSincronizar");
                        oLista.Add("MaterialRevisionGeneral");
                        oLista.Add("MaterialPrevisionEntidad");
                        oLista.Add("MaterialPrevisionEntidadListado");

                        // Rotation is fixed before the progress bar is shown for the length of the
                        // sync.
                        Global.FijarRotacion(this);
                        UIHelper.CrearProgressBar("Telrator", "Sincronizando materiales. Por favor espere...", 0, false, false, "Ocultar");
                        // The sync runs on a pool thread. The three ref locals are captured by the
                        // lambda, so the continuation reads the values the sync left in them.
                        await System.Threading.Tasks.Task.Factory.StartNew<bool>(() =>
                        {
                            return Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, oLista);
                        }, tokenTask).ContinueWith(task =>
                        {
                            // The continuation runs off the UI thread, so progress-bar and
                            // activity work is posted back with RunOnUiThread.
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    // Errors while reporting the sync result are swallowed, so the
                                    // finally block still releases the sync and opens the listing.
                                    Global.FinIniciarSincronizar(mensaje_sincronizacion, mensaje_privolor, dPorcSincro, false);

                                    UIHelper.FinalizarProgressBar();
                                }
                                catch (System.Exception)
                                {
                                }
                                finally
                                {

                                    Global.FinalizarTareaSincronizacion();

                                    try
                                    {
                                        Intent oIntentMaterialesGeneral = new Intent();
                                        List<string> columnas = new List<string>();
                                        List<string> columnasAlias = new List<string>();
                                        // Replaces the empty Intent created above with one aimed
                                        // at ListadoMaterialesGeneralPrevision.
                                        oIntentMaterialesGeneral = new Intent(this.BaseContext, typeof(ListadoMaterialesGeneralPrevision));
                                        columnas.Add("IdObjProducto");
                                        columnas.Add("Articulo");
                                        // Columnas and ColumnasAlias pair up by index. For
                                        // example, IdObjProducto is shown as "Articulo" and
                                        // Articulo as "Descripcion".
                                        columnas.Add("^UnidadesPrevistas");
                                        columnas.Add("^UnidadesConsumidas");
                                        columnasAlias.Add("Articulo");
                                        columnasAlias.Add("Descripcion");
                                        columnasAlias.Add("Unidades Previstas");
                                        columnasAlias.Add("Unidades Consumidas");
                                        oIntentMaterialesGeneral.PutStringArrayListExtra("Columnas", columnas);
                                        oIntentMaterialesGeneral.PutStringArrayListExtra("ColumnasAlias", columnasAlias);
                                        oIntentMaterialesGeneral.PutExtra("IdTipoListado", (int)ListadoMaterialesGeneral.Tipo.PrevisionRevisionCabecera);
                                        oIntentMaterialesGeneral.PutExtra("IdSubTipoListado", (int)ListadoMaterialesGeneral.SubTipo.PrevisionRevisionCabecera);
                                        oIntentMaterialesGeneral.PutExtra("IdRevision", oRevision.IdObjeto);
                                        oIntentMaterialesGeneral.PutExtra("CodigoRevision", oRevision.Codigo);
                                        oIntentMaterialesGeneral.PutExtra("IdRevisionEquipo", 0);
                                        oIntentMaterialesGeneral.PutExtra("CodigoRevision", oRevision.Codigo);
                                        oIntentMaterialesGeneral.PutExtra("IdZonaDetalle", "0");
                                        oIntentMaterialesGeneral.PutExtra("IdZona", 0);
                                        oIntentMaterialesGeneral.PutExtra("IdEquipo", 0);
                                        // Single quotes in the code are doubled before being
                                        // embedded. A code O'B gives CodigoTrabajo='O''B', and a
                                        // null code gives CodigoTrabajo=''.
                                        oIntentMaterialesGeneral.PutExtra("Filtro", "CodigoTrabajo='" + (oRevision.Codigo ?? "").Replace("'", "''") + "'");
                                        oIntentMaterialesGeneral.PutExtra("Orden", "IdObjeto Desc");
                                        oIntentMaterialesGeneral.PutExtra("Titulo", "Previsiones y consumos de Materiales");
                                        oIntentMaterialesGeneral.PutExtra("SeleccionMultiple", false);
                                        this.StartActivity(oIntentMaterialesGeneral);

                                        try
                                        {
                                            // Zero resources remove the transition animation. A
                                            // failure here is ignored because the listing has
                                            // already been started.
                                            OverridePendingTransition(0, 0);
                                        }
                                        catch (Exception) { }
                                    }
                                    catch (Exception ex3)
                                    {

                                        // A failure to build or start the listing is only logged,
                                        // and the user stays on this screen.
                                        Datos.Consola.WriteLine("Error al abrir materiales generales: " + ex3.Message);

                                    }

                                }
                            });
                        }, tokenTask);
                    }
                    else
                    {
                        // The offline path opens the same listing with the same extras, without
                        // waiting for a sync.
                        Intent oIntentMaterialesGeneral = new Intent();
                        List<string> columnas = new List<string>();
                        List<string> columnasAlias = new List<string>();
                        oIntentMaterialesGeneral = new Intent(this.BaseContext, typeof(ListadoMaterialesGeneralPrevision));
                        columnas.Add("IdObjProducto");
                        columnas.Add("Articulo");
                        columnas.Add("^UnidadesPrevistas");
                        columnas.Add("^UnidadesConsumidas");
                        columnasAlias.Add("Articulo");
                        columnasAlias.Add("Descripcion");
                        columnasAlias.Add("Unidades Previstas");
                        columnasAlias.Add("Unidades Consumidas");
                        oIntentMaterialesGeneral.PutStringArrayListExtra("Columnas", columnas);
                        oIntentMaterialesGeneral.PutStringArrayListExtra("ColumnasAlias", columnasAlias);
                        oIntentMaterialesGeneral.PutExtra("IdTipoListado", (int)ListadoMaterialesGeneral.Tipo.PrevisionRevisionCabecera);
                        oIntentMaterialesGeneral.PutExtra("IdSubTipoListado", (int)ListadoMaterialesGeneral.SubTipo.PrevisionRevisionCabecera);
                        oIntentMaterialesGeneral.PutExtra("IdRevision", oRevision.IdObjeto);
                        oIntentMaterialesGeneral.PutExtra("IdRevisionEquipo", 0);
                        oIntentMaterialesGeneral.PutExtra("CodigoRevision", oRevision.Codigo);
                        oIntentMaterialesGeneral.PutExtra("IdZonaDetalle", "0");
                        oIntentMaterialesGeneral.PutExtra("IdZona", 0);
                        oIntentMaterialesGeneral.PutExtra("IdEquipo", 0);
                        oIntentMaterialesGeneral.PutExtra("Filtro", "CodigoTrabajo='" + (oRevision.Codigo ?? "").Replace("'", "''") + "'");
                        oIntentMaterialesGeneral.PutExtra("Orden", "IdObjeto Desc");
                        oIntentMaterialesGeneral.PutExtra("Titulo", "Previsiones y consumos de Materiales");
                        oIntentMaterialesGeneral.PutExtra("SeleccionMultiple", false);
                        this.StartActivity(oIntentMaterialesGeneral);

                        try
                        {
                            OverridePendingTransition(0, 0);
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Passes the event args to LongClick.
        /// </summary>
        private void LstDetalleRevision_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            LongClick(e);
        }

        /// <summary>
        /// Posts all work to the UI thread, so callers on any thread can reload the list.
        /// </summary>
        private void CargarListaDetalleRevision()
        {
            RunOnUiThread(() =>
            {
                try
                {
                    oAdapter.Editable = bEditable;
                    oAdapter.IdObjFamilia = IdObjFamilia;
                    lstDetalleRevision = FindViewById<ExpandableListView>(Resource.Id.lstDetalleRevision);
                    // Removing before adding keeps a single layout handler attached across
                    // reloads.
                    lstDetalleRevision.ViewTreeObserver.GlobalLayout -= Global.OnGlobalLayoutWithPosition;
                    lstDetalleRevision.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;
                    // With pending changes the adapter reloads for the current zone, and its
                    // return value decides bBloquearCierre. Without changes, only the existing
                    // views are redrawn.
                    if (DetalleRevisionListViewAdapter.TieneCambios)
                    {
                        int idZonaActual = DetalleRevisionListViewAdapter.idZonaActual;
                        bBloquearCierre = oAdapter.ActualizarLista(oRevision, 0, 0, false, idZonaActual);

                    }
                    else
                    {
                        oAdapter.NotifyDataSetChanged();
                        lstDetalleRevision.RefreshDrawableState();
                        lstDetalleRevision.Invalidate();
                    }

                    lstDetalleRevision.SetAdapter(oAdapter);
                    // The handler is removed before being added, so repeated loads keep a single
                    // LongClick per long press.
                    lstDetalleRevision.ItemLongClick -= LstDetalleRevision_ItemLongClick;
                    lstDetalleRevision.ItemLongClick += LstDetalleRevision_ItemLongClick;
                    // Records each expanded group. Remove on an absent key does nothing, so the
                    // following Add never meets a duplicate key. If the dictionary is null, the
                    // catch absorbs the failure.
                    lstDetalleRevision.GroupExpand += (object sender, ExpandableListView.GroupExpandEventArgs e) =>
                    {
                        try
                        {

                            DetalleRevisionListViewAdapter.dicGruposExpandidos.Remove(e.GroupPosition);
                            DetalleRevisionListViewAdapter.dicGruposExpandidos.Add(e.GroupPosition, 1);
                        }
                        catch (System.Exception) { }
                    };

                    oAdapter.NotifyDataSetChanged();
                    while (!oAdapter.AreAllItemsEnabled()) { }
                    // Group 0 is expanded on every load, before the remembered groups.
                    lstDetalleRevision.ExpandGroup(0);

                    if (DetalleRevisionListViewAdapter.dicGruposExpandidos != null)
                    {
                        // The keys are copied first because each ExpandGroup raises GroupExpand,
                        // which removes and re-adds the same key. Doing that while enumerating the
                        // dictionary itself would throw.
                        List<int> oListaGruposExpandir = new List<int>();
                        foreach (int IdGroup in DetalleRevisionListViewAdapter.dicGruposExpandidos.Keys)
                        {
                            oListaGruposExpandir.Add(IdGroup);
                        }
                        foreach (int IdGroup in oListaGruposExpandir)
                        {
                            lstDetalleRevision.ExpandGroup(IdGroup);
                        }
                    }

                    // -1 means no extra group was requested.
                    int grupoExpandir = DetalleRevisionListViewAdapter.GrupoExpandir;
                    if (grupoExpandir != -1)
                    {
                        lstDetalleRevision.ExpandGroup(grupoExpandir);
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure while loading is logged, and the list is left as it stands.
                    Consola.WriteLine("Da un error lista " + ex.Message);

                }
            });
        }

        /// <summary>
        /// Closes the revision after the signing text is confirmed. An automatic stop is registered
        /// only when neither the installation-equipment mode nor the corrective-equipment mode is
        /// active.
        /// </summary>
        private void OnMostrarTextoFirmar(object a, EventArgs b)
        {
            if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
            {
                ControlActividad.RegistrarParadaAutomatico(this);
            }
            SetearParametrosActualizarLista();

            // Dispose runs before the result is set and before Finish.
            Dispose();

            // In corrective mode, the caller receives Result.Ok with "restaurar" copied from this
            // activity's "restaurada" extra, which defaults to 0.
            if (_bModoEquiposCorrectivo)
            {
                Intent oIntent = new Intent();
                oIntent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                this.SetResult(Result.Ok, oIntent);
            }

            if (oAdapter != null)
            {
                // The adapter is cleared only when it exists.
                oAdapter.Clear();
            }
            Finish();
        }

        /// <summary>
        /// Cancelling the signing dialog releases the rotation lock and dismisses the dialog,
        /// leaving the activity open.
        /// </summary>
        private void OnResetearValoresFirmar(object a, EventArgs b)
        {
            Global.QuitarFijacionRotacion(this);
            dialogTextoFirmar.Dismiss();
        }



    }
}
