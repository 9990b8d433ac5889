/*
 * An asset belonging to a motor carrier, with a trailer flag and a branch name.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IMotorCarrierAsset : IAsset
    {
        int MotorCarrierId { get; }
        bool IsTrailer { get; }
        string BranchName { get; }
    }
}
