/*
 * Deletes expired inspections together with their components and checkpoints from the local
 * database. One query picks inspections that have ExpiredOn set and no checkpoint still holding a
 * local image file; each one is then removed bottom-up, checkpoints before their component and
 * components before the inspection. Inspections that still have an image file on any checkpoint
 * are skipped on this run and picked up once those files are cleared.
 */
using System.Threading.Tasks;

using SQLite;

using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Data;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeExpiredInspectionsCommandHandler : ILocalCommandHandler<IPurgeExpiredInspectionsCommand>
    {
        /// <summary>
        /// The LEFT JOIN matches only checkpoints that still have an image; requiring a zero count
        /// of chkpt.Id per inspection keeps only inspections with none. An inspection with no
        /// components never matches the inner JOIN and is never purged.
        /// </summary>
        private const string InspectionsToPurgeQuery =
        @"SELECT insp.*
    FROM CompletedInspection AS insp
    JOIN CompletedComponent comp ON comp.CompletedInspectionId = insp.Id
    LEFT JOIN CompletedCheckpoint chkpt 
		ON chkpt.CompletedComponentId = comp.Id AND chkpt.LocalImageFile IS NOT NULL
    WHERE insp.ExpiredOn IS NOT NULL
	GROUP BY insp.Id
	HAVING COUNT(chkpt.Id) = 0
    ";

        private readonly IDbConnectionProvider _connectionProvider;

        public LocalPurgeExpiredInspectionsCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IPurgeExpiredInspectionsCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();

            // Example: an expired inspection with two components, one checkpoint of which has
            // LocalImageFile set, counts 1 for that checkpoint and is skipped; once every such
            // file is null the count is 0 and it is returned here as a full row.
            var purgingInspections =
                    await dbConnection.QueryAsync<CompletedInspection>(InspectionsToPurgeQuery);

            foreach (var inspection in purgingInspections)
            {
                var purgingComponents =
                    await dbConnection.Table<CompletedComponent>().Where(dbComponent =>
                    dbComponent.CompletedInspectionId == inspection.Id).ToListAsync();

                foreach (var component in purgingComponents)
                {
                    var purgingCheckpoints =
                        await dbConnection.Table<CompletedCheckpoint>().Where(dbCheckpoint =>
                        dbCheckpoint.CompletedComponentId == component.Id).ToListAsync();

                    foreach (var checkpoint in purgingCheckpoints)
                    {
                        // Children are deleted before their parents, so a run that stops partway
                        // never leaves checkpoints without their component or components without
                        // their inspection.
                        await dbConnection.DeleteAsync(checkpoint);
                    }

                    await dbConnection.DeleteAsync(component);
                }

                await dbConnection.DeleteAsync(inspection);
            }
        }
    }
}
