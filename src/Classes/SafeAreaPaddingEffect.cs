/*
 * Android platform effect whose attach and detach hooks do nothing, leaving the native view
 * unchanged.
 */
using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElneVik.Classes
{
    class SafeAreaPaddingEffect : PlatformEffect
    {
        Thickness _padding;
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }
}
