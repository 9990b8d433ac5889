/*
 * Mobile group with a settable id, name and PIN.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups
{
    public interface IMobileGroup
    {

        int Id { get; set; }

        string Name { get; set; }

        string PIN { get; set; }
    }
}
