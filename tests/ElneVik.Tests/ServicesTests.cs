using System;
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

                int inserted = new FeedReader(FeedReader.FeedReaderType.Feed).GetFeedsFromServices(true).Result;
                int again = new FeedReader(FeedReader.FeedReaderType.Feed).GetFeedsFromServices(false).Result;

                var stored = DDBB.RenriNoDDBB.GetItems<Feed>().Result;
                Assert.Equal(11, inserted);
                Assert.Equal(0, again);
                Assert.Equal(11, stored.Count);
                Assert.Equal(11, stored.Select(x => x.Id).Distinct().Count());
                Assert.All(stored, x => Assert.Equal("en", x.Language));
                Environment.SetEnvironmentVariable("SERVICES_BASE_URL", null);
                Application.Current.Properties.Remove("LanguagesSelected");
                Application.Current.Properties.Remove("CategoriesSelected");
            }
        }
    }
}
