using System;

namespace aaaaaaaaaaaaaa
{
    public delegate void ChangeActivityEventHandler(object sender, EventArgs args);

    /// <summary>Where a screen hears that the technician's activity state changed while it ends
    /// the session (the job list listens before logging out).</summary>
    public static class ActivityDetectaction
    {
        public static event ChangeActivityEventHandler ChangeActivity;
    }
}
