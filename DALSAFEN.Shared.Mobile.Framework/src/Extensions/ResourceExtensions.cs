/*
 * Looks a key up in the application's resource dictionary and returns the value only when it is a
 * T, otherwise the given default.
 */
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Extensions
{
    public static class ResourceExtensions
    {
        public static T GetResource<T>(this Application app, string key, T defaultValue = default)
        {
            if (app.Resources.TryGetValue(key, out var resource) && resource is T typeResource)
                return typeResource;

            return defaultValue;
        }
    }
}
