using DALSAFEN.Shared.XamarinForms.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Views
{
    /// <summary>
    /// Shows the ImageSource of its SingleImageViewModel over the whole screen; a tap or the back button dismisses it.
    /// </summary>
    public class FullScreenImageView : ContentPage
    {
        public FullScreenImageView()
        {
            BackgroundColor = Color.Black;

            var image = new Image { Aspect = Aspect.AspectFit };
            image.SetBinding(Image.SourceProperty, nameof(SingleImageViewModel.ImageSource));

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Dismiss();
            image.GestureRecognizers.Add(tap);

            Content = image;
        }

        protected override bool OnBackButtonPressed()
        {
            Dismiss();
            return true;
        }

        private void Dismiss() => (BindingContext as SingleImageViewModel)?.OnDismiss();
    }
}
