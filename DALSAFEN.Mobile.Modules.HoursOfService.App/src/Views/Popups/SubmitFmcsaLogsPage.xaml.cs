/*
 * Defines a popup page built on BottomDrawerPopup, with its layout compiled from XAML at build
 * time and no behavior of its own beyond loading that markup.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    /// <summary>
    /// Submit FMCSA Logs popup page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitFmcsaLogsPage : BottomDrawerPopup
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubmitFmcsaLogsPage()
        {
            // Builds the XAML-defined visual tree, so named elements stay null until this call
            // returns.
            InitializeComponent();
        }

        #endregion
    }
}
