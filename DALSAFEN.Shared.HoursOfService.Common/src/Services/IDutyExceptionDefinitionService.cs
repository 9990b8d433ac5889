using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Common.Services
{
    /// <summary>
    /// Defines a service for accessing duty exceptions and duty exemption definitions.
    /// </summary>
    public interface IDutyExceptionDefinitionService
    {
        /// <summary>
        /// Gets all predefined or persisted exceptions.
        /// </summary>
        IEnumerable<IHosRuleException> GetAllDefinedExceptionTypes();

        /// <summary>
        /// Gets all predefined or persisted duty exemptions.
        /// </summary>
        IEnumerable<IHosDutyExemption> GetAllDefinedDutyExemptionTypes();
    }
}
