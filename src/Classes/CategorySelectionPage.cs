/*
 * Shows a scrolling list of categories, each row a label and a switch, under a logo and
 * instruction header and above a continue footer. Each CategoryCheckItem is wrapped in a
 * WrappedSelection whose IsSelected reads and writes the saved preferences. Every toggle, by
 * switch or by row tap, is therefore persisted at once, not when the user continues. The continue
 * button raises OnFinishButtonClicked, and GetSelection then yields the checked items. The back
 * button and, off Android, a Go back label both raise OnBackButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElneVik.Classes
{
    public class CategorySelectionPage<T> : ContentPage
    {
        public delegate void FinishButtonClicked(CategorySelectionPage<T> i, EventArgs e);
        public event FinishButtonClicked OnFinishButtonClicked;

        public delegate void BackButtonClicked();

        public event BackButtonClicked OnBackButtonClicked;

        /// <summary>
        /// DrawControls replaces this with one wrapper per item, in the order of the list given to
        /// the constructor.
        /// </summary>
        public List<WrappedSelection<CategoryCheckItem>> WrappedItems = new List<WrappedSelection<CategoryCheckItem>>();

        public CategorySelectionPage(List<CategoryCheckItem> items)
        {
            DrawControls(items);
        }

        void DrawControls(List<CategoryCheckItem> items)
        {
            StackLayout header = new StackLayout();

            // On iOS the font is named by family. Elsewhere it uses the file#family form
            // Xamarin.Forms uses for Android asset fonts.
            Label infoLabel = new Label()
            {
                Text = "choose_categories".GetStringForCurrentLanguage(),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(35, 10, 35, 30),
                Scale = 1,
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light"
            };

            Image logo = new Image()
            {
                Source = Constants.LogoClaimWhite,
                WidthRequest = 250,
                Margin = new Thickness(0, 25, 0, 25)
            };

            header.Children.Add(logo);
            header.Children.Add(infoLabel);

            StackLayout footer = GetFooterLayout();

            Install.GetCategoriesInPreferences();

            // Setting IsSelected in the initializer goes through the wrapper's setter. Building
            // the list therefore writes each item's current value back to preferences and raises
            // PropertyChanged.
            WrappedItems = (from item in items
                            select new WrappedSelection<CategoryCheckItem>()
                            {
                                Item = item,
                                IsSelected = item.IsSelected

                            }).ToList();

            ListView itemsListView = new ListView();
            itemsListView.ItemsSource = WrappedItems;
            itemsListView.ItemTemplate = new DataTemplate(typeof(WrappedItemSelectionTemplate));
            itemsListView.Header = header;
            itemsListView.Footer = footer;
            itemsListView.SeparatorVisibility = SeparatorVisibility.None;

            // A row tap flips the wrapper, which saves the preference, and then clears the
            // selection so the same row can be tapped again. Clearing raises ItemSelected with
            // null, which the check below ignores.
            itemsListView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                // This cast matches the list's element type only when T is CategoryCheckItem.
                var item = (WrappedSelection<T>)e.SelectedItem;
                item.IsSelected = !item.IsSelected;

                ((ListView)sender).SelectedItem = null;
            };
            Content = itemsListView;
        }

        /// <summary>
        /// Returning true consumes the back press, so the page stays open unless an
        /// OnBackButtonClicked subscriber navigates away.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackButtonClicked?.Invoke();
            return true;
        }

        StackLayout GetFooterLayout()
        {

            Button button = GetContinueButton();
            StackLayout footerLayout = new StackLayout { HeightRequest = 100 };
            footerLayout.Children.Add(button);

            // Only non-Android platforms get the Go back label; on Android the back button reaches
            // OnBackButtonPressed.
            if (Device.RuntimePlatform != Device.Android)
            {
                Label goBack = GetGoBackLabel();
                footerLayout.Children.Add(goBack);
            }

            return footerLayout;
        }

        Button GetContinueButton()
        {
            Button button = new Button
            {
                Text = "Enjoy Renrino!",
                BackgroundColor = Constants.RenriNoColor,
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-SemiBold" : "Montserrat-SemiBold.ttf#Montserrat-SemiBold",
                Margin = new Thickness(35, 25, 35, 0)
            };

            button.Clicked += ContinueButton_Clicked;

            return button;

        }

        Label GetGoBackLabel()
        {
            Label goBackLabel = new Label
            {
                Text = "Go back!",
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                FontSize = 14,
                TextColor = Color.White,
                Margin = new Thickness(10, 10, 10, 25)
            };

            TapGestureRecognizer backGestureRecognizer = new TapGestureRecognizer();
            backGestureRecognizer.Tapped += (sender, e) =>
            {
                OnBackButtonClicked?.Invoke();
            };

            goBackLabel.GestureRecognizers.Add(backGestureRecognizer);
            return goBackLabel;
        }

        void ContinueButton_Clicked(object sender, System.EventArgs e)
        {
            // Handle Selected here
            if (OnFinishButtonClicked != null)
            {
                OnFinishButtonClicked(this, e);
            }
        }

        /// <summary>
        /// Each assignment here and in SelectNone goes through the wrapper setter, so every
        /// category is saved to preferences as it changes.
        /// </summary>
        void SelectAll()
        {
            foreach (var item in WrappedItems)
            {
                item.IsSelected = true;
            }
        }

        void SelectNone()
        {
            foreach (var item in WrappedItems)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Reads IsSelected through each wrapper, and so from preferences, keeping the
        /// constructor's item order.
        /// </summary>
        public List<CategoryCheckItem> GetSelection() => WrappedItems.Where(item => item.IsSelected).Select(wrappedItem => wrappedItem.Item).ToList();


        /// <summary>
        /// Item is used through as CategoryCheckItem, so the selection has no storage of its own
        /// and follows that item's preference.
        /// </summary>
        public class WrappedSelection<T> : INotifyPropertyChanged
        {

            public T Item { get; set; }
            public bool IsSelected
            {
                get { return (Item as CategoryCheckItem).IsSelected; }
                set
                {
                    (Item as CategoryCheckItem).IsSelected = value;
                    (Item as CategoryCheckItem).SaveCategoryInPreferences(value);
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            /// <summary>
            /// Starting from an empty delegate lets the setter raise PropertyChanged with no
            /// subscribers and without a null check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
        }

        public class WrappedItemSelectionTemplate : ViewCell
        {

            public WrappedItemSelectionTemplate()
            {


                var itemLabel = new Label()
                {
                    FontFamily = "Montserrat-Light.ttf#Montserrat-Light",
                    TextColor = Color.White
                };
                itemLabel.SetBinding(Label.TextProperty, "Item.Name");


                var switcher = new CustomSwitch();
                // IsToggled binds two-way by default, so flipping the switch calls the wrapper
                // setter and saves the preference.
                switcher.SetBinding(Switch.IsToggledProperty, "IsSelected");


                RelativeLayout layout = new RelativeLayout();


                layout.Children.Add(
                    itemLabel,
                    Constraint.Constant(20),
                    Constraint.Constant(12),
                    Constraint.RelativeToParent((p) => { return p.Width - 60; }),
                    Constraint.RelativeToParent((p) => { return p.Height - 10; }));

                // The switch starts 70 units from the right edge and is 50 wide: in a 400-wide
                // cell it spans x 330 to 380.
                layout.Children.Add(
                    switcher,
                    Constraint.RelativeToParent((p) => { return p.Width - 70; }),
                    Constraint.Constant(5),
                    Constraint.Constant(50),
                    Constraint.RelativeToParent((p) => { return p.Height - 10; }));



                View = layout;


            }

        }


    }
}
