/*
 * A TabbedPage subclass whose empty constructor adds no members or behavior.
 */
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class TabbedPageCustom : TabbedPage
    {
        public TabbedPageCustom()
        {
        }
    }
}
