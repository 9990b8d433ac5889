/*
 * Declares two RecordData overloads that take a vehicle plus either an engine control module
 * reading or an ignition state change message.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IECM_LogService
	{
		void RecordData(IMotorCarrierVehicle vehicle, IEngineControlModuleReading data);

		void RecordData(IMotorCarrierVehicle vehicle, IIgnitionStateChangeMessage data);
    }
}
