/*
 * Sends usage events to App Center Analytics and records navigations by handing a NavigationEntity
 * to Helpers.HTTPPost with the analytics API address. Each public Log method builds a string
 * dictionary of event properties and passes it to CreateAnalyticsLog, which catches and logs any
 * tracking failure. Navigation logs also build the entity, stamped with the persisted user ID from
 * GetCurrentUserID, and post it without the caller waiting. Language and category choices come
 * from the Languages and Install preference helpers.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Threading.Tasks;
using ElneVik.Classes;
using Xamarin.Forms;
using System.Collections.Generic;

namespace ElneVik.Classes
{
    /// <summary>
    /// Every member is static; the class has no fields, and the only state it keeps is the user ID
    /// stored in the application properties.
    /// </summary>
    public class Analytics
    {


        /// <summary>
        /// Builds the property set that LogInstall also uses: one lang_ key per preferred content
        /// language and one cat_ key per followed category, each valued "true", plus a lang key
        /// holding the app language.
        /// </summary>
        public static Dictionary<string, string> GetUserAnalytics()
        {
            // Any failure, including a duplicate key from Add, is logged, and the method returns
            // an empty dictionary instead of a partial one.
            try
            {
                Dictionary<string, string> dictToReturn = new Dictionary<string, string>();

                //Setting languages
                foreach (string lang in Languages.GetLanguagesInPreferences())
                {
                    dictToReturn.Add("lang_" + lang, "true");
                }

                foreach (Categories.CategoryTypes cat in Install.GetCategoriesInPreferences())
                {
                    // Category names are lowercased, so OtherNews becomes the key cat_othernews.
                    dictToReturn.Add("cat_" + cat.ToString().ToLower(), "true");
                }

                string appLanguage = Languages.GetAppLanguagesInPreferences();
                dictToReturn.Add("lang", appLanguage);

                return dictToReturn;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while setting analytics, {0}", ex.Message);
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Returns the per-install ID stored in the application properties. The first call creates
        /// and saves a new GUID, so every later call, and every NavigationEntity, reuses that
        /// value.
        /// </summary>
        public static string GetCurrentUserID()
        {
            if (Application.Current.Properties.ContainsKey(Constants.CurrentUserID))
            {
                return Application.Current.Properties[Constants.CurrentUserID].ToString();
            }

            string newUserID = Guid.NewGuid().ToString();
            Application.Current.Properties.Add(Constants.CurrentUserID, newUserID);

            // The save runs in Task.Run and is waited on, so the caller blocks until the
            // properties are written and only then gets the new ID.
            Task.Run(() =>
            {
                return Application.Current.SavePropertiesAsync();

            }).Wait();

            return newUserID;
        }


        /// <summary>
        /// Tracks a feed_navigated event with the item's ID, then posts a navigation row.
        /// CreateNavigationEntry is async void, so this method returns before the post finishes,
        /// and any post error is only logged.
        /// </summary>
        public static void LogNavigation(CardLink feed)
        {
            string eventName = "feed_navigated";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("feed_id", feed.Id.ToString());

            CreateAnalyticsLog(eventName, dictProperties);
            CreateNavigationEntry(feed, DateTime.Now);
        }

        /// <summary>
        /// Same flow for a plain link. The Task returned by CreateNavigationEntry is not awaited,
        /// so the post keeps running after this method returns.
        /// </summary>
        public static void LogNavigation(Uri uri)
        {
            string eventName = "uri_navigated";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("uri", uri.ToString());

            CreateAnalyticsLog(eventName, dictProperties);
            CreateNavigationEntry(uri, DateTime.Now);
        }

        public static void LogAction(string action)
        {
            string eventName = "action_taken";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("action_type", action.ToLower());

            CreateAnalyticsLog(eventName, dictProperties);
        }

        public static void LogSearch(string searchText)
        {
            // A query longer than 99 characters is cut to its first 98: a 150-character query is
            // sent as 98 characters, while one of exactly 99 is kept whole. The text is lowercased
            // before it is sent.
            if (searchText.Length > 99)
            {
                searchText = searchText.Substring(0, 98);
            }
            string eventName = string.Format("search");
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("search_query", searchText.ToLower());

            CreateAnalyticsLog(eventName, dictProperties);
        }

        /// <summary>
        /// Reports wizard completion with user_id followed by every entry from GetUserAnalytics.
        /// Those keys all start with lang or cat, so adding them never collides with user_id.
        /// Calling this may create and persist the user ID.
        /// </summary>
        public static void LogInstall()
        {
            string eventName = "wizard_complete";
            string deviceID = Analytics.GetCurrentUserID();
            var languages = Analytics.GetUserAnalytics();

            Dictionary<string, string> dictProperties = new Dictionary<string, string>() { { "user_id", deviceID } };

            foreach (var kvp in languages)
            {
                dictProperties.Add(kvp.Key, kvp.Value);
            }
            CreateAnalyticsLog(eventName, dictProperties);
        }

        /// <summary>
        /// Both counts are sent as decimal strings because the property dictionary holds strings
        /// only.
        /// </summary>
        public static void LogRefreshAction(int milisecondsElapsed, int totalItems)
        {
            string eventName = "refresh_feed";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("time_elapsed", milisecondsElapsed.ToString());
            dictProperties.Add("total_items", totalItems.ToString());
            CreateAnalyticsLog(eventName, dictProperties);
        }

        public static void LogPageView(string pageName)
        {
            string eventName = "view_page";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("page_name", pageName.ToLower());

            CreateAnalyticsLog(eventName, dictProperties);
        }

        /// <summary>
        /// Sends the feed's ID, title, source, category, link and current favourite flag, which
        /// ToString renders as True or False. LogFavouriteShare sends the same keys under the share
        /// event.
        /// </summary>
        public static void LogFavouriteToggle(Feed feed)
        {
            string eventName = "favourite";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("feed_id", feed.Id.ToString());
            dictProperties.Add("feed_title", feed.Title);
            dictProperties.Add("feed_source", feed.SourceName);
            dictProperties.Add("feed_category", feed.Category);
            dictProperties.Add("feed_link", feed.Link);
            dictProperties.Add("feed_favourite", feed.Favourite.ToString());


            CreateAnalyticsLog(eventName, dictProperties);
        }

        public static void LogFavouriteShare(Feed feed)
        {
            string eventName = "share";
            Dictionary<string, string> dictProperties = new Dictionary<string, string>();
            dictProperties.Add("feed_id", feed.Id.ToString());
            dictProperties.Add("feed_title", feed.Title);
            dictProperties.Add("feed_source", feed.SourceName);
            dictProperties.Add("feed_category", feed.Category);
            dictProperties.Add("feed_link", feed.Link);
            dictProperties.Add("feed_favourite", feed.Favourite.ToString());


            CreateAnalyticsLog(eventName, dictProperties);
        }

        /// <summary>
        /// Reports the user's preferences: the app language and the followed categories.
        /// </summary>
        public static void SaveAnalyticsUserProperties()
        {
            try
            {
                Dictionary<string, string> dictProperties = new Dictionary<string, string>();
                dictProperties.Add(Constants.Analytics.RenriNoLanguageProperty, Languages.GetAppLanguagesInPreferences());
                // string.Join writes the enum names in preference order, for example
                // Dressage,Auctions.
                dictProperties.Add(Constants.Analytics.Categories, string.Join(",", Install.GetCategoriesInPreferences()));

                CreateAnalyticsLog("user_properties", dictProperties);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Every event in this class reaches App Center here. A tracking exception is written to
        /// the app log and never reaches the caller.
        /// </summary>
        private static void CreateAnalyticsLog(string eventName, Dictionary<string, string> properties)
        {
            try
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(eventName, properties);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Callers cannot await this method. Exceptions from building the entity or posting it are
        /// caught here.
        /// </summary>
        private static async void CreateNavigationEntry(CardLink feed, DateTime navigationDate)
        {
            try
            {
                NavigationEntity item = new NavigationEntity(feed, navigationDate);
                await Helpers.HTTPPost(Constants.AnalyticsApiURL, item);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        private static async Task CreateNavigationEntry(Uri uri, DateTime navigationDate)
        {
            try
            {
                NavigationEntity item = new NavigationEntity(uri, navigationDate);
                await Helpers.HTTPPost(Constants.AnalyticsApiURL, item);
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Table-storage row for one navigation. PartitionKey and RowKey are fresh GUIDs for each
        /// instance, so each navigation becomes its own partition and row.
        /// </summary>
        public class NavigationEntity : TableEntity
        {
            public NavigationEntity(Uri uri, DateTime navigationDate)
            {
                this.PartitionKey = Guid.NewGuid().ToString();
                this.RowKey = Guid.NewGuid().ToString();
                this.UserID = Analytics.GetCurrentUserID();
                this.URL = uri.ToString();
                // Link entries get the fixed source Custom Link. Title, Category and
                // PublishingDate keep their defaults, and Favorite stays false.
                this.Source = "Custom Link";
                this.NavigatedDate = navigationDate;
            }

            public NavigationEntity(CardLink feed, DateTime navigationDate)
            {
                // The entity is filled only when the runtime type is exactly Feed. For any other
                // CardLink, including a subclass of Feed, every property, the keys too, keeps its
                // default.
                if (feed.GetType() == typeof(Feed))
                {
                    var feedF = (Feed)feed;
                    this.PartitionKey = Guid.NewGuid().ToString();
                    this.RowKey = Guid.NewGuid().ToString();
                    this.UserID = Analytics.GetCurrentUserID();
                    this.Title = feedF.Title;
                    this.URL = feedF.Link;
                    this.Category = feedF.Category;
                    this.Source = feedF.SourceName;
                    this.PublishingDate = feedF.PublicationDate;
                    this.Favorite = feedF.Favourite;
                    this.NavigatedDate = navigationDate;
                }
            }

            /// <summary>
            /// The storage library's entity reader needs a parameterless constructor to create
            /// instances.
            /// </summary>
            public NavigationEntity() { }

            public string URL { get; set; }
            public string Title { get; set; }
            public string Source { get; set; }
            public string Category { get; set; }
            public bool Favorite { get; set; }
            public DateTime NavigatedDate { get; set; }
            public DateTime PublishingDate { get; set; }
            public string UserID { get; set; }
        }
    }
}
