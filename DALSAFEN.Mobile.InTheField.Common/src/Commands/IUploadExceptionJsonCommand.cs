/*
 * Command contract exposing its exception data as one get-only JSON string.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public interface IUploadExceptionJsonCommand : ICommand
    {
        string ExceptionJson { get; }
    }
}
