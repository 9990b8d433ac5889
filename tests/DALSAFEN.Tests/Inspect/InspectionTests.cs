using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace DALSAFEN.Tests.Inspect
{
    /// <summary>
    /// Vehicle inspections through the inspect module's services, as the app's states call them,
    /// against the stub server (seed: stubs/Server/Seed/inspect.json: assets 1 "Truck 12" and
    /// 2 "Trailer 7", templates 11 "Daily Vehicle Inspection" and 12 "Trailer Coupling Check").
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class InspectionTests : IDisposable
    {
        private static readonly byte[] Photo = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };

        private readonly StubServerFixture _server;
        private PhoneContainer _services;

        public InspectionTests(StubServerFixture server)
        {
            _server = server;
            _services = InspectServices.Create(server.Instance);
        }

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task AssetsAndTemplates_AreDownloaded_AndStillThereOffline()
        {
            await LoginAsync();
            var assets = _services.GetInstance<IAssetService>();
            var templates = _services.GetInstance<IFormTemplateService>();

            var online = await assets.GetAllAssetsAsync();
            var templateList = await templates.GetAllFormTemplatesAsync(2);
            await templates.GetFormTemplateAsync(11);
            Connectivity.NetworkAccess = NetworkAccess.None;
            var offline = await assets.GetAllAssetsAsync();
            var offlineTemplateList = await templates.GetAllFormTemplatesAsync(2);
            var offlineTemplate = await templates.GetFormTemplateAsync(11);

            Assert.Equal(new[] { "Trailer 7", "Truck 12" }, online.Select(a => a.Name));
            Assert.Equal(new[] { "Trailer 7", "Truck 12" }, offline.Select(a => a.Name).OrderBy(n => n));
            Assert.Equal(120345.0, offline.Single(a => a.Id == 1).Odometer);
            Assert.Equal(new[] { 11, 12 }, templateList.Select(t => t.Id).OrderBy(id => id));
            Assert.Equal(new[] { 11, 12 }, offlineTemplateList.Select(t => t.Id).OrderBy(id => id));
            Assert.Equal(new[] { "Brakes", "Tyres" }, offlineTemplate.Components.Select(c => c.Name));
            var tread = offlineTemplate.Components.Last().Checkpoints.First();
            Assert.Equal("False", tread.DependencyResponse);
            Assert.Equal("Which tyre?", tread.Dependencies.Single().Prompt);
        }

        [Fact]
        public async Task TemplatePreload_KeepsTheTemplatesThatDownload_WhenOneOfThemFails()
        {
            await LoginAsync();
            _server.Store.Add("formTemplates", new JObject { ["id"] = 13, ["name"] = "Unreadable", ["isComplianceTemplate"] = false,
                ["shouldBlockInspectionsForOngoingIssues"] = false, ["assetIds"] = new JArray(2), ["components"] = new JArray(new JObject { ["id"] = "none" }) });
            try
            {
                var preload = _services.GetInstance<IOnlineThenLocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>>>();

                await preload.HandleAsync(new FullTemplatesQuery { AssetId = 2 });
                Connectivity.NetworkAccess = NetworkAccess.None;
                var cached = await preload.HandleAsync(new FullTemplatesQuery { AssetId = 2 });

                Assert.Equal(new[] { 11, 12 }, cached.Select(t => t.Id).OrderBy(id => id));
                Assert.All(cached, template => Assert.NotEmpty(template.Components));
            }
            finally
            {
                _server.Store.Remove("formTemplates", t => (int)t["id"] == 13);
            }
        }

        [Fact]
        public async Task NextInspectionOfTheAsset_AsksToSignOffTheFailedOne_AndResolvingAndSigningReachTheServer()
        {
            var user = await LoginAsync();
            await PerformAsync(user, assetId: 2, failTyres: true);
            var unverified = _services.GetInstance<IUnverifiedInspectionService>();

            var prior = await unverified.GetUnverifiedInspectionAsync();
            Assert.Contains(prior.Components.SelectMany(c => c.Checkpoints), c => c.Type == CheckpointType.Checkbox && c.IsFailed == true);
            await unverified.SaveUnresolvedComponents(prior.ServerInspectionId, new List<int>());
            await unverified.VerifyInspectionAsync(prior, Photo);
            var stillUnverified = await unverified.GetUnverifiedInspectionAsync();

            var held = _server.Store.Find("inspections", i => (int)i["Id"] == prior.ServerInspectionId);
            Assert.True((bool)held["Components"].Single(c => (string)c["Name"] == "Tyres")["IsResolved"]);
            Assert.NotNull(held["VerifiedOn"]);
            Assert.Null(stillUnverified);
        }

        [Fact]
        public async Task AssetHistory_ComesBackFromTheServer_WithTypeTrailerAndTrip()
        {
            var user = await LoginAsync();
            var trip = Guid.NewGuid();
            var done = await PerformAsync(user, assetId: 1, failTyres: false, stamp: i =>
            {
                i.InspectionType = DvirInspectionType.PostTripTrailer;
                i.TrailerNumber = "TR-7";
                i.HoursOfServiceAssetTripId = trip;
            });
            // The same operator on a phone that has never seen the asset's inspections.
            _services.Dispose();
            _services = InspectServices.Create(_server.Instance);
            await LoginAsync();
            var history = _services.GetInstance<IAssetInspectionHistoryService>();

            await history.DownloadInspections(1);
            var downloaded = (await history.GetInspections(1)).Single(i => i.MobileInspectionId == done.MobileInspectionId);

            Assert.Equal(DvirInspectionType.PostTripTrailer, downloaded.InspectionType);
            Assert.Equal("TR-7", downloaded.TrailerNumber);
            Assert.Equal(trip, downloaded.HoursOfServiceAssetTripId);
        }

        [Fact]
        public async Task InspectionSavedOffline_IsUploadedByTheSyncService_WhenBackOnline()
        {
            var user = await LoginAsync();
            await _services.GetInstance<IAssetService>().GetAllAssetsAsync();
            await _services.GetInstance<IFormTemplateService>().GetFormTemplateAsync(11);

            Connectivity.NetworkAccess = NetworkAccess.None;
            var inspection = await PerformAsync(user, assetId: 1, failTyres: false, photo: true);
            var heldBeforeSync = _server.Store.Find("inspections", i => (string)i["MobileInspectionId"] == inspection.MobileInspectionId.ToString());
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // The sync leaves inspections younger than a minute alone: this one was saved earlier.
            var database = new SQLite.SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "dalsafen.inspect.db3"));
            await database.ExecuteAsync("UPDATE CompletedInspection SET InspectedOn = ? WHERE Id = ?", DateTime.UtcNow.AddMinutes(-2).Ticks, inspection.Id);
            await _services.GetInstance<IDataSyncService<IInspection>>().UploadAsync();

            var held = _server.Store.Find("inspections", i => (string)i["MobileInspectionId"] == inspection.MobileInspectionId.ToString());
            Assert.Null(heldBeforeSync);
            Assert.NotNull(held);
            Assert.Single(_server.Store.Where("inspectImages", i => ((string)i["Path"]).StartsWith($"/inspect/images/{held["Id"]}/")));
        }

        [Fact]
        public async Task InspectionHistory_WithMoreThanFiftyOnThePhone_HoldsTheNewest()
        {
            var user = await LoginAsync();
            var history = _services.GetInstance<IInspectionHistoryService>();
            await history.GetInspectionHistoryAsync();
            var database = new SQLite.SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "dalsafen.inspect.db3"));
            for (var day = 1; day <= 50; day++)
                await database.ExecuteAsync("INSERT INTO CompletedInspection (InspectedOn, AssetId, FormTemplateId, OperatorId, FromRemote) VALUES (?, 1, 11, ?, 0)",
                    DateTime.UtcNow.AddDays(-day).Ticks, user.Id);
            var newest = await PerformAsync(user, assetId: 1, failTyres: false);

            var shown = await history.GetInspectionHistoryAsync();

            Assert.Contains(shown, i => i.MobileInspectionId == newest.MobileInspectionId);
        }

        [Fact]
        public async Task OperatorLogin_Offline_FallsBackToTheOperatorCachedAtTheLastOnlineLogin()
        {
            var login = _services.GetInstance<ILoginService>();
            await LoginAsync();
            await login.LogoutAsync();

            Connectivity.NetworkAccess = NetworkAccess.None;
            var offline = await login.TryLoginAsync(new PinLogin(101, "1234"));
            var wrongPin = await login.TryLoginAsync(new PinLogin(101, "0000"));

            Assert.True(offline.IsLoginSuccessful);
            Assert.Equal(501, offline.User.Id);
            Assert.False(wrongPin.IsLoginSuccessful);
        }

        private async Task<IUser> LoginAsync()
        {
            var attempt = await _services.GetInstance<ILoginService>().TryLoginAsync(new PinLogin(101, "1234", endCurrentSession: true));
            Assert.True(attempt.IsLoginSuccessful);
            return attempt.User;
        }

        /// <summary>
        /// Selects the asset and the daily template, answers every checkpoint (the brakes with a
        /// photo when asked, the tyres failed or passed) and finalizes the inspection as
        /// FinalizeInspectionState does.
        /// </summary>
        private async Task<IInspection> PerformAsync(IUser user, int assetId, bool failTyres, bool photo = false, Action<IInspection> stamp = null)
        {
            var context = _services.GetInstance<IInspectContextAccessor>();
            var assets = await _services.GetInstance<IAssetService>().GetAllAssetsAsync();
            context.SelectedAsset = assets.Single(a => a.Id == assetId);
            context.SelectedFormTemplate = await _services.GetInstance<IFormTemplateService>().GetFormTemplateAsync(11);
            var inspection = _services.GetInstance<IInspectionFactory>().CreateNewInspection(context.SelectedFormTemplate, user);
            var checkpoints = inspection.Components.SelectMany(c => c.Checkpoints).ToList();
            checkpoints.Single(c => c.Prompt == "Service brakes work").IsFailed = false;
            var tread = checkpoints.Single(c => c.Prompt == "Tread depth at least 1.6 mm");
            // The screens answer on a copy whose dependants are built once (the Bindable models).
            tread.Dependencies = tread.Dependencies.ToList();
            tread.IsFailed = failTyres;
            if (failTyres)
                tread.Dependencies.Single().Value = "front left";
            checkpoints.Single(c => c.Prompt == "Odometer reading").Value = "120400";
            if (photo)
            {
                Directory.CreateDirectory(InspectServices.PhotoFolder);
                var file = Path.Combine(InspectServices.PhotoFolder, $"{Guid.NewGuid()}.jpg");
                File.WriteAllBytes(file, Photo);
                checkpoints.Single(c => c.Type == CheckpointType.Photo).LocalImageFile = file;
            }
            inspection.CoreAssetId = context.SelectedAsset.CoreAssetId;
            inspection.MobileInspectionId = Guid.NewGuid();
            stamp?.Invoke(inspection);

            await _services.GetInstance<IInspectionService>().FinalizeInspectionAsync(inspection);
            return inspection;
        }

        /// <summary>The template preload's query (LastUsedAssetService): whole templates.</summary>
        private sealed class FullTemplatesQuery : IGetFormTemplatesQuery
        {
            public int AssetId { get; set; }
            public bool SkipComponents => false;
        }
    }
}
