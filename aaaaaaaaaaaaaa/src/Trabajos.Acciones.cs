/*
 * Runs the action handlers of the Trabajos activity: rescheduling, the stock view, the time record
 * view, and taps on the AccionCorrectiva, Aviso, Recogida and Entrega icons of the planning list.
 * After SyncroServiceCliente.Conectar, DataProvider.Desconectado picks the path: when true the
 * handler works on local data and opens its view at once, otherwise it syncs a list of tables
 * through SincronizarGeneralBBDDExterna and acts in a continuation. Online paths await
 * Global.EsperarTareaSincronizacion and then call IniciarTarea, so tokenTask holds a fresh token
 * before the sync task and its continuation are created with it. The icon handlers share one
 * dialog that stores the automatic tracking choice before opening the item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Entidades;
using Negocio;
using System.Linq;
using BaseNegocio;

namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Activity, ILocationListener
    {
        // Fields of Trabajos.
        private System.Threading.CancellationToken tokenTask;
        /// <summary>
        /// Read only in the online path of ReservarAlmacenClick, where it fills the Reservas column
        /// of every StockMovil row after the sync.
        /// </summary>
        private StockMoviAsignadoNE oStockMovilAsignadoNE = new StockMoviAsignadoNE();

        /// <summary>
        /// Online it syncs EquipamientoGeneral and TrackingEquipamiento, then calls
        /// ActualizarDatos.Activity_Result directly with request code 0 and Result.Ok, as if a
        /// child view had returned; offline it calls ReservarAlmacen(this) in place of any sync.
        /// </summary>
        private async void ReplanificarClick()
        {
            try
            {
                // sincronizando is only read here; while it is set the tap does nothing at all,
                // not even the connect attempt below.
                if (sincronizando)
                {
                    return;
                }

                // Every handler in this activity reads DataProvider.Desconectado only after this
                // call, so the online or offline choice follows this connect attempt.
                Sincronizacion.SyncroServiceCliente.Conectar();

                if (DataProvider.Desconectado)
                {
                    ReservarAlmacen(this);
                }
                else
                {
                    Global.FijarRotacion(this);

                    CrearProgressBar("Telrator", "Sincronizando...", 0, false);

                    // The GPS sync timer is switched off for the sync; nothing in this method
                    // switches it back on.
                    SincroTimerGPS.Activado = false;
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";
                    double dPorcSincro = 0.0;

                    List<string> oLista = new List<string>();
                    oLista.Add("EquipamientoGeneral");
                    oLista.Add("TrackingEquipamiento");

                    // Awaited before IniciarTarea so that any earlier sync has finished before
                    // source and tokenTask are replaced.
                    await Global.EsperarTareaSincronizacion();

                    IniciarTarea();

                    // The continuation has no TaskContinuationOptions, so it runs whether the sync
                    // ran to completion or threw, and t is never checked. If tokenTask is
                    // cancelled before either starts, the awaited continuation ends cancelled and
                    // the await throws into the catch below.
                    await Task.Factory.StartNew(() => Global.SincronizarGeneralBBDDExterna("SyncDestajosPDA", "", "", oLista), tokenTask)
                        .ContinueWith(t =>
                        {
                            (new ActualizarDatos(this)).Activity_Result(0, Result.Ok, null);
                        }, tokenTask);
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Opens ConsultaStock with request code 2005 over CodigoArticulo, DescripcionArticulo,
        /// Stock and Reservas. Offline the view opens at once on the local tables as they are;
        /// online six tables are synced first, Stock and Reservas are recomputed on every
        /// StockMovil row and saved, and only then does the continuation open the view.
        /// </summary>
        private async void ReservarAlmacenClick()
        {
            try
            {
                Sincronizacion.SyncroServiceCliente.Conectar();

                if (DataProvider.Desconectado)
                {
                    Intent oConsultaStock = new Intent();
                    oConsultaStock = new Intent(this, typeof(ConsultaStock));

                    List<string> oColumnas = new List<string>();
                    List<string> oColumnasAlias = new List<string>();

                    // Columnas and ColumnasAlias hold four entries each in the same order, so
                    // entry i of one lines up with entry i of the other.
                    oColumnas.Add("CodigoArticulo");
                    oColumnas.Add("DescripcionArticulo");
                    oColumnas.Add("Stock");
                    oColumnas.Add("Reservas");

                    oColumnasAlias.Add("Código");
                    oColumnasAlias.Add("Descripción");
                    oColumnasAlias.Add("Stock");
                    oColumnasAlias.Add("Reservas");

                    oConsultaStock.PutExtra("Filtro", "");
                    oConsultaStock.PutExtra("Titulo", "Existencias");
                    oConsultaStock.PutExtra("TituloBarra", "Existencias");
                    oConsultaStock.PutStringArrayListExtra("Columnas", oColumnas);
                    oConsultaStock.PutStringArrayListExtra("ColumnasAlias", oColumnasAlias);
                    // Under Android rules, ClearTop closes the activities above an instance of
                    // ConsultaStock already in the task, and SingleTop reuses that instance when
                    // it is on top instead of creating another.
                    oConsultaStock.AddFlags(ActivityFlags.SingleTop);
                    oConsultaStock.AddFlags(ActivityFlags.BroughtToFront);
                    oConsultaStock.AddFlags(ActivityFlags.ClearTop);

                    // 2005 is the request code that comes back with this view's result; the online
                    // path below uses the same code.
                    StartActivityForResult(oConsultaStock, 2005);

                    try
                    {
                        // Zero for both resources turns off the open animation; any exception from
                        // this call is swallowed so it never reaches the outer catch once the view
                        // has started.
                        OverridePendingTransition(0, 0);
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    Global.FijarRotacion(this);

                    CrearProgressBar("Telrator", "Sincronizando stock. Por favor espere...", 0, false);

                    // The GPS sync timer is turned off here too and not restored by this method.
                    SincroTimerGPS.Activado = false;
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";
                    double dPorcSincro = 0.0;

                    await Global.EsperarTareaSincronizacion();
                    IniciarTarea();

                    // TablaSincronizar and RegistroEliminado are synced along with Tecnico and the
                    // three StockMovil tables that the recompute below reads.
                    List<string> oLista = new List<string>();
                    oLista.Add("TablaSincronizar");
                    oLista.Add("RegistroEliminado");
                    oLista.Add("Tecnico");
                    oLista.Add("StockMovil");
                    oLista.Add("StockMovilLotes");
                    oLista.Add("StockMovilAsignado");

                    await Task.Factory.StartNew(() => Global.SincronizarGeneralBBDDExterna("SyncDestajosPDA", "", "", oLista), tokenTask)
                        .ContinueWith(t =>
                        {
                            Negocio.StockMovilLotesNE oStockMovilLotesNE = new Negocio.StockMovilLotesNE();
                            Negocio.StockMovilNE oStockMovilNE = new Negocio.StockMovilNE();

                            // Recomputes Stock for every van stock row once the sync is done.
                            // Example: a lot quantity of 10, 3 in documents and 4 assigned give
                            // 10 - 3 - 4 = 3. With 9 assigned the result would be -2, so 0 is stored
                            // instead.
                            foreach (DataRow oRow in oStockMovilNE.GetDataTable().Rows)
                            {
                                // The cast unboxes IdObjeto and throws InvalidCastException unless
                                // the column holds int; that faults the continuation, and the
                                // await carries the exception to the outer catch.
                                StockMovilLotes oStockMovilLotes = oStockMovilLotesNE.GetStockMovilLotesPorIdStockMovil((int)oRow["IdObjeto"]);

                                float dCantidadEnDocumentos = oStockMovilLotesNE.ObtenerSumatorioLoteNsDocumentoMaterial((int)oRow["IdObjeto"], 0);
                                // With no lot record dNuevo is 0, so the clamp below stores 0
                                // whatever is assigned: 0 - 2 gives -2, stored as 0.
                                float dNuevo = (oStockMovilLotes != null) ? oStockMovilLotes.CantidadStockLote - dCantidadEnDocumentos : 0;
                                float dCantidadAsignada = oStockMovilNE.ObtenerSumatorioStockMovilAsignado((int)oRow["IdObjeto"]);
                                float dCalculado = (dNuevo - dCantidadAsignada < 0) ? 0 : dNuevo - dCantidadAsignada;

                                // BeginEdit and EndEdit wrap the change as one row edit, so row
                                // change events and constraint checks fire once, at EndEdit.
                                oRow.BeginEdit();
                                oRow["Stock"] = dCalculado;
                                oRow.EndEdit();
                            }

                            // A second pass over the same table fills Reservas with the pending
                            // reservation sum for the row, passing 0 as the type argument; Stock
                            // is left as the first pass set it.
                            foreach (DataRow oRowReserva in oStockMovilNE.GetDataTable().Rows)
                            {                                
                                float Reservas = oStockMovilAsignadoNE.ObtenerStockMovilAsignadoPorTipoReservaPendienteSincronizar((int)oRowReserva["IdObjeto"], 0);

                                oRowReserva.BeginEdit();
                                oRowReserva["Reservas"] = Reservas;
                                oRowReserva.EndEdit();                                
                            }

                            // Stock and Reservas from both passes are persisted in one local save
                            // before the view that shows them is opened.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                            // The static ConsultaStock.menu is reset to 0 before the view instance
                            // is created.
                            ConsultaStock.menu = 0;

                            Intent oConsultaStock = new Intent();
                            oConsultaStock = new Intent(this, typeof(ConsultaStock));

                            List<string> oColumnas = new List<string>();
                            List<string> oColumnasAlias = new List<string>();

                            oColumnas.Add("CodigoArticulo");
                            oColumnas.Add("DescripcionArticulo");
                            oColumnas.Add("Stock");
                            oColumnas.Add("Reservas");

                            oColumnasAlias.Add("Código");
                            oColumnasAlias.Add("Descripción");
                            oColumnasAlias.Add("Stock");
                            oColumnasAlias.Add("Reservas");

                            oConsultaStock.PutExtra("Filtro", "");
                            oConsultaStock.PutExtra("Titulo", "Existencias");
                            oConsultaStock.PutExtra("TituloBarra", "Existencias");
                            oConsultaStock.PutStringArrayListExtra("Columnas", oColumnas);
                            oConsultaStock.PutStringArrayListExtra("ColumnasAlias", oColumnasAlias);
                            // Unlike the offline path, NoHistory is set, so this ConsultaStock
                            // instance is not kept on the back stack once the user leaves it, and
                            // BroughtToFront is not added.
                            oConsultaStock.AddFlags(ActivityFlags.NoHistory | ActivityFlags.SingleTop | ActivityFlags.ClearTop);

                            // The progress dialog created before the sync is closed just before
                            // the view opens; the offline path never creates one.
                            FinalizarProgressBar();
                            StartActivityForResult(oConsultaStock, 2005);

                            try
                            {
                                OverridePendingTransition(0, 0);
                            }
                            catch (Exception)
                            {

                            }
                        }, tokenTask);
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Makes sure the technician has at least one time record, then opens the time view; online,
        /// after syncing the time tables.
        /// </summary>
        private async void IrRegistroTiemposClick()
        {
            try
            {
                Intent oRegistroTiempos = new Intent();

                // The Intent is built before the connect check and shared by both paths, each
                // adding its own flags and extras before starting it.
                oRegistroTiempos = new Intent(this, typeof(RegistroTiemposTrabajo));
                oRegistroTiempos.PutExtra("Titulo", "Cuadro de tiempos imputados y productividad");
                oRegistroTiempos.PutExtra("TituloBarra", "Cuadro de tiempos imputados y productividad");

                Sincronizacion.SyncroServiceCliente.Conectar();

                if (DataProvider.Desconectado)
                {
                    //Forzamos exista al menos 1 registro
                    RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE2 = new RegistroTiempoTrabajoNE();

                    // ExisteRegistroTiempos is asked with an empty first argument, 0 and the
                    // current DataProvider.IdObjTecnico; a row is added only when it returns
                    // false.
                    if (!oRegistroTiempoTrabajoNE2.ExisteRegistroTiempos("", 0, DataProvider.IdObjTecnico))
                    {
                        DataTable dt = oRegistroTiempoTrabajoNE2.GetDataTable();

                        DataRow newRow = dt.NewRow();
                        // One NewId value fills IdObjeto, IdCliente and IdServer, so the new local
                        // record starts with all three ids equal: NewId 57 puts 57 in each.
                        int id = dt.NewId();

                        newRow.SetField<int>("IdObjeto", id);
                        newRow.SetField<int>("IdCliente", id);
                        newRow.SetField<int>("IdServer", id);
                        // fecharegistro takes local device time from DateTime.Now; the centre id
                        // and the three time fields start at 0 and Contrato empty.
                        newRow.SetField<DateTime>("fecharegistro", DateTime.Now);
                        newRow.SetField<int>("IdObjCentro", 0);
                        newRow.SetField<string>("Contrato", "");
                        newRow.SetField<float>("TiempoEjecutado", 0);
                        newRow.SetField<float>("TiempoPrevisto", 0);
                        newRow.SetField<float>("TiempoPrevistoPrecalculado", 0);
                        newRow.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);
                        // The row is added to the table and then saved by the same local save that
                        // follows the stock recompute.
                        dt.Rows.Add(newRow);

                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }

                    oRegistroTiempos.AddFlags(ActivityFlags.SingleTop);
                    oRegistroTiempos.AddFlags(ActivityFlags.BroughtToFront);
                    oRegistroTiempos.AddFlags(ActivityFlags.ClearTop);
                    oRegistroTiempos.PutExtra("IdObjDocumentoVinculado", "");
                    // TipoTrabajo 0 and an empty IdObjDocumentoVinculado go out on both paths;
                    // DatosActualizados is true here as well, where no sync has run.
                    oRegistroTiempos.PutExtra("TipoTrabajo", 0);
                    oRegistroTiempos.PutExtra("DatosActualizados", true);

                    // 2007 is the request code that comes back with the time view's result on both
                    // paths.
                    StartActivityForResult(oRegistroTiempos, 2007);

                    try
                    {
                        OverridePendingTransition(0, 0);
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // The GPS sync timer is turned off for the sync and not restored in this
                    // method.
                    SincroTimerGPS.Activado = false;
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";
                    double dPorcSincro = 0.0;

                    //Forzamos exista al menos 1 registro
                    RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();

                    // Unlike the stock handler, the local row is checked and saved before the sync
                    // starts, so it already exists when RegistroTiempoTrabajo is synced.
                    if (!oRegistroTiempoTrabajoNE.ExisteRegistroTiempos("", 0, DataProvider.IdObjTecnico))
                    {
                        DataTable dt = oRegistroTiempoTrabajoNE.GetDataTable();

                        DataRow newRow = dt.NewRow();
                        int id = dt.NewId();

                        newRow.SetField<int>("IdObjeto", id);
                        newRow.SetField<int>("IdCliente", id);
                        newRow.SetField<int>("IdServer", id);
                        newRow.SetField<DateTime>("fecharegistro", DateTime.Now);
                        newRow.SetField<int>("IdObjCentro", 0);
                        newRow.SetField<string>("Contrato", "");
                        newRow.SetField<float>("TiempoEjecutado", 0);
                        newRow.SetField<float>("TiempoPrevisto", 0);
                        newRow.SetField<float>("TiempoPrevistoPrecalculado", 0);
                        newRow.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);
                        dt.Rows.Add(newRow);

                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }

                    Global.FijarRotacion(this);

                    UIHelper.CrearProgressBar("Telrator", "Sincronizando registro de tiempos. Por favor espere...", 0, false, false, "Ocultar", false);

                    List<string> oLista = new List<string>();
                    oLista.Add("TablaSincronizar");
                    oLista.Add("RegistroEliminado");
                    // Only the two time tables plus TablaSincronizar and RegistroEliminado are
                    // synced for this view.
                    oLista.Add("RegistroTiempoTrabajo");
                    oLista.Add("RegistroTiempoTrabajoDetalle");

                    await Global.EsperarTareaSincronizacion();
                    IniciarTarea();

                    // When online, the time view opens once the time tables are synced, with
                    // DatosActualizados = true, as the stock view does after its sync.
                    await Task.Factory.StartNew(() => Global.SincronizarGeneralBBDDExterna("SyncDestajosPDA", "", "", oLista), tokenTask)
                    .ContinueWith(t =>
                    {
                        // Flags are added inside the continuation, so BroughtToFront, added only
                        // offline, is absent here.
                        oRegistroTiempos.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                        oRegistroTiempos.PutExtra("IdObjDocumentoVinculado", "");
                        oRegistroTiempos.PutExtra("TipoTrabajo", 0);
                        oRegistroTiempos.PutExtra("DatosActualizados", true);
                        // The static ActualizarDatos.finalizado is set to true just before the
                        // view starts.
                        ActualizarDatos.finalizado = true;
                        StartActivityForResult(oRegistroTiempos, 2007);
                    }, tokenTask);
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Opens the AccionCorrectiva carried in e.Objeto. When Global.PreguntarSeguimiento() is
        /// true a dialog first asks about automatic activity tracking; either button stores the
        /// answer and then opens the item. SetCancelable(true) lets a back press or outside tap
        /// close the dialog without running either handler, so nothing is saved and nothing opens.
        /// </summary>
        private void ImagenCorrectivoClick(object sender, DraggablePlanningListAdapter.CorrectivoClickEventArgs e)
        {
            if (Global.PreguntarSeguimiento())
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogFechas3);
                dialogConfirmacion.FindViewById<TextView>(Resource.Id.tvMensaje).Text = "¿Quiere activar el seguimiento de actividad automático?";

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarFechas).Click += delegate
                {
                    try
                    {
                        // Dismissed first, so the dialog is gone even if the cast or the
                        // navigation below throws.
                        dialogConfirmacion.Dismiss();

                        // Both buttons write preguntar_seguimiento as 0 and clear
                        // DataProvider.PreguntarSeguimiento, keeping the file and memory in step;
                        // only seguimiento_automatico differs, 1 with true on accept and 0 with
                        // false on cancel.
                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                        DataProvider.SeguimientoAutomatico = true;


                        // The settings are already stored when this cast runs, so an e.Objeto of
                        // another type still changes them before the InvalidCastException reaches
                        // the catch.
                        AccionCorrectiva oCorrectivo = (AccionCorrectiva)e.Objeto;

                        // The static tipoOrdenTrabajo is set from e.Tipo before
                        // EntrarAccionCorrectiva, so the value is in place when the item opens.
                        FichasCorrectivo.tipoOrdenTrabajo = e.Tipo;

                        this.EntrarAccionCorrectiva(oCorrectivo);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                };

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                        // Cancel switches tracking off but still opens the item; declining never
                        // aborts the tap.
                        DataProvider.SeguimientoAutomatico = false;

                        AccionCorrectiva oCorrectivo = (AccionCorrectiva)e.Objeto;

                        FichasCorrectivo.tipoOrdenTrabajo = e.Tipo;

                        this.EntrarAccionCorrectiva(oCorrectivo);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }

                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            else
            {
                try
                {
                    // No question pending: the item opens straight away and the stored tracking
                    // settings are left untouched.
                    AccionCorrectiva oCorrectivo = (AccionCorrectiva)e.Objeto;

                    FichasCorrectivo.tipoOrdenTrabajo = e.Tipo;

                    this.EntrarAccionCorrectiva(oCorrectivo);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Same dialog flow as ImagenCorrectivoClick for an Aviso, opened with EntrarAviso; no
        /// order type is set before it opens.
        /// </summary>
        private void ImagenAvisoClick(object sender, DraggablePlanningListAdapter.AvisoClickEventArgs e)
        {
            if (Global.PreguntarSeguimiento())
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogFechas3);
                dialogConfirmacion.FindViewById<TextView>(Resource.Id.tvMensaje).Text = "¿Quiere activar el seguimiento de actividad automático?";

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                        DataProvider.SeguimientoAutomatico = true;

                        // The tracking answer is already saved before this cast, so a failed cast
                        // leaves it stored and only the Aviso stays closed.
                        Aviso oAviso = (Aviso)e.Objeto;

                        this.EntrarAviso(oAviso);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                };

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                        DataProvider.SeguimientoAutomatico = false;

                        Aviso oAviso = (Aviso)e.Objeto;

                        this.EntrarAviso(oAviso);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                };


                dialogConfirmacion.Show();
            }
            else
            {
                try
                {
                    // No question pending: the Aviso opens directly with the stored tracking
                    // settings unchanged.
                    Aviso oAviso = (Aviso)e.Objeto;

                    this.EntrarAviso(oAviso);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Same dialog flow for a Recogida, opened through the static Trabajos.EntrarRecogida with
        /// this activity passed in.
        /// </summary>
        private void ImagenRecogidaClick(object sender, DraggablePlanningListAdapter.RecogidaClickEventArgs e)
        {
            if (Global.PreguntarSeguimiento())
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogFechas3);
                dialogConfirmacion.FindViewById<TextView>(Resource.Id.tvMensaje).Text = "¿Quiere activar el seguimiento de actividad automático?";

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                        DataProvider.SeguimientoAutomatico = true;

                        Recogida oRecogida = (Recogida)e.Objeto;

                        // Here the Recogida opens only when it is non-null and Rows.Contains finds
                        // its IdObjeto in oRecogidaNE's table. Rows.Contains searches the primary
                        // key, so that table must have one or the call throws
                        // MissingPrimaryKeyException, which the catch shows.
                        if (oRecogida != null && oRecogidaNE.GetDataTable().Rows.Contains(oRecogida.IdObjeto))
                        {
                            Trabajos.EntrarRecogida(oRecogida, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                };

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                        DataProvider.SeguimientoAutomatico = false;

                        Recogida oRecogida = (Recogida)e.Objeto;

                        // The cancel button applies the same null and key check before opening.
                        if (oRecogida != null && oRecogidaNE.GetDataTable().Rows.Contains(oRecogida.IdObjeto))
                        {
                            Trabajos.EntrarRecogida(oRecogida, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }

                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            else
            {
                try
                {
                    Recogida oRecogida = (Recogida)e.Objeto;

                    // Without the dialog only a null Recogida is skipped; no table lookup is made.
                    if (oRecogida != null)
                    {
                        Trabajos.EntrarRecogida(oRecogida, this);
                    }

                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Same dialog flow for an Entrega, opened through ListadoEntregas.EntrarEntrega with this
        /// activity passed in.
        /// </summary>
        private void ImagenEntregaClick(object sender, DraggablePlanningListAdapter.EntregaClickEventArgs e)
        {
            if (Global.PreguntarSeguimiento())
            {
                Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.DialogFechas3);
                dialogConfirmacion.FindViewById<TextView>(Resource.Id.tvMensaje).Text = "¿Quiere activar el seguimiento de actividad automático?";

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                        DataProvider.SeguimientoAutomatico = true;

                        Entrega oEntrega = (Entrega)e.Objeto;

                        // On accept the Entrega opens only when non-null and its IdObjeto is a
                        // primary key value in oEntregaNE's table.
                        if (oEntrega != null && oEntregaNE.GetDataTable().Rows.Contains(oEntrega.IdObjeto))
                        {
                            ListadoEntregas.EntrarEntrega(oEntrega, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                };

                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarFechas).Click += delegate
                {
                    try
                    {
                        dialogConfirmacion.Dismiss();

                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                        DataProvider.PreguntarSeguimiento = false;

                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                        DataProvider.SeguimientoAutomatico = false;

                        Entrega oEntrega = (Entrega)e.Objeto;

                        // The cancel button only skips a null Entrega before opening.
                        if (oEntrega != null)
                        {
                            ListadoEntregas.EntrarEntrega(oEntrega, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }

                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            else
            {
                try
                {
                    Entrega oEntrega = (Entrega)e.Objeto;

                    // Without the dialog the Entrega must be non-null and its IdObjeto a key of
                    // oEntregaNE's table before it opens.
                    if (oEntrega != null && oEntregaNE.GetDataTable().Rows.Contains(oEntrega.IdObjeto))
                    {
                        ListadoEntregas.EntrarEntrega(oEntrega, this);
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }
        }

        /// <summary>Starts a new background task of this screen: tokenTask is its cancellation.</summary>
        private void IniciarTarea()
        {
            // Each call replaces source with a new CancellationTokenSource; tokens taken from an
            // earlier source are not affected by the new one.
            source = new System.Threading.CancellationTokenSource();
            tokenTask = source.Token;
        }
    }
}
