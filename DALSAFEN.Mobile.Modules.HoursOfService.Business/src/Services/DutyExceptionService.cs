/*
 * Lists, records and removes claimed duty exceptions for the current driver, and tells listeners
 * each time a new claim is saved. ClaimAsync builds a save command, runs it as a local command and
 * then raises ExceptionClaimed with that same command as the event data. GetAvailableClaimsAsync
 * decides which defined exception types may still be claimed. It reads the current rule set and
 * the driver log cycle, keeps the types whose rule flag allows them, and drops any type already
 * claimed. History reads and purges go to the history service or to local commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Business.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DutyExceptionService : IDutyExceptionService
    {
        /// <summary>
        /// Static, so all instances share one invocation list. A handler added through any instance
        /// fires for claims made through every instance.
        /// </summary>
        private static EventHandler<DALSAFEN.Shared.HoursOfService.Common.Models.IClaimedShiftDutyException>
                    _exceptionClaimed = null;
        private readonly IHosRulesService _hosRulesService = null;
        private readonly IDriverLogService _driverLogService = null;
        private readonly IDutyExceptionDefinitionService _dutyExceptionDefinitionService = null;
        private readonly IDriverContextService _driverContextService = null;
        private readonly ICommandQueryRunner _commandQueryRunner = null;
        private readonly IDutyExceptionHistoryService _exceptionHistoryService = null;

        /// <summary>
        /// Maps an exception type id to a test on the current rule set. Types 1, 2 and 3 follow
        /// their rule-set flag, and all three give false when the rule set is null. Type 4 is never
        /// allowed. An id missing from this map makes the lookup in GetAvailableClaimsAsync throw.
        /// </summary>
        private static readonly Dictionary<int, Func<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleSet, bool>>
                                                _exceptionRuleMapping = new Dictionary<int, Func<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleSet, bool>>
                                                {
                                                    { 1, (rules) => rules?.AllowAdverseDrivingConditionsException ?? false },
                                                    { 3, (rules) => rules?.AllowOversizeLoadException ?? false },
                                                    { 2, (rules) => rules?.Allow16HourShortHaulException ?? false },
                                                    { 4, (rules) => false },
                                                };

        public event EventHandler<DALSAFEN.Shared.HoursOfService.Common.Models.IClaimedShiftDutyException>
                    ExceptionClaimed
        {
            add
            {
                _exceptionClaimed += value;
            }
            remove
            {
                _exceptionClaimed -= value;
            }
        }

        public DutyExceptionService(IHosRulesService rulesService,
                                    IDriverLogService driverLogService,
                                    DALSAFEN.Shared.HoursOfService.Common.Services.IDutyExceptionDefinitionService dutyExceptionDefinitionService,
                                    IDriverContextService driverContextService,
                                    ICommandQueryRunner commandQueryRunner,
                                    IDutyExceptionHistoryService exceptionHistoryService)
        {
            _hosRulesService = rulesService;
            _driverLogService = driverLogService;
            _dutyExceptionDefinitionService = dutyExceptionDefinitionService;
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
            _exceptionHistoryService = exceptionHistoryService;
        }


        /// <summary>
        /// Records the claim locally and only then notifies subscribers. If the local save throws,
        /// no event is raised.
        /// </summary>
        public async Task ClaimAsync(DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleException exception, string annotation)
        {
            string errorReason;
            // A null exception leaves errorReason as the NULL text, because null compared with 0
            // is false. A non-null exception with type id 0 gets the invalid-type text. Either way
            // nothing is saved and no event fires.
            if (exception == null || exception?.ExceptionTypeId == default(int))
            {
                errorReason = "Requested exception was NULL";
                if (exception?.ExceptionTypeId == default(int)) errorReason = "Requested exception invalid (0 type ID)";
                Log.Info($"{typeof(DutyExceptionService).Name} - Ignored claimed exception - {errorReason}");

                return;
            }

            var saveCommand = new SaveClaimedShiftDutyExceptionCommand
            {
                ExceptionMode = (DALSAFEN.Shared.HoursOfService.Common.Enums.HosDutyException)exception.ExceptionTypeId,
                OperatorId = _driverContextService?.CurrentDriver?.Id ?? default(int),
                Timestamp = DateTimeOffset.UtcNow,
                Annotation = annotation
            };

            await _commandQueryRunner.HandleLocalCommand(saveCommand);

            // Passes the saved command itself as the event argument, so listeners see the exact
            // values that were stored.
            _exceptionClaimed?.Invoke(this, saveCommand);
        }

        public Task PurgeHistoryBeforeAsync(DateTimeOffset oldest)
        {
            var purgeCommand = new PurgeClaimedShiftDutyExceptionCommand(oldest);
            // Removes local claimed-exception records only. No online command is sent from here.
            return _commandQueryRunner.HandleLocalCommand(purgeCommand);
        }

        public Task<IEnumerable<ILocalClaimedShiftDutyException>> GetClaimedShiftDutyExceptions(DateTimeOffset start, DateTimeOffset stop)
        {
            // Passes the range straight to the history service. The sync service calls this with
            // MinValue and MaxValue to read every local record.
            return _exceptionHistoryService.GetClaimedShiftDutyExceptions(start, stop);
        }

        [SuppressMessage("Redundancy", "RECS0165:Asynchronous methods should return a Task instead of void", Justification = "<Pending>")]
        public async Task<IEnumerable<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleException>> GetAvailableClaimsAsync()
        {
            // If the rule set is null, every mapped test returns false, so no type is offered.
            var rules = _hosRulesService.GetCurrentRuleSet();
            var currentCycle = await _driverLogService.GetCurrentDriverLogCycleAsync();

            // Only allow exceptions if currently in an ON-DUTY section
            if (currentCycle?.Shifts?.LastOrDefault()?.Sections?.Any(section => section.SectionType == DALSAFEN.Shared.HoursOfService.Common.Enums.HosDriverLogSectionType.ActiveDutyPeriod) == true)
            {
                // Gathers claims from every shift in the cycle, not just the last one. A shift
                // with null ClaimedExceptions adds nothing.
                var currentShiftExceptions = currentCycle?.Shifts.SelectMany(shift => shift.ClaimedExceptions ?? Enumerable.Empty<DALSAFEN.Shared.HoursOfService.Common.Models.IClaimedShiftDutyException>());
                var currentShift = currentCycle?.Shifts?.LastOrDefault()?.ClaimedExceptions;
                // True when a SixteenHourShortHaul claim exists anywhere in the cycle. That type
                // is then kept out of the list for the rest of the cycle.
                bool addAdverseCondition = currentShiftExceptions?.Any(ex => ex.Exception?.ExceptionTypeId == (int)DALSAFEN.Shared.HoursOfService.Common.Enums.HosDutyException.SixteenHourShortHaul) == true;
                var allowedExceptions = new List<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleException>();
                var availableExceptions = _dutyExceptionDefinitionService.GetAllDefinedExceptionTypes();
                foreach (var item in availableExceptions ?? Enumerable.Empty<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleException>())
                {
                    try
                    {
                        // A defined type id with no entry in the map throws KeyNotFoundException.
                        // It is caught below, logged, and that type is skipped while the other
                        // types are still checked.
                        if (_exceptionRuleMapping[item.ExceptionTypeId].Invoke(rules))
                        {
                            if (item.ExceptionTypeId == (int)DALSAFEN.Shared.HoursOfService.Common.Enums.HosDutyException.SixteenHourShortHaul)
                            {
                                if (!addAdverseCondition)
                                {
                                    allowedExceptions.Add(item);
                                }
                                else
                                {
                                    Log.Debug("16 hour short haul exception was found in current cycle, not including it in the list");
                                }
                            }
                            else
                                allowedExceptions.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Failed checking rule exceptions");
                    }
                }
                if (currentShift != null)
                {
                    // Blanks out, by index, types already claimed in the last shift rather than
                    // removing them. Removing them would shift the indexes mid-loop, and the null
                    // filter below drops the blanks.
                    for (var i = 0; i < allowedExceptions.Count; i++)
                    {
                        if (currentShift?.Any(ex => ex.ExceptionTypeId == allowedExceptions[i]?.ExceptionTypeId) == true)
                            allowedExceptions[i] = null;
                    }
                }
                // Deferred Where: the filter runs when the caller enumerates the result.
                return allowedExceptions?.Where(ex => ex != null);
            }

            // Reached when the cycle is null, or when the last shift has no active-duty section.
            return Enumerable.Empty<DALSAFEN.Shared.HoursOfService.Common.Models.IHosRuleException>();
        }
    }
}
