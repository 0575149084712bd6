/*
 * Android service that, whenever Firebase issues a refreshed instance token, registers that token
 * with Azure Notification Hubs. It uses the hub name and listen connection string from Constants
 * and attaches no tags.
 */
using System.Collections.Generic;
using Android.App;

namespace ElneVik.Droid.Helpers
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : Firebase.Iid.FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        WindowsAzure.Messaging.NotificationHub hub;
        public override void OnTokenRefresh()
        {
            var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug(TAG, "FCM token refreshed");
            SendRegistrationToServer(token);
        }
        void SendRegistrationToServer(string token)
        {
            // Register with Notification Hubs
            hub = new WindowsAzure.Messaging.NotificationHub(Classes.Constants.NotificationHubName, Classes.Constants.ListenConnectionString, this);
            var tags = new List<string>() {  };
            // Register runs synchronously here. The empty tag array means the registration carries
            // no tags, and the returned RegistrationId is only logged.
            var regID = hub.Register(token, tags.ToArray()).RegistrationId;
            Android.Util.Log.Debug(TAG, "Successful registration of ID " + regID);
        }
    }
}
