/*
 * Compiled-XAML Xamarin.Forms page whose only added behavior is a guard around binding-context
 * changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLogsPage : ContentPage
    {
        public EditLogsPage()
        {
            InitializeComponent();            
        }

        protected override void OnBindingContextChanged()
        {
            // Any exception from the base handler is logged and swallowed rather than rethrown to
            // the code that assigned BindingContext.
            try
            {
                base.OnBindingContextChanged();                
            }
            catch (Exception exc)
            {
                Log.Error(exc, "EditLogsTabbedPage.OnBindingContextChanged()");
            }
        }
    }
}
