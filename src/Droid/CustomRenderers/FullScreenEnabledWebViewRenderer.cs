/*
 * Android renderer for FullScreenEnabledWebView that swaps in FullScreenEnabledWebChromeClient for
 * the default chrome client. Each time a new element attaches, it blocks universal access from
 * file URLs and enables zoom.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using ElneVik.Classes;

namespace ElneVik.Droid.CustomRenderers
{
    public class FullScreenEnabledWebViewRenderer : WebViewRenderer
    {
        private FullScreenEnabledWebView _webView;
        public FullScreenEnabledWebViewRenderer(Context context) : base(context)
        {
        }
        protected override FormsWebChromeClient GetFormsWebChromeClient()
        {
            return new FullScreenEnabledWebChromeClient();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Assigned even when NewElement is null, which clears the field on detach; a plain
            // WebView element would make the cast throw.
            _webView = (FullScreenEnabledWebView)e.NewElement;

            if (e.NewElement != null)
            {
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.SetSupportZoom(true);
                Control.Settings.BuiltInZoomControls = true;
                // Built-in zoom stays on for pinch gestures while the on-screen zoom buttons are
                // hidden.
                Control.Settings.DisplayZoomControls = false;
            }
        }
    }
}
