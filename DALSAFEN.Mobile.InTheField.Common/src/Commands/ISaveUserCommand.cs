/*
 * Command contract bundling a user, a PIN string and a mobile group id, all get-only through this
 * interface.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public interface ISaveUserCommand : ICommand
    {
        IUser User { get; }
        string Pin { get; }
        int MobileGroupId { get; }
    }
}
