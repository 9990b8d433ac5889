// Stand-in for Rg.Plugins.Popup.Animations.ScaleAnimation (Rg.Plugins.Popup package): a popup growing/shrinking into place.
namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : MoveAnimation
    {
        public ScaleAnimation()
        {
            PositionIn = Enums.MoveAnimationOptions.Center;
            PositionOut = Enums.MoveAnimationOptions.Center;
        }

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;
    }
}
