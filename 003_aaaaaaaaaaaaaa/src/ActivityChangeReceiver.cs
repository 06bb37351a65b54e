using System;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Where a screen hears that the technician's activity state changed.</summary>
    public static class ActivityChangeReceiver
    {
        public static event EventHandler ActivityChangeEvent;
    }
}
