/*
 * A static dependency-registration hook for this package; its body adds nothing to the given
 * container.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Mobile.InTheField.Common
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
        }
    }
}
