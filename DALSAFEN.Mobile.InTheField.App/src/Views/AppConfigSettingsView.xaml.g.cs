namespace DALSAFEN.Mobile.InTheField.App.Views {
    using Xamarin.Forms;
    using DALSAFEN.Mobile.InTheField.App.Views.Converters;
    using DALSAFEN.Shared.Mobile.Framework.Common.Models;

    public partial class AppConfigSettingsView : ContentPage {

        private void InitializeComponent() {
            var equalValueColorConverter = new EqualValueColorConverter();

            var statusButtonStyle = new Style(typeof(Button));
            statusButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 200d });
            statusButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            statusButtonStyle.Setters.Add(new Setter { Property = Button.CommandProperty, Value = new Binding("ChangeEnvironmentCommand") });
            statusButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            statusButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(0d, 10d) });
            statusButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 10 });

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("EqualValueColorConverter", equalValueColorConverter);
            resources.Add("StatusButton", statusButtonStyle);

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(Shell.NavBarIsVisibleProperty, false);

            Color ResourceColor(string key) => (Color)Application.Current.Resources[key];

            Button CreateSelectionButton(string text, string path, object value) {
                var button = new Button { Style = statusButtonStyle, Text = text };
                button.SetBinding(VisualElement.BackgroundColorProperty, new Binding(path, converter: equalValueColorConverter, converterParameter: value));
                button.CommandParameter = value;
                return button;
            }

            Button CreateActionButton(string text, string colorKey, string commandPath) {
                var button = new Button { Text = text, Style = statusButtonStyle, BackgroundColor = ResourceColor(colorKey) };
                button.SetBinding(Button.CommandProperty, new Binding(commandPath));
                return button;
            }

            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var stackLayout = new StackLayout { Padding = new Thickness(0d, 10d) };

            var backLabel = new Label {
                Text = "< Back",
                Padding = new Thickness(10d),
                FontSize = 18d,
                TextColor = ResourceColor("Lorritro_Blue")
            };
            var backTapGesture = new TapGestureRecognizer();
            backTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateBackCommand"));
            backLabel.GestureRecognizers.Add(backTapGesture);
            stackLayout.Children.Add(backLabel);

            stackLayout.Children.Add(new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d, 10d),
                Text = "Environment",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });

            stackLayout.Children.Add(CreateSelectionButton("Development", "CurrentEnvironment", DalsafenEnvironment.Development));
            stackLayout.Children.Add(CreateSelectionButton("QA", "CurrentEnvironment", DalsafenEnvironment.QA));
            stackLayout.Children.Add(CreateSelectionButton("Staging", "CurrentEnvironment", DalsafenEnvironment.Staging));
            stackLayout.Children.Add(CreateSelectionButton("Production", "CurrentEnvironment", DalsafenEnvironment.Production));

            var apiInstanceLabel = new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d, 10d),
                Text = "API Instance"
            };
            apiInstanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowApiInstanceSelection"));
            apiInstanceLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            stackLayout.Children.Add(apiInstanceLabel);

            var apiInstancePicker = new Picker();
            apiInstancePicker.SetAppThemeColor(Picker.TitleColorProperty, ResourceColor("BodyCopy"), Color.White);
            apiInstancePicker.SetAppThemeColor(Picker.TextColorProperty, ResourceColor("BodyCopy"), Color.White);
            apiInstancePicker.HorizontalOptions = LayoutOptions.CenterAndExpand;
            apiInstancePicker.HorizontalTextAlignment = TextAlignment.Center;
            apiInstancePicker.WidthRequest = 40d;
            apiInstancePicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllowApiInstanceSelection"));
            apiInstancePicker.SetBinding(Picker.SelectedItemProperty, new Binding("API_Selected_Instance"));
            apiInstancePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("PossibleApiInstances"));
            stackLayout.Children.Add(apiInstancePicker);

            var separator = new BoxView {
                HeightRequest = 2d,
                Margin = new Thickness(15d, 15d)
            };
            separator.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("BackgroundDark"), ResourceColor("Background"));
            stackLayout.Children.Add(separator);

            stackLayout.Children.Add(new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Logs",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });

            stackLayout.Children.Add(CreateActionButton("Send Logs", "LorriTroLightBlue", "SendLogsCommand"));
            stackLayout.Children.Add(CreateActionButton("Send Data Usage Logs", "LorriTroLightBlue", "SendDataLogsCommand"));
            stackLayout.Children.Add(CreateActionButton("Record File Sizes", "LorriTroLightBlue", "RecordFileSizesCommand"));
            stackLayout.Children.Add(CreateActionButton("Send Databases", "LorriTroLightBlue", "SendDatabasesCommand"));
            stackLayout.Children.Add(CreateActionButton("Reset Data Usage Logs", "Secondary", "ResetDataLogsCommand"));

            var sendingLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            sendingLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSendingLogs"));
            var sendingIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.CenterAndExpand };
            sendingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSendingLogs"));
            sendingIndicator.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSendingLogs"));
            sendingLayout.Children.Add(sendingIndicator);
            sendingLayout.Children.Add(new Label {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "Sending logs..."
            });
            stackLayout.Children.Add(sendingLayout);

            stackLayout.Children.Add(new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Log Level",
                Margin = new Thickness(0d, 20d, 0d, 0d),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });

            stackLayout.Children.Add(CreateSelectionButton("Verbose", "CurrentLogLevel", LogEventLevel.Verbose));
            stackLayout.Children.Add(CreateSelectionButton("Debug", "CurrentLogLevel", LogEventLevel.Debug));
            stackLayout.Children.Add(CreateSelectionButton("Information", "CurrentLogLevel", LogEventLevel.Information));
            stackLayout.Children.Add(CreateSelectionButton("Warning", "CurrentLogLevel", LogEventLevel.Warning));
            stackLayout.Children.Add(CreateSelectionButton("Error", "CurrentLogLevel", LogEventLevel.Error));
            stackLayout.Children.Add(CreateSelectionButton("Fatal", "CurrentLogLevel", LogEventLevel.Fatal));

            scrollView.Content = stackLayout;
            Content = scrollView;
        }
    }
}
