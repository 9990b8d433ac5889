/*
 * Command contract exposing a settable IMobileGroup from the shared framework's mobile group
 * models.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public interface ISaveMobileGroupCommand : ICommand
    {
        IMobileGroup MobileGroup { get; set; }
    }
}
