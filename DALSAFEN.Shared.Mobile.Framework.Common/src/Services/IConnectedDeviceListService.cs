using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    /// <summary>
    /// Modules register with this service to let users know that a given device
    /// should stay connected. For example, VehiclePower tells users to connect
    /// the VP3, and TrailerTransport tells users to connect the TT1.
    /// </summary>
    public interface IConnectedDeviceListService : IRegisterInCollection
    {
        IEnumerable<IConnectedDevice> GetConnectedDevices();
    }
}
