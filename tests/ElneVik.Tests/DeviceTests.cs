/*
 * Checks the first-run flow, a second start and leaving the app by running the device program with
 * short scripts and reading the screens printed after each command.
 */
using Xunit;

namespace ElneVik.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FirstStartShowsTheLicenceNoticeAndTheAppLanguages()
        {
            // A tap on text that is not shown only reports it, so the next taps still move through
            // the carousel, and back returns from page 2 to page 1.
            string output = DeviceRun.Run(DeviceRun.NewHome(), "tap Nonexistent\ntap Continue\ntap Let's go!\nback");

            // The start screen is everything printed before the first echo.
            string first = output.Substring(0, output.IndexOf("> tap Nonexistent"));
            Assert.Contains("== AppLanguageSelection", first);
            Assert.Contains("(o) English", first);
            Assert.Contains("( ) Svenska", first);
            Assert.Contains("[Continue]", first);
            Assert.Contains("Syncfusion licence notice", first);
            Assert.Contains("not on screen: Nonexistent", DeviceRun.After(output, "tap Nonexistent"));
            Assert.Contains("carousel: page 1 of 3", DeviceRun.After(output, "tap Continue"));
            Assert.Contains("carousel: page 2 of 3", DeviceRun.After(output, "tap Let's go!"));
            Assert.Contains("carousel: page 1 of 3", DeviceRun.After(output, "back"));
        }

        [Fact]
        public void SecondStartAfterTheWizardIsNoFirstRun()
        {
            string home = DeviceRun.NewHome();
            // Both runs share one home, so the second start reads what the first run stored and
            // opens straight on the tabs.
            string first = DeviceRun.Run(home, DeviceRun.FirstRunWizard);
            Assert.Contains("tabs: *1:", DeviceRun.After(first, "tap Enjoy Renrino!"));

            string second = DeviceRun.Run(home, "show");
            Assert.DoesNotContain("AppLanguageSelection", second);
            Assert.Contains("tabs: *1:", DeviceRun.After(second, "show"));
        }

        [Fact]
        public void BackOnTheNewsTabAsksAndExitEndsTheApp()
        {
            // The first back is answered with Cancel and the app stays on the tabs; the second is
            // answered with Exit, and the show after it must get no answer.
            string output = DeviceRun.Run(DeviceRun.NewHome(), DeviceRun.FirstRunWizard + "\nback\nanswer Cancel\nback\nanswer Exit\nshow");

            Assert.Contains("dialog: Exit Renrino? / Do you want to exit Renrino? [Exit] [Cancel]", DeviceRun.After(output, "back", 1));
            Assert.Contains("tabs: *1:", DeviceRun.After(output, "answer Cancel"));
            // After Exit the app must print nothing more, not even for the show command that
            // follows.
            int exit = output.IndexOf("> answer Exit\n");
            Assert.True(exit > 0);
            Assert.Equal("", output.Substring(exit + "> answer Exit\n".Length).Trim());
        }
    }
}
