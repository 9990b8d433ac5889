/*
 * Command carrying an inspection to verify together with the raw bytes of a signature.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IVerifyInspectionCommand : ICommand
    {
        IInspection Inspection { get; }
        byte[] SignatureBytes { get; }
    }
}
