using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Controls
{
    /// <summary>
    /// An image whose opaque pixels are drawn in TintColor (icons that follow the light/dark theme).
    /// The platform renderer applies the tint and caches the source.
    /// </summary>
    public class TintedCachedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedCachedImage), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
