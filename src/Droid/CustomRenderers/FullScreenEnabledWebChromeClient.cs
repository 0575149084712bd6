/*
 * Registers FullScreenEnabledWebViewRenderer for FullScreenEnabledWebView and defines the chrome
 * client that renderer installs. Both custom-view overrides only forward to FormsWebChromeClient.
 */
using Android.Views;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using ElneVik.Classes;
using ElneVik.Droid.CustomRenderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FullScreenEnabledWebView), typeof(FullScreenEnabledWebViewRenderer))]
namespace ElneVik.Droid.CustomRenderers
{
    public class FullScreenEnabledWebChromeClient : FormsWebChromeClient
    {
        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {

            base.OnShowCustomView(view, callback);
        }

        public override void OnHideCustomView()
        {
            base.OnHideCustomView();
        }
    }
}
