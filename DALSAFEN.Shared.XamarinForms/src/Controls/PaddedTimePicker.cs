using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Controls
{
    /// <summary>
    /// TimePicker with inner padding between its border and its text (the platform renderer applies it).
    /// </summary>
    public class PaddedTimePicker : TimePicker
    {
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(PaddedTimePicker), default(Thickness));

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }
    }
}
