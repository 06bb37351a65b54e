// Stands in for the Android-only libraries the screens call, members they call only:
// FlatUI (FlatButton, the theme calls: nothing is drawn, the theme is kept), Plugin.FirebaseCrashlytics
// (the crash-reporting service: RecordException writes the exception to the device's log),
// AndroidX.Core's ActivityCompat and ContextCompat, Android.Runtime.AndroidEnvironment's unhandled-exception hook,
// and Android.Locations (the device's position, given by the command "gps").
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace FlatUI
{
    public partial class FlatTheme : Java.Lang.Object
    {
        public FlatTheme(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public static partial class FlatUI
    {
        public static FlatTheme GetTheme(string theme) => new FlatTheme(theme);
        public static void SetActivityTheme(Android.App.Activity activity, FlatTheme theme) { }
    }

    public partial class FlatButton : Android.Widget.Button
    {
        public FlatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FlatTheme Theme { get; set; }
    }
}

namespace Plugin.FirebaseCrashlytics
{
    public partial interface IFirebaseCrashlytics
    {
        void RecordException(Exception exception);
    }

    /// <summary>The crash-reporting service: here it writes to the device's log.</summary>
    public static partial class CrossFirebaseCrashlytics
    {
        public static IFirebaseCrashlytics Current { get; } = new Registro();

        sealed class Registro : IFirebaseCrashlytics
        {
            public void RecordException(Exception exception) => Phone.Registrar("crashlytics: " + exception);
        }
    }
}

namespace Android.Runtime
{
    public partial class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static partial class AndroidEnvironment
    {
        /// <summary>Raised by the device for an exception the app let through to the UI thread.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Avisar(Exception e)
        {
            var a = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, a);
            return a.Handled;
        }
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void FinishAffinity(Android.App.Activity activity) => activity.FinishAffinity();
    }
}

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
    }
}

namespace Android.Locations
{
    public enum Availability { }

    public partial interface ILocationListener
    {
        void OnLocationChanged(Location location);
    }

    public partial class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum Accuracy { Coarse = 2 }

    public partial class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    /// <summary>The device's location service: the GPS and network providers report the position
    /// the device is given (the command "gps"); none is known before that. Listeners registered
    /// with RequestLocationUpdates hear each new position on the UI thread, and the current one
    /// when they register.</summary>
    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network", PassiveProvider = "passive";
        public IList<string> AllProviders => new List<string> { PassiveProvider, GpsProvider, NetworkProvider };
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) => new List<string> { GpsProvider, NetworkProvider };
        public bool IsProviderEnabled(string provider) => AllProviders.Contains(provider);
        public Location GetLastKnownLocation(string provider) => IsProviderEnabled(provider) ? Phone.Fijo(provider) : null;
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (Phone.OyentesUbicacion) Phone.OyentesUbicacion.Add((provider, listener));
            Location l = Phone.Fijo(provider);
            if (l != null) Phone.Post(() => listener.OnLocationChanged(l));
        }
    }
}
