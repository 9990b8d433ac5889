/*
 * Passes a tapped list entry to the page's view model, awaiting its SelectFormTemplate before
 * clearing the list's selection.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFormTemplateView : ContentPage
    {
        public SelectFormTemplateView( )
        {
            this.InitializeComponent( );
        }

        private async void TemplateView_ItemSelected( object sender , SelectedItemChangedEventArgs e )
        {
            // A null selection, another item type or another binding context fails this check, so
            // the handler does nothing.
            if ( this.BindingContext is SelectFormTemplateViewModel viewModel &&
                sender is Xamarin.Forms.ListView listView &&
                listView.SelectedItem is IFormTemplate selectedForm )
            {
                await viewModel.SelectFormTemplate( selectedForm );
                // Clearing the selection lets the same template be picked again; the ItemSelected
                // this raises carries null and returns early.
                listView.SelectedItem = null;
            }
        }
    }
}
