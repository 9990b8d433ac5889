using System;
using System.Linq;
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.HoursOfService
{
    /// <summary>
    /// The hours-of-service packages joined as the app's container joins them: each package's own
    /// RegisterDependencies, and one AutoMapper configuration of their profiles, on the phone's
    /// headless Xamarin.Forms platform. The databases it creates (the module's, and the signed-in
    /// user's of the in-the-field packages) are removed on Dispose.
    /// </summary>
    internal static class HosServices
    {
        public static PhoneContainer Create(params Action<IDependencyRegistration>[] packages) =>
            Create(new[] { typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly }, packages);

        /// <param name="profileAssemblies">The assemblies whose AutoMapper profiles the mapper holds.</param>
        public static PhoneContainer Create(Assembly[] profileAssemblies, params Action<IDependencyRegistration>[] packages) =>
            new PhoneContainer(null, new[] { "dalsafen.hoursofservice.db3", "dalsafen.inthefield.db3", "dalsafen.inspect.db3" }, packages.Append(PhoneContainer.MapperOf(profileAssemblies)).ToArray());
    }
}
