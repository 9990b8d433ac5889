using System.Linq;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Rounds the corners of a view. Setting the attached CornerRadius puts the effect on the view
    /// (callers set only the property); the platform effect clips the view to that radius.
    /// </summary>
    public class RoundCornersEffect : RoutingEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0, propertyChanged: OnCornerRadiusChanged);

        public RoundCornersEffect() : base($"{EffectNames.Group}.{nameof(RoundCornersEffect)}")
        {
        }

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);

        private static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;

            var effect = view.Effects.OfType<RoundCornersEffect>().FirstOrDefault();
            if ((int)newValue > 0 && effect == null)
                view.Effects.Add(new RoundCornersEffect());
            else if ((int)newValue <= 0 && effect != null)
                view.Effects.Remove(effect);
        }
    }
}
