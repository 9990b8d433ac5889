/*
 * Command contract exposing a get-only IRestApiCall; each implementer decides how Call gets its
 * value.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public interface ISaveRestApiCallCommand : ICommand
    {
        IRestApiCall Call { get; }
    }
}
