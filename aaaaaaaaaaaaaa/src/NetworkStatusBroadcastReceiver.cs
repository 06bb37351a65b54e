/*
 * Relays each broadcast this receiver gets to a .NET event, without reading the intent or context.
 */
using System;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {

        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            // Skips raising when no handler is subscribed.
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, EventArgs.Empty);
            }
        }
    }
}
