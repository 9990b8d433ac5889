/*
 * Carries only an enrollment short code for IEnrollmentCode; it has no id or device id.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using Xamarin.CommunityToolkit;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels
{
    internal class DomainEnrollmentCode : IEnrollmentCode
    {
        public string ShortCode { get; set; }
    }
}
