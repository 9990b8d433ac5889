/*
 * Builds an asset-selection page whose list rows and group headers are created in code instead of
 * XAML. The constructor runs InitializeComponent, then gives assetListView its row and header
 * templates; any exception is logged and swallowed, so the page is still created. Each row binds
 * to an item's ImageUrl, Name, Description and Plate, and a tap passes the item to the page's
 * SelectAssetCommand. One converter resource, given the page as its parameter, decides whether a
 * row counts as last selected; that result drives both a row highlight and a recently used badge.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Controls;
using DALSAFEN.Shared.XamarinForms.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAssetView : ContentPage
    {
        public SelectAssetView()
        {
            // If InitializeComponent throws, the template assignments below are skipped and the
            // list keeps whatever templates it had.
            try
            {
                InitializeComponent();
                // This must follow InitializeComponent, which is what sets the assetListView field
                // from the XAML.
                assetListView.ItemTemplate = CreateAssetItemTemplate();
                assetListView.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Adds only verbose logging around the base call; the base class behaviour is unchanged.
        /// </summary>
        protected override void OnAppearing()
        {
            Log.Verbose("SelectAssetView.OnAppearing() started");
            base.OnAppearing();

            Log.Verbose("SelectAssetView.OnAppearing() ended");
        }


        /// <summary>
        /// Like OnAppearing, this only wraps the base call in verbose logs.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            Log.Verbose("SelectAssetView.OnBindingContextChanged() started");
            base.OnBindingContextChanged();

            Log.Verbose("SelectAssetView.OnBindingContextChanged() ended");
        }

        /// <summary>
        /// Each group gets a header that shows the more-assets text only when the group's Key,
        /// inverted by InverseBooleanConverter, is true. So a group keyed true has an empty header
        /// and a group keyed false shows the label. Lookups use FindResource with as casts, so a
        /// missing style or converter becomes null instead of throwing.
        /// </summary>
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var header = new ListViewDynamicGroupHeader();

                var layout = new StackLayout();
                // The light theme uses Background and the dark theme uses BackgroundDark; either
                // can be null if the key is not found.
                layout.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty, FindResource("Background"), FindResource("BackgroundDark"));

                var label = new Label
                {
                    Text = Strings.SelectAsset_MoreAssets,
                    Style = FindResource("BoldText") as Style,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0d, 5d)
                };
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("Key", converter: FindResource("InverseBooleanConverter") as IValueConverter));

                layout.Children.Add(label);
                header.View = layout;
                return header;
            });
        }

        /// <summary>
        /// Looks in the page's resources first, then in the application's. It returns null when
        /// neither has the key or when there is no current application, unlike GetResource.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private DataTemplate CreateAssetItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The row frame has a fixed height of 80 and rounded corners. The (Color) casts
                // below throw if a resource is missing or is not a Color.
                var assetFrame = new Frame
                {
                    HasShadow = false,
                    Margin = new Thickness(0, 5),
                    Padding = new Thickness(10, 0),
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 10
                };
                assetFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)GetResource("IS_Gray30"), (Color)GetResource("IS_Gray80"));

                // The highlight turns on when the last-selected binding produces a value that
                // matches "True". The same binding also controls the badge's visibility.
                var selectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = CreateLastSelectedBinding(),
                    Value = "True"
                };
                // The theme is read once, when the row is created, so a theme change later does
                // not change this highlight colour on rows that already exist.
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Application.Current?.RequestedTheme == OSAppTheme.Dark
                        ? Color.FromHex("#556785")
                        : (Color)GetResource("IS_LightBlue")
                });
                assetFrame.Triggers.Add(selectedTrigger);

                var tapGesture = new TapGestureRecognizer();
                // A row's BindingContext is its asset item, so the binding uses the page as its
                // source to reach the view model's command. The "." parameter then passes the
                // tapped item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectAssetCommand", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                assetFrame.GestureRecognizers.Add(tapGesture);

                // Column 0 is a fixed 55-unit image slot, column 1 takes the remaining width for
                // the text, and column 2 sizes to the badge.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 55 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    VerticalOptions = LayoutOptions.Start,
                    ColumnSpacing = 10
                };

                var assetImage = new DalsafenCachedImage
                {
                    Style = (Style)GetResource("SelectImageImageStyle"),
                    HeightRequest = 55,
                    WidthRequest = 55
                };
                assetImage.SetBinding(DalsafenCachedImage.SourceProperty, "ImageUrl");
                // A fixed icon is shown while the image loads and another on failure, and the
                // error text falls back to the asset's Name.
                assetImage.SetValue(DalsafenCachedImage.LoadingPlaceholderProperty, ImageSource.FromFile("icon_person"));
                assetImage.SetValue(DalsafenCachedImage.ErrorPlaceholderProperty, ImageSource.FromFile("icon_remove"));
                assetImage.SetBinding(DalsafenCachedImage.ErrorTextProperty, "Name");

                var imageFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10),
                    Style = (Style)GetResource("SelectImageFrameStyle"),
                    Content = assetImage
                };
                // No column is set here, so the image frame stays in column 0.
                grid.Children.Add(imageFrame);

                var detailsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 5),
                    Spacing = 1
                };
                Grid.SetColumn(detailsLayout, 1);

                // The explicit FontFamily and FontSize override any matching values in the
                // BodyCopyLargeBold style. MaxLines 1 with tail truncation keeps the row within
                // its 80-unit height.
                var nameLabel = new Label
                {
                    Style = (Style)GetResource("BodyCopyLargeBold"),
                    FontFamily = "Roboto-Bold",
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Start,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                detailsLayout.Children.Add(nameLabel);

                var descriptionLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                detailsLayout.Children.Add(descriptionLabel);

                var plateLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                plateLabel.SetBinding(Label.TextProperty, "Plate");
                detailsLayout.Children.Add(plateLabel);

                grid.Children.Add(detailsLayout);

                var recentlyUsedLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(recentlyUsedLayout, 2);
                // The binding is created fresh, so the badge appears for exactly the rows that the
                // trigger highlights.
                recentlyUsedLayout.SetBinding(VisualElement.IsVisibleProperty, CreateLastSelectedBinding());

                var infoIconLabel = new Label
                {
                    Text = "i",
                    Style = (Style)GetResource("letterIcon"),
                    WidthRequest = 20,
                    HeightRequest = 20,
                    BackgroundColor = (Color)GetResource("IS_Blue")
                };
                // A radius of 10 on a 20 by 20 label rounds it into a circle.
                infoIconLabel.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
                recentlyUsedLayout.Children.Add(infoIconLabel);

                var recentlyUsedLabel = new Label
                {
                    Style = (Style)GetResource("BodyCopyLargeBold"),
                    FontFamily = "Roboto-Bold",
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    Text = Strings.SelectAsset_RecentlyUsed
                };
                recentlyUsedLabel.SetAppThemeColor(Label.TextColorProperty, (Color)GetResource("Primary"), Color.FromHex("#BADCFF"));
                recentlyUsedLayout.Children.Add(recentlyUsedLabel);

                grid.Children.Add(recentlyUsedLayout);

                assetFrame.Content = grid;

                return new ViewCell { View = assetFrame };
            });
        }

        /// <summary>
        /// The "." path hands the whole item to the converter, and the page goes in as the
        /// parameter so the converter can use the page as well. A new Binding is built on each
        /// call.
        /// </summary>
        private Binding CreateLastSelectedBinding()
        {
            return new Binding(".", converter: (IValueConverter)GetResource("IsAssetLastSelectedConverter"), converterParameter: this);
        }

        /// <summary>
        /// It checks the page first, like FindResource, but uses the application indexer, which
        /// fails on a missing key or when Application.Current is null instead of returning null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
