/*
 * Builds the status tab and renders its violations list entirely in code. The constructor attaches
 * a data template to ViolationsList, and that template calls CreateViolationItemView for each
 * item. Every row binds to the whole violation item and takes its colours and time stamp text from
 * converters looked up by key, first in the page's resources and then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.Mobile.Framework.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusTabView : TabContentView {
        public StatusTabView() {
            // This must run before the template is set, because it creates ViolationsList from the
            // XAML.
            InitializeComponent();
            // The violation rows are built in code.
            BindableLayout.SetItemTemplate(ViolationsList, ViolationItemTemplate);
        }

        /// <summary>
        /// Each read returns a new DataTemplate, and the layout calls CreateViolationItemView once
        /// for each violation item.
        /// </summary>
        private DataTemplate ViolationItemTemplate => new DataTemplate(CreateViolationItemView);

        /// <summary>
        /// Returns null when the key is missing from both dictionaries or the resource is not an
        /// IValueConverter, so the bindings below then get no converter.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }

        private View CreateViolationItemView()
        {
            var warningColorConverter = GetConverter("ViolationWarningColorConverter");
            var timeStampConverter = GetConverter("ViolationTimeStampConverter");

            // The negative bottom margin pulls the next row up by 2 units.
            var root = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, -2)
            };
            // The "Background" parameter lets the same converter return a background colour, while
            // the other bindings pass no parameter.
            root.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: warningColorConverter, converterParameter: "Background"));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 5)
            };

            var iconSource = new FontImageSource
            {
                Glyph = "\uF071",
                FontFamily = "FA-Solid",
                Size = 22
            };
            // The icon, message, time stamp and separator all share the converter's colour for the
            // item.
            iconSource.SetBinding(FontImageSource.ColorProperty, new Binding(".", converter: warningColorConverter));

            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Source = iconSource
            };
            header.Children.Add(icon);

            var messageLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = "Roboto",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // This is the only binding that reads a property path; the others bind to the whole
            // item.
            messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
            messageLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: warningColorConverter));
            header.Children.Add(messageLabel);

            var timeStampLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The converter turns the whole item into the time stamp text.
            timeStampLabel.SetBinding(Label.TextProperty, new Binding(".", converter: timeStampConverter));
            timeStampLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: warningColorConverter));
            header.Children.Add(timeStampLabel);

            root.Children.Add(header);

            var separator = new BoxView
            {
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 3, 0, 3)
            };
            separator.SetBinding(BoxView.ColorProperty, new Binding(".", converter: warningColorConverter));
            root.Children.Add(separator);

            return root;
        }
    }
}
