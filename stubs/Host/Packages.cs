// Stand-ins for packages no registry here serves: AppCenter (Analytics, Crashes), Plugin.VersionTracking,
// Plugin.Geolocator, Plugin.Permissions, InfiniteScrollCollection and Xamarin.Essentials (Connectivity,
// Share; the served Essentials throws off a device). Called members only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Stubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Does nothing here, whereas AppCenter's Start configures the SDK with the secret and
        /// starts the listed services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>Records every tracked event where the device shows it, whatever the build.</summary>
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            DeviceShows.Show("analytics " + name + (properties == null ? "" : " " + string.Join(" ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// The properties argument is dropped here; App Center attaches those properties to the
        /// error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            DeviceShows.Show("error " + exception.GetType().Name + ": " + exception.Message);
    }
}

namespace Plugin.VersionTracking
{
    /// <summary>Reads versionName and versionCode from the app's AndroidManifest.xml, beside the app.</summary>
    public class VersionTracking
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        XElement manifest;

        XElement Manifest => manifest ?? (manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);
        public string CurrentVersion => (string)Manifest.Attribute(AndroidNs + "versionName");
        public string CurrentBuild => (string)Manifest.Attribute(AndroidNs + "versionCode");

        public void Track()
        {
            DeviceShows.Show($"version tracking {CurrentVersion}({CurrentBuild})");
        }
    }

    public static class CrossVersionTracking
    {
        public static VersionTracking Current { get; } = new VersionTracking();
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    /// <summary>The device's position is DEVICE_LOCATION=LAT,LON; without it, geolocation is unavailable.</summary>
    public class Geolocator
    {
        Position lastKnown;
        public double DesiredAccuracy { get; set; } = 50;
        static string DeviceLocation => Environment.GetEnvironmentVariable("DEVICE_LOCATION");
        public bool IsGeolocationAvailable => !string.IsNullOrEmpty(DeviceLocation);
        public bool IsGeolocationEnabled => IsGeolocationAvailable;

        /// <summary>
        /// Gives null until GetPositionAsync has run, whereas the plugin asks the platform for its
        /// cached location.
        /// </summary>
        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(lastKnown);

        /// <summary>
        /// The timeout, token, heading flag and DesiredAccuracy are ignored here; the plugin
        /// applies them to the location request.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!IsGeolocationAvailable)
                throw new InvalidOperationException("Geolocation is unavailable");
            var parts = DeviceLocation.Split(',');
            lastKnown = new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            };
            return Task.FromResult(lastKnown);
        }
    }

    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        /// <summary>
        /// Empty here; the plugin passes the result on to its pending permission requests.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Xamarin.Forms.Extended
{
    public class InfiniteScrollCollection<T> : ObservableCollection<T>
    {
        public InfiniteScrollCollection() { }
    }
}

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>Reads the device's network state (the device's `network on|off`).</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceShows.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Uri { get; set; }
    }

    /// <summary>Shows the share sheet on the device screen.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            DeviceShows.ShareSheet = string.Join(" | ", new[] { request.Title, request.Uri }.Where(x => !string.IsNullOrEmpty(x)));
            return Task.CompletedTask;
        }
    }
}
