/*
 * Pairs one category with its localized display name and a selection flag backed by the saved
 * category preferences.
 */
namespace ElneVik.Classes
{
    // Declare CheckItem used by the controls
    public class CategoryCheckItem
    {
        public Categories.CategoryTypes CategoryType;
        public string Name => this.CategoryType.ToString().GetStringForCurrentLanguage();
        private bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                // While Name is non-empty, the getter returns the saved preference, not the last
                // value set. With an empty Name it returns false. Because the setter only updates
                // the field, saving must go through SaveCategoryInPreferences.
                if (!string.IsNullOrEmpty(this.Name))
                {
                    _IsSelected = Install.GetCategoryPreferenceValue(this.CategoryType);
                    return _IsSelected;
                }
                else
                {
                    return false;
                }

            }
            set
            {
                _IsSelected = value;
            }
        }

        public void SaveCategoryInPreferences(bool value)
        {
            try
            {
                Install.SetCategoriesPreferenceValue(this.CategoryType, value);
            }
            catch
            {
                throw;
            }

        }
    }
}
