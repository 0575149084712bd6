/*
 * A ViewCell subclass whose empty constructor adds no members or behavior.
 */
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class NativeCell : ViewCell
    {
        public NativeCell()
        {
        }
    }
}
