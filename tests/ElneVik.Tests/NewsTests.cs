/*
 * Exercises the news, scores, search and favourites tabs and the article page against a
 * ServicesRun, whose data folder holds the JSON the app fetches. Each test either rewrites those
 * files before the run or prepends an item between the two parts of a "--" script. It then checks
 * the row and group lines that Rows picks from the screens After cuts out. The counts and titles
 * expected are those of the data files ServicesRun starts with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ElneVik.Tests
{
    /// <summary>The News, Scores, Search and Favourites tabs and the article page, on the device stand-in with the services stand-in.</summary>
    public class NewsTests
    {
        /// <summary>
        /// Keeps only list lines, so counts and indexes ignore headings, web views and dialogs;
        /// e.g. a screen with one group line and three row lines gives four entries.
        /// </summary>
        static string[] Rows(string screen) => screen.Split('\n').Where(x => x.StartsWith("row: ") || x.StartsWith("group: ")).ToArray();

        /// <summary>
        /// Points the app at this test's services instead of the default address set in
        /// DeviceRun.Run.
        /// </summary>
        static string Run(ServicesRun services, string home, string script, Action between = null) =>
            DeviceRun.Run(home, script, new Dictionary<string, string> { { "SERVICES_BASE_URL", services.BaseUrl } }, between);

        [Fact]
        public void NewsTabListsCardsAdvertsAndRefreshes()
        {
            using (var services = new ServicesRun())
            {
                string home = DeviceRun.NewHome();
                string newsFile = Path.Combine(services.DataFolder, "news.json");
                // The advert popup is open after the wizard: the link is followed inside it, and
                // its close image reveals the news list. During the pause the callback prepends
                // item n99, and pull then refreshes the list.
                string output = Run(services, home, DeviceRun.WizardWithAllCategories() + "\nlink https://fair.example/tickets\ntap ic_close_white_48dp.png\n--\npull",
                    () => File.WriteAllText(newsFile, "[{\"RowKey\": \"n99\", \"date\": \"now-10m\", \"type\": \"News\", \"category\": \"Jumping\", \"language\": \"en\", "
                        + "\"source\": \"Horse Daily\", \"external_url_link\": \"https://news.example/n99\", \"title\": \"A new arena opens\"}," + File.ReadAllText(newsFile).TrimStart().Substring(1)));
                Assert.Contains("== popup", DeviceRun.After(output, "tap Enjoy Renrino!"));
                Assert.Contains("web https://fair.example/tickets", DeviceRun.After(output, "link https://fair.example/tickets"));
                string news = DeviceRun.After(output, "tap ic_close_white_48dp.png");
                var rows = Rows(news);
                // Twelve rows of news with adverts placed among them; the sponsored one is the
                // third row, index 2.
                Assert.Equal(12, rows.Length);
                Assert.StartsWith("row: image https://img.example/n01.jpg | New | Jumping | Grand Prix win for young rider in Madrid | image ic_rss_feed_white_48dp.png | HORSE DAILY", rows[0]);
                Assert.Contains("Sponsored | Saddles made for champions", rows[2]);
                Assert.Contains("Auctions & Breeding | Record price for a foal", news);
                Assert.Contains("LAST UPDATED: ", news);
                // Doha is the place of a live event, and the news tab must not list it.
                Assert.DoesNotContain("Doha", news);

                string pulled = DeviceRun.After(output, "pull");
                Assert.DoesNotContain("== popup", pulled);
                // n99 comes first and shows the app's own image, as its JSON gives no image link.
                Assert.StartsWith("row: image RenrinoImgNews.png | New | Jumping | A new arena opens", Rows(pulled)[0]);
                Assert.Equal(13, Rows(pulled).Length);
                // A single Grand Prix row shows the refresh replaced the list instead of appending
                // to it: 12 rows plus n99 make 13.
                Assert.Single(Rows(pulled), x => x.Contains("Grand Prix win"));
                string label = Regex.Match(news, "LAST UPDATED: .*").Value;
                Assert.Matches("LAST UPDATED: .*", pulled);
                // The old label must be gone, so the refresh has to rewrite the time and not only
                // the rows.
                Assert.DoesNotContain(label, pulled);
            }
        }

        [Fact]
        public void ScoresTabListsCurrentThenUpcomingThenPastEvents()
        {
            using (var services = new ServicesRun())
            {
                string liveFile = Path.Combine(services.DataFolder, "live.json");
                // tap Close shuts the advert popup before the second tab is opened. The callback
                // prepends event l99 in Oslo, with date now-1h and endDate now+1h, and after pull
                // it is the first current event.
                string output = Run(services, DeviceRun.NewHome(), DeviceRun.WizardWithAllCategories() + "\ntap Close\ntab 2\n--\npull",
                    () => File.WriteAllText(liveFile, "[{\"RowKey\": \"l99\", \"date\": \"now-1h\", \"endDate\": \"now+1h\", \"type\": \"Live\", \"category\": \"Jumping\", \"language\": \"en\", "
                        + "\"source\": \"Live Scores\", \"location\": \"Oslo\", \"external_url_link\": \"https://live.example/l99\", \"title\": \"Nordic Cup\"}," + File.ReadAllText(liveFile).TrimStart().Substring(1)));
                Assert.Contains("Nordic Cup | Current | image location.png | Oslo", Rows(DeviceRun.After(output, "pull"))[0]);
                var rows = Rows(DeviceRun.After(output, "tab 2"));
                // Four events in order: two current, one upcoming and one past, and the past row
                // has no Current or Upcoming label.
                Assert.Equal(4, rows.Length);
                // Current rows show a start and an end date, each as two digits, two digits and
                // four digits separated by slashes.
                Assert.Matches(@"Global Champions Tour \| Current \| image location.png \| Doha \| image ic_access_time_white_48dp.png \| \d\d/\d\d/\d{4} \| - \d\d/\d\d/\d{4}", rows[0]);
                Assert.Contains("Dressage Masters | Current | image location.png | Vienna", rows[1]);
                Assert.Contains("Indoor Jumping Trophy | Upcoming", rows[2]);
                Assert.Contains("Autumn Classic | image location.png | Dublin", rows[3]);
            }
        }

        [Fact]
        public void ArticlePageMarksReadPostsTheVisitAndAsksForARatingOnce()
        {
            using (var services = new ServicesRun())
            {
                // Opens an article, follows a link inside it, steps back and forward, marks it
                // favourite, shares it and opens the banner advert. The close after that brings
                // the rating sheet. A second article, opened offline, shows the error page; its
                // refresh works once the network is back, and the final close must not ask for a
                // rating again.
                string output = Run(services, DeviceRun.NewHome(), DeviceRun.WizardWithAllCategories() + "\ntap Close\ntap Nations Cup team\n"
                    + "link https://news.example/n03/photos\ntap ic_chevron_left_white_48dp.png\ntap ic_chevron_right_white_48pt.png\n"
                    + "tap ic_favorite_noSelected_white_48dp.png\ntap ic_share_white_48dp.png\ntap https://img.example/insurance-banner.png\n"
                    + "tap ic_close_white_48dp.png\nanswer Rate\ntab 4\ntab 1\nnetwork off\ntap World Cup qualifier\nnetwork on\ntap Click here to refresh\ntap ic_close_white_48dp.png");

                string article = DeviceRun.After(output, "tap Nations Cup team");
                // The article header shows the link's host name on a line of its own.
                Assert.Contains("news.example\n", article);
                Assert.Contains("web https://news.example/n03 ", article);
                Assert.Contains("image https://img.example/insurance-banner.png", article);
                Assert.Contains("web https://news.example/n03 ", DeviceRun.After(output, "tap ic_chevron_left_white_48dp.png"));
                Assert.Contains("web https://news.example/n03/photos ", DeviceRun.After(output, "tap ic_chevron_right_white_48pt.png"));
                Assert.Contains("[ic_favorite_Selected_white_48dp.png]", DeviceRun.After(output, "tap ic_favorite_noSelected_white_48dp.png"));
                Assert.Contains("share sheet: Nations Cup team announced | https://news.example/n03", DeviceRun.After(output, "tap ic_share_white_48dp.png"));
                string advertiser = DeviceRun.After(output, "tap https://img.example/insurance-banner.png");
                Assert.Contains("web https://insurance.example/horses", advertiser);
                // The advertiser's page has no favourite button, unlike an article page.
                Assert.DoesNotContain("ic_favorite_", advertiser);
                // Occurrence 1 is the close after the advertiser's page, the only one in the run
                // that asks for a rating.
                Assert.Contains("action sheet: Do you enjoy RenriNo? [Rate] [Feedback] [Not now]", DeviceRun.After(output, "tap ic_close_white_48dp.png", 1));
                string back = DeviceRun.After(output, "answer Rate");
                Assert.Contains("opened market://details?id=com.renrino.app.android", back);
                // The read article loses its New label and its feed icon turns grey, while the
                // favourite adds the yellow heart.
                Assert.Contains("image ic_favorite_yellow_48dp.png | Jumping | Nations Cup team announced | image ic_rss_feed_grey_48dp.png", back);
                Assert.DoesNotContain("New | image ic_favorite_yellow_48dp.png | Jumping | Nations Cup", back);
                Assert.Contains("Nations Cup team announced", DeviceRun.After(output, "tab 4"));
                Assert.Contains("Seems that there's no internet connection right now...", DeviceRun.After(output, "tap World Cup qualifier"));
                Assert.Contains("web https://news.example/n09 ", DeviceRun.After(output, "tap Click here to refresh"));
                Assert.DoesNotContain("action sheet", DeviceRun.After(output, "tap ic_close_white_48dp.png", 2));
                // The visit posted to the analytics service holds the title, the upper-cased
                // source, the category and the article URL.
                Assert.Contains("\"Title\":\"Nations Cup team announced\",\"Source\":\"HORSE DAILY\",\"Category\":\"Jumping\"", services.Stored("analytics"));
                Assert.Contains("\"URL\":\"https://news.example/n03\"", services.Stored("analytics"));
            }
        }

        [Fact]
        public void SwipeFavouritesAndSharesCardsButNotAdverts()
        {
            using (var services = new ServicesRun())
            {
                // A swipe on an advert is refused, and a swipe on a card shows favourite and
                // share. The same favourite button on the Favourites tab removes the card again,
                // and the News tab then shows it without the heart.
                string output = Run(services, DeviceRun.NewHome(), DeviceRun.WizardWithAllCategories() + "\ntap Close\nswipe Saddles\nswipe Nations Cup\n"
                    + "tap ic_favorite_white_48dp.png\nswipe World Cup\ntap ic_share_white_48dp.png\ntab 4\nswipe Nations Cup\ntap ic_favorite_white_48dp.png\ntab 1");

                Assert.Contains("the row does not swipe: Saddles", output);
                Assert.Contains("swipe: image ic_favorite_white_48dp.png | image ic_share_white_48dp.png", DeviceRun.After(output, "swipe Nations Cup", 1));
                Assert.Contains("New | image ic_favorite_yellow_48dp.png | Jumping | Nations Cup", DeviceRun.After(output, "tap ic_favorite_white_48dp.png", 1));
                Assert.Contains("share sheet: World Cup qualifier results | https://news.example/n09", DeviceRun.After(output, "tap ic_share_white_48dp.png"));
                Assert.Contains("Nations Cup team announced", DeviceRun.After(output, "tab 4"));
                // Occurrence 2 is the tap on the Favourites tab, after which that list no longer
                // holds the card.
                Assert.DoesNotContain(Rows(DeviceRun.After(output, "tap ic_favorite_white_48dp.png", 2)), x => x.Contains("Nations Cup"));
                Assert.Contains("New | Jumping | Nations Cup", DeviceRun.After(output, "tab 1"));
            }
        }

        [Fact]
        public void SearchMatchesAccentsLooselyAndFavouritesAreGrouped()
        {
            using (var services = new ServicesRun())
            {
                // Adding Español brings in the Spanish items. The query has no accent, but it
                // still has to match titles that have one.
                string output = Run(services, DeviceRun.NewHome(), DeviceRun.WizardWithAllCategories("Español") + "\ntap Close\ntab 3\n"
                    + "type Search here... equitacion\ntap Copa de Equitación\ntap ic_favorite_noSelected_white_48dp.png\ntap ic_close_white_48dp.png\nanswer Not now\n"
                    + "swipe Campeonato\ntap ic_favorite_white_48dp.png\ntype Search here... zzzz\ntype Search here...\ntab 4\nswipe Copa\ntap ic_favorite_white_48dp.png");

                // Results are grouped with live events first and news second, and each group
                // heading counts as a row: 2 headings plus 2 items make 4.
                var found = Rows(DeviceRun.After(output, "type Search here... equitacion"));
                Assert.Equal("group: LIVE EVENTS", found[0]);
                Assert.Contains("Copa de Equitación", found[1]);
                Assert.Equal("group: NEWS", found[2]);
                Assert.Contains("Campeonato de Equitación en Sevilla", found[3]);
                Assert.Equal(4, found.Length);
                Assert.Contains("analytics search search_query=equitacion", DeviceRun.After(output, "type Search here... equitacion"));
                // A query with no match and an emptied field both give no rows.
                Assert.Empty(Rows(DeviceRun.After(output, "type Search here... zzzz")));
                Assert.Empty(Rows(DeviceRun.After(output, "type Search here...")));

                var favourites = Rows(DeviceRun.After(output, "tab 4"));
                Assert.Equal(4, favourites.Length);
                Assert.Equal("group: LIVE EVENTS", favourites[0]);
                Assert.Contains("Copa de Equitación", favourites[1]);
                Assert.Equal("group: NEWS", favourites[2]);
                Assert.Contains("Campeonato de Equitación", favourites[3]);
                // Tapping favourite again on the Favourites tab removes the item from that list.
                Assert.DoesNotContain(Rows(DeviceRun.After(output, "tap ic_favorite_white_48dp.png")), x => x.Contains("Copa de Equitación"));
            }
        }

        [Fact]
        public void SponsoredPostsStandAtTheirPositionOrAtTheEnd()
        {
            using (var services = new ServicesRun())
            {
                // Replaces the advert data. Position 0 puts one advert at the top, and Position 50
                // lies past the 12 news rows, so the other advert comes last, at index 12. With
                // this data no popup is shown after the wizard.
                File.WriteAllText(Path.Combine(services.DataFolder, "advertising.json"),
                    "{\"AdvertisingPost\": [{\"Id\": \"first\", \"Title\": \"Advert at the top\", \"Link\": \"https://shop.example/a\", \"Position\": 0, \"OpenInBrowser\": true},"
                    + " {\"Id\": \"last\", \"Title\": \"Advert past the end\", \"Link\": \"https://shop.example/b\", \"Position\": 50}]}");
                string output = Run(services, DeviceRun.NewHome(), DeviceRun.WizardWithAllCategories() + "\ntap Advert at the top\ntap Nations Cup team");

                var rows = Rows(DeviceRun.After(output, "tap Enjoy Renrino!"));
                Assert.DoesNotContain("== popup", output);
                Assert.Equal(13, rows.Length);
                Assert.Contains("Sponsored | Advert at the top", rows[0]);
                Assert.Contains("Sponsored | Advert past the end", rows[12]);
                // The advert with OpenInBrowser is opened outside the app ("opened") instead of in
                // a web view.
                Assert.Contains("opened https://shop.example/a", DeviceRun.After(output, "tap Advert at the top"));
                // The advert at the top does not move the cards' own taps, so this one still opens
                // article n03.
                Assert.Contains("web https://news.example/n03 ", DeviceRun.After(output, "tap Nations Cup team"));
            }
        }
    }
}
