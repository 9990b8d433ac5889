/*
 * Page code-behind that turns the back button into the view model's previous-step command, and
 * scrolls the checkpoint view back to the top whenever the bound context raises any property
 * change.
 */
using System.ComponentModel;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformInspectionView : ContentPage
    {
        /// <summary>
        /// Holds the subscribed context so its handler can be detached when the binding context is
        /// replaced.
        /// </summary>
        INotifyPropertyChanged _context;

        public PerformInspectionView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            PerformInspectionViewModel context = BindingContext as PerformInspectionViewModel;

            if (context != null)
            {
                context.PreviousStepCommand.Execute(null);
            }

            // Returning true consumes the press, so the page is not popped.
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_context != null)
            {
                _context.PropertyChanged -= _context_PropertyChanged;
            }

            _context = BindingContext as INotifyPropertyChanged;

            if (_context != null)
            {
                _context.PropertyChanged += _context_PropertyChanged;
            }
        }

        private void _context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for every property name, without animation; the task is not awaited.
            checkPointScroll.ScrollToAsync(0, 0, false);
        }
    }
}
