using System;
using DALSAFEN.Mobile.InTheField.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidAppInfoService : BaseAppInfoService
    {
        private readonly ITokenAccessor _tokenAccessor;

        public AndroidAppInfoService(IDeviceInfoAccessor deviceInfoAccessor, IDalsafenEnvironmentManager dalsafenEnvironmentManager,
            ITokenAccessor tokenAccessor)
            : base(deviceInfoAccessor, dalsafenEnvironmentManager)
        {
            _tokenAccessor = tokenAccessor;
        }

        protected override string AnalyticsIdKeyName => "DALSAFEN.Mobile.InTheField.AnalyticsInstallId";

        protected override IInstallationInfo CreateInstallationInfo(string analyticsId)
        {
            return new InstallationInfo(_deviceInfoAccessor)
            {
                AnalyticId = analyticsId,
                TargetEnvironment = _dalsafenEnvironmentManager.CurrentEnvironment,
                Token = (_tokenAccessor as BaseTokenAccessor)?.LastKnownToken
            };
        }

        class InstallationInfo : BaseInstallationInfo
        {
            public InstallationInfo(IDeviceInfoAccessor deviceInfoAccessor) : base(deviceInfoAccessor)
            {
                ApplicationVersion = AppInfo.VersionString;
                var context = Android.App.Application.Context;
                InstallationDate = DateTimeOffset.FromUnixTimeMilliseconds(context.PackageManager.GetPackageInfo(context.PackageName, 0).FirstInstallTime);
            }

            public override string ProductName => App.App.ApplicationName;

            public string Token
            {
                set => PushMessagingToken = value;
            }
        }
    }
}
