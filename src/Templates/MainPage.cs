using System.Linq;
using ElneVik.Classes;

namespace ElneVik.Templates
{
    /// <summary>
    /// The tabs: News, Scores, Search, Favourites and Settings. News is the first tab, where Back
    /// on the other tabs returns.
    /// </summary>
    public class MainPage : TabbedPageCustom
    {
        public MainPage(NewsPage.NewsPageMode mode)
        {
            Children.Add(new NewsPage(NewsPage.NewsPageMode.AllItems, "News", true));
            Children.Add(new NewsPage(NewsPage.NewsPageMode.Live, "Scores", true));
            Children.Add(new NewsPage(NewsPage.NewsPageMode.Search, "Search", false));
            Children.Add(new NewsPage(NewsPage.NewsPageMode.Favourites, "Favorites", true));
            Children.Add(new Settings());

            CurrentPage = Children.OfType<NewsPage>().First(x => x.PageMode == mode);
        }

        /// <summary>
        /// A list tab loads its items when it is selected.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            (CurrentPage as NewsPage)?.Refresh();
        }
    }
}
