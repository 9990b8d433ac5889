/*
 * Shared base for view models bound to the secondary login page. It holds the mobile group taken
 * from the security context, the PIN text, the button, placeholder and message texts, and a PIN
 * login command that subclasses assign. Going back also pops this view model from the navigator.
 */
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Strings = DALSAFEN.Mobile.Modules.HoursOfService.App.Strings;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal abstract class BaseSecondaryLoginViewModel : BaseViewModel,
        IViewModelFor<SecondaryLoginPage>
    {
        /// <summary>
        /// Captured once in the constructor, so a later change of group in the security context is
        /// not reflected here.
        /// </summary>
        public IMobileGroup MobileGroup { get; protected set; }

        public string ButtonText { get => GetValue<string>(); protected set => SetValue(value); }
        public string LoginMessage { get => GetValue<string>(); protected set => SetValue(value); }
        /// <summary>
        /// Publicly settable so the page can bind the PIN entry to it.
        /// </summary>
        public string Pin { get => GetValue<string>(); set => SetValue(value); }
        public string PlaceholderText { get => GetValue<string>(); protected set => SetValue(value); }

        public ICommand PinLoginCommand { get; set; }

        public BaseSecondaryLoginViewModel(ISecurityContextAccessor securityContextAccessor)
        {
            MobileGroup = securityContextAccessor.MobileGroup;
            Title = Strings.SecondaryLogin_Title;
            PlaceholderText = Strings.SecondaryLogin_EnterPinPlaceholder;
        }

        protected override void NavigateBack(object args)
        {
            base.NavigateBack(args);
            // When Navigator is null, only the base back handling runs.
            Navigator?.PopAsync(this);
        }
    }
}
