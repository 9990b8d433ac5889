using System;
using System.Linq;
using DALSAFEN.Shared.XamarinForms.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailerEntryView : ContentPage
    {
        public TrailerEntryView()
        {
            InitializeComponent();
        }

        private sealed partial class TrailerItemTemplate
        {
            /// <summary>
            /// Builds the row view for one trailer; the row's binding context is the trailer item,
            /// so "Name" and "." resolve against it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Null when no TrailerEntryView is among the parents; the tap command and list
                // bindings then have no source.
                var rootView = parentValues.OfType<TrailerEntryView>().FirstOrDefault();
                var filteredTrailerListView = rootView?.FindByName<View>("FilteredTrailerListView");

                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                label.TextColor = (Color)FindResource("IS_BlackBlue");
                label.Padding = new Thickness(5);
                label.Margin = new Thickness(0, 5);
                label.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
                label.Style = (Style)FindResource("TrailerText");

                var backgroundBinding = new MultiBinding
                {
                    Converter = (IMultiValueConverter)FindResource("AlternateBackgroundColor")
                };
                backgroundBinding.Bindings.Add(new Binding("."));
                // The converter receives the item, the whole filtered list, then the two colours
                // in this order, so reordering these bindings swaps or breaks the alternation.
                backgroundBinding.Bindings.Add(new Binding("BindingContext.FilteredKnownTrailers", source: filteredTrailerListView));
                // Colours are passed as fixed binding sources because a MultiBinding only hands
                // its converter bound values.
                backgroundBinding.Bindings.Add(new Binding(".", source: FindResource("IS_OffWhite")));
                backgroundBinding.Bindings.Add(new Binding(".", source: FindResource("HOS_Page_Background_Color")));
                label.SetBinding(VisualElement.BackgroundColorProperty, backgroundBinding);

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectTrailerCommand", source: rootView));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label.GestureRecognizers.Add(tapGesture);

                return label;
            }

            private object FindResource(string key)
            {
                // Resources on nearer parents take precedence over application resources with the
                // same key.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // A key missing everywhere makes this indexer throw.
                return Application.Current.Resources[key];
            }
        }
    }
}
