/*
 * Deletes stored MQTT message statistics rows whose Created time is earlier than the cutoff the
 * command carries, using the shared connection from the provider.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using Xamarin.CommunityToolkit;


namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeMqttMessagesCommandHandler : ILocalCommandHandler<PurgeMqttMessagesCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalPurgeMqttMessagesCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }
        public async Task HandleAsync(PurgeMqttMessagesCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // The comparison is strict, so a row created exactly at the cutoff is kept. Unlike the
            // device status handlers, this delete takes no table lock.
            await dbConnection.Table<MqttMessageStat>()
                .DeleteAsync(record => record.Created < command.PurgeMessagesCreatedBefore);
        }
    }
}
