// Stand-in for Syncfusion's Core.XForms (SfBorder, SfBusyIndicator) and Syncfusion.Licensing.
// No valid licence key exists for this project and none is made: RegisterLicense accepts none, so
// the first Syncfusion control shown brings up the licence notice on the device screen.
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>True once a valid key is registered; no key is valid for this project.</summary>
        public static bool IsLicenseValid { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            IsLicenseValid = false;
        }
    }
}

namespace Syncfusion.XForms.Border
{
    /// <summary>Shows its Content inside a border.</summary>
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder), default(Thickness));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}

namespace Syncfusion.SfBusyIndicator.XForms
{
    public class SfBusyIndicator : View { }
}
