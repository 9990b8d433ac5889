// Stand-in for Xamarin.Essentials.SecureStorage: values kept in secure_storage.json under FileSystem.AppDataDirectory
// (the host's folder is the device's private storage).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly KeyValueFile Store = new KeyValueFile("secure_storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        /// <summary>A null value clears the key.</summary>
        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
