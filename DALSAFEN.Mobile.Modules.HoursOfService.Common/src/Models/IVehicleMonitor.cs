using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IVehicleMonitor : IDisposable
    {
        /// <summary>
        /// Readings, ignition, location, VIN and phone details each arrive on their own event, so
        /// subscribers must attach to each one they need.
        /// </summary>
        event EventHandler<IEngineControlModuleReading> NewReading;
        event EventHandler<IIgnitionStateChangeMessage> IgnitionStateUpdated;
        event EventHandler<ILocation> LocationUpdated;
        event EventHandler<string> VinUpdated;
        event EventHandler<string> PhoneNumberUpdated;
        event EventHandler<string> PhoneNetworkIdUpdated;

        /// <summary>
        /// Guard property if some specific logic needs to be run if the vehicle
        /// monitor got a request to connect, as opposed to when it got a request
        /// to disconnect.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// This is a guard property to check if a connected vehicle is active to begin with
        /// or if we would be performing init() functionality which includes doing the manual
        /// bluetooth connection to the vehicle/core in use. If all of this stuff has been manually performed
        /// and we just want to turn up the app attention and turn off the screen, we don't
        /// want to re-init all that stuff again.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Identifies this monitor instance, so events from an old, disposed instance can be told
        /// apart from the current one.
        /// </summary>
        int InstanceId { get; }

        /// <summary>
        /// Returns false when setup does not succeed. Check IsActive first to avoid repeating
        /// setup.
        /// </summary>
        Task<bool> InitAsync();

        /// <summary>
        /// Used for test cases to pass in a lower-than-default value for timeout
        /// </summary>
        Task<bool> InitAsync(int millisecondTimeout);
    }
}
