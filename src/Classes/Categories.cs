/*
 * A list of category enum values, filled either from the user's saved category preferences or with
 * every defined category.
 */
using ElneVik.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneVik.Classes
{
    public class Categories : List<Categories.CategoryTypes>
    {

        public enum CategoryTypes
        {
            Dressage,
            Jumping,
            OtherDisciplines,
            OtherNews,
            Auctions
        }

        /// <summary>
        /// Replaces the contents with the saved categories. Clear runs only after the read
        /// succeeds, so if Install throws, the list stays as it was and the exception is rethrown.
        /// </summary>
        public void GetCategoriesFromPreferences()
        {
            try
            {
                List<CategoryTypes> preferenceCategories = Install.GetCategoriesInPreferences();
                this.Clear();
                this.AddRange(preferenceCategories);
            }
            catch
            {
                throw;
            }

        }

        public void GetAllPossibleCategories()
        {
            this.Clear();
            // Adds the five enum values in declaration order, Dressage through Auctions.
            foreach (CategoryTypes cat in Enum.GetValues(typeof(CategoryTypes)).Cast<CategoryTypes>())
            {
                this.Add(cat);
            }
        }
    }
}
