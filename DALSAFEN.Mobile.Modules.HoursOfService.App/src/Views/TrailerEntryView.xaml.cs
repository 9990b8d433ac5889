/*
 * Builds a trailer-selection page entirely in code, with a header, a filterable list of known
 * trailers, a manual trailer-number field and Next/Skip buttons. Every control is bound by name to
 * properties and commands on the page's binding context. The IsManualEntry flag shows either the
 * filter and list or the trailer-number frame. Resources are looked up first in the page's own
 * dictionary and then in the application's. List rows are built on demand by a nested loader that
 * reaches the page through an array of its ancestors.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Behaviors;
using DALSAFEN.Shared.XamarinForms.Constants;
using DALSAFEN.Shared.XamarinForms.Effects;
using DALSAFEN.Shared.XamarinForms.Triggers;
using OrientationStateTrigger = DALSAFEN.Shared.XamarinForms.Triggers.OrientationStateTrigger;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailerEntryView : ContentPage
    {
        private TrailerEntryView thisView;
        private CollectionView FilteredTrailerListView;

        #region Construction
        public TrailerEntryView()
        {
            InitializeComponent();
        }
        #endregion

        #region Layout
        /// <summary>
        /// Registering "FilteredTrailerListView" in the page's name scope is what lets each row
        /// find the list through FindByName. The local dictionary is assigned before the first
        /// lookup of "TrailerText" or "AlternateBackgroundColor".
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("thisView", this);
            if (StyleId == null)
            {
                StyleId = "thisView";
            }

            var trailerList = new CollectionView();
            nameScope.RegisterName("FilteredTrailerListView", trailerList);
            if (trailerList.StyleId == null)
            {
                trailerList.StyleId = "FilteredTrailerListView";
            }

            thisView = this;
            FilteredTrailerListView = trailerList;

            var trailerTextStyle = new Style(typeof(Label));
            trailerTextStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            trailerTextStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "Roboto" });
            trailerTextStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            trailerTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
            trailerTextStyle.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(5d, 0d) });

            var resources = new ResourceDictionary();
            resources.Add("TrailerText", trailerTextStyle);
            resources.Add("AlternateBackgroundColor", new AlternateBackgroundColor());
            Resources = resources;

            Shell.SetNavBarIsVisible(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var inverseBoolean = (IValueConverter)FindStaticResource("InverseBooleanConverter");

            var rootLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill };

            // Header
            var introTitle = new HOS_IntroTitleView();
            VisualStateManager.GetVisualStateGroups(introTitle).Add(CreateOrientationStates(false, new Binding("DisplayHeader")));
            rootLayout.Children.Add(introTitle);

            var backIcon = new FontImageSource
            {
                Glyph = "\uF053",
                FontFamily = "FA-Solid",
                Color = (Color)FindStaticResource("IS_Blue"),
                Size = 40d
            };
            var backButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5d, 5d, 20d, 5d),
                HorizontalOptions = LayoutOptions.Start,
                Source = backIcon
            };
            backButton.SetBinding(ImageButton.CommandProperty, new Binding("NavigateBackCommand"));
            VisualStateManager.GetVisualStateGroups(backButton).Add(CreateOrientationStates(true, false));
            rootLayout.Children.Add(backButton);

            var selectTitle = new Label
            {
                Text = Strings.TrailerEntry_Title_SelectTrailer,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Roboto"
            };
            selectTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualEntry", converter: inverseBoolean));
            selectTitle.Style = (Style)FindStaticResource("HOS_SubTitle");
            rootLayout.Children.Add(selectTitle);

            var manualTitle = new Label
            {
                Text = Strings.TrailerEntry_Title,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Roboto"
            };
            manualTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualEntry"));
            manualTitle.Style = (Style)FindStaticResource("HOS_SubTitle");
            rootLayout.Children.Add(manualTitle);

            var subTitle = new Label
            {
                Text = Strings.TrailerEntry_SubTitle,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d)
            };
            subTitle.Style = (Style)FindStaticResource("HOS_SubTitle");
            subTitle.FontFamily = "Roboto";
            subTitle.FontSize = 18d;
            rootLayout.Children.Add(subTitle);

            // Body
            var bodyGrid = new Grid();
            bodyGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto"));

            var filterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40d,
                Padding = new Thickness(5d)
            };
            Grid.SetRow(filterGrid, 0);
            filterGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            filterGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualEntry", converter: inverseBoolean));
            filterGrid.BackgroundColor = (Color)FindStaticResource("IS_Gray");
            filterGrid.Margin = new Thickness(30d, 0d);

            var filterEntry = new Entry();
            filterEntry.SetBinding(Entry.TextProperty, new Binding("FilterText"));
            filterEntry.TextColor = (Color)FindStaticResource("IS_BlackBlue");
            filterEntry.HeightRequest = 40d;
            filterEntry.Placeholder = Strings.DiscoverAssets_Placeholder_Search;
            filterEntry.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            filterEntry.BackgroundColor = Color.Transparent;

            var focusedBehavior = new EventToCommandBehavior();
            focusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Focused");
            focusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("FilterFocusedCommand"));
            filterEntry.Behaviors.Add(focusedBehavior);

            var unfocusedBehavior = new EventToCommandBehavior();
            unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("FilterUnfocusedCommand"));
            filterEntry.Behaviors.Add(unfocusedBehavior);

            filterEntry.Effects.Add(new RemoveEntryBorderEffect());
            filterGrid.Children.Add(filterEntry);
            bodyGrid.Children.Add(filterGrid);

            var listFrame = new Frame
            {
                HasShadow = true,
                Margin = new Thickness(30d, 10d, 30d, 0d),
                Padding = new Thickness(5d)
            };
            Grid.SetRow(listFrame, 1);
            listFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualEntry", converter: inverseBoolean));
            listFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            listFrame.CornerRadius = 10f;

            trailerList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("FilteredKnownTrailers"));
            trailerList.SelectionMode = SelectionMode.None;
            trailerList.HorizontalOptions = LayoutOptions.Start;

            var trailerItemTemplate = new DataTemplate();
            var templateLoader = new TrailerItemTemplate
            {
                parentValues = new object[] { trailerItemTemplate, trailerList, listFrame, bodyGrid, rootLayout, this },
                root = this
            };
            ((IDataTemplate)trailerItemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            trailerList.ItemTemplate = trailerItemTemplate;

            var manualEntryHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40d,
                Padding = new Thickness(5d)
            };
            manualEntryHeader.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            manualEntryHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanSelectManualEntry"));
            manualEntryHeader.BackgroundColor = (Color)FindStaticResource("IS_Gray");

            var manualEntryTap = new TapGestureRecognizer();
            manualEntryTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RequestManualEntryCommand"));
            manualEntryHeader.GestureRecognizers.Add(manualEntryTap);

            var manualEntryLabel = new Label { Text = Strings.TrailerEntry_ManuallyEnter };
            manualEntryLabel.TextColor = (Color)FindStaticResource("IS_Blue");
            manualEntryLabel.Style = (Style)FindStaticResource("TrailerText");
            manualEntryLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            manualEntryHeader.Children.Add(manualEntryLabel);

            var plusLabel = new Label();
            plusLabel.Style = (Style)FindStaticResource("TrailerText");
            plusLabel.VerticalOptions = LayoutOptions.Center;
            plusLabel.HorizontalOptions = LayoutOptions.End;
            plusLabel.Padding = new Thickness(0d);
            plusLabel.TextColor = (Color)FindStaticResource("IS_Blue");
            plusLabel.FontSize = 30d;
            plusLabel.Margin = new Thickness(0d, 0d, 10d, 0d);
            plusLabel.Text = "+";
            manualEntryHeader.Children.Add(plusLabel);

            trailerList.Header = manualEntryHeader;
            listFrame.Content = trailerList;
            bodyGrid.Children.Add(listFrame);

            var trailerNumberFrame = new Frame
            {
                Padding = new Thickness(5d),
                IsClippedToBounds = true
            };
            Grid.SetRow(trailerNumberFrame, 2);
            trailerNumberFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualEntry"));
            trailerNumberFrame.CornerRadius = 10f;
            trailerNumberFrame.HasShadow = false;
            trailerNumberFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            trailerNumberFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)FindStaticResource("IS_OffWhite"),
                (Color)FindStaticResource("IS_OffBlack"));
            trailerNumberFrame.Margin = new Thickness(30d, 10d, 30d, 0d);

            var trailerNumberEntry = new Entry { Placeholder = Strings.TrailerEntry_Trailer_Placeholder };
            trailerNumberEntry.SetBinding(Entry.TextProperty, new Binding("TrailerNumber", BindingMode.TwoWay));
            trailerNumberEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            trailerNumberEntry.HeightRequest = 40d;
            trailerNumberEntry.Margin = new Thickness(0d);
            trailerNumberEntry.Style = (Style)FindStaticResource("HOSEntry");
            trailerNumberEntry.Effects.Add(new RemoveEntryBorderEffect());

            trailerNumberFrame.Content = trailerNumberEntry;
            bodyGrid.Children.Add(trailerNumberFrame);
            rootLayout.Children.Add(bodyGrid);

            // Footer
            var buttonLayout = new StackLayout();
            buttonLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayHeader"));

            var nextButton = new Button();
            nextButton.Style = (Style)FindStaticResource("HOSPrimaryButton");
            nextButton.Text = Strings.TrailerEntry_Button_Next;
            nextButton.HorizontalOptions = LayoutOptions.Fill;
            nextButton.Margin = new Thickness(30d, 10d, 30d, 0d);
            nextButton.Padding = new Thickness(5d, 0d);
            nextButton.SetBinding(Button.CommandProperty, new Binding("NextCommand"));
            nextButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("AllowSave"));

            var disabledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("AllowSave"),
                Value = "False"
            };
            disabledTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindStaticResource("IS_Gray20")
            });
            nextButton.Triggers.Add(disabledTrigger);
            buttonLayout.Children.Add(nextButton);

            var skipButton = new Button
            {
                Text = Strings.TrailerEntry_Button_Skip,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            skipButton.TextColor = (Color)FindStaticResource("HOS_Primary_Color");
            skipButton.Padding = new Thickness(5d, 0d);
            skipButton.Style = (Style)FindStaticResource("LinkTextButton");
            skipButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnecting", converter: inverseBoolean));
            skipButton.SetBinding(Button.CommandProperty, new Binding("SkipCommand"));
            buttonLayout.Children.Add(skipButton);

            rootLayout.Children.Add(buttonLayout);

            Content = rootLayout;
        }

        /// <summary>
        /// Falls back to the application dictionary, whose indexer throws KeyNotFoundException when
        /// the key is missing there as well.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The values are objects so that either a literal bool or a Binding can be passed. For
        /// example, the back button passes (true, false), so it is shown in landscape and hidden in
        /// portrait.
        /// </summary>
        private static VisualStateGroup CreateOrientationStates(object landscapeVisible, object portraitVisible)
        {
            var group = new VisualStateGroup();
            group.States.Add(CreateOrientationState("Landscape", DeviceOrientation.Landscape, landscapeVisible));
            group.States.Add(CreateOrientationState("Portrait", DeviceOrientation.Portrait, portraitVisible));
            return group;
        }

        private static VisualState CreateOrientationState(string name, DeviceOrientation orientation, object visible)
        {
            var trigger = new OrientationStateTrigger();
            trigger.SetValue(OrientationStateTrigger.OrientationProperty, orientation);

            var state = new VisualState { Name = name };
            state.StateTriggers.Add(trigger);
            state.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = visible });
            return state;
        }
        #endregion

        private sealed partial class TrailerItemTemplate
        {
            /// <summary>
            /// Ordered from the template outward to the page. FindResource scans in this order, so
            /// the nearest dictionary that holds a key wins.
            /// </summary>
            internal object[] parentValues;
            internal TrailerEntryView root;

            internal object LoadDataTemplate()
            {
                // The page is found by type rather than through root. If it is absent, the list
                // and command bindings below have no source.
                var rootView = parentValues.OfType<TrailerEntryView>().FirstOrDefault();
                var filteredTrailerListView = rootView?.FindByName<View>("FilteredTrailerListView");

                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                label.TextColor = (Color)FindResource("IS_BlackBlue");
                label.Padding = new Thickness(5);
                label.Margin = new Thickness(0, 5);
                label.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
                label.Style = (Style)FindResource("TrailerText");

                // The converter receives the row's trailer, the whole filtered collection and two
                // candidate colors.
                var backgroundBinding = new MultiBinding
                {
                    Converter = (IMultiValueConverter)FindResource("AlternateBackgroundColor")
                };
                backgroundBinding.Bindings.Add(new Binding("."));
                backgroundBinding.Bindings.Add(new Binding("BindingContext.FilteredKnownTrailers", source: filteredTrailerListView));
                backgroundBinding.Bindings.Add(new Binding(".", source: FindResource("IS_OffWhite")));
                backgroundBinding.Bindings.Add(new Binding(".", source: FindResource("HOS_Page_Background_Color")));
                label.SetBinding(VisualElement.BackgroundColorProperty, backgroundBinding);

                var tapGesture = new TapGestureRecognizer();
                // A row's context is its trailer, so the command is taken from the page's binding
                // context, and the tapped trailer is passed as the parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectTrailerCommand", source: rootView));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label.GestureRecognizers.Add(tapGesture);

                return label;
            }

            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements, such as the DataTemplate, are skipped.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                return Application.Current.Resources[key];
            }
        }
    }
}
