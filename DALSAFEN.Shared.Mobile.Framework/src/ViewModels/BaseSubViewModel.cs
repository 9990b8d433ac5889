/*
 * Base for view models shown inside sub-view navigation. Its back and close commands log the tap
 * and call the overridable OnBack and OnClose, which forward to SubViewNavigator.
 */
using System.Windows.Input;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Views;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public class BaseSubViewModel : BaseViewModel
    {
        /// <summary>
        /// While null, OnBack and OnClose do nothing.
        /// </summary>
        public ISubViewNavigation SubViewNavigator { get; set; }

        public ICommand BackCommand { get; set; }
        public ICommand CloseCommand { get; set; }

        public BaseSubViewModel()
        : base()
        {
            BackCommand = new LoggingCommand(() => OnBack(), "User tapped back on subview navigation", this);
            CloseCommand = new LoggingCommand(() => OnClose(), "User closed subview navigation", this);
        }

        public virtual void OnBack()
        {
            SubViewNavigator?.Pop();
        }

        public virtual void OnClose()
        {
            SubViewNavigator?.Close();
        }
    }
}
