/*
 * Looks up a mobile group by company PIN. The PIN is posted as JSON to the auth server's search
 * endpoint with a plain HttpClient, and a successful body is deserialized into a MobileGroup. Any
 * non-success status records a Raygun breadcrumb and exceptions are logged; both end as Failed. No
 * Offline result is ever produced.
 */
using Newtonsoft.Json;
using Raygun4Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.QueryHandlers
{
    internal class OnlineGetMobileGroupByPinQueryHandler
        : IOnlineQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup>
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetMobileGroupByPinQueryHandler(
            ISecurityContextAccessor securityContextAccessor,
            IServiceUriProvider uriProvider)
        {
            _securityContextAccessor = securityContextAccessor;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IMobileGroup>> HandleAsync(IGetMobileGroupByPinQuery query)
        {
            var client = new HttpClient();

            var uri = new Uri($"{_uriProvider.AuthServer}/in-the-field/mobile-groups/search-by-pin");
            // The body is built by concatenation, so the PIN 1234 gives { "pin": "1234" }.
            var bodyJson = "{ \"pin\": \"" + query.CompanyPIN + "\" }";
            var body = new StringContent(bodyJson, Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(uri, body);
                // The request URI and the status are written to the console on every response,
                // whether it succeeded or not.
                System.Console.WriteLine($"++++++ request[{uri}] - reponse [{response.StatusCode}]");
                if (response.IsSuccessStatusCode)
                {
                    // A body holding the JSON literal null deserializes to null, which is still
                    // wrapped as Success.
                    return OnlineResult<IMobileGroup>.Success(
                       JsonConvert.DeserializeObject<MobileGroup>(await response.Content.ReadAsStringAsync()));
                }
                // Reached for every non-success status. The breadcrumb carries only the status
                // code, and a failure to record it is only logged at verbose level.
                try
                {
                    var breadcrumb = new RaygunBreadcrumb
                    {
                        Message = "FieldMobileGroupLookup",
                        Level = RaygunBreadcrumbLevel.Error,
                        Category = "OnlineGetMobileGroupByPinQueryHandler",
                        CustomData = new Dictionary<string, object>
                        {
                            { "StatusCode", response.StatusCode.ToString() }
                        }
                    };
                    RaygunClient.Current?.RecordBreadcrumb(breadcrumb);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Covers both network errors and JSON that fails to deserialize; execution then
                // falls through to Failed.
                Log.Error(ex, "Failed to get mobile group by PIN");
            }
            return OnlineResult<IMobileGroup>.Failed;
        }
    }
}
