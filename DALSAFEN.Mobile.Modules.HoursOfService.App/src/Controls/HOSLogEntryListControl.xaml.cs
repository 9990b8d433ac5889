/*
 * A CollectionView that lists log entries and exposes bindable commands, flags and an item
 * background color for its XAML and the host page to bind to. Tapping an entry runs the handler at
 * the bottom: it reads the first selected item, clears the selection, and passes that item to
 * EntryTappedCommand. The IsComplianceEnforced property defaults to true, while the other flags
 * default to false.
 */
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSLogEntryListControl : CollectionView, IComplianceEnforcementStatus
    {
        /// <summary>
        /// Each bindable property here defaults to TwoWay binding, so a value set on the control
        /// flows back to the bound source. The command properties start as null.
        /// </summary>
        public static readonly BindableProperty EntryTappedCommandProperty =
            BindableProperty.Create(nameof(EntryTappedCommand), typeof(ICommand), typeof(HOSLogEntryListControl), null, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty EditTappedCommandProperty =
            BindableProperty.Create(nameof(EditTappedCommand), typeof(ICommand), typeof(HOSLogEntryListControl), null, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty DeleteTappedCommandProperty =
            BindableProperty.Create(nameof(DeleteTappedCommand), typeof(ICommand), typeof(HOSLogEntryListControl), null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// CanEditDelete starts false, so edit and delete stay off until a binding turns them on.
        /// </summary>
        public static readonly BindableProperty CanEditDeleteProperty =
            BindableProperty.Create(nameof(CanEditDelete), typeof(bool), typeof(HOSLogEntryListControl), false, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ItemBackgroundColorProperty =
            BindableProperty.Create(nameof(ItemBackgroundColor), typeof(Color), typeof(HOSLogEntryListControl), Color.Transparent, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// This flag is the only one that starts true.
        /// </summary>
        public static readonly BindableProperty IsComplianceEnforcedProperty =
            BindableProperty.Create(nameof(IsComplianceEnforced), typeof(bool), typeof(HOSLogEntryListControl), true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsAnnotationVisibleProperty =
            BindableProperty.Create(nameof(IsAnnotationVisible), typeof(bool), typeof(HOSLogEntryListControl), false, defaultBindingMode: BindingMode.TwoWay);

        public HOSLogEntryListControl ()
        {
            // Loads the control's XAML, which the XamlCompilation attribute compiles at build
            // time.
            InitializeComponent ();
        }

        public ICommand EntryTappedCommand
        {
            // Each getter casts the stored value back to its declared type. An unset property
            // returns the default given to BindableProperty.Create.
            get => (ICommand)GetValue(EntryTappedCommandProperty);
            set => SetValue(EntryTappedCommandProperty, value);
        }

        public ICommand EditTappedCommand
        {
            get => (ICommand)GetValue(EditTappedCommandProperty);
            set => SetValue(EditTappedCommandProperty, value);
        }

        public ICommand DeleteTappedCommand
        {
            get => (ICommand)GetValue(DeleteTappedCommandProperty);
            set => SetValue(DeleteTappedCommandProperty, value);
        }

        public bool CanEditDelete
        {
            get => (bool)GetValue(CanEditDeleteProperty);
            set => SetValue(CanEditDeleteProperty, value);
        }

        public Color ItemBackgroundColor
        {
            get => (Color)GetValue(ItemBackgroundColorProperty);
            set => SetValue(ItemBackgroundColorProperty, value);
        }

        public bool IsComplianceEnforced
        {
            get => (bool)GetValue(IsComplianceEnforcedProperty);
            set => SetValue(IsComplianceEnforcedProperty, value);
        }

        public bool IsAnnotationVisible
        {
            get => (bool)GetValue(IsAnnotationVisibleProperty);
            set => SetValue(IsAnnotationVisibleProperty, value);
        }

        private void CollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CurrentSelection holds the items selected after the change.
            var log = e.CurrentSelection;

            // Verify the log is not empty or does not have any entries
            if (log == null || !log.Any())
                return;

            // Only the first selected item is passed on, so any others in a multiple selection are
            // ignored. Clearing SelectedItem raises this event again with an empty selection, and
            // the guard above returns early for it. Clearing also lets the same entry be tapped
            // twice in a row. If no command is bound, the tap does nothing.
            var selectedEntry = log?.FirstOrDefault() ?? null;

            // Deselect the item
            this.SelectedItem = null;

            // Execute the command with the driver log entry
            EntryTappedCommand?.Execute(selectedEntry);
        }
    }
}
