using System;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Business.Models;
using DALSAFEN.Shared.HoursOfService.Business.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xunit;

namespace DALSAFEN.Tests.HoursOfServiceRules
{
    /// <summary>
    /// DriverLogEditService.Overwrite: recorded vehicle time (e.g. claimed drive time) written
    /// into a driver's log.
    /// </summary>
    public class DriverLogEditServiceTests
    {
        private class RecordedDriving : IAutoRecordedEvent
        {
            public int OperatorId { get; set; }
            public HosEventType EventType => HosEventType.OperatorDutyStatusChange;
            public int EventCode => (int)HosOperatorDutyStatus.Driving;
            public DateTimeOffset EventOccurredOn { get; set; }
            public DateTimeOffset EventEndedOn { get; set; }
            public int? AssetId { get; set; }
            public string AssetName { get; set; }
            public decimal? EngineOdometer { get; set; }
            public decimal? DerivedOdometer { get; set; }
            public decimal? Longitude { get; set; }
            public decimal? Latitude { get; set; }
            public decimal? EndingEngineOdometer { get; set; }
            public decimal? EndingDerivedOdometer { get; set; }
            public string EndingLocationDescription { get; set; }
            public HosLocationDescriptionSource? EndingLocationDescriptionSource { get; set; }
            public string StartingLocationDescription { get; set; }
            public HosLocationDescriptionSource? StartingLocationDescriptionSource { get; set; }
        }

        private static readonly DateTimeOffset Day = new DateTimeOffset(2026, 6, 1, 0, 0, 0, TimeSpan.Zero);

        private static IDriverLogEntry Entry(HosOperatorDutyStatus status, double hour, HosRecordOrigin origin, int? assetId = null) => new DomainDriverLogEntry
        {
            EventType = HosEventType.OperatorDutyStatusChange,
            EventCode = (int)status,
            EventOccurredOn = Day.AddHours(hour),
            RecordOrigin = origin,
            AssetId = assetId,
        };

        private static readonly IDriverLogEntry[] Log =
        {
            Entry(HosOperatorDutyStatus.OffDuty, 6, HosRecordOrigin.EnteredByOperator),
            Entry(HosOperatorDutyStatus.Driving, 8, HosRecordOrigin.AutomaticallyRecorded, 7),
            Entry(HosOperatorDutyStatus.OffDuty, 10, HosRecordOrigin.EnteredByOperator),
        };

        [Fact]
        public void EditOverRecordedDrivingOfAnotherVehicleIsRefused()
        {
            var claim = new RecordedDriving { AssetId = 9, EventOccurredOn = Day.AddHours(7), EventEndedOn = Day.AddHours(9) };

            var result = new DriverLogEditService().Overwrite(Log, new[] { claim });

            Assert.False(result.EditSuccessful);
            Assert.Equal("New data conflicts with existing automatically recorded data", result.Message);
            Assert.Equal(Log, result.Results);
        }

        [Fact]
        public void EditIntoOffDutyTimeInsertsDrivingAndResumesTheStatusAfter()
        {
            var claim = new RecordedDriving { AssetId = 9, EventOccurredOn = Day.AddHours(11), EventEndedOn = Day.AddHours(12) };

            var result = new DriverLogEditService().Overwrite(Log, new[] { claim });

            Assert.True(result.EditSuccessful);
            var entries = result.Results.ToList();
            Assert.Equal(new[] { 6d, 8, 10, 11, 12 }, entries.Select(e => (e.EventOccurredOn - Day).TotalHours));
            Assert.Equal(new[] { 1, 3, 1, 3, 1 }, entries.Select(e => e.EventCode));
            Assert.Equal(HosRecordOrigin.AutomaticallyRecorded, entries[3].RecordOrigin);
            Assert.Equal(9, entries[3].AssetId);
        }

        [Fact]
        public void RefusedEditLeavesTheCallersEntriesAsTheyWere()
        {
            var log = new[]
            {
                Entry(HosOperatorDutyStatus.OffDuty, 6, HosRecordOrigin.EnteredByOperator),
                Entry(HosOperatorDutyStatus.Driving, 8, HosRecordOrigin.AutomaticallyRecorded, 7),
            };
            // The first claim ends inside the Off Duty entry, which it moves; the second runs over
            // the other vehicle's recorded driving and refuses the whole edit.
            var claims = new[]
            {
                new RecordedDriving { AssetId = 9, EventOccurredOn = Day.AddHours(5), EventEndedOn = Day.AddHours(7) },
                new RecordedDriving { AssetId = 9, EventOccurredOn = Day.AddHours(7.5), EventEndedOn = Day.AddHours(9) },
            };

            var result = new DriverLogEditService().Overwrite(log, claims);

            Assert.False(result.EditSuccessful);
            Assert.Equal(new[] { 6d, 8 }, result.Results.Select(e => (e.EventOccurredOn - Day).TotalHours));
        }
    }
}
