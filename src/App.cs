using ElneVik.Classes;
using ElneVik.Templates;
using Xamarin.Forms;

namespace ElneVik
{
    /// <summary>
    /// First run: the app language, then the welcome wizard, then the news. Later starts go
    /// straight to the news.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            if (!Install.AreCategoriesCreated)
            {
                var languageSelection = new AppLanguageSelection();
                languageSelection.OnPageClosed += AppLanguageSelection_OnPageClosed;
                MainPage = languageSelection;
            }
            else
            {
                MainPage = new MainPage(NewsPage.NewsPageMode.AllItems);
            }
        }

        void AppLanguageSelection_OnPageClosed(System.EventArgs e)
        {
            var welcome = new Welcome();
            welcome.OnPageClosed += Welcome_OnPageClosed;
            MainPage = welcome;
        }

        void Welcome_OnPageClosed(System.EventArgs e)
        {
            Analytics.LogInstall();
            MainPage = new MainPage(NewsPage.NewsPageMode.AllItems);
        }
    }
}
