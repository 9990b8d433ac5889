/*
 * Defines a launcher entry for an external mobile app as fixed overrides of AppLauncherModule:
 * display text, logo, per-platform store links and URL schemes, a scope and a sort value.
 */
using Xamarin.Forms;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.App.ExternalModules
{
    public class Netradyne_DriverI_Module : AppLauncherModule, IModuleSupersedesOtherModule
    {
        public override string DisplayName => Strings.Netradyne_DriverI_DisplayName;

        public override ImageSource Image => ImageSource.FromFile("netradyne_driveri_logo");

        /// <summary>
        /// Android points at a market: store URI, while iOS uses an https App Store link.
        /// </summary>
        public override string AppStoreAndroid => "market://details?id=com.netradyne.IDMS";
        public override string AppStoreiOS => "https://apps.apple.com/us/app/driveri/id1392990449";

        /// <summary>
        /// Android's scheme carries an sso path; the iOS scheme is bare.
        /// </summary>
        public override string AppSchemeAndroid => "driveri://sso";

        public override string AppSchemeiOS => "driveri://";

        public override string ScopeName => "driveridashcam:module";

        public override double Sequence => 1.5;

        /// <summary>
        /// Not an override: it implements IModuleSupersedesOtherModule, naming another module's
        /// scope.
        /// </summary>
        public string LowerPriorityScope => "safety:module";  // safety module

        public override string AppName => Strings.Netradyne_DriverI_AppName;

        /// <summary>
        /// Only forwards both services to the base class.
        /// </summary>
        public Netradyne_DriverI_Module(IDalsafenEnvironmentManager dalsafenEnvironmentManager, IPopUpService popupService) : base(dalsafenEnvironmentManager, popupService)
        {

        }
    }
}
