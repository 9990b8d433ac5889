using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Removes the native border/underline of an entry, editor, picker or search bar.
    /// Drawing only: the platform effect does the work, nothing changes off-device.
    /// </summary>
    public class RemoveEntryBorderEffect : RoutingEffect
    {
        public RemoveEntryBorderEffect() : base($"{EffectNames.Group}.{nameof(RemoveEntryBorderEffect)}")
        {
        }
    }
}
