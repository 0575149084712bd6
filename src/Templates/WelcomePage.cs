/*
 * Welcome page shown inside a carousel. On iOS its main stack gets safe-area padding, on Android
 * the navigation bar is hidden, and other platforms get neither. Ready_clicked moves the parent
 * carousel to its next page.
 */
#pragma warning disable 1591

namespace ElneVik.Templates {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : global::Xamarin.Forms.ContentPage {
        
        public WelcomePage() {
            this.InitializeComponent();
            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    stackMain.Effects.Add(new ElneVik.Classes.SafeAreaPaddingEffect());
                    break;
                case Device.Android:
                    NavigationPage.SetHasNavigationBar(this, false);
                    break;
            }
        }
        
        private void Ready_clicked(object sender, System.EventArgs e) {
            try {
                Helpers.MoveToNextPageInCarouselPage(Parent as CarouselPage);
            }
            catch (System.Exception ex) {
                // Any exception from moving pages is shown in an alert using its message instead
                // of propagating.
                DisplayAlert("An error has occurred", ex.Message, "Click here to cancel");
            }
        }
    }
}
