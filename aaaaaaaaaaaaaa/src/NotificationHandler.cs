/*
 * Reacts to push notifications on the activity passed in, and keeps a foreground service running
 * for the app. Each handler in NotificationHandler takes that activity, the message title and
 * body, and a NotificationData. Where needed, it first rewrites the first entry of ListSetFields
 * into a "visible" field and hands the data to Notifications.ActualizarDatos. It then acts
 * according to how the activity's class name ends: it refreshes a list, locks or unlocks editing,
 * starts a full sync, or shows the body as a message box and/or an in-app notification, as
 * ShowMsgBox and ShowNotificationInside ask. OnClearFromRecentService stays in the foreground with
 * a notification and a wake lock, and when the app's task is removed it releases both and ends the
 * process.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;
using Plugin.FirebaseCrashlytics;


namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Handlers share one signature and return bool, but only ReasignarGrupoTecnicoRevision ever
    /// returns false, and it does so only when an exception is caught.
    /// </summary>
    public class NotificationHandler
    {
        /// <summary>
        /// Passed to Trabajos.SincronizarTodo; with the parameterless constructor it stays
        /// default(CancellationToken), which can never be cancelled.
        /// </summary>
        private CancellationToken _tokenTask;
        /// <summary>
        /// With the parameterless constructor this is a new source that is not linked to
        /// _tokenTask.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        public NotificationHandler()
        {
        }

        /// <summary>
        /// Lets the caller supply the token and source that the sync calls below receive instead of
        /// the defaults.
        /// </summary>
        public NotificationHandler(CancellationToken pTaskToken, CancellationTokenSource pSource)
        {
            _tokenTask = pTaskToken;
            _source = pSource;
        }

        /// <summary>
        /// Checks whether the job's group, read from ListSetFields[0].FieldValue, is still one of
        /// this device's technician groups, taken from the IdObjGrupoTecnico column of the local
        /// TecnicoGrupoTecnicoNE table. Example: value "7" and local ids {3, 5} means not found, so
        /// the flag is true, visible becomes "0" and editing screens are locked; with ids {5, 7},
        /// visible becomes "1" and editing is allowed.
        /// </summary>
        public bool ReasignarGrupoTecnicoRevision(Activity pActivity,
            string pTitle,
            string pBody, NotificationData pData)
        {
            try
            {
                // Must be read before the two branches below overwrite this same entry; a
                // non-numeric value throws and the method returns false.
                var grupoAsignado =Convert.ToInt32(pData.ListSetFields[0].FieldValue);
                var asignarTrabajoActualizar = false;

                DataTable dt = new TecnicoGrupoTecnicoNE().GetDataTable();

                // A null table leaves the flag false, so the job is treated as still assigned:
                // visible "1", editable.
                if (dt != null)
                {
                    if(!dt.AsEnumerable().Select(t => t.Field<int>("IdObjGrupoTecnico")).ToArray().Contains(grupoAsignado))
                    {
                        asignarTrabajoActualizar = true;
                    }
                }

                // Both branches replace the field name and value of the first entry, so the group
                // id no longer exists in pData after this point.
                if (asignarTrabajoActualizar)
                {
                    pData.ListSetFields[0].Field = "visible";
                    pData.ListSetFields[0].FieldValue = "0";
                    Notifications.ActualizarDatos(pData);
                }
                else
                {
                    pData.ListSetFields[0].Field = "visible";
                    pData.ListSetFields[0].FieldValue = "1";
                    Notifications.ActualizarDatos(pData);
                }

                // Class.Name is the Java class name including its package, which is why every
                // screen check matches on the ending only.
                if (pActivity.Class.Name.EndsWith("Trabajos") || pActivity.Class.Name.EndsWith("Revisiones"))
                {

                    // The outer condition guarantees that the else branch only runs for a name
                    // ending in "Revisiones", so the cast matches the screen.
                    if (pActivity.Class.Name.EndsWith("Trabajos"))
                    {
                        ((Trabajos)pActivity).RefrescarListado();
                    }
                    else
                    {
                        ((Revisiones)pActivity).RefrescarListado();
                    }
                    // On list screens, nothing is shown when the body is empty; only the refresh
                    // happens.
                    if (pBody != "")
                    {
                        if (pData.ShowMsgBox)
                        {
                            Consola.MostrarMensaje(pBody, "Telrator");
                        }

                        if (pData.ShowNotificationInside)
                        {
                            Global.showNotification(pBody, pTitle, true);
                        }
                    }
                }

                // On the editing screens, an empty body is replaced by a text that depends on the
                // outcome, so the message boxes below always have something to show.
                if (pActivity.Class.Name.EndsWith("DetalleRevision") || pActivity.Class.Name.EndsWith("RevisionEquipos")|| pActivity.Class.Name.EndsWith("DetalleRevisionEquipo"))
                {
                    if (asignarTrabajoActualizar)
                    {
                        if (pBody == "")
                        {
                           pBody = "Se ha reasignado el trabajo actual a otro grupo de técnicos por lo que ya no sera posible realizar modificaciones sobre el mismo";
                        }
                    }
                    else
                    {
                        if (pBody == "")
                        {
                            pBody = "Se ha vuelto a reasignar el trabajo actual. Puede continuar realizando modificaciones";
                        }
                    }

                }

                // HacerEditable receives the inverse of the flag: moved to another group means
                // read-only. Here only the message box is used, never the in-app notification.
                if (pActivity.Class.Name.EndsWith("DetalleRevision"))
                {
                    ((DetalleRevision)pActivity).HacerEditable(!asignarTrabajoActualizar);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                        
                    }
                }

                if (pActivity.Class.Name.EndsWith("RevisionEquipos"))
                {
                    ((RevisionEquipos)pActivity).HacerEditable(!asignarTrabajoActualizar);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                    }
                }
                if (pActivity.Class.Name.EndsWith("DetalleRevisionEquipo"))
                {
                    ((DetalleRevisionEquipo)pActivity).HacerEditable(!asignarTrabajoActualizar);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Consola.WriteLine("Error en el metodo ReasignarGrupoTecnico en notificaciones" + e.Message);
                return false;

            }
        }

        /// <summary>
        /// Writes visible = "2" for the review, then refreshes list screens and puts the editing
        /// screens into read-only mode whatever the body says.
        /// </summary>
        public bool EliminarRevision(Activity pActivity,
            string pTitle,
            string pBody, NotificationData pData)
        {
            try
            {

                pData.ListSetFields[0].Field = "visible";
                pData.ListSetFields[0].FieldValue = "2";

                Notifications.ActualizarDatos(pData);

                if (pActivity.Class.Name.EndsWith("Trabajos") || pActivity.Class.Name.EndsWith("Revisiones"))
                {
                    if (pActivity.Class.Name.EndsWith("Trabajos"))
                    {
                        ((Trabajos) pActivity).RefrescarListado();
                    }
                    else
                    {
                        ((Revisiones) pActivity).RefrescarListado();
                    }
                    // With an empty body, list screens show a fixed text in the message box, while
                    // the in-app notification receives pBody unchanged.
                    if (pBody != "")
                    {
                        if (pData.ShowMsgBox)
                        {
                            Consola.MostrarMensaje(pBody, "Telrator");
                        }

                        if (pData.ShowNotificationInside)
                        {
                            Global.showNotification(pBody, pTitle, true);
                        }
                    }
                    else
                    {
                        if (pData.ShowMsgBox)
                        {
                            Consola.MostrarMensaje(
                                "Los datos del listado se han actualizado automaticamente debido a cambios en la asignación de trabajos");
                        }

                        if (pData.ShowNotificationInside)
                        {
                            Global.showNotification(pBody, pTitle, true);
                        }
                    }
                }

                // This default text is built after the list branch, so only the editing screens
                // use it; the identifier in it comes from ListFilterFields[0].FieldValue.
                if (pBody == "")
                {
                    pBody = "La revision preventiva " + pData.ListFilterFields[0].FieldValue +
                            " ha sido eliminada desde el servidor. Ya no es posible continuar con el trabajo sobre la misma. Se mantendra en solo lectura y al salir se quitara de su planificación";
                }
                if (pActivity.Class.Name.EndsWith("DetalleRevision"))
                {
                    ((DetalleRevision) pActivity).HacerEditable(false);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                    }

                    if (pData.ShowNotificationInside)
                    {
                        Global.showNotification(pBody, pTitle, true);
                    }
                }

                if (pActivity.Class.Name.EndsWith("RevisionEquipos"))
                {
                    ((RevisionEquipos) pActivity).HacerEditable(false);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                    }

                    if (pData.ShowNotificationInside)
                    {
                        Global.showNotification(pBody, pTitle, true);
                    }
                }

                if (pActivity.Class.Name.EndsWith("DetalleRevisionEquipo"))
                {
                    ((DetalleRevisionEquipo) pActivity).HacerEditable(false);
                    if (pData.ShowMsgBox)
                    {
                        Consola.MostrarMensaje(pBody);
                    }

                    if (pData.ShowNotificationInside)
                    {
                        Global.showNotification(pBody, pTitle, true);
                    }
                }
            }
            catch (Exception e)
            {
                Consola.WriteLine("Error en metodo EliminarRevision desde notificación" + e.Message);
            }

            // Returned whether or not an exception was caught, so the caller cannot tell a failure
            // from success.
            return true;
        }

        /// <summary>
        /// Only displays the body; the activity and all other fields of pData are ignored. If both
        /// flags are set, both are shown; if neither is set, nothing is shown.
        /// </summary>
        public bool MensajeATecnico(Activity pActivity,
            string pTitle,
            string pBody, NotificationData pData)
        {
            try
            {

                if (pData.ShowMsgBox)
                {
                    Consola.MostrarMensaje(pBody);
                }

                if (pData.ShowNotificationInside)
                {
                    Global.showNotification(pBody, pTitle, true);
                }
            }
            catch (Exception e)
            {

                Consola.WriteLine("Error al mostrar mensaje a tecnico desde notificación" + e.Message);
            }

            return true;
        }


        /// <summary>
        /// Acts only when the activity's name ends in "Trabajos"; on any other screen this is a
        /// no-op. Title, body and data are unused.
        /// </summary>
        public bool SincronizarTodo(Activity pActivity,
            string pTitle,
            string pBody, NotificationData pData)
        {
            try
            {

                if (pActivity.Class.Name.EndsWith("Trabajos"))
                {
                    var oTrabajos = ((Trabajos) pActivity);
                    // Syncs the list currently returned by GetTrabajos, using this handler's
                    // source and token.
                    oTrabajos.SincronizarTodo(oTrabajos.GetTrabajos(),_source,_tokenTask, false, false);

                }
            }
            catch (Exception e)
            {

                Consola.WriteLine("Error al sincronizar desde notificación" + e.Message);
            }

            return true;
        }

        /// <summary>
        /// The notice is shown before the sync check, so the user sees it on any screen, while the
        /// sync only runs on Trabajos.
        /// </summary>
        public bool AvisarNuevosTrabajos(Activity pActivity,
            string pTitle,
            string pBody, NotificationData pData)
        {
            try
            {

                if (pData.ShowMsgBox)
                {
                    Consola.MostrarMensaje(pBody);
                }
                if (pData.ShowNotificationInside)
                {
                    Global.showNotification(pBody, pTitle, true);
                }

                if (pActivity.Class.Name.EndsWith("Trabajos"))
                {
                    var oTrabajos = ((Trabajos) pActivity);
                    oTrabajos.SincronizarTodo(oTrabajos.GetTrabajos(), _source, _tokenTask, false, false);

                }
            }
            catch (Exception e)
            {

                Consola.WriteLine("Error al sincronizar desde notificación" + e.Message);
            }

            return true;
        }
    }


    [Service]
    public class OnClearFromRecentService : Service
    {
        /// <summary>
        /// Identifies the ongoing notification registered by StartForeground.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;
        private PowerManager.WakeLock _wakeLock;

        /// <summary>
        /// Returning null means clients cannot bind; the service is only started and stopped.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// The Sticky result asks Android to recreate the service after it is killed and call this
        /// again with a null intent, which the null check below allows for.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // A "stop_service" action stops the service and returns before StartForeground
                // below is reached.
                if (intent != null && intent.Action != null  && intent.Action.Equals("stop_service"))
                {
                    StopForeground(true);
                    StopSelf();
                    return StartCommandResult.NotSticky;
                }

                // Builds the notification that must accompany the service while it runs in the
                // foreground.
                Notification notification = Global.showNotification("En ejecución","Telrator", false, false);

                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID,notification);

                PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
                // A new wake lock is acquired on every start command and stored over any previous
                // one, so only the most recent lock is released in OnTaskRemoved or OnDestroy.
                PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenDim, "Telrator");
                // Acquired without a timeout, so it stays held, keeping the screen on at least
                // dimmed, until released below.
                wakeLock.Acquire();
                _wakeLock = wakeLock;

            }
            catch (Exception )
            {
                
            }

            // Any exception above is swallowed, and the service still asks to be restarted even if
            // it never reached the foreground.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Calls the base first, then releases the wake lock and removes the foreground
        /// notification, then forces a full collection.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                if (_wakeLock != null && _wakeLock.IsHeld)
                {
                    _wakeLock.Release();
                }
                // The StopForegroundFlags overload exists from API 24; older versions use the
                // boolean overload with the same meaning.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    StopForeground(StopForegroundFlags.Remove);
                }
                else
                {
                    StopForeground(true);
                }

                GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                // Passing true makes this wait for a full collection before returning; the
                // returned size is discarded.
                GC.GetTotalMemory(true);
            }
            catch (Exception )
            {
               
            }
        }

        /// <summary>
        /// Runs when the app's task is removed from recents. The cleanup steps run first because
        /// KillProcess ends the process, and nothing after it runs.
        /// </summary>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            try
            {
                if (_wakeLock != null && _wakeLock.IsHeld)
                {
                    _wakeLock.Release();
                }


                if ((int) Build.VERSION.SdkInt >= 24)
                {
                    StopForeground(StopForegroundFlags.Remove);
                }
                else
                {
                    StopForeground(true);
                }

                StopSelf();
                // Disposes the app-wide Global state before the process is killed.
                Global.Dispose();
                // Calls the base OnDestroy directly, since the process is about to end.
                base.OnDestroy();
                GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                GC.GetTotalMemory(true);
                // Terminates this app's own process.
                Process.KillProcess(Process.MyPid());
            }
            catch (Exception e)
            {
                // On an exception, the error is logged and reported to Crashlytics, and the
                // process is left running because KillProcess is the last step in the try.
                Datos.Consola.WriteLine(e.Message);
                CrossFirebaseCrashlytics.Current.RecordException(e);
                
            }
        }
    }
}
