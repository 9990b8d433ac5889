/*
 * Builds the More tab in code: a themed header with a tappable icon bound to NavigateBackCommand
 * and a logo, above a scrolling card showing the bound carrier name and id and tappable About and
 * User Guide rows. Colours and styles are fetched by key through GetStaticResource, and
 * orientation visual states pad the header 20 points in landscape and 0 in portrait.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DALSAFEN.Shared.XamarinForms.Triggers;
using OrientationStateTrigger = DALSAFEN.Shared.XamarinForms.Triggers.OrientationStateTrigger;
using DALSAFEN.Shared.XamarinForms.Effects;
using DALSAFEN.Shared.Mobile.Framework.Models;
namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs {
    public partial class MoreTabView : TabContentView {
        /// <summary>
        /// Every resource lookup runs while the tree is built, so each key must already exist in
        /// this view's or the application's resources when this method is called.
        /// </summary>
        private void InitializeComponent() {
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("IS_Gray20"), ResourceColor("IS_OffBlack"));
            SetValue(TabContentView.IconProperty, "\uf05a");
            SetValue(TabContentView.TitleProperty, Strings.MoreTab_Title);

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerStack = new StackLayout { Spacing = 0.0 };

            var headerGrid = new Grid { HeightRequest = 60.0 };
            headerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("IS_Blue"), ResourceColor("IS_DarkBlue"));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

            var orientationStates = new VisualStateGroup();

            var landscapeTrigger = new OrientationStateTrigger();
            landscapeTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Landscape);
            var landscapeState = new VisualState { Name = "Landscape" };
            landscapeState.StateTriggers.Add(landscapeTrigger);
            landscapeState.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(20.0, 0.0) });
            orientationStates.States.Add(landscapeState);

            var portraitTrigger = new OrientationStateTrigger();
            portraitTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Portrait);
            var portraitState = new VisualState { Name = "Portrait" };
            portraitState.StateTriggers.Add(portraitTrigger);
            portraitState.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0.0) });
            orientationStates.States.Add(portraitState);

            VisualStateManager.GetVisualStateGroups(headerGrid).Add(orientationStates);
            headerGrid.Effects.Add(new StatusBarColorEffect());

            var backIcon = new FontImageSource {
                Glyph = "\uf015",
                FontFamily = "FA-Solid",
                Color = ResourceColor("IS_OffWhite"),
                Size = 30.0
            };
            var backImage = new Image { VerticalOptions = LayoutOptions.Center, Source = backIcon };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateBackCommand");
            backImage.GestureRecognizers.Add(backTap);
            headerGrid.Children.Add(backImage);

            var logoImage = new Image {
                Source = ImageSource.FromFile("lorritro_white"),
                WidthRequest = 200.0,
                HeightRequest = 30.0,
                Margin = new Thickness(15.0),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(logoImage, 1);
            headerGrid.Children.Add(logoImage);

            headerStack.Children.Add(headerGrid);
            rootGrid.Children.Add(headerStack);

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);

            var contentStack = new StackLayout { Padding = new Thickness(10.0, 0.0, 10.0, 30.0) };

            var moreInformationLabel = new Label {
                Text = Strings.More_MoreInformation,
                TextTransform = TextTransform.Uppercase,
                Margin = new Thickness(10.0, 0.0)
            };
            contentStack.Children.Add(moreInformationLabel);

            var card = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10.0),
                HasShadow = false,
                CornerRadius = 10f
            };
            card.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, ResourceColor("IS_Gray80"));

            var cardStack = new StackLayout();

            var carrierGrid = new Grid();
            carrierGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
            carrierGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            carrierGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            carrierGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var carrierImage = new Image { Source = CreateThemedGlyph("\uf05a") };
            carrierGrid.Children.Add(carrierImage);

            var carrierInfoLabel = new Label {
                Text = Strings.More_CarrierInfo,
                Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
                Style = (Style)GetStaticResource("CategoryText")
            };
            Grid.SetColumn(carrierInfoLabel, 1);
            carrierGrid.Children.Add(carrierInfoLabel);

            var carrierNameLabel = new Label {
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
                FontSize = 18.0
            };
            carrierNameLabel.SetBinding(Label.TextProperty, "MotorCarrierName");
            carrierNameLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("IS_Gray60"), ResourceColor("IS_OffWhite"));
            Grid.SetColumn(carrierNameLabel, 2);
            carrierGrid.Children.Add(carrierNameLabel);

            var carrierIdLabel = new Label { FontSize = 18.0 };
            carrierIdLabel.SetBinding(Label.TextProperty, "MotorCarrierId");
            carrierIdLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("IS_Gray60"), ResourceColor("IS_OffWhite"));
            Grid.SetColumn(carrierIdLabel, 3);
            carrierGrid.Children.Add(carrierIdLabel);

            cardStack.Children.Add(carrierGrid);

            cardStack.Children.Add(new BoxView { Style = (Style)GetStaticResource("DividerBox") });

            var aboutGrid = new Grid { Style = (Style)GetStaticResource("CategoryButton") };
            var aboutTap = new TapGestureRecognizer();
            aboutTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewAboutCommand");
            aboutGrid.GestureRecognizers.Add(aboutTap);

            aboutGrid.Children.Add(new Image { Source = ImageSource.FromFile("icon_logo_only.png") });

            var aboutLabel = new Label {
                Text = Strings.More_About,
                Style = (Style)GetStaticResource("CategoryText")
            };
            Grid.SetColumn(aboutLabel, 1);
            aboutGrid.Children.Add(aboutLabel);

            var aboutArrow = new Image { Source = CreateThemedGlyph("\uf054") };
            Grid.SetColumn(aboutArrow, 4);
            aboutGrid.Children.Add(aboutArrow);

            cardStack.Children.Add(aboutGrid);

            cardStack.Children.Add(new BoxView { Style = (Style)GetStaticResource("DividerBox") });

            var userGuideGrid = new Grid { Style = (Style)GetStaticResource("CategoryButton") };
            var userGuideTap = new TapGestureRecognizer();
            userGuideTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewUserGuideCommand");
            userGuideGrid.GestureRecognizers.Add(userGuideTap);

            userGuideGrid.Children.Add(new Image { Source = CreateThemedGlyph("\uf086") });

            var userGuideLabel = new Label {
                Text = Strings.More_UserGuide,
                Style = (Style)GetStaticResource("CategoryText")
            };
            Grid.SetColumn(userGuideLabel, 1);
            userGuideGrid.Children.Add(userGuideLabel);

            var userGuideArrow = new Image { Source = CreateThemedGlyph("\uf054") };
            Grid.SetColumn(userGuideArrow, 4);
            userGuideGrid.Children.Add(userGuideArrow);

            cardStack.Children.Add(userGuideGrid);

            card.Content = cardStack;
            contentStack.Children.Add(card);
            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);

            Content = rootGrid;
        }

        /// <summary>
        /// Builds the 22-point FA-Solid icons used in the card rows.
        /// </summary>
        private FontImageSource CreateThemedGlyph(string glyph) {
            var source = new FontImageSource {
                Glyph = glyph,
                FontFamily = "FA-Solid",
                Size = 22.0
            };
            // Colour follows the theme: off-black in light mode, off-white in dark.
            source.SetAppThemeColor(FontImageSource.ColorProperty, ResourceColor("IS_OffBlack"), ResourceColor("IS_OffWhite"));
            return source;
        }

        private Color ResourceColor(string key) {
            // The unboxing cast throws InvalidCastException if the key holds anything other than a
            // Color.
            return (Color)GetStaticResource(key);
        }

        private object GetStaticResource(string key) {
            // Page-level Resources are checked first so a key defined on this view overrides the
            // application dictionary; otherwise the app-wide lookup throws KeyNotFoundException
            // for a missing key.
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
