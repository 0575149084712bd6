// Stand-in for Syncfusion's SfPopupLayout.XForms: Show puts the content of PopupView.ContentTemplate
// over the app (with a Close button in its header when ShowCloseButton) until Dismiss, which raises
// Closed. The device stand-in shows the open popup above the app's pages.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupStyle
    {
        public Color HeaderBackgroundColor { get; set; }
        public Color AcceptButtonBackgroundColor { get; set; }
        public double CornerRadius { get; set; }
        public Color BorderColor { get; set; }
        public Color OverlayColor { get; set; }
    }

    public class PopupView : ContentView
    {
        public PopupStyle PopupStyle { get; } = new PopupStyle();
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool IsFullScreen { get; set; }
        public double HeaderHeight { get; set; }
        public bool ShowCloseButton { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public class SfPopupLayout : ContentView
    {
        /// <summary>The popup now shown over the app, if any.</summary>
        public static SfPopupLayout Open { get; private set; }

        public PopupView PopupView { get; } = new PopupView();

        public event EventHandler Closed;

        public void Show(bool isFullScreen = false)
        {
            var layout = new StackLayout();
            if (PopupView.ShowHeader && PopupView.ShowCloseButton)
            {
                var close = new Button { Text = "Close" };
                close.Clicked += (s, e) => Dismiss();
                layout.Children.Add(close);
            }
            if (PopupView.ContentTemplate?.CreateContent() is View content)
                layout.Children.Add(content);
            PopupView.Content = layout;
            Content = PopupView;
            Open = this;
        }

        public void Dismiss()
        {
            if (Open != this)
                return;
            Open = null;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.XForms.Android.PopupLayout
{
    public static class SfPopupLayoutRenderer
    {
        public static void Init() { }
    }
}
