/*
 * Shows one checkpoint image when the state is entered with an image-type checkpoint, preferring
 * the local file over the server URL. Any case that cannot show an image navigates back instead of
 * completing entry into the state.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ViewInspectionImageState : BaseApplicationState,
        IStateViewModel<ViewInspectionImageViewModel>
    {
        public override Task StateEnteredAsync()
        {
            if (InitialData is IInspectionCheckpoint checkpoint && checkpoint.Type.IsImageType)
            {
                if (CurrentViewModel is ViewInspectionImageViewModel vm)
                {
                    // This test uses IsNullOrEmpty while the local-file branch uses
                    // IsNullOrWhiteSpace. A whitespace-only LocalImageFile with no server URL
                    // passes here, sets no image source and still enters the state.
                    if(!string.IsNullOrEmpty(checkpoint.ServerImageUrl)
                        || !string.IsNullOrEmpty(checkpoint.LocalImageFile))
                    {
                      if(!string.IsNullOrWhiteSpace(checkpoint.LocalImageFile))
                        {
                            vm.ImageSource = ImageSource.FromFile(checkpoint.LocalImageFile);
                        }
                        else if (!string.IsNullOrEmpty(checkpoint.ServerImageUrl))
                          {
                              // The Uri constructor throws for a relative or malformed string, and
                              // nothing in this method catches it.
                              vm.ImageSource = ImageSource.FromUri(new Uri(checkpoint.ServerImageUrl));
                          }

                        return base.StateEnteredAsync();
                    }
                    else
                    {
                        Log.Warning("ViewInspectionImageState - No image path provided");
                    }
                }
            }
            // Reached when InitialData is not an image checkpoint, when the view model is of
            // another type, or when both paths are empty. On this path base.StateEnteredAsync is
            // not called.
            return OnNavigateBackRequested(this, new ViewModelEventArgs(null));
        }
    }
}
