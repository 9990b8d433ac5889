/*
 * Declares a query of unassigned operation records, optionally limited to one vehicle, and a claim
 * of selected records that returns an office request upload result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IUnassignedDriveTimeService
	{
		Task<IEnumerable<IUnassignedOperationRecord>> GetUnassignedOperationRecords(IMotorCarrierVehicle asset = null);

		Task<OfficeRequestUploadResult> ClaimUnassignedDriveTime(IEnumerable<IUnassignedOperationRecord> records);
	}
}
