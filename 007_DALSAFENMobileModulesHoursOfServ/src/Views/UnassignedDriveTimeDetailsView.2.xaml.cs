using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AndroidSpecific = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnassignedDriveTimeDetailsView : ContentPage
    {
        private const string EditGlyph = "\uF304";
        private const string DeselectGlyph = "\uF056";
        private const string IconFontFamily = "FA-Solid";
        private const double IconSize = 18;

        private DataTemplate CreateEntryItemTemplate()
        {
            return new DataTemplate(CreateEntryItemView);
        }

        /// <summary>
        /// Each row builds both swipe variants and relies on bindings to show one, because a plain
        /// DataTemplate cannot choose a layout per item.
        /// </summary>
        private object CreateEntryItemView()
        {
            var layout = new StackLayout();
            // The converter receives the list view as its parameter, so shading can depend on the
            // list as well as on the entry.
            layout.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".",
                    converter: (IValueConverter)FindResource("IsNonSubmittedEntryToColorConverter"),
                    converterParameter: listView));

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

            // Swiping is enabled only when OperatorId equals the UnassignedUser resource, so rows
            // already assigned to an operator cannot be edited or deselected.
            swipeView.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("OperatorId",
                    converter: (IValueConverter)FindResource("AreEqualConverter"),
                    converterParameter: FindResource("UnassignedUser")));

            // Exactly one of the two swipe views is visible per row: the edit-and-deselect one
            // when DutyStatus is not Driving, the deselect-only one when it is.
            swipeView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("DutyStatus",
                    converter: (IValueConverter)FindResource(visibilityConverterKey),
                    converterParameter: HosOperatorDutyStatus.Driving));

            swipeView.BackgroundColor = Color.Transparent;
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

            // The command path starts with BindingContext and uses this page as source, so it
            // resolves on the page's view model, not on the row's entry.
            item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath, source: this));
            // The row's entry itself is passed as the command parameter, which tells the command
            // which log entry was swiped.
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
        /// Page resources take precedence over application resources; a key found in neither makes
        /// the application lookup throw.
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
