using System;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Where a screen hears that the technician's activity state changed: it receives each
    /// change ControlActividad makes.</summary>
    public static class ActivityChangeReceiver
    {
        public static event EventHandler ActivityChangeEvent;

        static ActivityChangeReceiver()
        {
            ControlActividad.ActivityChangeEvent += (sender, e) => ActivityChangeEvent?.Invoke(sender, e);
        }
    }
}
