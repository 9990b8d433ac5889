/*
 * Command carrying an enrollment code together with a device identifier, for saving.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveEnrollmentCode : ICommand
    {
        IEnrollmentCode EnrollmentCode { get; }
        string DeviceId { get; }
    }
}
