using Android.Content;
using Android.OS;
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Java.Lang;
using System;
using aaaaaaaaaaaaaa;

namespace aaaaaaaaaaaaaa
{

    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [Service]
    class MyFireMessagingService : FirebaseMessagingService
    {


        public class PushArgs : EventArgs
        {
            public string title { get; set; }
            public string body { get; set; }
            public string data_json { get; set; }
            public NotificationData data { get; set; }

        }

        public static event EventHandler PushAction;
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            
            SendNotification(message.GetNotification()?.Title, message.GetNotification()?.Body, message.Data["json"]);
        }

        public override void OnMessageSent(string msgId)
        {
        }

        public override void OnSendError(string msgId, Java.Lang.Exception exception)
        {
        }

        public void SendNotification(string pTitle, string pBody, string pData)
        {
            try
            {
                if (PushAction != null)
                {
                    PushArgs oArgs = new PushArgs();
                    oArgs.title = pTitle;
                    oArgs.body = pBody;
                    oArgs.data_json = pData;
                    NotificationData oData = Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationData>(pData);
                    oArgs.data = oData;
                    PushAction(this, oArgs);
                }
            }
            catch (System.Exception ex)
            {
            }
        }
    }
}
