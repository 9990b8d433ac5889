/*
 * Answers whether an operator has accepted the privacy policy by checking for that operator's row
 * in the local acceptance table. Any error while querying is logged and treated as not accepted.
 */
using System;
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.QueryHandlers
{
    internal class LocalGetAcceptedPrivacyPolicyByOperatorIdQueryHandler
        : ILocalQueryHandler<GetAcceptedPrivacyPolicyByOperatorIdQuery, bool>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetAcceptedPrivacyPolicyByOperatorIdQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<bool> HandleAsync(GetAcceptedPrivacyPolicyByOperatorIdQuery query)
        {
            try
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                // OperatorId is the primary key, so the count is 0 or 1. For example, operator 7
                // with a saved acceptance gives a count of 1 and a result of true.
                return (await dbConnection.Table<DomainPrivacyPolicyAcceptance>()
                        .Where(x => x.OperatorId == query.OperatorId)
                        .CountAsync())
                    > 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LocalGetAcceptedPrivacyPolicyByOperatorIdQueryHandler));
            }
            // Reached only after a logged exception.
            return false;
        }
    }
}
