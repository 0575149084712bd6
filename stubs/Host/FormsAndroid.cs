// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity, the renderers
// src/Droid extends, PlatformEffect, ToAndroid). Forms.Init sets up the platform services that
// Xamarin.Forms needs off a device: the UI thread is the SynchronizationContext current when it
// is called, RuntimePlatform is "Android", animations jump to their end, and Application.Properties
// are kept in a file beside renrino.sqlite in the Personal folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create));
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices(SynchronizationContext.Current);
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Platform.Android.PropertiesDeserializer>();
            Ticker.SetDefault(new Platform.Android.EndAtOnceTicker());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;

    public static class ColorExtensions
    {
        /// <summary>
        /// Alpha is dropped, so translucent colours come out opaque; Xamarin.Forms' ToAndroid keeps
        /// the alpha channel.
        /// </summary>
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            global::Android.Graphics.Color.Rgb((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            DeviceShows.Application = application;
        }
    }

    /// <summary>Base of the renderers: SetElement attaches a Forms element, as the platform does when it is shown.</summary>
    public abstract class ViewRenderer<TElement, TControl> : IDisposable where TElement : View
    {
        protected ViewRenderer(Context context) { }
        public TElement Element { get; private set; }
        public TControl Control { get; private set; }
        protected void SetNativeControl(TControl control) => Control = control;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void Dispose(bool disposing) { }
        public void Dispose() => Dispose(true);
    }

    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.OldElement != null)
                e.OldElement.Toggled -= ElementToggled;
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new global::Android.Widget.Switch());
                    Control.CheckedChange += (s, args) => Element.IsToggled = args.IsChecked;
                }
                Control.Checked = e.NewElement.IsToggled;
                e.NewElement.Toggled += ElementToggled;
            }
            base.OnElementChanged(e);
        }

        void ElementToggled(object sender, ToggledEventArgs e) => Control.Checked = e.Value;
    }

    public class FormsWebChromeClient : global::Android.Webkit.WebChromeClient { }

    /// <summary>
    /// Loads the element's source into its native view: Navigating, then (unless cancelled)
    /// Navigated, with a back/forward history. A page fails to load while the device is offline.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        readonly List<string> history = new List<string>();
        int current = -1;

        public WebViewRenderer(Context context) : base(context) { }

        protected virtual FormsWebChromeClient GetFormsWebChromeClient() => new FormsWebChromeClient();

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new global::Android.Webkit.WebView());
                    Control.SetWebChromeClient(GetFormsWebChromeClient());
                }
                var controller = (IWebViewController)e.NewElement;
                e.NewElement.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == WebView.SourceProperty.PropertyName)
                        LoadSource();
                };
                controller.GoBackRequested += (s, args) => Move(-1);
                controller.GoForwardRequested += (s, args) => Move(1);
                controller.ReloadRequested += (s, args) => Load(CurrentUrl, WebNavigationEvent.Refresh, false);
                LoadSource();
            }
            base.OnElementChanged(e);
        }

        public string CurrentUrl => current >= 0 ? history[current] : null;

        void LoadSource()
        {
            if (Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Load(source.Url, WebNavigationEvent.NewPage, true);
        }

        /// <summary>A link tapped inside the shown page.</summary>
        public void FollowLink(string url) => Load(url, WebNavigationEvent.NewPage, true);

        void Move(int step)
        {
            int target = current + step;
            if (target < 0 || target >= history.Count)
                return;
            if (Load(history[target], step < 0 ? WebNavigationEvent.Back : WebNavigationEvent.Forward, false))
                current = target;
        }

        bool Load(string url, WebNavigationEvent navigationEvent, bool addToHistory)
        {
            if (url == null)
                return false;
            var controller = (IWebViewController)Element;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return false;
            if (addToHistory && CurrentUrl != url)
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(url);
                current = history.Count - 1;
            }
            controller.CanGoBack = current > 0;
            controller.CanGoForward = current < history.Count - 1;
            var result = DeviceShows.NetworkOn ? WebNavigationResult.Success : WebNavigationResult.Failure;
            controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, result));
            return true;
        }
    }

    public class ViewCellRenderer
    {
        /// <summary>
        /// Gives back convertView, or a blank view, without building anything from the cell, where
        /// the Forms renderer builds the cell's native view.
        /// </summary>
        protected virtual global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, Context context) =>
            convertView ?? new global::Android.Views.View();
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View> { }

    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed at 1080 by 1920 pixels and scale 2.625, so ScaledScreenSize is about 411.4 by
        /// 731.4; Xamarin.Forms reads these from the device.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    class EndAtOnceTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles keys find no system style here; Xamarin.Forms
        /// on Android fills them from the platform's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a file beside renrino.sqlite so that a second start is no first run.</summary>
    class PropertiesDeserializer : IDeserializer
    {
        static readonly object FileLock = new object();
        static string PropertiesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(DateTime) });

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (FileLock)
            {
                if (!File.Exists(PropertiesPath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(PropertiesPath))
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath));
                using (var stream = File.Create(PropertiesPath))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's own storage (Forms keeps its image cache there), in the Personal folder.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".forms", path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class AndroidPlatformServices : IPlatformServices
    {
        readonly SynchronizationContext mainContext;
        readonly Thread mainThread;

        public AndroidPlatformServices(SynchronizationContext context)
        {
            mainContext = context;
            mainThread = context == null ? null : Thread.CurrentThread;
        }

        /// <summary>
        /// With no context at Init, mainThread is null, so no call needs invoking and
        /// BeginInvokeOnMainThread runs the action at once on the caller's thread; the Android
        /// platform always posts to its main looper.
        /// </summary>
        public bool IsInvokeRequired => mainThread != null && Thread.CurrentThread != mainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Fixed at Dark; Xamarin.Forms on Android reads the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (mainContext == null)
                action();
            else
                mainContext.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new EndAtOnceTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// targetElementType and useOldSizes are ignored, so every element gets the same number for
        /// a size; Default, Medium and any other size not listed give 18, where Xamarin.Forms on
        /// Android looks at both.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                default: return 18;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, where Xamarin.Forms on Android resolves named system
        /// colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken).ConfigureAwait(false);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
        public void OpenUriAction(Uri uri) => DeviceShows.OpenUri(uri.OriginalString);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => DeviceShows.Quit();
        /// <summary>
        /// Always a zero size, so native measuring contributes nothing; Xamarin.Forms measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>As in Xamarin.Forms: the element type first, then its renderer.</summary>
        public ExportRendererAttribute(Type element, Type renderer) : base(element, renderer)
        {
            Element = element;
            Renderer = renderer;
        }

        public Type Element { get; }
        public Type Renderer { get; }
    }
}
