/*
 * Defines the live-event feed item and the code that renders it in a list. Live derives EndDate
 * and Status from its dates. LiveViewCellTemplate builds a NativeCell whose labels, images and
 * status badge bind by property name to Title, Status, Location, PublicationDate, EndDate,
 * ImageURL and Favourite on the bound item. StatusConverter turns the Status text into the badge
 * colour, so its case strings must match those Live.Status returns. ImageOpacityConverter maps a
 * read flag to an opacity.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;

namespace ElneVik.Classes
{
    /// <summary>
    /// Its FeedHeight is the height request the cell template gives its outer grid.
    /// </summary>
    public class Live : Feed
    {
        public const int FeedHeight = 75;
        public string InnerType = "Live Event";

        private DateTime _EndDate;
        public DateTime EndDate
        {
            get
            {
                // An unset end date is still DateTime.MinValue, so the end falls back to the
                // start; a one-day event then starts and ends on its publication date.
                if (_EndDate == DateTime.MinValue)
                {
                    return this.PublicationDate;
                }
                else
                {
                    return _EndDate;
                }
            }

            set => _EndDate = value;
        }

        private string _Location;

        public string Location
        {
            get => _Location;

            set => _Location = value;
        }
        /// <summary>
        /// Recomputed from today's date on every read, never stored. With today as the 10th, a
        /// start on the 12th gives "Upcoming". A start on the 8th with an end on the 9th gives
        /// "Current", because the end is compared against yesterday. An end on the 8th gives "",
        /// which StatusConverter turns black.
        /// </summary>
        public string Status
        {
            get
            {
                string status = "";
                if (this.PublicationDate.Date > DateTime.Today.Date)
                {
                    status = "Upcoming";
                }
                else if ((this.EndDate.Date >= DateTime.Today.AddDays(-1).Date))
                {
                    status = "Current";
                }

                return status;
            }
        }

    }

    public class FullScreenEnabledWebView : WebView
    {
        public FullScreenEnabledWebView()
        {
        }
    }

    /// <summary>
    /// Binding paths in this template resolve against whatever item is set as the cell's
    /// BindingContext; Status, Location and EndDate come from Live.
    /// </summary>
    public class LiveViewCellTemplate
    {
        /// <summary>
        /// The outer grid has a 74-high card row over a 5-high strip row. The card splits into a
        /// 50-wide image column and a text column. The text column stacks the title and badge, then
        /// location, then dates.
        /// </summary>
        public static NativeCell GetTemplate()
        {
            try
            {
                #region Cell Template
                var nativeCell = new NativeCell();

                Grid gridFullContent = new Grid()
                {
                    RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition(){ Height = 74},
                    new RowDefinition(){ Height= 5 },
                },
                    BackgroundColor = Color.FromHex("#444444"),
                    HeightRequest = Live.FeedHeight

                };

                #region Time and location

                
                // Main Grid
                var gridCardContent = new Grid
                {
                    BackgroundColor = Color.Black,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HeightRequest = 74

                };
                gridCardContent.RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition(){ Height = 74},
                };

                gridCardContent.ColumnDefinitions = new ColumnDefinitionCollection() {
                    new ColumnDefinition(){ Width = 50 },
                    new ColumnDefinition()
                };
                #region Live Image
                AddLiveImage(gridCardContent);
                #endregion

                Grid gridCardContentBasic = new Grid
                {
                    VerticalOptions = LayoutOptions.End,
                    Padding = new Thickness(5, 0, 5, 5)

                };

                #region Grid Rows
                gridCardContentBasic.RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition {Height = 30},
                    new RowDefinition {Height = 13},
                    new RowDefinition {Height = 13},
                    new RowDefinition()
                };

                // The background and border are both bound to Status through StatusConverter, so
                // the badge colour follows the status text.
                var statusBoxBorder = new SfBorder
                {
                    CornerRadius = new Thickness(0, 0, 10, 10),
                    BorderWidth = 1,
                    HorizontalOptions = LayoutOptions.End
                };
                statusBoxBorder.SetBinding(SfBorder.BackgroundColorProperty, new Binding("Status") { Converter = new StatusConverter() });
                statusBoxBorder.SetBinding(SfBorder.BorderColorProperty, new Binding("Status") { Converter = new StatusConverter() });

                #endregion

                var gridCardTittle = new Grid();
                // The title column takes the leftover width while the badge column sizes to the
                // badge. A long title is therefore cut by TailTruncation instead of pushing the
                // badge out.
                gridCardTittle.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition() {  },
                new ColumnDefinition() { Width = GridLength.Auto }
                };

                var titleLabel = new Label()
                {
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Bold" : "Montserrat-Bold.ttf#Montserrat-Bold",
                    TextColor = Color.White,
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                gridCardTittle.Children.Add(titleLabel, 0, 0);

                var statusLabel = new Label()
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                    TextColor = Color.White,
                    FontSize = 9,
                    Margin = new Thickness(3, 1, 3, 3),
                };
                statusLabel.SetBinding(Label.TextProperty, "Status");
                statusBoxBorder.Content = statusLabel;


                gridCardTittle.Children.Add(statusBoxBorder, 1, 0);

                // Rows of gridCardContentBasic: title and badge in the 30-high row 0, location in
                // row 1 and dates in row 2, both 13 high.
                gridCardContentBasic.Children.Add(gridCardTittle, 0, 0);
                AddLocationLiveCard(gridCardContentBasic, 0, 1);
                AddDateAndStatusLiveEvent(gridCardContentBasic, 0, 2);

                // Column 1 puts the text block to the right of the 50-wide image column.
                gridCardContent.Children.Add(gridCardContentBasic, 1, 0);

                // This fills the 5-high second row of the outer grid as a coloured strip under the
                // card.
                StackLayout stackBorderRight = new StackLayout
                {
                    BackgroundColor = Color.Pink,
                    MinimumHeightRequest = 5
                };
                gridFullContent.Children.Add(gridCardContent, 0, 0);
                gridFullContent.Children.Add(stackBorderRight, 0, 1);

                // The layout is wrapped in a ContentView that becomes the cell's View; a caller
                // takes the returned cell as its template.
                nativeCell.View = new ContentView
                {
                    Content = gridFullContent
                };
                #endregion
                #endregion

                return nativeCell;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stacks the event image over the favourite heart in a two-row grid and puts it in cell
        /// (0,0) of the given grid, the card's image column.
        /// </summary>
        private static void AddLiveImage(Grid gridItems)
        {
            Grid gridInside = new Grid {
                Padding = 3,
                Margin =new Thickness(8,0,0,0)
        };

            gridInside.RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition(),
                    new RowDefinition {Height = GridLength.Auto }
                };
            // Image
            CachedImage feedImage = new CachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                LoadingPlaceholder = Constants.RenrinoImagePlaceHolder,
                ErrorPlaceholder = Constants.RenrinoImagePlaceHolder,
                Aspect = Aspect.AspectFit
            };
            // CachedImage shows the placeholder while ImageURL loads and again if loading fails.
            feedImage.SetBinding(CachedImage.SourceProperty, "ImageURL");

            gridInside.Children.Add(feedImage, 0, 0);

            #region Heart 
            Image favouriteImage = new Image()
            {
                Source = "ic_favorite_yellow_48dp.png",
                Margin = new Thickness(3, 3, 2, 3),
                VerticalOptions = LayoutOptions.Center,
                Scale = 0.5
            };

            // When Favourite is false the trigger hides the heart. When it is true the trigger is
            // inactive, and IsVisible goes back to its default of true.
            var txtFavouriteTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding { Path = "Favourite" },
                Value = false
            };

            var setterFalse = new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            };

            txtFavouriteTrigger.Setters.Add(setterFalse);
            favouriteImage.Triggers.Add(txtFavouriteTrigger);

            #endregion
            gridInside.Children.Add(favouriteImage, 0, 1);

            gridItems.Children.Add(gridInside, 0, 0);
        }


        private static void AddTitleLiveCard(Grid gridCardContent, int left, int top)
        {
        }

        /// <summary>
        /// Places a label bound to the item's Category in an auto-width grid at the given column
        /// and row.
        /// </summary>
        private static void AddCategory(Grid gridCardContent, int left, int top)
        {
            var gridCategory = new Grid();
            gridCategory.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto } };

            var categoryLabel = new Label() {
                Margin = new Thickness(0, 3, 0, 0),
            FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
            TextColor = Color.White,
            FontSize = 10
        };
            categoryLabel.SetBinding(Label.TextProperty, "Category");
            gridCategory.Children.Add(categoryLabel, 0,0);

            gridCardContent.Children.Add(gridCategory, left, top);
        }

        /// <summary>
        /// An auto-width column holds the location icon, and the second column gives the bound
        /// Location text the rest of the width.
        /// </summary>
        private static void AddLocationLiveCard(Grid gridCardContent, int left, int top)
        {
            var gridLocation = new Grid();
            gridLocation.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto },
            new ColumnDefinition() };

            gridLocation.Children.Add(new Image()
            {
                Source = "location.png",
                HorizontalOptions = LayoutOptions.Start,
                Scale = 0.8

            }, 0, 0);

            var locationLabel = new Label()
            {
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10
            };
            locationLabel.SetBinding(Label.TextProperty, "Location");
            gridLocation.Children.Add(locationLabel, 1, 0);

            gridCardContent.Children.Add(gridLocation, left, top);
        }

        /// <summary>
        /// Builds the date row: a clock icon, then the start date, then the end date, both as
        /// day/month/year. With EndDate unset, both labels show the same day, because EndDate falls
        /// back to PublicationDate.
        /// </summary>
        private static void AddDateAndStatusLiveEvent(Grid gridCardContent, int left, int top)
        {
            var gridLocation = new Grid();
            gridLocation.ColumnDefinitions = new ColumnDefinitionCollection {
            new ColumnDefinition { Width = GridLength.Auto },
            new ColumnDefinition { Width = GridLength.Auto },
            new ColumnDefinition(),
            new ColumnDefinition()};


            // Time/Clock icon
            gridLocation.Children.Add(new Image()
            {
                Margin = new Thickness(0,0,0,0),
                Source = "ic_access_time_white_48dp.png",
                HorizontalOptions = LayoutOptions.Start,
                Scale = 0.8

            }, 0, 0);

            #region Event Start Date
            var startDateLabel = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light",
                FontSize = 10
            };
            startDateLabel.SetBinding(Label.TextProperty, new Binding("PublicationDate", stringFormat: "{0:dd/MM/yyyy}"));
            gridLocation.Children.Add(startDateLabel, 1, 0);
            #endregion

            #region Event End Date
            var endDateLabel = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light",
                FontSize = 10
            };
            // The "- " prefix in the format string joins the two labels into a start–end range.
            endDateLabel.SetBinding(Label.TextProperty, new Binding("EndDate", stringFormat: "- {0:dd/MM/yyyy}"));
            gridLocation.Children.Add(endDateLabel, 2, 0);
            #endregion

            gridCardContent.Children.Add(gridLocation, left, top);

        }
    }
    /// <summary>
    /// Convert casts the value to bool, so a null or non-bool value throws, and takes the opacity
    /// from Images.GetOpacityFromFeedRead. ConvertBack maps true to 1 and false to 0 as ints.
    /// </summary>
    public class ImageOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            return Images.GetOpacityFromFeedRead((bool)value);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value == true ? 1 : 0;
        }
    }

    /// <summary>
    /// Convert maps "Upcoming" to the hex colour ff5600 and "Current" to Constants.RenriNoColor.
    /// Any other text, including the "" that Live gives past events, or null, maps to black.
    /// </summary>
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var status = (string)value;
            if(status != null)
            {
                switch (status)
                {
                    case "Upcoming":
                        return Color.FromHex("ff5600");
                    case "Current":
                        return Constants.RenriNoColor;
                    default:
                        return Color.Black;
                }
            }
            else
            {
                return Color.Black;
            }


        }

        /// <summary>
        /// Reverses Convert by comparing colours; black or any other unmatched colour comes back as
        /// "", not a status name.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the value is not a Color.
            var color = (Color)value;

            if (color == Color.FromHex("ff5600"))
            {
                return "Upcoming";
            }

            if (color == Constants.RenriNoColor)
            {
                return "Current";
            }

            return "";
        }
    }
}
