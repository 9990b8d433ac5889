/*
 * Pairs a service type with its implementation type during registration.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    public interface IDependencyRegistrationContext
    {
        Type ServiceType { get; }
        Type ImplementationType { get; }
    }
}
