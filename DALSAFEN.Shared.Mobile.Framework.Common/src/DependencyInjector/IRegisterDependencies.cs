namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    /// <summary>
    /// Marks an assembly's registration class; the container calls its public static RegisterDependencies(IDependencyRegistration).
    /// </summary>
    public interface IRegisterDependencies
    {
    }
}
