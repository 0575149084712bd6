/*
 * Drives the app through DeviceRun with newline-separated scripts of taps, typed text, dialog
 * answers, tab switches and back presses, then checks the printed output. DeviceRun.After picks
 * the output that follows a given step. Each test gets its own home from NewHome, and several Run
 * calls with the same home share stored settings. The contact test also reads what a ServicesRun
 * process stored.
 */
using System.Collections.Generic;
using Xunit;

namespace ElneVik.Tests
{
    /// <summary>First run (app language, welcome wizard) and the Settings tab, on the device stand-in.</summary>
    public class SettingsTests
    {
        [Fact]
        public void FirstRunStoresTheAppLanguageAndTheWizardChoices()
        {
            string home = DeviceRun.NewHome();
            string output = DeviceRun.Run(home, "tap Español\ntap Continue\ntap Let's go!\ntap English\ntap Next!\ntap Deutsch\ntap Next!\n"
                + "tap Enjoy Renrino!\nanswer Cancel\nback\nshow\ntap Next!\ntap Jumping\ntap Enjoy Renrino!");

            Assert.Contains("renrino_language=es", DeviceRun.After(output, "tap Español"));
            // After "tap English", the Next! button is printed as disabled. The script then taps
            // it anyway, which logs "disabled: Next!".
            Assert.Contains("[Next!] (disabled)", DeviceRun.After(output, "tap English"));
            Assert.Contains("disabled: Next!", output);
            Assert.DoesNotContain("(disabled)", DeviceRun.After(output, "tap Deutsch"));
            // This is the first of the two "tap Enjoy Renrino!" steps, made before any category
            // was chosen, so the app refuses with a dialog. After "answer Cancel" and "back", the
            // carousel shows page 2 of 3.
            Assert.Contains("dialog: At least one language and one category should be selected", DeviceRun.After(output, "tap Enjoy Renrino!", 1));
            Assert.Contains("carousel: page 2 of 3", DeviceRun.After(output, "back"));
            string finished = DeviceRun.After(output, "tap Enjoy Renrino!");
            // The user id matches 36 hex digits and hyphens, the text form of a GUID. lang=es is
            // the app language chosen at the start, not a wizard language.
            Assert.Matches(@"analytics wizard_complete user_id=[0-9a-f-]{36} lang_de=true cat_jumping=true lang=es", finished);
            Assert.Contains("tabs: *1:", finished);

            string second = DeviceRun.Run(home, "show");
            // A new run on the same home still reports the language and category chosen in the
            // first run.
            Assert.Contains("user_properties renrino_language=es categories=Jumping", second);
        }

        [Fact]
        public void SettingsShowsTheVersionReopensTheWizardAndTheTerms()
        {
            string home = DeviceRun.NewHome();
            DeviceRun.Run(home, DeviceRun.FirstRunWizard);
            string output = DeviceRun.Run(home, "tab 5\ntap Languages & Categories\ntap Let's go!\ntap Deutsch\ntap Next!\ntap Dressage\ntap Enjoy Renrino!\n"
                + "tap Languages & Categories\ntap Let's go!\nback\nback\ntap Terms of use and privacy\ntap ic_close_white_48dp.png");

            // The version string appears on tab 5.
            Assert.Contains("1.0(1)", DeviceRun.After(output, "tab 5"));
            // At the first reopening, the wizard shows English switched on from the first-run
            // wizard. At the second reopening, it shows the Deutsch choice that was saved in
            // between.
            Assert.Contains("row: English | switch on", DeviceRun.After(output, "tap Let's go!", 1));
            Assert.Contains("categories=Jumping,Dressage", DeviceRun.After(output, "tap Dressage"));
            Assert.Contains("== Settings", DeviceRun.After(output, "tap Enjoy Renrino!"));
            Assert.Contains("row: Deutsch | switch on", DeviceRun.After(output, "tap Let's go!"));
            // Terms open as a web page, and the close icon returns to Settings.
            Assert.Contains("web http://www.renrino.example/terms-conditions.html", DeviceRun.After(output, "tap Terms of use and privacy"));
            Assert.Contains("== Settings", DeviceRun.After(output, "tap ic_close_white_48dp.png"));
        }

        [Fact]
        public void ContactFormsPostOnlyWhenFilledAndSayWhenSendingFails()
        {
            string home = DeviceRun.NewHome();
            using (var services = new ServicesRun())
            {
                var environment = new Dictionary<string, string> { { "SERVICES_BASE_URL", services.BaseUrl } };
                DeviceRun.Run(home, DeviceRun.FirstRunWizard, environment);
                // The first Send has an email but no message, the second has both, and the third
                // sends the Add media form.
                string output = DeviceRun.Run(home, "tap Close\ntab 5\ntap Contact Us\ntype Email rider@example.com\ntap Send\nanswer Close\n"
                    + "type Message The scores are late\ntap Send\nanswer Close\ntap Add media\ntype Email rider@example.com\ntype Message Please add Horse Weekly\ntap Send\nanswer Close", environment);

                Assert.Contains("dialog: Missing information", DeviceRun.After(output, "tap Send", 1));
                Assert.Contains("dialog: Message sent", DeviceRun.After(output, "tap Send", 2));
                Assert.Contains("== Settings", DeviceRun.After(output, "answer Close"));
                // Type 0 is the Contact Us form and Type 1 is the Add media form.
                Assert.Contains("{\"Email\":\"rider@example.com\",\"Message\":\"The scores are late\",\"Type\":0}", services.Stored("contactus"));
                Assert.Contains("{\"Email\":\"rider@example.com\",\"Message\":\"Please add Horse Weekly\",\"Type\":1}", services.Stored("contactus"));
                // Exactly two stored lines show that the incomplete first Send posted nothing.
                Assert.Equal(2, services.Stored("contactus").Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
            }

            // Runs after the services process has been disposed and without SERVICES_BASE_URL, so
            // the send fails and an error dialog appears.
            string offline = DeviceRun.Run(home, "tab 5\ntap Contact Us\ntype Email rider@example.com\ntype Message Hello\ntap Send");
            Assert.Contains("dialog: An error has occurred / Your message could not be sent", DeviceRun.After(offline, "tap Send"));
        }
    }
}
