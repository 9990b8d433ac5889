/*
 * Stores or clears an operator's privacy policy acceptance in the local SQLite database, depending
 * on the command's Accepted flag. Acceptance is represented only by whether a row keyed by
 * operator Id exists, so no other data is written.
 */
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.CommandHandlers
{
    internal class LocalAcceptPrivacyPolicyByOperatorIdCommandHandler
        : ILocalCommandHandler<AcceptPrivacyPolicyByOperatorIdCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalAcceptPrivacyPolicyByOperatorIdCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(AcceptPrivacyPolicyByOperatorIdCommand command)
        {
            // No table lock is taken here, unlike the REST API call handlers; the provider creates
            // the tables the first time this instance opens its connection.
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            if (command.Accepted)
            {
                Log.Verbose($"Saving operator Id {command.OperatorId} privacy policy acceptance to local db");
                // OperatorId is the primary key, so insert-or-replace leaves exactly one row
                // however many times acceptance is saved.
                await dbConnection.InsertOrReplaceAsync(new DomainPrivacyPolicyAcceptance
                {
                    OperatorId = command.OperatorId
                });
            }
            else
            {
                Log.Verbose($"Removing operator Id {command.OperatorId} privacy policy acceptance from local db");
                // Deletes by primary key; if no row exists for this operator, nothing is removed.
                await dbConnection.DeleteAsync<DomainPrivacyPolicyAcceptance>(command.OperatorId);
            }
        }
    }
}
