// Stand-in for Syncfusion's Buttons.XForms: SfRadioButton and SfRadioGroup (one radio checked at
// a time, StateChanged on each change), SfButton, SfChip and SfChipGroup. Called members only.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; set; }
    }

    public class SfButton : Button { }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadioButton), Color.Default);
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false,
            propertyChanged: (bindable, oldValue, newValue) => ((SfRadioButton)bindable).StateChanged?.Invoke(bindable, new StateChangedEventArgs { IsChecked = (bool?)newValue }));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event EventHandler<StateChangedEventArgs> StateChanged;
    }

    /// <summary>Keeps one of its radio buttons checked: checking one unchecks the others.</summary>
    public class SfRadioGroup : StackLayout
    {
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is SfRadioButton radio)
                radio.StateChanged += Radio_StateChanged;
        }

        void Radio_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked != true)
                return;
            foreach (var other in Children.OfType<SfRadioButton>().Where(x => x != sender && x.IsChecked == true))
                other.IsChecked = false;
        }
    }

    public class SfChip : View
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public Thickness CornerRadius { get; set; }
        public bool ShowSelectionIndicator { get; set; }
        public Color SelectionIndicatorColor { get; set; }
        public bool ShowCloseButton { get; set; }
        public Color CloseButtonColor { get; set; }
    }

    public class SfChipGroup : ContentView
    {
        /// <summary>
        /// Builds no chips here, whereas Syncfusion's chip group makes a chip for each item of
        /// ItemsSource.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public double ItemHeight { get; set; }
        public Color SelectedChipBackgroundColor { get; set; }
        public Layout<View> ChipLayout { get; set; }

        /// <summary>
        /// Neither event is ever raised in this stub, unlike Syncfusion's chip group, which raises
        /// them on selection and on a chip tap.
        /// </summary>
        public event EventHandler<Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler ChipClicked;
    }
}

namespace Syncfusion.Buttons.XForms.SfChip
{
    public class SelectionChangedEventArgs : EventArgs { }
}
