using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    public enum RegistrationType
    {
        Singleton,
        Transient,
        Multiple
    }

    /// <summary>
    /// Documents how a service is registered and under which contracts; the registration itself
    /// is made in the assembly's PackageDependencies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterTypeAttribute : Attribute
    {
        public RegisterTypeAttribute(RegistrationType registrationType, params Type[] serviceTypes)
        {
            RegistrationType = registrationType;
            ServiceTypes = serviceTypes;
        }

        public RegistrationType RegistrationType { get; }

        public Type[] ServiceTypes { get; }
    }
}
