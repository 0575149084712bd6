/*
 * Declares a three-member contract over Xamarin.Forms colors and views; both setters take an
 * optional flag that defaults to false.
 */
using Xamarin.Forms;

namespace CustomContextActions.Dependency
{
    public interface ICustomContextActionsManager
    {
        void RestoreContextActionsViews();
        void SetCustomBackgroundColor(Color color, bool isForDestructive = false);
        void SetCustomView(View view, bool isForDestructive = false);
    }

}
