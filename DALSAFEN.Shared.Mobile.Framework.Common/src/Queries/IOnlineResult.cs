/*
 * Typed online query outcome with unauthorized, offline and success flags and a result.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IOnlineResult<TResult>
    {
        bool IsUnauthorized { get; }
        bool IsOffine { get; }
        bool IsSuccessful { get; }
        TResult Result { get; }
    }
}
