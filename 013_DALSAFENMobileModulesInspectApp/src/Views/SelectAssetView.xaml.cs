using System;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Interfaces;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAssetView : ContentPage
    {
        public SelectAssetView()
        {
            try
            {
                // If XAML loading throws, the error is only logged and the page is still
                // constructed, so named elements from the layout may be unset afterwards.
                InitializeComponent();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        protected override void OnAppearing()
        {
            Log.Verbose("SelectAssetView.OnAppearing() started");
            // Base call sits between the two trace entries so the log brackets any work the base
            // handler does.
            base.OnAppearing();

            Log.Verbose("SelectAssetView.OnAppearing() ended");
        }


        protected override void OnBindingContextChanged()
        {
            Log.Verbose("SelectAssetView.OnBindingContextChanged() started");
            // Xamarin.Forms propagates the new context to child elements here, so the trace pair
            // also times that propagation.
            base.OnBindingContextChanged();

            Log.Verbose("SelectAssetView.OnBindingContextChanged() ended");
        }
    }
}
