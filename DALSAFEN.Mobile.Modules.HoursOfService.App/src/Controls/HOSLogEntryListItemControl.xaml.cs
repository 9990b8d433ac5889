/*
 * A content view built from compiled XAML that exposes one bindable flag, false by default, which
 * its binding source updates one way.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HOSLogEntryListItemControl : global::Xamarin.Forms.ContentView
    {
        /// <summary>
        /// The registered name must match the wrapper property so XAML bindings find it; OneWay
        /// passes source changes to the control but not back.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty IsAnnotationVisibleProperty = global::Xamarin.Forms.BindableProperty.Create(
            propertyName: nameof(IsAnnotationVisible),
            returnType: typeof(bool),
            declaringType: typeof(HOSLogEntryListItemControl),
            defaultValue: false,
            defaultBindingMode: global::Xamarin.Forms.BindingMode.OneWay);

        public bool IsAnnotationVisible
        {
            // Reads the bindable store, so binding and direct sets share one value.
            get => (bool)GetValue(IsAnnotationVisibleProperty);
            set => SetValue(IsAnnotationVisibleProperty, value);
        }

        /// <summary>
        /// Loads the compiled XAML layout before the view is used.
        /// </summary>
        public HOSLogEntryListItemControl() { InitializeComponent(); }
	}
}
