/*
 * Writes each GraphQL error in a response to the shared error log, prefixed with the calling
 * source file's name taken from the compiler-supplied CallerFilePath.
 */
using GraphQL;
using System.Linq;
using System.Runtime.CompilerServices;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api
{
    public static class LogExtensions
    {
        public static void LogGraphErrors<T>(this GraphQLResponse<T> response
            , [CallerFilePath] string caller = null)
        {
            if (response?.Errors?.Any() == true)
            {
                var fileName = string.Empty;
                // A path without either separator leaves the name empty.
                if (caller?.Contains("\\") == true || caller?.Contains("/") == true )
                {
                    // Max takes the later separator of either kind; for "src/Logs/Sync.cs" it is
                    // 8, so Substring(9) gives "Sync.cs".
                    var last = System.Math.Max(caller.LastIndexOf("\\"), caller.LastIndexOf("/"));
                    if (last < caller.Length)
                    {
                        last++;
                    }
                    fileName = caller.Substring(last);
                }
                foreach (var error in response.Errors)
                {
                    Log.Error($"In response for {fileName}: {error.Message}");
                }
            }
        }
    }
}
