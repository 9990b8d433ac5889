using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnassignedDriveTimeListView : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Builds one row cell for an unassigned drive-time entry, with the date and name stacked
        /// on the left and the event count on the right.
        /// </summary>
        private ViewCell CreateDriveTimeCell()
        {
            var tapGesture = new TapGestureRecognizer();
            // The cell's own binding context is the row entry, so the command is looked up on
            // thisView's binding context instead.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SelectDriveTimeCommand", source: thisView));
            // Hands the whole row entry to the command.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var dateLabel = new Label();
            dateLabel.SetBinding(Label.TextProperty,
                new Binding("LogStartedOn", stringFormat: "{0:MMMM dd, yyyy}"));

            var nameLabel = new Label { FontSize = 14 };
            Grid.SetRow(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var eventCount = new EventCountView();
            eventCount.SetBinding(EventCountView.EntryCountProperty, new Binding("EntryCount"));
            Grid.SetColumn(eventCount, 1);
            // Spans both rows in the fixed 100-wide column.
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
            // The tap sits on the grid, so a tap anywhere in the row selects the entry.
            grid.GestureRecognizers.Add(tapGesture);
            grid.Children.Add(dateLabel);
            grid.Children.Add(nameLabel);
            grid.Children.Add(eventCount);

            return new ViewCell { View = grid };
        }
    }
}
