/*
 * Marks old uploaded inspections as expired by stamping ExpiredOn with the current time in UTC
 * ticks, which makes them candidates for the purge handler that deletes rows with ExpiredOn set.
 * Only rows with a positive ServerInspectionId and an UploadedOn before the retention cutoff are
 * touched.
 */
using System;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Data;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalExpireOldInspectionsCommandHandler : ILocalCommandHandler<IExpireOldInspectionsCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;


        public LocalExpireOldInspectionsCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IExpireOldInspectionsCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // Both values are in UTC ticks, as UploadedOn is stored.
            long cutoffDateTicks = DateTimeOffset.UtcNow.AddDays(-Constants.DaysToKeepInspectionHistory).Ticks;
            long currentTimeTicks = DateTimeOffset.UtcNow.Ticks;

            // The ExpiredOn IS NULL condition keeps the first expiry stamp, so running this
            // command again never moves it forward.
            const string ExpireInspectionsCommandString =
                "UPDATE CompletedInspection\r\n    SET ExpiredOn = ? \r\n    WHERE CompletedInspection.ServerInspectionId  > 0\r\n    AND CompletedInspection.ExpiredOn IS NULL\r\n    AND CompletedInspection.UploadedOn < ?";

            // Arguments bind to the ? placeholders in order: currentTimeTicks goes to ExpiredOn
            // and cutoffDateTicks to the UploadedOn comparison, so swapping them would stamp the
            // cutoff and compare rows against now.
            await dbConnection.ExecuteAsync(ExpireInspectionsCommandString, currentTimeTicks, cutoffDateTicks);
        }
    }
}
