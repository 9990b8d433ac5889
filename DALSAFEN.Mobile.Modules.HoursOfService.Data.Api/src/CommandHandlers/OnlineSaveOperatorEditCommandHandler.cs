/*
 * Uploads one operator edit to the hours-of-service operator GraphQL endpoint as an
 * AddOperatorEdit mutation. HandleAsync maps the command's entity to OperatorEditDto with
 * AutoMapper and uses that DTO directly as the mutation variables. It returns Success when the
 * reply has no GraphQL errors. Errors are logged and give Failed, and any exception is logged and
 * swallowed, which also gives Failed.
 */
using AutoMapper;

using GraphQL;
using GraphQL.Client.Http;

using System;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;

using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveOperatorEditCommandHandler : IOnlineCommandHandler<SaveEntityCommand<IOperatorEdit>>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineSaveOperatorEditCommandHandler(
            IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider,
            IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SaveEntityCommand<IOperatorEdit> command)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                // The mapped DTO is the whole variables object and is not wrapped in another
                // property, unlike the drive-time and edit-request handlers.
                var uploadData = _mapper.Map<OperatorEditDto>(command.Entity);

                var req = new GraphQLHttpRequest
                {
                    Query = $"{GraphQLFileHelper.GetQueryFromEmbeddedResource("AddOperatorEdit")}",
                    Variables = uploadData
                };

                var response = await client.SendMutationAsync<AddEditResponse>(req);

                // Only the error list decides the outcome; the returned data, typed as
                // AddEditResponse, is never read.
                if (response.Errors?.Any() == true)
                {
                    response.LogGraphErrors();
                    return OnlineResult.Failed;
                }

                return OnlineResult.Success();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"Error uploading operator edit");
            }

            return OnlineResult.Failed;
        }

        /// <summary>
        /// Shape that the mutation reply is deserialized into; HandleAsync does not read its Id.
        /// </summary>
        internal class AddEditResponse
        {
            public int Id { get; set; }
        }
    }
}
