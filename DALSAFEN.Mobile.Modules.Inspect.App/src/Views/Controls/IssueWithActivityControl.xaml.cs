/*
 * Xamarin.Forms view that exposes an IIssueWithActivity as a bindable property, so its compiled
 * XAML layout can bind to it.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssueWithActivityControl : ContentView
    {
        /// <summary>
        /// Binding is two-way by default, so values the control sets flow back to the bound source;
        /// with no default given, the value starts as null.
        /// </summary>
        public static BindableProperty IssueWithActivityProperty = BindableProperty.Create(
            nameof(IssueWithActivity), typeof(IIssueWithActivity), typeof(IssueWithActivityControl),
            defaultBindingMode: BindingMode.TwoWay);

        public IIssueWithActivity IssueWithActivity
        {
            get => (IIssueWithActivity)GetValue(IssueWithActivityProperty);
            set => SetValue(IssueWithActivityProperty, value);
        }

        public IssueWithActivityControl()
        {
            InitializeComponent();
        }
    }
}
