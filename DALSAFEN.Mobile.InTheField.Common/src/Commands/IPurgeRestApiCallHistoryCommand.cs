using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    /// <summary>
    /// Carries no data: its handler deletes the whole stored REST call history.
    /// </summary>
    public interface IPurgeRestApiCallHistoryCommand : ICommand
    {
    }
}
