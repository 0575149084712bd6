using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElneVik
{
    /// <summary>
    /// Web requests, carousel paging and sharing shared by the pages.
    /// </summary>
    public static class Helpers
    {
        static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// With SERVICES_BASE_URL set, the request keeps its path and query and goes to that base
        /// instead, e.g. http://127.0.0.1:5080/api/v1/feeds?...
        /// </summary>
        static string GetServiceURL(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("SERVICES_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                return url;
            }
            return baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        /// <summary>
        /// A failed request throws. No await captures the calling context, so a caller may block on
        /// the result from the UI thread.
        /// </summary>
        public static async Task<T> HTTPGet<T>(string url)
        {
            var response = await Client.GetAsync(GetServiceURL(url)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(body);
        }

        public static async Task<bool> HTTPPost(string url, object item)
        {
            var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
            var response = await Client.PostAsync(GetServiceURL(url), content).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The address is used as given; null stays null so the card shows its placeholder.
        /// </summary>
        public static string GetImageURL(string image)
        {
            return image;
        }

        public static void MoveToNextPageInCarouselPage(CarouselPage carousel)
        {
            int index = carousel.Children.IndexOf(carousel.CurrentPage);
            if (index < carousel.Children.Count - 1)
            {
                carousel.CurrentPage = carousel.Children[index + 1];
            }
        }

        public static void MoveToPreviousPageInCarouselPage(CarouselPage carousel)
        {
            int index = carousel.Children.IndexOf(carousel.CurrentPage);
            if (index > 0)
            {
                carousel.CurrentPage = carousel.Children[index - 1];
            }
        }

        public static void ShareContent(string title, string link)
        {
            Share.RequestAsync(new ShareTextRequest { Title = title, Uri = link });
        }
    }
}
