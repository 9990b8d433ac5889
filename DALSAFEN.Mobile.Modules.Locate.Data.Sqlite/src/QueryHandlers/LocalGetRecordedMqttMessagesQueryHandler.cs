/*
 * Loads recorded message statistics rows and returns them in two groups: rows with IsHttp false as
 * MQTT messages and rows with IsHttp true as HTTP messages.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers
{
    internal class LocalGetRecordedMqttMessagesQueryHandler : ILocalQueryHandler<GetRecordedMqttMessagesQuery, IMqttMessageStats>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetRecordedMqttMessagesQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IMqttMessageStats> HandleAsync(GetRecordedMqttMessagesQuery query)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // The two queries run in sequence without a table lock, and each list holds the rows
            // present when its own query ran. The IsHttp flag puts every row in exactly one of the
            // two lists.
            return new DomainMqttMessageStats
            {
                MqttMessages = await dbConnection.Table<MqttMessageStat>().Where(record => !record.IsHttp).ToListAsync(),
                HttpMessages = await dbConnection.Table<MqttMessageStat>().Where(record =>  record.IsHttp).ToListAsync()
            };
        }
    }
}
