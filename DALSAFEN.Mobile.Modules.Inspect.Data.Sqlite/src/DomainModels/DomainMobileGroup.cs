/*
 * Maps a stored MobileGroup row to the shared IMobileGroup model.
 */
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainMobileGroup : IMobileGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PIN { get; set; }

        public DomainMobileGroup(TableModels.MobileGroup mobileGroup)
        {
            Id = mobileGroup.Id;
            Name = mobileGroup.Name;
            // The row's CompanyPIN column supplies the PIN property.
            PIN = mobileGroup.CompanyPIN;
        }
    }
}
