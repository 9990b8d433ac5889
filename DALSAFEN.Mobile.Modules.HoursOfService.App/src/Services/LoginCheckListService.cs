/*
 * Walks the operator through the login steps in a fixed order: select a motor carrier, provide a
 * valid driver's license, scan a vehicle, then open the main tabbed screen. Each call inspects the
 * current context and pushes only the first step that is still unmet, so it is called again after
 * each step finishes.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Services
{
	[RegisterType(RegistrationType.Singleton)]
	internal class LoginCheckListService : ILoginCheckListService
	{
		readonly IDriverContextService _driverContext;

		public LoginCheckListService(IDriverContextService driverContext)
		{
			_driverContext = driverContext;
		}

		/// <summary>
		/// The source view model supplies the navigator, and its type tells whether the vehicle
		/// scan has just run.
		/// </summary>
		public async Task AdvanceToNextItem(IViewModel source)
		{
			// first select a motor Carrier - always needed before proceeding 
			if (_driverContext.CurrentMotorCarrier == null)
			{
				await source.Navigator.PushAsync<SelectMotorCarrierViewModel>();
			}
            else if (!await _driverContext.IsCurrentDriversLicensePresentAndValidAsync())
			{
				await source.Navigator.PushAsync<DriversLicenseViewModel>();
			}
            else if (source?.GetType() != typeof(VehicleScanViewModel))
            {
                // The scan screen's completion is redirected back into this method with the scan
                // view model as source. That call finds a VehicleScanViewModel source and, once
                // the carrier and license checks still pass, sets the main tabbed root.
                await source.Navigator.PushAsync<VehicleScanViewModel>(vm =>
                                                                       vm.OverrideOnComplete =
                                                                           async (_) =>
                                                                               await AdvanceToNextItem(vm)
                     );
            }
            else
			{
				// Replaces the navigation root rather than pushing, so the login screens do not
				// stay beneath the main screen.
				source?.Navigator?.SetRoot<HOSMainTabbedViewModel>();
            }
        }
	}
}
