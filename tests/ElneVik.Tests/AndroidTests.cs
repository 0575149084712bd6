/*
 * Runs the Android build of the app through DeviceRun scripts and checks both what it prints and
 * what it leaves on disk. The first test does a bare first start, then reads the SQLite database
 * and the serialized property store from the run's own home. The second starts a ServicesRun,
 * prepends a news item during the "--" pause of DeviceRun.Run, and checks push notifications, the
 * article a link opens and the registration of a token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xunit;

namespace ElneVik.Tests
{
    /// <summary>What src/Droid does on the device stand-in: start-up, Firebase messages and token, renderers.</summary>
    public class AndroidTests
    {
        [Fact]
        public void StartCreatesTheDatabaseChannelScreenSizeAndVersionAndPaintsSwitchTracks()
        {
            // Each run gets its own empty home, so the app sees a first start and the files read
            // below belong to this run only.
            string home = DeviceRun.NewHome();
            string output = DeviceRun.Run(home, "tap Continue\ntap Let's go!");

            Assert.Contains("notification channel renrino_channel", output);
            Assert.Contains("version tracking 1.0(1)", output);
            // After takes the screen printed after the last "tap Let's go!", so the switch rows
            // come from the language page and not from earlier screens.
            string languages = DeviceRun.After(output, "tap Let's go!");
            Assert.Contains("row: English | switch on (track #EBC130)", languages);
            Assert.Contains("row: Dansk | switch off (track #9E9E9E)", languages);

            // The database and the stored properties are read only after Run returns, which
            // happens once the process has exited or been killed.
            string personal = Path.Combine(home, "Documents");
            using (var db = new SQLite.SQLiteConnection(Path.Combine(personal, "renrino.sqlite")))
                Assert.Equal(new[] { "Feed", "Live" }, db.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
            using (var stream = File.OpenRead(Path.Combine(personal, "PropertyStore.forms")))
            {
                // Width and Height are unboxed as int, so the casts throw if the store holds
                // another type for them.
                var properties = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                Assert.Equal((411, 731), ((int)properties["Width"], (int)properties["Height"]));
            }
        }

        [Fact]
        public void PushMessagesNotifyAndALinkOpensTheArticleAsTheMainPage()
        {
            using (var services = new ServicesRun())
            {
                string newsFile = Path.Combine(services.DataFolder, "news.json");
                // The empty message before the pause meets the original news list and must not
                // notify. The callback then writes a new JSON array: item n99, followed by the old
                // file with its opening bracket cut off by TrimStart and Substring(1). The empty
                // message after the pause therefore finds one new article.
                string output = DeviceRun.Run(DeviceRun.NewHome(), DeviceRun.FirstRunWizard + "\ntap Close\npush message=\nwait 500\n--\npush message=\nwait 500\n"
                    + "push message=Hello\npush message=Read this link=https://news.example/n03\nopen-notification\ntap ic_close_white_48dp.png\ntoken ABC\nwait 500",
                    new Dictionary<string, string> { { "SERVICES_BASE_URL", services.BaseUrl } },
                    () => File.WriteAllText(newsFile, "[{\"RowKey\": \"n99\", \"date\": \"now-10m\", \"type\": \"News\", \"category\": \"Jumping\", \"language\": \"en\", "
                        + "\"source\": \"Horse Daily\", \"external_url_link\": \"https://news.example/n99\", \"title\": \"A new arena opens\"}," + File.ReadAllText(newsFile).TrimStart().Substring(1)));

                // The first "wait 500" follows the message sent before news.json changed, and the
                // second follows the one sent after it.
                Assert.DoesNotContain("notification:", DeviceRun.After(output, "wait 500", 1));
                string fetched = DeviceRun.After(output, "wait 500", 2);
                Assert.Contains("notification: Renrino: 1 new Article(s)", fetched);
                // The count notification gives the number of new articles, not their titles.
                Assert.DoesNotContain("A new arena opens", fetched);
                Assert.Contains("notification: Renrino: Hello", DeviceRun.After(output, "push message=Hello"));
                Assert.Contains("notification: Renrino: Read this", DeviceRun.After(output, "push message=Read this link=https://news.example/n03"));
                string article = DeviceRun.After(output, "open-notification");
                Assert.Contains("== NavigationDetail", article);
                // The linked article replaces the main page, so no tab bar is printed until its
                // close image is tapped.
                Assert.DoesNotContain("tabs:", article);
                Assert.Contains("web https://news.example/n03 (zoom on, built-in zoom on, zoom buttons hidden, chrome client FullScreenEnabledWebChromeClient)", article);
                Assert.Contains("tabs: *1:", DeviceRun.After(output, "tap ic_close_white_48dp.png"));
                // Searching only from the echo of the token command keeps earlier output out of
                // the match; 36 characters of hex digits and hyphens fit a hyphenated GUID.
                Assert.Matches("hub RenriNoNotifications: token ABC registered as [0-9a-f-]{36}", output.Substring(output.IndexOf("> token ABC")));
            }
        }
    }
}
