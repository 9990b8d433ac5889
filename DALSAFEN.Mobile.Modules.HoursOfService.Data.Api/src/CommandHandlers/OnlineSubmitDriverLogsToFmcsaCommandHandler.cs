/*
 * Submits a driver's logs for a date range to the hours-of-service operator GraphQL endpoint with
 * the SubmitDriverLogs mutation. HandleAsync maps the whole command to SubmissionRequestDto and
 * uses it as the mutation variables. It reports Success only when the server explicitly answers
 * true. GraphQL errors are logged, and exceptions are logged with the command's StartingOn and
 * EndingOn. Every other path ends as Failed.
 */
using AutoMapper;

using System;
using System.Linq;
using System.Threading.Tasks;

using GraphQL;
using GraphQL.Client.Http;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;

using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSubmitDriverLogsToFmcsaCommandHandler : IOnlineCommandHandler<SubmitDriverLogsToFmcsaCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineSubmitDriverLogsToFmcsaCommandHandler(
            IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider,
            IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SubmitDriverLogsToFmcsaCommand command)
        {
            try
            {
                // A null command sends nothing and falls through to the Failed return at the end.
                if (command != null)
                {
                    var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                    var uploadData = _mapper.Map<SubmissionRequestDto>(command);

                    var req = new GraphQLHttpRequest
                    {
                        Query = $"{GraphQLFileHelper.GetQueryFromEmbeddedResource("SubmitDriverLogs")}",
                        Variables = uploadData
                    };

                    var response = await client.SendMutationAsync<SubmissionResponseDto>(req);

                    if (response?.Errors?.Any() == true)
                    {
                        response.LogGraphErrors();
                        return OnlineResult.Failed;
                    }

                    // The flag is nullable, so a missing data block, a null value or false all
                    // skip this branch and end as Failed.
                    if (response?.Data?.SubmitDriverLogs == true)
                    {
                        return OnlineResult.Success();
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"Error submitting driver logs for {command?.StartingOn} - {command?.EndingOn}");
            }

            return OnlineResult.Failed;
        }

        /// <summary>
        /// The field is nullable so that an absent or null field in the reply is told apart from an
        /// explicit false, although both still lead to Failed.
        /// </summary>
        internal class SubmissionResponseDto
        {
            public bool? SubmitDriverLogs { get; set; }
        }
    }
}
