using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Colours the native search bar (its text field and icons) to match the page theme.
    /// Drawing only: the platform effect does the work, nothing changes off-device.
    /// </summary>
    public class SearchBarColorEffect : RoutingEffect
    {
        public SearchBarColorEffect() : base($"{EffectNames.Group}.{nameof(SearchBarColorEffect)}")
        {
        }
    }
}
