/*
 * Tracks the driver's certification of hours-of-service duty days and builds summaries of the days
 * not yet certified. GetRecentUncertifiedDutyDays first creates placeholder days for any missing
 * date in the current cycle. It then keeps the uncertified days and, when details are wanted,
 * fetches driver log entries for the whole span in one call. Those entries are sliced per day into
 * time per duty status, vehicles, trailers and a starting location. Certifying and uncertifying
 * both run a local CertifyDutyDayCommand through UpdateCertificationAsync; ConfirmCertify asks the
 * driver first. Once StartListeningForChanges is called, a new duty status change uncertifies the
 * duty day that contains it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;

using Log = DALSAFEN.Shared.Mobile.Framework.Services.Log;

using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class CertificationService : ICertificationService
    {
        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly IDriverLogService _driverLogService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;
        private readonly IDutyDayService _dutyDayService;
        private readonly IPopUpService _popUpService;

        /// <summary>
        /// Within this class the event is raised only when a day is uncertified, not when one is
        /// certified.
        /// </summary>
        public event EventHandler CertificationChanged
        {
            add => _certificationChangedEventManager?.AddEventHandler(value);
            remove => _certificationChangedEventManager?.RemoveEventHandler(value);
        }

        /// <summary>
        /// Xamarin's WeakEventManager holds handlers weakly, so a subscriber is not kept alive just
        /// by being subscribed to this long-lived service.
        /// </summary>
        readonly Xamarin.Forms.WeakEventManager _certificationChangedEventManager = new Xamarin.Forms.WeakEventManager();

        public CertificationService(IDriverContextService driverContextService, 
            IDriverLogService driverLogService, 
            IMotorCarrierVehicleListService motorCarrierVehicleListService, 
            IHosRulesService hosRulesService, 
            IDutyDayService dutyDayService, 
            IPopUpService popUpService, 
            ICommandQueryRunner commandQueryRunner)
        {
            _driverContextService = driverContextService;
            _driverLogService = driverLogService;
            _hosRulesService = hosRulesService;
            _motorCarrierVehicleListService = motorCarrierVehicleListService;
            _dutyDayService = dutyDayService;
            _popUpService = popUpService;
            _commandQueryRunner = commandQueryRunner;
        }
        
        /// <summary>
        /// When attemptDownload is set, the download is forced before the local check and the
        /// backfill run. With includeDetails false, the result is a lazy, unordered projection
        /// carrying only id, start, sync flag and certification time.
        /// </summary>
        public async Task<IEnumerable<IDutyDayWithDetails>> GetRecentUncertifiedDutyDays(bool includeDetails = true, bool attemptDownload = false)
        {
            if (attemptDownload)
                await _dutyDayService.DownloadIfNeededAsync(true);

            // Must run before the known days are read, so that dates with no stored duty day exist
            // locally by the time of that read.
            await EnsureAllDutyDaysCreatedForCycle();

            var uncertifiedDays = await _dutyDayService.GetKnownDutyDaysAsync();
            // Days still carrying Id 0, such as the placeholders created above, are dropped along
            // with certified ones. This is a deferred query, so it is re-evaluated by Any, Min,
            // Max and the loop below.
            uncertifiedDays = uncertifiedDays?.Where(dutyDay => !dutyDay.CertifiedOn.HasValue && dutyDay.Id != 0);

            if (!includeDetails) return uncertifiedDays?.Select(day => new DutyDayWithDetails()
            {
                Id = day.Id,
                DayStart = day.DayStart,
                IsSynced = day.IsSynced,
                CertifiedOn = day.CertifiedOn,
            }) ?? Enumerable.Empty<IDutyDayWithDetails>();

            // Null or empty input returns an empty sequence here, which also keeps Min and Max
            // below from throwing on an empty sequence.
            if (uncertifiedDays?.Any() != true) return Enumerable.Empty<IDutyDayWithDetails>();

            var daysWithDetails = new List<IDutyDayWithDetails>();

            // One fetch covers every day: with days starting at 06:00 on day 1 and day 3, entries
            // are read from 06:00 on day 1 to 06:00 on day 4, so the last day's full 24 hours are
            // included.
            var fromTime = uncertifiedDays.Min(day => day.DayStart);
            var toTime = uncertifiedDays.Max(day => day.DayStart);
            var allKnownEntries = await this._driverLogService.GetDriverLogEntries(fromTime, toTime.AddDays(1));

            foreach (var uncertifiedDay in uncertifiedDays ?? Enumerable.Empty<IDutyDay>())
            {
                var startOfNextDay = uncertifiedDay.DayStart.AddDays(1);
                // Each day takes the half-open window from DayStart up to, but not including, the
                // next day's start, so an entry exactly at the boundary belongs to the later day.
                var entries = allKnownEntries
                    .Where(entry => entry.EventOccurredOn >= uncertifiedDay.DayStart && entry.EventOccurredOn < startOfNextDay);

                var assets = new List<IMotorCarrierVehicle>();

                foreach (var id in entries.Select(x => x.AssetId).Distinct())
                {
                    // An entry without an asset id is looked up as id 0, and any vehicle the
                    // lookup does not return is simply left out of the list.
                    var vehicle = await _motorCarrierVehicleListService.GetDriverLogVehicle(id.GetValueOrDefault());
                    if (vehicle is not null)
                        assets.Add(vehicle);
                }

                var trailers = entries.Select(x => x.TrailerName).Where(x => !string.IsNullOrEmpty(x)).Distinct();
                // The earliest entry of any event type with a non-empty location description
                // supplies the starting location; it is null if none has one.
                var startingLocation = entries.OrderBy(x => x.EventOccurredOn).Select(x => x.LocationDescription).Where(x => !string.IsNullOrEmpty(x)).FirstOrDefault();

                var offDutyTime = TimeSpan.Zero;
                var onDutyTime = TimeSpan.Zero;
                var driveTime = TimeSpan.Zero;
                var sleeperBerthTime = TimeSpan.Zero;

                // Only duty status changes count toward the time totals and EntryCount; other
                // event types affect only the assets, trailers and starting location.
                var dutyStatusChanges = entries
                    .Where(x => x.EventType == HosEventType.OperatorDutyStatusChange)
                    .OrderBy(x => x.EventOccurredOn).ToList();

                IDriverLogEntry previousEntry = null;

                // Each status lasts from its change until the next change. Time before the day's
                // first change is not counted. Example: changes to OffDuty at 02:00 and Driving at
                // 10:00 on a finished day starting at 00:00 give 8h off duty and 14h driving, and
                // 00:00–02:00 stays uncounted.
                for (int i = 0; i < dutyStatusChanges.Count; i++)
                {
                    var currentEntry = dutyStatusChanges[i];

                    if (previousEntry != null)
                    {
                        var duration = currentEntry.EventOccurredOn - previousEntry.EventOccurredOn;

                        switch ((HosOperatorDutyStatus)previousEntry.EventCode)
                        {
                            case HosOperatorDutyStatus.OnDuty:
                                onDutyTime = onDutyTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.OffDuty:
                                offDutyTime = offDutyTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.Driving:
                                driveTime = driveTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.SleeperBerth:
                                sleeperBerthTime = sleeperBerthTime.Add(duration);
                                break;
                            default:
                                // dutyStatusChanges is filtered for DutyStatusChange event. 
                                // EventCode will only ever be one of the HosOperatorDutyStatus values. Unknown as fallback.
                                break;
                        }
                    }

                    // The last change runs to the end of the duty day, or only to the current time
                    // when the day is still in progress, so today's totals stop at now.
                    if (i == dutyStatusChanges.Count - 1)
                    {
                        var endOfDutyDay = uncertifiedDay.DayStart.AddDays(1);
                        var lastDurationEnd = DateTimeOffset.Now < endOfDutyDay ? DateTimeOffset.Now : endOfDutyDay;
                        var duration = lastDurationEnd - currentEntry.EventOccurredOn;

                        switch ((HosOperatorDutyStatus)currentEntry.EventCode)
                        {
                            case HosOperatorDutyStatus.OnDuty:
                                onDutyTime = onDutyTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.OffDuty:
                                offDutyTime = offDutyTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.Driving:
                                driveTime = driveTime.Add(duration);
                                break;
                            case HosOperatorDutyStatus.SleeperBerth:
                                sleeperBerthTime = sleeperBerthTime.Add(duration);
                                break;
                            default:
                                // dutyStatusChanges is filtered for DutyStatusChange event. 
                                // EventCode will only ever be one of the HosOperatorDutyStatus values. Unknown as fallback.
                                break;
                        }
                    }

                    previousEntry = currentEntry;
                }

                daysWithDetails.Add(new DutyDayWithDetails()
                {
                    Id = uncertifiedDay.Id,
                    DayStart = uncertifiedDay.DayStart,
                    CertifiedOn = uncertifiedDay.CertifiedOn,

                    Assets = assets,
                    Trailers = trailers,

                    OnDutyTime = onDutyTime,
                    OffDutyTime = offDutyTime,
                    DriveTime = driveTime,
                    SleeperBerthTime = sleeperBerthTime,
                    StartingLocation = startingLocation,

                    EntryCount = dutyStatusChanges.Count
                });
            }

            return daysWithDetails.OrderBy(x => x.DayStart);
        }

        /// <summary>
        /// A null day is ignored; otherwise the certification date passed on is the calendar date
        /// of DayStart.
        /// </summary>
        public Task CertifyDutyDayAsync(IDutyDay dutyDay) => (dutyDay is null ? Task.CompletedTask : UpdateCertificationAsync(dutyDay, dutyDay.DayStart.Date, true));

        /// <summary>
        /// Each call adds one more handler to EntryAdded.
        /// </summary>
        public void StartListeningForChanges()
        {
            _driverLogService.EntryAdded += DriverLogService_EntryAdded;
        }

        /// <summary>
        /// dutyDay is dereferenced here, so a null argument raises a NullReferenceException rather
        /// than being ignored as in CertifyDutyDayAsync.
        /// </summary>
        public Task UncertifyDutyDayAsync(IDutyDay dutyDay) => UpdateCertificationAsync(dutyDay, dutyDay.DayStart.Date, false);

        /// <summary>
        /// Being async void, this runs without the event raiser awaiting it, and its exceptions are
        /// not returned to the raiser.
        /// </summary>
        private async void DriverLogService_EntryAdded(object sender, IDriverLogEntry e)
        {
            // A duty status change un-certifies the duty day it resides in
            if (e.EventType == HosEventType.OperatorDutyStatusChange)
            {
                var affectedDutyDay = await _dutyDayService.GetDutyDayAsync(e.EventOccurredOn);
                if (affectedDutyDay != null)
                {
                    await UncertifyDutyDayAsync(affectedDutyDay);
                    // If the affected day still has Id 0, a forced duty day download is requested
                    // after the uncertify command has run.
                    if(affectedDutyDay.Id == 0)
                    {
                        await _dutyDayService.DownloadIfNeededAsync(true);
                    }
                }
                else
                {
                    Log.Warning($"CertificationService | Tried to uncertify duty day after a change for log with event at {e.EventOccurredOn}, but no duty day was found.");
                }
            }
        }

        /// <summary>
        /// The cycle length comes from the rule set (7 days by default). Example: with a 7-day
        /// rule, the start is moved back 7 days and aligned to a duty day start, and every calendar
        /// date from there through today is checked. Each date without a known duty day on that
        /// date gets a new day, saved with its own command.
        /// </summary>
        private async Task EnsureAllDutyDaysCreatedForCycle()
        {
            var driverId = this._driverContextService?.CurrentDriver?.Id ?? 0;
            var cycleDays = this._hosRulesService.GetCurrentRuleSet()?.WeekDurationDays ?? 7;
            var startTime = DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(cycleDays));
            startTime = await _hosRulesService.GetDutyDayStartForEvent(startTime);

            var dutyDays = await _dutyDayService.GetKnownDutyDaysAsync();

            for (var day = startTime.Date; day <= DateTime.Today; day = day.AddDays(1))
            {
                if (dutyDays is null || !dutyDays.Any(x => x.DayStart.Date == day))
                {
                    var newDay = new DutyDay()
                    {
                        Id = 0,
                        CertifiedOn = null,
                        IsSynced = false,
                        DayStart = day.Add(_hosRulesService.GetCurrentRuleSet()?.DayStartTime ?? TimeSpan.Zero)
                    };

                    Log.Info($"CertificationService | Did not find existing duty day for {newDay.DayStart} - created one");
                    
                    await _commandQueryRunner.HandleLocalCommand(new SaveDutyDaysCommand(new[] { newDay }, driverId, false));
                }
            }
        }

        private async Task UpdateCertificationAsync(IDutyDay dutyDay, DateTime date, bool isCertified)
        {
            if (dutyDay is null) dutyDay = await _dutyDayService.GetDutyDayAsync(date, _hosRulesService.GetCurrentRuleSet());

            // A certification stores the current time, while uncertifying sends null to clear it;
            // the operator id falls back to 0 when there is no current driver.
            var command = new CertifyDutyDayCommand()
            {
                 OperatorId = _driverContextService?.CurrentDriver?.Id ?? 0,
                 DutyDayId = dutyDay.Id,
                 CertifiedOn = isCertified ? DateTimeOffset.Now : (DateTimeOffset?)null,
                 Date = date
            };
            
            // The local command runs first. Certifying then also records a certification in the
            // driver log, while uncertifying raises CertificationChanged instead.
            await _commandQueryRunner.HandleLocalCommand(command);

            if (isCertified)
            {
                await this._driverLogService.RecordCertification(dutyDay.DayStart, dutyDay.Id);
            }
            else
            {
                _certificationChangedEventManager?.HandleEvent(this, new EventArgs(), nameof(CertificationChanged));
            }
        }
        
        /// <summary>
        /// The three public overloads all forward to the private ConfirmCertify, which takes either
        /// a set of days or a single date.
        /// </summary>
        public Task<bool> ConfirmCertify(IDutyDay dutyDay, Func<Task<bool>> beforeCertifying = null) => ConfirmCertify(new[] { dutyDay }, null, beforeCertifying);
        public Task<bool> ConfirmCertify(DateTime date, Func<Task<bool>> beforeCertifying = null) => ConfirmCertify(null, date, beforeCertifying);
        public Task<bool> ConfirmCertify(IEnumerable<IDutyDay> dutyDays, Func<Task<bool>> beforeCertifying = null) => ConfirmCertify(dutyDays, null, beforeCertifying);

        /// <summary>
        /// Returns false when the driver cancels or beforeCertifying declines; otherwise it returns
        /// true, even when no duty day was found to certify.
        /// </summary>
        private async Task<bool> ConfirmCertify(IEnumerable<IDutyDay> dutyDays, DateTime? date, Func<Task<bool>> beforeCertifying = null)
        {
            // The prompt names the first and last day being certified (the given date when no day is given).
            var days = dutyDays?.Select(day => day?.DayStart.Date ?? date).Where(day => day.HasValue).ToList() ?? new List<DateTime?> { date };
            // Min and Max skip null dates. Example: days starting on the 3rd and 5th show the
            // range from the 3rd to the 5th, and a list with no usable dates leaves both slots in
            // the prompt empty.
            if (!await _popUpService.DisplayAlert(
                string.Format(Strings.CertifyLog_Title, _driverContextService?.CurrentDriver?.Name),
                string.Format(Strings.CertifyLog_Prompt, days.Min()?.ToString("MMMM dd, yyyy"), days.Max()?.ToString("MMMM dd, yyyy")),
                Strings.CertifyLog_Button_Certify,
                Strings.CertifyLog_Button_Cancel
                ))
            {
                Log.Info($"CertificationService | Operator declined certifying driver log for {date}");
                return false;
            }

            var proceed = true;

            // The callback runs only after the driver confirms, and returning false stops before
            // anything is certified.
            if (beforeCertifying != null)
            {
                proceed = await beforeCertifying();
            }

            if (!proceed) return false;

            if (dutyDays?.Any() != true)
            {
                if (date.HasValue)
                {
                    // A lookup that returns null still yields a one-element array, which passes
                    // the check below and is then skipped by the null guard in
                    // CertifyDutyDayAsync.
                    var dutyDay = await _dutyDayService.GetDutyDayAsync(date.Value, _hosRulesService.GetCurrentRuleSet());
                    dutyDays = new [] { dutyDay };
                }
                else
                {
                    Log.Warning($"CertificationService | ConfirmCertify - Attempted to certify date, but no date or duty day provided.\r\n{new StackTrace()}");
                }
            }

            if (dutyDays?.Any() != true)
            {
                Log.Warning($"CertificationService | ConfirmCertify - Could not find duty day for {date} - log not certified");
                return true;
            }

            // Distinct drops repeated items by their own equality, and the days are certified one
            // after another rather than concurrently.
            foreach (var dutyDay in dutyDays.Distinct())
            {
                Log.Info($"CertificationService | Operator certified driver log for {dutyDay?.DayStart ?? date} [{dutyDay?.Id}]");
                await CertifyDutyDayAsync(dutyDay);
            }

            return true;
        }

        /// <summary>
        /// Local implementation of IDutyDay used for the placeholder days created here; LocalId and
        /// ShippingNumber are never set in this class.
        /// </summary>
        private class DutyDay : IDutyDay
        {
            public bool IsSynced { get; set; }
            public int LocalId { get; set; }
            public int Id { get; set; }
            public string ShippingNumber { get; set; }
            public DateTimeOffset DayStart { get; set; }
            public DateTimeOffset? CertifiedOn { get; set; }
        }

        /// <summary>
        /// Summary returned by GetRecentUncertifiedDutyDays; the time totals, assets, trailers and
        /// location are filled only when details are requested.
        /// </summary>
        private class DutyDayWithDetails : DutyDay, IDutyDayWithDetails
        {
            public IEnumerable<IMotorCarrierVehicle> Assets { get; set; }
            public IEnumerable<string> Trailers { get; set; }
            public TimeSpan OffDutyTime { get; set; }
            public TimeSpan OnDutyTime { get; set; }
            public TimeSpan DriveTime { get; set; }
            public TimeSpan SleeperBerthTime { get; set; }
            public string StartingLocation { get; set; }
            /// <summary>
            /// Holds the number of duty status changes in the day, not the number of all log
            /// entries.
            /// </summary>
            public int EntryCount { get; set; }
        }
    }
}
