// Stand-in for the Mono.Android API that src/Droid calls (Android is the host; it cannot run here).
// Called members only; what an app hands to the system (notifications, status bar colour, logs)
// is kept in DeviceShows, where the device stand-in prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs { }

    public static class AndroidEnvironment
    {
        /// <summary>
        /// Nothing raises this event, and a static event can be raised only from inside its class,
        /// so its handlers never run; Android raises it for uncaught managed exceptions.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public static class ResourceIdManager
    {
        // The ids in the designer files are final here: there are no library resources to renumber.
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q (29) here; Android reports the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
        public ICollection<string> KeySet() => values.Keys;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string format, params object[] args)
        {
            DeviceShows.Log(tag + ": " + (args.Length == 0 ? format : string.Format(format, args)));
            return 0;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000, ClearTop = 0x4000000 }

    public class Context
    {
        public const string NotificationService = "notification";

        /// <summary>
        /// Only the notification service is known here; any other name gives null, where Android
        /// returns that system service.
        /// </summary>
        public virtual object GetSystemService(string name) =>
            name == NotificationService ? Android.App.NotificationManager.FromContext(this) : null;
    }

    public class ContextWrapper : Context { }

    public class Intent
    {
        public Intent() { }
        public Intent(Context context, Type type) { }
        public string Action { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; private set; }
        public bool HasExtra(string name) => Extras?.GetString(name) != null;
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent PutExtra(string name, string value)
        {
            Extras = Extras ?? new Android.OS.Bundle();
            Extras.PutString(name, value);
            return this;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int R, G, B;
        public static Color Rgb(int r, int g, int b) => new Color { R = r, G = g, B = b };
        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
    }

    public static class PorterDuff
    {
        public enum Mode { SrcAtop = 9 }
    }

    namespace Drawables
    {
        public class Drawable
        {
            public Color? ColorFilter { get; private set; }
            /// <summary>
            /// The mode is ignored and only the colour is kept; Android blends the colour by that
            /// mode.
            /// </summary>
            public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public class View : Android.Content.Context { }
    public class ViewGroup : View { }

    public class Window
    {
        /// <summary>
        /// These do nothing here; Android changes the window's flags and status bar colour.
        /// </summary>
        public void ClearFlags(WindowManagerFlags flags) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
    }
}

namespace Android.Widget
{
    public class CompoundButton : Android.Views.View
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool isChecked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Setting a new state tells the listeners, as Android's setChecked does.</summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>What a finger on the control does.</summary>
        public void Toggle() => Checked = !Checked;
    }

    public class Switch : CompoundButton
    {
        public Android.Graphics.Drawables.Drawable TrackDrawable { get; } = new Android.Graphics.Drawables.Drawable();
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        /// <summary>
        /// Starts at true here; Android gives false by default from JellyBean on.
        /// </summary>
        public bool AllowUniversalAccessFromFileURLs { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool SupportZoom { get; private set; } = true;
        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebSettings Settings { get; } = new WebSettings();
        public WebChromeClient ChromeClient { get; private set; }
        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;
    }

    public class WebChromeClient
    {
        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }

        public Android.Views.View CustomView { get; private set; }
        public virtual void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback) => CustomView = view;
        public virtual void OnHideCustomView() => CustomView = null;
    }
}

namespace Android.App
{
    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20 }
    public enum NotificationImportance { Default = 3, High = 4 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed values whatever the host; Android reports the real screen's size and density.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }

    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }

    public class Activity : Android.Content.ContextWrapper
    {
        public Android.Content.Intent Intent { get; set; } = new Android.Content.Intent();
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Resources Resources { get; } = new Resources();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        /// <summary>
        /// This replaces Intent; on Android, onNewIntent leaves the activity's intent unchanged
        /// unless the app calls setIntent.
        /// </summary>
        protected virtual void OnNewIntent(Android.Content.Intent intent) { Intent = intent; }
        protected virtual void OnResume() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        protected virtual void JavaFinalize() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>What the system does to start or bring back the activity (the device stand-in calls these).</summary>
        public void PerformCreate(Android.Content.Intent intent)
        {
            // The app's own data folder (Personal) exists before the app starts.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create));
            Intent = intent;
            // OnCreate gets a null bundle, as on a start with no saved state, and Android's
            // onStart step between it and OnResume has no counterpart here.
            OnCreate(null);
            OnResume();
        }

        public void PerformNewIntent(Android.Content.Intent intent) => OnNewIntent(intent);
    }

    public class Service : Android.Content.ContextWrapper { }

    public class Notification
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public override string ToString() => $"{Title}: {Text}";
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class PendingIntent
    {
        public Android.Content.Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    public class NotificationManager
    {
        static readonly NotificationManager Instance = new NotificationManager();

        public static NotificationManager FromContext(Android.Content.Context context) => Instance;

        /// <summary>
        /// Only the id is kept; the channel's name, importance and description are dropped.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => DeviceShows.AddChannel(channel.Id);

        /// <summary>A notification on a channel that was never created is not shown, as on Android 8 and later.</summary>
        public void Notify(int id, Notification notification)
        {
            if (DeviceShows.HasChannel(notification.ChannelId))
                DeviceShows.Notify(id, notification);
        }
    }
}
