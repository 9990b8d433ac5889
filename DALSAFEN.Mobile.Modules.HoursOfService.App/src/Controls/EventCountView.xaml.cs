/*
 * Shows a bindable event count as text: whenever EntryCount changes, the static callback picks a
 * localized phrase and writes it to DisplayCount on the main thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventCountView : ContentView
    {
        /// <summary>
        /// The default is -1, and Xamarin.Forms raises propertyChanged only when the value actually
        /// changes, so the text stays as the XAML sets it until a count other than -1 is assigned.
        /// </summary>
        public static readonly BindableProperty EntryCountProperty = BindableProperty.Create(nameof(EntryCount),
                                                                            typeof(int),
                                                                            typeof(EventCountView),
                                                                            -1,
                                                                            defaultBindingMode: BindingMode.OneWay,
                                                                            propertyChanged: OnCountUpdate);

        public int EntryCount
        {
            get { return (int)GetValue(EntryCountProperty); }
            set { SetValue(EntryCountProperty, value); }
        }

        public EventCountView()
        {
            InitializeComponent();
        }

        private static void OnCountUpdate(BindableObject source, object old, object newValue)
        {
            if (source is EventCountView viewer && newValue is int val)
            {
                // Zero and any negative count fall through to the no-events text; 1 gives the
                // one-event text, and 5 gives "5 " followed by the plural word.
                var countStr = Strings.EventCountView_NoEvents;
                if (val == 1)
                    countStr = Strings.EventCountView_OneEvent;
                else if (val > 1)
                    countStr = $"{val} {Strings.EventCountView_Events}";
                // The text is set on the main thread, which Xamarin.Forms requires for UI changes,
                // so a count set from another thread still updates the view.
                Device.BeginInvokeOnMainThread(() => {
                    viewer.DisplayCount.Text = countStr;
                });
            }
        }
    }
}
