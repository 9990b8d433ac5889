/*
 * Declares asynchronous license operations: the driver and the co-driver each have a matching
 * getter and setter, and there is a list of selectable license types with a conditional refresh of
 * its cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDriversLicenseService
	{
		Task<IEnumerable<IDriversLicense>> GetDriversLicenses();

		Task<IEnumerable<IDriversLicense>> GetCoDriversLicenses();

		Task<IEnumerable<IHasDisplayNameAndId>> GetAvailableDriverLicenseTypes();

		Task RefreshDriverLicenseTypesCacheIfNeeded();

		/// <summary>
		/// The issuing state and the license type are passed in the same display-name-and-id shape
		/// that GetAvailableDriverLicenseTypes returns.
		/// </summary>
		Task<bool> SetDriversLicenseAsync(string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, System.DateTime expiration);

		Task<bool> SetCoDriversLicenseAsync(string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, System.DateTime expiration);
	}
}
