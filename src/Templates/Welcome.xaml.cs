/*
 * Builds a first-run carousel of three swipeable pages: an intro page, a language picker and a
 * category picker. The constructor adds the intro page, then AddLanguagesPage adds the language
 * page and calls AddCategoriesPage, so the category page always comes last. Check events on the
 * language items turn the language page's continue button on or off. Both selection pages share
 * one back handler. Finishing on the category page needs at least one language and one category
 * selected; it then calls Install.SetCategories(true), pops the modal and raises OnPageClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneVik.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneVik.Templates
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class Welcome : CarouselPage
  {
    public delegate void OnPageClose (EventArgs e);
    /// <summary>
    /// Raised with a null argument, so handlers must not read the EventArgs.
    /// </summary>
    public event OnPageClose OnPageClosed;

    public Categories SelectedCategories = new Categories();

    /// <summary>
    /// Set while the constructor builds the pages; the event handlers below read these fields, so
    /// they rely on both pages having been built.
    /// </summary>
    LanguageSelectionPage<LanguageCheckItem> LanguagesPage;
    CategorySelectionPage<CategoryCheckItem> CategoriesPage;

    public Welcome ()
    {
      try
      {
        WelcomePage welcome = new WelcomePage ();
        if (Device.RuntimePlatform == Device.Android)
          NavigationPage.SetHasNavigationBar (welcome, false);
        Children.Add (welcome);

        // Also adds the category page, so after this call Children holds the intro, language and
        // category pages in that order.
        AddLanguagesPage ();

        InitializeComponent ();
        Analytics.LogPageView ("WelcomePage");

        if (Device.RuntimePlatform == Device.Android)
          NavigationPage.SetHasNavigationBar (this, false);
      }
      catch (Exception ex)
      {
        // Catches failures from building any page, including those rethrown by the Add methods.
        // The alert is not awaited, and pages added before the failure stay in the carousel.
        DisplayAlert ("An error has occurred", ex.Message, "Cancel");
      }
    }

    void AddLanguagesPage ()
    {
      try
      {
        Languages languages = new Languages ();
        languages.GetDefaultLanguages ();

        List<LanguageCheckItem> checks = new List<LanguageCheckItem>();
        // Used only to decide whether to preselect a default language.
        List<String> preferences = Languages.GetLanguagesInPreferences ();

        LanguagesPage = new LanguageSelectionPage<LanguageCheckItem>()
        {
          Title = "Select your prefered languages",
          BackgroundColor = Color.Black
        };
        LanguagesPage.OnBackButtonClicked += HandleBackButtonClicked;

        foreach (Language lang in languages)
        {
          LanguageCheckItem item = new LanguageCheckItem ()
          {
            AssociatedLanguage = lang
          };
          item.OnLanguageCheckItemChecked += languageCheckItem_OnLanguageCheckItemChecked;
          checks.Add (item);
        }

        // With no stored preferences, the language whose Id lowercases to "en" (for example "EN")
        // starts checked, so the user can continue without choosing.
        if (preferences.Count == 0)
        {
          checks.FirstOrDefault (x => x.AssociatedLanguage.Id.ToLower () == "en").IsSelected = true;
        }

        LanguagesPage.InitializePage (checks);

        if (Device.RuntimePlatform == Device.Android)
          NavigationPage.SetHasNavigationBar (LanguagesPage, false);
        Children.Add (LanguagesPage);

        AddCategoriesPage ();
      }
      catch
      {
        throw;
      }
    }

    void languageCheckItem_OnLanguageCheckItemChecked (LanguageCheckItem i, EventArgs e)
    {
      try
      {
        // Recounts the whole selection on every check event. One or more checked items enables
        // continue, and zero disables it.
        if (LanguagesPage.GetSelection ().Count (x => x.IsSelected) > 0)
        {
          LanguagesPage.SetContinueButtonStatus (true);
        }
        else
        {
          LanguagesPage.SetContinueButtonStatus (false);
        }
      }
      catch (Exception ex)
      {
        DisplayAlert ("An error has occurred", ex.Message, "Continue");
      }
    }

    void AddCategoriesPage ()
    {
      try
      {
        // A fixed list of five category types in which only OtherNews starts selected. The finish
        // check therefore passes by default unless the user unchecks it.
        CategoriesPage = new CategorySelectionPage<CategoryCheckItem> (
          new List<CategoryCheckItem> ()
          {
            new CategoryCheckItem ()
            {
              CategoryType = Categories.CategoryTypes.Dressage
            },

            new CategoryCheckItem ()
            {
              CategoryType = Categories.CategoryTypes.Jumping
            },

            new CategoryCheckItem ()
            {
              CategoryType = Categories.CategoryTypes.OtherDisciplines
            },

            new CategoryCheckItem ()
            {
              CategoryType = Categories.CategoryTypes.OtherNews,
              IsSelected = true
            },

            new CategoryCheckItem ()
            {
              CategoryType = Categories.CategoryTypes.Auctions
            }
          })
        {
          Title = "Select your categories",
          BackgroundColor = Color.Black
        };

        CategoriesPage.Content.BackgroundColor = Color.Black;
        CategoriesPage.OnFinishButtonClicked += CategoriesPage_OnFinishButtonClicked;
        CategoriesPage.OnBackButtonClicked += HandleBackButtonClicked;

        if (Device.RuntimePlatform == Device.Android)
          NavigationPage.SetHasNavigationBar (CategoriesPage, false);

        Children.Add (CategoriesPage);
      }
      catch
      {
        throw;
      }
    }

    void CategoriesPage_OnFinishButtonClicked (CategorySelectionPage<CategoryCheckItem> i, EventArgs e)
    {
      try
      {
        // Both pages are checked again here because the user can swipe back and uncheck items. For
        // example, with zero languages checked the alert is shown and the modal stays open.
        if (LanguagesPage.GetSelection ().Count (x => x.IsSelected) > 0
          && CategoriesPage.GetSelection ().Count (x => x.IsSelected) > 0)
        {
          Install.SetCategories (true);

          // The pop is not awaited, so OnPageClosed may fire before the modal has finished
          // closing.
          Navigation.PopModalAsync ();
          OnPageClosed?.Invoke (null);
        }
        else
        {
          DisplayAlert ("At least one language and one category should be selected", "So we can start crawling you must choose, at least, one language and one category", "Cancel");
        }
      }
      catch (Exception ex)
      {
        DisplayAlert ("An error has occurred", ex.Message, "Close");
      }
    }

    void HandleBackButtonClicked ()
    {
      // Shared by both selection pages; it passes this carousel to the helper so it steps back one
      // page.
      Helpers.MoveToPreviousPageInCarouselPage (this);
    }
  }
}
