using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.Locate
{
    /// <summary>
    /// The locate and safety services joined as the app's container joins them: the in-the-field
    /// packages for sign-in, server addresses and the MQTT settings, Locate.Business, .Data.Api and
    /// .Data.Sqlite, Safety.Business, .Data.Api and .Data.AppProperties and the AutoMapper of
    /// Locate.Data.Sqlite's and Inspect.Data.Sqlite's profiles, plus what the phone puts beside them
    /// (device id, battery, location mode, GPS), on a phone set to the stub
    /// server and its broker. Each instance is a new phone (its own device id); the databases it
    /// creates and the locate/safety app properties are removed on Dispose.
    /// </summary>
    internal sealed class PhoneServices : IDisposable
    {
        private readonly PhoneContainer _container;

        public PhoneServices(int apiInstance)
        {
            _container = new PhoneContainer(apiInstance, new[] { "dalsafen.locate.db3", "dalsafen.inthefield.db3", "dalsafen.inspect.db3" }, PhoneContainer.InTheField(
                Mobile.Modules.Locate.Business.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Locate.Data.Api.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Locate.Data.Sqlite.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Safety.Business.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Safety.Data.Api.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Safety.Data.AppProperties.PackageDependencies.RegisterDependencies,
                PhoneContainer.MapperOf(typeof(Mobile.Modules.Locate.Data.Sqlite.MappingProfile).Assembly, typeof(Mobile.Modules.Inspect.Data.Sqlite.MappingProfile).Assembly),
                RegisterPhone));
            Gps.InferMovementState = GetInstance<Mobile.Modules.Locate.Common.Services.IInferMovementStateService>();
        }

        public string DeviceId { get; } = "phone-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public PhoneBattery Battery { get; } = new PhoneBattery();

        public PhoneLocationMode LocationMode { get; } = new PhoneLocationMode();

        public PhoneGps Gps { get; } = new PhoneGps();

        public TService GetInstance<TService>() where TService : class => _container.GetInstance<TService>();

        private void RegisterPhone(IDependencyRegistration container)
        {
            container.RegisterSingleton<IApplicationPropertiesManager<DateTimeOffset?>, ApplicationPropertiesManager<DateTimeOffset?>>();
            container.RegisterSingleton<IDeviceInfoAccessor>(() => new PhoneDeviceInfo(DeviceId));
            container.RegisterSingleton<IBatteryInfo>(() => Battery);
            container.RegisterSingleton<ILocationModeChangeListener>(() => LocationMode);
            container.RegisterSingleton<ILocationSourceService>(() => Gps);
        }

        public void Dispose()
        {
            _container.Dispose();
            var properties = Xamarin.Forms.Application.Current.Properties;
            foreach (var key in properties.Keys.Where(k => k.StartsWith("DALSAFEN.Mobile.Modules.Locate.") || k.StartsWith("DALSAFEN.Mobile.Modules.Safety.")).ToList())
                properties.Remove(key);
        }

        private sealed class PhoneDeviceInfo : DeviceInfoAccessor
        {
            private readonly string _id;

            public PhoneDeviceInfo(string id) => _id = id;

            public override string GetPlatformDeviceId() => _id;
        }
    }
}
