/*
 * Android service that turns incoming Firebase data messages into local notifications.
 * OnMessageReceived passes the message value, plus the link value when one exists, to
 * SendNotification. An empty message triggers a FeedReader news fetch, and a notification counting
 * the new articles appears only if that count is positive. A non-empty message is shown as its
 * text, and with a link, tapping it delivers the URL to MainActivity as an extra. Both paths post
 * with notification id 0, so a newer notification replaces an older one, and exceptions are
 * logged, not rethrown.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using System;
using ElneVik.Classes;

namespace ElneVik.Droid.Helpers
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            // The message entry is read in both branches; the link entry is read only when its key
            // exists.
            if (!message.Data.ContainsKey("link"))
            {
                SendNotification(message.Data["message"]);
            }
            else
            {
                SendNotification(message.Data["message"], message.Data["link"]);
            }
        }

        // async void: OnMessageReceived does not await this, so it returns before any fetch
        // completes. The default empty url means no link.
        async void SendNotification(string messageBody, string url = "")
        {
            if (string.IsNullOrEmpty(messageBody))
            {
                try
                {
                    var newsFetched = await FeedReader.FetchNews();
                    // Example: a fetch returning 3 shows "3 new Article(s)"; a result of 0 posts
                    // nothing.
                    if (newsFetched > 0)
                    {
                        var intent = new Intent(this, typeof(MainActivity));
                        intent.AddFlags(ActivityFlags.ClearTop);
                        // Request code 0 with OneShot lets this pending intent fire only once.
                        var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                        // On Android 8 and later, the CHANNEL_ID channel must already exist or nothing
                        // is displayed.
                        var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, Constants.CHANNEL_ID)
                                      .SetContentTitle("Renrino")
                                      .SetSmallIcon(Resource.Drawable.icon)
                                      .SetContentText(string.Format("{0} new Article(s)", newsFetched))
                                      .SetAutoCancel(true)
                                      .SetContentIntent(pendingIntent);
                        var notificationManager = Android.App.NotificationManager.FromContext(this);

                        notificationManager.Notify(0, notificationBuilder.Build());
                    }
                }
                catch (Exception ex)
                {
                    ElneVik.Classes.Logging.WriteExceptionLogging(ex);
                }
            }
            else
            {
                try
                {
                    var intent = new Intent(this, typeof(MainActivity));
                    PendingIntent pendingIntent;
                    if (!string.IsNullOrEmpty(url))
                    {
                        // The action and Url extra mark a link tap. SingleTop lets an existing top
                        // MainActivity receive the intent instead of starting a new one.
                        intent.SetAction("Notification");
                        intent.PutExtra("Url", url);
                        intent.AddFlags(ActivityFlags.SingleTop);
                        // CancelCurrent replaces any earlier pending intent with request code 0,
                        // so the newest URL extra is delivered.
                        pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.CancelCurrent);
                    }
                    else
                    {
                        intent.AddFlags(ActivityFlags.ClearTop);
                        pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
                    }
                    // The using block disposes the builder once the notification has been built
                    // and posted.
                    using (var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, Constants.CHANNEL_ID)
                                  .SetContentTitle("Renrino")
                                  .SetSmallIcon(Resource.Drawable.icon)
                                  .SetContentText(messageBody)
                                  .SetAutoCancel(true)
                                  .SetContentIntent(pendingIntent))
                    {
                        var notificationManagerCompat = AndroidX.Core.App.NotificationManagerCompat.From(this);
                        // Reuses id 0, so this replaces any notification already shown by either
                        // path.
                        notificationManagerCompat.Notify(0, notificationBuilder.Build());
                    }
                }
                catch (Exception ex)
                {
                    ElneVik.Classes.Logging.WriteExceptionLogging(ex);
                }
            }
        }
    }
}
