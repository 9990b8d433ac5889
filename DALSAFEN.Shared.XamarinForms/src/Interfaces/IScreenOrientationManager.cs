using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Interfaces
{
    /// <summary>
    /// Locks the screen to an orientation (Horizontal = landscape, Vertical = portrait); null gives the device default back.
    /// </summary>
    public interface IScreenOrientationManager
    {
        void SetOrientation(StackOrientation? orientation);
    }
}
