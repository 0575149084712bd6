/*
 * Unit tests for app rules that share process-wide state: the preference strings in
 * Application.Current.Properties, the translation tables and current culture, the local database,
 * the Live status dates, accent folding, and a device position read from an environment variable.
 * xUnit creates a new instance for each test, so the constructor starts the app fixture before
 * every test touches Application.Current. Tests that change properties, culture or environment
 * variables restore them afterwards. Database tests call CreateDDBB before using the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ElneVik.Classes;
using ElneVik.Templates;
using Xamarin.Forms;
using Xunit;

namespace ElneVik.Tests
{
    public class RuleTests
    {
        public RuleTests() => AppFixture.Start();

        [Fact]
        public void CategoryPreferencesRoundTripAndRefuseUnknownNames()
        {
            // Starting with no stored key makes the first set call build the list from empty.
            Application.Current.Properties.Remove("CategoriesSelected");
            Install.SetCategoriesPreferenceValue(Categories.CategoryTypes.Jumping, true);
            Install.SetCategoriesPreferenceValue(Categories.CategoryTypes.Auctions, true);
            // Jumping is turned off after it was turned on, so it must be removed from the list.
            // The expected Auctions, Dressage is the order in which they were set.
            Install.SetCategoriesPreferenceValue(Categories.CategoryTypes.Jumping, false);
            Install.SetCategoriesPreferenceValue(Categories.CategoryTypes.Dressage, true);

            Assert.Equal(new[] { Categories.CategoryTypes.Auctions, Categories.CategoryTypes.Dressage }, Install.GetCategoriesInPreferences());
            Assert.False(Install.GetCategoryPreferenceValue(Categories.CategoryTypes.Jumping));

            // The stored value is a semicolon-separated list of category names. An unknown name
            // such as Polo must make the read throw an ArgumentException or a derived type, not be
            // skipped.
            Application.Current.Properties["CategoriesSelected"] = "Jumping;Polo";
            Assert.ThrowsAny<ArgumentException>(() => Install.GetCategoriesInPreferences());
            Application.Current.Properties.Remove("CategoriesSelected");
        }

        [Fact]
        public void LanguagePreferencesDropEmptyEntries()
        {
            // Leading, doubled and trailing semicolons produce empty entries, and the read must
            // drop them, leaving only en and es.
            Application.Current.Properties["LanguagesSelected"] = ";en;;es;";
            Assert.Equal(new[] { "en", "es" }, Languages.GetLanguagesInPreferences());
            Assert.True(Languages.GetLanguagePreferenceValue("es"));

            // Setting a code to false takes it out of the stored list.
            Languages.SetLanguagePreferenceValue("en", false);
            Assert.Equal(new[] { "es" }, Languages.GetLanguagesInPreferences());
            Application.Current.Properties.Remove("LanguagesSelected");
        }

        [Fact]
        public void TranslationFallsBackToEnglishThenToTheKey()
        {
            // The culture is saved here and restored in finally, so a failing assertion cannot
            // leave later tests running in German.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // The German table holds only "ready", so every other lookup below has to fall
                // back.
                Constants.Translate.Translations["de"] = new Dictionary<string, string> { { "ready", "Los!" } };
                Assert.Equal("Los!", TranslateExtension.GetStringForCurrentLanguage("ready"));
                // Jumping has no German entry, so the English text comes back; the
                // extension-method form is tested here.
                Assert.Equal("Jumping", "Jumping".GetStringForCurrentLanguage());
                // The fallback is a real English lookup, not an echo of the key: Auctions becomes
                // "Auctions & Breeding".
                Assert.Equal("Auctions & Breeding", TranslateExtension.GetStringForCurrentLanguage("Auctions"));
                // A key found in no table comes back unchanged.
                Assert.Equal("no_such_key", TranslateExtension.GetStringForCurrentLanguage("no_such_key"));
                Assert.Equal("", new TranslateConverter().Convert(null, typeof(string), null, CultureInfo.CurrentCulture));
            }
            finally
            {
                Constants.Translate.Translations.Remove("de");
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NewsCardMenuMarksTheItemAsFavourite()
        {
            // The database is created before the cell is built and is cleared at the end of the
            // test.
            DDBB.RenriNoDDBB.CreateDDBB();
            var feed = new Feed { Id = "menu-card", Title = "Menu card", Link = "https://news.example/menu", SourceName = "Horse Daily", Category = "Jumping" };
            var cell = NewsCellTemplate.GetTemplate();
            cell.BindingContext = feed;

            // Context actions are read after BindingContext is set. Index 1 is the favourite
            // action.
            Assert.Equal(new[] { "Share", "Mark as favorite" }, cell.ContextActions.Select(x => x.Text));
            ((IMenuItemController)cell.ContextActions[1]).Activate();
            Assert.True(feed.Favourite);
            DDBB.RenriNoDDBB.ClearDDBB();
        }

        [Fact]
        public void LiveFeedListsCurrentThenUpcomingThenPastEvents()
        {
            // Start and end are offsets in days from midnight today. Fractional starts let two
            // upcoming events fall on the same day.
            Live Event(string id, double startDays, int endDays) => new Live
            {
                Id = id,
                Title = id,
                Link = "https://live.example/" + id,
                PublicationDate = DateTime.Today.AddDays(startDays),
                EndDate = DateTime.Today.AddDays(endDays)
            };
            DDBB.RenriNoDDBB.CreateDDBB();
            DDBB.RenriNoDDBB.InsertUpdateAll(new List<Live>
            {
                Event("past", -10, -5), Event("upcoming-late", 1.75, 2), Event("current-early", -3, 2),
                Event("upcoming-soon", 1.25, 3), Event("next-week", 7, 8), Event("current-late", -1, 1), Event("long-over", -40, -20)
            }).Wait();

            var reader = new FeedReader(FeedReader.FeedReaderType.Live);
            reader.GetFeedsFromDDBB().Wait();

            // Expected: current events first, then upcoming, then past, and within each group the
            // later start comes first (current-late at -1 before current-early at -3,
            // upcoming-late at +1.75 before upcoming-soon at +1.25). next-week and long-over must
            // be left out. The Id edge-live is filtered because another test stores a row with
            // that Id in the same database.
            Assert.Equal(new[] { "current-late", "current-early", "upcoming-late", "upcoming-soon", "past" }, reader.Select(x => x.Id).Where(x => x != "edge-live"));
        }

        [Fact]
        public void StoredLiveEventsChangeOnlyWithTheirDatesOrLink()
        {
            // Every version shares the Id edge-live, so each insert targets the same stored row.
            Live Event(string title, string link, int endDays) => new Live
            {
                Id = "edge-live",
                Title = title,
                Link = link,
                PublicationDate = DateTime.Today.AddDays(-1),
                EndDate = DateTime.Today.AddDays(endDays)
            };
            DDBB.RenriNoDDBB.CreateDDBB();
            Live Stored() => DDBB.RenriNoDDBB.GetItems<Live>().Result.Single(x => x.Id == "edge-live");

            // InsertUpdateAll returns the number of rows written: 1 for a new row.
            Assert.Equal(1, DDBB.RenriNoDDBB.InsertUpdateAll(new List<Live> { Event("First", "https://live.example/a", 1) }).Result);
            // A new title with the same link and dates writes 0 rows, and the stored title stays
            // First.
            Assert.Equal(0, DDBB.RenriNoDDBB.InsertUpdateAll(new List<Live> { Event("Renamed", "https://live.example/a", 1) }).Result);
            Assert.Equal("First", Stored().Title);
            // Changing the end date does update the row, and the new title is stored along with
            // it.
            DDBB.RenriNoDDBB.InsertUpdateAll(new List<Live> { Event("Moved", "https://live.example/a", 3) }).Wait();
            Assert.Equal(("Moved", DateTime.Today.AddDays(3)), (Stored().Title, Stored().EndDate));
            // A change of link alone is also enough to update the row.
            DDBB.RenriNoDDBB.InsertUpdateAll(new List<Live> { Event("Relinked", "https://live.example/b", 3) }).Wait();
            Assert.Equal("https://live.example/b", Stored().Link);
        }

        [Fact]
        public void AnUnreadableDatabaseIsDeletedAndBuiltAgain()
        {
            DDBB.RenriNoDDBB.CreateDDBB();
            DDBB.db.CloseAsync().Wait();
            // Overwrites the database file in the Personal folder with 4096 'x' characters, which
            // SQLite cannot open.
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "renrino.sqlite"), new string('x', 4096));

            // The second CreateDDBB must replace the unreadable file with a new, empty database,
            // so the Live read returns no rows.
            DDBB.RenriNoDDBB.CreateDDBB();
            Assert.True(DDBB.RenriNoDDBB.DoesDatabaseExist());
            Assert.Empty(DDBB.RenriNoDDBB.GetItems<Live>().Result);
        }

        [Fact]
        public void LiveStatusTurnsAtDayEdges()
        {
            Live Event(DateTime start, DateTime end) => new Live { PublicationDate = start, EndDate = end };
            var today = DateTime.Today;

            // A start at midnight tomorrow is Upcoming.
            Assert.Equal("Upcoming", Event(today.AddDays(1), today.AddDays(2)).Status);
            // One tick before tomorrow already counts as Current.
            Assert.Equal("Current", Event(today.AddDays(1).AddTicks(-1), today.AddDays(1)).Status);
            // An end at midnight starting yesterday is still Current. One tick earlier, the status
            // is the empty string.
            Assert.Equal("Current", Event(today.AddDays(-5), today.AddDays(-1)).Status);
            Assert.Equal("", Event(today.AddDays(-5), today.AddDays(-1).AddTicks(-1)).Status);
            // With EndDate left unset, a start at 9:00 today is Current.
            Assert.Equal("Current", new Live { PublicationDate = today.AddHours(9) }.Status);
        }

        [Fact]
        public void SearchIgnoresAccentsAndCase()
        {
            // The expected results show that the folding also lowercases.
            Assert.Equal("campeonato de equitacion", "Campeonato de Equitación".RemoveDiacritics());
            Assert.Equal("ecole francaise", "ÉCOLE FRANÇAISE".RemoveDiacritics());
            // A search folds both the query and the text, so "equitacion" matches "Equitación".
            Assert.Contains("equitacion".RemoveDiacritics(), "Copa de Equitación".RemoveDiacritics());
        }

        [Fact]
        public void LocationIsTheDevicePositionWhenItHasOne()
        {
            // With DEVICE_LOCATION unset, no position is returned.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            Assert.Null(new Location().GetCurrentLocation().Result);

            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "52.37,4.89");
            var position = new Location().GetCurrentLocation().Result;
            // The variable is cleared before the assertion, so a failing assertion cannot leave it
            // set for other tests.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            Assert.Equal((52.37, 4.89), (position.Latitude, position.Longitude));
        }
    }
}
