/*
 * Code-behind for the logs tab that loads its compiled XAML and logs, rather than rethrows, any
 * exception raised while a new binding context is applied.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsTabView : TabContentView
    {
        public LogsTabView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // A failure in the base handling is swallowed after logging, so the tab stays on
            // screen.
            try
            {
                base.OnBindingContextChanged();
            }
            catch(Exception ex)
            {
                Log.Error(ex, "LogsTabView.OnBindingContextChanged()");
            }
        }
    }
}
