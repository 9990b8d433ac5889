using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// Every operator known on the device.
    /// </summary>
    public class GetAllKnownOperatorsQuery : IQuery
    {
    }
}
