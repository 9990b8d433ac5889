/*
 * Command pairing a local inspection id with the id the server assigned.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IUpdateInspectionServerIdCommand :  ICommand
    {
        int InspectionId { get; }
        int ServerId { get; }
    }
}
