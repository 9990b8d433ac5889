// Stand-in for the animation base of the Rg.Plugins.Popup package: timings and easings of a popup's entry and exit.
// Off-device nothing is drawn, so the values are kept for the page and no frames are run.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public abstract class BaseAnimation : BindableObject
    {
        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;
    }
}
