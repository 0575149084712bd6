// Stand-in for FFImageLoading.Forms: CachedImage shows its source as an Image does; the image
// service keeps no cache to initialise or clear.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);
        void Error(string errorMessage);
        void Error(string errorMessage, Exception ex);
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public FFImageLoading.Helpers.IMiniLogger Logger { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        /// <summary>
        /// Initialize drops the configuration, so its verbose flags and Logger are never used here,
        /// whereas FFImageLoading applies them to its own logging.
        /// </summary>
        public void Initialize(FFImageLoading.Config.Configuration configuration) { }
        public Task InvalidateCacheAsync(FFImageLoading.Cache.CacheType cacheType) => Task.CompletedTask;
        public void InvalidateMemoryCache() { }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public bool? FadeAnimationForCachedImages { get; set; }
        public bool DownsampleToViewSize { get; set; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}
