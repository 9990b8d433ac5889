/*
 * Command carrying one inspection to be saved, as an IInspection.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface ISaveInspectionCommand : ICommand
    {
        IInspection Inspection { get; }
    }
}
