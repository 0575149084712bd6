using System;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    /// <summary>
    /// The <see cref="CustomDataTemplateSelector"/> selects an <see cref="DataTemplate"/> for the list item based on the underlying type.
    /// </summary>
    public class CustomDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is built once per selector instance and reused for every item of its type.
        /// </summary>
        readonly DataTemplate NewsTemplate = new DataTemplate(() => NewsCellTemplate.GetTemplate());
        readonly DataTemplate LiveTemplate = new DataTemplate(() => LiveViewCellTemplate.GetTemplate());
        readonly DataTemplate AdvertisingTemplate = new DataTemplate(() => AdvertisingCellTemplate.GetTemplate());

        /// <param name="container">The BindableObject where the item will be added. This can be used to get the root page.</param>
        /// <returns>Returns the template matching the item's type, or null if there is none.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // Types are matched exactly, so subclasses do not match. Because Live is checked
                // as its own type, it gets its own template rather than the news one.
                if (item.GetType() == typeof(Feed))
                {
                    return NewsTemplate;
                }
                else if(item.GetType() == typeof(Live))
                {
                    return LiveTemplate;
                }
                else if(item.GetType() == typeof(AdvertisingPost))
                {
                    return AdvertisingTemplate;
                }
            }
            catch (Exception ex)
            {
                // A null item throws here. The exception is written to the console and the method
                // returns null.
                Console.WriteLine(ex.Message);
            }
            // Null is also returned for any other item type.
            return null;
        }
    }
}
