/*
 * A ListView that turns taps handled by TapGestureRecognizer_Tapped into a run of the bindable
 * SelectionCommand, passing the tapped view's binding context.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSSelectionListView : ListView
    {
        #region Bindable Properties
        /// <summary>
        /// Created with no default value, so SelectionCommand stays null until bound or set.
        /// </summary>
        public static BindableProperty SelectionCommandProperty = BindableProperty.Create(nameof(SelectionCommand), typeof(ICommand), typeof(HOSSelectionListView));

        public ICommand SelectionCommand
        {
            get { return (ICommand)GetValue(SelectionCommandProperty); }
            set { SetValue(SelectionCommandProperty, value); }
        }
        #endregion

        public HOSSelectionListView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // With no command set the tap does nothing. A sender that is not a BindableObject
            // passes null. CanExecute is never checked.
            this.SelectionCommand?.Execute((sender as BindableObject)?.BindingContext);
        }
    }
}
