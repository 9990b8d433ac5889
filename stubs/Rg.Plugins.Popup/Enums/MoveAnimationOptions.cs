// Stand-in for Rg.Plugins.Popup.Enums.MoveAnimationOptions (Rg.Plugins.Popup package): where a popup enters/leaves from.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}
