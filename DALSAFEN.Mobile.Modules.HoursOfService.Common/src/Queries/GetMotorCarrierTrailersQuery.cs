using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The trailers of a motor carrier.
    /// </summary>
    public class GetMotorCarrierTrailersQuery : IQuery
    {
        public int MotorCarrierId { get; set; }
    }
}
