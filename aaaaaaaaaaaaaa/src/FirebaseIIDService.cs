/*
 * Runs as an Android service that receives Firebase Cloud Messaging token refreshes and keeps the
 * newest token in DataProvider.FireBaseToken, where other code can read it; GetToken instead reads
 * the token directly from the Firebase instance ID singleton.
 */
using Android.App;
using Firebase.Iid;
using Android.Util;
using Android.Widget;
using Android.Content.PM;
using Java.Lang;

using Firebase.Messaging;
using Newtonsoft.Json;

using AndroidX.Core.App;

using BaseNegocio;
using static Android.Widget.CompoundButton;
using Negocio;
using Android.Graphics;
using System.Collections.Concurrent;

namespace aaaaaaaaaaaaaa
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnNewToken(string pToken)
        {
            var oRefreshedToken = pToken;
            // The shared value is stored before the forwarding call, so it is already current when
            // SendRegistrationToServer runs.
            DataProvider.FireBaseToken = oRefreshedToken;
            SendRegistrationToServer(oRefreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
        }

        public string GetToken() => FirebaseInstanceId.Instance.Token;
    }
}
