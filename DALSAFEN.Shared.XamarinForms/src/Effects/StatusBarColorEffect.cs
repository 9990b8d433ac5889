using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Colours the device status bar like the view it is attached to (page headers).
    /// Drawing only: the platform effect does the work, nothing changes off-device.
    /// </summary>
    public class StatusBarColorEffect : RoutingEffect
    {
        public StatusBarColorEffect() : base($"{EffectNames.Group}.{nameof(StatusBarColorEffect)}")
        {
        }
    }
}
