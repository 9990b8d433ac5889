/*
 * Stores and loads values of one type as JSON strings in the Xamarin.Forms application properties
 * dictionary, keyed by string. Load returns default(TInstance) when the key is missing, the stored
 * text is empty or reading throws, and logs the error in the last case. SaveAsync writes the JSON
 * into the dictionary and then persists it.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class ApplicationPropertiesManager<TInstance> : IApplicationPropertiesManager<TInstance>
    {
        public Task<TInstance> LoadAsync(string key)
        {
            // The work is synchronous, so the returned task has already completed.
            return Task.FromResult<TInstance>(Load(key));
        }

        public TInstance Load(string key)
        {
            try
            {
                // If Application.Current is null, the resulting exception is caught below and the
                // default value is returned.
                if ((Application.Current.Properties.ContainsKey(key)))
                {
                    var json = Application.Current.Properties[key].ToString();
                    if (!string.IsNullOrEmpty(json))
                    {
                        return JsonConvert.DeserializeObject<TInstance>(json, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                    }
                }
            }
            catch (System.Exception e)
            {
                DALSAFEN.Shared.Mobile.Framework.Services.Log.Error(e);
            }
            return default(TInstance);
        }

        public async Task SaveAsync(string key, TInstance instance)
        {
            // Null instances and empty keys are ignored without any error, so saving null never
            // clears an existing entry.
            if (instance != null && !string.IsNullOrEmpty(key))
            {
                try
                {
                    var json = JsonConvert.SerializeObject(instance, Formatting.None, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    if (!string.IsNullOrEmpty(json))
                    {
                        // The in-memory dictionary is updated first. If SavePropertiesAsync then
                        // fails, the value remains in memory and the failure is only logged.
                        Application.Current.Properties[key] = json;
                        await Application.Current.SavePropertiesAsync();
                    }
                }
                catch (System.Exception e)
                {
                    DALSAFEN.Shared.Mobile.Framework.Services.Log.Error(e, "Failed to save app property " + key);
                }
            }
        }
    }
}
