// Stand-in for Syncfusion's SfPullToRefresh.XForms: shows its PullableContent and raises Refreshing
// when the device's `pull` reaches it while it is enabled.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { Push, SlideOnTop }

    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false);

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public Color ProgressStrokeColor { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }
        public TransitionType TransitionMode { get; set; }
        public View PullableContent { get => Content; set => Content = value; }

        public event EventHandler Refreshing;

        /// <summary>A finger pulling the content down.</summary>
        public bool Pull()
        {
            if (!IsEnabled)
                return false;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
