/*
 * Holds the app's fixed values in one static class: service URLs built from base and endpoint
 * parts, keys for stored settings, resource file names, per-platform font names, the brand color,
 * the default language list and an English translation table. Most members are const and fixed at
 * compile time. The static fields are set once, when the class is first used. Several of them,
 * such as RatingNumberOfTimes, RatingLapseOfDays, DefaultLanguages and the two built URLs, are
 * public and not read-only, so any code may reassign them. TranslateExtension reads
 * Translate.Translations on every lookup, and LanguageSelectionPage uses RenriNoColor and
 * LogoClaimWhite.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public static class Constants
    {
        public const string BaseURL = "http://www.renrino.example";
        public const string CHANNEL_ID = "renrino_channel";

        public static string AnalyticsApiURL = string.Format("{0}{1}{2}", ServicesURL, APIUrl, AnalyticsApiEndPoint);
        public static string ContactUsApiURL = string.Format("{0}{1}{2}", ServicesURL, APIUrl, ContactUsApiEndPoint);

        /// <summary>
        /// iOS finds a bundled font by its family name, while other platforms use the file#family
        /// form that points at the font file. The same pairs of strings are repeated inline in
        /// LanguageSelectionPage, so a font change has to be made in both places.
        /// </summary>
        public static string FontFamily = Device.RuntimePlatform == "iOS" ?
                       "Montserrat-Light" :
                       "Montserrat-Light.ttf#Montserrat-Light";

        public static string FontFamilyBold = Device.RuntimePlatform == "iOS" ?
                       "Montserrat-Bold" :
                       "Montserrat-Bold.ttf#Montserrat-Bold";


        #region Api Endpoints


        public const string ServicesURL = "https://renrinoservices.example";
        public const string APIUrl = "/api/v1";
        public const string ApiVersion = "v1";
        public const string FeedsApiEndPoint = "/feeds";
        public const string LiveApiEndPoint = "/live";
        public const string AvertisingApiEndPoint = "/advertising";
        const string AnalyticsApiEndPoint = "/analytics";
        const string ContactUsApiEndPoint = "/contactus";




        #endregion

        // Websites
        public const string TermsAndConditionsURL = "http://www.renrino.example/terms-conditions.html";
        public const string SupportEmail = "it@renrino.example";

        #region App Details

        public const string AppName = "RenriNo";
        public const string AppStoreId = "YOUR_APP_STORE_ID"; // App Store Id for Itunes comments

        public const string AppId = "com.renrino.app.android";
        #endregion

        #region Settings

        // Session settings
        public const string AreCategoriesCreatedKey = "AreCategoriesCreated";
        public const string AreSourcesCreated = "AreTagsCreated";

        // Languages
        public const string LanguagesSelected = "LanguagesSelected"; // Which languages the feed will deliver
        public const string AppLanguagesSelected = "AppLanguagesSelected"; // Which language the label will have
        // Categories
        public const string CategoriesSelected = "CategoriesSelected";
        // Preferences settings
        public const string LastTimeUpdated = "LastTimeUpdated"; // Last time it was set the user's preferences on server

        public const string LastTimeAccessed = "LastTimeAccessed";

        public const int PopupMinimumMinutes = 5;
        public const string Height = "Height";
        public const string Width = "Width";

        public const string CurrentUserID = "CurrentUserID";
        /// <summary>
        /// Max. number of days of news to retrieve at once
        /// </summary>
        public const int MaxDaysToRetrieve = 10;


        /// <summary>
        /// Evaluates to 900.
        /// </summary>
        public const int MINIMUM_BACKGROUND_FETCH_INTERVAL = 15 * 60; // 15 minutes, in seconds

        // Vars to know if the user has rated the app
        public const string Rated = "Rated";
        public const string RatedTime = "RatedTime";
        #endregion

        #region ResourcesFolder
        public const string LogoClaimWhite = "LogoApp_ClaimWhite.png";
        public const string RenrinoImagePlaceHolder = "RenrinoImgNews.png";

        #endregion


        public class RSS
        {
            public const int ImageHeight = 175; // Image height to show on the table - Adjust image on server
            public const int ImageWidth = 256; // Image widthto show on the table - Adjust image on server
        }

        // Listener for the notification Hubs
        public const string ListenConnectionString = "Endpoint=sb://renrinonotification.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public const string NotificationHubName = "RenriNoNotifications";

        /// <summary>
        /// SYNCFUSION LICENSE
        /// </summary>
        public const string SyncFusionLicense = "YOUR_SYNCFUSION_LICENSE_KEY";

        /// <summary>
        /// APP CENTER
        /// </summary>
        public const string AppCenterKey = "YOUR_APP_CENTER_KEY"; // Android

        #region LanguageSelection


        /// <summary>
        /// These are static fields rather than const, so they can be changed at run time and each
        /// access reads the current value.
        /// </summary>
        public static int RatingNumberOfTimes = 5;
        public static int RatingLapseOfDays = 7;

        /// <summary>
        /// This hex value and RenriNoColor are kept by hand and must match: ebc130 is 235,193,48.
        /// </summary>
        public const string RenriNoColorHex = "ebc130";


        /// <summary>
        /// This is a static field rather than a const because Color is a struct and cannot be
        /// const. The Continue button on the language page takes its background from it.
        /// </summary>
        public static Color RenriNoColor = Color.FromRgb(235, 193, 48);


        /// <summary>
        /// Nine entries, each pairing a two-letter code with its display name. The collection
        /// initializer calls Languages.Add for each one in the order listed.
        /// </summary>
        public static Languages DefaultLanguages = new Languages
        {
            new Language("da","Dansk"),
            new Language("de","Deutsch"),
            new Language("en","English"),
            new Language("es","Español"),
            new Language("fr","Français"),
            new Language("it","Italiano"),
            new Language("nl","Nederlands"),
             new Language("pt","Portugues"),
              new Language("sv","Svenska"),

        };


        public static class Translate
        {
            /// <summary>
            /// Maps a two-letter language code to a table of key-to-text pairs. Only an en table
            /// exists, and TranslateExtension indexes Translations["en"] directly as its fallback,
            /// so removing or renaming that entry makes lookups throw KeyNotFoundException.
            /// </summary>
            public static Dictionary<string, Dictionary<string, string>> Translations;
            /// <summary>
            /// The static constructor runs once before Translations is first read, so the table is
            /// already filled when any lookup happens. The renrino key takes its text from AppName.
            /// </summary>
            static Translate()
            {
                Translations = new Dictionary<string, Dictionary<string, string>>()
                {
                    {
                       "en",
                       new Dictionary<string, string>()
                        {
                            {"renrino", AppName},
                            {"claim","The access gate to the equestrian world"},
                            {"welcome", "Welcome to"},
                            {"welcome_brief", "Renrino is a news agregator where you can find any equestrian news from around the world." },
                            {"ready", "Let's go!" },
                            {"languages_selection", "Renrino receives news in different languages. Please, select all the languages you want to receive. Later, you can change it in your profile section." },
                            {"choose_categories", "Finally, select which categories you want to suscribe." },
                             {"localnotification", "The latest news about the equestrian world are awaiting for you!" },
                             {"Auctions","Auctions & Breeding"},
                             {"Dressage","Dressage"},
                             {"Jumping","Jumping"},
                             {"OtherDisciplines","Other disciplines"},
                             {"OtherNews","Other news" },
                        }
                    }
                };
            }
        }
        #endregion

        public static class Analytics
        {
            public const string RenriNoLanguageProperty = "renrino_language";
            public const string Categories = "categories";
        }

    }
}
