namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    /// <summary>
    /// A contract deriving from this is registered as a collection: every implementation is appended.
    /// </summary>
    public interface IRegisterInCollection
    {
    }
}
