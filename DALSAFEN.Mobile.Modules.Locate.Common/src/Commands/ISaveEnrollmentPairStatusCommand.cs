/*
 * Command carrying one enrollment pair status to save; the status holds its own device identifier.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveEnrollmentPairStatusCommand : ICommand
    {
        IEnrollmentPairStatus Status { get; }
    }
}
