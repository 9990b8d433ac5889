/*
 * Driver's license exposed through IDriversLicense, with the owning operator, type ID, number,
 * state, expiry and a current flag. ExpirationDate is a DateTime, not a DateTimeOffset, so it has
 * no offset.
 */
using Newtonsoft.Json.Linq;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriversLicenseDto : IDriversLicense
    {
        public int Id { get; set; }
        public int OperatorId { get; set; }
        public int TypeId { get; set; }
        public string Number { get; set; }
        public string State { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool IsCurrent { get ; set ; }
    }
}
