// Part of the device stand-in kept beside the host stand-ins: what the app hands to the device
// (notifications, share sheet, opened URIs, analytics events, logs, the hub registration) and the
// device's own state (network, Firebase token, position), which stubs/Device prints and sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public static class DeviceShows
    {
        static readonly object Gate = new object();
        static readonly List<string> channels = new List<string>();
        static readonly SortedDictionary<int, Android.App.Notification> notifications = new SortedDictionary<int, Android.App.Notification>();
        static readonly List<string> lines = new List<string>();

        public static Xamarin.Forms.Application Application { get; set; }
        public static bool NetworkOn { get; set; } = true;
        public static bool QuitRequested { get; private set; }
        public static string ShareSheet { get; set; }
        public static Android.App.Notification LastNotification { get; private set; }

        public static void AddChannel(string id)
        {
            lock (Gate)
                if (!channels.Contains(id))
                    channels.Add(id);
            Show("notification channel " + id);
        }
        public static bool HasChannel(string id) { lock (Gate) return channels.Contains(id); }

        public static void Notify(int id, Android.App.Notification notification)
        {
            lock (Gate)
            {
                notifications[id] = notification;
                LastNotification = notification;
            }
        }

        public static IList<Android.App.Notification> Notifications { get { lock (Gate) return notifications.Values.ToList(); } }

        public static void RemoveNotification(Android.App.Notification notification)
        {
            lock (Gate)
                foreach (var key in notifications.Where(x => x.Value == notification).Select(x => x.Key).ToList())
                    notifications.Remove(key);
        }

        public static void OpenUri(string uri) => Show("opened " + uri);
        public static void Log(string line) => Show("log " + line);

        /// <summary>A line for the device's part of the screen, printed once after the next command.</summary>
        public static void Show(string line) { lock (Gate) lines.Add(line); }

        public static IList<string> TakeLines()
        {
            lock (Gate)
            {
                var taken = lines.ToList();
                lines.Clear();
                return taken;
            }
        }

        public static void Quit() => QuitRequested = true;
    }
}
