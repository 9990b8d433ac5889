using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.HoursOfService
{
    /// <summary>
    /// The device's log store (HoursOfService.Data.Sqlite's handlers as its package registers them).
    /// </summary>
    [Collection(StubServerCollection.Name)] // one device database for the hours-of-service tests: they run one after another
    public sealed class DriverLogStoreTests : IDisposable
    {
        private readonly PhoneContainer _services = HosServices.Create(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies.RegisterDependencies);

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task SavedEntries_AreReturnedForTheirDay_InOrder_WithoutOtherDaysOrChangedOnes()
        {
            var operatorId = new Random().Next(100000, 900000);
            var day = new DateTimeOffset(2026, 12, 1, 0, 0, 0, TimeSpan.Zero);
            var onDuty = Entry(operatorId, day.AddHours(6), HosOperatorDutyStatus.OnDuty);
            var driving = Entry(operatorId, day.AddHours(7), HosOperatorDutyStatus.Driving);
            var dayBefore = Entry(operatorId, day.AddHours(-2), HosOperatorDutyStatus.OffDuty);
            var changed = Entry(operatorId, day.AddHours(8), HosOperatorDutyStatus.OffDuty);
            changed.RecordStatus = HosRecordStatus.Changed;

            await _services.GetInstance<ILocalCommandHandler<SaveDriverLogEntriesCommand>>()
                .HandleAsync(new SaveDriverLogEntriesCommand { DriverLogEntries = new[] { driving, dayBefore, onDuty, changed } });
            var read = await _services.GetInstance<ILocalQueryHandler<GetDriverLogEntriesQuery, IEnumerable<ILocalDriverLogEntry>>>()
                .HandleAsync(new GetDriverLogEntriesQuery { OperatorId = operatorId, Start = day, Stop = day.AddDays(1) });

            Assert.Equal(new[] { onDuty.EntryId, driving.EntryId }, read.Select(e => e.EntryId));
            Assert.Equal(new[] { (int)HosOperatorDutyStatus.OnDuty, (int)HosOperatorDutyStatus.Driving }, read.Select(e => e.EventCode));
        }

        private static DriverLogEntryWithOriginal Entry(int operatorId, DateTimeOffset at, HosOperatorDutyStatus status) => new DriverLogEntryWithOriginal
        {
            EntryId = Guid.NewGuid(),
            OperatorId = operatorId,
            EventType = HosEventType.OperatorDutyStatusChange,
            EventCode = (int)status,
            EventOccurredOn = at,
            RecordStatus = HosRecordStatus.Active,
            RecordOrigin = HosRecordOrigin.EnteredByOperator
        };
    }
}
