/*
 * Stores the app's language choices in Application.Current.Properties: a semicolon-separated list
 * of language IDs under LanguagesSelected and a single app language code under
 * AppLanguagesSelected. Languages is a list of Language that can also be loaded with the default
 * set from Constants. LanguageCheckItem ties one Language to a selectable item whose IsSelected
 * reads and writes that stored list and raises an event on each change. Writes that save block
 * until SavePropertiesAsync finishes and are followed by an analytics user-property update.
 */
using ElneVik.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class Languages : List<Language>
    {
        /// <summary>
        /// Clears the list before AddRange, so repeated calls replace the contents instead of
        /// duplicating them.
        /// </summary>
        public void GetDefaultLanguages()
        {
            this.Clear();
            this.AddRange(Constants.DefaultLanguages);
        }


        #region Preferences

        /// <summary>
        /// RemoveEmptyEntries drops blank pieces, so "en;;fr" yields just "en" and "fr"; a missing
        /// key or an empty stored string gives an empty list.
        /// </summary>
        public static List<string> GetLanguagesInPreferences()
        {
            try
            {
                List<string> languageIDs = new List<string>();

                if (Application.Current.Properties.ContainsKey(Constants.LanguagesSelected))
                {
                    object d;
                    Application.Current.Properties.TryGetValue(Constants.LanguagesSelected, out d);

                    if (!string.IsNullOrEmpty(d.ToString()))
                    {
                        return d.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                }
                return languageIDs;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds or removes one ID, following the same pattern as category selection in Install.
        /// With no key stored, selecting writes just that ID and deselecting stores nothing.
        /// Otherwise the stored list is parsed, the ID is added only if missing or removed only if
        /// present, and the list is rejoined with ';', saved and reported to analytics. For
        /// example, "en;fr" with "fr" deselected becomes "en". Parsing here uses a plain Split, so
        /// empty pieces are kept when the list is rewritten.
        /// </summary>
        public static void SetLanguagePreferenceValue(string LanguageId, bool value)
        {
            try
            {
                List<string> languageIDs = new List<string>();

                if (!Application.Current.Properties.ContainsKey(Constants.LanguagesSelected))
                {
                    languageIDs.Add(LanguageId);
                    if (value)
                    {
                        Application.Current.Properties.Add(Constants.LanguagesSelected, string.Join(";", languageIDs));
                        Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
                        Analytics.SaveAnalyticsUserProperties();
                    }
                }
                else
                {
                    object d;
                    Application.Current.Properties.TryGetValue(Constants.LanguagesSelected, out d);

                    if (!string.IsNullOrEmpty(d.ToString()))
                    {
                        languageIDs = d.ToString().Split(';').ToList();
                    }
                    else
                    {
                        languageIDs = new List<string>();
                    }

                    if (value)
                    {
                        if (!languageIDs.Contains(LanguageId))
                        {
                            languageIDs.Add(LanguageId);
                        }
                    }
                    else
                    {
                        if (languageIDs.Contains(LanguageId))
                        {
                            languageIDs.Remove(LanguageId);
                        }
                    }

                    Application.Current.Properties[Constants.LanguagesSelected] = string.Join(";", languageIDs);
                    Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
                    Analytics.SaveAnalyticsUserProperties();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True only when a stored list, split the same way as GetLanguagesInPreferences, contains
        /// exactly this ID; List.Contains compares strings with case-sensitive equality.
        /// </summary>
        public static bool GetLanguagePreferenceValue(string LanguageId)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.LanguagesSelected))
                {
                    return false;
                }

                object d;
                Application.Current.Properties.TryGetValue(Constants.LanguagesSelected, out d);

                if (!string.IsNullOrEmpty(d.ToString()))
                {
                    List<string> languageIDs = d.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

                    if (languageIDs.Contains(LanguageId))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The stored string is returned unchanged, with no check that it is a two-letter code.
        /// </summary>
        public static string GetAppLanguagesInPreferences()
        {
            try
            {
                //When user doesn't select any language, just select English by default
                string language = "en";

                if (Application.Current.Properties.ContainsKey(Constants.AppLanguagesSelected))
                {
                    object d;
                    Application.Current.Properties.TryGetValue(Constants.AppLanguagesSelected, out d);

                    if (!string.IsNullOrEmpty(d.ToString()))
                    {
                        return d.ToString();
                    }
                }
                return language;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Both branches save and update analytics; they differ only in Add versus the indexer,
        /// because Add throws on an existing key.
        /// </summary>
        public static void SetAppLanguagePreferenceValue(string languageTwoLetterCode)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.AppLanguagesSelected))
                {
                    Application.Current.Properties.Add(Constants.AppLanguagesSelected, languageTwoLetterCode);
                    Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
                    Analytics.SaveAnalyticsUserProperties();
                }
                else
                {
                    Application.Current.Properties[Constants.AppLanguagesSelected] = languageTwoLetterCode;
                    Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
                    Analytics.SaveAnalyticsUserProperties();
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }

    /// <summary>
    /// Wraps one Language for a selectable list; the selection state is not kept in the object but
    /// is read from and written to preferences through Languages.
    /// </summary>
    public class LanguageCheckItem
    {
        public LanguageCheckItem()
        {
        }

        #region Fields and Variables

        /// <summary>
        /// Handlers receive the item itself and a null EventArgs.
        /// </summary>
        public delegate void LanguageCheckItemChecked(LanguageCheckItem i, EventArgs e);
        public event LanguageCheckItemChecked OnLanguageCheckItemChecked;

        #endregion

        #region Properties
        /// <summary>
        /// The getter reads preferences on every call, so it reflects changes made elsewhere, and
        /// it returns false with no AssociatedLanguage. The setter saves first and then raises the
        /// event, so handlers that read IsSelected see the new value.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (AssociatedLanguage != null)
                {
                    return Languages.GetLanguagePreferenceValue(AssociatedLanguage.Id);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                //Update the preferences with the language ID
                SaveLanguangeInPreferences(value);
                // Raise the Event
                if (OnLanguageCheckItemChecked != null)
                {
                    OnLanguageCheckItemChecked(this, null);
                }
            }
        }

        public Language AssociatedLanguage { get; set; }
        #endregion

        #region Screen Methods

        /// <summary>
        /// Passes the associated language's Id, so a null AssociatedLanguage throws here before any
        /// event is raised.
        /// </summary>
        private void SaveLanguangeInPreferences(bool value)
        {
            try
            {
                Languages.SetLanguagePreferenceValue(this.AssociatedLanguage.Id, value);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
