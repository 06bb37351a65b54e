/*
 * Runs the long-press actions of the revision detail screen: pre-closing, reopening, fully syncing
 * the revision, and adding a zone through a dialog. Each action reloads oRevision with
 * GetByCodigo, checks its Cerrado, PreCerrado or Visible state, and calls
 * SyncroServiceCliente.Conectar before reading DataProvider.Desconectado. Online, pre-close and
 * reopen go through SincronizarRevision with an action code; offline, they fall back to
 * PreCerrarRevision or ReAbrirRevision on the device. Pre-close and reopen first require that
 * every zone in oListZonasFinal has its revision stored locally. Slow work runs in
 * Task.Factory.StartNew on tokenTask, and view updates run in ContinueWith through RunOnUiThread.
 * The handlers share oRevision, oListZonasFinal, chkTextoZonas and descargando_zona.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using Datos;
using BaseNegocio;
using System.Linq;
using Toast = Android.Widget.Toast;
using Android.Util;
using Plugin.Media;
using Android.Provider;
using Environment = System.Environment;
using Uri = Android.Net.Uri;
using Java.IO;
using Sincronizacion;
using Android.Webkit;

namespace aaaaaaaaaaaaaa
{
	public partial class DetalleRevision : Activity
	{
		/// <summary>The revision's collapsible list (its zones and their systems).</summary>
		ExpandableListView lstDetalleRevisionColapsable
		{
			// Returns the same view as lstDetalleRevision, so calls made through either name act
			// on one list.
			get { return lstDetalleRevision; }
		}

		/// <summary>The pre-close button is the finish image (its long press pre-closes); the button that finishes a
		/// pre-closed revision is looked up in OnCreate.</summary>
		View btnPreCerrar
		{
			// Because this is the same object as imgFinalizarRevision, the sync handler's changes
			// to btnPreCerrar's Enabled and Visibility also apply to the image that the pre-close
			// long press is attached to.
			get { return imgFinalizarRevision; }
		}
		/// <summary>
		/// Stays null until OnCreate assigns it. After a sync, it is shown only when the reloaded
		/// revision has PreCerrado == 1 and is hidden otherwise.
		/// </summary>
		View btnFinalizarPrecerrada;

		/// <summary>Reads the revision's SAP order anew; with one (and the integration config present) reopening is
		/// disabled, as when the screen opens.</summary>
		void ObtenerOrdenSAP(string pCodigoRevision)
		{
			// Only OrdenSAP is copied into the current oRevision; every other field of the object
			// just read is dropped.
			oRevision.OrdenSAP = oRevisionPlanificadaNE.GetByCodigo(pCodigoRevision, false).OrdenSAP;
			// An order of "0" counts as no order. For example, with the config present and
			// OrdenSAP "4512", reopening is disabled; with OrdenSAP "0" or empty, it is left as it
			// was. This method never enables imgReAbrir again.
			if (oNAVISION_MasterMind_ConfigME.Get() != null && !string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0")
				imgReAbrir.Enabled = false;
		}

		/// <summary>The names of the revision's zones that were synced, as shown to the technician.</summary>
		string chkTextoZonas = "";
		/// <summary>
		/// Builds the shown text. With pZonas ["A","B"], pTexto "X" and pAcumular true, it returns
		/// "X, A, B". With pAcumular false, or with pTexto "", it returns "A, B". An empty pZonas
		/// with pTexto "X" and pAcumular true gives "X, ".
		/// </summary>
		static string ObtenerZonasSincronizadas(List<string> pZonas, string pTexto, bool pAcumular)
		{
			return (pAcumular && pTexto != "" ? pTexto + ", " : "") + string.Join(", ", pZonas);
		}

		/// <summary>Deletes the revision's local files (every zone), so it is downloaded anew.</summary>
		void BorrarRevisionBDLocal(string pCodigoRevision, bool pTodasLasZonas)
		{
			// The files are picked by the current revision's centre (oRevision.IdObjCentro), not
			// by a parameter, together with the given code.
			GestorArchivos.EliminarArchivosRevision(oRevision.IdObjCentro, pCodigoRevision);
		}

		/// <summary>Empties the zone and predefined-value caches, so the sync's data is read afresh.</summary>
		void BorrarCacheDiccionariosAsincronizar()
		{
			// Runs first in the background sync task, before local changes are sent and the
			// revision is downloaded again.
			oZonaNE.ClearCache();
			oValorPredefinidoAtribNE.ClearCache();
		}


		/// <summary>
		/// Pre-closes the revision. It requires an editable adapter, a revision that is neither
		/// closed nor pre-closed, and every zone stored locally. When the server answers, it syncs
		/// with SincronizarCompletoYPrecerrar; otherwise it calls PreCerrarRevision(false) locally.
		/// Either way, it first asks for confirmation when equipment is still unrevised.
		/// </summary>
		private void imgFinalizarRevision_longClick(object sender, EventArgs e)
		{
			try
			{
				// When the adapter is not editable, the long press does nothing and shows no
				// message.
				if (oAdapter.Editable)
				{

                    // Gate on the revision's order. When OrdenSAP is set and not "0", the action
                    // goes on only if VerificarTrabajando reports current work for this code;
                    // otherwise a message is shown and the handler returns. The reopen handler
                    // uses the same gate.
                    if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo)) { Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad", "", 0, true, false, false, false); return; }

					// Any non-null Tag forces the full download, whatever its value. This differs
					// from the sync image, which compares its Tag with 1 and 2.
					bool bForzarDescargaCompleta = (imgFinalizarRevision.Tag != null);

                    // Reloads the revision before its state is tested, so Cerrado and PreCerrado
                    // reflect what is stored now rather than the copy held when the screen was
                    // filled.
                    oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo,true);
                    // Only an open revision can be pre-closed; the else branch below explains why
                    // the action was refused.
                    if (oRevision.Cerrado == 0 && oRevision.PreCerrado == 0)  
                    {
						Sincronizacion.SyncroServiceCliente.Conectar(true, 3000, true);

                        // With unfinished linked works, the whole flow waits for the technician to
                        // accept this dialog. Without them, the else branch runs the same steps at
                        // once and passes null instead of the dialog.
                        if (new RecogidaNE().ExistenTrabajosSinCerrarRevision(oRevision.Codigo))
						{
							TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
							dialogConfirmacion.SetTitle("Telrator");
							dialogConfirmacion.SetCancelable(true);
							dialogConfirmacion.SetContentView(Resource.Layout.dialogo_confirmacion);
							TextView txtDialogMsj = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtDialogMsj);
							txtDialogMsj.Text = "Existen trabajos vinculados al Preventivo no completados, ¿Desea Pre Cerrar de todas formas?"; ;
							Button btnDialogAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogAceptar);

							btnDialogAceptar.Click += delegate
							{
								// Set when any zone of oListZonasFinal lacks its local revision.
								// The loop has no break, so every zone is checked. An empty zone
								// list leaves the flag false and lets the pre-close go on.
								bool existenZonasRevisar = false;

								foreach (Zona zona in oListZonasFinal)
								{
									GestorArchivos.ArchivoDatRevision.Ds = null;
									// A zone with no local revision for this date and code blocks
									// the pre-close.
									if (!oRevisionNE.ExisteRevision(zona.IdObjCentro, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, zona.IdObjeto, oRevision.Codigo))
									{
										existenZonasRevisar = true;
									}

								}


								if (!existenZonasRevisar)
								{
									string mensaje_confirmacion;
									// Online path. Pending equipment is checked first, and the
									// open confirmation dialog is passed to SincronizarRevision.
									if (!DataProvider.Desconectado)
									{
										// Returns "" when nothing is left unrevised, or otherwise
										// a question that names how many equipment remain.
										mensaje_confirmacion = VerificarEquiposRevisados();
										if (mensaje_confirmacion == "")
										{
											SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, dialogConfirmacion, bForzarDescargaCompleta);
										}
										else
										{
											// Second confirmation for unrevised equipment.
											// Accepting runs the same sync as the no-pending case.
											// Cancel dismisses only this dialog and leaves the
											// first one open.
											TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
											dialogConfirmacionVerificacion.SetTitle("Telrator");
											dialogConfirmacionVerificacion.SetCancelable(true);
											dialogConfirmacionVerificacion.SetContentView(Resource.Layout.dialogo_confirmacion);
											TextView txtDialogMsj1 = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.txtDialogMsj);
											txtDialogMsj1.Text = mensaje_confirmacion;
											Button btnDialogAceptar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogAceptar);
											btnDialogAceptar1.Click += delegate
											{
												SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, dialogConfirmacion, bForzarDescargaCompleta);
												dialogConfirmacionVerificacion.Dismiss();
												return;
											};

											Button btnDialogCancelar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogCancelar);
											btnDialogCancelar1.Click += delegate
											{
												dialogConfirmacionVerificacion.Dismiss();
												return;
											};
											dialogConfirmacionVerificacion.Show();
										}
									}
									else
									{
										// Offline path. After the toast, the same equipment check
										// decides between pre-closing locally right away and
										// asking first.
										Toast.MakeText(this, "No se pudo acceder al servidor para sincronizar la revision completa", ToastLength.Short).Show();


										mensaje_confirmacion = VerificarEquiposRevisados();
										if (mensaje_confirmacion == "")
										{
											PreCerrarRevision(false);
										}
										else
										{
											TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
											dialogConfirmacionVerificacion.SetTitle("Telrator");
											dialogConfirmacionVerificacion.SetCancelable(true);
											dialogConfirmacionVerificacion.SetContentView(Resource.Layout.dialogo_confirmacion);
											TextView txtDialogMsj1 = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.txtDialogMsj);
											txtDialogMsj1.Text = mensaje_confirmacion;
											Button btnDialogAceptar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogAceptar);
											btnDialogAceptar1.Click += delegate
											{
												PreCerrarRevision(false);
												dialogConfirmacionVerificacion.Dismiss();
												return;
											};

											Button btnDialogCancelar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogCancelar);
											btnDialogCancelar1.Click += delegate
											{
												dialogConfirmacionVerificacion.Dismiss();
												return;
											};
											dialogConfirmacionVerificacion.Show();
										}
									}

								}
								else
								{
									// Some zone is not stored locally, so the pre-close is refused
									// and the technician is told to revise or download every zone.
									dialogConfirmacion.Dismiss();
									if (oRevision.PreCerrado == 1)
									{
										Consola.MostrarMensaje("La revision se encuentra precerrada", "", 0, true, false, false, false);
									}
									Consola.MostrarMensaje("No se puede finalizar la revision del centro hasta que realice la revision de cada zona o se descargue toda la revision", "", 0, true, false, false, false);
								}
								return;
							};

							Button btnDialogCancelar2 = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogCancelar);

							btnDialogCancelar2.Click += delegate
							{
								dialogConfirmacion.Dismiss();
								return;
							};

							dialogConfirmacion.Show();
						}
						else
						{
							// Same zone check as inside the dialog above, run directly because
							// there are no unfinished linked works.
							bool existenZonasRevisar = false;

							foreach (Zona zona in oListZonasFinal)
							{
								GestorArchivos.ArchivoDatRevision.Ds = null;
								if (!oRevisionNE.ExisteRevision(zona.IdObjCentro, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, zona.IdObjeto, oRevision.Codigo))
								{
									existenZonasRevisar = true;
								}

							}


							if (!existenZonasRevisar)
							{



								// Online: equipment check, then sync with
								// SincronizarCompletoYPrecerrar, passing no dialog.
								if (!DataProvider.Desconectado)
								{



									string mensaje_confirmacion;
									mensaje_confirmacion = VerificarEquiposRevisados();
									if (mensaje_confirmacion == "")
									{
										// Nothing unrevised, so the sync starts without a further
										// question.
										SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, null, bForzarDescargaCompleta);
									}
									else
									{
										TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
										dialogConfirmacionVerificacion.SetTitle("Telrator");
										dialogConfirmacionVerificacion.SetCancelable(true);
										dialogConfirmacionVerificacion.SetContentView(Resource.Layout.dialogo_confirmacion);
										TextView txtDialogMsj1 = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.txtDialogMsj);
										txtDialogMsj1.Text = mensaje_confirmacion;
										Button btnDialogAceptar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogAceptar);
										btnDialogAceptar1.Click += delegate
										{
											SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar, null, bForzarDescargaCompleta);
											dialogConfirmacionVerificacion.Dismiss();
											return;
										};

										Button btnDialogCancelar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogCancelar);
										btnDialogCancelar1.Click += delegate
										{
											dialogConfirmacionVerificacion.Dismiss();
											return;
										};
										dialogConfirmacionVerificacion.Show();
									}


								}
								else
								{
									// Offline: the toast is shown, then the local
									// PreCerrarRevision runs, after confirmation if equipment is
									// unrevised.
									Toast.MakeText(this, "No se pudo acceder al servidor para sincronizar la revision completa", ToastLength.Short).Show();
									string mensaje_confirmacion;
									mensaje_confirmacion = VerificarEquiposRevisados();
									if (mensaje_confirmacion == "")
									{
										PreCerrarRevision(false);
									}
									else
									{
										TelratorDialog dialogConfirmacionVerificacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
										dialogConfirmacionVerificacion.SetTitle("Telrator");
										dialogConfirmacionVerificacion.SetCancelable(true);
										dialogConfirmacionVerificacion.SetContentView(Resource.Layout.dialogo_confirmacion);
										TextView txtDialogMsj1 = (TextView)dialogConfirmacionVerificacion.FindViewById(Resource.Id.txtDialogMsj);
										txtDialogMsj1.Text = mensaje_confirmacion;
										Button btnDialogAceptar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogAceptar);
										btnDialogAceptar1.Click += delegate
										{
											PreCerrarRevision(false);
											dialogConfirmacionVerificacion.Dismiss();
											return;
										};

										Button btnDialogCancelar1 = (Button)dialogConfirmacionVerificacion.FindViewById(Resource.Id.btnDialogCancelar);
										btnDialogCancelar1.Click += delegate
										{
											dialogConfirmacionVerificacion.Dismiss();
											return;
										};
										dialogConfirmacionVerificacion.Show();
									}
								}

							}
							else
							{
								// The refusal names the missing local zones as the reason.
								if (oRevision.PreCerrado == 1)
								{
									Consola.MostrarMensaje("La revision se encuentra precerrada", "", 0, true, false, false, false);
								}
								Consola.MostrarMensaje("No se puede finalizar la revision del centro hasta que realice la revision de cada zona o se descargue toda la revision", "", 0, true, false, false, false);
							}
						}
					}
                    else
                    {

                        // Both checks run, so a revision that is both pre-closed and closed shows
                        // both messages in turn.
                        if (oRevision.PreCerrado == 1) Consola.MostrarMensaje("La revision ya se encuentra precerrada desde otro dispositivo. Si necesita volver a precerrarla, proceder a reabrirla e intentar de nuevo la operación", "", 0, true, false, false, false);
                        if (oRevision.Cerrado == 1) Consola.MostrarMensaje("La revision ya se encuentra cerrada", "Telrator", 0, true, false, false, false);
                    }
				}
			}
			catch (Exception ex)
			{

			}
		}
        /// <summary>
        /// Reopens a pre-closed revision that is not closed. It has the same order gate as
        /// pre-closing and also requires every zone stored locally. Online, it syncs with
        /// SincronizarCompletoYReAbrir; offline, it calls ReAbrirRevision on the device after a
        /// toast.
        /// </summary>
        private void imgReAbrir_longClick(object sender, EventArgs e) 
		{
			try
			{
                if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo)) { Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad", "", 0, true, false, false, false); return; }

                oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                // Any other state, including a closed revision or one that was never pre-closed,
                // gives the "not pre-closed" message.
                if (oRevision.Cerrado == 0  && oRevision.PreCerrado == 1)
                {
					Sincronizacion.SyncroServiceCliente.Conectar(true, 3000, true);
					// True when any zone's revision is missing locally, which blocks reopening
					// until a full download has been done.
					bool existenZonasRevisar = false;

					foreach(Zona zona in oListZonasFinal)
					{
						GestorArchivos.ArchivoDatRevision.Ds = null;
						if(!oRevisionNE.ExisteRevision(zona.IdObjCentro, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, zona.IdObjeto, oRevision.Codigo))
						{
							existenZonasRevisar = true;
						}
						
					}

					if (!existenZonasRevisar)
					{
						if (!DataProvider.Desconectado)
						{
							// As on the finish image, any non-null Tag on imgReAbrir forces the
							// full download. It is read only on the online branch.
							bool bForzarDescargaCompleta = (imgReAbrir.Tag != null);

							SincronizarRevision((int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYReAbrir, null,bForzarDescargaCompleta);
						}
						else
						{
							Toast.MakeText(this, "No se pudo acceder al servidor para reabrir la revision", ToastLength.Long).Show();
							// Offline fallback that reopens on the device only.
							ReAbrirRevision();
						}
					}
					else
                    {
						Consola.MostrarMensaje("Para poder reabrir la revision primero debe ser completamente descargada. Utilice la opción de descargar revision completa", "Telrator", 0, true, false, false, false);
					}
				}
				else
				{
					Consola.MostrarMensaje("La revision no se encuentra precerrada. No se puede reabrir", "Telrator", 0, true, false, false, false);
				}
			}
			catch(Exception ex)
			{

			}
        }
        /// <summary>
        /// Fully syncs the revision after confirmation. It sends local changes, downloads every
        /// zone again, reloads the revision, and then sets the pre-close and finish-pre-closed
        /// controls from Cerrado and PreCerrado.
        /// </summary>
        private async void imgSincronizarRevision_longClick(object sender, EventArgs e)
        {
			try
			{

                bool bForzarDescargaCompleta = false;
                bool bRequiereReiniciarRevision = false;

                // A Tag of 1 forces the full download. A Tag of 2 only swaps the confirmation text
                // for the recommendation about a mismatch in equipment totals.
                if (imgSincronizarRevision.Tag != null && (int)imgSincronizarRevision.Tag == 1) bForzarDescargaCompleta = true;

                oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                // A Visible value of 0 or 1 lets the sync proceed. Any other value is treated as a
                // revision deleted from the server, as the message below states.
                if (oRevision.Visible == 0 || oRevision.Visible == 1)
                {
					Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);

					// Unlike pre-close and reopen, this action has no offline fallback and only
					// shows a message.
					if (!DataProvider.Desconectado)
					{
                        {
							TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
							dialogConfirmacion.SetTitle("Telrator");
							dialogConfirmacion.SetCancelable(true);
							dialogConfirmacion.SetContentView(Resource.Layout.dialogo_confirmacion);
							TextView txtDialogMsj = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtDialogMsj);
							txtDialogMsj.Text = "¿Seguro quiere sincronizar la revision completa?";

							if (imgSincronizarRevision.Tag != null && (int)imgSincronizarRevision.Tag == 2) txtDialogMsj.Text = "Se recomienda que haga una sincronización de la Revisión completa dado que se ha detectado una diferencia en el total de equipos de los sistemas y la Zona. ¿Quiere continuar?"; 
							Button btnDialogAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogAceptar);


							btnDialogAceptar.Click += async delegate
							{
								bool resultado = true;
								string mensajeErrorSincro = "";
								if (bRequiereReiniciarRevision)
								{
									IniciarTarea();
									Task.Factory
										.StartNew(() =>
										{
											BorrarRevisionBDLocal(oRevision.Codigo, true);
											SincroTimer.Activado = false;
											resultado = oAdapter.DescargarRevision(oListZonasFinal, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, oRevision.IdObjCentro, oRevision.Codigo, ref resultado, bForzarDescargaCompleta);
										}, tokenTask);

									IniciarTarea();
									Task.Factory
										.StartNew(async () =>
										{
											oListZonasFinal = await oZonaNE.GetByCodigoRevision(oRevision.Codigo);
										}, tokenTask)
										.ContinueWith(f =>
										{
											RunOnUiThread(() =>
											{
												chkTextoZonas = ObtenerZonasSincronizadas(oListZonasFinal.Select(x => x.Descripcion).ToList(), chkTextoZonas, false);
												imgFinalizarRevision.Enabled = oAdapter.Editable;
												lstDetalleRevision.Invalidate();
                                                lstDetalleRevisionColapsable.Invalidate();
											});
										}, tokenTask);
								}


								// Main sync task. It empties the caches, then sends local changes
								// through GuardarGeneral. Only when that returns true does it
								// download all zones of oListZonasFinal. A failed send leaves
								// resultado false and stores the message shown later on the UI
								// thread.
								IniciarTarea();
								Task.Factory
									.StartNew(() =>
									{
										BorrarCacheDiccionariosAsincronizar();
										if (GuardarGeneral(false))
										{
											// resultado is passed by ref and is also assigned the
											// returned value, so the return value is what remains
											// afterwards.
											resultado = oAdapter.DescargarRevision(oListZonasFinal, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, oRevision.IdObjCentro, oRevision.Codigo, ref resultado, bForzarDescargaCompleta);
										}
										else
										{
											mensajeErrorSincro = "No se pudo acceder al servidor para sincronizar la revision. Se actualizará con los cambios locales";
											resultado = false;
										}
									}, tokenTask)
									.ContinueWith(t =>
									{
										RunOnUiThread(async () =>
										{
											FinalizarProgressBar();
											try
											{
												// If the reload throws, the code below keeps using
												// the oRevision held before the sync.
												oRevision = await oRevisionPlanificadaNE.GetByCodigoAsync(oRevision.Codigo, true);
												ObtenerOrdenSAP(oRevision.Codigo);
											}
											catch(Exception ex)
											{
											}

											if (mensajeErrorSincro != "")
											{
												Consola.MostrarMensaje(mensajeErrorSincro, "Telrator", 0, true, false, false, false);
											}

											// A closed revision hides the pre-close image. An open
											// one shows it, and the finish-pre-closed button is
											// visible only when PreCerrado is 1.
											if (oRevision.Cerrado == 1)
											{
												btnPreCerrar.Enabled = false;
												btnPreCerrar.Visibility = ViewStates.Gone;
											}
											else
											{
												btnPreCerrar.Enabled = true;
												btnPreCerrar.Visibility = ViewStates.Visible;

                                                if (oRevision.PreCerrado == 1)
                                                {
													btnFinalizarPrecerrada.Visibility = ViewStates.Visible;
                                                }
                                                else
                                                {
													btnFinalizarPrecerrada.Visibility = ViewStates.Gone;
												}
												// The finish image is enabled only while the adapter
												// stays editable after the download.
												imgFinalizarRevision.Enabled = oAdapter.Editable;
												lstDetalleRevision.Invalidate();
												lstDetalleRevisionColapsable.Invalidate();
											}
										});
									});

								// Dismissal happens right after the task is scheduled, because
								// nothing here awaits it; progress is then shown only by the
								// progress bar.
								dialogConfirmacion.Dismiss();

								return;
							};

							Button btnDialogCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogCancelar);

							btnDialogCancelar.Click += delegate
							{
								dialogConfirmacion.Dismiss();
								return;
							};

							dialogConfirmacion.Show();

						}
					}
					else
					{
						Consola.MostrarMensaje("No se puede realizar la operación porque no se pudo tener acceso al servidor", "Telrator", 0, true, false, false, false);
					}
}
				else
				{
					Consola.MostrarMensaje("La revision actual no puede sincronizarse porque ha sido eliminada del servidor", "", 0, true, false, false, false);

				}
			}
			catch(Exception ex)
			{

			}
        }
        /// <summary>
        /// Adds a zone to the revision from the code and description typed into the dialog. It
        /// needs a server connection and a code not already in the revision. It saves the zone,
        /// downloads the revision's first zone if it is missing locally, sends changes, and then
        /// adds an empty detail row for the new zone and refreshes the list.
        /// </summary>
        private void btnAgregarZona_click(object sender, EventArgs e)
		{
			try
			{
				Android.App.Dialog dialogAgregarZona = new Android.App.Dialog(this, Resource.Style.dialogo);
				dialogAgregarZona.SetTitle("Telrator");
				dialogAgregarZona.SetCancelable(true);
				dialogAgregarZona.SetContentView(Resource.Layout.dialogo_agregar_zona);

				Button btnDialogAceptar = (Button)dialogAgregarZona.FindViewById(Resource.Id.btnDialogAceptar);
				btnDialogAceptar.Click += delegate
				{

					try
					{
						// The connection is re-established before Desconectado is read. When
						// offline, the dialog stays open and only a message is shown.
						DataProvider.ResstablecerConexion(true);
						if (!DataProvider.Desconectado)
						{
							EditText txtDialogCodigoZona = (EditText)dialogAgregarZona.FindViewById(Resource.Id.txtDialogCodigoZona);
							EditText txtDialogDescripcionZona = (EditText)dialogAgregarZona.FindViewById(Resource.Id.txtDialogDescripcionZona);

							// Both the code and the description must be non-empty; otherwise the
							// technician is asked to enter them.
							if (((TextView)txtDialogCodigoZona).Text != "" && ((TextView)txtDialogDescripcionZona).Text != "")
							{
								// Looks up a zone with this code in the revision's centre.
								Zona oZona = oZonaNE.GetZonaCentro(((TextView)txtDialogCodigoZona).Text, oRevision.IdObjCentro, oRevision.Codigo);

								// Three cases. If no zone is found, a new Zona is saved with
								// esNuevo true. If a zone is found but is not in the revision, it
								// is saved with esNuevo false. If a zone is found and is already
								// in the revision, the code is rejected.
								bool esNuevo = true;
								bool yaExisteEnRevision = false;

								if (oZona != null)
								{

									if (!oZonaNE.ExisteZonaEnRevision(oZona, oRevision.Codigo))
									{
										esNuevo = false;
									} else
                                    {
										yaExisteEnRevision = true;
                                    }
								}
								else
								{
									oZona = new Zona();
									esNuevo = true;
								}

                                if (!yaExisteEnRevision)
                                {
									// The typed code and description overwrite those of an
									// existing zone too, and the zone is saved with no parent
									// (idobjZona_Padre 0).
									oZona.Codigo = ((TextView)txtDialogCodigoZona).Text;
									oZona.Descripcion = ((TextView)txtDialogDescripcionZona).Text;
									oZona.IdObjCentro = oRevision.IdObjCentro;
									oZona.idobjZona_Padre = 0;
									// oZona is passed by ref, and both later steps read
									// oZona.IdObjeto from whatever it holds after this call.
									if (oZonaNE.Guardar(ref oZona, false, esNuevo))
									{
										try
										{
											// Rotation is fixed while the zone is added and is
											// released in the finally block of the UI
											// continuation.
											Global.FijarRotacion(this);
											bool sincronizado = false;
											string mensaje_error = "";

                                            bool bSeDescargaRevision = false;
                                            IniciarTarea();
                                            UIHelper.CrearProgressBar("Telrator", "Agregando zona, por favor espere...", 0, false, false, "Ocultar", false);

                                            Task.Factory
                                                .StartNew(() =>
                                                {
                                                    try
                                                    {
                                                        // Detail rows of this revision for its centre and
                                                        // its date (universal time, formatted by
                                                        // ToShortDateString2) with a real zone (IdObjZona >
                                                        // 0), lowest zone id first. Only the first row is
                                                        // used.
                                                        List<ZonaDetalleRevision> zonasRevision = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + oRevision.Codigo + "' AND IdObjZona > 0 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto, "IdObjZona ASC");
                                                        if (zonasRevision.Count > 0)
                                                        {
                                                            ZonaDetalleRevision oZonaDetalle = zonasRevision[0];

                                                            // A fresh GUID token becomes
                                                            // DataProvider.CurrentToken and is also passed to
                                                            // DescargarRevision, so the download runs under that
                                                            // token.
                                                            string token = Guid.NewGuid().ToString();
                                                            DataProvider.CurrentToken = token;
                                                            oZonaDetalle.FechaPrevista = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                                                            // The zone's revision is downloaded and finished
                                                            // only when it is not already stored locally.
                                                            if (!oRevisionNE.ExisteRevision(oZonaDetalle.IdObjCentro, oZonaDetalle.FechaPrevista.ToDateTime(), oZonaDetalle.IdObjPeriodicidad, oZonaDetalle.IdObjZona, oRevision.Codigo))
                                                            {
                                                                // The sync timer is switched off before the download
                                                                // starts.
                                                                SincroTimer.Activado = false;
                                                                oAdapter.DescargarRevision(oZonaDetalle.IdObjZona, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZonaDetalle.IdObjCentro, oZonaDetalle.IdObjPeriodicidad, oRevision.Codigo, ref bSeDescargaRevision, token);
                                                                oAdapter.FinDescargarRevision(oZonaDetalle, false, false, true);
                                                            }
                                                        }
                                                        int idObjZona = oZona.IdObjeto;
                                                        double millis = 0;
                                                        string identificacionDispositivo = "";
                                                        string token2 = "";
                                                        // Sends local changes after the optional download.
                                                        // Any exception in this task is caught, and its
                                                        // message is kept in mensaje_error.
                                                        sincronizado = DataProvider.GuardarGeneral(ref millis, ref identificacionDispositivo, ref token2);
                                                    }
                                                    catch (Exception exTarea)
                                                    {
                                                        mensaje_error = exTarea.Message;
                                                    }
                                                }
                                                , tokenTask)
                                                .ContinueWith(
                                                task =>

                                                RunOnUiThread(() =>
                                                {
                                                    UIHelper.FinalizarProgressBar();

                                                    try
                                                    {
                                                        long idObjZonaDetalleRevision = 0;
                                                        int idObjZona = oZona.IdObjeto;
                                                        // A return value of 1 means the empty detail row for
                                                        // the new zone was added. The list is then refreshed
                                                        // and the adapter reloaded around idObjZona; any
                                                        // other value shows a retry message. The dialog is
                                                        // dismissed in both cases.
                                                        if (oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, idObjZona, ref idObjZonaDetalleRevision, oRevision.Codigo, true, false) == 1)
                                                        {

                                                            oAdapter.NotifyDataSetChanged();
                                                            lstDetalleRevision.Invalidate();
                                                            oAdapter.ActualizarLista(oRevision, 0, 0, true, idObjZona);
                                                            descargando_zona = false;
                                                            UIHelper.FinalizarProgressBar();

                                                        }
                                                        else
                                                        {
                                                            Consola.MostrarMensaje("No se pudo agregar la zona, intente nuevamente", "Telrator", 0, true, false, false, false);

                                                        }
                                                        dialogAgregarZona.Dismiss();
                                                    }
                                                    catch (Exception exa)
                                                    {
                                                        // On an exception, the download flag is cleared and
                                                        // the progress bar closed before the message is
                                                        // shown.
                                                        descargando_zona = false;
                                                        UIHelper.FinalizarProgressBar();
                                                        Consola.MostrarMensaje(exa.Message, "Telrator", 0, true, false, false, false);

                                                    }
                                                    finally
                                                    {
                                                        // Releases the rotation fixed at the start, whatever
                                                        // happened above.
                                                        Global.QuitarFijacionRotacion(this);
                                                    }
                                                })
                                                , tokenTask);
                                        }
										    catch (Exception ex)
										    {
											    // This catch only sees exceptions thrown by the
											    // synchronous steps of the try above, since
											    // exceptions inside the task body are caught there.
											    // A message of "descargar_zonas" reruns the same
											    // download with descargando_zona set.
											    if (ex.Message == "descargar_zonas")
											    {
											        Global.FijarRotacion(this);
											        descargando_zona = true;
											        // Same detail-row query as in the main path. When it
											        // returns no rows, nothing more runs in this branch.
											        List<ZonaDetalleRevision> zonasRevision = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + oRevision.Codigo + "' AND IdObjZona > 0 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto, "IdObjZona ASC");
											        if (zonasRevision.Count > 0)
											        {
											                ZonaDetalleRevision oZonaDetalle = zonasRevision[0];

											                string token = Guid.NewGuid().ToString();
											                DataProvider.CurrentToken = token;
											                bool bSeDescargaRevision = false;
											                IniciarTarea();
											                UIHelper.CrearProgressBar("Telrator", "Agregando zona, por favor espere...", 0, false, false, "Ocultar", false);
											                Task.Factory
											                    .StartNew(() =>
											                    {
											                        // The date is stored in the same universal short
											                        // format used in the query, before ExisteRevision
											                        // converts it back with ToDateTime.
											                        oZonaDetalle.FechaPrevista = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
											                        if (!oRevisionNE.ExisteRevision(oZonaDetalle.IdObjCentro, oZonaDetalle.FechaPrevista.ToDateTime(), oZonaDetalle.IdObjPeriodicidad, oZonaDetalle.IdObjZona, oRevision.Codigo))
											                        {
											                            oAdapter.DescargarRevision(oZonaDetalle.IdObjZona, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZonaDetalle.IdObjCentro, oZonaDetalle.IdObjPeriodicidad, oRevision.Codigo, ref bSeDescargaRevision, token);
											                            oAdapter.FinDescargarRevision(oZonaDetalle, false, false, true);
											                        }
											                        
											                        int idObjZona = oZona.IdObjeto;
											                        double millis = 0;
											                        string identificacionDispositivo = "";
											                        string token2 = "";
											                        // Sends local changes in the background after the
											                        // optional download.
											                        DataProvider.GuardarGeneral(ref millis, ref identificacionDispositivo, ref token2);
											                    }
											                    , tokenTask)
											                    .ContinueWith(
											                    task =>

											                    RunOnUiThread(() =>
											                    {
                                                                    FinalizarProgressBar();

                                                                    try
											                        {
												                        long idObjZonaDetalleRevision = 0;
											                            int idObjZona = oZona.IdObjeto;

                                                                        // A second send on the UI thread, before the zone
                                                                        // row is added. A failure here does not stop the
                                                                        // zone from being added.
                                                                        try
                                                                        {
                                                                            double millis = 0;
                                                                            string identificacionDispositivo = "";
                                                                            string token2 = "";
                                                                            DataProvider.GuardarGeneral(ref millis, ref identificacionDispositivo, ref token2);
                                                                        }
                                                                        catch (Exception exGuardar)
                                                                        {
                                                                        }

                                                                            // Same outcome handling as in the main path: with a
                                                                            // result of 1, the list is refreshed around the new
                                                                            // zone; otherwise a retry message is shown.
                                                                            if (oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, idObjZona, ref idObjZonaDetalleRevision, oRevision.Codigo, true, false) == 1)
												                            {
													                            oAdapter.NotifyDataSetChanged();
													                            lstDetalleRevision.Invalidate();
                                                                                oAdapter.ActualizarLista(oRevision, 0, 0, true, idObjZona);
                                                                                descargando_zona = false;
                                                                                UIHelper.FinalizarProgressBar();
												                            }
                                                                            else
                                                                            {
                                                                                Consola.MostrarMensaje("No se pudo agregar la zona, intente nuevamente", "Telrator", 0, true, false, false, false);
                                                                            }
                                                                        dialogAgregarZona.Dismiss();
											                        }
											                        catch (Exception exa)
											                        {
												                        descargando_zona = false;
												                        UIHelper.FinalizarProgressBar();
												                        Consola.MostrarMensaje(exa.Message, "Telrator", 0, true, false, false, false);
											                        }
											                        finally
											                        {
												                        Global.QuitarFijacionRotacion(this);
											                        }
                                                                })
											                    , tokenTask);
											        }
											    }
                                            }
									}
								}
                                else
                                {
									Consola.MostrarMensaje("El código de zona especificado ya se encuentra en esta revision. Introduzca uno diferente", "Telrator", 0, true, false, false, false);
								}
							}
							else
							{
								Consola.MostrarMensaje("Introduzca un código y descripción de zona", "Telrator", 0, true, false, false, false);
							}
						}
						else
						{
							Consola.MostrarMensaje("Se requiere conexion a internet para poder agregar una zona nueva", "Telrator", 0, true, false, false, false);
						}

					}
					catch (Exception ex)
					{

					}
				};
				Button btnDialogCancelar = (Button)dialogAgregarZona.FindViewById(Resource.Id.btnDialogCancelar);

				btnDialogCancelar.Click += delegate
				{
					try
					{
						dialogAgregarZona.Dismiss();
					}
					catch (Exception exa)
					{
					}
				};
				dialogAgregarZona.Show();


			}
			catch (Exception ex)
			{
			}


		}

        /// <summary>"" when every equipment of the revision's zones is revised, else the question whether to go on
        /// (each zone counted on its own file, opened first).</summary>
        private string VerificarEquiposRevisados()
        {
            // total and revisados are passed by ref, so the counts add up across all zones.
            int total = 0, revisados = 0;
            foreach (Zona oZona in oListZonasFinal)
            {
                // Loads the zone's own data set before counting, because the counts are read from
                // whatever data set is loaded.
                Global.CargarDataSetRevision(oRevision, oZona);
                oAdapter.GetCantEquipos(oZona.IdObjeto, 0, ref total, ref revisados);
            }
            // For example, zones with 5 equipment (3 revised) and 4 equipment (4 revised) give
            // total 9 and revisados 7, which returns "Quedan 2 equipos sin revisar. ¿Desea
            // continuar?". An empty zone list gives 0 >= 0 and returns "".
            return revisados >= total ? "" : "Quedan " + (total - revisados) + " equipos sin revisar. ¿Desea continuar?";
        }

        /// <summary>Sends the local changes to the server (DataProvider.GuardarGeneral); the flag the callers pass changes nothing in that.</summary>
        private bool GuardarGeneral(bool pFlag)
        {
            double porc = 0;
            string mensaje = "", mensajePrivolor = "";
            // Returns only DataProvider's success flag; the three values filled by ref are
            // discarded.
            return DataProvider.GuardarGeneral(ref porc, ref mensaje, ref mensajePrivolor);
        }
    }
}
