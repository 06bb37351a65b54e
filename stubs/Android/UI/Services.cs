// Stands in for the platform's background pieces and pickers the app declares or calls:
// broadcast receivers (registered receivers hear the device's connectivity changes), services
// and their manifest attributes, the power manager's wake locks, the date picker dialog,
// Java.Lang's Thread/Throwable/Exception, the window manager's display, and Firebase Messaging
// (no push messages reach this device).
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
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        public IntentFilter() { }
        public IntentFilter(string action) { Acciones.Add(action); }
        public void AddAction(string action) => Acciones.Add(action);
        internal readonly List<string> Acciones = new List<string>();
    }

    public partial class Context
    {
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Phone.Receptores.Add((receiver, filter, this)); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Receptores.RemoveAll(r => r.Item1 == receiver);
        public virtual ComponentName StartService(Intent service) => null;
        public virtual bool StopService(Intent service) => true;
    }

    public partial class ComponentName : Java.Lang.Object { }
}

namespace Android.App
{
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract partial class Service : ContextWrapper
    {
        public abstract Android.OS.IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public void StopSelf() { }
    }

    public partial class DatePickerDialog : AlertDialog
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
        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    public partial class Activity
    {
        public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public partial interface IWindowManager { Display DefaultDisplay { get; } }

    partial class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The phone's screen: a portrait tablet.</summary>
    public partial class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
        public int Width => 1200;
        public int Height => 1920;
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) { }
        public void GetSize(Android.Graphics.Point outSize) { outSize.X = Width; outSize.Y = Height; }
    }
}

namespace Android.Graphics
{
    public partial class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 268435456 }

    public partial class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();
        public bool IsScreenOn => true;

        public partial class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Acquire(long timeout) => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }
}

namespace Java.Lang
{
    public partial class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public string LocalizedMessage => Message;
    }

    public partial class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public partial class SecurityException : Exception
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
    }

    public partial class Thread : Object
    {
        static readonly Thread actual = new Thread();
        public static Thread CurrentThread() => actual;
        public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }
        public partial interface IUncaughtExceptionHandler { void UncaughtException(Thread t, Throwable e); }
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}

namespace Firebase.Messaging
{
    public partial class RemoteMessage : Java.Lang.Object
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
        public Notification GetNotification() => null;

        public partial class Notification : Java.Lang.Object
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }
    }

    /// <summary>Push messages: none reach this device.</summary>
    public partial class FirebaseMessagingService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnMessageSent(string msgId) { }
        public virtual void OnSendError(string msgId, Java.Lang.Exception exception) { }
        public virtual void OnNewToken(string token) { }
    }
}

namespace Android.StandIn
{
    public static partial class Phone
    {
        public static readonly List<(BroadcastReceiver, IntentFilter, Context)> Receptores = new List<(BroadcastReceiver, IntentFilter, Context)>();

        /// <summary>Delivers a broadcast to the receivers registered for its action.</summary>
        public static void Difundir(Intent i)
        {
            foreach (var r in Receptores.Where(r => r.Item2.Acciones.Contains(i.Action)).ToList())
                Post(() => r.Item1.OnReceive(r.Item3, i));
        }

        public static void CambiarWifi(bool conectado)
        {
            WifiConectado = conectado;
            Difundir(new Intent("android.net.conn.CONNECTIVITY_CHANGE"));
        }
    }
}
