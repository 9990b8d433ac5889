/*
 * Stores a list of combined scorecards as one JSON string in the Xamarin.Forms application
 * properties dictionary, under the key defined on the card type. LoadData reads and parses that
 * string. SaveDataAsync serializes a list, stores it, then writes the dictionary to disk. Both use
 * the shared lock only around dictionary access.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.AppPropertyStorage
{
    internal class CombinedScoreCard_AppProperty
    {
        public static readonly object _lock = new object();

        /// <summary>
        /// Returns null when the key is missing, the stored value is null or empty, or the JSON
        /// cannot be parsed; a parse error is logged, not thrown.
        /// </summary>
        public static IEnumerable<DomainCombinedScoreCard> LoadData()
        {
            lock (_lock)
            {
                if (Application.Current.Properties.ContainsKey(DomainCombinedScoreCard.PropertyKey))
                {
                    var loaded = Application.Current.Properties[DomainCombinedScoreCard.PropertyKey]?.ToString();

                    if (!string.IsNullOrEmpty(loaded))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<IList<DomainCombinedScoreCard>>(loaded);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }

            return null;
        }

        public static async Task SaveDataAsync(IEnumerable<DomainCombinedScoreCard> data)
        {
            // A null list is stored as an empty JSON array, so a later load returns an empty list
            // rather than null.
            var serialized = JsonConvert.SerializeObject(data ?? Enumerable.Empty<DomainCombinedScoreCard>());

            // Serialization runs before the lock is taken and the save to disk runs after it is
            // released, since an await cannot sit inside a lock block.
            lock (_lock)
            {
                Application.Current.Properties[DomainCombinedScoreCard.PropertyKey] = serialized;
            }

            //save the properties dictionary
            await Application.Current.SavePropertiesAsync();
        }
    }
}
