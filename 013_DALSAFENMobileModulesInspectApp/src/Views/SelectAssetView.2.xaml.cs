using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Shared.XamarinForms.Controls;
using DALSAFEN.Shared.XamarinForms.Behaviors;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    public partial class SelectAssetView : ContentPage
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var header = new ListViewDynamicGroupHeader();

                var layout = new StackLayout();
                // Both theme colours are looked up once when the template runs, so later resource
                // changes do not reach existing headers.
                layout.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty, FindResource("Background"), FindResource("BackgroundDark"));

                var label = new Label
                {
                    Text = Strings.SelectAsset_MoreAssets,
                    Style = FindResource("BoldText") as Style,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0d, 5d)
                };
                // Binding "Key" through the inverse converter shows the caption only when the
                // group's Key converts to false, so keyed groups get an empty header row; the
                // converter resource must exist or the label stays visible.
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("Key", converter: FindResource("InverseBooleanConverter") as IValueConverter));

                layout.Children.Add(label);
                header.View = layout;
                return header;
            });
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level key overrides
        /// an app-wide one; an unknown key yields null, which turns the Style cast into no style.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
