/*
 * Plain settable holder for a motor carrier's id, name and USDOTNo, with no logic.
 */
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainMotorCarrier : Common.Models.IMotorCarrier
    {
        public string Name { get; set; }
        public string USDOTNo { get; set; }
        public int Id { get; set; }
    }
}
