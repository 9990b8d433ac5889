/*
 * Builds this page's layout entirely in code: a two-option segmented control, a list bound to
 * DriveTimeDays, and an empty-state area. Every binding path is resolved against the page's
 * binding context. The list and the empty state use opposite converters on the same property, so
 * only one of them is visible. Inside the empty state, a spinner shows while IsLoading is true.
 * Otherwise one of the messages shows: the no-vehicle label needs IsAssetSelected false, while the
 * claimed and unclaimed labels need it true and a matching SelectedSegment.
 */
using Plugin.Segmented.Control;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnassignedDriveTimeListView : ContentPage
    {
        public UnassignedDriveTimeListView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var equalConverter = new EqualConverter();
            var labelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = "Roboto" },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontSizeProperty, Value = 16d }
                }
            };

            Resources = new ResourceDictionary
            {
                { "EqualConverter", equalConverter },
                { "One", 1 },
                { "Zero", 0 },
                labelStyle
            };

            var gray20 = GetAppResource<Color>("IS_Gray20");
            var gray60 = GetAppResource<Color>("IS_Gray60");
            var gray80 = GetAppResource<Color>("IS_Gray80");
            var offWhite = GetAppResource<Color>("IS_OffWhite");
            var inverseBooleanConverter = GetAppResource<IValueConverter>("InverseBooleanConverter");
            var allTrueConverter = GetAppResource<IMultiValueConverter>("AllTrueConverter");

            Shell.SetNavBarIsVisible(this, true);
            Title = Strings.UnassignedDriveTimeList_Title;
            Shell.SetTitleColor(this, Color.White);
            this.SetAppThemeColor(Shell.BackgroundColorProperty, GetAppResource<Color>("IS_Blue"), GetAppResource<Color>("IS_DarkBlue"));

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, "NavigateBackCommand");
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var unclaimedOption = new SegmentedControlOption();
            unclaimedOption.SetBinding(SegmentedControlOption.TextProperty, "UnclaimedSegmentText");

            var claimedOption = new SegmentedControlOption();
            claimedOption.SetBinding(SegmentedControlOption.TextProperty, "ClaimedSegmentText");

            var segmentedControl = new SegmentedControl
            {
                Margin = new Thickness(16, 15, 16, 10),
                HeightRequest = 30,
                TintColor = Color.White,
                SelectedTextColor = Color.Black,
                TextColor = Color.Black,
                FontSize = 13,
                FontFamily = "SFUIText-Regular"
            };
            segmentedControl.SetAppThemeColor(SegmentedControl.BorderColorProperty, gray20, gray80);
            segmentedControl.SetAppThemeColor(VisualElement.BackgroundColorProperty, gray20, gray80);
            segmentedControl.SetBinding(SegmentedControl.SelectedSegmentProperty, "SelectedSegment", BindingMode.TwoWay);
            segmentedControl.SetBinding(SegmentedControl.SegmentSelectedCommandProperty, "ToggleClaimedCommand");
            segmentedControl.Children.Add(unclaimedOption);
            segmentedControl.Children.Add(claimedOption);

            var segmentLayout = new StackLayout();
            segmentLayout.Children.Add(segmentedControl);

            var driveTimeDaysList = new ListView
            {
                RowHeight = 70,
                SelectionMode = ListViewSelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(CreateDriveTimeCell)
            };
            driveTimeDaysList.SetBinding(ListView.ItemsSourceProperty, "DriveTimeDays");
            driveTimeDaysList.SetAppThemeColor(ListView.SeparatorColorProperty, Color.DarkGray, Color.LightGray);
            driveTimeDaysList.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("DriveTimeDays", converter: GetAppResource<IValueConverter>("ListIsNotEmptyConverter")));

            var clockIcon = new FontImageSource
            {
                Glyph = "\uF017",
                FontFamily = "FA-Solid",
                Size = 30
            };
            clockIcon.SetAppThemeColor(FontImageSource.ColorProperty, gray60, offWhite);

            var clockImage = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = clockIcon
            };
            clockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: inverseBooleanConverter));

            var noClaimedLabel = new Label
            {
                Text = Strings.UnassignedDriveTime_NoClaimed,
                FontSize = 20
            };
            noClaimedLabel.SetAppThemeColor(Label.TextColorProperty, gray60, offWhite);
            noClaimedLabel.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
            {
                Converter = allTrueConverter,
                Bindings =
                {
                    new Binding("SelectedSegment", converter: equalConverter, converterParameter: UnassignedDriveTimeListViewModel.SEGMENT_CLAIMED),
                    new Binding("IsAssetSelected")
                }
            });

            var noUnclaimedLabel = new Label
            {
                Text = Strings.UnassignedDriveTime_NoUnclaimed,
                FontSize = 20
            };
            noUnclaimedLabel.SetAppThemeColor(Label.TextColorProperty, gray60, offWhite);
            noUnclaimedLabel.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
            {
                Converter = allTrueConverter,
                Bindings =
                {
                    new Binding("SelectedSegment", converter: equalConverter, converterParameter: UnassignedDriveTimeListViewModel.SEGMENT_UNCLAIMED),
                    new Binding("IsAssetSelected")
                }
            });

            var noVehicleSelectedLabel = new Label
            {
                Text = Strings.UnassignedDriveTime_NoVehicleSelected,
                FontSize = 20
            };
            noVehicleSelectedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAssetSelected", converter: inverseBooleanConverter));
            noVehicleSelectedLabel.SetAppThemeColor(Label.TextColorProperty, gray60, offWhite);

            var emptyMessageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            emptyMessageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: inverseBooleanConverter));
            emptyMessageLayout.Children.Add(clockImage);
            emptyMessageLayout.Children.Add(noClaimedLabel);
            emptyMessageLayout.Children.Add(noUnclaimedLabel);
            emptyMessageLayout.Children.Add(noVehicleSelectedLabel);

            var loadingIndicator = new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var emptyStateLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            emptyStateLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("DriveTimeDays", converter: GetAppResource<IValueConverter>("ListIsEmptyConverter")));
            emptyStateLayout.Children.Add(emptyMessageLayout);
            emptyStateLayout.Children.Add(loadingIndicator);

            var rootLayout = new StackLayout { Spacing = 0 };
            rootLayout.Children.Add(segmentLayout);
            rootLayout.Children.Add(driveTimeDaysList);
            rootLayout.Children.Add(emptyStateLayout);

            Content = rootLayout;
        }

        private static T GetAppResource<T>(string key)
        {
            // Application-wide lookup: the value is cast directly to T, so a resource of a
            // different type throws InvalidCastException.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs once per realized row, and each cell's binding context is that row's item.
        /// </summary>
        private ViewCell CreateDriveTimeCell()
        {
            var tapGesture = new TapGestureRecognizer();
            // The cell's own binding context is the row entry, so the command is looked up on
            // the page's binding context instead.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SelectDriveTimeCommand", source: this));
            // The "." path passes the whole row item to the command.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var dateLabel = new Label();
            // Shows the full month name, a two-digit day and a four-digit year.
            dateLabel.SetBinding(Label.TextProperty,
                new Binding("LogStartedOn", stringFormat: "{0:MMMM dd, yyyy}"));

            var nameLabel = new Label { FontSize = 14 };
            // The date and name stack in the first column, and the count spans both rows in the
            // fixed 100-unit column.
            Grid.SetRow(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var eventCount = new EventCountView();
            eventCount.SetBinding(EventCountView.EntryCountProperty, new Binding("EntryCount"));
            Grid.SetColumn(eventCount, 1);
            Grid.SetRowSpan(eventCount, 2);

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 4,
                Padding = new Thickness(20, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            // The list has selection turned off, so taps reach the view model only through this
            // recognizer.
            grid.GestureRecognizers.Add(tapGesture);
            grid.Children.Add(dateLabel);
            grid.Children.Add(nameLabel);
            grid.Children.Add(eventCount);

            return new ViewCell { View = grid };
        }
    }
}
