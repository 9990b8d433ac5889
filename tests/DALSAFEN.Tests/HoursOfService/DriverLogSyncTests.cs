using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.HoursOfService
{
    /// <summary>
    /// The hours-of-service log between the device and the server (stub server), signed in as a driver with the module.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class DriverLogSyncTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly PhoneContainer _services;

        public DriverLogSyncTests(StubServerFixture server)
        {
            _server = server;
            _services = HosServices.Create(
                new[] { typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly, typeof(Mobile.Modules.HoursOfService.Business.PackageDependencies).Assembly,
                    typeof(Mobile.Modules.HoursOfService.Data.Api.PackageDependencies).Assembly, typeof(Mobile.Modules.HoursOfService.BLE.PackageDependencies).Assembly },
                PhoneContainer.InTheField(
                    Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies.RegisterDependencies,
                    Mobile.Modules.HoursOfService.Data.Api.PackageDependencies.RegisterDependencies,
                    Mobile.Modules.HoursOfService.Business.PackageDependencies.RegisterDependencies,
                    Mobile.Modules.HoursOfService.BLE.PackageDependencies.RegisterDependencies,
                    HosPhone.Register));
            _services.GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, server.Instance);
        }

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task DrivingRecordedOnTheDevice_IsUploaded_AndComesBackOnTheNextDownload()
        {
            await SignInWithCarrierAsync();
            var driverLog = _services.GetInstance<IDriverLogService>();
            var sync = _services.GetInstance<IDriverLogEntrySyncService>();

            await driverLog.RecordDutyStatusChange(HosOperatorDutyStatus.Driving, HosRecordOrigin.EnteredByOperator);
            var recorded = (await driverLog.GetDriverLogEntries(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddMinutes(5)))
                .Single(e => e.EventType == HosEventType.OperatorDutyStatusChange && e.EventCode == (int)HosOperatorDutyStatus.Driving);
            await sync.UploadAsync();
            var onServer = _server.Store.Find("hosLogEntries", e => (string)e["entryId"] == recorded.EntryId.ToString());
            var downloaded = await _services.GetInstance<ICommandQueryRunner>().HandleOnlineQuery<TimeRangeWithOperatorQuery, IEnumerable<IDriverLogEntry>>(
                new TimeRangeWithOperatorQuery(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.MaxValue, 501));

            Assert.NotNull(onServer);
            Assert.True(downloaded.IsSuccessful);
            var back = Assert.Single(downloaded.Result, e => e.EntryId == recorded.EntryId);
            Assert.Equal((int)HosOperatorDutyStatus.Driving, back.EventCode);
            Assert.Equal(HosEventType.OperatorDutyStatusChange, back.EventType);
        }

        [Fact]
        public async Task UnassignedDriveTimeOfTheVehicle_IsClaimedByTheDriver()
        {
            await SignInWithCarrierAsync();
            var start = DateTimeOffset.UtcNow.AddHours(-3);
            _server.Store.Add("hosUnassignedTimes", Newtonsoft.Json.Linq.JObject.FromObject(new
            {
                id = 9001, eventStartedOn = start, eventEndedOn = start.AddMinutes(45), operatorDutyStatus = 3, locationDescription = "Depot",
                assetOperationType = 0, assignmentStatus = 0, asset = new { id = 7001, assetName = "Truck 12" }, startingOdometer = 1000m, endingOdometer = 1040m
            }));
            var truck = (await _services.GetInstance<IMotorCarrierVehicleListService>().GetCurrentMotorCarrierFleetAsync()).Single(v => v.Id == 7001);
            var unassigned = _services.GetInstance<IUnassignedDriveTimeService>();

            var records = (await unassigned.GetUnassignedOperationRecords(truck)).ToList();
            var claim = await unassigned.ClaimUnassignedDriveTime(records);

            Assert.Equal(9001, Assert.Single(records).Id);
            Assert.True(claim.UploadSuccessful);
            var onServer = _server.Store.Find("hosUnassignedTimes", t => (int)t["id"] == 9001);
            Assert.Equal(1, (int)onServer["assignmentStatus"]);
            Assert.Equal(501, (int)onServer["operatorId"]);
        }

        [Fact]
        public async Task EditRequestFromTheOffice_IsAccepted_AndTheLogChanges()
        {
            await SignInWithCarrierAsync();
            var at = DateTimeOffset.UtcNow.AddHours(-2);
            var entryId = Guid.NewGuid();
            _server.Store.Add("hosEditRequests", Newtonsoft.Json.Linq.JObject.FromObject(new
            {
                id = 8001, requestedOn = DateTimeOffset.UtcNow.AddMinutes(-30), requestedBy = "office", logStartedOn = at.UtcDateTime.Date,
                @operator = new { id = 501 }, affectsLogDates = new[] { at.UtcDateTime.Date },
                Entries = new[] { new { entryId = entryId.ToString(), eventOccurredOn = at, eventType = 1, eventCode = (int)HosOperatorDutyStatus.OnDuty, recordStatus = 3,
                    recordOrigin = 3, motorCarrierId = 301, @operator = new { id = 501 }, annotation = "Fuel stop", changeType = "Create" } }
            }));
            var editRequests = _services.GetInstance<IDriverLogEditRequestService>();

            await editRequests.UploadAndDownloadAsync();
            var request = Assert.Single(await editRequests.GetAllEditRequestsAsync(localOnly: true), r => r.Id == 8001);
            var result = await editRequests.ApproveRequestGroupAsync(request);
            var log = await _services.GetInstance<IDriverLogService>().GetDriverLogEntries(at.AddMinutes(-1), at.AddMinutes(1));

            Assert.True(result.UploadSuccessful);
            var added = Assert.Single(log, e => e.EntryId == entryId);
            Assert.Equal((int)HosOperatorDutyStatus.OnDuty, added.EventCode);
            Assert.Equal(HosRecordStatus.Active, added.RecordStatus);
            Assert.NotEqual(Newtonsoft.Json.Linq.JTokenType.Null, _server.Store.Find("hosEditRequests", r => (int)r["id"] == 8001)["approvedOn"]?.Type ?? Newtonsoft.Json.Linq.JTokenType.Null);
        }

        [Fact]
        public async Task ExceptionClaimedWhileAnUploadRuns_IsUploadedOnce_ByTheUploadsWaiting()
        {
            await SignInWithCarrierAsync();
            var exceptions = _services.GetInstance<IDutyExceptionService>();
            var sync = _services.GetInstance<IDutyExceptionSyncService>();
            var type = _services.GetInstance<Shared.HoursOfService.Common.Services.IDutyExceptionDefinitionService>().GetAllDefinedExceptionTypes().First();
            var annotation = "Claimed while uploading " + Guid.NewGuid();
            await exceptions.ClaimAsync(type, "Claimed first");
            Task first, second, third;
            // A slow server: it holds its store while the first claim is posted, so that upload still runs when the
            // second claim is made and two more uploads start.
            using (var held = new System.Threading.ManualResetEventSlim())
            using (var release = new System.Threading.ManualResetEventSlim())
            {
                _server.Store.Add("slowServer", new Newtonsoft.Json.Linq.JObject());
                var holding = Task.Run(() => _server.Store.Where("slowServer", _ => { held.Set(); return release.Wait(10_000); }));
                held.Wait(10_000);
                first = sync.UploadAsync();
                await Task.Delay(500);
                await exceptions.ClaimAsync(type, annotation);
                second = sync.UploadAsync();
                third = sync.UploadAsync();
                await Task.Delay(500);
                release.Set();
                await holding;
            }
            await Task.WhenAll(first, second, third);

            Assert.Single(_server.Store.Where("hosDutyExceptions", e => (string)e["Annotation"] == annotation));
        }

        private async Task SignInWithCarrierAsync()
        {
            var driverContext = _services.GetInstance<IDriverContextService>();
            Assert.True((await _services.GetInstance<ILoginService>().TryLoginAsync(new PinLogin(101, "1234", endCurrentSession: true))).IsLoginSuccessful);
            for (var wait = 0; driverContext.CurrentDriver?.Id != 501 && wait < 50; wait++)
                await Task.Delay(100);
            var carrier = (await _services.GetInstance<IMotorCarrierListService>().GetAvailableMotorCarriersAsync(refreshFromRemote: true)).Single();
            await driverContext.SetCurrentMotorCarrierAsync(carrier);
        }
    }
}
