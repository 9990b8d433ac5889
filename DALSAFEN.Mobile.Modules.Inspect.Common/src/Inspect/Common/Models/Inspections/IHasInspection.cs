/*
 * Implemented by anything that exposes one inspection.
 */
namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IHasInspection
    {
        IInspection Inspection { get; }
    }
}
