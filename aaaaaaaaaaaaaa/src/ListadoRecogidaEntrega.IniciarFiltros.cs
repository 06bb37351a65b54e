/*
 * Applies the filter dialog's choices to the pickup and delivery list, runs a data synchronization
 * and reports its outcome, and decides whether the signature-removal option is offered.
 * IniciarFiltros reads the centro, area, address and date controls of dialogFiltros. From them it
 * builds a condition string in strFiltroRecogidasEntregas and an array of centro ids, then either
 * passes them to FiltrarListaRecogidasEntregas or empties the adapter. Sincronizar saves pending
 * processes, reloads shared lookup lists in the background, waits on the sync timer and then
 * reports the result on the UI thread. The two MostrarOpcionEliminarFirma methods set menuAdmin
 * from the process configuration tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using Entidades;

using Firebase.Perf;
using Newtonsoft.Json;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoRecogidaEntrega<T> : Activity
    {
        /// <summary>
        /// Set only by the two MostrarOpcionEliminarFirma methods below. It is false whenever no
        /// linked process row exists or a lookup throws.
        /// </summary>
        private bool menuAdmin = false;
        /// <summary>
        /// Static, so it is shared by every instance of the same closed
        /// ListadoRecogidaEntrega&lt;T&gt; type. Sincronizar creates the preload task once and
        /// keeps it, even after it has finished.
        /// </summary>
        private static Task precargarDatosTask = null;
        /// <summary>
        /// Runs when the filter dialog is applied. The finally block ends the progress bar and
        /// dismisses the dialog on every path. A thrown exception is only reported through
        /// Consola.MostrarError, and the list is then not refiltered.
        /// </summary>
        private void IniciarFiltros()
        {
            // Becomes true when a postal code, town or province filter leaves no centros. The list
            // is then cleared instead of being queried.
            bool no_hay_datos = false;
            try
            {
                Spinner spinnerCentros = (Spinner)dialogFiltros.FindViewById(Resource.Id.SpinnerCentros);
                // Position 0 means no centro chosen. Any other position indexes
                // oListCentrosFiltros one lower.
                int posCentro = (int)spinnerCentros.SelectedItemId;
                string value = (string)spinnerCentros.SelectedItem;

                TextView tvFechaRecogidaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.TextViewFechaRecogidaDesde);
                TextView tvFechaRecogidaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.TextViewFechaRecogidaHasta);
                // With filtroTipoFecha 0, both ends of the range are forced to today, whatever the
                // text views held.
                if (filtroTipoFecha == 0)
                {
                    tvFechaRecogidaDesde.Text = DateTime.Today.ToShortDateString2();
                    tvFechaRecogidaHasta.Text = DateTime.Today.ToShortDateString2();
                }

                char[] delimitador = { '/' };
                string[] fsd = new string[3];
                // The text is read as day/month/year: "d/m/y" gives fsd[0] as the day, fsd[1] as
                // the month and fsd[2] as the year. Fewer than three parts, or non-numeric parts,
                // throw and end in the catch.
                fsd = tvFechaRecogidaDesde.Text.Split(delimitador);

                DateTime fecha_desde = new DateTime(Int32.Parse(fsd[2]), Int32.Parse(fsd[1]), Int32.Parse(fsd[0]));

                String diad = fecha_desde.Day.ToString();
                String mesd = fecha_desde.Month.ToString();
                String anod = fecha_desde.Year.ToString();

                String FechaDesde = mesd + "/" + diad + "/" + anod;


                string[] fsh = new string[3];
                fsh = tvFechaRecogidaHasta.Text.Split(delimitador);
                DateTime fecha_hasta = new DateTime(Int32.Parse(fsh[2]), Int32.Parse(fsh[1]), Int32.Parse(fsh[0]));

                diad = fecha_hasta.Day.ToString();
                mesd = fecha_hasta.Month.ToString();
                anod = fecha_hasta.Year.ToString();

                String fechaHasta = mesd + "/" + diad + "/" + anod;

                // Both strings compared against FechaPrevista are rebuilt here, from the start
                // of the first day (00:00:00) to the end of the last (23:59:59).
                FechaDesde = fecha_desde.ToShortDateString2() + " 00:00:00";
                fechaHasta = fecha_hasta.ToShortDateString2() + " 23:59:59";

                // centros gathers every centro id the query covers and is passed to
                // FiltrarListaRecogidasEntregas. areas is never filled here, so it is published as
                // an empty array.
                var centros = new List<int>(); // CENTROS AFECTADOS POR LA CONSULTA
                var areas = new List<int>(); // AREAS AFECTADOS POR LA CONSULTA

                // A chosen centro filters by that single centro. Otherwise the centros come from
                // the client, the area and the address fields.
                if (posCentro != 0)
                {
                    List<Entidades.Centro> listaCentro = new List<Entidades.Centro>();
                    if (idCteSeleccionado != "")
                    {
                        // Quotes in both values are doubled so they stay inside the single-quoted
                        // literals of the condition.
                        listaCentro = oCentroNE.GetAll("IdObjCliente='" + idCteSeleccionado?.Replace("'", "''") + "' and  Descripcion='" + value?.Replace("'", "''") + "'", "", false);
                    }
                    else
                    {
                        List<Entidades.Centro> oListCentros = new List<Entidades.Centro>();
                        // With posCentro 3, the cached entry at index 2 is used if the cache holds
                        // at least three. Otherwise a lookup by description follows.
                        if (oListCentrosFiltros.Count >= posCentro)
                            oListCentros.Add(oListCentrosFiltros[posCentro - 1]);
                        listaCentro = oListCentros;
                        if (listaCentro.Count == 0)
                        {
                            listaCentro = oCentroNE.GetAll("Descripcion='" + value?.Replace("'", "''") + "'", "", false);
                        }
                    }

                    // If nothing matched, listaCentro is empty and this index throws, so the catch
                    // reports it and strFiltroRecogidasEntregas is left unchanged.
                    Entidades.Centro oCentro = (Entidades.Centro)listaCentro[0];
                    if (oCentro != null)
                    {
                        centros.Add(oCentro.IdObjeto);
                        // With RequierePlanificacionTrabajoTecnico 0, the filter also bounds
                        // FechaPrevista by the day range. Any other value filters by centro only.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            strFiltroRecogidasEntregas = "IdObjCentro = " + oCentro.IdObjeto + " AND FechaPrevista >= '" + FechaDesde + "' AND FechaPrevista <= '" + fechaHasta + "'";
                        }
                        else
                        {
                            strFiltroRecogidasEntregas = "IdObjCentro = " + oCentro.IdObjeto;
                        }
                    }
                    else if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        strFiltroRecogidasEntregas = "FechaPrevista >= '" + FechaDesde + "' AND FechaPrevista <= '" + fechaHasta + "'";
                    }
                }
                else
                {

                    // Stays 0 when no area is chosen or no description matches, which means no
                    // area restriction in the centro query below.
                    int idArea = 0;

                    Spinner spinnerArea = (Spinner)dialogFiltros.FindViewById(Resource.Id.SpinnerAreas);
                    int pos = (int)spinnerArea.SelectedItemId;
                    string nombreArea = (string)spinnerArea.SelectedItem;

                    if (pos != 0)
                    {
                        DataTable dt = oAreaNE.GetDataTable();
                        var AreaList = new List<Area>();
                        // Same one-lower indexing as the centro spinner: position 2 uses
                        // oListAreaFiltros[1] when it exists.
                        if (oListAreaFiltros.Count>=pos)
                            idArea = oListAreaFiltros[pos - 1].IdObjeto;

                        // Fallback lookup: the first area row whose Descripcion equals the spinner
                        // text exactly. FirstOrDefault gives 0 when there is none.
                        if(idArea==0)
                            idArea = dt.AsEnumerable()
                        .Where(c => c.Field<string>("Descripcion").Equals(nombreArea))
                        .Select(c => c.Field<int>("IdObjeto"))
                        .FirstOrDefault();
                    }
                    List<Entidades.Centro> listaCentros = new List<Entidades.Centro>();
                    // Four cases: client and area, client only, area only, or every centro with an
                    // empty condition.
                    if (idCteSeleccionado != "")
                    {
                        // si hay filtro por area
                        if (idArea != 0)
                        {
                            listaCentros = oCentroNE.GetAll("IdObjCliente = '" +
                                idCteSeleccionado?.Replace("'", "''") + "' and IdObjArea=" + idArea, "", false);
                        }
                        else
                        { // TODOS LOS CETROS POR IDCTE
                            listaCentros = oCentroNE.GetAll("IdObjCliente = '" +
                                idCteSeleccionado?.Replace("'", "''") + "'", "", false);
                        }
                    }
                    else if (idArea != 0)
                    {
                        listaCentros = oCentroNE.GetAll("IdObjArea=" + idArea, "", false);
                    }
                    else
                    {
                        listaCentros = oCentroNE.GetAll("", "", false);
                    }

                    if (listaCentros != null)
                    {
                        EditText editTextLocalidad = (EditText)dialogFiltros.FindViewById(Resource.Id.EditTextLocalidadFiltros);
                        EditText editTextProvincia = (EditText)dialogFiltros.FindViewById(Resource.Id.EditTextProvinciaFiltros);
                        EditText editTextCodPostal = (EditText)dialogFiltros.FindViewById(Resource.Id.EditTextCodPostalFiltro);


                        string localidad = "";
                        string provincia = "";
                        string codpostal = "";

                        if (editTextLocalidad.Text != "")
                        {
                            localidad = editTextLocalidad.Text;
                        }
                        if (editTextProvincia.Text != "")
                        {
                            provincia = editTextProvincia.Text;
                        }
                        if (editTextCodPostal.Text != "")
                        {
                            codpostal = editTextCodPostal.Text;
                        }

                        // Each address filter is an uppercase, trimmed substring match that drops
                        // centros whose field is null. For example, codpostal "08" keeps "08001".
                        // The filters run in sequence, so once the list is empty it stays empty
                        // and no_hay_datos stays true.
                        if (codpostal != "")
                        {
                            listaCentros = listaCentros.Where(x => x.Codpostal != null).Where(c => c.Codpostal.ToUpper().Trim().Contains(codpostal.ToUpper().Trim())).ToList();
                            if (listaCentros.Count == 0)
                                no_hay_datos = true;
                        }
                        if (localidad != "")
                        {
                            listaCentros = listaCentros.Where(x => x.Localidad != null).Where(c => c.Localidad.ToUpper().Trim().Contains(localidad.ToUpper().Trim())).ToList();
                            if (listaCentros.Count == 0)
                                no_hay_datos = true;
                        }
                        if (provincia != "")
                        {
                            listaCentros = listaCentros.Where(x => x.Provincia != null).Where(c => c.Provincia.ToUpper().Trim().Contains(provincia.ToUpper().Trim())).ToList();
                            if (listaCentros.Count == 0)
                                no_hay_datos = true;
                        }
                    }

                    string where = "";
                    string criterio = "";

                    // Builds an OR chain: centros 4 and 9 give "IdObjCentro = 4 OR IdObjCentro =
                    // 9". criterio is empty only before the first term.
                    foreach (Entidades.Centro oCentro in listaCentros)
                    {
                        centros.Add(oCentro.IdObjeto);
                        where = where + criterio + "IdObjCentro = " + oCentro.IdObjeto;
                        criterio = " OR ";
                    }

                    // With no centros, only the date range applies, and only when planning is not
                    // required. Otherwise strFiltroRecogidasEntregas keeps its previous value.
                    if (where.Trim() == "")
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            strFiltroRecogidasEntregas = "FechaPrevista >= '" + FechaDesde + "' AND FechaPrevista <= '" + fechaHasta + "'";
                        }
                    }
                    else
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            // The parentheses keep the OR chain grouped, so the date bounds apply
                            // to every centro in it.
                            strFiltroRecogidasEntregas = "(" + where + ") AND FechaPrevista >= '" + FechaDesde + "' AND FechaPrevista <= '" + fechaHasta + "'";
                        }
                        else {
                            strFiltroRecogidasEntregas = "("+where+")";
                        }
                    }
                }

                // Only a non-empty result updates the shared centros and areas arrays, the saved
                // date texts and estadoAux before the list is filtered.
                if(no_hay_datos == false)
                {
                    ListadoRecogidaEntrega<T>.centros = centros.ToArray();
                    ListadoRecogidaEntrega<T>.areas = areas.ToArray();
                    dFechaDesdeAux = fecha_desde.ToShortDateString2();
                    dFechaHastaAux = fecha_hasta.ToShortDateString2();

                    estadoAux = filtroEstado;

                    FiltrarListaRecogidasEntregas(
                        ListadoRecogidaEntrega<T>.centros,
                        fecha_desde,
                        fecha_hasta,
                        filtroEstado,
                        true
                    );
                }
                else
                { 
                    // Empty result: the adapter gets a new empty list and is refreshed.
                    // tipoTrabajo 1 selects the wording for recogidas, and any other value the
                    // wording for entregas.
                    adapter.ListaRecogidaEntrega = new List<DataRow> { };
                    adapter.ActualizarLista();
                   if(FichasRecogidaEntrega.tipoTrabajo == 1)
                    {
                        Consola.MostrarMensaje("No se encontraron recogidas para los criterios especificados", "Telrator", 0, true);
                    }
                   else
                    {
                        Consola.MostrarMensaje("No se encontraron entregas para los criterios especificados", "Telrator", 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
            finally
            {
                UIHelper.FinalizarProgressBar();
                if (dialogFiltros != null)
                    dialogFiltros.Dismiss();
            }

        }




        /// <summary>
        /// Blocks its caller in the polling loop below, so the UI work is queued through
        /// RunOnUiThread. bForzarDescargaCompleta is only passed through to IniciarActualizarLista.
        /// </summary>
        private void Sincronizar(bool bForzarDescargaCompleta)
        {
            if(precargarDatosTask == null)
            {
                precargarDatosTask = PrecargarTR.Precarga();
            }

            string mensaje_guardar = "";

            string mensaje_sincronizacion = "";
            string mensaje_privolor = "";
            // The lambda captures these locals. The values IniciarActualizarLista writes through
            // ref therefore land in the same variables the final UI block reads.
            RunOnUiThread(() =>
            {
                UIHelper.isOnline(true);
                IniciarActualizarLista(true, ref mensaje_sincronizacion, ref mensaje_privolor, bForzarDescargaCompleta);
            });

            // Pending processes are saved only when the sync timer is not already running. A
            // failure is kept in mensaje_guardar and shown later rather than stopping the sync.
            if (!SincroTimer.Proceso)
            {
                try
                {
                    double codigo = 0;
                    string mensaje = "";
                    string sDetalle = "";
                    DataProvider.GuardarGeneral(ref codigo, ref mensaje, ref sDetalle);
                }
                catch (Exception ex)
                {
                    mensaje_guardar = ex.Message;
                }
            }

            // Not awaited: the shared client, centro and equipment-type lists are reloaded in the
            // background while the method goes on.
            Task.Run(() => {
                
                FichasRecogidaEntrega.oListCliente = oClienteNE.GetAll("IdObjCliente IN (SELECT IdObjEmpresa FROM ConfigEmpresa WHERE Lectura=1)", "Descripcion", false);
                FichasRecogidaEntrega.oListCentro = oCentroNE.GetAll("IdObjCentro IN (SELECT IdObjCentro FROM ConfiguracionRapidaGestores WHERE Lectura=1)", "", false);
                FichasRecogidaEntrega.oListTipoEquipamiento = oTipoEquipamientoNE.GetAllByTipoDocumento(oConfig.IdObjTipoDocumento);
            });

            // Polls once a second, blocking this thread, until a process id appears or the sync
            // timer stops running.
            while (ProcesosRecogidaEntrega.IdProcesoRecogidaEntrega == null && SincroTimer.Proceso)
            {
                Thread.Sleep(1000);
            }
            if (adapter != null)
            {
                // Reapplies the current search text so the refreshed data stays filtered the same
                // way.
                adapter.GetFilter().InvokeFilter(adapter.buscando);
                adapter.NotifyDataSetChanged();
            }

            // The save error is shown both as a console message and as a long toast built from the
            // user's language phrase.
            if (mensaje_guardar != "")
            {
                RunOnUiThread(() =>
                {
                    Consola.MostrarMensaje("No se puedo guardar procesos iniciados: " + mensaje_guardar, "TELRATOR", 0, true);
                    Toast.MakeText(this, NEGOCIO.ConfigLanguageNE().GetFrasePorUsuario(DataProvider.IdObjUsuario, "TEXTO_NO_CERRO_PROCESO")
                        + " ANTERIORMENTE", ToastLength.Long).Show();
                });
            }


            // Final UI step: it re-enables the GPS timer, closes the list update and reports the
            // sync result, then always ends the sync task and releases the rotation lock.
            RunOnUiThread(() =>
            {
                // Any exception in this block is swallowed; the finally still runs.
                try
                {
                    SincroTimerGPS.Activado = true;
                    FinIniciarActualizarLista(mensaje_sincronizacion);

                    UIHelper.FinalizarProgressBar();

                    sincronizando = false;
                    // Only an exact "OK" after trimming counts as full success. It deletes the
                    // downloaded equipment file and clears the cached lookup lists and Data.Cache.
                    if ("OK".Equals(mensaje_sincronizacion.Trim()))
                    {
                        GestorArchivos.EliminarArchivoEquiposDescargados();

                        FichasRecogidaEntrega.oListCliente = null;
                        FichasRecogidaEntrega.oListCentro = null;
                        FichasRecogidaEntrega.oListTipoEquipamiento = null;

                        if (FichasRecogidaEntrega.tipoTrabajo == 1)
                        {
                            Consola.MostrarMensaje("Sincronizacion de recogidas completada correctamente", "TELRATOR", 0, true);
                        }
                        else
                        {
                            Consola.MostrarMensaje("Sincronizacion de entregas completada correctamente", "TELRATOR", 0, true);
                        }

                        Data.Cache.ClearCache();
                    }
                    // A result containing "OK2" means the app is outdated. With "##", the text
                    // after the first "##" is the download link: "OK2##X##Y" gives "X", which is
                    // shown and opened with a view intent.
                    if (mensaje_sincronizacion.Trim().Contains("OK2"))
                    {
                        string Url = "";
                        if (mensaje_sincronizacion.Contains("##"))
                        {
                            string[] listaUrls = mensaje_sincronizacion.Split(new String[] { "##" }, StringSplitOptions.None);
                            Url = listaUrls[1];
                            string mensaje = "Sincronizacion completada correctamente.\n" +
                                "\nLa aplicación que esta utilizando no esta actualizada respecto a la ultima version suministrada. Descargue el apk desde el siguiente link:";
                            Consola.MostrarMensajeUrl(Html.FromHtml(mensaje + "<a href='" + Url + "'><br>"
                                + Url + "</a><br>" + "<p>Cuando termine de instalar el nuevo apk recuerde borrar los datos de la aplicación</p>"), "TELRATOR", 0, true);

                            var uri = Android.Net.Uri.Parse(Url);
                            Intent intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        }
                        else
                            Consola.MostrarMensaje("Sincronizacion completada correctamente.\n" +
                                "\nLa aplicación que esta utilizando no esta actualizada respecto a la ultima version suministrada. Solicite el ultimo APK disponible a su administrador", "TELRATOR", 0, true);
                    }
                    // Any "KO" means another sync is unfinished. Every other result that is not
                    // exactly "OK", "OK2" included, shows mensaje_privolor when it is not empty.
                    if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                    {
                        Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "TELRATOR", 0, true);
                    }
                    else if (!"OK".Equals(mensaje_sincronizacion.Trim()))
                    {
                        if (!String.IsNullOrEmpty(mensaje_privolor))
                            Consola.MostrarMensaje("Se presento el siguiente problema al intentar enviar los datos a privoLor: " + System.Environment.NewLine + System.Environment.NewLine + mensaje_privolor, "TELRATOR", 0, true);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Ending the sync task must not prevent the rotation lock from being released,
                    // so its errors are ignored.
                    try
                    {
                        Global.FinalizarTareaSincronizacion();
                    }catch(Exception) { }
                    Global.QuitarFijacionRotacion(this);
                }
            });
        }

        /// <summary>
        /// Takes the first configured process linked to tipotrabajo and counts the current
        /// technician's signature rows for its Codigo. countFirma is an int, so it is never null
        /// and its text is never empty. menuAdmin therefore becomes the negation of
        /// BAceptarCancelarOrden whenever a linked process exists, even when the count is 0.
        /// </summary>
        private void MostrarOpcionEliminarFirmaRecogida(int tipotrabajo)
        {
            try
            {
                // ToList runs the query once, so the Count and FirstOrDefault below reuse the same
                // matches.
                IEnumerable<DataRow> rows_eco = ProcesosRecogidaEntrega.dataTableConfigProcesos.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).ToList();
        
                if (rows_eco.Count() > 0)
                {
                    DataRow oRecogidaEntregaRow = rows_eco.FirstOrDefault();
                    var countFirma = ProcesosRecogidaEntrega.DataRowsPostFirmas.AsEnumerable().Where(x => x.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                     && x.Field<string>("CodigoDocumentoVinculado").Equals(oRecogidaEntregaRow.Field<string>("Codigo"))).Count();

                    if (countFirma != null && countFirma.ToString() != "" && !NEGOCIO.ConfigGlobalNE().GetConfiguracion().BAceptarCancelarOrden)
                    {
                        this.menuAdmin = true;
                    }
                    else
                    {
                        this.menuAdmin = false;
                    }
                }
                else
                {
                    this.menuAdmin = false;
                }
            }
            catch (Exception ex)
            {
                this.menuAdmin = false;
                // A DBNull field makes Field<int> or Field<string> throw. The catch then hides the
                // option and reports the error.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "Object reference not set to an instance of an object");
            }
        }
        /// <summary>
        /// Same lookup and rule as MostrarOpcionEliminarFirmaRecogida, with the same effect on
        /// menuAdmin for the given tipotrabajo.
        /// </summary>
        private void MostrarOpcionEliminarFirmaEntrega(int tipotrabajo)
        {
            try
            {

                IEnumerable<DataRow> rows_eco = ProcesosRecogidaEntrega.dataTableConfigProcesos.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).ToList();
        
                if (rows_eco.Count() > 0)
                {
                    DataRow oRecogidaEntregaRow = rows_eco.FirstOrDefault();
                    // The count compares each row's IdObjTecnico with DataProvider.IdObjTecnico
                    // and its CodigoDocumentoVinculado with the first linked process's Codigo.
                    var countFirma = ProcesosRecogidaEntrega.DataRowsPostFirmas.AsEnumerable().Where(x => x.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                    && x.Field<string>("CodigoDocumentoVinculado").Equals(oRecogidaEntregaRow.Field<string>("Codigo"))).Count();

                    if (countFirma != null && countFirma.ToString() != "" && !NEGOCIO.ConfigGlobalNE().GetConfiguracion().BAceptarCancelarOrden)
                    {
                        this.menuAdmin = true;
                    }
                    else
                    {
                        this.menuAdmin = false;
                    }
                }
                else
                {
                    this.menuAdmin = false;
                }
            }
            catch (Exception ex)
            {
                this.menuAdmin = false;
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "Object reference not set to an instance of an object");
            }
        }
    }
}
