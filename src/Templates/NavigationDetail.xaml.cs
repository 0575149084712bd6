/*
 * Shows a web page in a modal page with a host label, back, forward and refresh buttons, share and
 * favourite buttons, and a rotating image ad. The feed constructor marks the item read, then sets
 * up layout and icons, checks network access and loads the item's link; the Uri constructor does
 * the same without any item. Each page load shows the progress bar and updates the host label, and
 * each finished load hides it, enables history buttons and calls ShowAdvertising. Closing pops the
 * modal, may reset the main page and raises OnNavigationClosed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using System.Linq;
using ElneVik.Classes;
using System.Threading.Tasks;

namespace ElneVik.Templates {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationDetail : ContentPage {
        #region Members
        /// <summary>
        /// The item being shown; it stays null when the page is built from a Uri, which hides the
        /// favourite button and makes sharing use the web view's URL.
        /// </summary>
        private Classes.CardLink AssociatedFeed;
        private NewsPage SourcePage;
        /// <summary>
        /// Gates whether ShowAdvertising may pick and show an ad; it is true for feed pages and set
        /// by the caller for Uri pages.
        /// </summary>
        private bool ShowAdvertisingBlock;
        /// <summary>
        /// Set to true once the user taps the ad image and the web view switches to the ad's link.
        /// </summary>
        bool ComesFromAdvertisingNavigation;
        /// <summary>
        /// When true, closing also replaces the application's main page with a MainPage in AllItems
        /// mode.
        /// </summary>
        public bool FromNotification = false;
        /// <summary>
        /// The ad now on screen; the tap handler reads it at tap time, and its host is compared
        /// with the loaded page's host.
        /// </summary>
        Classes.AdvertisingModalNews AssociatedAdvertising;
        public delegate void OnNavigationClosedEvent();
        public event OnNavigationClosedEvent OnNavigationClosed;
        #endregion

        #region Constructors
        public NavigationDetail() {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent must run before the setup calls because they touch controls declared
        /// in the XAML. Any exception is logged, not rethrown, so the page can come back only
        /// partly set up.
        /// </summary>
        public NavigationDetail(Classes.Feed feed, NewsPage sourcePage) {
            try {
                if(!feed.Read) {
                    feed.ReadToggle();
                }
                AssociatedFeed = feed;
                SourcePage = sourcePage;
                ShowAdvertisingBlock = true;
                InitializeComponent();
                InitComponents();
                RefreshIcons();
                CheckConnectivityAndNavigate();
                Navigate(AssociatedFeed);

            } catch (Exception exc) {
                Classes.Logging.WriteExceptionLogging(exc);
            }
        }

        /// <summary>
        /// AssociatedFeed stays null here, so the favourite button stays hidden and sharing falls
        /// back to the web view URL.
        /// </summary>
        public NavigationDetail(Uri uri, bool showAdvertising = true, bool hideControls = false) {
            ShowAdvertisingBlock = showAdvertising;
            InitializeComponent();
            InitComponents();
            CheckConnectivityAndNavigate();
            Navigate(uri);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pushes this page onto its own Navigation stack as a modal.
        /// </summary>
        public async Task ShowNavigation() {
            await Navigation.PushModalAsync(this);
        }

        /// <summary>
        /// Only toggles visibility between the web view with its host label and share button, and
        /// the no-internet message. Favourite appears only when an item is attached.
        /// </summary>
        void CheckConnectivityAndNavigate() {
            if(Connectivity.NetworkAccess != NetworkAccess.None) {
                CustomWebView.IsVisible = true;
                noInternetMessage.IsVisible = false;
                lblHost.IsVisible = true;
                btnShare.IsVisible = true;
                if(AssociatedFeed != null) {
                    btnFavorite.IsVisible = true;
                }
            } else {
                CustomWebView.IsVisible = false;
                noInternetMessage.IsVisible = true;
                lblHost.IsVisible = false;
                btnShare.IsVisible = false;
                btnFavorite.IsVisible = false;
            }
        }

        public void Navigate(Classes.CardLink feed) {
            try {
                Uri uri = new Uri(feed.Link);
                lblHost.Text = uri.Host;
                CustomWebView.Source = uri.ToString();
                Analytics.LogNavigation(feed);
            } catch (Exception) {
                throw;
            }
        }

        public void Navigate(Uri uri) {
            try {
                lblHost.Text = uri.Host;
                // A bare Uri has no item to favourite.
                btnFavorite.IsVisible = false;
                CustomWebView.Source = uri.ToString();
                Analytics.LogNavigation(uri);
            } catch (Exception) {
                throw;
            }
        }

        public void ShowNoAccess() {

        }

        void CustomWebView_Navigated(object sender, WebNavigatedEventArgs e) {
            try {
                // Marks a Feed read again after each load, covering items whose read flag was
                // cleared meanwhile.
                if(AssociatedFeed.GetType() == typeof(Classes.Feed) && !((Classes.Feed)AssociatedFeed).Read) {
                    ((Classes.Feed)AssociatedFeed).ReadToggle();
                }
                ShowAdvertising();
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// If an ad is already shown and the loaded page shares its host, returns and keeps that
        /// ad, so browsing the ad's own site doesn't roll a new one. Otherwise picks uniformly
        /// among ads whose StartDate is before now and EndDate after now. With three eligible ads,
        /// Next(0, 3) yields index 0, 1 or 2.
        /// </summary>
        private void ShowAdvertising() {
            if(AssociatedAdvertising != null && !string.IsNullOrEmpty(AssociatedAdvertising.Link)) {
                Uri current = new Uri(((UrlWebViewSource)CustomWebView.Source).Url);
                Uri ad = new Uri(AssociatedAdvertising.Link);
                if(ad.Host.ToLower() == current.Host.ToLower()) { return; };
            }
            if(ShowAdvertisingBlock) {
                var eligibleAds = DataSources.AdvertisingItems.Items.ModalNews.Where(x => x.StartDate < DateTime.Now && x.EndDate > DateTime.Now);
                if (eligibleAds.Count() > 0) {
                    var index = new Random().Next(0, eligibleAds.Count());
                    var adItem = eligibleAds.ToList()[index];
                    TapGestureRecognizer advertisingGestureRecognizer = new TapGestureRecognizer();
                    // Reads AssociatedAdvertising when tapped rather than the captured adItem; it
                    // is assigned to adItem just below.
                    advertisingGestureRecognizer.Tapped += (s, e) => {
                        if (AssociatedAdvertising != null && !string.IsNullOrEmpty(AssociatedAdvertising.Link))
                        {
                            CustomWebView.Source = AssociatedAdvertising.Link;
                            advertisingImage.IsVisible = false;
                            btnFavorite.IsVisible = false;
                            lblHost.Text = new Uri(AssociatedAdvertising.Link).Host;
                            ComesFromAdvertisingNavigation = true;
                        };
                    };
                    advertisingImage.Source = adItem.ImageURL;
                    advertisingImage.IsVisible = true;
                    // Clearing first keeps repeated page loads from stacking tap handlers on the
                    // image.
                    advertisingImage.GestureRecognizers.Clear();
                    advertisingImage.GestureRecognizers.Add(advertisingGestureRecognizer);
                    AssociatedAdvertising = adItem;
                }
            }
        }

        private void ImgAdvertising_Clicked() {

        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// PopModalAsync isn't awaited, so the main-page swap and the event run while the pop is
        /// still under way.
        /// </summary>
        void ButtonExit_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
            if (FromNotification) {
                Application.Current.MainPage = new MainPage(NewsPage.NewsPageMode.AllItems);
            }
            OnNavigationClosed?.Invoke();
        }

        void ButtonGoForward_Clicked(object sender, EventArgs e)
        {
            CustomWebView.GoForward();
        }

        void ButtonGoBack_Clicked(object sender, EventArgs e)
        {
            CustomWebView.GoBack();
        }

        /// <summary>
        /// Toggles the favourite flag on a Feed or a Live item, then redraws the icon; errors are
        /// logged.
        /// </summary>
        void Button_FavClicked(object sender, EventArgs e)
        {
            try {
                if (AssociatedFeed.GetType() == typeof(Classes.Feed))
                {
                    ((Classes.Feed)AssociatedFeed).FavouriteToggle();
                    RefreshIcons();
                }
                if (AssociatedFeed.GetType() == typeof(Classes.Live))
                {
                    ((Classes.Live)AssociatedFeed).FavouriteToggle();
                    RefreshIcons();
                }
            } catch (Exception exc) {
                Classes.Logging.WriteExceptionLogging(exc);
            }
        }

        private void InitComponents()
        {
            // Only Android and iOS override the spacing; other platforms keep the XAML value.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // The header, progress bar and web view stack with no gaps.
                    stckBase.Spacing = 0;
                    break;
                case Device.iOS:
                    stckBase.Spacing = 0;
                    break;
                case Device.WPF:
                    break;
                default:
                    break;
            }
        }

        void RefreshIcons()
        {
            // Picks the filled or outline heart from Favourite; any other item type hides the
            // button.
            if (AssociatedFeed.GetType() == typeof(Classes.Feed) || AssociatedFeed.GetType() == typeof(Classes.Live))
            {
                if (((Classes.Feed)AssociatedFeed).Favourite)
                {
                    btnFavorite.Image = "ic_favorite_Selected_white_48dp.png";
                }
                else
                {
                    btnFavorite.Image = "ic_favorite_noSelected_white_48dp.png";
                }
            }
            else
            {
                btnFavorite.IsVisible = false;
            }
        }

        /// <summary>
        /// Shares a Feed's title and link. With no item, shares a fixed message plus the web view
        /// URL, or null when the source isn't a URL source. An attached non-Feed item shares
        /// nothing.
        /// </summary>
        void Button_ShareClicked(object sender, EventArgs e)
        {
            try {
                if (AssociatedFeed != null)
                {
                    if (AssociatedFeed.GetType() == typeof(Classes.Feed))
                    {
                        Classes.Feed feed = (Classes.Feed)AssociatedFeed;
                        Helpers.ShareContent(feed.Title, feed.Link);
                    }
                }
                else {
                    Helpers.ShareContent("Check this out from Renrino!", (CustomWebView.Source as UrlWebViewSource)?.Url);
                }
            } catch (Exception exc) {
                Classes.Logging.WriteExceptionLogging(exc);
            }
        }

        /// <summary>
        /// Re-runs only the visibility check and does not reload the page.
        /// </summary>
        void RefreshButton_Clicked(object sender, EventArgs e) {
            CheckConnectivityAndNavigate();
        }
        #endregion

        #region UIMethods
        /// <summary>
        /// Buttons are only enabled here, never disabled, so once history allows going back or
        /// forward they stay enabled.
        /// </summary>
        void Handle_Navigated(object sender, WebNavigatedEventArgs e) {
            try {
                progress.IsVisible = false;
                grdButtons.IsVisible = true;
                if (CustomWebView.CanGoBack) {
                    btnGoBack.IsEnabled = true;
                }
                if (CustomWebView.CanGoForward) {
                    btnGoForward.IsEnabled = true;
                }
                ShowAdvertising();
            } catch (Exception) {
                throw;
            }
        }

        void ButtonRefresh_Clicked(object sender, EventArgs e) {
            // Reload is skipped until a source has been assigned.
            if (CustomWebView.Source != null) {
                CustomWebView.Reload();
            }
        }

        /// <summary>
        /// Reads the host from the web view's assigned Source, not from the URL in the event args.
        /// </summary>
        void Handle_Navigating(object sender, WebNavigatingEventArgs e) {
            progress.IsVisible = true;
            Uri current = new Uri(((UrlWebViewSource)CustomWebView.Source).Url);
            lblHost.Text = current.Host;
        }

        /// <summary>
        /// Animates the bar to 90% over 900 ms; it stays visible until a load finishes and
        /// Handle_Navigated hides it.
        /// </summary>
        protected override async void OnAppearing() {
            base.OnAppearing();
            await progress.ProgressTo(0.9, 900, Easing.SpringIn);
        }
        #endregion
    }
}
