using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Controls
{
    /// <summary>
    /// A button drawn with a gradient from StartColor to EndColor (styles GreenGradientButton, RedGradientButton,
    /// SecondaryButton set both). The platform renderer paints the gradient and its shadow.
    /// </summary>
    public class GradientShadowButton : Button
    {
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientShadowButton), Color.Default);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientShadowButton), Color.Default);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }
    }
}
