/*
 * A view model with no behavior of its own, whose view is a plain ContentPage as declared by its
 * IViewModelFor<ContentPage> interface.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public class EmptyViewModel : BaseViewModel, IViewModelFor<ContentPage>
    {
        public EmptyViewModel()
        : base()
        {
        }
    }
}
