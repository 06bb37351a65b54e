/*
 * Builds and drives the equipment list of a corrective action. CrearAdaptadorEquipos makes a
 * GeneralListViewAdapter over DataRows, and ConfigurarListaEquipos, run on the UI thread, sets its
 * look, icons, header and handlers before attaching it to the ListView. The adapter then calls
 * back per row: EstablecerValorCampoEquipo fills cells (anomaly and image counts, observations
 * icon, child type, operation), and MostrarEquipoTerminado and MarcarEquipoSolucionado read and
 * write each equipment's finished flag. Icon slots shift when oRevisionPlanificadaTecnico is set,
 * so the field switch must follow the icon setup. Decommissioning passes its outcome through ref
 * values from EliminarEquipoConMotivo into ActualizarEquiposTrasBaja, which reloads and refilters
 * the rows.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using Consola = Datos.Consola;
using Environment = Android.OS.Environment;
using Color = Android.Graphics.Color;
using Data;
using Android.Content.PM;
using Android.Content.Res;
using System.Threading;
using Android.Net;
using System.Linq;
using Plugin.FirebaseCrashlytics;
using Android.Provider;
using AndroidX.Core.Content;
using Java.IO;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Created by CrearAdaptadorEquipos and configured by ConfigurarListaEquipos, which reads
        /// it from a posted UI-thread callback, so it must be assigned before that callback runs.
        /// </summary>
        private GeneralListViewAdapter<DataRow> oEquiposAdapter;
        /// <summary>
        /// Bound in ConfigurarListaEquipos; MostrarIconoObservaciones and
        /// GuardarObservacionesEquipo invalidate it so a changed observations icon is redrawn.
        /// </summary>
        private ListView lstEquipos;
        /// <summary>
        /// Maps equipment id to anomaly count for the txtIcono1 cell. An id is added the first time
        /// its count is computed and is not updated afterwards, so later redraws of that row show
        /// the cached number.
        /// </summary>
        private Dictionary<int, int> oDicAnomaliasEquipo = new Dictionary<int, int>();
        /// <summary>
        /// Used only by MostrarTipoEquipamiento to read an equipment's IdObjTipoEquipamiento from
        /// its id.
        /// </summary>
        private EquipamientoNE oEquipamientoNE = new EquipamientoNE();

        #region Metodos
        /// <summary>
        /// Receives the outcome that EliminarEquipoConMotivo wrote into its ref values. It closes
        /// the reason dialog and ends the progress bar before deciding anything, so both happen
        /// even when nothing is refreshed.
        /// </summary>
        private void ActualizarEquiposTrasBaja(Dialog dialogMotivoBajaEquipamiento, bool bResultadoGuardar, string mensaje_eliminar)
        {
            try
            {
                dialogMotivoBajaEquipamiento.Dismiss();
                UIHelper.FinalizarProgressBar();
                // && binds tighter than ||, so the list is refreshed when the save succeeded, or
                // when there is no error message and DataProvider.Desconectado is set. A failed
                // save with an empty message while connected shows nothing.
                if (bResultadoGuardar || mensaje_eliminar == "" && DataProvider.Desconectado)
                {
                    if (oView != null)
                    {
                        // Uses the same view id that ConfigurarListaEquipos binds, so this finds
                        // the list whose adapter was set there.
                        ListView lstEquiposVista = (ListView)oView.FindViewById(2131231386);
                        if (lstEquiposVista != null)
                        {
                            if (oAccionCorrectiva == null)
                            {
                                oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                            }
                            List<DataRow> oListEquipos = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal);
                            oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oAccionCorrectiva.Field<int>("IdObjTipoEquipamiento").ToString(), true);
                            if (oTipoEquipamientoActual != null)
                            {
                                oTipoEquipamiento = oTipoEquipamientoActual;
                                // Inherited system: keeps rows whose type is one of the current
                                // type's children that are not general and are visible on Android,
                                // in the current zone. Example: parent 10 with children 11 and 12
                                // keeps rows of type 11 or 12 whose IdObjZona_Centro equals
                                // oZonaActual.IdObjeto.
                                if (oTipoEquipamiento.SistemaHeredable == 1)
                                {
                                    List<TipoEquipamiento> oTiposHijos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto.ToString(), "sistema asc, orden asc", 0);
                                    int[] idsTiposHijos = oTiposHijos.AsEnumerable().Select(te => te.IdObjeto).ToArray();
                                    oListEquipos = oListEquipos.AsEnumerable()
                                        .Where(e => idsTiposHijos.Contains(e.Field<int>("IdObjTipoEquipamiento")) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto))
                                        .ToList();
                                }
                                else if (oTipoEquipamiento.Sistema == 0)
                                {
                                    // Non-system type: keeps rows of exactly this type in the
                                    // current zone.
                                    oListEquipos = oListEquipos.AsEnumerable()
                                        .Where(e => e.Field<int>("IdObjTipoEquipamiento").Equals(oTipoEquipamiento.IdObjeto) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto))
                                        .ToList();
                                }
                                else
                                {
                                    // System type: joins each row to the full type table and keeps
                                    // rows whose type's parent is the current type, in the current
                                    // zone. Unlike the inherited branch, the child types are not
                                    // filtered by esGeneral or visibility, and rows whose type is
                                    // missing from the table drop out of the join.
                                    DataTable dtTiposEquipamiento = oTipoEquipamientoNE.GetDataTable();
                                    oListEquipos = (from e in oListEquipos.AsEnumerable()
                                                    join te in dtTiposEquipamiento.AsEnumerable() on e.Field<int>("IdObjTipoEquipamiento") equals te.Field<int>("IdObjeto")
                                                    where te.Field<int>("IdObjTipoEquipamiento_Padre").Equals(oTipoEquipamiento.IdObjeto) && e.Field<int>("IdObjZona_Centro").Equals(oZonaActual.IdObjeto)
                                                    select e).ToList();
                                }
                            }
                            // Reuses the adapter already on the view: the item list is replaced
                            // first, then ActualizarLista redraws it.
                            GeneralListViewAdapter<DataRow> oAdapter = (GeneralListViewAdapter<DataRow>)lstEquiposVista.Adapter;
                            oAdapter.ActualizarListaItems(oListEquipos);
                            oAdapter.ActualizarLista();
                        }
                    }
                }
                else if (mensaje_eliminar != "")
                {
                    Consola.MostrarMensaje(mensaje_eliminar, "Telrator");
                }
            }
            catch (Exception ex)
            {
                // Errors during the refresh are only logged; the dialog is already closed by then.
                Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Cancelling closes both the reason dialog and the confirmation dialog without deleting
        /// anything.
        /// </summary>
        private void CancelarMotivoBajaEquipamiento(Dialog dialogMotivoBajaEquipamiento, Dialog dialogConfirmacion)
        {
            dialogMotivoBajaEquipamiento.Dismiss();
            dialogConfirmacion.Dismiss();
        }

        /// <summary>
        /// bResultadoGuardar and mensaje_eliminar are outputs for ActualizarEquiposTrasBaja. When
        /// EliminarEquipo returns false neither is changed, and an exception is turned into
        /// mensaje_eliminar instead of being thrown.
        /// </summary>
        private void EliminarEquipoConMotivo(Dialog dialogConfirmacion, int idEquipamiento, string motivo_baja, ref bool bResultadoGuardar, ref string mensaje_eliminar)
        {
            try
            {
                dialogConfirmacion.Dismiss();
                if (EliminarEquipo(idEquipamiento, motivo_baja))
                {
                    UIHelper.AvanzarProgressBar();
                    // The sync timer is switched off before the local save, and PermitirGuardar is
                    // raised only around GuardarCambiosLocalesGeneralDirecto, then lowered again
                    // so other code cannot save through that path.
                    SincroTimer.Activado = false;
                    DataService.PermitirGuardar = true;
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    DataService.PermitirGuardar = false;
                    // Set only after both the deletion and the local save finish, so a deleted but
                    // unsaved equipment does not count as saved.
                    bResultadoGuardar = true;
                    UIHelper.AvanzarProgressBar();
                }
            }
            catch (Exception ex)
            {
                mensaje_eliminar = ex.Message;
            }
        }

        private void CrearAdaptadorEquipos(DataRow oAccionCorrectiva, List<string> oColumnas, List<DataRow> oListEquipos, List<string> oColumnasAlias, int revision_cerrada, DataRow[] oListAnomaliasRevision, DataRow[] oListResultadoRevisionAccionCorrectiva, Dictionary<int, TipoEquipamiento> oDicTiposEquiposHijos, int estado)
        {
            // The adapter is built on the calling thread; only the view work that follows is
            // posted to the UI thread.
            oEquiposAdapter = new GeneralListViewAdapter<DataRow>(oActivity.BaseContext, oActivity, oColumnas, "", "", "Listado de Equipos", oListEquipos, true, oColumnasAlias);
            // Parameters are forwarded so the event lambdas in ConfigurarListaEquipos can capture
            // them for every later row callback.
            oActivity.RunOnUiThread(() => ConfigurarListaEquipos(oAccionCorrectiva, oColumnas, revision_cerrada, oListAnomaliasRevision, oListResultadoRevisionAccionCorrectiva, oDicTiposEquiposHijos, estado));
        }

        private void ConfigurarListaEquipos(DataRow oAccionCorrectiva, List<string> oColumnas, int revision_cerrada, DataRow[] oListAnomaliasRevision, DataRow[] oListResultadoRevisionAccionCorrectiva, Dictionary<int, TipoEquipamiento> oDicTiposEquiposHijos, int estado)
        {
            try
            {
                lstEquipos = (ListView)oView.FindViewById(2131231386);
                // A new GlobalLayout handler is added on each call; nothing here removes an
                // earlier one.
                lstEquipos.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;
                oEquiposAdapter.Editable = bEditable;
                oEquiposAdapter.UsarRecicladoItems = false;
                oEquiposAdapter.FontSize = 11f;
                oEquiposAdapter.FontSizeCabecera = 12f;
                oEquiposAdapter.BackgroundColor = Color.Rgb(245, 245, 245);
                // Without a planned revision there are two icons (images, observations), and only
                // the first shows text. With one, anomalies take slot 1 and images and
                // observations move to 2 and 3. EstablecerValorCampoEquipo must use the same slot
                // order.
                if (oRevisionPlanificadaTecnico == null)
                {
                    oEquiposAdapter.MostrarIcono1 = true;
                    oEquiposAdapter.Icono1 = oActivity.Resources.GetDrawable(2131165382);
                    oEquiposAdapter.MostrarIcono2 = true;
                    oEquiposAdapter.Icono2 = oActivity.Resources.GetDrawable(2131165399);
                    oEquiposAdapter.MostrarTextoIcono1 = true;
                    oEquiposAdapter.MostrarTextoIcono2 = false;
                }
                else
                {
                    oEquiposAdapter.MostrarIcono1 = true;
                    oEquiposAdapter.Icono1 = oActivity.Resources.GetDrawable(2131165363);
                    oEquiposAdapter.MostrarIcono2 = true;
                    oEquiposAdapter.Icono2 = oActivity.Resources.GetDrawable(2131165382);
                    oEquiposAdapter.MostrarIcono3 = true;
                    oEquiposAdapter.Icono3 = oActivity.Resources.GetDrawable(2131165399);
                    oEquiposAdapter.MostrarTextoIcono1 = true;
                    oEquiposAdapter.MostrarTextoIcono2 = true;
                }
                oEquiposAdapter.TextoCheck = "Solucionado";
                oEquiposAdapter.SeleccionMultiple = true;
                // A failure to build the fixed header is swallowed, so the list is still attached
                // without it.
                try
                {
                    oEquiposAdapter.CreateFixedHeader(oColumnas.Count, oView, 2131231463);
                }
                catch (Exception)
                {
                }
                // The lambdas capture this call's revision data, arrays and estado. Later
                // callbacks keep using those values until the adapter is rebuilt.
                oEquiposAdapter.EditEvent += (sender, e) => EditarEquipo(e, revision_cerrada);
                oEquiposAdapter.DeleteEvent += OnEliminarEquipo;
                oEquiposAdapter.IconClickEvent += OnIconoEquipoClick;
                oEquiposAdapter.SetCheckEvent += (sender, e) => MostrarEquipoTerminado(sender, e, oAccionCorrectiva);
                oEquiposAdapter.SetFieldValueEvent += (sender, e) => EstablecerValorCampoEquipo(sender, e, oListAnomaliasRevision, oListResultadoRevisionAccionCorrectiva, oDicTiposEquiposHijos);
                oEquiposAdapter.CheckEvent += (sender, e) => MarcarEquipoSolucionado(sender, e, oAccionCorrectiva, estado);
                lstEquipos.ItemClick += ListadoEquipos_ItemClick;
                lstEquipos.ItemLongClick += OnEquipoItemLongClick;
                // The adapter is attached only after every handler is wired, so the first rows
                // drawn already raise the field and check events.
                lstEquipos.Adapter = oEquiposAdapter;
                oEquiposAdapter.NotifyDataSetChanged();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if configuration failed, so the progress bar started by the caller is
                // always ended.
                UIHelper.Init(oActivity, null);
                UIHelper.FinalizarProgressBar();
            }
        }

        /// <summary>
        /// Sets a row's check from the stored finished flag of this action and equipment. The event
        /// Parameter is the equipment id, and any non-zero byte shows as checked.
        /// </summary>
        private void MostrarEquipoTerminado(object sender, EventArgs e, DataRow oAccionCorrectiva)
        {
            try
            {
                int idEquipamiento = (int)((ListadoEventArgs)e).Parameter;
                byte terminado = oAccionCorrectivaNE.GetTerminado(oAccionCorrectiva.Field<int>("IdObjeto"), idEquipamiento);
                CheckedTextView chkTerminado = (CheckedTextView)sender;
                if (terminado == 0)
                {
                    chkTerminado.Checked = false;
                }
                else
                {
                    chkTerminado.Checked = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without a planned revision, a tap opens the equipment form only when the sheet is
        /// editable. With one, it opens anomaly selection whatever bEditable says.
        /// </summary>
        private void EditarEquipo(EventArgs e, int revision_cerrada)
        {
            try
            {
                if (oRevisionPlanificadaTecnico == null)
                {
                    if (bEditable)
                    {
                        // ThreadStart takes no argument, so the id reaches AbrirFichaEquipo
                        // through the _idequipo field.
                        _idequipo = Convert.ToInt32(((ListadoEventArgs)e).Parameter);
                        new Thread(new ThreadStart(AbrirFichaEquipo)).Start();
                    }
                }
                else
                {
                    int idEquipo = Convert.ToInt32(((ListadoEventArgs)e).Parameter);
                    SeleccionarAnomaliasEquipo(idEquipo, revision_cerrada);
                }
            }
            catch (Java.Lang.SecurityException)
            {
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                oActivity.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Called by the adapter for each cell it draws. Field names the cell and Parameter carries
        /// the equipment id; cell names not listed in either switch are left untouched.
        /// </summary>
        private void EstablecerValorCampoEquipo(object sender, EventArgs e, DataRow[] oListAnomaliasRevision, DataRow[] oListResultadoRevisionAccionCorrectiva, Dictionary<int, TipoEquipamiento> oDicTiposEquiposHijos)
        {
            try
            {
                SetFieldValueEventArgs args = (SetFieldValueEventArgs)e;
                int idEquipamiento = (int)args.Parameter;
                string campo = args.Field;
                string strCodigoRevisionPlanificada = "";
                if (oRevisionPlanificadaTecnico != null)
                {
                    strCodigoRevisionPlanificada = oRevisionPlanificadaTecnico.Codigo;
                }
                if (oRevisionPlanificadaTecnico != null)
                {
                    switch (campo)
                    {
                        // Anomaly count: read from the cache when present, otherwise counted from
                        // the arrays passed at adapter creation, filtered by the planned revision
                        // code, and then cached.
                        case "txtIcono1":
                            try
                            {
                                TextView txtAnomalias = (TextView)sender;
                                int cantidadAnomalias = 0;
                                if (oDicAnomaliasEquipo.ContainsKey(idEquipamiento))
                                {
                                    cantidadAnomalias = oDicAnomaliasEquipo[idEquipamiento];
                                }
                                else
                                {
                                    cantidadAnomalias = oAccionCorrectivaNE.GetCantAnomaliasEquipamientoAccionCorrectivaDesdeArray(oListAnomaliasRevision, oListResultadoRevisionAccionCorrectiva, IDPrincipal, idEquipamiento, strCodigoRevisionPlanificada);
                                    oDicAnomaliasEquipo.Add(idEquipamiento, cantidadAnomalias);
                                }
                                txtAnomalias.Text = cantidadAnomalias.ToString();
                                txtAnomalias.SetTextColor(Color.Black);
                            }
                            catch (Exception ex)
                            {
                                Consola.WriteLine(ex.Message);
                                // A failure here is logged and sent to Crashlytics, and it stops
                                // only this cell, not the rest of the row.
                                CrossFirebaseCrashlytics.Current.RecordException(ex);
                            }
                            break;
                        case "txtIcono2":
                            try
                            {
                                TextView txtImagenes = (TextView)sender;
                                txtImagenes.Text = oAccionCorrectivaNE.GetCantidadImagenesEquipamiento(IDPrincipal, idEquipamiento).ToString();
                                txtImagenes.SetTextColor(Color.Black);
                            }
                            catch (Exception ex)
                            {
                                Consola.WriteLine(ex.Message);
                                CrossFirebaseCrashlytics.Current.RecordException(ex);
                            }
                            break;
                        case "txtIcono3":
                            MostrarIconoObservaciones(sender, idEquipamiento);
                            break;
                        case "TipoEquipamiento":
                            MostrarTipoEquipamiento(sender, args, oDicTiposEquiposHijos);
                            break;
                        case "operacion":
                            MostrarOperacion(sender, args);
                            break;
                    }
                }
                else
                {
                    // Without a planned revision the slots shift: icon 1 is the image count and
                    // icon 2 the observations marker, matching the setup in
                    // ConfigurarListaEquipos.
                    switch (campo)
                    {
                        case "txtIcono1":
                            TextView txtImagenes = (TextView)sender;
                            txtImagenes.Text = oAccionCorrectivaNE.GetCantidadImagenesEquipamiento(IDPrincipal, idEquipamiento).ToString();
                            txtImagenes.SetTextColor(Color.Black);
                            break;
                        case "txtIcono2":
                            MostrarIconoObservaciones(sender, idEquipamiento);
                            break;
                        case "TipoEquipamiento":
                            MostrarTipoEquipamiento(sender, args, oDicTiposEquiposHijos);
                            break;
                        case "operacion":
                            MostrarOperacion(sender, args);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The observations ImageView is taken from the Tag of the cell's TextView. The icon
        /// changes only when the equipment row has non-empty observations; otherwise the image is
        /// left as it was.
        /// </summary>
        private void MostrarIconoObservaciones(object sender, int idEquipamiento)
        {
            Resources res = oActivity.BaseContext.Resources;
            ImageView imgObservaciones = (ImageView)((TextView)sender).Tag;
            DataRow oAccionCorrectivaEquipamiento = oAccionCorrectivaNE.GetAccionCorrectivaEquipamiento(idEquipamiento, IDPrincipal);
            if (oAccionCorrectivaEquipamiento["observaciones"] != DBNull.Value && oAccionCorrectivaEquipamiento.Field<string>("observaciones") != "")
            {
                imgObservaciones.SetImageBitmap(BitmapFactory.DecodeResource(res, 2131165398));
                lstEquipos.Invalidate();
            }
        }

        private void MostrarTipoEquipamiento(object sender, SetFieldValueEventArgs args, Dictionary<int, TipoEquipamiento> oDicTiposEquiposHijos)
        {
            // Id 0 is skipped before any lookup, so no equipment is read for it.
            int idEquipamiento = Convert.ToInt32(args.Parameter);
            if (idEquipamiento == 0)
            {
                return;
            }
            int idTipoEquipamiento = (int)oEquipamientoNE.GetByID(idEquipamiento.ToString(), false).GetValor("IdObjTipoEquipamiento");
            // The cell shows the child type's description only when the equipment's type is a key
            // of the child-type dictionary; any other type leaves the text unchanged.
            if (oDicTiposEquiposHijos.ContainsKey(idTipoEquipamiento))
            {
                TipoEquipamiento oTipoHijo = oDicTiposEquiposHijos[idTipoEquipamiento];
                ((TextView)sender).Text = oTipoHijo.Descripcion;
            }
        }

        /// <summary>
        /// Fills the operation cell only for a non-zero id whose stored operation is neither null
        /// nor empty.
        /// </summary>
        private void MostrarOperacion(object sender, SetFieldValueEventArgs args)
        {
            int idEquipamiento = Convert.ToInt32(args.Parameter);
            if (idEquipamiento != 0)
            {
                TextView txtOperacion = (TextView)sender;
                DataRow oAccionCorrectivaEquipamiento = oAccionCorrectivaNE.GetAccionCorrectivaEquipamiento(idEquipamiento, IDPrincipal);
                if (oAccionCorrectivaEquipamiento["operacion"] != DBNull.Value && oAccionCorrectivaEquipamiento.Field<string>("operacion") != "")
                {
                    txtOperacion.Text = oAccionCorrectivaEquipamiento.Field<string>("operacion");
                }
            }
        }

        private void MarcarEquipoSolucionado(object sender, EventArgs e, DataRow oAccionCorrectiva, int estado)
        {
            try
            {
                // When estado is 3 or 4 the check change is ignored entirely: nothing is stored
                // and the list is not redrawn.
                if (estado != 3 && estado != 4)
                {
                    int idEquipamiento = (int)((ListadoEventArgs)e).Parameter;
                    // Only equipment whose operation, trimmed, equals "Vinculado" may change
                    // state; the check writes 1 or 0 as the finished flag and marks the equipment
                    // sheet as changed.
                    if (oAccionCorrectivaNE.GetOperacionEquipo(IDPrincipal, idEquipamiento).Trim() == "Vinculado")
                    {
                        if (((CheckedTextView)sender).Checked)
                        {
                            oAccionCorrectivaNE.ActualizarTerminado(oAccionCorrectiva.Field<int>("IdObjeto"), idEquipamiento, (byte)1);
                        }
                        else
                        {
                            oAccionCorrectivaNE.ActualizarTerminado(oAccionCorrectiva.Field<int>("IdObjeto"), idEquipamiento, (byte)0);
                        }
                        bHayCambiosFichaEquipos = true;
                    }
                    else
                    {
                        // For any other operation nothing is stored; the list is redrawn and a
                        // toast explains the rule.
                        oEquiposAdapter.ActualizarLista();
                        Toast.MakeText(oView.Context, "Solo pueden cambiarse el estado de equipos que tengan estado Vinculado", ToastLength.Short).Show();
                    }
                }
            }
            catch (Exception)
            {
                Consola.WriteLine("Marcar check de equipo");
            }
        }

        /// <summary>
        /// Copies the dialog text into the equipment row, records the first-attention date of the
        /// action, and shows the observations icon only for non-empty text.
        /// </summary>
        private void GuardarObservacionesEquipo(Dialog dialogTexto, DataRow oAccionCorrectivaEquipamiento, ImageView imgObservaciones, Resources res)
        {
            try
            {
                TextView edValor = (TextView)dialogTexto.FindViewById(2131231356);
                // The dialog is dismissed only when a row was given; with a null row it stays open
                // and nothing is saved.
                if (oAccionCorrectivaEquipamiento != null)
                {
                    oAccionCorrectivaEquipamiento.SetField<string>("observaciones", edValor.Text);
                    if (oAccionCorrectivaEquipamiento["observaciones"] != DBNull.Value)
                    {
                        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                        if (oAccionCorrectivaEquipamiento.Field<string>("observaciones") != "")
                        {
                            imgObservaciones.SetImageBitmap(BitmapFactory.DecodeResource(res, 2131165398));
                            lstEquipos.Invalidate();
                        }
                    }
                    dialogTexto.Dismiss();
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Releases the rotation lock before dismissing. Nulling the field makes a repeated call do
        /// nothing.
        /// </summary>
        private void CerrarDialogoAgregarMaterial(object sender, EventArgs e)
        {
            if (dialogAgregarMaterial != null)
            {
                Global.QuitarFijacionRotacion(oActivity);
                dialogAgregarMaterial.Dismiss();
                dialogAgregarMaterial = null;
            }
        }
        #endregion

        /// <summary>Opens the equipment form on the equipment tapped (_idequipo).</summary>
        private void AbrirFichaEquipo()
        {
            // Runs on the worker thread started by EditarEquipo and posts AgregarEquipo back to
            // the UI thread, where the form's views must be created.
            oActivity.RunOnUiThread(() => AgregarEquipo(_idequipo));
        }

        private void OnEliminarEquipo(object sender, EventArgs e)
        {
            // Adapter delete events go straight to clickQuitarEquipo with the same sender and
            // arguments.
            clickQuitarEquipo(sender, e);
        }

        private void OnIconoEquipoClick(object sender, EventArgs e)
        {
            // Icon taps go straight to FotoEquipo_Click.
            FotoEquipo_Click(sender, e);
        }

        /// <summary>
        /// On an editable order a long press selects the equipment and modifies it as
        /// btModificarEquipo does, which refuses an equipment decommissioned in the inventory.
        /// </summary>
        private void OnEquipoItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                if (bEditable)
                {
                    oEquiposAdapter.SetSelectedItem(e.Position, false);
                    clickModificarEquipo(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown with the failing method and source instead of being rethrown to
                // the list.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
        }
    }
}
