/*
 * Models the advertising payload of sponsored posts, modals and news modals, and loads it from the
 * server. AdvertisingCollection.GetAdvertisingItems reads the user's category and language
 * preferences and builds a query URL from them. It fetches a response shaped like
 * AdvertisingCollection itself and copies that response's three lists into its own Items. If any
 * step throws, the error is logged and Items keeps whatever it held before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ElneVik.Entities;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class Advertising : Feed
    {
        public const int FeedHeight = 250;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Static, so one value is shared by every Advertising instance; new DateTime() makes it
        /// start at DateTime.MinValue until something assigns it.
        /// </summary>
        public static DateTime LastTimeShownPopup = new DateTime();
    }

    public class AdvertisingPost : Advertising
    {
        public string Content { get; set; }
        public bool OpenInBrowser { get; set; }
        public int Position { get; set; }

        public string Category = "Sponsored";

        public AdvertisingPost() { }
    }
    public class AdvertisingModal : Advertising
    {
        public AdvertisingModal() { }
    }

    public class AdvertisingModalNews : Advertising
    {
        public AdvertisingModalNews() { }
    }

    public class AdvertisingResult
    {
        /// <summary>
        /// The lists start empty, so code reading Items before a successful fetch gets empty lists
        /// rather than null.
        /// </summary>
        public List<AdvertisingPost> AdvertisingPost = new List<AdvertisingPost>();
        public List<AdvertisingModal> Modal = new List<AdvertisingModal>();
        public List<AdvertisingModalNews> ModalNews = new List<AdvertisingModalNews>();
    }

    public class AdvertisingCollection
    {
        public AdvertisingResult Items = new AdvertisingResult();

        public AdvertisingCollection()
        {
        }

        public void GetAdvertisingItems()
        {
            try
            {
                List<Categories.CategoryTypes> selectedCategories = Install.GetCategoriesInPreferences();
                List<string> selectedLanguages = Languages.GetLanguagesInPreferences();


                Task<AdvertisingCollection> task = Helpers.HTTPGet<AdvertisingCollection>(GetAdvertisingUrl(selectedCategories, selectedLanguages));
                // Reading Result blocks the calling thread until the request finishes; a failed
                // request throws here and ends up in the catch below.
                var result = task.Result;
                if (result != null && task != null)
                {
                    // The lists are taken by reference and replace the current ones; they are not
                    // merged with them.
                    Items.AdvertisingPost = result.Items.AdvertisingPost;
                    Items.Modal = result.Items.Modal;
                    Items.ModalNews = result.Items.ModalNews;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }

        private static string GetAdvertisingUrl(List<Categories.CategoryTypes> selectedCategories, List<string> selectedLanguages)
        {
            // Both lists are joined with commas, and enum values join by their names; e.g.
            // languages "en" and "sv" give languages=en,sv, while an empty list leaves the
            // parameter value empty.
            return $"https://feedservices.example{Constants.APIUrl}{Constants.AvertisingApiEndPoint}?categories={string.Join(",", selectedCategories)}&languages={string.Join(",", selectedLanguages)}";
        }
    }

    public class Source
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
