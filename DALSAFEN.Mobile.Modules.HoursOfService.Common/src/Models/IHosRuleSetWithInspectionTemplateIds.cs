using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A rule set together with the inspection forms it requires.
    /// </summary>
    public interface IHosRuleSetWithInspectionTemplateIds : IHosRuleSet, IHosRequiredInspections
    {
    }
}
