/*
 * Turns a string into a hashed string.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Security
{
    public interface IHashService
    {
        string Hash(string value);
    }
}
