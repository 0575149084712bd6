/*
 * Builds a settings page that adapts its layout to Android or iOS, shows the app version and
 * build, and turns four tappable areas into entry points for modal pages. The constructor does all
 * setup: it hides or shows controls per platform, then attaches one tap command to each area. The
 * four open handlers share one static flag, which is checked and set under a lock and cleared when
 * the modal push task finishes, so repeated taps during a push are ignored. On Android the
 * hardware back button switches to the first tab instead of leaving the page.
 */
namespace ElneVik.Templates
{
    using System;
    using Plugin.VersionTracking;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every Settings instance; true from the moment an open handler
        /// starts a modal push until SetUnlock runs after that push completes.
        /// </summary>
        private static bool AlreadyOpen = false;
        private readonly object _lockObject = new object();
        
        public Settings()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the method reads named controls such as
            // stackLogo and stackMain that the XAML creates there.
            this.SetComponentControlsLayoutPerPlattform();
        }

        void SetComponentControlsLayoutPerPlattform()
        {
            // Version tracking
            var currentVersion = CrossVersionTracking.Current;
            // For example, version 1.2.0 with build 15 gives the text 1.2.0(15).
            var versionTxt = $"{currentVersion.CurrentVersion}({currentVersion.CurrentBuild})";

            // On any other platform neither case matches, so both version labels keep their XAML
            // state, but the tap gestures below are still attached.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    NavigationPage.SetHasNavigationBar(this, false);
                    this.stackLogo.IsVisible = false;

                    this.Icon = new FileImageSource() { File = "ic_person_white_48dp.png" };
                    this.stackMain.Padding = new Thickness(10, 5, 10, 5);

                    this.labelVersionAndroid.Text = versionTxt;
                    this.labelVersioniOS.IsVisible = false;

                    break;
                
                case Device.iOS:
                    NavigationPage.SetHasNavigationBar(this, true);
                    this.Icon = new FileImageSource() { File = "settingsOn.png" };
                    this.Title = "Settings";

                    // Only the iOS layout gets this effect; Android uses the fixed padding set
                    // above instead.
                    this.stackMain.Effects.Add(new Classes.SafeAreaPaddingEffect());

                    this.labelVersioniOS.Text = versionTxt;
                    this.labelVersionAndroid.IsVisible = false;

                    break;
            }

            // Runs once per page construction, so each area gets exactly one tap recognizer.
            this.AddGestureWizard();
            this.AddGestureContactUs();
            this.AddGestureNewMedia();
            this.AddGestureTermsAndConditions();
        }

        void AddGestureWizard()
        {
            var tapGestureRecognizer = new TapGestureRecognizer() { Command = new Command(() => this.OpenWizard()) };
            this.stackLanguagesAndCategories.GestureRecognizers.Add(tapGestureRecognizer);
        }

        void AddGestureContactUs()
        {
            var tapGestureRecognizer = new TapGestureRecognizer() { Command = new Command(() => this.ContactUs()) };
            this.stackContactUs.GestureRecognizers.Add(tapGestureRecognizer);
        }

        void AddGestureNewMedia()
        {
            var tapGestureRecognizer = new TapGestureRecognizer() { Command = new Command(() => this.NewMedia()) };
            this.stackNewMedia.GestureRecognizers.Add(tapGestureRecognizer);
        }

        void AddGestureTermsAndConditions()
        {
            var tapGestureRecognizer = new TapGestureRecognizer() { Command = new Command(() => this.OpenTermsAndConditions()) };
            this.stackTermsOfUse.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Asks for confirmation and, on Ok, clears the database, the whole image cache, the
        /// last-updated preference and the three feeds, in that order. Because the method is async
        /// void, an exception escaping it cannot be awaited or caught by a caller.
        /// </summary>
        async void ClearRecords()
        {
            try
            {
                Classes.Analytics.LogAction("clear_records");

                // DisplayAlert returns true for the accept button (Ok) and false for Cancel.
                if (await DisplayAlert("Are you sure?", "Are you sure you want to delete all items?", "Ok", "Cancel"))
                {
                    Classes.Analytics.LogAction("clear_records_ok");

                    // Clear DDBB
                    Classes.DDBB.RenriNoDDBB.ClearDDBB();

                    // Clear Image Cache
                    await FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);

                    // Clear Preferences
                    Classes.Install.DeleteLastTimeUpdatedPreferenceValue();

                    //Clear Data Sources
                    Classes.DataSources.NewsFeed.Clear();
                    Classes.DataSources.LiveFeed.Clear();
                    Classes.DataSources.FavoritesFeed.Clear();
                }
                else
                    Classes.Analytics.LogAction("clear_records_nok");
            }
            catch
            {
                throw;
            }
        }

        void OpenWizard()
        {
            try
            {
                lock (this._lockObject)
                {
                    // The check and the set happen together inside the lock, so only one of the
                    // four handlers can start a push until the flag is cleared.
                    if (!AlreadyOpen)
                    {
                        AlreadyOpen = true;

                        Classes.Analytics.LogAction("open_wizard");

                        var page = new Welcome();
                        NavigationPage.SetHasNavigationBar(page, false);

                        // The push is not awaited. ContinueWith calls SetUnlock whether the push
                        // succeeded or faulted, so the flag is reset once the page is shown, not
                        // when it is dismissed.
                        Navigation.PushModalAsync(page).ContinueWith((e) => { this.SetUnlock(); });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        void SetUnlock()
        {
            // Resetting the static flag re-enables all four open handlers on every instance of
            // this page.
            AlreadyOpen = false;
        }

        void ContactUs()
        {
            try
            {
                lock (this._lockObject)
                {
                    if (!AlreadyOpen)
                    {
                        AlreadyOpen = true;

                        Classes.Analytics.LogAction("open_contactError");

                        // Uses the same ContactUs page as NewMedia; only the ContactUsType
                        // argument differs, and it selects the error or suggestion variant.
                        var page = new Templates.ContactUs(Entities.ContactUs.ContactUsType.ErrorOrSuggestion);

                        Navigation.PushModalAsync(page).ContinueWith((e) => { this.SetUnlock(); });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        void NewMedia()
        {
            try
            {
                lock (this._lockObject)
                {
                    if (!AlreadyOpen)
                    {
                        AlreadyOpen = true;

                        Classes.Analytics.LogAction("open_contactNewSource");

                        // Same flow as ContactUs, but this type argument selects the new-source
                        // inquiry variant.
                        var page = new Templates.ContactUs(Entities.ContactUs.ContactUsType.NewSourceInqury);

                        Navigation.PushModalAsync(page).ContinueWith((e) => { this.SetUnlock(); });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        void OpenTermsAndConditions()
        {
            try
            {
                lock (this._lockObject)
                {
                    if (!AlreadyOpen)
                    {
                        AlreadyOpen = true;

                        Classes.Analytics.LogAction("open_terms");

                        var page = new TermsAndConditions();

                        Navigation.PushModalAsync(page).ContinueWith((e) => { this.SetUnlock(); });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // This expects the page to be a direct child of a TabbedPage whose first child is the
            // tab to return to.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                var tabbedPage = this.Parent as TabbedPage;
                tabbedPage.CurrentPage = tabbedPage.Children[0];
            }
            
            // Returning true marks the back press as handled on every platform, so the back button
            // never pops this page.
            return true;
        }
    }
}
