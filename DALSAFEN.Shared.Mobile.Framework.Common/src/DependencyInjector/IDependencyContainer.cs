/*
 * Resolves registered services by runtime Type or by generic type parameter.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    public interface IDependencyContainer
    {
        object GetInstance(Type type);
        TService GetInstance<TService>() where TService : class;
    }
}
