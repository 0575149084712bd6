/*
 * Supplies the group header template for a grouped list: each time the template is used it builds
 * a new Grid holding one centred Label whose text follows the group's Key.
 */
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class GroupingCellTemplate
    {
        /// <summary>
        /// Public and mutable, so any caller can read or change this shared height value.
        /// </summary>
        public static int GroupResultHeight = 40;

        public static DataTemplate GetTemplate()
        {
            try
            {
                return new DataTemplate(() =>
                {
                    var view = new Grid
                    {
                        BackgroundColor = Color.FromHex("#000"),
                        Margin = new Thickness(0, 5, 0, 10)
                    };

                    var textCells = new Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5, 3, 0, 0),
                        FontFamily = Constants.FontFamilyBold,
                        TextColor = Constants.RenriNoColor
                    };
                    // Binds to the Key property of whatever group object becomes the header's
                    // binding context.
                    textCells.SetBinding(Label.TextProperty, new Binding("Key"));
                    view.Children.Add(textCells);

                    return view;
                });
            }
            catch
            {
                throw;
            }

        }
    }
}
