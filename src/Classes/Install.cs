/*
 * Reads and writes the app's saved settings in the Xamarin.Forms Application.Current.Properties
 * dictionary: whether the local database exists, which categories are selected, when data was last
 * updated and last opened, the screen size, and the rating-prompt state. Setters add a key on
 * first use or overwrite it later, then block the caller on SavePropertiesAsync so the value is
 * saved before they return. Getters return a fixed default when a key is absent and otherwise cast
 * the stored object to the type its setter wrote. Saved category selection changes are followed by
 * an update of the analytics user properties.
 */
using static ElneVik.Classes.DDBB;
using ElneVik.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class Install
    {
        /// <summary>
        /// Any exception thrown while checking for the database is reported as false, so a failed
        /// check looks the same as a missing database.
        /// </summary>
        public static bool IsDatabaseCreated
        {
            get
            {
                try
                {
                    return RenriNoDDBB.DoesDatabaseExist();
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// False when the flag was never stored; otherwise the stored object is cast to bool, which
        /// matches what SetCategories writes.
        /// </summary>
        public static bool AreCategoriesCreated
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey(Constants.AreCategoriesCreatedKey))
                {
                    return false;
                }
                object value = false;
                Application.Current.Properties.TryGetValue(Constants.AreCategoriesCreatedKey, out value);
                return (bool)value;
            }
        }

        /// <summary>
        /// Adds the key the first time and overwrites it afterwards, because Add on an existing key
        /// throws; Wait blocks until the properties are saved.
        /// </summary>
        public static void SetCategories(bool areCreated)
        {
            if (!Application.Current.Properties.ContainsKey(Constants.AreCategoriesCreatedKey))
            {
                Application.Current.Properties.Add(Constants.AreCategoriesCreatedKey, areCreated);
            }
            else
            {
                Application.Current.Properties[Constants.AreCategoriesCreatedKey] = areCreated;
            }
            Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
        }

        /// <summary>
        /// Adds or removes one category in the semicolon-separated list of enum names stored under
        /// CategoriesSelected. When nothing is stored yet, selecting writes a list holding only
        /// that category, and deselecting stores and saves nothing. Otherwise the current list is
        /// read, the category is added only if absent or removed only if present, and the whole
        /// list is rewritten, saved and reported to analytics. For example, a stored "X;Y" with Y
        /// deselected becomes "X". Deselecting the last category leaves an empty string, which
        /// reads back as an empty list.
        /// </summary>
        public static void SetCategoriesPreferenceValue(Categories.CategoryTypes CategoryID, bool value)
        {
            try
            {
                List<Categories.CategoryTypes> categoriesType = new List<Categories.CategoryTypes>();

                if (!Application.Current.Properties.ContainsKey(Constants.CategoriesSelected))
                {
                    categoriesType.Add(CategoryID);
                    if (value)
                    {
                        // Enum values are stored by name through ToString so that
                        // GetCategoriesInPreferences can rebuild them with Enum.Parse.
                        Application.Current.Properties.Add(Constants.CategoriesSelected, String.Join(";", categoriesType.Select(x => x.ToString())));

                        Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
                        Analytics.SaveAnalyticsUserProperties();
                    }
                }
                else
                {
                    categoriesType = GetCategoriesInPreferences();
                    if (value)
                    {
                        if (!categoriesType.Contains(CategoryID))
                        {
                            categoriesType.Add(CategoryID);
                        }
                    }
                    else
                    {
                        if (categoriesType.Contains(CategoryID))
                        {
                            categoriesType.Remove(CategoryID);
                        }
                    }

                    Application.Current.Properties[Constants.CategoriesSelected] = String.Join(";", categoriesType.Select(x => x.ToString()));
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
        /// True only when a list is stored and contains the category; an unset key means no
        /// category is selected.
        /// </summary>
        public static bool GetCategoryPreferenceValue(Categories.CategoryTypes CategoryId)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.CategoriesSelected))
                {
                    return false;
                }

                if (GetCategoriesInPreferences().Contains(CategoryId))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Last time user updated the database
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLastTimeUpdatedPreferenceValue()
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.LastTimeUpdated))
                {
                    // A missing value is reported as DateTime.MinValue, the same state
                    // DeleteLastTimeUpdatedPreferenceValue returns the setting to.
                    return DateTime.MinValue;
                }

                object d;
                Application.Current.Properties.TryGetValue(Constants.LastTimeUpdated, out d);
                return (DateTime)d;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Set last time user updated the database
        /// </summary>
        /// <param name="lastTimeUpdated"></param>
        public static void SetLastTimeUpdatedPreferenceValue(DateTime lastTimeUpdated)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.LastTimeUpdated))
                {
                    Application.Current.Properties.Add(Constants.LastTimeUpdated, lastTimeUpdated);
                }
                else
                {
                    Application.Current.Properties[Constants.LastTimeUpdated] = lastTimeUpdated;
                }
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Last time user accessed
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLastTimeAccessedPreferenceValue()
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.LastTimeAccessed))
                {
                    // DateTime.MinValue for a missing value makes UserHasNotAccessedInALongPeriod
                    // treat the user as absent for more than a day.
                    return DateTime.MinValue;
                }

                object d;
                Application.Current.Properties.TryGetValue(Constants.LastTimeAccessed, out d);
                return (DateTime)d;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Set last time user accessed
        /// </summary>
        /// <param name="lastTimeAccessed"></param>
        public static void SetLastTimeAccessedPreferenceValue(DateTime lastTimeAccessed)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.LastTimeAccessed))
                {
                    Application.Current.Properties.Add(Constants.LastTimeAccessed, lastTimeAccessed);
                }
                else
                {
                    Application.Current.Properties[Constants.LastTimeAccessed] = lastTimeAccessed;
                }
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Delete value of last time user update
        /// </summary>
        public static void DeleteLastTimeUpdatedPreferenceValue()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey(Constants.LastTimeUpdated))
                {
                    Application.Current.Properties.Remove(Constants.LastTimeUpdated);
                }
                // Saves even when the key was absent, so repeating the call has no further effect;
                // afterwards GetLastTimeUpdatedPreferenceValue returns DateTime.MinValue.
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns width as the pair's Key and height as its Value, each 0 when not stored; the
        /// stored objects must be ints, as SetScreenResolutionPreferenceValue writes them.
        /// </summary>
        public static KeyValuePair<int, int> GetScreenResolutionPreferences()
        {
            try
            {
                int width = 0;
                int height = 0;
                if (Application.Current.Properties.ContainsKey(Constants.Width))
                {
                    object widthObj;
                    Application.Current.Properties.TryGetValue(Constants.Width, out widthObj);
                    width = (int)widthObj;
                }
                if (Application.Current.Properties.ContainsKey(Constants.Height))
                {
                    object heightObj;
                    Application.Current.Properties.TryGetValue(Constants.Height, out heightObj);
                    height = (int)heightObj;
                }
                return new KeyValuePair<int, int>(width, height);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Cached rate value; -2 marks it as not yet set in this session, distinct from the -1 that
        /// GetRatedValue returns when nothing is stored.
        /// </summary>
        private static int _RateValue = -2;
        /// <summary>
        /// The getter reads through to the stored value until the setter runs and does not fill the
        /// cache itself, so each get before a set reads Properties again. The setter updates the
        /// cache and saves the value in one step.
        /// </summary>
        public static int RateValue
        {
            get
            {
                if (_RateValue != -2)
                    return _RateValue;
                return GetRatedValue();
            }
            set
            {
                _RateValue = value;
                SetRatedValue(value);
            }
        }

        /// <summary>
        /// DateTime.MinValue marks the cache as empty and is also what GetRatedTimeValue returns
        /// when nothing is stored, so a missing time is read again on every get.
        /// </summary>
        private static DateTime _RateTimeValue = DateTime.MinValue;
        public static DateTime RateTimeValue
        {
            get
            {
                if (_RateTimeValue != DateTime.MinValue)
                    return _RateTimeValue;
                return GetRatedTimeValue();
            }
            set
            {
                _RateTimeValue = value;
                SetRatedTimeValue(value);
            }
        }

        /// <summary>
        /// False when the rate value is 0 or has reached RatingNumberOfTimes. Otherwise it is true
        /// only when more than RatingLapseOfDays whole days lie between RateTimeValue and today.
        /// For example, a rate time 10 days before today gives Days 10, which is true when
        /// RatingLapseOfDays is below 10. With nothing stored, the value is -1 and the time is
        /// DateTime.MinValue, so the day gap is very large and only the count comparison decides.
        /// </summary>
        public static bool ShouldRate
        {
            get
            {
                if (RateValue == 0)
                    return false;
                if (RateValue >= Constants.RatingNumberOfTimes)
                    return false;
                if ((DateTime.Today - RateTimeValue).Days > Constants.RatingLapseOfDays)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Writes height before width and saves once after both, so a single blocking save covers
        /// the pair.
        /// </summary>
        public static void SetScreenResolutionPreferenceValue(int width, int height)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.Height))
                {
                    Application.Current.Properties.Add(Constants.Height, height);
                }
                else
                {
                    Application.Current.Properties[Constants.Height] = height;
                }
                if (!Application.Current.Properties.ContainsKey(Constants.Width))
                {
                    Application.Current.Properties.Add(Constants.Width, width);
                }
                else
                {
                    Application.Current.Properties[Constants.Width] = width;
                }
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns -1 when nothing has been stored; a stored object must be an int or the cast
        /// throws.
        /// </summary>
        private static int GetRatedValue()
        {
            try
            {
                int value = -1;
                if (Application.Current.Properties.ContainsKey(Constants.Rated))
                {
                    object valueObj;
                    Application.Current.Properties.TryGetValue(Constants.Rated, out valueObj);
                    return (int)valueObj;
                }
                return value;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Called only from the RateValue setter, after the cache has been updated; adds the key or
        /// overwrites it, then blocks until saved.
        /// </summary>
        private static void SetRatedValue(int value)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.Rated))
                {
                    Application.Current.Properties.Add(Constants.Rated, value);
                }
                else
                {
                    Application.Current.Properties[Constants.Rated] = value;
                }
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when no rate time has been stored.
        /// </summary>
        private static DateTime GetRatedTimeValue()
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.RatedTime))
                {
                    return DateTime.MinValue;
                }

                object d;
                Application.Current.Properties.TryGetValue(Constants.RatedTime, out d);
                return (DateTime)d;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Called only from the RateTimeValue setter, after the cache has been updated.
        /// </summary>
        private static void SetRatedTimeValue(DateTime value)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey(Constants.RatedTime))
                {
                    Application.Current.Properties.Add(Constants.RatedTime, value);
                }
                else
                {
                    Application.Current.Properties[Constants.RatedTime] = value;
                }
                Task.Run(() => Application.Current.SavePropertiesAsync()).Wait();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Splits the stored string on ';' and parses each piece back to a CategoryTypes by name;
        /// an absent key or an empty string gives an empty list. Empty pieces are not removed, so
        /// every piece must be a valid enum name, otherwise Enum.Parse throws and the exception
        /// reaches the caller.
        /// </summary>
        public static List<Categories.CategoryTypes> GetCategoriesInPreferences()
        {
            try
            {
                List<Categories.CategoryTypes> categoryIDs = new List<Categories.CategoryTypes>();

                if (Application.Current.Properties.ContainsKey(Constants.CategoriesSelected))
                {
                    object d;
                    Application.Current.Properties.TryGetValue(Constants.CategoriesSelected, out d);

                    if (!String.IsNullOrEmpty(d.ToString()))
                    {
                        var selected = d.ToString().Split(';');
                        foreach (var str in selected)
                        {
                            var item = (Categories.CategoryTypes)Enum.Parse(typeof(Categories.CategoryTypes), str);
                            categoryIDs.Add(item);
                        }
                        return categoryIDs;
                    }
                }
                return categoryIDs;
            }
            catch
            {
                throw;
            }
        }

        public static void CreateDatabase()
        {
            RenriNoDDBB.CreateDDBB();
        }

        /// <summary>
        /// True when the last recorded access is more than 24 hours before now, counted in
        /// fractional days. For example, 25 hours gives TotalDays of about 1.04 and true, while 23
        /// hours gives about 0.96 and false. With no access stored, the value is DateTime.MinValue,
        /// so the result is true.
        /// </summary>
        public static bool UserHasNotAccessedInALongPeriod()
        {
            //Check when was the last time user accessed
            DateTime lastTimeAccessed = GetLastTimeAccessedPreferenceValue();
            //More than 1 day
            if ((DateTime.Now - lastTimeAccessed).TotalDays > 1)
            {
                return true;
            }
            return false;
        }

        public static void SetBadgeNumber(int number)
        {
        }

        public static void ResetBadgeNumber()
        {
        }
    }
}
