using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Tests.Framework
{
    // What the phone's own project supplies to the framework (platform, device, app, push token, server addresses).

    public class TestPlatformServices : IPlatformServices
    {
        public void CloseApp() { }
        public Task GoToStoreAsync() => Task.CompletedTask;
        public void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        public Task OpenLocationServiceSettingsAsync() => Task.CompletedTask;
        public void OpenAppPermissions() { }
        public Version OS_Version => new Version(11, 0);
        public string RuntimePlatform => Xamarin.Forms.Device.RuntimePlatform;
    }

    public class TestDeviceInfoAccessor : DeviceInfoAccessor
    {
        public override string GetPlatformDeviceId() => "test-device";
    }

    public class TestAppInfoService : IAppInfoService
    {
        public string FriendlyVersionString => "1.0.0 (1)";
        public Task<IInstallationInfo> GetInstallationInfo() => Task.FromResult<IInstallationInfo>(null);
    }

    public class TestTokenAccessor : BaseTokenAccessor
    {
        public TestTokenAccessor(INetworkAccessAccessor networkAccessAccessor) : base(networkAccessAccessor) { }
        public override Task<string> GetPushMessageToken() => Task.FromResult("push-token");
    }

    public class TestServiceUriProvider : IServiceUriProvider
    {
        public static string BaseUrl = "http://127.0.0.1:9/";
        public string AuthServer => BaseUrl + "auth";
        public string ApiServer => BaseUrl + "api";
        public string LocationApiServer => BaseUrl + "location";
        public string ImageServer => BaseUrl + "images";
    }
}
