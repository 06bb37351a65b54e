// Stands in for the platform's background pieces and pickers the app declares or calls:
// broadcast receivers (registered receivers hear the device's connectivity changes) and their
// manifest attribute, services (in the foreground with a notification), the power manager's wake
// locks, the date picker dialog, Java.Lang's Thread/Throwable/Exception, the window manager's
// display, Firebase Messaging's message and messaging service (the phone's push service calls the
// app's service with them) and Firebase.Iid's push token.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Acciones.Add(action); }
        internal readonly List<string> Acciones = new List<string>();
    }
}

namespace Android.App
{
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    [Flags]
    public enum StartCommandFlags { }

    public enum StopForegroundFlags { Remove = 1 }

    public abstract partial class Service : ContextWrapper
    {
        public abstract Android.OS.IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        /// <summary>
        /// Does nothing here, so the service is never stopped, unlike Android's stopSelf.
        /// </summary>
        public void StopSelf() { }

        /// <summary>
        /// Does nothing here: no notification is shown and the service is not put in the
        /// foreground, unlike Android's startForeground.
        /// </summary>
        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
        public void StopForeground(StopForegroundFlags flags) { }
    }

    public partial class Notification : Java.Lang.Object { }

    public partial class DatePickerDialog : AlertDialog, IDialogInterfaceOnClickListener
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new Android.Widget.DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            Contenido = DatePicker;
            alFijar = callBack;
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }
        readonly EventHandler<DateSetEventArgs> alFijar;
        public Android.Widget.DatePicker DatePicker { get; }

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == (int)DialogButtonType.Positive) alFijar?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
        }
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1 }

    public partial interface IWindowManager { Display DefaultDisplay { get; } }

    partial class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The phone's screen: a portrait tablet.</summary>
    public partial class Display : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at Rotation0 and a width of 1200 here, unlike Android, where both follow the real
        /// screen and its turning.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
        public int Width => 1200;
        /// <summary>
        /// Leaves outMetrics unchanged, unlike Android, which fills it with the display's metrics.
        /// </summary>
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) { }
    }
}

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags { ScreenDim = 6 }

    public partial class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public partial class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }
}

namespace Java.Lang
{
    public partial class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public partial class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public partial class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }

    public partial class Thread : Object
    {
        static readonly Thread actual = new Thread();
        public static Thread CurrentThread() => actual;
        public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }
        public partial interface IUncaughtExceptionHandler { }
    }
}

namespace Firebase.Messaging
{
    public partial class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notificacion;
        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            foreach (var kv in data) Data[kv.Key] = kv.Value;
            notificacion = notification;
        }
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
        /// <summary>The notification part; null for a data-only message.</summary>
        public Notification GetNotification() => notificacion;

        public partial class Notification : Java.Lang.Object
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }
    }

    /// <summary>The app's messaging services: the device's push service (Android.StandIn.Phone.Push,
    /// the command "push") calls them as Firebase does, on a worker thread.</summary>
    public partial class FirebaseMessagingService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnMessageSent(string msgId) { }
        public virtual void OnSendError(string msgId, Java.Lang.Exception exception) { }
        public virtual void OnNewToken(string token) { }
    }
}

namespace Firebase.Iid
{
    /// <summary>The push token: this device's (Android.StandIn.Phone.TokenMensajeria).</summary>
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token => Phone.TokenMensajeria;
    }
}
