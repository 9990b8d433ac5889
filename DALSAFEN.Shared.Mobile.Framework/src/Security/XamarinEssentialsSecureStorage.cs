/*
 * Thin pass-through from ISecureStorage to Xamarin.Essentials SecureStorage, which keeps values in
 * the platform's protected store, such as the Keychain on iOS. Each call forwards its arguments
 * unchanged, and a key that was never stored reads back as null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using XamarinStorage = Xamarin.Essentials.SecureStorage;

namespace DALSAFEN.Shared.Mobile.Framework.Security
{
    /// <summary>
    /// Implements <see cref="ISecureStorage"/> using the Xamarin SecureStorage API
    /// </summary>
    public class XamarinEssentialsSecureStorage : ISecureStorage
    {
        /// <inheritdoc/>
        public Task<string> GetAsync(string key)
        {
            return XamarinStorage.GetAsync(key);
        }

        /// <inheritdoc/>
        public void Remove(string key)
        {
            XamarinStorage.Remove(key);
        }

        /// <inheritdoc/>
        public void RemoveAll()
        {
            XamarinStorage.RemoveAll();
        }

        /// <inheritdoc/>
        public Task SetAsync(string key, string value)
        {
            return XamarinStorage.SetAsync(key, value);
        }
    }
}
