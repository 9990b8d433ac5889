using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALSAFEN.Shared.HoursOfService.Business.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Shared.HoursOfService.Business.Services
{
    public class DriverLogEditService : IDriverLogEditService
    {
        public DriverLogEditService()
        {
            // The property lists are static and built once, on first construction, then shared by
            // every instance. Only target properties whose name and type both match a readable
            // source property are copied.
            if (_sourceProperties == null)
            {
                var driverLogSourceProps = typeof(IDriverLogEntry).GetProperties().Where((prop) => prop.CanRead);
                var autoRecordSourceProps = typeof(IStatusEvent).GetProperties().Where((prop) => prop.CanRead);

                _sourceProperties = driverLogSourceProps.Concat(autoRecordSourceProps);
            }

            if (_targetProperties == null)
            {
                // EntryId and SequenceId are never copied, so a duplicate doesn't share the
                // identity of its source.
                _targetProperties = typeof(DomainDriverLogEntry).GetProperties().Where((prop) => prop.CanWrite
                    && !_excludedPropertyNames.Contains(prop.Name)
                    && _sourceProperties.Any((source) => source.Name == prop.Name && source.PropertyType == prop.PropertyType));
            }
        }

        /// <summary>
        /// Overwrites the provided IDriverLogEntries with the provided IAutoRecordedEvents.
        /// </summary>
        /// <param name="logEntries">Which entries to overwrite.</param>
        /// <param name="autoRecordedEvents">Which autorecords to overwrite with.</param>
        public EditResult Overwrite(IEnumerable<IDriverLogEntry> logEntries, IEnumerable<IAutoRecordedEvent> autoRecordedEvents)
        {
            EditResult result;

            try
            {
                logEntries = logEntries?.OrderBy(entry => entry.EventOccurredOn);
                // Empty or null input means there is nothing to apply. The sorted original entries
                // are returned as a success.
                if (autoRecordedEvents == null || (autoRecordedEvents != null && !autoRecordedEvents.Any()))
                {
                    result = new EditResult(logEntries, true);
                    return result;
                }

                var records = autoRecordedEvents?.OrderBy(record => record.EventOccurredOn)?.ToList();
                // The first sorted record seeds the first group, so the loop below starts from the
                // second record.
                var groupedRecords = new List<List<IAutoRecordedEvent>>() { new List<IAutoRecordedEvent>() { records?.FirstOrDefault() } };

                // Validation runs on the sorted list, so overlaps are judged in time order. A
                // record that ends after the next one starts rejects the whole edit.
                var checkForInvalidRecordsResult = CheckForInvalidAutoRecordedEvents(records);
                if (checkForInvalidRecordsResult != null)
                {
                    result = new EditResult(logEntries, false, checkForInvalidRecordsResult.Message);
                    return result;
                }

                // With no existing log, the records themselves become the log, with no grouping or
                // conflict checks.
                if (logEntries == null || !logEntries.Any())
                {
                    // No pre-existing entries, use the auto recorded events directly
                    result = new EditResult(autoRecordedEvents?
                        .Select(entry => ConvertToEntry(entry))?
                        .OrderBy((entry) => entry.EventOccurredOn), true);
                    return result;
                }

                // Records are merged into one group only when one ends exactly when the next
                // starts and both have the same asset. Any gap or change of asset starts a new
                // group, and each group is applied on its own.
                foreach (var record in records.Skip(1))
                {
                    // Group records together if they're back to back (day off cancellation sometimes can cause this)
                    var lastRecord = groupedRecords?.Last()?.Last();
                    if (lastRecord?.EventEndedOn == record.EventOccurredOn)
                    {
                        if (lastRecord?.AssetId == record.AssetId)
                        {
                            groupedRecords.Last().Add(record);
                            continue;
                        }
                    }

                    groupedRecords.Add(new List<IAutoRecordedEvent>() { record });
                }

                // Entries that are not duty status changes are set aside and added back unchanged.
                var entriesToIgnore = logEntries.Where((entry) => entry.EventType != HosEventType.OperatorDutyStatusChange);
                IEnumerable<IDriverLogEntry> dutyStatusEntries = logEntries?.Where((entry) => entry.EventType == HosEventType.OperatorDutyStatusChange)?.OrderBy((entry) => entry.EventOccurredOn);

                var validateOverwrite = false;
                foreach (var group in groupedRecords)
                {
                    // Only protected automatic entries inside the group's span are gathered here.
                    // If any of them belongs to an asset the group doesn't cover, the whole
                    // overwrite is refused rather than wiping it.
                    var groupLogEntries = dutyStatusEntries?.Where((entry) => entry.EventOccurredOn >= group?.FirstOrDefault()?.EventOccurredOn 
                    && entry.EventOccurredOn <= group?.LastOrDefault()?.EventEndedOn 
                    && IsUntouchable(entry));

                    if (groupLogEntries == null)
                    {
                        groupLogEntries = Enumerable.Empty<IDriverLogEntry>();
                    }

                    var groupAssetIds = group?
                        .Select((entry) => entry.AssetId)?
                        .Where((assetId) => assetId.HasValue)?
                        .Distinct();

                    if (groupAssetIds == null)
                    {
                        groupAssetIds = Enumerable.Empty<int?>();
                    }

                    var extraLogEntries = groupLogEntries?.Where((entry) => !groupAssetIds.Contains(entry.AssetId));
                    if ((extraLogEntries?.Any() ?? false))
                    {
                        validateOverwrite = true;
                    }
                    else
                    {
                        // With no conflict inside the span, the status already in effect when the
                        // group starts is checked as well. A protected automatic entry from
                        // another asset that is still running into the group also blocks the edit.
                        var lastAutoRecordedOnDutyEventBeforeStart = dutyStatusEntries?.LastOrDefault((entry) => entry.EventOccurredOn <= group?.FirstOrDefault()?.EventOccurredOn);

                        if (IsUntouchable(lastAutoRecordedOnDutyEventBeforeStart) && !groupAssetIds.Contains(lastAutoRecordedOnDutyEventBeforeStart.AssetId))
                        {
                            validateOverwrite = true;
                        }
                    }

                    // The flag is never reset, so the first conflicting group ends the whole call
                    // and returns the original entries unchanged.
                    if (validateOverwrite)
                    {
                        result = new EditResult(logEntries, false, "New data conflicts with existing automatically recorded data");
                        return result;
                    }

                    dutyStatusEntries = ApplyGroup(dutyStatusEntries, group);
                }

                var newLogEntries = dutyStatusEntries?.OrderBy((entry) => entry.EventOccurredOn).ToList() ?? new List<IDriverLogEntry>();
                for (int i = 0; i < newLogEntries?.Count; i++)
                {
                    // Collapses runs of adjacent entries that share type, code, origin and asset
                    // into the first one of the run. Index i only advances once the next entry
                    // differs, so a run of three identical statuses leaves just the earliest.
                    while (newLogEntries.Count > (i + 1) && newLogEntries[i].EventType == newLogEntries[i + 1].EventType && newLogEntries[i].EventCode == newLogEntries[i + 1].EventCode && newLogEntries[i].RecordOrigin == newLogEntries[i + 1].RecordOrigin && newLogEntries[i].AssetId == newLogEntries[i + 1].AssetId)
                    {
                        newLogEntries.RemoveAt(i + 1);
                    }
                }

                dutyStatusEntries = newLogEntries.Concat(entriesToIgnore).OrderBy((entry) => entry.EventOccurredOn);
                result = new EditResult(dutyStatusEntries, true);
            }
            catch (Exception ex)
            {
                // Any exception is turned into a failed result that carries the original entries,
                // so callers never get a partial edit.
                result = new EditResult(logEntries, false, ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Converts an IAutoRecordedEvent to an IDriverLogEntry
        /// </summary>
        /// <param name="autoRecordedEvent">The original entry.</param>
        private IDriverLogEntry ConvertToEntry(IAutoRecordedEvent autoRecordedEvent)
        {
            // Converted entries get an empty id and are always marked Automatic and Active. The
            // starting location is used here because the entry marks when the event began.
            var duplicatedEntry = new DomainDriverLogEntry()
            {
                EntryId = Guid.Empty,
                AssetId = autoRecordedEvent.AssetId,
                AssetName = autoRecordedEvent.AssetName,
                DerivedOdometer = autoRecordedEvent.DerivedOdometer,
                EngineOdometer = autoRecordedEvent.EngineOdometer,
                EventCode = autoRecordedEvent.EventCode,
                EventOccurredOn = autoRecordedEvent.EventOccurredOn,
                EventType = autoRecordedEvent.EventType,
                Latitude = autoRecordedEvent.Latitude,
                Longitude = autoRecordedEvent.Longitude,
                LocationDescription = autoRecordedEvent.StartingLocationDescription,
                LocationDescriptionSource = autoRecordedEvent.StartingLocationDescriptionSource,
                OperatorId = autoRecordedEvent.OperatorId,
                RecordOrigin = HosRecordOrigin.AutomaticallyRecorded,
                RecordStatus = HosRecordStatus.Active
            };

            return duplicatedEntry;
        }

        /// <summary>
        /// Duplicates an IDriverLogEntry based on the properties that this service has been built to support.
        /// </summary>
        /// <param name="original">Which entry to duplicate.</param>
        private IDriverLogEntry Duplicate(IDriverLogEntry original)
        {
            if (original == null)
            {
                return null;
            }

            DomainDriverLogEntry duplicatedEntry = new DomainDriverLogEntry();
            foreach (var destProp in _targetProperties)
            {
                // Takes the first source property with a matching name. IDriverLogEntry properties
                // come before IStatusEvent ones in the concatenated list, so those win when a name
                // appears in both.
                var sourceProp = _sourceProperties.FirstOrDefault((prop) => prop.Name == destProp.Name);
                destProp.SetValue(duplicatedEntry, sourceProp.GetValue(original));
            }

            return duplicatedEntry;
        }

        /// <summary>
        /// Performs an amount of checks that should not happen normally based on how the two kinds of data were initially merged.
        /// </summary>
        private EditResult CheckForInvalidAutoRecordedEvents(List<IAutoRecordedEvent> autoRecordedEvents)
        {
            // Expects the list sorted by start time. Each record must end no earlier than it
            // starts, and no later than the next record starts. Touching records, where one ends
            // exactly as the next starts, are allowed.
            for (int i = 0; i < autoRecordedEvents?.Count; i++)
            {
                // Check for weirdness where ending time is before starting time
                bool isBeforeEnded = autoRecordedEvents[i].EventOccurredOn <= autoRecordedEvents[i].EventEndedOn;

                // Check for weirdness where the next starting time occurs before this ending time
                bool isAfterPrevious = true;
                if (i < (autoRecordedEvents.Count - 1))
                {
                    isAfterPrevious = autoRecordedEvents[i].EventEndedOn <= autoRecordedEvents[i + 1].EventOccurredOn;
                }

                if (!isBeforeEnded || !isAfterPrevious)
                {
                    return new EditResult(null, false, string.Format("Invalid time data in applied records near {0}", autoRecordedEvents[i].EventOccurredOn));
                }
            }

            return null;
        }

        /// <summary>
        /// Applies a group of auto recorded events to the IDriverLogEntries
        /// </summary>
        /// <param name="logEntries">The IDriverLogEntries to modify.</param>
        /// <param name="autoRecordedEvents">The IAutoRecordedEvents to use.</param>
        private IEnumerable<IDriverLogEntry> ApplyGroup(IEnumerable<IDriverLogEntry> logEntries, List<IAutoRecordedEvent> autoRecordedEvents)
        {
            var lastAutoRecordedEvent = autoRecordedEvents?.LastOrDefault();

            DateTimeOffset? editStart = autoRecordedEvents?.FirstOrDefault()?.EventOccurredOn;
            DateTimeOffset? editEnd = lastAutoRecordedEvent?.EventEndedOn;

            // Find the entries in effect at the start and at the end of the edit
            IDriverLogEntry entryToModify = logEntries?.LastOrDefault(entry => entry.EventOccurredOn <= editStart && entry.EventType == HosEventType.OperatorDutyStatusChange);
            IDriverLogEntry extraEntry = logEntries?.LastOrDefault(entry => entry.EventOccurredOn <= editEnd && entry.EventType == HosEventType.OperatorDutyStatusChange);

            Guid? originalEntryGuid = extraEntry?.EntryId;
            bool isCopy = false;

            // When the same entry is in effect at both the start and the end, it is split. The
            // original is wiped or kept before the edit, and a copy resumes the status after the
            // edit ends.
            if (entryToModify == extraEntry)
            {
                extraEntry = Duplicate(entryToModify);
                isCopy = true;
            }
            
            // Clear the overwritten log entries first so the insertion of the new entries can be performed after.
            // Entries that are being cleared are the duty status changes within the range.
            var entriesToWipe = logEntries.Where((entry) => entry.EventOccurredOn >= editStart && entry.EventOccurredOn <= editEnd && entry.EventType == HosEventType.OperatorDutyStatusChange);
            logEntries = logEntries.Except(entriesToWipe);

            logEntries = logEntries.Concat(autoRecordedEvents?.Select<IAutoRecordedEvent, IDriverLogEntry>(record => ConvertToEntry(record)));

            // Move the extra entry to the end of the edit, as the alterations mean that a subsequent entry might have needed to be deleted.
            if (extraEntry != null)
            {
                // The entry that was in effect at the edit end is moved forward to the end time,
                // so the status it described continues after the inserted records. It takes the
                // ending odometer and location of the last record, because that is where the
                // driver was at that moment.
                if (extraEntry?.EventOccurredOn != (editEnd ?? extraEntry.EventOccurredOn))
                {
                    // Entries are copied before being changed, so the caller's object is never
                    // mutated. A copy of an entry that isn't DomainDriverLogEntry keeps the
                    // original's id in OriginalEntryUniqueId; a DomainDriverLogEntry's copy keeps
                    // its EntryId and SequenceId.
                    if (!(extraEntry is DomainDriverLogEntry))
                    {
                        // We must have a way of tracking where we cloned the original extra entry from.
                        extraEntry = Duplicate(extraEntry);
                        extraEntry.OriginalEntryUniqueId = originalEntryGuid;
                    }
                    else if (!isCopy)
                    {
                        var copy = Duplicate(extraEntry);
                        copy.EntryId = extraEntry.EntryId;
                        copy.SequenceId = extraEntry.SequenceId;
                        extraEntry = copy;
                    }

                    extraEntry.EventOccurredOn = editEnd ?? extraEntry.EventOccurredOn;
                    if (lastAutoRecordedEvent != null)
                    {
                        extraEntry.EngineOdometer = lastAutoRecordedEvent.EndingEngineOdometer;
                        extraEntry.DerivedOdometer = lastAutoRecordedEvent.EndingDerivedOdometer;
                        extraEntry.LocationDescription = lastAutoRecordedEvent.EndingLocationDescription;
                        extraEntry.LocationDescriptionSource = lastAutoRecordedEvent.EndingLocationDescriptionSource;
                    }
                }

                logEntries = logEntries.Append(extraEntry);
            }

            var result = logEntries.OrderBy((entry) => entry.EventOccurredOn).ToList();
            return result;
        }

        /// <summary>
        /// Checks if an entry is one that shouldn't be touched by "wipe" logic, in other words what we refer to as exceptions to the rule in the requirements document.
        /// 
        /// Should be:
        /// 1. A duty status change with event code 3
        /// 2. Automatically recorded
        /// </summary>
        private bool IsUntouchable(IDriverLogEntry entry)
        {
            // Only an automatic duty status change with event code 3 counts. Null entries return
            // false.
            if (entry?.EventType == HosEventType.OperatorDutyStatusChange && entry?.EventCode == (int)HosOperatorDutyStatus.Driving)
            {
                return entry?.RecordOrigin == HosRecordOrigin.AutomaticallyRecorded;
            }

            return false;
        }

        private static IEnumerable<PropertyInfo> _sourceProperties = null;

        private static IEnumerable<PropertyInfo> _targetProperties = null;

        private static string[] _excludedPropertyNames = new string[] { "EntryId", "SequenceId"};
    }
}
