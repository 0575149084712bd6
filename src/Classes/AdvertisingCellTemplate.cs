/*
 * Builds the list cell for advertising entries: a black, fixed-height card where a cached cover
 * image fills the area and a bottom-aligned overlay shows a "Sponsored" tag, the bound title and a
 * source label row. GetTemplate creates the nested grids and hands each one to a private helper
 * that adds its views. The image and title get their values through bindings on "ImageURL" and
 * "Title", so the cell's binding context must expose those properties.
 */
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class AdvertisingCellTemplate
    {
        /// <summary>
        /// Builds new views on every call, so no view is shared between rows; the nesting is
        /// gridMain holding gridImage, which holds the image and gridCard, which holds the labels
        /// and gridIcons.
        /// </summary>
        public static NativeCell GetTemplate()
        {
            try
            {
                NativeCell nativeCell = new NativeCell();

                // Takes its height from Advertising.FeedHeight, the same value given to gridImage,
                // so the outer grid and the image area stay the same height.
                Grid gridMain = new Grid()
                {
                    BackgroundColor = Color.Black,
                    Padding = 0,
                    Margin = 0,
                    HeightRequest = Advertising.FeedHeight,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = GridLength.Auto},
                    }
                };

                Grid gridImage = new Grid
                {
                    Padding = 0,
                    Margin = 0,
                    HeightRequest = Advertising.FeedHeight,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = GridLength.Star},
                    }
                };

                // The image is added before gridCard and both land in cell (0,0) of gridImage, so
                // the card is drawn over the image rather than beside it.
                AddCachedImage(gridImage);

                // End alignment pins the overlay to the bottom of the image; its rows hold the
                // 18-unit sponsored tag, the title in the remaining space, and the 18-unit source
                // row.
                Grid gridCard = new Grid
                {
                    VerticalOptions = LayoutOptions.End,
                    Padding = new Thickness(15, 0, 15, 20),
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = 18},
                        new RowDefinition {Height = GridLength.Star},
                        new RowDefinition {Height = 18},

                    }
                };

                AddTitleAndCategoryLabel(gridCard);

                // The first three columns size to their content, and the last, given no width,
                // takes the Star default; only column 1 is filled.
                Grid gridIcons = new Grid { HorizontalOptions = LayoutOptions.StartAndExpand, ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = GridLength.Auto},
                    new ColumnDefinition{Width = GridLength.Auto},
                    new ColumnDefinition{Width = GridLength.Auto},
                    new ColumnDefinition{},
                    }
                };

                AddLabelSource(gridIcons);

                gridCard.Children.Add(gridIcons, 0, 2);

                gridImage.Children.Add(gridCard, 0, 0);
                gridMain.Children.Add(gridImage);

                nativeCell.View = new ContentView { Content = gridMain };

                return nativeCell;
            }
            catch
            {
                // Rethrows unchanged, so any failure while building reaches the caller with its
                // original stack trace.
                throw;
            }
        }

        private static void AddLabelSource(Grid gridIcons)
        {
            var sourceLabel = new Label
            {
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light",
                TextColor = Color.White,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start
            };
            
            gridIcons.Children.Add(sourceLabel, 1, 0);
        }

        private static void AddTitleAndCategoryLabel(Grid gridCardContent)
        {
            var labelSponsored = new Label
            {
                Text = "Sponsored",
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                TextColor = Color.White,
                FontSize = 12,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            gridCardContent.Children.Add(labelSponsored);

            var labelTitle = new Label
            {
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                TextColor = Color.White,
                FontSize = 16,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            labelTitle.SetBinding(Label.TextProperty, new Binding("Title"));

            gridCardContent.Children.Add(labelTitle, 0, 1);
        }

        private static void AddCachedImage(Grid gridImage)
        {
            var imageCover = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = Constants.RenrinoImagePlaceHolder,
                ErrorPlaceholder = Constants.RenrinoImagePlaceHolder
            };

            imageCover.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ImageURL"));
            gridImage.Children.Add(imageCover);
        }
    }
}
