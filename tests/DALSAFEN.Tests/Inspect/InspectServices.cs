using System.IO;
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.Inspect
{
    /// <summary>
    /// The inspection services joined as the app's container joins them: the in-the-field packages
    /// for sign-in and the server addresses (Inspect.Data.Sqlite among them), Inspect.Common, .Business
    /// and .Data.Api and the AutoMapper of Inspect.Data.Sqlite's profile, on a phone set to the stub server. The databases and photo folder it creates are
    /// removed on Dispose.
    /// </summary>
    internal static class InspectServices
    {
        public static string PhotoFolder => Path.Combine(PhoneContainer.Documents, "Photos");

        public static PhoneContainer Create(int apiInstance) =>
            new PhoneContainer(apiInstance, new[] { "dalsafen.inthefield.db3", "dalsafen.inspect.db3", "Photos" }, PhoneContainer.InTheField(
                Mobile.Modules.Inspect.Common.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Inspect.Business.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Inspect.Data.Api.PackageDependencies.RegisterDependencies,
                PhoneContainer.MapperOf(typeof(Mobile.Modules.Inspect.Data.Sqlite.MappingProfile).Assembly)));
    }
}
