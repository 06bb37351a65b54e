// Stands in for smaller platform types the app's screens call: the view tree's observer, key
// event flags, paints and colour filters, input filters and digit key listeners, resolve info,
// the media store's camera action, the process (KillProcess closes the app on the device), the
// action bar's display options, foreground services' flags and notifications, Java.Lang's field
// reflection and the push token (Firebase.Iid).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    /// <summary>Layout passes: the device has none to report (nothing is laid out).</summary>
    public partial class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }

    public partial interface IViewParent { IViewParent Parent { get; } }

    [Flags]
    public enum KeyEventFlags { SoftKeyboard = 2, KeepTouchMode = 4 }
    [Flags]
    public enum MetaKeyStates { }

    public enum ScrollbarStyles { OutsideOverlay = 33554432 }
}

namespace Android.Graphics
{
    public partial class Paint : Java.Lang.Object
    {
    }

    public partial class ColorFilter : Java.Lang.Object { }
}

namespace Android.Text
{
    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { }
    }
}

namespace Android.Text.Method
{
    public partial class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }

    public partial class ResolveInfo : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static partial class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.OS
{
    public static partial class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>The app's process ends: its activities go without callbacks.</summary>
        public static void KillProcess(int pid) => Phone.Matar();
    }
}

namespace Android.App
{
    [Flags]
    public enum ActionBarDisplayOptions { ShowCustom = 16 }

    public enum StopForegroundFlags { Remove = 1 }

    public partial class Notification : Java.Lang.Object { }
}

namespace Java.Lang
{
    public partial class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) { }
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
