/*
 * Builds a black page for choosing languages inside a CarouselPage, with one toggle row per item,
 * a text header and logo above, and a Continue button below. Each item must be a
 * LanguageCheckItem, because the wrapper reads and writes the item's own IsSelected flag. The
 * selection therefore lives in the objects the caller passed, and GetSelection simply filters
 * them. The caller must call InitializePage before anything appears; until then
 * SetContinueButtonStatus has no button to change. The Continue button starts disabled and is
 * enabled only through SetContinueButtonStatus, and going back is reported through
 * OnBackButtonClicked rather than handled by the page.
 */
using Syncfusion.SfBusyIndicator.XForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class LanguageSelectionPage<T> : ContentPage
    {
        public delegate void BackButtonClicked();
        public event BackButtonClicked OnBackButtonClicked;
        /// <summary>
        /// Rebuilt by each InitializePage call. Its wrappers share state with the items, so
        /// toggling a row changes the caller's item directly.
        /// </summary>
        public List<WrappedSelection<T>> WrappedItems = new List<WrappedSelection<T>>(); // Public so they can access the selected items at the end by the caller
        /// <summary>
        /// Set while the footer is built and null until InitializePage runs, which is why
        /// SetContinueButtonStatus checks it.
        /// </summary>
        private Button ContinueButton;

        public LanguageSelectionPage()
        {

        }

        public void InitializePage(List<T> items)
        {
            this.BackgroundColor = Color.Black;

            var headerLayout = new StackLayout
            {
                BackgroundColor = Color.Black,
                Children =
                {
                    new Label
                    {
                        Text= TranslateExtension.GetStringForCurrentLanguage("languages_selection"),
                        HorizontalTextAlignment=TextAlignment.Center,
                        Margin=new Thickness(35,10,35,30),
                        Scale=1,
                        FontFamily=Device.RuntimePlatform=="iOS"?
                        "Montserrat-Light":"Montserrat-Light.ttf#Montserrat-Light",
                        TextColor=Color.White
                    },


                    new Image
                    {
                        Source=Constants.LogoClaimWhite,
                        WidthRequest=250,
                        Margin=new Thickness(0,25,0,25)
                    }


                }
            };

            var footer = GetFooterLayout();

            // The initializer sets Item before IsSelected, and that order matters because the
            // IsSelected setter casts Item; reversed, the cast would get null and throw. Writing
            // the item's own flag back changes nothing except raising PropertyChanged. An item
            // that is not a LanguageCheckItem makes the cast yield null and throws
            // NullReferenceException.
            WrappedItems = items.Select(item => new WrappedSelection<T> { Item = item, IsSelected = (item as LanguageCheckItem).IsSelected }).ToList();

            var itemTemplate = new DataTemplate(typeof(WrappedItemSelectionTemplate));

            var listview = new ListView()
            {
                ItemsSource = WrappedItems,
                ItemTemplate = itemTemplate,
                Header = headerLayout,
                Footer = footer,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0, 0, 0, 20)
            };

            // A tap flips the flag, whose setter raises PropertyChanged so the row's switch
            // follows. Clearing SelectedItem afterwards lets the same row be tapped again. That
            // reset raises ItemSelected once more with a null item, which the guard below ignores.
            listview.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                var item = (WrappedSelection<T>)e.SelectedItem;
                item.IsSelected = !item.IsSelected;

                ((ListView)sender).SelectedItem = null;

            };


            this.Content = listview;
            Content.BackgroundColor = Color.Black;
        }

        private StackLayout GetFooterLayout()
        {
            // GetContinueButton already stores the button in the field, so this assignment stores
            // the same instance again.
            ContinueButton = GetContinueButton();

            var footerLayout = new StackLayout
            {
                HeightRequest = 150,
                Children =
                {
                    ContinueButton
                }
            };

            // Only non-Android platforms get the tappable Go back label; on Android the system
            // back button reaches OnBackButtonPressed instead.
            if (Device.RuntimePlatform != "Android")
            {
                var goBackLabel = GetGoBackLabel();
                footerLayout.Children.Add(goBackLabel);
            }

            return footerLayout;

        }
        private Button GetContinueButton()
        {

            ContinueButton = new Button
            {
                Text = "Next!",
                BackgroundColor = Constants.RenriNoColor,
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ?
                        "Montserrat-SemiBold" :
                        "Montserrat-SemiBold.ttf#Montserrat-SemiBold",
                Margin = new Thickness(35, 25, 35, 0),
                HeightRequest = 50,
                IsEnabled = false
            };

            ContinueButton.Clicked += ContinueButton_Clicked;
            return ContinueButton;
        }

        private Label GetGoBackLabel()
        {
            var label = new Label
            {
                Text = "Go back!",
                FontFamily = Device.RuntimePlatform == "iOS" ?
                        "Montserrat-Regular" :
                        "Montserrat-Regular.ttf#Montserrat-Regular",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize=14,
                Margin=new Thickness(10,10,10,25),
                TextColor = Color.White,

            };
            var goBackTap = new TapGestureRecognizer();
            // The event is invoked without a null check, so a handler must be attached before the
            // label is tapped, or the tap throws NullReferenceException.
            goBackTap.Tapped += (object sender, EventArgs e) => OnBackButtonClicked();
            label.GestureRecognizers.Add(goBackTap);

            return label;
        }

        protected override bool OnBackButtonPressed()
        {
            // Raises the event only if a handler is attached. Either way the press is reported as
            // handled, so the platform never pops the page itself.
            OnBackButtonClicked?.Invoke();
            return true;// subpage has handled the back press and p will be not propagated further to main app
        }

        public void SetContinueButtonStatus(bool status)
        {
            if (ContinueButton != null)
                ContinueButton.IsEnabled = status;
        }

        #region Events

        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The cast yields a page only when this page's parent is a CarouselPage. Any
                // exception from the move is shown in an alert instead of propagating.
                Helpers.MoveToNextPageInCarouselPage(this.Parent as CarouselPage);
            }
            catch (Exception ex)
            {
                DisplayAlert("An error has occurred", ex.Message, "Close");
            }
        }

        #endregion

        public List<T> GetSelection()
        {
            // Returns the items whose flag is set, in list order. The result is empty if none are
            // selected or if InitializePage was never called.
            return WrappedItems.Where(item => item.IsSelected).Select(wrappedItem => wrappedItem.Item).ToList();
        }

        #region Wrapper classes

        public class WrappedSelection<T1> : INotifyPropertyChanged
        {
            public T1 Item { get; set; }

            public bool IsSelected
            {
                get
                {
                    return (Item as LanguageCheckItem).IsSelected;
                }

                set
                {
                    (Item as LanguageCheckItem).IsSelected = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            /// <summary>
            /// Starting with an empty delegate lets the setter call PropertyChanged without a null
            /// check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
        }

        #endregion
        public class WrappedItemSelectionTemplate : ViewCell
        {
            public WrappedItemSelectionTemplate()
            {
                var label = new Label
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ?
                        "Montserrat-Light" :
                        "Montserrat-Light.ttf#Montserrat-Light"
                };
                label.SetBinding(Label.TextProperty, new Binding("Item.AssociatedLanguage.Name"));
                label.TextColor = Color.White;

                var checkbox = new CustomSwitch();
                checkbox.SetBinding(Switch.IsToggledProperty, new Binding("IsSelected"));

                var layout = new RelativeLayout();
                // Positions are relative to the cell. With a 400-wide cell, the label starts at x
                // 20 and is 340 wide, and the switch starts at x 330 and is 50 wide; both are 10
                // units shorter than the cell.
                layout.Children.Add(label, Constraint.Constant(20), Constraint.Constant(12), Constraint.RelativeToParent(parent => parent.Width - 60), Constraint.RelativeToParent(parent => parent.Height - 10));
                layout.Children.Add(checkbox, Constraint.RelativeToParent(parent => parent.Width - 70), Constraint.Constant(5), Constraint.Constant(50), Constraint.RelativeToParent(parent => parent.Height - 10));



                this.View = layout;
            }
        }
    }
}
