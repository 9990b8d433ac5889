using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    /// <summary>
    /// Marks uploaded inspections past the retention window as expired.
    /// </summary>
    public interface IExpireOldInspectionsCommand : ICommand
    {
    }
}
