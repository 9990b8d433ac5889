/*
 * Registers this assembly's non-generic implementation classes as singletons in the given
 * dependency container, skipping a fixed exclusion list.
 */
using System;
using System.Linq;
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE
{
	public class PackageDependencies : IRegisterDependencies
	{
		public static void RegisterDependencies(IDependencyRegistration container)
		{
			var packageAssembly = typeof(PackageDependencies).Assembly;
			// This registrar and the Bluetooth vehicle, monitor and GPS data types are kept out of
			// the container.
			var doNotRegisterClasses = new Type[] {
				typeof(PackageDependencies),
				typeof(ConnectedMotorCarrierVehicleWithBt),
				typeof(BtVehicleMonitor),
				typeof(GpsCharacteristicData)
			};

			container.RegisterNonGenericImplementations(packageAssembly, ctx => !doNotRegisterClasses.Contains(ctx.ImplementationType), Lifestyle.Singleton);
		}
	}
}
