using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;


namespace DALSAFEN.Mobile.Modules.Safety.App
{
    /// <summary>
    /// PackageDependencies class
    /// </summary>
    public class PackageDependencies : IRegisterDependencies
    {
        /// <summary>
        /// Registers the dependencies.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void RegisterDependencies(IDependencyRegistration container)
        {
        }
    }
}
