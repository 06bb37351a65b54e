/*
 * Loads, filters, sorts and displays the technician's planned revisions, and drives this
 * activity's options menu and custom action bar. FiltrarListaRevisiones either reloads revisions
 * or, during a sync with both dates set, reuses the cached oListRevisiones. It may widen the date
 * range to the data's span and refresh the title through configureActionBar, then filters by
 * centre, state and dates, sorts, hands the list to the adapter and stores it back in
 * oListRevisiones. The filter menu action builds its centre list from that cached list, so it
 * reflects the last filter run. oConfig.RequierePlanificacionTrabajoTecnico switches between
 * in-memory state filters sorted by planned date and delegated filtering sorted by planner start
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Graphics;
using System.Data;
using AndroidX.Core.Content;
using Android;

using Entidades;
using Negocio;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Activity, ILocationListener
    {
        /// <summary>
        /// idCentro null or empty means every centre, and estado picks one of six state filters (0
        /// to 5). sincronizando reuses the cached list unless a bound is unset, actualizar_fechas
        /// forces the range to be recomputed from the data, and rotando suppresses the empty-result
        /// reset and message. Dates are compared by day only.
        /// </summary>
        private void FiltrarListaRevisiones(int[] idCentro, DateTime dFechaDesde, DateTime dFechaHasta, int estado, bool rotando = false, bool sincronizando = false, bool actualizar_fechas = false)
        {
            try
            {
                // Without an adapter nothing happens at all: the dates, title and oListRevisiones
                // keep their previous values.
                if (adapter != null)
                {
                    // The requested range becomes current first, and is overwritten only if the
                    // range is recomputed below.
                    dFechaDesdeActual = dFechaDesde;
                    dFechaHastaActual = dFechaHasta;
                    List<RevisionPlanificadaTecnico> collRevisionesAux = null;
                    List<RevisionPlanificadaTecnico> collRevisiones = new List<RevisionPlanificadaTecnico>();

                    // A bound rendering as "01/01/0001" counts as unset, and it forces a fresh
                    // load even during a sync so that a real range can be derived from the data.
                    if (!sincronizando || dFechaDesde.ToShortDateString2() == "01/01/0001" || dFechaHasta.ToShortDateString2() == "01/01/0001")
                    {
                        // The config flag, the stored filter string strFiltroRevisiones and an
                        // ascending planned-date order are all passed to the load.
                        collRevisionesAux = oRevisionPlanificadaNE.GetAll(dFechaDesde, dFechaHasta, oConfig.RequierePlanificacionTrabajoTecnico, strFiltroRevisiones, "FechaPlanificada ASC");
                        // The range is recomputed only when rows came back; with an empty result
                        // the passed dates stay as they were, so an unset bound remains unset.
                        if ((actualizar_fechas || dFechaDesde.ToShortDateString2() == "01/01/0001" || dFechaHasta.ToShortDateString2() == "01/01/0001") && collRevisionesAux.Count > 0)
                        {
                            DateTime minDate;
                            DateTime maxDate;
                            // Both bounds are seeded from the first row so the scan below only
                            // ever moves them outward.
                            minDate = collRevisionesAux[0].FechaPlanificada.Date;
                            maxDate = collRevisionesAux[0].FechaPlanificada.Date;

                            if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                            {
                                foreach (RevisionPlanificadaTecnico rev in collRevisionesAux)
                                {
                                    // The full timestamp is compared but only its day is kept: a
                                    // revision at 10:30 on the current max day compares greater
                                    // yet reassigns the same midnight value, so the result is
                                    // unchanged.
                                    if (rev.FechaPlanificada > maxDate)
                                    {
                                        maxDate = rev.FechaPlanificada.Date;
                                    }
                                    if (rev.FechaPlanificada < minDate)
                                    {
                                        minDate = rev.FechaPlanificada.Date;
                                    }
                                }
                            }
                            else
                            {
                                // With planner scheduling on, the range comes from this
                                // technician's planner entries linked to document type 100 rather
                                // than from the revisions. Field<int> throws on a DBNull cell.
                                // A null table, or no matching entry, keeps the first-row dates.
                                DataTable dtPlanificacionTrabajoTecnico = oPlanificarTrabajoTecnicoNE.GetDataTable();
                                if (dtPlanificacionTrabajoTecnico != null)
                                {
                                    // The minimum planner start day and the maximum planner end
                                    // day give the range, which may be narrower or wider than the
                                    // span of the revisions themselves.
                                    minDate = dtPlanificacionTrabajoTecnico.AsEnumerable()
                                                                           .Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(100))
                                                                           .Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                                                           .Select(f => f.Field<DateTime>("fechahorainicio").Date)
                                                                           .DefaultIfEmpty(minDate)
                                                                           .Min();

                                    maxDate = dtPlanificacionTrabajoTecnico.AsEnumerable()
                                                                           .Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(100))
                                                                           .Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                                                           .Select(f => f.Field<DateTime>("fechahorafin").Date)
                                                                           .DefaultIfEmpty(maxDate)
                                                                           .Max();
                                }

                            }
                            // The derived span replaces the requested one, so later calls see the
                            // widened range as current.
                            dFechaDesdeActual = minDate;
                            dFechaHastaActual = maxDate;

                            // Quoting the slashes makes them literal, so the text is dd/MM/yyyy
                            // whatever date separator the current culture uses.
                            fechamin = minDate.ToString("dd'/'MM'/'yyyy");
                            fechamax = maxDate.ToString("dd'/'MM'/'yyyy");
                            dFechaDesdeAux = fechamin;
                            dFechaHastaAux = fechamax;
                            // This produces a title of the form "[ dd/MM/yyyy - dd/MM/yyyy ]",
                            // which configureActionBar reads, so titulofiltro must be set before
                            // that call.
                            titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                            configureActionBar();
                            // The parameters are reassigned because the filter lambdas below
                            // capture dFechaDesde and dFechaHasta, so they now test against the
                            // recomputed span.
                            dFechaDesde = dFechaDesdeActual;
                            dFechaHasta =dFechaHastaActual;
                        }
                    }
                    else
                    {
                        // A sync pass narrows the previously displayed list instead of reloading,
                        // so a revision excluded by the last filter cannot reappear here.
                        collRevisionesAux = oListRevisiones;
                    }

                    collRevisiones.Clear();
                    IEnumerable<RevisionPlanificadaTecnico> collFiltroCentro = null;
                    // An empty selection is normalised to null so that "no centres chosen" means
                    // all centres rather than matching none.
                    if (idCentro != null && idCentro.Length == 0)
                    {
                        idCentro = null;
                    }
                    if (idCentro != null)
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            // Each Where is lazy and only runs when enumerated further down. An
                            // estado outside 0 to 5 matches no case and leaves collFiltroCentro
                            // null, so the unfiltered list passes through.
                            switch (estado)
                            {
                                case 0://Todos los estados
                                    // Both bounds are inclusive on the day, so a revision at 23:59
                                    // on dFechaHasta's day is still kept.
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date);
                                    break;
                                case 1://Pendientes
                                    // Pending means not started (EstadoAvance 0) and neither
                                    // closed nor pre-closed.
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.EstadoAvance.Equals(0)
                                                                                                && oRevision.Cerrado.Equals((byte)0)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 2://No Cerrados
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.Cerrado.Equals((byte)0)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 3://Finalizados
                                    // Finished requires EstadoAvance 1 and not pre-closed, but
                                    // ignores Cerrado, so closed revisions can appear here as well
                                    // as under Cerrados.
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.EstadoAvance.Equals(1)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 4://Precerradas
                                    // The states overlap: a revision with both PreCerrado and
                                    // Cerrado set to 1 matches both case 4 and case 5.
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.PreCerrado.Equals((byte)1));
                                    break;
                                case 5://Cerrados
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => idCentro.Contains(oRevision.IdObjCentro)
                                                                                                && oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.Cerrado.Equals((byte)1));
                                    break;
                            }
                        }
                        else
                        {
                            // With planner scheduling on, filtering is delegated and
                            // collFiltroCentro stays null, so the result is taken from
                            // collRevisionesAux below.
                            collRevisionesAux = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan<RevisionPlanificadaTecnico>(collRevisionesAux, idCentro, estado, dFechaDesde, dFechaHasta);
                        }
                    }
                    else
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (estado)
                            {
                                case 0://Todos los estados
                                    // This branch uses the same state rules as above without the
                                    // centre test.
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date);
                                    break;
                                case 1://Pendientes
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.EstadoAvance.Equals(0)
                                                                                                && oRevision.Cerrado.Equals((byte)0)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 2://No cerrados
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.Cerrado.Equals((byte)0)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 3://Finalizados
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.EstadoAvance.Equals(1)
                                                                                                && oRevision.PreCerrado.Equals((byte)0));
                                    break;
                                case 4://Precerradas
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.PreCerrado.Equals((byte)1));
                                    break;
                                case 5://Cerrados
                                    collFiltroCentro = collRevisionesAux.Where(oRevision => oRevision.FechaPlanificada.Date >= dFechaDesde.Date
                                                                                                && oRevision.FechaPlanificada.Date <= dFechaHasta.Date
                                                                                                && oRevision.Cerrado.Equals((byte)1));
                                    break;
                            }
                        }
                        else
                        {
                            // Here idCentro is always null, so the delegated filter receives no
                            // centre restriction.
                            collRevisionesAux = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan<RevisionPlanificadaTecnico>(collRevisionesAux, idCentro, estado, dFechaDesde, dFechaHasta);
                        }
                    }

                    //Obtenemos los datos del adaptador de revisiones filtrados por los criterios seleccionados
                    if (collFiltroCentro != null)
                    {
                        // Enumerating the filter here is what actually runs the deferred Where
                        // against the captured bounds.
                        foreach (var oActuacion in collFiltroCentro)
                        {
                            collRevisiones.Add(oActuacion);
                        }
                    }
                    else
                    {
                        // This is a reference assignment; during a sync it makes collRevisiones
                        // the same list object as oListRevisiones.
                        collRevisiones = collRevisionesAux;
                    }
                    //Si se requiere planificación del trabajo del técnico ordenamos por la fecha del planificador
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 1)
                    {
                        // Each revision's sort key is the earliest fechahorainicio among this
                        // technician's planner rows whose CodigoDocumentoVinculado equals the
                        // revision's Codigo. Precondition: every listed revision must have such a
                        // row, because Min on an empty sequence throws and that reaches the catch
                        // below.
                        DataTable dtPlanificacionTrabajoTecnico = oPlanificarTrabajoTecnicoNE.GetDataTable();
                        List<Trabajo> Trabajos = new List<Trabajo>();
                        foreach (RevisionPlanificadaTecnico oRevision in collRevisiones)
                        {
                            DateTime fecha = dtPlanificacionTrabajoTecnico.AsEnumerable()
                                                                  .Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && f.Field<string>("CodigoDocumentoVinculado").Equals(oRevision.Codigo))
                                                                  .Select(f => f.Field<DateTime>("fechahorainicio"))
                                                                  .Min();
                            // Trabajo pairs each revision with its planner time so the sort can
                            // run on that time and the revision can be recovered afterwards.
                            Trabajo oTrabajo = new Trabajo();
                            oTrabajo.Item = oRevision;
                            oTrabajo.FechaPlanificador = fecha;
                            Trabajos.Add(oTrabajo);
                        }

                        // A fresh list is built rather than clearing collRevisiones, which may
                        // alias collRevisionesAux or the cached oListRevisiones.
                        collRevisiones = new List<RevisionPlanificadaTecnico>();
                        collRevisiones.Clear();
                        // OrderBy is stable, so revisions with the same planner start keep their
                        // filtered order.
                        Trabajos = Trabajos.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();
                        foreach (Trabajo oTrabajo in Trabajos)
                        {
                            collRevisiones.Add((RevisionPlanificadaTecnico)oTrabajo.Item);
                        }
                    }
                    else
                    {
                        // Rows with Visible equal to 2 are dropped, and the rest are ordered by
                        // day, then by the string from ToFullDateHHMMString. ToList yields a new
                        // list, ending any aliasing with the cached list.
                        collRevisiones = collRevisiones.AsEnumerable().Where(r=>!r.Visible.Equals((byte)2)).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();
                    }

                    // On an empty result outside a rotation, the automatic sync flag is cleared,
                    // the adapter is emptied and a message is shown. During a rotation the adapter
                    // keeps its current rows.
                    if (collRevisiones.Count == 0)
                    {
                        if (!rotando)
                        {
                            adapter.SincronizandoAutomatica = false;
                            adapter.ListaRevisiones = collRevisiones;
                            adapter.LimpiarDiccionarios();
                            adapter.ActualizarLista();
                            Consola.MostrarMensaje("No se encontraron revisiones para los criterios especificados");
                        }
                    }
                    else
                    {
                        // A non-empty result replaces the adapter's data and clears its
                        // dictionaries before the refresh, and it leaves SincronizandoAutomatica
                        // untouched.
                        adapter.ListaRevisiones = collRevisiones;
                        adapter.LimpiarDiccionarios();
                        adapter.ActualizarLista();
                    }
                    // The cache is updated even when the result is empty or rotando suppressed the
                    // display, and the next sync pass and the filter menu both read it.
                    oListRevisiones = collRevisiones;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing planner row for Min above, is passed on to the
                // caller rather than handled here.
                throw ex;
            }
        }

        /// <summary>
        /// Both orientation branches are empty, so only the base call has an effect, and any
        /// exception from it is swallowed.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
                if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    
                }
                else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                    
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The code relies on the menu resource's item order: item 0 is hidden and item 1 is handed
        /// to ControlActividad. The menu reference is kept for UIHelper, and returning false on
        /// failure means no options menu is shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.menu_insp_taller, menu);
                this.oMenuConfig = menu;
                UIHelper.Init(this, this.oMenuConfig);
                menu.GetItem(0).SetVisible(false); // Deshabilitar 'Cargando'
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void configureActionBar()
        {
            // SdkInt is converted to its numeric API level, and the custom bar is only configured
            // above level 10.
            if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar oActionBar = this.ActionBar;
                    oActionBar.SetDisplayHomeAsUpEnabled(false);
                    oActionBar.SetDisplayShowHomeEnabled(false);                    
                    oActionBar.SetHomeButtonEnabled(false);
                    // The built-in title is hidden so that the inflated custom view is the only
                    // header content.
                    oActionBar.SetDisplayShowTitleEnabled(false);
                    oActionBar.SetDisplayShowCustomEnabled(true);
                    oActionBar.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.cabecera_principal));

                    View viewActionBar = this.LayoutInflater.Inflate(Resource.Layout.action_bar, null);
                    TextView tvActionBarText = (TextView)viewActionBar.FindViewById(Resource.Id.tvActionBarText);
                    // The title comes from titulofiltro, so this method has to be called again
                    // whenever the filter range changes.
                    tvActionBarText.Text = "Listado de Revisiones - " +titulofiltro;
                    tvActionBarText.SetTextSize(ComplexUnitType.Dip, 16f);
                    // Invisible rather than Gone keeps the space of the machine title and the
                    // online icon in the layout.
                    TextView tvTituloMaquina = (TextView)viewActionBar.FindViewById(Resource.Id.tvActionBarMaquinaActual); tvTituloMaquina.Visibility = ViewStates.Invisible;
                    ImageView ivActionBarLogo = (ImageView)viewActionBar.FindViewById(Resource.Id.ivIconOnline); ivActionBarLogo.Visibility = ViewStates.Invisible;
                    oActionBar.SetCustomView(viewActionBar, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                    oActionBar.Show();
                    // Above API 19 the custom view's parent is treated as a Toolbar and its
                    // content insets are zeroed so the view runs edge to edge. If the parent is
                    // not a Toolbar, the cast throws and the catch only logs it.
                    if (Convert.ToInt32(Build.VERSION.SdkInt) > 19 /*OS.Build.VERSION_CODES.KITKAT*/)
                    {
                        var parent = (Android.Widget.Toolbar)viewActionBar.Parent;
                        parent.SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception ex)
                {
                    Consola.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Only the filter and exit items are handled here; every other id goes to the base
        /// implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            switch (id)
            {
                case Resource.Id.action_filtrar:
                    // Distinct centres are collected from revisions that are neither pre-closed
                    // nor closed, with the id string as the duplicate key. For centres 7, 7 and 9
                    // where the second 7 is closed, the result is [7, 9], keeping the first
                    // revision's Centro object.
                    List<Centro> collCentros = new List<Centro>();
                    List<string> strCentros = new List<string>();
                    foreach (var rev in oListRevisiones)
                    {
                        if (rev.PreCerrado == 0 && rev.Cerrado == 0)
                        {
                            if (!strCentros.Contains(rev.IdObjCentro.ToString()))
                            {
                                strCentros.Add(rev.IdObjCentro.ToString());
                                collCentros.Add(rev.Centro);
                            }
                        }
                    }
                    // The instance is created only for its effect and is not stored; it receives
                    // both the open centres and the full cached list.
                    new ControlActividad(this, item, pListaCentros: collCentros, pListRevisiones: oListRevisiones);
                    break;
                case Resource.Id.action_salir:
                    try
                    {
                        // The dialog is cancelable, so back or an outside tap closes it like the
                        // No button.
                        TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.alert_dialog);
                        TextView tvMessage = ((TextView)dialogConfirmacion.FindViewById(Resource.Id.message));
                        tvMessage.Text = "¿Seguro quiere salir de la aplicación?";
                        Button btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                        btnNo.Click += delegate
                        {
                            //Nada. Simplemente se cierra la ventana de confirmación
                            dialogConfirmacion.Dismiss();
                        };
                        Button btnSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);
                        btnSi.Click += delegate
                        {
                            // Finish closes this activity only when the user confirms.
                            Finish();
                        };
                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {
                        // An error while building the dialog is reported through Consola instead
                        // of propagating.
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }

            // Returning true marks the filter and exit items as consumed so they are not handled
            // further.
            return true;
        }
    }
}
