/*
 * Integration tests that run FeedReader against a services process started by ServicesRun. The
 * process is reached through the SERVICES_BASE_URL environment variable, and the language and
 * category preferences in Application.Current.Properties decide what is requested. Each test
 * resets the variable and the preferences inside its using block, before the process is disposed.
 */
using System;
using System.IO;
using System.Linq;
using ElneVik.Classes;
using Xamarin.Forms;
using Xunit;

namespace ElneVik.Tests
{
    public class ServicesTests
    {
        public ServicesTests() => AppFixture.Start();

        [Fact]
        public void FeedReaderFollowsThePagesAndStoresEveryItemOnce()
        {
            using (var services = new ServicesRun())
            {
                Environment.SetEnvironmentVariable("SERVICES_BASE_URL", services.BaseUrl);
                Application.Current.Properties["LanguagesSelected"] = "en";
                Application.Current.Properties["CategoriesSelected"] = "Jumping;Dressage;OtherNews;Auctions;OtherDisciplines";

                // The first call stores 11 new items. The second call, with false, finds all of
                // them already stored and must return 0.
                int inserted = new FeedReader(FeedReader.FeedReaderType.Feed).GetFeedsFromServices(true).Result;
                int again = new FeedReader(FeedReader.FeedReaderType.Feed).GetFeedsFromServices(false).Result;

                var stored = DDBB.RenriNoDDBB.GetItems<Feed>().Result;
                Assert.Equal(11, inserted);
                Assert.Equal(0, again);
                Assert.Equal(11, stored.Count);
                // As many distinct Ids as rows shows that no item was stored twice across pages.
                Assert.Equal(11, stored.Select(x => x.Id).Distinct().Count());
                Assert.All(stored, x => Assert.Equal("en", x.Language));
                Environment.SetEnvironmentVariable("SERVICES_BASE_URL", null);
                Application.Current.Properties.Remove("LanguagesSelected");
                Application.Current.Properties.Remove("CategoriesSelected");
            }
        }

        [Fact]
        public void FeedReaderStopsWhenTheServiceRepeatsItsContinuationToken()
        {
            using (var services = new ServicesRun())
            {
                // Replaces the sample news with six items that share the RowKey "same" and differ
                // only in their date offsets.
                File.WriteAllText(Path.Combine(services.DataFolder, "news.json"), "[" + string.Join(",", Enumerable.Range(1, 6).Select(i => "{\"RowKey\": \"same\", \"date\": \"now-" + i
                    + "h\", \"type\": \"News\", \"category\": \"Jumping\", \"language\": \"en\", \"source\": \"Horse Daily\", \"external_url_link\": \"https://news.example/same\", \"title\": \"Same page\"}")) + "]");
                Environment.SetEnvironmentVariable("SERVICES_BASE_URL", services.BaseUrl);
                Application.Current.Properties["LanguagesSelected"] = "en";
                Application.Current.Properties["CategoriesSelected"] = "Jumping";

                var load = new FeedReader(FeedReader.FeedReaderType.Feed).GetFeedsFromServices(true);
                // The 30-second limit turns an endless paging loop into a failed assertion instead
                // of a hung test run.
                Assert.True(load.Wait(TimeSpan.FromSeconds(30)), "the same page is asked for again and again");
                DDBB.RenriNoDDBB.ClearDDBB();
                Environment.SetEnvironmentVariable("SERVICES_BASE_URL", null);
                Application.Current.Properties.Remove("LanguagesSelected");
                Application.Current.Properties.Remove("CategoriesSelected");
            }
        }
    }
}
