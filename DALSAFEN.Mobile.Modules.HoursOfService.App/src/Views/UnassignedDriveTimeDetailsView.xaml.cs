/*
 * Builds a page entirely in code: a day's log graph above a list of log entries, with a claim or
 * next-log action below, all bound by property name to the page's binding context.
 * InitializeComponent registers converters and styles first, and rows built later by
 * CreateEntryItemView look them up through FindResource. Row swipe actions bind their commands
 * back through the page, passing the row's entry as parameter.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.XamarinForms.Triggers;
using OrientationStateTrigger = DALSAFEN.Shared.XamarinForms.Triggers.OrientationStateTrigger;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using AndroidSpecific = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnassignedDriveTimeDetailsView : ContentPage
    {
        private UnassignedDriveTimeDetailsView thisView;
        /// <summary>
        /// Passed to each row's background converter; rows are built only after this is assigned.
        /// </summary>
        private CollectionView listView;

        public UnassignedDriveTimeDetailsView()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// The grid's middle row holds both the list and a spinner, so IsLoading shows one of them,
        /// and AllowNextButton shows either the claim frame or the next-log frame. The
        /// Resources.Add calls must come before any row exists, since rows resolve those keys. In
        /// landscape the graph is 150 high with width -1; in portrait it is 600 by 200.
        /// </summary>
        private void InitializeComponent()
        {
            var appResources = Application.Current.Resources;
            var inverseBooleanConverter = (IValueConverter)appResources["InverseBooleanConverter"];

            thisView = this;
            StyleId = "thisView";

            this.SetAppThemeColor(Shell.BackgroundColorProperty, (Color)appResources["IS_Blue"], (Color)appResources["IS_DarkBlue"]);
            Shell.SetForegroundColor(this, Color.White);
            Shell.SetTitleColor(this, Color.White);
            SetBinding(TitleProperty, new Binding("CurrentDate", stringFormat: "{0:MMMM dd, yyyy}"));

            var toolbarItem = new ToolbarItem();
            toolbarItem.SetBinding(MenuItem.TextProperty, new Binding("ToolbarButtonText"));
            toolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("ShowOriginalCommand"));
            ToolbarItems.Add(toolbarItem);

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, new Binding("NavigateBackCommand"));
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            Resources.Add("IsNonSubmittedEntryToColorConverter", new IsNonSubmittedEntryToColorConverter());
            Resources.Add("AreNotEqualConverter", new NotEqualConverter());
            Resources.Add("AreEqualConverter", new EqualConverter());
            Resources.Add("UnassignedUser", 0);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "Roboto" });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            Resources.Add(labelStyle);

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            frameStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            frameStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d });
            frameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 10f });
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10) });
            Resources.Add(frameStyle);

            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(200) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var graph = new HOSGraphControl { HeightRequest = 200 };
            graph.SetBinding(HOSGraphControl.EntriesProperty, new Binding("GraphEntries"));
            graph.SetBinding(HOSGraphControl.CurrentDateProperty, new Binding("CurrentDate"));
            graph.SetBinding(HOSGraphControl.ClaimedExemptionsProperty, new Binding("ClaimedExemptions"));
            graph.SetBinding(HOSGraphControl.IsActiveShiftProperty, new Binding("IsActiveShift"));
            graph.SetBinding(IsEnabledProperty, new Binding("IsLoading", converter: inverseBooleanConverter));
            graph.SetBinding(HOSGraphControl.OriginalEntriesProperty, new Binding("Entries"));
            graph.SetBinding(HOSGraphControl.ShowOriginalEntriesProperty, new Binding("IsOriginalVisible", converter: inverseBooleanConverter));

            var orientationGroup = new VisualStateGroup();

            var landscapeTrigger = new OrientationStateTrigger();
            landscapeTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Landscape);
            var landscapeState = new VisualState { Name = "Landscape" };
            landscapeState.StateTriggers.Add(landscapeTrigger);
            landscapeState.Setters.Add(new Setter { Property = WidthRequestProperty, Value = -1d });
            landscapeState.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 150d });
            orientationGroup.States.Add(landscapeState);

            var portraitTrigger = new OrientationStateTrigger();
            portraitTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Portrait);
            var portraitState = new VisualState { Name = "Portrait" };
            portraitState.StateTriggers.Add(portraitTrigger);
            portraitState.Setters.Add(new Setter { Property = WidthRequestProperty, Value = 600d });
            portraitState.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 200d });
            orientationGroup.States.Add(portraitState);

            VisualStateManager.GetVisualStateGroups(graph).Add(orientationGroup);
            grid.Children.Add(graph);

            listView = new CollectionView
            {
                StyleId = "listView",
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = CreateEntryItemTemplate()
            };
            Grid.SetRow(listView, 1);
            listView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CombinedEntries"));
            listView.SetBinding(IsVisibleProperty, new Binding("IsLoading", converter: inverseBooleanConverter));
            grid.Children.Add(listView);

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50
            };
            Grid.SetRow(activityIndicator, 1);
            activityIndicator.SetBinding(IsVisibleProperty, new Binding("IsLoading"));
            grid.Children.Add(activityIndicator);

            var buttonPanel = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(10),
                BackgroundColor = (Color)appResources["IS_Blue"]
            };
            Grid.SetRow(buttonPanel, 2);
            buttonPanel.SetBinding(IsVisibleProperty, new Binding("IsOriginalVisible", converter: inverseBooleanConverter));

            var claimFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 30
            };
            claimFrame.SetBinding(IsVisibleProperty, new Binding("AllowNextButton", converter: inverseBooleanConverter));
            var claimTap = new TapGestureRecognizer();
            claimTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClaimSelectedCommand"));
            claimFrame.GestureRecognizers.Add(claimTap);
            claimFrame.Content = new Label
            {
                Text = Strings.UnassignedDriveTimeDetails_Button_Claim,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                TextColor = (Color)appResources["IS_Green"]
            };
            buttonPanel.Children.Add(claimFrame);

            var nextLogFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 30
            };
            nextLogFrame.SetBinding(IsVisibleProperty, new Binding("AllowNextButton"));
            var nextLogTap = new TapGestureRecognizer();
            nextLogTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewNextLogCommand"));
            nextLogFrame.GestureRecognizers.Add(nextLogTap);
            nextLogFrame.Content = new Label
            {
                Text = Strings.DriveTimeAssignmentDetail_NextLog,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                TextColor = Color.Black
            };
            buttonPanel.Children.Add(nextLogFrame);

            grid.Children.Add(buttonPanel);

            Content = grid;
        }

        private const string EditGlyph = "\uF304";
        private const string DeselectGlyph = "\uF056";
        private const string IconFontFamily = "FA-Solid";
        private const double IconSize = 18;

        private DataTemplate CreateEntryItemTemplate()
        {
            return new DataTemplate(CreateEntryItemView);
        }

        private object CreateEntryItemView()
        {
            var layout = new StackLayout();
            layout.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".",
                    converter: (IValueConverter)FindResource("IsNonSubmittedEntryToColorConverter"),
                    converterParameter: listView));

            // Entries whose DutyStatus is not Driving get edit and deselect actions; Driving
            // entries get only deselect, through the equal-converter swipe view below.
            layout.Children.Add(CreateEntrySwipeView(
                "AreNotEqualConverter",
                CreateSwipeItem("IS_LightBlue", "BindingContext.EditEntryCommand", EditGlyph, "IS_OffBlack"),
                CreateSwipeItem("IS_Gold", "BindingContext.DeselectCommand", DeselectGlyph, "IS_OffWhite")));

            layout.Children.Add(CreateEntrySwipeView(
                "AreEqualConverter",
                CreateSwipeItem("IS_Gold", "BindingContext.DeselectCommand", DeselectGlyph, "IS_OffWhite")));

            return layout;
        }

        private SwipeView CreateEntrySwipeView(string visibilityConverterKey, params SwipeItem[] rightItems)
        {
            var swipeView = new SwipeView();

            // Swiping is enabled only when OperatorId equals the UnassignedUser resource, 0.
            swipeView.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("OperatorId",
                    converter: (IValueConverter)FindResource("AreEqualConverter"),
                    converterParameter: FindResource("UnassignedUser")));

            swipeView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("DutyStatus",
                    converter: (IValueConverter)FindResource(visibilityConverterKey),
                    converterParameter: HosOperatorDutyStatus.Driving));

            swipeView.BackgroundColor = Color.Transparent;
            // Set for both platforms so the items follow the drag on Android and iOS alike.
            swipeView.SetValue(AndroidSpecific.SwipeView.SwipeTransitionModeProperty, AndroidSpecific.SwipeTransitionMode.Drag);
            swipeView.SetValue(iOSSpecific.SwipeView.SwipeTransitionModeProperty, iOSSpecific.SwipeTransitionMode.Drag);

            var items = new SwipeItems();
            foreach (var item in rightItems)
            {
                items.Add(item);
            }

            swipeView.RightItems = items;
            swipeView.Content = new HOSLogEntryListItemControl();

            return swipeView;
        }

        private SwipeItem CreateSwipeItem(string backgroundColorKey, string commandPath, string glyph, string glyphColorKey)
        {
            var item = new SwipeItem
            {
                BackgroundColor = (Color)FindResource(backgroundColorKey)
            };

            // A row's binding context is its entry, so the path goes through the page's
            // BindingContext to reach the command, while the parameter is the entry itself.
            item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath, source: this));
            item.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            item.IconImageSource = new FontImageSource
            {
                Glyph = glyph,
                FontFamily = IconFontFamily,
                Size = IconSize,
                Color = (Color)FindResource(glyphColorKey)
            };

            return item;
        }

        /// <summary>
        /// Page resources take precedence; a key missing from both dictionaries makes the
        /// application indexer throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
