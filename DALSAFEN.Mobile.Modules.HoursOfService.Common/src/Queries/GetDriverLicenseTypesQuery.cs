using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The list of driver's license types.
    /// </summary>
    public class GetDriverLicenseTypesQuery : IQuery
    {
    }
}
