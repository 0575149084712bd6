// Stand-ins for Firebase messaging and instance id, AndroidX NotificationCompat and the Azure
// notification hub client. The device holds the Firebase token and delivers data messages; the
// hub client registers a token under a well-formed listen connection string and answers a
// registration id, which the device shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Stubs;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>
        /// Settable here so the device can hold the token; in Firebase it is read-only and comes
        /// from the service.
        /// </summary>
        public string Token { get; set; }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string RegistrationId { get; set; }
    }

    public class NotificationHub
    {
        readonly string hubPath;
        readonly Dictionary<string, string> connection;

        /// <summary>The connection string must be a listen string: Endpoint=sb://...;SharedAccessKeyName=...;SharedAccessKey=...</summary>
        public NotificationHub(string notificationHubPath, string connectionString, Android.Content.Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath))
                throw new ArgumentException("The notification hub path is empty", nameof(notificationHubPath));
            connection = (connectionString ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (!connection.TryGetValue("Endpoint", out var endpoint) || !endpoint.StartsWith("sb://")
                || !connection.ContainsKey("SharedAccessKeyName") || !connection.ContainsKey("SharedAccessKey"))
                throw new ArgumentException("The connection string is not a valid listen connection string", nameof(connectionString));
            hubPath = notificationHubPath;
        }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
                throw new ArgumentException("The token is empty", nameof(pnsHandle));
            // Tags are ignored and nothing is sent: the id is the first 16 bytes of a SHA-256 over
            // endpoint, hub path and token, so equal inputs give equal ids, whereas the Azure
            // client registers with the hub and returns the id it assigns.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(connection["Endpoint"] + "|" + hubPath + "|" + pnsHandle));
            var registration = new Registration { RegistrationId = new Guid(hash.Take(16).ToArray()).ToString() };
            DeviceShows.Show($"hub {hubPath}: token {pnsHandle} registered as {registration.RegistrationId}");
            return registration;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : IDisposable
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Android.Content.Context context, string channelId) { notification.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Android.App.Notification Build() => notification;
            public void Dispose() { }
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Android.Content.Context context) => new NotificationManagerCompat();
        public void Notify(int id, Android.App.Notification notification) => Android.App.NotificationManager.FromContext(null).Notify(id, notification);
    }
}
