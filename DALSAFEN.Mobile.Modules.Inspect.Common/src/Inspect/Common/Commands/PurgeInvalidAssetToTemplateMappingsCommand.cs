/*
 * Command with no data; its type alone signals the purge of asset-to-template mappings.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public class PurgeInvalidAssetToTemplateMappingsCommand : ICommand
    {
    }
}
