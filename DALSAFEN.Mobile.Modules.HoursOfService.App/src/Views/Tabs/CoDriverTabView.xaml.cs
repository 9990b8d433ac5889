/*
 * Builds the co-driver tab's log entry rows in code: the constructor loads the XAML layout, then
 * sets a row template that stacks a log entry control above a thin separator. The separator color
 * comes from the view's own resources first, then the application's, else the default color.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoDriverTabView : TabContentView
    {
        public CoDriverTabView()
        {
            // This must run first, because EntriesList is created by the XAML load and cannot be
            // used before it.
            InitializeComponent();
            // The co-driver's rows are read-only, each followed by a separator line.
            EntriesList.ItemTemplate = CreateLogEntryItemTemplate();
        }

        private const string AlternateRowColorKey = "HOS_Alternate_Row_Color";

        // Row template of the log entry list: the entry itself and a one unit high separator line.
        private DataTemplate CreateLogEntryItemTemplate()
        {
            // The factory runs for each row the list creates, so each row gets its own controls
            // and does its own color lookup.
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout();
                itemLayout.Children.Add(new HOSLogEntryListItemControl());

                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Fill,
                    Color = FindColorResource(AlternateRowColorKey)
                };
                itemLayout.Children.Add(separator);

                return itemLayout;
            });
        }

        private Color FindColorResource(string key)
        {
            // A value under the key that is not a Color is skipped rather than cast, and the
            // search moves on to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color color)
            {
                return color;
            }

            var applicationResources = Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out var appValue) && appValue is Color appColor)
            {
                return appColor;
            }

            // This is reached when neither dictionary holds a Color under the key, for example if
            // the key is missing from both.
            return Color.Default;
        }
    }
}
