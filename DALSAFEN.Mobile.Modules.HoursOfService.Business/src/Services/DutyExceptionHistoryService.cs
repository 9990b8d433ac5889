/*
 * Reads the current driver's claimed shift duty exceptions between two times from the local store.
 * It then links each claim to the defined exception type that has the same exception type id, so
 * callers receive claims with their definitions filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

using DALSAFEN.Shared.Mobile.Framework.Extensions;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DutyExceptionHistoryService : IDutyExceptionHistoryService
    {
        private readonly IDutyExceptionDefinitionService _dutyExceptionDefinitionService;
        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;

        public DutyExceptionHistoryService(IDutyExceptionDefinitionService dutyExceptionDefinitionService,
            IDriverContextService driverContextService,
            ICommandQueryRunner commandQueryRunner)
        {
            _dutyExceptionDefinitionService = dutyExceptionDefinitionService;
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
        }

        public async Task<IEnumerable<ILocalClaimedShiftDutyException>> GetClaimedShiftDutyExceptions(DateTimeOffset start, DateTimeOffset stop)
        {
            var query = new GetClaimedShiftDutyExceptionsQuery
            {
                OperatorId = _driverContextService?.CurrentDriver?.Id ?? 0,
                Start = start,
                Stop = stop
            };

            var claims = await _commandQueryRunner.HandleLocalQuery<GetClaimedShiftDutyExceptionsQuery, IEnumerable<ILocalClaimedShiftDutyException>>(query);
            var types = _dutyExceptionDefinitionService.GetAllDefinedExceptionTypes();

            // If the query returns null, the loop runs over an empty sequence and null is returned
            // as it is.
            foreach (var claim in claims ?? Enumerable.Empty<ILocalClaimedShiftDutyException>())
            {
                // A claim with no matching definition, or a null definition list, gets a null
                // Exception; when several definitions share an id, the first one is used.
                claim.Exception = types?.FirstOrDefault(def => def.ExceptionTypeId == claim.ExceptionTypeId);
            }

            return claims;
        }
    }
}
