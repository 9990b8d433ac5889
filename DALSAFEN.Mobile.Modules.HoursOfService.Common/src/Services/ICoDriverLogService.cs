using System.Threading.Tasks;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// A completely different instance of IBaseDriverLogService where it only applies to a single
    /// CoDriver, across multiple vehicles and connections/disconnections.
    /// It cannot do things like get the current driver status
    /// (because a bluetooth connection to a vehicle may or may not exist)
    /// but can do things like record CertifiedEvents, or EngineOn/Off events.
    /// </summary>
    public interface ICoDriverLogService : IBaseDriverLogService
    {
        /// <summary>
        /// Must be called before the other members are used.
        /// </summary>
        void Init();
        /// <summary>
        /// Reads the co-driver status directly, because CalculateDriverStatus needs a connected
        /// vehicle.
        /// </summary>
        Task<HosOperatorDutyStatus> GetOperatorDutyStatusAsync();
    }
}
