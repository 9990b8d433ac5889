using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.ViewModels
{
    /// <summary>
    /// View model of FullScreenImageView: the one image shown, and what dismissing it does.
    /// </summary>
    public class SingleImageViewModel : INotifyPropertyChanged
    {
        private ImageSource _imageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageSource ImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called when the user dismisses the image (tap or back).
        /// </summary>
        public virtual void OnDismiss()
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
