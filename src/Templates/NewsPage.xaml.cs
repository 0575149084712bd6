/*
 * Drives one tab of a news reader in one of four modes (all news, favourites, search or live
 * scores), binding a Syncfusion list view to shared static collections in DataSources and setting
 * icon, title and layout per mode and platform. Data arrives through pull-to-refresh or the first
 * appearance of the all-news page. RefreshFromInternet fetches from services and updates the
 * last-updated label, then GetAdvertisingItems splices ad posts into the news list and may pick a
 * full-screen ad popup. Tapping an item pushes a modal detail page, guarded by the static
 * AlreadyOpen flag shared by all instances; closing that page clears the flag and may prompt for a
 * rating. Search debounces typing by 500 ms and shows grouped matches, and on iOS the header logo
 * shrinks or grows as the first row leaves or re-enters view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Forms;
using ElneVik.Classes;
using Syncfusion.Buttons.XForms;
using Syncfusion.ListView.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneVik.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        /// <summary>
        /// Static, so the lock also spans pages of other modes; PopupContent_Navigating checks it
        /// too, so an ad link cannot open a detail page while another one is showing.
        /// </summary>
        private static bool AlreadyOpen = false;
        private static int TimeToShowPopup = 30;
        public NewsPageMode PageMode;
        public bool IsFirstTime;
        public bool FavouriteTapped = false;
        private bool _isRefreshing;
        /// <summary>
        /// Replaced on every keystroke in SearchBar_TextChanged; cancelling the previous source
        /// stops its pending delay, so only the last keystroke within 500 ms reaches PerformSearch.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// Index of the most recently appeared row on iOS; the logo grows only when row 0 appears
        /// after a row with a higher index, meaning the user scrolled back to the top.
        /// </summary>
        int _lastItemAppearedIdx = 0;
        private bool RatingIsShown;
        /// <summary>
        /// Set when a swipe ends and read by Favorite_Tapped, which looks the item up again in the
        /// list's data source by reference.
        /// </summary>
        private Feed associatedFeedItem;
        private SfPopupLayout popup;
        DataTemplate templateView;
        private WebView popupContent;
        Label contentLabel;
        SfButton closeButton;
        SfBusyIndicator busyindicator;
        /// <summary>
        /// Row index of the last completed swipe, reset to -1 when any swipe starts;
        /// ShareButton_Tapped reads the row at this index.
        /// </summary>
        private int itemIndex = -1;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the new value equals the old one.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        /// <summary>
        /// Reset to 0 whenever the ad popup is shown or closed through CloseButton_Clicked;
        /// CurrentTimeLabel exposes it as text.
        /// </summary>
        public int CurrentTime = 0;

        /// <summary>
        /// True from the moment ShowPopup displays the ad until the popup closes or the detail page
        /// opened from its link disappears or closes; ShowPopup and GetAdvertisingItems check it so
        /// a second popup is neither built nor shown.
        /// </summary>
        public bool PopupAlreadyOpen = false;
        public bool DetailsAlreadyOpen = false;
        /// <summary>
        /// URL of the ad most recently passed to ShowPopup; PopupContent_Navigating treats
        /// navigation to exactly this URL as the ad loading itself, not as a tap.
        /// </summary>
        string PopupUrl;
        /// <summary>
        /// Stores the mode, marks the page for its first load in OnAppearing and wires controls
        /// through SetControls; the page view is logged under the mode's enum name. Any setup
        /// exception is shown as an alert instead of propagating, so the page may be left partly
        /// configured.
        /// </summary>
        public NewsPage(NewsPageMode mode, string title, bool startRetrieving)
        {
            try
            {
                InitializeComponent();
                this.PageMode = mode;
                this.IsFirstTime = true;
                SetControls(mode);

                Analytics.LogPageView(PageMode.ToString());
            }
            catch (Exception ex)
            {
                DisplayAlert("An error has occurred", ex.Message, "Close");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only the all-news page loads on its own, and only on its first appearance;
            // IsFirstTime is cleared before the call so later appearances do not reload. The
            // returned task is not awaited, so the page finishes appearing while the fetch runs.
            if (PageMode == NewsPageMode.AllItems && this.IsFirstTime)
            {
                this.IsFirstTime = false;
                RefreshFromInternet(FeedReader.FeedReaderType.Feed);
            }
        }

        /// <summary>
        /// A stored update time of DateTime.MinValue means nothing was fetched before and is passed
        /// on as firstTime. Errors are logged and shown in an alert, and the finally block turns
        /// the spinner off in both branches, including Live, which never turns it on itself.
        /// </summary>
        public async Task RefreshFromInternet(FeedReader.FeedReaderType type)
        {
            try
            {
                DateTime lastTimeUpdated = Install.GetLastTimeUpdatedPreferenceValue();
                bool firstTime = lastTimeUpdated == DateTime.MinValue;

                switch (type)
                {
                    case FeedReader.FeedReaderType.Feed:
                        {
                            //Set RefreshView 
                            pullToRefresh.IsRefreshing = true;

                            //Set datasource
                            if(feedsListView.ItemsSource == null)
                                this.SetPageDatasource();

                            // Binding happens before the fetch so rows can appear as the shared
                            // collection fills.
                            await DataSources.NewsFeed.GetFeedsFromServices(firstTime, true);

                            //Update date
                            lastTimeUpdated = Install.GetLastTimeUpdatedPreferenceValue();
                            // The preference is read again after the fetch so the label shows
                            // whatever time the fetch stored, not the one read at the start.
                            UpdateRefreshLabel(lastTimeUpdated);

                            // Ads are spliced in only after fresh news arrives, so their positions
                            // count against the updated list.
                            GetAdvertisingItems();
                            break;
                        }
                    case FeedReader.FeedReaderType.Live:
                        {
                            //Set datasource
                            if (feedsListView.ItemsSource == null)
                                this.SetPageDatasource();

                            // The live branch updates neither the label nor the ads.
                            await DataSources.LiveFeed.GetLiveFromServices(firstTime, true);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                //Write logging
                Logging.WriteExceptionLogging(e);
                await DisplayAlert("An error has occurred", "An error has occurred while retrieving information", "Cancel");
            }
            finally
            {
                //Set RefreshView 
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Reloads without a network pull when data already exists: on first run it fetches news
        /// and live from services, otherwise it reloads the current mode from the local database,
        /// then re-inserts ads and updates the label. Exceptions are rethrown to the caller.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                pullToRefresh.IsRefreshing = true;

                DateTime lastTimeUpdated = Install.GetLastTimeUpdatedPreferenceValue();

                //Set datasource
                if (feedsListView.ItemsSource == null)
                    this.SetPageDatasource();

                // GetDatasourceData returns DateTime.Now on a first fetch and the input unchanged
                // otherwise, so the label shows either the new time or the stored one.
                lastTimeUpdated = await GetDatasourceData(lastTimeUpdated);

                GetAdvertisingItems();

                //Update date
                UpdateRefreshLabel(lastTimeUpdated);

                //Set RefreshView 
                pullToRefresh.IsRefreshing = false;
            }

            catch
            {
                throw;
            }
        }

        public void ShowNoDisplayResults(bool show, string text = "")
        {

        }

        /// <summary>
        /// Runs only on iOS in news and live modes. Each appearing row is resolved to its index in
        /// its own source collection; for example, if row 5 appeared last and row 0 appears now,
        /// the header logo is restored, while 0 after 0 does nothing.
        /// </summary>
        void Handle_ItemAppearing(object sender, ItemAppearingEventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (this.PageMode == NewsPageMode.AllItems || this.PageMode == NewsPageMode.Live)
                    {
                        int currentIdx = 0;
                        // Exact type comparison: subclasses of Feed and any other type leave
                        // currentIdx at 0 and so count as the top row.
                        if (e.ItemData.GetType() == typeof(Feed))
                            currentIdx = DataSources.NewsFeed.IndexOf((Feed)e.ItemData);
                        if (e.ItemData.GetType() == typeof(Live))
                            currentIdx = DataSources.LiveFeed.IndexOf((Live)e.ItemData);

                        if (currentIdx == 0 && _lastItemAppearedIdx > 0)
                        {
                            IncreaseLogo();
                        }
                        _lastItemAppearedIdx = currentIdx;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Shrinks the logo when row 0 scrolls out of view. Here the type check is also tied to the
        /// page mode, and any row whose type does not match keeps currentIdx at 0 and shrinks the
        /// logo as well.
        /// </summary>
        private void Handle_ItemDisappearing(object sender, ItemDisappearingEventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (this.PageMode == NewsPageMode.AllItems || this.PageMode == NewsPageMode.Live)
                    {
                        int currentIdx = 0;
                        if (e.ItemData.GetType() == typeof(Feed) && this.PageMode == NewsPageMode.AllItems)
                            currentIdx = DataSources.NewsFeed.IndexOf((Feed)e.ItemData);
                        if (e.ItemData.GetType() == typeof(Live) && this.PageMode == NewsPageMode.Live)
                            currentIdx = DataSources.LiveFeed.IndexOf((Live)e.ItemData);

                        if (currentIdx == 0)
                        {
                            ShrinkLogo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Scales the header to half size, lifts it 20 units and hides the update label over 250
        /// ms, then pulls the search or list area up 50 units into the freed space. The animations
        /// are not awaited, while the margin change applies at once.
        /// </summary>
        private void ShrinkLogo()
        {
            stackLogo.ScaleTo(0.5, 250);
            stackLogo.TranslateTo(stackLogo.X, -20, 250);
            lblUpdatedTime.FadeTo(0, 250);
            lblUpdatedTime.ScaleTo(0, 250);
            if (PageMode == NewsPageMode.Search)
            {
                stckSearch.Margin = new Thickness(0, -50, 0, 0);
            }
            if (PageMode != NewsPageMode.Search)
            {
                stckListViewFeeds.Margin = new Thickness(0, -50, 0, 0);
            }
        }

        /// <summary>
        /// Reverses ShrinkLogo: full size, original position, label faded back over 500 ms. The
        /// list margin is reset to 0 in every mode, including modes whose top margin SetControls
        /// set to 26; the search margin only in search mode.
        /// </summary>
        private void IncreaseLogo()
        {
            stackLogo.ScaleTo(1, 250);
            stackLogo.TranslateTo(stackLogo.X, 0, 250);
            lblUpdatedTime.FadeTo(1, 500, Easing.Linear);
            lblUpdatedTime.ScaleTo(1, 250);

            if (PageMode == NewsPageMode.Search)
            {
                stckSearch.Margin = new Thickness(0, 00, 0, 0);
            }

            stckListViewFeeds.Margin = new Thickness(0, 00, 0, 0);
        }

        #region Private Methods
        /// <summary>
        /// The item template selector is set for all modes. Each mode then picks its tab icon per
        /// platform, its title, how row heights are supplied and, for AllItems and Live only, a
        /// pull-to-refresh handler. The platform switch at the end runs last, so on Android it
        /// clears the mode title and hides the logo stack, while iOS shows it.
        /// </summary>
        void SetControls(NewsPageMode mode)
        {
            try
            {
                feedsListView.ItemTemplate = new CustomDataTemplateSelector();

                switch (mode)
                {
                    case NewsPageMode.AllItems:
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    this.Icon = new FileImageSource { File = "ic_home_white_48dp.png" };
                                    stackUpdated.IsVisible = false;
                                    break;
                                case Device.iOS:
                                    this.Icon = new FileImageSource { File = "homeOn.png" };
                                    // On iOS, tapping the logo scrolls the news list back to its
                                    // first item.
                                    mainLogo.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { this.MoveScrollToTop(); }) });
                                    break;
                            }
                            this.Title = "News";
                            // Row heights per item type come from ListView_QueryItemSize; Live
                            // mode uses a fixed ItemSize instead.
                            feedsListView.QueryItemSize += ListView_QueryItemSize;
                            pullToRefresh.IsEnabled = true;
                            pullToRefresh.Refreshing += OnRefresh;
                            break;
                        }
                    case NewsPageMode.Search:
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    this.Icon = new FileImageSource { File = "ic_search_white_48dp.png" };
                                    break;
                                case Device.iOS:
                                    this.Icon = new FileImageSource { File = "searchOn.png" };
                                    break;
                            }

                            this.Title = "Search";
                            stackUpdated.IsVisible = false;

                            // Search mode shows and focuses the search box right away and hides
                            // the last-updated bar.
                            searchBorder.Margin = new Thickness(5, 20, 5, 5);
                            searchBar.Focus();
                            searchBorder.IsVisible = true;
                            stckSearch.IsVisible = true;
                            feedsListView.QueryItemSize += ListView_QueryItemSize;
                            break;
                        }
                    case NewsPageMode.Favourites:
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    this.Icon = new FileImageSource { File = "ic_favorite_white_48dp.png" };
                                    break;
                                case Device.iOS:
                                    this.Icon = new FileImageSource { File = "favoriteOn.png" };
                                    break;
                            }
                            this.Title = "Favorites";
                            stackUpdated.IsVisible = false;
                            stckListViewFeeds.Margin = new Thickness(0, 26, 0, 0);

                            feedsListView.QueryItemSize += ListView_QueryItemSize;
                            break;
                        }
                    case NewsPageMode.Live:
                        {
                            switch (Device.RuntimePlatform)
                            {
                                case Device.Android:
                                    this.Icon = new FileImageSource { File = "ic_scores.png" };
                                    stackUpdated.IsVisible = false;
                                    break;
                                case Device.iOS:
                                    this.Icon = new FileImageSource { File = "scoresOn.png" };
                                    stckListViewFeeds.Margin = new Thickness(0, 26, 0, 0);
                                    stackUpdated.IsVisible = true;
                                    break;
                            }
                            this.Title = "Scores";
                            // Every live row has the same fixed height, so no QueryItemSize
                            // handler is attached in this mode.
                            feedsListView.MinimumHeightRequest = Live.FeedHeight;
                            feedsListView.ItemSize = Live.FeedHeight;

                            pullToRefresh.IsEnabled = true;
                            pullToRefresh.Refreshing += OnRefreshLive;
                            break;
                        }
                }

                // Android hides the navigation bar, so the title and logo stack are cleared there;
                // iOS keeps the logo visible.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
                        this.Title = "";
                        stackLogo.IsVisible = false;
                        break;
                    case Device.iOS:
                        stackLogo.IsVisible = true;
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Scrolls to the first news item without animation. On an empty list First throws, and the
        /// error is logged while the scroll position stays as it was.
        /// </summary>
        void MoveScrollToTop()
        {
            try
            {
                Feed topFeed = DataSources.NewsFeed.First();
                feedsListView.ScrollTo(topFeed, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Row height is chosen by runtime type name matched against nameof constants, so only
        /// those exact names match and any other type, including a differently named subclass, gets
        /// the Feed height. Handled tells the list view to use the size given here; on error the
        /// Feed height is used.
        /// </summary>
        void ListView_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            try
            {
                switch (e.ItemData.GetType().Name)
                {
                    case nameof(Live):
                        {
                            e.ItemSize = Live.FeedHeight;
                            break;
                        }
                    case nameof(AdvertisingPost):
                        {
                            e.ItemSize = Advertising.FeedHeight;
                            break;
                        }
                    case nameof(Feed):
                        {
                            e.ItemSize = Feed.FeedHeight;
                            break;
                        }
                    case nameof(GroupResult):
                        {
                            e.ItemSize = GroupingCellTemplate.GroupResultHeight;
                            break;
                        }
                    default:
                        {
                            e.ItemSize = Feed.FeedHeight;
                            break;
                        }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
                e.ItemSize = Feed.FeedHeight;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marks the dialog as shown, logs it and opens a Rating dialog whose outcome comes back
        /// through RateDialog_RateFeedbackCompleted.
        /// </summary>
        private void ShowRating()
        {
            try
            {
                this.RatingIsShown = true;
                Analytics.LogAction("rating_opened");
                var rate = new Rating();
                rate.OnRatingHandler += RateDialog_RateFeedbackCompleted;
                rate.ShowRating(this);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// A dismissal increments Install.RateValue, counting declined prompts; rating or sending
        /// feedback resets it to 0. For example, dismiss twice and the value is 2, then rate and it
        /// is 0 again. The shown flag is cleared in every case.
        /// </summary>
        private void RateDialog_RateFeedbackCompleted(object sender, RateFeedbackEventArgs e)
        {
            if (e.Result == RateFeedbackResult.Dismissed)
            {
                Analytics.LogAction("rated_none");
                Install.RateValue++;
            }
            else
            {
                switch (e.Result)
                {
                    case RateFeedbackResult.Rate:
                        Analytics.LogAction("rated_rate");
                        break;
                    case RateFeedbackResult.Feedback:
                        Analytics.LogAction("rated_feedback");
                        break;
                }
                Install.RateValue = 0;
            }
            this.RatingIsShown = false;
        }

        /// <summary>
        /// Opens a tapped row. News and live items with a link open in a modal NavigationDetail.
        /// Ads open either in the system browser or in a modal detail page for their link. Every
        /// pushed page has its Disappearing and close events wired so the tap lock is released;
        /// errors show an alert.
        /// </summary>
        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                //Open new Details page
                if (e.ItemData != null && !AlreadyOpen)
                {
                    // AlreadyOpen is static, so one tap lock is shared by every NewsPage instance;
                    // it blocks a second detail page until Detail_Disappearing or CloseModal
                    // clears it. A tap that pushes no page clears it below.
                    AlreadyOpen = true;
                    // Each branch compares the exact type, so a row enters at most one of the
                    // three branches.
                    if (e.ItemData.GetType() == typeof(Feed))
                    {
                        Feed feed = (Feed)e.ItemData;
                        if (!string.IsNullOrEmpty(feed.Link))
                        {
                            NavigationDetail detailPage = new NavigationDetail(feed, this);

                            detailPage.Disappearing += Detail_Disappearing;
                            detailPage.OnNavigationClosed += CloseModal;

                            await Navigation.PushModalAsync(detailPage);
                        }
                    }

                    if (e.ItemData.GetType() == typeof(Live))
                    {
                        Live feed = (Live)e.ItemData;
                        if (!string.IsNullOrEmpty(feed.Link))
                        {
                            // Live items open in the Feed-based detail page, so Live must stay a
                            // Feed.
                            NavigationDetail detailPage = new NavigationDetail(feed, this);

                            detailPage.Disappearing += Detail_Disappearing;
                            detailPage.OnNavigationClosed += CloseModal;

                            await Navigation.PushModalAsync(detailPage);
                        }
                    }

                    if (e.ItemData.GetType() == typeof(AdvertisingPost))
                    {
                        AdvertisingPost feed = (AdvertisingPost)e.ItemData;
                        // Browser ads leave the app and push no modal, which the ModalStack check
                        // below accounts for.
                        if (feed.OpenInBrowser)
                        {
                            if (feed.Link != null)
                            {
                                // new Uri throws on a malformed link, which ends in the error
                                // alert.
                                Device.OpenUri(new Uri(feed.Link));
                            }
                        }
                        else
                        {
                            if (feed.Link != null)
                            {
                                NavigationDetail detailPage = new NavigationDetail(new Uri(feed.Link), false, false);

                                detailPage.Disappearing += Detail_Disappearing;
                                detailPage.OnNavigationClosed += CloseModal;

                                await Navigation.PushModalAsync(detailPage);
                            }
                        }
                    }

                    // Ads opened in the browser and items with no link push no detail page.
                    if (Navigation.ModalStack.Count == 0)
                    {
                        AlreadyOpen = false;
                    }
                }
            }
            catch (Exception error)
            {
                await DisplayAlert("An error has occurred", error.Message, "Cancel");
            }
        }

        /// <summary>
        /// Handles the Detail Page Disappearing event.
        /// a. Pops modal
        /// b. Shows the rating dialog.
        /// </summary>
        private void Detail_Disappearing(object sender, EventArgs e)
        {
            AlreadyOpen = false;
            Navigation.PopModalAsync(false);
            // Runs after every detail page opened from the list disappears, right after the lock
            // is released and the modal is popped.
            ShowRating();
        }

        /// <summary>
        /// Handles the Detail Page navigation closed event.
        /// a unlocks the Feed page for new tap item operations.
        /// </summary>
        private void CloseModal()
        {
            SetUnlock();
        }

        /// <summary>
        /// Unlocks the Feed page for new tap item operations and pops the modal.
        /// </summary>
        private void SetUnlock()
        {
            AlreadyOpen = false;
            Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Debounces typing: each change cancels the previous 500 ms delay and starts a new one,
        /// and only a delay that runs to completion continues on the UI synchronization context
        /// into PerformSearch. For example, typing three letters quickly starts three delays,
        /// cancels two, and runs one search 500 ms after the last letter.
        /// </summary>
        void SearchBar_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // cancel any already-running throttle task
                Interlocked.Exchange(ref this.throttleCts, new CancellationTokenSource()).Cancel();

                Task.Delay(TimeSpan.FromMilliseconds(500), this.throttleCts.Token)
                    .ContinueWith(delegate
                    {
                        PerformSearch();

                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Empty text clears the results and chips and, on iOS, restores the logo. Otherwise it
        /// matches the text against title and source name, ignoring diacritics, lists live matches
        /// first and news second, each newest first, and groups them under LIVE EVENTS and NEWS
        /// headers.
        /// </summary>
        private void PerformSearch()
        {
            if (string.IsNullOrEmpty(searchBar.Text))
            {
                feedsListView.ItemsSource = null;
                searchChips.ItemsSource = null;

                if (Device.RuntimePlatform == Device.iOS)
                    IncreaseLogo();
            }
            else
            {
                if (searchBar.Text.Count() > 0)
                {
                    // RemoveDiacritics lower-cases both sides, so the match also ignores case.
                    string textToCompare = searchBar.Text.ToLower();

                    // The exact Feed type filter leaves ads and other subclasses stored in the
                    // news collection out of the search.
                    IEnumerable<Feed> newsResults = DataSources.NewsFeed.Where((Feed x) => x.GetType() == typeof(Feed)).Where((Feed x) =>
                       x.Title.RemoveDiacritics().Contains(textToCompare.RemoveDiacritics()) ||
                       x.SourceName.RemoveDiacritics().Contains(textToCompare.RemoveDiacritics()));

                    IEnumerable<Feed> liveResults = DataSources.LiveFeed.Where((Feed x) =>
                       x.Title.RemoveDiacritics().Contains(textToCompare.RemoveDiacritics()) ||
                       x.SourceName.RemoveDiacritics().Contains(textToCompare.RemoveDiacritics()));

                    List<Feed> listFeed = new List<Feed>();
                    if (liveResults != null)
                        listFeed.AddRange(liveResults.OrderByDescending(x => x.PublicationDate));
                    if (newsResults != null)
                        listFeed.AddRange(newsResults.OrderByDescending((Feed x) => x.PublicationDate));

                    feedsListView.ItemsSource = new List<Feed>();
                    feedsListView.ItemsSource = listFeed;

                    // Clearing first keeps repeated searches from stacking one more grouping each
                    // time.
                    feedsListView.DataSource.GroupDescriptors.Clear();

                    feedsListView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
                    {
                        PropertyName = "InnerType",
                        KeySelector = (item) =>
                        {
                            try
                            {
                                // The group key depends only on the runtime type: Live instances
                                // go under LIVE EVENTS and everything else under NEWS.
                                if (item is Live)
                                    return "LIVE EVENTS";
                                else
                                    return "NEWS";
                            }
                            catch
                            {
                                return "NEWS";
                            }
                        },
                    });
                    //Set custom grouping header template.
                    feedsListView.GroupHeaderTemplate = GroupingCellTemplate.GetTemplate();

                    //Analytics
                    Analytics.LogSearch(searchBar.Text);

                    // On iOS the logo shrinks while results are shown, giving the list more room.
                    if (Device.RuntimePlatform == Device.iOS)
                        ShrinkLogo();
                }
            }
        }

        void SearchChips_ChipClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a styled, closable chip. Non-empty text is shown upper-cased with invariant
        /// culture; an empty string shows EmptyText instead. Text must not be null, since null
        /// differs from String.Empty and reaches ToUpperInvariant.
        /// </summary>
        Syncfusion.XForms.Buttons.SfChip GetChip(string Text, string EmptyText)
        {
            var chip = new Syncfusion.XForms.Buttons.SfChip();
            chip.Text = Text != String.Empty ? Text.ToUpperInvariant() : EmptyText;
            chip.FontSize = 10;
            chip.FontFamily = Constants.FontFamily;
            chip.HorizontalTextAlignment = TextAlignment.Center;
            chip.VerticalTextAlignment = TextAlignment.Center;
            chip.Margin = new Thickness(2, 2, 2, 2);
            chip.CornerRadius = 10;
            chip.BackgroundColor = Constants.RenriNoColor;
            chip.ShowSelectionIndicator = false;
            chip.SelectionIndicatorColor = Color.White;
            chip.ShowCloseButton = true;
            chip.CloseButtonColor = Color.White;

            return chip;
        }

        void SearchChips_SelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until the local database exists, returning the input unchanged. With no
        /// stored update time it fetches both news and live from services whatever the mode;
        /// otherwise it reloads only the current mode's collection from the database, and Search
        /// mode loads nothing.
        /// </summary>
        async Task<DateTime> GetDatasourceData(DateTime lastTimeUpdated)
        {
            bool firstTime = lastTimeUpdated == DateTime.MinValue;

            if (Install.IsDatabaseCreated)
            {
                if (firstTime)
                {
                    // The new time is taken before the fetches start, so it marks when the fetch
                    // began.
                    lastTimeUpdated = DateTime.Now;

                    await DataSources.NewsFeed.GetFeedsFromServices(firstTime, true);
                    await DataSources.LiveFeed.GetLiveFromServices(firstTime, true);
                }
                else
                {
                    switch (this.PageMode)
                    {
                        case NewsPageMode.AllItems:
                            DataSources.NewsFeed.GetFeedsFromDDBB(true);
                            break;
                        case NewsPageMode.Live:
                            DataSources.LiveFeed.GetFeedsFromDDBB(true);
                            break;
                        case NewsPageMode.Favourites:
                            DataSources.FavoritesFeed.GetFavouritesFromDDBB();
                            break;
                    }
                }
            }
            return lastTimeUpdated;
        }

        /// <summary>
        /// Binds the list to the shared collection for the mode; callers call it only while
        /// ItemsSource is null. Only AllItems subscribes to the news feed events, so label updates
        /// and rebinding after a fetch happen on that page. Favourites adds a collapsible grouping,
        /// and Search binds nothing because PerformSearch supplies its own list.
        /// </summary>
        void SetPageDatasource()
        {
            switch (this.PageMode)
            {
                case NewsPageMode.AllItems:
                    feedsListView.ItemsSource = DataSources.NewsFeed;
                    // The retrieval event supplies a DateTime, so UpdateRefreshLabel is attached
                    // directly as its handler.
                    DataSources.NewsFeed.OnFeedRetrieval += UpdateRefreshLabel;
                    DataSources.NewsFeed.OnFinishFetching += NewsFeed_OnFinishFetching;
                    break;
                case NewsPageMode.Live:
                    feedsListView.ItemsSource = DataSources.LiveFeed;
                    break;
                case NewsPageMode.Favourites:
                    feedsListView.ItemsSource = DataSources.FavoritesFeed;
                    feedsListView.AllowGroupExpandCollapse = true;
                    feedsListView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
                    {
                        PropertyName = "InnerType",
                        KeySelector = (item) =>
                        {
                            if (item is Live)
                                return "LIVE EVENTS";
                            else
                                return "NEWS";
                        },
                    });
                    //Set custom grouping header template.
                    feedsListView.GroupHeaderTemplate = GroupingCellTemplate.GetTemplate();
                    break;
                case NewsPageMode.Search:
                    break;
            }
        }

        /// <summary>
        /// Rebinds the list to the mode's collection when the news feed finishes fetching;
        /// SetPageDatasource subscribes it only on the all-news page.
        /// </summary>
        private void NewsFeed_OnFinishFetching()
        {
            switch (this.PageMode)
            {
                case NewsPageMode.AllItems:
                    feedsListView.ItemsSource = DataSources.NewsFeed;
                    break;
                case NewsPageMode.Live:
                    feedsListView.ItemsSource = DataSources.LiveFeed;
                    break;
                case NewsPageMode.Favourites:
                    feedsListView.ItemsSource = DataSources.FavoritesFeed;
                    break;
                case NewsPageMode.Search:
                    break;
            }
        }
        #endregion

        #region Event Manipulators
        /// <summary>
        /// RefreshFromInternet reports its own errors inside its task, which is not awaited here.
        /// </summary>
        async void OnRefresh(object sender, EventArgs e)
        {
            try
            {
                RefreshFromInternet(FeedReader.FeedReaderType.Feed);
            }
            catch (Exception exception)
            {
                Logging.WriteExceptionLogging(exception);
                await DisplayAlert("An error has occurred", exception.Message, "Click here to cancel");
            }
        }

        async void OnRefreshLive(object sender, EventArgs e)
        {
            try
            {
                // Same as OnRefresh, but loads the live feed.
                RefreshFromInternet(FeedReader.FeedReaderType.Live);
            }
            catch (Exception exception)
            {
                Logging.WriteExceptionLogging(exception);
                await DisplayAlert("An error has occurred", exception.Message, "Click here to cancel");
            }
        }

        public delegate void OnFeedRetrievalHandler();
        public event OnFeedRetrievalHandler OnRefreshFeeds;

        /// <summary>
        /// Only the news and live pages show this label. MinValue means nothing has been fetched
        /// yet and shows the pull prompt. Otherwise the text shows the time as dd/MM/yyyy HH:mm:ss
        /// followed by the item count of NewsFeed, also on the Live page, including any ads already
        /// spliced in.
        /// </summary>
        void UpdateRefreshLabel(DateTime lastUpdated)
        {
            if (this.PageMode == NewsPageMode.AllItems || this.PageMode == NewsPageMode.Live)
            {
                string lastUpdateMessage = string.Empty;

                if (lastUpdated == DateTime.MinValue)
                {
                    lastUpdateMessage =
                        "Pull to refresh...";
                }
                else
                {
                    lastUpdateMessage =
                        string.Format("LAST UPDATED: {0}. {1}.", lastUpdated.ToString("dd/MM/yyyy HH:mm:ss"),
                            DataSources.NewsFeed.Count());
                }
                // The bar is made visible whatever its earlier state, including on Android news
                // pages that SetControls hid.
                if (!stackUpdated.IsVisible)
                {
                    stackUpdated.IsVisible = true;
                }
                this.lblUpdatedTime.Text = lastUpdateMessage;

                stackUpdated.IsVisible = true;
            }
        }
        #endregion

        /// <summary>
        /// Runs only on the bound all-news page. Every item in NewsFeed whose Id matches an ad
        /// already in the list is removed first. Each configured ad not yet present is then
        /// inserted at its Position or appended, and the list is rebound. Finally one random modal
        /// ad whose date window contains now is passed to ShowPopup.
        /// </summary>
        private void GetAdvertisingItems()
        {
            try
            {
                if (PageMode == NewsPageMode.AllItems && feedsListView.ItemsSource != null)
                {
                    AdvertisingCollection AdvertisingItems = DataSources.AdvertisingItems;

                    // Snapshot of the ads in the list before removal; it is used again below to
                    // decide whether a removed ad may be appended.
                    List<Feed> advertisingFromList = DataSources.NewsFeed.Where((Feed x) => x.GetType() == typeof(AdvertisingPost)).ToList();

                    foreach (var ad in advertisingFromList)
                    {
                        // ToArray collects the matches before anything is removed, so no removal
                        // happens while the query is still enumerating NewsFeed; rows with the
                        // same Id as the ad go too.
                        Feed[] feeds = DataSources.NewsFeed.Where((Feed x) => x.Id == ad.Id).ToArray();

                        for (var i = 0; i < feeds.Count(); i++)
                        {
                            DataSources.NewsFeed.Remove(feeds[i]);
                        }
                    }

                    foreach (var advertisingItem in AdvertisingItems.Items.AdvertisingPost)
                    {
                        if (!DataSources.NewsFeed.Any((Feed x) => x.Id == advertisingItem.Id))
                        {
                            // An ad is inserted at its Position only when it is below Count - 1.
                            // For example, with 10 items Position 3 is inserted at index 3, while
                            // Position 9 or more is appended instead, but only if the ad was not
                            // in the list before this call.
                            if ((DataSources.NewsFeed.Count - 1) > advertisingItem.Position)
                            {
                                DataSources.NewsFeed.Insert(advertisingItem.Position, advertisingItem);
                            }
                            else
                            {
                                if (!advertisingFromList.Any((Feed x) => x.Id == advertisingItem.Id))
                                {
                                    DataSources.NewsFeed.Add(advertisingItem);
                                }
                            }
                        }
                    }

                    // Clearing and reassigning ItemsSource makes the list view rebind to the
                    // changed collection.
                    feedsListView.ItemsSource = null;
                    feedsListView.ItemsSource = DataSources.NewsFeed;

                    if (AdvertisingItems.Items.Modal != null)
                    {
                        // Both ends of the window are exclusive: a modal whose StartDate or
                        // EndDate equals now is skipped.
                        var enumerable = AdvertisingItems.Items.Modal.Where((AdvertisingModal x) => x.StartDate < DateTime.Now && x.EndDate > DateTime.Now);

                        if (enumerable.Count() > 0)
                        {
                            Random rnd = new Random();
                            // Next has an exclusive upper bound, so with 3 active modals the index
                            // is 0, 1 or 2.
                            int index = rnd.Next(0, enumerable.Count());
                            var enumerableList = enumerable.ToList();
                            AdvertisingModal adModal = enumerableList[index];

                            // A new popup replaces the field only while none is open, so the
                            // one on screen can still be dismissed.
                            if (!PopupAlreadyOpen)
                                InitPopup();
                            // Called even when a popup is already open; ShowPopup then only
                            // records the URL and shows nothing.
                            ShowPopup(adModal.Link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Always consumes the back button. On the all-news page it asks whether to exit and kills
        /// the process if the first button is chosen; task.Result holds that choice once the dialog
        /// completes. On other tabs it selects the first child of the parent, which must be a
        /// TabbedPage or the cast throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.PageMode == NewsPageMode.AllItems)
            {
                DisplayAlert("Exit Renrino?", "Do you want to exit Renrino?", "Exit", "Cancel").ContinueWith(task =>
                {
                    if (task.Result)
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
            }
            else
            {
                ((TabbedPage)this.Parent).CurrentPage = ((TabbedPage)this.Parent).Children[0];
            }
            return true;
        }

        /// <summary>
        /// Swipes on the three advertising types are cancelled, so ads get no favourite or share
        /// actions. itemIndex is reset on every swipe start, including cancelled ones.
        /// </summary>
        void ListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            if (e.ItemData.GetType() == typeof(AdvertisingPost))
            {
                e.Cancel = true;
            }

            if (e.ItemData.GetType() == typeof(AdvertisingModal))
            {
                e.Cancel = true;
            }

            if (e.ItemData.GetType() == typeof(AdvertisingModalNews))
            {
                e.Cancel = true;
            }
            itemIndex = -1;
        }

        /// <summary>
        /// Records the swiped item and its row for the favourite and share buttons; the cast
        /// requires the item to be a Feed.
        /// </summary>
        void ListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            this.associatedFeedItem = (Feed)e.ItemData;
            itemIndex = e.ItemIndex;
        }

        /// <summary>
        /// Toggles the last swiped item and syncs the shared favourites by Id. On news and live
        /// pages, favouriting adds the item unless an entry with its Id exists, in which case that
        /// entry is marked, and unfavouriting removes the entry with its Id. On the Favourites and
        /// Search pages only unfavouriting changes the collections.
        /// </summary>
        async void Favorite_Tapped(object sender, EventArgs e)
        {
            try
            {
                // If the swiped item is no longer in the data source, IndexOf gives -1, the
                // indexer throws and the error alert is shown.
                Feed feed = (Feed)this.feedsListView.DataSource.Items[this.feedsListView.DataSource.Items.IndexOf(this.associatedFeedItem)];
                feed.FavouriteToggle();
                Feed f;

                if (PageMode == NewsPageMode.AllItems || this.PageMode == NewsPageMode.Live)
                {
                    f = DataSources.FavoritesFeed.FirstOrDefault((Feed x) => x.Id == feed.Id);

                    if (feed.Favourite)
                    {
                        if (f == null)

                            DataSources.FavoritesFeed.Add(feed);
                        else
                            f.Favourite = true;
                    }
                    else
                    {
                        if (f != null)
                        {
                            DataSources.FavoritesFeed.Remove(f);
                        }
                    }
                }
                else
                {
                    // On the Favourites page, unfavouriting removes the item and also clears the flag
                    // on the matching news item, if any, so the news list stays consistent.
                    f = DataSources.NewsFeed.FirstOrDefault((Feed x) => x.Id == feed.Id);
                    if (!feed.Favourite)
                    {
                        if (f != null)
                            f.Favourite = false;
                        DataSources.FavoritesFeed.Remove(feed);
                    }
                }
                // Closes the open swipe view once the toggle is applied.
                feedsListView.ResetSwipe();
                Analytics.LogFavouriteToggle(feed);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
                await DisplayAlert("An error has occurred", ex.Message, "Click here to cancel");
            }
        }

        /// <summary>
        /// Shares the title and link of the row at itemIndex. If a swipe started but never ended,
        /// itemIndex is -1, the indexer throws and the error alert is shown.
        /// </summary>
        async void ShareButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                Feed feed = (Feed)this.feedsListView.DataSource.Items[itemIndex];
                Helpers.ShareContent(feed.Title, feed.Link);
                Analytics.LogFavouriteShare(feed);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
                await DisplayAlert("An error has occurred", ex.Message, "Click here to cancel");
            }
        }

        /// <summary>
        /// Builds a new full-screen black popup with header and close button, whose body is a
        /// WebView; Closed clears PopupAlreadyOpen. It replaces the popup and popupContent fields,
        /// so ShowPopup must run after it in order to target the new WebView, and the header and
        /// body setup need the popup created first.
        /// </summary>
        void InitPopup()
        {
            popup = new SfPopupLayout();
            popup.BackgroundColor = Color.Black;

            popup.PopupView.PopupStyle.HeaderBackgroundColor = Color.Black;

            // Padding comes from the page's iOS safe-area insets so the full-screen popup stays
            // inside the usable screen area.
            Thickness padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());

            popup.Padding = padding;
            popup.PopupView.ShowHeader = true;
            popup.PopupView.ShowFooter = false;
            popup.PopupView.IsFullScreen = true;
            popup.PopupView.PopupStyle.AcceptButtonBackgroundColor = Color.Black;
            popup.PopupView.PopupStyle.CornerRadius = 0;
            popup.PopupView.PopupStyle.BorderColor = Color.Black;
            popup.PopupView.BackgroundColor = Color.Black;
            popup.PopupView.PopupStyle.OverlayColor = Color.Black;
            popup.PopupView.PopupStyle.HeaderBackgroundColor = Color.Black;

            popup.Closed += Popup_Closed;

            AddHeaderLayout();
            AddBodyLayout();
        }

        /// <summary>
        /// The DataTemplate returns the same grid instance each time, so the popup always hosts
        /// this WebView and ShowPopup can set its Source directly. Navigated attaches the link
        /// interceptor once the first page has loaded.
        /// </summary>
        void AddBodyLayout()
        {
            popupContent = new WebView();
            popupContent.BackgroundColor = Color.Black;
            popupContent.Navigated += PopupContent_Navigated;
            popupContent.BackgroundColor = Color.Black;

            Grid layout = new Grid()
            {
                BackgroundColor = Color.Black,
                RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition(),
                    }
            };
            layout.Children.Add(popupContent, 0, 0);

            templateView = new DataTemplate(() => { return layout; });
            popup.PopupView.ContentTemplate = templateView;
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            PopupAlreadyOpen = false;
        }

        void AddHeaderLayout()
        {
            // The header is 70 units tall and keeps only the built-in close button, since the
            // footer is off.
            popup.PopupView.HeaderHeight = 70;
            popup.PopupView.ShowCloseButton = true;
        }

        /// <summary>
        /// Cancels every navigation inside the popup. An http or https URL that differs from the
        /// ad's own URL, while no detail page is open, opens in a modal detail page and dismisses
        /// the popup; anything else is only blocked.
        /// </summary>
        void PopupContent_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = true;

            if (!string.IsNullOrEmpty(e.Url) && e.Url != PopupUrl && e.Url.StartsWith("http") && !AlreadyOpen)
            {
                LaunchDetailsPage(e.Url);
                popup.Dismiss();
            }
        }

        /// <summary>
        /// Sets the shared tap lock before pushing, so list taps are blocked while the ad's page is
        /// open. Its Disappearing clears both the lock and the popup flag, and its close event
        /// clears only the popup flag.
        /// </summary>
        async void LaunchDetailsPage(string Url)
        {
            try
            {
                AlreadyOpen = true;
                NavigationDetail detailPage = new NavigationDetail(new Uri(Url), false, false);
                detailPage.Disappearing += Modal_Disappearing;
                detailPage.OnNavigationClosed += ModalAdvertising_Close;

                await Navigation.PushModalAsync(detailPage);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        private void Modal_Disappearing(object sender, EventArgs e)
        {
            AlreadyOpen = false;
            PopupAlreadyOpen = false;
        }

        private void ModalAdvertising_Close()
        {
            PopupAlreadyOpen = false;
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Dismissing also raises Closed, which clears the flag as well; the timer count
            // restarts at 0.
            popup.Dismiss();
            PopupAlreadyOpen = false;
            CurrentTime = 0;
        }

        public string CurrentTimeLabel
        {
            get
            {
                return CurrentTime.ToString();
            }
        }

        /// <summary>
        /// Stores the URL even when nothing is shown. The popup appears only if none is open, on
        /// the all-news page, with a non-empty URL and network access, and only if the shared
        /// last-shown time is older than Constants.PopupMinimumMinutes. For example, with a minimum
        /// of 30 and the last popup 20 minutes ago, nothing is shown. InitPopup must have run
        /// first, since both the popup and the WebView come from it.
        /// </summary>
        public async void ShowPopup(string Url)
        {
            this.PopupUrl = Url;
            if (!PopupAlreadyOpen)
            {
                if (this.PageMode == NewsPageMode.AllItems && Advertising.LastTimeShownPopup < DateTime.Now.AddMinutes(-Constants.PopupMinimumMinutes))
                {
                    if (!string.IsNullOrEmpty(Url) && Connectivity.NetworkAccess != NetworkAccess.None)
                    {
                        this.CurrentTime = 0;

                        popupContent.Source = Url;

                        // The flag and the shared timestamp are set as the popup shows, so a
                        // refresh during display neither rebuilds nor re-shows it.
                        PopupAlreadyOpen = true;
                        popup.Show(true);
                        Advertising.LastTimeShownPopup = DateTime.Now;
                    }
                }
            }
        }

        private void PopupContent_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // The Navigating handler is attached only after the first navigation finishes, so
            // loading the ad page itself is not cancelled; later taps inside the ad are
            // intercepted. It is removed first, so each Navigated event leaves a single handler.
            popupContent.Navigating -= PopupContent_Navigating;
            popupContent.Navigating += PopupContent_Navigating;
        }

        /// <summary>
        /// Each value is fixed explicitly, and the constructor logs the mode's name as the page
        /// view.
        /// </summary>
        public enum NewsPageMode
        {
            AllItems = 0,
            Favourites = 1,
            Search = 2,
            Live = 3,
        }
    }
}
