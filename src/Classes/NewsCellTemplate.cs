/*
 * Builds one news card cell in code: a cached image with two overlay grids on top of it, a top row
 * holding a "New" chip and a favourite icon, and a bottom block with category, title and a line of
 * feed icon, source, clock icon and publication date. GetTemplate creates the nested grids and
 * passes each one to a static Add helper, which places its controls at fixed column and row slots.
 * It then wraps the tree in a NativeCell with two context menu actions. Most shown values come
 * from bindings to the cell's binding context, and data triggers on Read switch text colours and
 * icons to their read variants. The menu handlers cast that context to Feed to share it or toggle
 * its favourite state, and report each action to Analytics.
 */
using System;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public class NewsCellTemplate
    {
        /// <summary>
        /// Each call builds a new, separate view tree and cell.
        /// </summary>
        public static NativeCell GetTemplate()
        {
            try
            {

                // Both this grid and gridImage request Feed.FeedHeight, so the card height follows
                // that shared static value.
                var gridContent = new Grid
                {
                    BackgroundColor = Color.Black,
                    Padding = 0,
                    Margin = 0,
                    HeightRequest = Feed.FeedHeight,
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                };
                // The single star column means every child added at (0,0) fills the same cell, and
                // each later child is drawn over the ones added before it.
                var gridImage = new Grid
                {
                    Padding = 0,
                    Margin = 0,
                    HeightRequest = Feed.FeedHeight,
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star } },
                };

                // The image is added first so it sits lowest; the icon row and text block added
                // later draw over it.
                AddCachedImage(gridImage);

                // Column 0 sizes to the chip, column 1 takes the spare width, and the fixed 120
                // column 2 holds the favourite icon at the right edge.
                var gridIcons = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0),
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 120 } },
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = 40 } },
                };

                AddIsNewChip(gridIcons);

                AddFavoriteIcon(gridIcons);

                // Aligned to the bottom of the image; row 0 (18) takes the category, the star row
                // the title, and row 2 (18) the source and date line.
                var gridCardContent = new Grid
                {
                    VerticalOptions = LayoutOptions.End,
                    Padding = new Thickness(15, 0, 15, 20),
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = 18 }, new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = 18 } },
                };
                AddTitleAndCategoryLabel(gridCardContent);

                // Three Auto columns hold feed icon, source and clock icon, and the last default
                // column takes the date label.
                var gridIconsContainer = new Grid
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() },
                };

                AddFeedIcon(gridIconsContainer);

                AddLabelSource(gridIconsContainer);

                AddPublishingDate(gridIconsContainer);

                AddPublicationDateLabel(gridIconsContainer);

                // The icon line goes into row 2, the fixed 18-unit bottom row of the card content.
                gridCardContent.Children.Add(gridIconsContainer, 0, 2);

                // Both overlays share cell (0,0) with the image, and their Start and End vertical
                // options keep one at the top and the other at the bottom.
                gridImage.Children.Add(gridIcons, 0, 0);
                gridImage.Children.Add(gridCardContent, 0, 0);
                gridContent.Children.Add(gridImage);

                var nativeCell = new NativeCell()
                {
                    View = new ContentView
                    {
                        Content = gridContent
                    }
                };
                SetMenuActions(nativeCell);

                return nativeCell;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Places the date in column 3. The format gives a two-digit day, a two-digit month and a
        /// four-digit year, separated by slashes. iOS resolves the font by its name, while the
        /// other platforms need the asset file name, then "#", then the font name.
        /// </summary>
        static void AddPublicationDateLabel(Grid gridIcons)
        {
            var labelCreated = new Label
            {
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light",
                FontSize = 12
            };
            labelCreated.SetBinding(Label.TextProperty, new Binding("PublicationDate", stringFormat: "{0:dd/MM/yyyy}"));

            // A DataTrigger undoes its setter when Read stops equalling true, so the label returns
            // to the White set above.
            var dataTriggerRead = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Read"),
                Value = true
            };
            dataTriggerRead.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("666666") });
            labelCreated.Triggers.Add(dataTriggerRead);

            gridIcons.Children.Add(labelCreated, 3, 0);
        }

        /// <summary>
        /// The 15-unit left margin separates the clock icon in column 2 from the source text. When
        /// Read is true, the trigger swaps the image for the grey file.
        /// </summary>
        static void AddPublishingDate(Grid gridIcons)
        {
            var imagePublishingDate = new Image
            {
                Margin = new Thickness(15, 0, 0, 0),
                Source = "ic_access_time_white_48dp.png",
                HorizontalOptions = LayoutOptions.Start,
            };

            var dataTriggerRead = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("Read"),
                Value = true
            };
            dataTriggerRead.Setters.Add(new Setter { Property = Image.SourceProperty, Value = "ic_access_time_grey_48dp.png" });
            imagePublishingDate.Triggers.Add(dataTriggerRead);

            gridIcons.Children.Add(imagePublishingDate, 2, 0);
        }

        /// <summary>
        /// Shows the source name in column 1. It takes the same read-state colour as the date
        /// label.
        /// </summary>
        static void AddLabelSource(Grid gridIcons)
        {
            var labelSource = new Label
            {
                TextColor = Color.White,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Light" : "Montserrat-Light.ttf#Montserrat-Light",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start
            };
            labelSource.SetBinding(Label.TextProperty, new Binding("SourceName"));

            var dataTriggerRead = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Read"),
                Value = true
            };
            dataTriggerRead.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("666666") });
            labelSource.Triggers.Add(dataTriggerRead);

            gridIcons.Children.Add(labelSource, 1, 0);
        }

        /// <summary>
        /// The feed icon sits in column 0 and switches to its grey image when Read is true.
        /// </summary>
        static void AddFeedIcon(Grid gridIcons)
        {
            var imageFeed = new Image
            {
                Source = "ic_rss_feed_white_48dp.png",
                HorizontalOptions = LayoutOptions.Start,
            };

            var dataTriggerRead = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("Read"),
                Value = true
            };
            dataTriggerRead.Setters.Add(new Setter { Property = Image.SourceProperty, Value = "ic_rss_feed_grey_48dp.png" });
            imageFeed.Triggers.Add(dataTriggerRead);

            gridIcons.Children.Add(imageFeed, 0, 0);
        }

        static void AddTitleAndCategoryLabel(Grid gridCardContent)
        {
            var labelCategory = new Label
            {
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Category goes through TranslateConverter, so the label shows the converted text, not
            // the raw value.
            labelCategory.SetBinding(Label.TextProperty, new Binding("Category", converter: new TranslateConverter()));

            var dataTriggerRead = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Read"),
                Value = true
            };
            dataTriggerRead.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("666666") });
            labelCategory.Triggers.Add(dataTriggerRead);

            // With no row or column given, the label lands at (0,0), the 18-unit top row, and
            // TailTruncation cuts off overlong text at its end.
            gridCardContent.Children.Add(labelCategory);

            var labelTitle = new Label
            {
                FontFamily = Device.RuntimePlatform == "iOS" ? "Montserrat-Regular" : "Montserrat-Regular.ttf#Montserrat-Regular",
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White,
                FontSize = 16
            };
            labelTitle.SetBinding(Label.TextProperty, new Binding("Title"));

            // Reuses the category label's Read trigger, so the title takes the same read-state
            // colour.
            labelTitle.Triggers.Add(dataTriggerRead);

            gridCardContent.Children.Add(labelTitle, 0, 1);
        }

        /// <summary>
        /// Drawn at 60% scale, aligned right with a 20-unit right margin in the 120-wide column.
        /// The trigger hides it while Favourite is false, so it shows only when Favourite is true.
        /// </summary>
        static void AddFavoriteIcon(Grid associatedGrid)
        {
            var imageFavorite = new Image
            {
                Source = "ic_favorite_yellow_48dp.png",
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 20, 0),
                Scale = 0.6,
            };
            var dataTriggerFavorite = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("Favourite"),
                Value = false
            };
            dataTriggerFavorite.Setters.Add(new Setter { Property = Image.IsVisibleProperty, Value = false });
            imageFavorite.Triggers.Add(dataTriggerFavorite);

            associatedGrid.Children.Add(imageFavorite, 2, 0);
        }

        static void AddIsNewChip(Grid associatedGrid)
        {
            // The chip text is fixed, not bound, and both the label and its border use the same
            // background colour.
            var labelIsNew = new Label
            {
                Text = "New",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = Constants.FontFamily,
                FontSize = 12,
                MinimumWidthRequest = 70,
                Margin = new Thickness(10, 4, 10, 4),
                BackgroundColor = Constants.RenriNoColor,
                TextColor = Color.White
            };

            var chip = new Syncfusion.XForms.Border.SfBorder
            {
                Content = labelIsNew,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 25,
                BorderWidth = 1,
                BorderColor = Constants.RenriNoColor,
                MinimumWidthRequest = 100,
                BackgroundColor = Constants.RenriNoColor,
                Margin = new Thickness(10, 0, 0, 0)
            };

            // Visibility of the whole chip, border included, follows IsNew, so the chip is hidden
            // when IsNew is false.
            chip.SetBinding(VisualElement.IsVisibleProperty, "IsNew");

            associatedGrid.Children.Add(chip, 0, 0);
        }

        static void AddCachedImage(Grid gridImage)
        {
            // The same placeholder is shown while loading and on error. The TimeSpan(10, 1, 1, 1)
            // cache duration means 10 days, 1 hour, 1 minute and 1 second. DownsampleToViewSize
            // decodes images at the view's size, not at their full size.
            var cachedImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = Constants.RenrinoImagePlaceHolder,
                ErrorPlaceholder = Constants.RenrinoImagePlaceHolder,
                CacheDuration = new TimeSpan(10, 1, 1, 1),
                FadeAnimationForCachedImages = true,
                DownsampleToViewSize = true
            };
            cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageURL");

            // ImageOpacityConverter turns the Read value into the image opacity.
            cachedImage.SetBinding(VisualElement.OpacityProperty, "Read", converter: new ImageOpacityConverter());

            gridImage.Children.Add(cachedImage);
        }

        /// <summary>
        /// Both items bind CommandParameter to ".", the cell's own binding context. The static
        /// handlers hold no cell state and work only through that parameter.
        /// </summary>
        static void SetMenuActions(NativeCell nativeCell)
        {
            var shareMenuItem = new MenuItem { Text = "Share" };
            shareMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            shareMenuItem.Clicked += ShareMenuItem_Clicked;
            shareMenuItem.IsDestructive = true;
            nativeCell.ContextActions.Add(shareMenuItem);
            var markAsFavouriteMenuItem = new MenuItem { Text = "Mark as favorite" };
            markAsFavouriteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            markAsFavouriteMenuItem.Clicked += MarkAsFavouriteMenuItem_Clicked;

            nativeCell.ContextActions.Add(markAsFavouriteMenuItem);
        }

        static void ShareMenuItem_Clicked(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // The cast throws InvalidCastException if the binding context is not a Feed.
            var feed = (Feed)menuItem.CommandParameter;

            // Shares the feed's title and link, then logs the share.
            Helpers.ShareContent(feed.Title, feed.Link);

            Analytics.LogFavouriteShare(feed);
        }

        static void MarkAsFavouriteMenuItem_Clicked(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            var feed = (Feed)menuItem.CommandParameter;
            // Toggling runs before logging, so Analytics gets the feed after FavouriteToggle has
            // run.
            feed.FavouriteToggle();

            Analytics.LogFavouriteToggle(feed);
        }
    }
}
