/*
 * Keeps an observable, infinitely scrolling collection of news or live items in step with a local
 * database and a remote JSON service. A remote fetch builds a query URL from the stored category
 * and language preferences, downloads pages of items, converts each page into Feed or Live
 * objects, stores them, and reloads the collection from the database after every page, following
 * continuation keys until none remain. Database reloads and range adds clear and refill the
 * collection while a shared flag mutes per-item change events, then raise one Reset. The reader's
 * type, set at construction, decides whether reloads read Feed or Live rows.
 */
using static ElneVik.Classes.DataSources;
using static ElneVik.Classes.DDBB;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Extended;

namespace ElneVik.Classes
{
    public class FeedReader : InfiniteScrollCollection<Feed>
    {
        public event OnFinishFetchingHandler OnFinishFetching;
        public delegate void OnFinishFetchingHandler();
        public event OnFeedRetrievalHandler OnFeedRetrieval;
        public delegate void OnFeedRetrievalHandler(DateTime lastUpdated);
        public enum FeedReaderType { Feed, Live }
        /// <summary>
        /// Defaults to Feed, the first enum member, when the parameterless constructor is used.
        /// </summary>
        private FeedReaderType FeedType;
        
        /// <summary>
        /// Shared by the bulk-refill methods; while true, OnCollectionChanged drops every event,
        /// including the Reset raised by Clear and each Add.
        /// </summary>
        private bool _suppressNotification = false;

        //handling the OnCollectionChanged event because we may want to raise a NotifyCollectionChangedEventArgs event
        //of 'NotifyCollectionChangedAction.Reset' instead of 'NotifyCollectionChangedAction.Add'
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Suppressed events are discarded rather than queued, so a bulk method must clear the
            // flag and raise its own Reset for listeners to see the new contents.
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public FeedReader() : base() { }
        public FeedReader(FeedReaderType type) { FeedType = type; }


        /// <summary>
        /// Replaces the contents with stored rows of the reader's type. With shouldUpdate false no
        /// change event is raised at all, so bound views keep showing the old contents until some
        /// later Reset.
        /// </summary>
        public async Task GetFeedsFromDDBB(bool shouldUpdate = true)
        {
            try
            {
                _suppressNotification = true;
                if (FeedType == FeedReaderType.Feed)
                {
                    var result = await RenriNoDDBB.GetItems<Feed>();
                    // Keeps items dated no later than tomorrow: at 10:00 on the 5th the bound is
                    // the 6th at 10:00, so an item from 23:00 on the 6th (date part 6th 00:00) is
                    // kept and one from the 7th is dropped.
                    var filter = result.Where(x => x.PublicationDate.Date <= DateTime.Now.AddDays(1)).ToList();

                    AddItemsToThis(filter);
                }
                else {
                    var lives = await RenriNoDDBB.GetItems<Live>();
                    // Keeps events that start by tomorrow and ended within the last 15 days: on
                    // the 20th the lower bound is the 5th, so an event ending on the 6th stays and
                    // one ending on the 5th is dropped.
                    var resultLives = lives.Where(x => x.PublicationDate.Date <= DateTime.Today.AddDays(1) && x.EndDate.Date > DateTime.Today.Date.AddDays(-15)).ToList();
                    AddItemsToThis(resultLives);
                }

                // Cleared before raising Reset, otherwise OnCollectionChanged would swallow it
                // too.
                _suppressNotification = false;
                if (shouldUpdate)
                {
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                    if (OnFinishFetching != null) 
                        OnFinishFetching();
                }
            }
            catch (Exception)
            {
                // Restores the flag before rethrowing so a failed load does not leave all later
                // notifications muted.
                _suppressNotification = false;
                throw;
            }
        }

        /// <summary>
        /// New items come first, each group newest first: a non-new item from today sorts after a
        /// new item from last week.
        /// </summary>
        void AddItemsToThis(List<Feed> items)
        {
            Clear();
            foreach (var f in items.OrderByDescending(x => x.IsNew).ThenByDescending(x => x.PublicationDate))
            {
                Add(f);
            }
        }

        void AddItemsToThis(List<Live> items)
        {
            Clear();
            // Sorting by StatusComparer and then reversing yields that comparer's descending
            // order; both calls reorder the caller's list in place.
            items.Sort(new StatusComparer());
            items.Reverse();
            foreach (var f in items.ToList())
            {
                Add(f);
            }
        }

        /// <summary>
        /// Works on the stored feeds, not on this collection: startItem 20 and pageSize 10 take
        /// items 21 to 30 in the store's own order, and only that page is then sorted newest first.
        /// It blocks on the database task via Result.
        /// </summary>
        public IOrderedEnumerable<Feed> GetFeedsFromDDBBPaged(int startItem, int pageSize)
        {
            _suppressNotification = true;
            var items = RenriNoDDBB.GetItems<Feed>().Result.Skip(startItem).Take(pageSize).OrderByDescending(x => x.PublicationDate);
            _suppressNotification = false;
            return items;
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
        /// </summary>
        /// <param name="list"></param>
        /// <param name="notifyChange">if set to true then a NotifyCollectionChangedAction.Reset change notification will be raised</param>
        public void AddRange(IEnumerable<Feed> list, bool notifyChange = true)
        {
            // An empty list is allowed and still clears, re-adds and raises Reset.
            if (list == null)
                throw new ArgumentNullException("list");

            _suppressNotification = true;

            // Works on a snapshot so existing order is kept and new items are appended. Duplicates
            // are judged by the Title and SourceName pair, both against existing items and against
            // items already taken from the same list.
            List<Feed> newList = this.ToList();
            foreach (var item in list)
            {
                if(!newList.Any(x => x.Title == item.Title && x.SourceName == item.SourceName))
                    newList.Add(item);
            }

            // The collection is cleared and rebuilt in full while muted, so listeners receive one
            // Reset instead of one Add per item.
            Clear();

            foreach (var item in newList)
            {
                this.Add(item);
            }

            _suppressNotification = false;
            if (notifyChange)
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Case-insensitive substring search over title or description of both Feed and Live rows,
        /// merged and sorted newest first. An empty text matches every row, and a null text throws.
        /// The flag is not set here, so each Add raises its own change event.
        /// </summary>
        public void GetFeedsFromDDBBWithText(string text)
        {
            var feedsResults = RenriNoDDBB.GetItems<Feed>().Result.Where(x => x.Title.ToLower().Contains(text.ToLower()) || x.Description.ToLower().Contains(text.ToLower()));
            var liveResults = RenriNoDDBB.GetItems<Live>().Result.Where(x => x.Title.ToLower().Contains(text.ToLower()) || x.Description.ToLower().Contains(text.ToLower()));
            Clear();
            List<Feed> items = new List<Feed>();
            items.AddRange(feedsResults);
            items.AddRange(liveResults);
            foreach (var f in items.OrderByDescending(x => x.PublicationDate))
            {
                Add(f);
            }
        }

        /// <summary>
        /// Live favourites are added before Feed favourites, each group newest first, and
        /// OnFinishFetching is raised regardless of any shouldUpdate setting.
        /// </summary>
        public void GetFavouritesFromDDBB()
        {
            var feedsResults = RenriNoDDBB.GetItems<Feed>().Result.Where(x => x.Favourite);
            var liveResults = RenriNoDDBB.GetItems<Live>().Result.Where(x => x.Favourite);
            Clear();
            List<Feed> items = new List<Feed>();
            items.AddRange(feedsResults);
            items.AddRange(liveResults);
            foreach (var f in liveResults.OrderByDescending(x => x.PublicationDate))
            {
                Add(f);
            }
            foreach (var f in feedsResults.OrderByDescending(x => x.PublicationDate))
            {
                Add(f);
            }
            if (OnFinishFetching != null)
                OnFinishFetching();
        }

        /// <summary>
        /// Returns the row count InsertUpdateAll reports for the downloaded pages. Failures while
        /// reading preferences, creating tables or building the URL propagate to the caller;
        /// download and parsing errors are logged inside LoadRSSFromURL instead.
        /// </summary>
        public async Task<int> GetFeedsFromServices(bool isFirstTime, bool shouldUpdate = true)
        {
            try
            {
                var selectedCategories = Install.GetCategoriesInPreferences();
                var selectedLanguages = Languages.GetLanguagesInPreferences();

                RenriNoDDBB.CreateTables();
                var uri = GetFeedsURL(selectedCategories, selectedLanguages, FeedReaderType.Feed);
                return await LoadRSSFromURL(uri, isFirstTime, FeedType, shouldUpdate);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same steps as the news fetch but with the Live endpoint, and the stored-row count is
        /// discarded.
        /// </summary>
        public async Task GetLiveFromServices(bool isFirstTime, bool shouldUpdate = true)
        {
            try
            {
                var selectedCategories = Install.GetCategoriesInPreferences();
                var selectedLanguages = Languages.GetLanguagesInPreferences();

                RenriNoDDBB.CreateTables();
                var uri = GetFeedsURL(selectedCategories, selectedLanguages, FeedReaderType.Live);
                await LoadRSSFromURL(uri, isFirstTime, FeedType, shouldUpdate);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Lists are joined with commas, and enum categories are written by name, so categories A
        /// and B become "categories=A,B".
        /// </summary>
        private static string GetFeedsURL(
            List<Categories.CategoryTypes> selectedCategories,
            List<string> selectedLanguages,
            FeedReaderType type)
        {
            if (type == FeedReaderType.Live)
            {
                return string.Format("{0}{1}{2}?categories={3}&languages={4}", "https://feeds-service.example", Constants.APIUrl, Constants.LiveApiEndPoint, string.Join(",", selectedCategories), string.Join(",", selectedLanguages));
            }
            else
            {
                // News requests carry lastDate set to ten days before now, in UTC with a "Z"
                // suffix. Live requests carry no date bound.
                return string.Format("{0}{1}{2}?categories={3}&languages={4}&lastDate={5}", "https://feeds-service.example", Constants.APIUrl, Constants.FeedsApiEndPoint, string.Join(",", selectedCategories), string.Join(",", selectedLanguages), DateTime.UtcNow.AddDays(-Constants.MaxDaysToRetrieve).ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }
        }

        /// <summary>
        /// Downloads the first page and then each continuation page, storing and reloading after
        /// every page. Errors are logged, never thrown; the result counts stored rows from Feed
        /// pages only.
        /// </summary>
        private async Task<int> LoadRSSFromURL(string url, bool isFirstTime, FeedReaderType feedType, bool shouldUpdate = true)
        {
            var totalItems = 0;
            try
            {
                // Taken before the request; for news it is saved as the last update time even if
                // the download then fails, so FetchNews no longer treats the next run as the
                // first.
                DateTime lastUpdated = DateTime.Now;

                if (feedType == FeedReaderType.Feed)
                {
                    Install.SetLastTimeUpdatedPreferenceValue(lastUpdated);
                }

                var ret = await Helpers.HTTPGet<JObject>(url);
                if (ret != null)
                {
                    var resultSet = ret;
                    if (resultSet != null)
                    {
                        string nextPartitionKey = string.Empty;
                        string nextRowKey = string.Empty;

                        // A missing key leaves an empty string, and only a non-empty nextRowKey
                        // makes the loop below request another page.
                        if (resultSet["nextPartitionKey"] != null)
                        {
                            nextPartitionKey = resultSet["nextPartitionKey"].Value<string>();
                        }

                        if (resultSet["nextRowKey"] != null)
                        {
                            nextRowKey = resultSet["nextRowKey"].Value<string>();
                        }

                        if (resultSet["items"] != null)
                        {
                            var resultFeeds = resultSet["items"].Value<JArray>();

                            if (feedType == FeedReaderType.Feed)
                            {
                                var feeds = GetFeedsFromPage(resultFeeds, isFirstTime);
                                totalItems += await RenriNoDDBB.InsertUpdateAll(feeds);
                                // With shouldUpdate true each page reload raises Reset and
                                // OnFinishFetching, so two pages produce three OnFinishFetching
                                // calls counting the one at the end.
                                await GetFeedsFromDDBB(shouldUpdate);
                            }
                            else { //Live
                                var lives = GetLiveFromPage(resultFeeds, isFirstTime);
                                await RenriNoDDBB.InsertUpdateAll(lives);
                                // The reload reads whatever the reader's own FeedType selects, not
                                // the feedType argument.
                                await GetFeedsFromDDBB(shouldUpdate);
                            }

                            if(shouldUpdate)
                                OnFeedRetrieval?.Invoke(lastUpdated);

                            while (!String.IsNullOrEmpty(nextRowKey))
                            {
                                try
                                {
                                    // Keys are appended to the original query, so each request
                                    // carries the base filters plus only the latest continuation
                                    // keys.
                                    var getNewDataFromWeb = url + "&nextPartitionKey=" + nextPartitionKey + "&nextRowKey=" + nextRowKey;
                                    var requestedRowKey = nextRowKey;
                                    // Cleared before the request so that a failed request, a null
                                    // response or a response without items leaves them empty and
                                    // ends the loop.
                                    nextPartitionKey = string.Empty;
                                    nextRowKey = string.Empty;

                                    try
                                    {
                                        ret = await Helpers.HTTPGet<JObject>(getNewDataFromWeb);
                                        if (ret["items"] != null)
                                        {
                                            resultFeeds = ret["items"].Value<JArray>();

                                            if (ret["nextPartitionKey"] != null)
                                                nextPartitionKey = ret["nextPartitionKey"].Value<string>();
                                            if (ret["nextRowKey"] != null)
                                            {
                                                // A server returning the same row key would repeat
                                                // forever; the thrown exception is caught below, and
                                                // the empty keys end the loop.
                                                if (ret["nextRowKey"].Value<string>() == requestedRowKey)
                                                    throw new Exception("Continuation token not being updated. Throwing to avoid loop.");
                                                nextRowKey = ret["nextRowKey"].Value<string>();
                                            }


                                            if (feedType == FeedReaderType.Feed)
                                            {
                                                List<Feed> feeds = GetFeedsFromPage(resultFeeds, isFirstTime);
                                                totalItems += await RenriNoDDBB.InsertUpdateAll(feeds);
                                                await GetFeedsFromDDBB(shouldUpdate);
                                            }
                                            else { //Live
                                                List<Live> lives = GetLiveFromPage(resultFeeds, isFirstTime);
                                                await RenriNoDDBB.InsertUpdateAll(lives);
                                                await GetFeedsFromDDBB(shouldUpdate);
                                            }

                                            if(shouldUpdate)
                                                OnFeedRetrieval?.Invoke(lastUpdated);
                                        }
                                    }
                                    catch (Exception pageEx)
                                    {
                                        System.Diagnostics.Debug.WriteLine("EXCEPTION");
                                        Logging.WriteExceptionLogging(pageEx);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteExceptionLogging("An error occurred while retrieving feeds", ex);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("EXCEPTION");
                Logging.WriteExceptionLogging(ex);
            }
            // Raised on success and on failure alike, after any per-page notifications.
            OnFinishFetching?.Invoke();
            return totalItems;
        }

        /// <summary>
        /// Each element is parsed on its own; any exception while reading one, including the
        /// explicit missing-link check, is logged and only that element is skipped.
        /// </summary>
        private static List<Feed> GetFeedsFromPage(JArray resultFeeds, bool isFirstTime)
        {
            var res = new List<Feed>();
            foreach (var item in resultFeeds)
            {
                try
                {
                    Feed newFeed = new Feed();
                    newFeed.Id = item["RowKey"].Value<string>();
                    // Converted to local time before comparing with the local clock, so an item
                    // stamped even a minute ahead is silently left out of the page.
                    newFeed.PublicationDate = item["date"].Value<DateTime>().ToLocalTime();
                    if (newFeed.PublicationDate <= DateTime.Now)
                    {
                        newFeed.Type = item["type"].Value<string>();
                        newFeed.Category = WebUtility.HtmlDecode(item["category"].Value<string>());
                        newFeed.Language = item["language"].Value<string>();
                        // Uppercased after decoding, which is the form AddRange compares when
                        // looking for duplicates.
                        newFeed.SourceName = WebUtility.HtmlDecode(item["source"].Value<string>()).ToUpper();
                        newFeed.IsFirstTime = isFirstTime;
                        // Fresh downloads are marked new so the Feed ordering puts them first.
                        newFeed.IsNew = true;

                        if (item["external_image"] != null)
                            newFeed.ImageURL = Helpers.GetImageURL(item["external_image"].Value<string>());

                        if (item["external_url_link"] != null)
                        {
                            newFeed.Link = item["external_url_link"].Value<string>();
                        }
                        else
                        {
                            throw new Exception("External url cannot be null");
                        }

                        newFeed.Title = WebUtility.HtmlDecode(StripHTML(item["title"].Value<string>()));
                        // Description repeats the title, so text search on description matches the
                        // same words as on title for these rows.
                        newFeed.Description = newFeed.Title;
                        res.Add(newFeed);
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteExceptionLogging(e);
                }

            }

            return res;
        }

        /// <summary>
        /// Unlike news items, events dated in the future are kept, a missing location becomes an
        /// empty string, and a missing end date falls back to the publication date.
        /// </summary>
        private static List<Live> GetLiveFromPage(JArray resultFeeds, bool isFirstTime)
        {
            var res = new List<Live>();
            foreach (var item in resultFeeds)
            {
                try
                {
                    Live newFeed = new Live();
                    newFeed.Id = item["RowKey"].Value<string>();
                    newFeed.PublicationDate = item["date"].Value<DateTime>();
                    newFeed.PublicationDate = newFeed.PublicationDate.ToLocalTime();
                    newFeed.Type = item["type"].Value<string>();
                    newFeed.Category = WebUtility.HtmlDecode(item["category"].Value<string>());
                    newFeed.Language = item["language"].Value<string>();
                    newFeed.SourceName = WebUtility.HtmlDecode(item["source"].Value<string>()).ToUpper();
                    
                    newFeed.IsNew = true;
                    newFeed.IsFirstTime = isFirstTime;
                    newFeed.Location = item["location"] == null ? "" : item["location"].Value<string>();
                    newFeed.EndDate = (item["endDate"] != null) ? item["endDate"].Value<DateTime>() : newFeed.PublicationDate;
                    // When the end date fell back to the publication date it is already local, and
                    // ToLocalTime leaves a Local-kind value unchanged, so it is not shifted twice.
                    newFeed.EndDate = newFeed.EndDate.ToLocalTime();
                    
                    newFeed.ImageURL = (item["external_image"] != null) ? Helpers.GetImageURL(item["external_image"].Value<string>()) : null;
                    
                    if (item["external_url_link"] != null)
                    {
                        newFeed.Link = item["external_url_link"].Value<string>();
                    }
                    else
                    {
                        throw new Exception("External url cannot be null");
                    }

                    newFeed.Title = WebUtility.HtmlDecode(StripHTML(item["title"].Value<string>()));
                    newFeed.Description = newFeed.Title;
                    res.Add(newFeed);
                }
                catch (Exception e)
                {
                    Logging.WriteExceptionLogging(e);
                }

            }

            return res;
        }

        /// <summary>
        /// Removes each tag with a non-greedy match: "&lt;b&gt;Hi&lt;/b&gt; there" becomes "Hi
        /// there". Because "." does not match a newline, a tag split across lines is left in place,
        /// and a null input throws.
        /// </summary>
        static public string StripHTML(string input)
        {
            return System.Text.RegularExpressions.Regex.Replace(input, "<.*?>", String.Empty);
        }

        /// <summary>
        /// A last-update preference equal to DateTime.MinValue marks the first run. News is fetched
        /// with shouldUpdate false, so no Reset or OnFeedRetrieval is raised, but OnFinishFetching
        /// still fires once at the end of the download.
        /// </summary>
        static public async Task<int> FetchNews()
        {
            bool isFirstTime = Install.GetLastTimeUpdatedPreferenceValue() == DateTime.MinValue;
            return await NewsFeed.GetFeedsFromServices(isFirstTime, false);
        }

    }
}
