using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Effects
{
    /// <summary>
    /// Marks the screen orientation a page wants while it is on top (Horizontal = landscape, Vertical = portrait,
    /// null = the device default). App.RefreshOrientation reads it and hands it to IScreenOrientationManager.
    /// </summary>
    public class PageOrientationEffect : RoutingEffect
    {
        public PageOrientationEffect() : base($"{EffectNames.Group}.{nameof(PageOrientationEffect)}")
        {
        }

        public StackOrientation? DesiredOrientation { get; set; }
    }
}
