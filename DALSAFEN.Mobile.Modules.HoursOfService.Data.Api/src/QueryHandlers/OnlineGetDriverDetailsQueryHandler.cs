/*
 * Looks up an operator's details through the hours-of-service GraphQL endpoint and returns them as
 * an IUser. HandleAsync loads the query text from an embedded resource and sends it with the
 * incoming query object as its variables. It deserializes the reply into the nested response and
 * operator types below. Both GraphQL errors and thrown exceptions are logged and end in Failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Environment = System.Environment;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetDriverDetailsQueryHandler : IOnlineQueryHandler<GetUserDetailsQuery, IUser>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;

        public OnlineGetDriverDetailsQueryHandler(IGraphQLClientFactory graphQLClientFactory,
                                                  IHosGraphQLEndpointProvider endpointProvider)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
        }

        public async Task<IOnlineResult<IUser>> HandleAsync(GetUserDetailsQuery query)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                // The query object itself is passed as Variables, so its serialized properties
                // supply the variables that the embedded query declares.
                var gqlQuery = new GraphQLRequest()
                {
                    Query =
                        GraphQLFileHelper.GetQueryFromEmbeddedResource("GetOperatorById"),
                    Variables = query
                };

                var response = await client.SendQueryAsync<UserDetailsResponseDto>(gqlQuery);

                if (response?.Errors?.Any() == true)
                {
                    response.LogGraphErrors();
                    return OnlineResult<IUser>.Failed;
                }

                // With no errors but no data or no operator, this still returns Success, carrying
                // null.
                return OnlineResult<IUser>.Success(response?.Data?.Operator);
            }
            catch (Exception ex)
            {
                // Any exception from getting the client, loading the resource or sending the
                // request ends here; the null-conditional keeps the log message from throwing on a
                // null query.
                Log.Error(ex, $"Error when retrieving operator details from id {query?.OperatorId}");
                return OnlineResult<IUser>.Failed;
            }
        }

        internal class UserDetailsResponseDto
        {
            /// <summary>
            /// Maps the root field of the GraphQL data object onto Operator.
            /// </summary>
            [JsonProperty("getOperatorById")]
            public Operator Operator { get; set; }
        }

        internal class Operator : IUser
        {
            [JsonProperty("id")]
            public int Id { get; set; }
            [JsonProperty("operatorName")]
            public string Name { get; set; }
            [JsonProperty("operatorImageUrl")]
            public string ImageUrl { get; set; }
            /// <summary>
            /// These members have no setter and no JSON mapping, so they stay null on every
            /// deserialized operator.
            /// </summary>
            public string Token { get; }
            public System.Collections.Generic.IEnumerable<string> MobileGroupScopes { get; }
            public System.Collections.Generic.IEnumerable<string> UserScopes { get; }
        }
    }
}
