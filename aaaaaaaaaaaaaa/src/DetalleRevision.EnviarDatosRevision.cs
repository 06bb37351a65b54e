/*
 * These partial members of the revision screen finish a revision: adding a zone to it, checking
 * that every zone was revised, sending everything to the server, and pre-closing it.
 * GuardarRevisionCompleta and EnviarDatosRevision run the same zone check over oListZonasFinal.
 * Online they call SincronizarRevision; offline they call PreCerrarRevision(false), after a
 * confirmation when VerificarEquiposRevisados reports pending privoLor equipment.
 * SincronizarDatosCompletosRevision sends each zone's changes, downloads the zones that need it
 * and saves the general data on a background task. It then returns to the UI thread, where
 * EnviarDatosFinalizarRevision releases the rotation lock and pre-closes with
 * PreCerrarRevision(true). The members share oRevision, oListZonasFinal, the datasets in
 * GestorArchivos and the this.mensaje field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Locations;
using Android.Runtime;
using Android.Provider;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Util;
using System.Net.NetworkInformation;
using aaaaaaaaaaaaaa;
using Entidades;
using Negocio;
using Sincronizacion;
using Data;
using System.Net.Http;
using Java.IO;
using Object = Java.Lang.Object;
using SincroServiceCliente = Sincronizacion.SyncroServiceCliente;


namespace aaaaaaaaaaaaaa
{

    public partial class DetalleRevision :  Android.App.Activity
    {
        /// <summary>
        /// Completes adding a zone once its send to the server has finished, using the class fields
        /// mensaje_error and sincronizado set before the call. Any exception is caught here, so the
        /// finally block still ends the progress bar and releases the rotation lock on every path.
        /// </summary>
        private async void ActualizarZonaPeriodicidad(Zona oZona,TelratorDialog dialogAgregarZona)
        {
            try
            {
                // The zone is kept only when there is no error text and the send is marked as
                // synchronized. Any other combination goes to the cleanup branch below.
                if ((mensaje_error == "")&& (sincronizado == true))
                {
                    // This list, sorted by description, is the one handed to the adapter when the
                    // zone is added.
                    List<Zona> aZona = await oZonaNE.GetAllAsync("IdObjCentro=" + oRevision.IdObjCentro, "descripcion ASC");
                    // A negative IdObjeto is replaced by the centre's zone with the largest id.
                    // For example, ids {-1, 12, 40} give zone 40. If the centre has no zones,
                    // oZona keeps its negative id and still passes the non-zero check below.
                    if(oZona.IdObjeto < 0)
                    {
                        List<Zona> aZonaOrden = await oZonaNE.GetAllAsync("IdObjCentro=" + oRevision.IdObjCentro, "IdObjeto DESC");
                        // The in-memory sort makes element 0 the largest IdObjeto regardless of
                        // how the query string ordered the rows.
                        aZonaOrden = aZonaOrden.AsEnumerable().OrderByDescending(z => z.IdObjeto).ToList();
                        if (aZonaOrden.Count > 0)
                            oZona = aZonaOrden[0];
                    }
                    // An id of 0 skips adding the zone. The dialog then stays open and only the
                    // finally block runs.
                    if (oZona.IdObjeto != 0)
                    {
                        long intNextID = 0;
                        // Adds an empty zone detail for this revision. intNextID is passed by ref,
                        // but its value is not read afterwards.
                        oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, oZona.IdObjeto, ref intNextID, oRevision.Codigo, false, true);
                        oAdapter.Zonas = aZona;
                        // The progress bar is ended and the dialog closed before the restart, so
                        // neither is left on top of the recreated screen.
                        UIHelper.FinalizarProgressBar();
                        dialogAgregarZona.Dismiss();
                        this.RestartActivity();
                    }
                  
                }
                else
                {
                    //Borrar zona del dataativo
                    List<Zona> aZona = oZonaNE.GetAll("IdObjeto < 0 AND IdObjCentro=" + oRevision.IdObjCentro, "IdObjeto ASC");
                    // On failure, a locally created zone (negative id) is removed from the
                    // in-memory dataset so it does not stay on the device without a server id.
                    if (aZona.Count > 0)
                    {
                        // The ascending result is re-sorted descending, so the negative id nearest
                        // zero is chosen. For example, {-3, -1} removes -1.
                        aZona = aZona.AsEnumerable().OrderByDescending(z => z.IdObjeto).ToList();
                        oZona = aZona[0];
                        // Rows.Contains and Rows.Find look rows up by the table's primary key, so
                        // the key column must hold IdObjeto.
                        if (GestorArchivos.ArchivoDat.Ds.Tables["Zona"].Rows.Contains(oZona.IdObjeto))
                        {
                            DataRow oRow = GestorArchivos.ArchivoDat.Ds.Tables["Zona"].Rows.Find(oZona.IdObjeto);
                            // An error while removing the row is ignored, so the error message
                            // below is still shown.
                            try { GestorArchivos.ArchivoDat.Ds.Tables["Zona"].Rows.Remove(oRow); }
                            catch (Exception ex) { };
                        }
                    }
                    // A specific error is shown with the add-zone dialog left open. Without one,
                    // the dialog is closed and a generic "could not send" message is shown.
                    if (mensaje_error != "")
                        Consola.MostrarMensaje(mensaje_error, Resource.String.TituloMensajeToolbar);
                    else
                    {
                        UIHelper.FinalizarProgressBar();
                        dialogAgregarZona.Dismiss();
                        Consola.MostrarMensaje("No se pudieron enviar los datos de la zona al servidor. Intente nuevamente", Resource.String.TituloMensajeToolbar);
                    }

                }
            }
            catch(Exception ex)
            {

            }
            finally
            {
                // Runs on success, failure and exception alike. On the success path the progress
                // bar was already ended once, before the restart.
                UIHelper.FinalizarProgressBar();
                //Finaliza el bloqueo de rotacion para la revision
                Global.QuitarFijacionRotacion(this);
            }
        }

        /// <summary>
        /// Saves the complete revision only when every zone has a revision. Online it syncs,
        /// offline it pre-closes locally. Pending privoLor equipment first needs the user's
        /// confirmation.
        /// </summary>
        private async void GuardarRevisionCompleta(TelratorDialog dialogConfirmacion, bool bForzarDescargaCompleta)
        {
            //Si alguna zona queda sin revisar, bloqueo el guardado de revisión completa
            bool zonaBloqueada = false;
            // The loop visits every zone without stopping early, so a single zone with no revision
            // record blocks the save. An empty oListZonasFinal blocks nothing.
            foreach (Zona oZona in oListZonasFinal)
            {
                // Clears the loaded revision dataset before each check, so every ExisteRevision
                // call starts with no dataset left over from the previous zone.
                GestorArchivos.ArchivoDatRevision.Ds = null;
                // Periodicity is passed as 0 and FechaPrevista is used as stored. The full sync
                // further down passes the real periodicity and the UTC date instead.
                if (!(oRevisionNE.ExisteRevision(oZona.IdObjCentro, oRevision.FechaPrevista, 0, oZona.IdObjeto, oRevision.Codigo)))
                {
                    zonaBloqueada = true;
                }                
            }
            if (!zonaBloqueada)
            {
                if (!DataProvider.Desconectado)
                {
                    //Revisa algún equipo que hubiera dejado pendiente por sincronizar con privoLor antes de sincronizar revisión
                    string mensaje_privoLor = this.VerificarEquiposRevisados();
                    // An empty message means nothing is pending with privoLor, so the sync starts
                    // with no extra question.
                    if (mensaje_privoLor == "")
                    {
                        SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, dialogConfirmacion, bForzarDescargaCompleta);
                    }
                    else
                    {

                        // The user decides whether to sync despite the pending equipment. Accept
                        // starts the sync and closes this dialog. Cancel only closes this dialog.
                        TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacionVerificacion.SetTitle(Resource.String.TituloMensajeToolbar);
                        dialogConfirmacionVerificacion.SetCancelable(true);
                        dialogConfirmacionVerificacion.SetContentView(Resource.Layout.ConfirmacionAceptarCancelar);
                        TextView tvTextoMensaje = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.tvMensaje);

                        tvTextoMensaje.Text = mensaje_privoLor;
                        Button btnConfirmacionAceptarCancelarAceptar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarAceptar);
                        btnConfirmacionAceptarCancelarAceptar.Click += (object sender, EventArgs e) =>
                        {
                            SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, dialogConfirmacion, bForzarDescargaCompleta);
                            dialogConfirmacionVerificacion.Dismiss();
                            
                        };
                        Button btnConfirmacionAceptarCancelarCancelar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarCancelar);
                        btnConfirmacionAceptarCancelarCancelar.Click += (object sender, EventArgs e) =>
                        {
                            dialogConfirmacionVerificacion.Dismiss();
                        };
                        dialogConfirmacionVerificacion.Show();

                    }
                }
                else
                {
                    
                    // In disconnected mode the revision is pre-closed locally with
                    // PreCerrarRevision(false). The toast tells the user that the server sync did
                    // not happen.
                    Toast.MakeText(this, "No se pudo acceder al servidor para sincronizar la revision completa", ToastLength.Short).Show();
                    string mensaje_privoLor = this.VerificarEquiposRevisados();
                    if (mensaje_privoLor == "")
                    {
                        PreCerrarRevision(false);

                    }
                    else
                    {

                        // Same confirmation as the online path, except that Accept pre-closes
                        // locally instead of syncing.
                        TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacionVerificacion.SetTitle(Resource.String.TituloMensajeToolbar);
                        dialogConfirmacionVerificacion.SetCancelable(true);
                        dialogConfirmacionVerificacion.SetContentView(Resource.Layout.ConfirmacionAceptarCancelar);
                        TextView tvTextoMensaje = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.tvMensaje);

                        tvTextoMensaje.Text = mensaje_privoLor;
                        Button btnConfirmacionAceptarCancelarAceptar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarAceptar);
                        btnConfirmacionAceptarCancelarAceptar.Click += (object sender, EventArgs e) =>
                        {
                            PreCerrarRevision(false);
                            dialogConfirmacionVerificacion.Dismiss();
                            
                        };
                        Button btnConfirmacionAceptarCancelarCancelar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarCancelar);
                        btnConfirmacionAceptarCancelarCancelar.Click += (object sender, EventArgs e) =>
                        {
                            dialogConfirmacionVerificacion.Dismiss();
                        };
                        dialogConfirmacionVerificacion.Show();

                    }
                }
            }
            else
            {
                // Blocked save: the confirmation dialog is closed first. A pre-closed revision
                // also gets its own notice, and then the zone message is always shown.
                dialogConfirmacion.Dismiss();
                if (oRevision.PreCerrado == 1)
                {
                    Consola.MostrarMensaje("La revision se encuentra precerrada", "", ConsoleMensajeDuration.Medium, true, false, false, false);
                }
                Consola.MostrarMensaje("No se puede finalizar la revision del centro hasta que realice la revision de cada zona o se descargue toda la revision", "", ConsoleMensajeDuration.Medium, true, false, false, false);
            }


        }
    

        /// <summary>
        /// Same zone check as the full save. Online it syncs straight away, and only the offline
        /// path checks for pending privoLor equipment.
        /// </summary>
        private async void EnviarDatosRevision(TelratorDialog dialogConfirmacion)
        {
            //Si alguna zona queda sin revisar, bloqueo el guardado de revisión completa
            bool zonaBloqueada = false;
            // Same zone check as GuardarRevisionCompleta: every zone is tested, and any missing
            // revision record blocks the send.
            foreach (Zona oZona in oListZonasFinal)
            {
                // The revision dataset is cleared before each ExisteRevision call, as in
                // GuardarRevisionCompleta.
                GestorArchivos.ArchivoDatRevision.Ds = null;
                if (!(oRevisionNE.ExisteRevision(oZona.IdObjCentro, oRevision.FechaPrevista, 0, oZona.IdObjeto,oRevision.Codigo)))
                {
                    zonaBloqueada = true;
                }
            }
            
            if (!zonaBloqueada)
            {
                if (!DataProvider.Desconectado)
                {
                            // The full sync here always passes false for bForzarDescargaCompleta,
                            // so this path never asks for the forced full download.
                            SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, dialogConfirmacion,false);
                }
                else
                {
                    // Offline, the toast is shown first, then the pending privoLor check decides
                    // between pre-closing at once and asking the user.
                    Toast.MakeText(this, "No se pudo acceder al servidor para enviar los datos de la revision completa", ToastLength.Short).Show();
                    //revisa algún equipo que hubiera dejado pendiente por sincronizar con privoLor antes de sincronizar revisión
                    string mensaje_privoLor = this.VerificarEquiposRevisados();
                    if (mensaje_privoLor == "")
                    {
                        PreCerrarRevision(false);

                    }
                    else
                    {

                        // Accept pre-closes locally and Cancel only closes the dialog. Neither
                        // choice contacts the server.
                        TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, Resource.Layout.ConfirmacionAceptarCancelar);
                        dialogConfirmacionVerificacion.SetTitle(Resource.String.TituloMensajeToolbar);
                        dialogConfirmacionVerificacion.SetCancelable(true);
                        dialogConfirmacionVerificacion.SetContentView(Resource.Layout.ConfirmacionAceptarCancelar);
                        TextView tvTextoMensaje = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.tvMensaje);

                        tvTextoMensaje.Text = mensaje_privoLor;
                        Button btnConfirmacionAceptarCancelarAceptar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarAceptar);
                        btnConfirmacionAceptarCancelarAceptar.Click += (object sender, EventArgs e) =>
                        {
                            PreCerrarRevision(false);
                            dialogConfirmacionVerificacion.Dismiss();
                            

                        };
                        Button btnConfirmacionAceptarCancelarCancelar = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarCancelar);
                        btnConfirmacionAceptarCancelarCancelar.Click += (object sender, EventArgs e) =>
                        {
                            dialogConfirmacionVerificacion.Dismiss();
                        };
                        dialogConfirmacionVerificacion.Show();

                    }
                }
            }
            else
            {
                // Same blocked-save handling as GuardarRevisionCompleta: close the dialog, mention
                // the pre-closed state if PreCerrado is 1, then show the zone message.
                dialogConfirmacion.Dismiss();
                if (oRevision.PreCerrado == 1)
                {
                    Consola.MostrarMensaje("La revision se encuentra precerrada", "", ConsoleMensajeDuration.Medium, true, false, false, false);
                }
                Consola.MostrarMensaje("No se puede finalizar la revision del centro hasta que realice la revision de cada zona o se descargue toda la revision", "", ConsoleMensajeDuration.Medium, true, false, false, false);
            }


        }
        /// <summary>
        /// Sends every zone with local changes, downloads the zones the server marks as changed,
        /// saves everything, and syncs the general tables when the revision is complete.
        /// </summary>
        /// <summary>After the full sync: shows pMensajeError if there is one, else goes on to the revision's closing.</summary>
        void EnviarDatosFinalizarRevision(string pMensajeError, bool pFlag)
        {
            // The rotation lock taken when the full sync starts is released here, before either
            // outcome.
            Global.QuitarFijacionRotacion(this);
            // An empty message leads to PreCerrarRevision(true). The offline paths above call
            // PreCerrarRevision with false instead.
            if (pMensajeError != "")
                Consola.MostrarMensaje(pMensajeError);
            else
                PreCerrarRevision(true);
        }

        /// <summary>
        /// Runs the complete sync of every zone on a background task, then reports on the UI
        /// thread. mensaje_error here is a local, separate from the class field of the same name.
        /// The lambdas and the continuation capture it, so the background work and the UI step
        /// share it.
        /// </summary>
        private async void SincronizarDatosCompletosRevision(bool bForzarDescargaCompleta,Dialog dialogConfirmacion)
        {
            Negocio.Global.StartClock("Iniciar sincronizacion completa de revision");

            // Waits for any sync task already running, so two syncs do not work on the same local
            // data at once.
            await Global.EsperarTareaSincronizacion();

            string mensaje_error = "";
            string mensaje_error_zona = "";

            try
            { 
                SincroTimerGPS.Activado = false;
                // The null-conditional is needed because the retry from the error dialog calls
                // this method with a null dialog.
                dialogConfirmacion?.Dismiss();
                GestorArchivos.CloseZonaRevision(true);
                // Rotation stays locked for the whole sync. EnviarDatosFinalizarRevision releases
                // it.
                Global.FijarRotacion(this);
                intCantSincCompletas++;
                bool bRequiereReiniciarRevision = false;
                if (bForzarDescargaCompleta)
                {
                    bRequiereReiniciarRevision = true;
                    // Progress steps are the zone count plus 3: one per zone, then one after
                    // sending, one after downloading, and one after saving or after error
                    // handling. For example, 5 zones give 8 steps.
                    CrearProgressBar(GetString(Resource.String.TituloMensajeToolbar), GetString(Resource.String.Sincronizando_revision_completa_en_modo_total), oListZonasFinal.Count + 3, true, false);
                }
                else
                    CrearProgressBar(GetString(Resource.String.TituloMensajeToolbar), GetString(Resource.String.Sincronizando_revision_completa), oListZonasFinal.Count + 3, true, false);

                IniciarTarea();
                
                // The network and dataset work runs off the UI thread. The continuation below is
                // chained with the same tokenTask.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        GestorArchivos.CloseZonaRevision(true);
                        List<int> aIdObjCentro = new List<int>();
                        List<int> aIdObjPeriodicidad = new List<int>();
                        List<DateTimeOffset?> aFechaUltimaSincroRevision = new List<DateTimeOffset?>();
                        List<DataSyncroZona> aListDatosSincro = new List<DataSyncroZona>();
                        List<DataSyncroZona> aListDatosSincroSinZona = new List<DataSyncroZona>();
                        // Each zone goes into one of two lists. Zones with sync data go to
                        // aListDatosSincro. Zones with a revision but no data, or with no revision
                        // at all, go to aListDatosSincroSinZona. A zone whose dataset cannot be
                        // loaded or saved, or that throws, goes into neither list.
                        foreach (Zona oZona in oListZonasFinal)
                        {
                            // Unlike the pre-save check, this uses the UTC date and the revision's
                            // real periodicity.
                            if ((oRevisionNE.ExisteRevision(oRevision.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oZona.IdObjeto,oRevision.Codigo)))
                            {
                                DataSyncroZona oDataSincro = null;
                                try
                                {
                                    // The zone's dataset must load and its local changes must save
                                    // before its sync data is read. The && skips saving when
                                    // loading fails.
                                    if ((Global.CargarDataSetRevision(oRevision, oZona)) && (Global.GuardarCambiosLocales()))
                                    {
                                        oDataSincro = Sincronizacion.SyncroServiceCliente.GetDatosSincronizacionZona();
                                        Negocio.Global.StopClock("Fin obtener datos y cambios de zona:" + oZona.Descripcion + " para enviar al servidor");
                                        DateTimeOffset? dFechaUltimaSincro = Negocio.Global.GetFechaUltimaSincronizacionZonaRevision();
                                        Negocio.Global.StopClock("Fin obtener fecha de ultima sincronizacion de zona:" + oZona.Descripcion);
                                        // The zone id, description, revision code and last sync
                                        // date are stamped on the data so the server reply can be
                                        // matched back to the zone.
                                        if (oDataSincro != null)
                                        {
                                            oDataSincro.IdZona = oZona.IdObjeto;
                                            oDataSincro.DescripcionZona = oZona.Descripcion;
                                            oDataSincro.CodigoRevision = oRevision.Codigo;
                                            oDataSincro.FechaUltimaSincro = dFechaUltimaSincro;
                                            aListDatosSincro.Add(oDataSincro);
                                        }
                                        else
                                        {
                                            // A zone with no pending data is still recorded with
                                            // its last sync date, so its server state can be
                                            // checked below.
                                            DataSyncroZona oDatosSincroZona = new DataSyncroZona();
                                            oDatosSincroZona.IdZona = oZona.IdObjeto;
                                            oDatosSincroZona.DescripcionZona = oZona.Descripcion;
                                            oDatosSincroZona.CodigoRevision = oRevision.Codigo;
                                            oDatosSincroZona.MensajeServidor = "";
                                            oDatosSincroZona.MensajeprivoLor = "";
                                            oDatosSincroZona.FechaUltimaSincro = dFechaUltimaSincro;
                                            aListDatosSincroSinZona.Add(oDatosSincroZona);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine("Error al intentar obtener los datos de la zona: " + oZona.Descripcion + " para sincronizar la revision completa");
                                }
                                finally
                                {
                                    // Every zone's revision is closed whatever the outcome, so the
                                    // next zone starts from a closed state.
                                    GestorArchivos.CloseZonaRevision(false);
                                }
                            }
                            else
                            {
                                // A zone with no revision record gets a null last sync date and
                                // empty messages.
                                DataSyncroZona oDatosSincroZona = new DataSyncroZona();
                                oDatosSincroZona.IdZona = oZona.IdObjeto;
                                oDatosSincroZona.DescripcionZona = oZona.Descripcion;
                                oDatosSincroZona.CodigoRevision = oRevision.Codigo;
                                oDatosSincroZona.MensajeServidor = "";
                                oDatosSincroZona.MensajeprivoLor = "";
                                oDatosSincroZona.FechaUltimaSincro = null;
                                aListDatosSincroSinZona.Add(oDatosSincroZona);
                            }
                            this.AvanzarProgressBar();
                        }

                        // The adapter sends the zones with data. The list and the error text are
                        // passed by ref, so both can come back changed with the server's replies.
                        oAdapter.SincronizarRevisionProceso(ref aListDatosSincro, ref mensaje_error);
                        
                        this.AvanzarProgressBar();
                        // Zones without data are merged in only after sending, so they are never
                        // sent but are checked for a needed download.
                        aListDatosSincro.AddRange(aListDatosSincroSinZona);
                        foreach (DataSyncroZona oDatosZona in aListDatosSincro)
                        {
                            // Error texts are appended per zone until one reports
                            // "revision_cerrada", which replaces the whole text and stops further
                            // appends. For example, X (zone A), then revision_cerrada (zone B),
                            // then Y (zone C) leaves just "revision_cerrada".
                            if ((oDatosZona.MensajeServidor != "") && (oDatosZona.MensajeServidor != "OK") && (mensaje_error != "revision_cerrada"))
                            {
                                if (oDatosZona.MensajeServidor != "revision_cerrada")
                                    mensaje_error += " \n\n * " + oDatosZona.MensajeServidor + " Zona: - " + oDatosZona.DescripcionZona;
                                else
                                    mensaje_error = oDatosZona.MensajeServidor;
                            }
                            // Only zones the server accepted (OK, empty, or closed) can be queued
                            // for download.
                            if ((oDatosZona.MensajeServidor == "OK")||(oDatosZona.MensajeServidor == "")||(oDatosZona.MensajeServidor == "revision_cerrada"))
                            {
                                if (oDatosZona.RequiereSincronizarZona)
                                {
                                    // The three lists are filled in step, so one index describes
                                    // one zone: its id, the revision's periodicity and its last
                                    // sync date.
                                    Zona oZona = oZonaNE.GetByID(oDatosZona.IdZona.ToString());
                                    aIdObjCentro.Add(oZona.IdObjeto);
                                    aIdObjPeriodicidad.Add(oRevision.IdObjPeriodicidad);
                                    aFechaUltimaSincroRevision.Add(oDatosZona.FechaUltimaSincro);
                                    bRequiereReiniciarRevision = true;
                                }
                            }
                        }
                        // A new GUID is stored as DataProvider.CurrentToken and passed to the
                        // download call, and saving is enabled before the download runs.
                        string token = System.Guid.NewGuid().ToString();
                        DataProvider.CurrentToken = token;
                        DataService.PermitirGuardar = true;
                        var oRevisionCentroNE = new RevisionHistoricoCentroNE();
                        // Downloads the queued zones' previous results. bRequiereReiniciarRevision
                        // is passed by ref and can be changed here. bForzarDescargaCompleta is
                        // passed on.
                        mensaje_error_zona = oRevisionCentroNE.GetDatosResultadoRevisionAnteriorMultiple(oRevision.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), aIdObjPeriodicidad, aIdObjCentro, aFechaUltimaSincroRevision, ref bRequiereReiniciarRevision, oRevision.Codigo, token, true,bForzarDescargaCompleta);
                        this.AvanzarProgressBar();
                        // A reply of "OK" or empty is not an error. Anything else is appended as a
                        // new bullet.
                        if ((mensaje_error_zona != "") && (mensaje_error_zona != "OK"))
                            mensaje_error += " \n\n * " + mensaje_error_zona;
                        // The general save runs only when there are no errors, or when the only
                        // text is "revision_cerrada".
                        if ((mensaje_error.Trim() == "")|| (mensaje_error.Trim() == "revision_cerrada"))
                        {
                            Double intPorcentajeRevision = 0;
                            string str_privoLorAsociado = "";
                            string str_SincroprivoLor = "";
                            // GuardarGeneral returns, by ref, the percentage of pending data sent
                            // and the privoLor texts used below.
                            DataProvider.GuardarGeneral(ref intPorcentajeRevision, ref str_privoLorAsociado, ref str_SincroprivoLor);

                            this.AvanzarProgressBar();
                            // The general tables are synced only at exactly 100 percent.
                            if (intPorcentajeRevision == 100)
                            {
                                List<string> aTablasGeneral = new List<string>();
                                aTablasGeneral.Add("TablaSincronizar");
                                aTablasGeneral.Add("RegistroEliminado");
                                aTablasGeneral.Add("Periodicidad");
                                aTablasGeneral.Add("Centro");
                                aTablasGeneral.Add("Zona");
                                aTablasGeneral.Add("ProgramacionCentro");
                                aTablasGeneral.Add("ProcesoPeriodico");
                                aTablasGeneral.Add("MaterialRevisionGeneral");
                                aTablasGeneral.Add("ZonaDetalleRevision");
                                aTablasGeneral.Add("ZonaDetalleAnomalia");
                                aTablasGeneral.Add("ResultadoRevisionAnomalia");
                                aTablasGeneral.Add("EquipamientoGeneral");
                                aTablasGeneral.Add("GrupoEquipamiento");
                                aTablasGeneral.Add("ValorPredefinidoAtrib");

                                bool bTecnicoTieneAlmacen = false;
                                bTecnicoTieneAlmacen = TecnicoNE.TieneAlmacen();
                                // Stock tables are synced only when privoLor sync is on and the
                                // technician has a warehouse. The SyncprivoLor table needs only the
                                // privoLor setting.
                                if ((this.oConfig.SyncroprivoLor == 1) && (bTecnicoTieneAlmacen))
                                {
                                    aTablasGeneral.Add("StockMovil");
                                    aTablasGeneral.Add("StockMovilLotes");
                                    aTablasGeneral.Add("StockMovilAsignado");
                                }
                                if (this.oConfig.SyncroprivoLor == 1)
                                {
                                    aTablasGeneral.Add("SyncprivoLor");
                                }
                                


                                // The result comes back in the field this.mensaje. Empty, "OK" or
                                // any text containing "OK2" counts as success. Anything else sets
                                // an error that depends on whether the reconnect below succeeds.
                                DataProvider.SincronizarRevisiones(ref this.mensaje, ref str_SincroprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), aTablasGeneral, true, true,false);
                                if (((this.mensaje != "") && (this.mensaje != "OK")) && (!this.mensaje.Contains("OK2")))
                                {
                                    // A reconnect attempt tells a server error apart from a lost
                                    // connection, and each case gets its own resource message.
                                    Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                                    if (DataProvider.Desconectado == false)
                                    {
                                        mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa);
                                    }
                                    else
                                    {
                                        mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa_no_conectado);
                                    }

                                }
                                else if (this.mensaje == "OK")
                                {
                                    try
                                    {
                                        // A failed centre check repeats the general sync once,
                                        // with the same error handling. There is no second repeat.
                                        if (!this.oCentroNE.VerificacionCentro())
                                        {
                                            //Si centro ~ revisión ha ocurrido el error de VerificacionCentro, se hace el proceso de nuevo
                                            DataProvider.SincronizarRevisiones(ref this.mensaje, ref str_SincroprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), aTablasGeneral, true, true,false);
                                            if (((this.mensaje != "") && (this.mensaje != "OK")) && (!this.mensaje.Contains("OK2")))
                                            {
                                                Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                                                if (DataProvider.Desconectado == false)
                                                {
                                                    mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa);
                                                }
                                                else
                                                {
                                                    mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa_no_conectado);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Cached zones and predefined values are cleared so
                                            // later reads pick up the newly synced tables.
                                            oZonaNE.ClearCache();
                                            oValorPredefinidoAtribNE.ClearCache();
                                        }
                                    }
                                    catch (Exception exCentro)
                                    {
                                        // Only an exception whose message is "ErrorCentro"
                                        // triggers the single repeat. Other exceptions from the
                                        // check are dropped here.
                                        if (exCentro.Message == "ErrorCentro")
                                        {
                                            DataProvider.SincronizarRevisiones(ref this.mensaje, ref str_SincroprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), aTablasGeneral, true, true,false);
                                            if (((this.mensaje != "") && (this.mensaje != "OK")) && (!this.mensaje.Contains("OK2")))
                                            {
                                                Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                                                if (DataProvider.Desconectado == false)
                                                {
                                                    mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa);
                                                }
                                                else
                                                {
                                                    mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_revision_completa_no_conectado);
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                            else if ((intPorcentajeRevision > 0) && (intPorcentajeRevision < 100))
                            {
                                // A partial send replaces the error text with the percentage. For
                                // example, 40 gives "Se han enviado un 40% ...". A value of 0
                                // leaves the error text unchanged.
                                mensaje_error = "Se han enviado un " + intPorcentajeRevision.ToString() + "% de los datos pendientes al servidor. Vuelva a oprimir el icono de sincronizar la revision completa para intentar enviar los datos restantes.";
                            }
                            

                            }
                        else
                        {
                            // Server texts are mapped to friendlier resources. The xml check runs
                            // second, so a text with both "KO" and "xml" ends as the
                            // connection-cut message.
                            if (mensaje_error.IndexOf("KO") != -1)
                            {
                                mensaje_error = Global.GetAppResources().GetString(Resource.String.Existe_sincronizacion_en_curso);
                            }
                            if(mensaje_error.ToLower().Contains("xml"))
                            {
                                mensaje_error = Global.GetAppResources().GetString(Resource.String.Error_corte_conexion_revision_completa);
                            }

                            this.AvanzarProgressBar();
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception's message becomes the error shown to the user, so the
                        // continuation still runs and reports it.
                        mensaje_error = ex.Message;
                    }

                }, tokenTask).ContinueWith(task =>
                {
                    // Runs after the background work, even when it failed. It resets the
                    // disconnected flag and confirms the local save before any UI step.
                    DataProvider.Desconectado = false;
                    DataProvider.ConfirmarGuardadoLocal();

                    this.RunOnUiThread(() =>
                    {
                        UIHelper.FinalizarProgressBar();
                        // "revision_cerrada" is treated as success without the success toast. Both
                        // cases go to EnviarDatosFinalizarRevision with an empty message and
                        // pre-close.
                        if (mensaje_error == "")
                        {
                            Android.Widget.Toast.MakeText(Global.GetAppContext(), Resource.String.Revisión_completada_correctamente, Android.Widget.ToastLength.Short).Show();
                            EnviarDatosFinalizarRevision(mensaje_error, false);
                        }
                        else if (mensaje_error == "revision_cerrada")
                        {
                            EnviarDatosFinalizarRevision("", false);
                        }
                        else
                        {
                            // With no connection only a toast is shown. Otherwise the flag is
                            // reset and the user is offered a retry with the error text.
                            if (SincroServiceCliente.Conectado == false)
                            {
                                Toast.MakeText(Global.GetAppContext(), "No se ha establecido conexión con el servidor. Por favor vuelva a intentarlo", ToastLength.Short).Show();
                            }
                            else
                            {
                                SincroServiceCliente.Conectado = false;
                                TelratorDialog dialogConfirmacionChecking = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                dialogConfirmacionChecking.SetTitle(Resource.String.TituloMensajeToolbar);
                                dialogConfirmacionChecking.SetCancelable(true);
                                dialogConfirmacionChecking.SetContentView(Resource.Layout.ConfirmacionAceptarCancelar);
                                TextView tvTextoMensajeChecking = (TextView)dialogConfirmacionChecking.FindViewById(Resource.Id.tvMensaje);

                                tvTextoMensajeChecking.Text = mensaje_error;
                                Button btnConfirmacionAceptarCancelarAceptarChecking = (Button)dialogConfirmacionChecking.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarAceptar);
                                btnConfirmacionAceptarCancelarAceptarChecking.Click += (object senderChecking, EventArgs eChecking) =>
                                {
                                    // The retry passes null for the dialog, since this one is
                                    // closed on the next line. That is why the null check at the
                                    // start is needed.
                                    SincronizarDatosCompletosRevision(bForzarDescargaCompleta,null);
                                    dialogConfirmacionChecking.Dismiss();
                                };
                                Button btnConfirmacionAceptarCancelarCancelarChecking = (Button)dialogConfirmacionChecking.FindViewById(Resource.Id.btnConfirmacionAceptarCancelarCancelar);
                                btnConfirmacionAceptarCancelarCancelarChecking.Click += (object senderChecking, EventArgs eChecking) =>
                                {
                                    dialogConfirmacionChecking.Dismiss();
                                    // Cancel ends the progress bar again, since no retry will
                                    // follow.
                                    UIHelper.FinalizarProgressBar();
                                };

                                dialogConfirmacionChecking.Show();


                            }
                        }
                    });

                }, tokenTask);
            }
            catch(Exception ex)
            {
                // Exceptions thrown while preparing the sync, before the background task, are
                // caught here.
                mensaje_error = ex.Message;

                
            }

         
        }
    }
}
