/*
 * Merges a batch of inspections received from the server into the local CompletedInspection table,
 * matching each one by ServerInspectionId. Unmatched inspections are inserted as remote records,
 * and the new local id is written back onto the incoming object so the caller can use it. Matched
 * rows get their stage refreshed and a missing core asset id filled in. Either way the row is
 * flagged for component download, and a null or empty batch returns immediately.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using  DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    class LocalSaveAssetInspectionHistoryCommandHandler : ILocalCommandHandler<SaveEntityCommand<IEnumerable<IInspection>>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalSaveAssetInspectionHistoryCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(SaveEntityCommand<IEnumerable<IInspection>> command)
        {
            if(command.Entity == null || !command.Entity.Any())
            {
                return;
            }

            foreach(var inspection in command.Entity)
            {
                // The connection is requested for each inspection in turn, and each insert or
                // update is awaited before the next lookup. As a result, later duplicates of one
                // ServerInspectionId in the batch update the row inserted for the first.
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                var previousInspection = await dbConnection.Table<CompletedInspection>().FirstOrDefaultAsync(x => x.ServerInspectionId == inspection.ServerInspectionId);

                if(previousInspection == null)
                {
                    //new remote Inspection, add it
                    var newRecord = new CompletedInspection()
                    {
                        ServerInspectionId = inspection.ServerInspectionId,
                        MobileInspectionId = inspection.MobileInspectionId,
                        FormTemplateName = inspection.FormTemplateName,
                        InspectedOn = inspection.InspectedOn.UtcDateTime,
                        InspectedBy = inspection.InspectedBy,
                        OperatorId = inspection.OperatorId,
                        InspectionStage = inspection.InspectionStage,
                        AssetId = inspection.AssetId,
                        CoreAssetId = inspection.CoreAssetId,
                        HoursOfServiceAssetTripId = inspection.HoursOfServiceAssetTripId,
                        AssetText = inspection.AssetText,
                        AssetBranch = inspection.AssetBranch,
                        Odometer = inspection.Odometer,
                        OdometerReadingAsOf = inspection.OdometerReadingAsOf,
                        EngineHours = inspection.EngineHours,
                        EngineHoursReadingAsOf = inspection.EngineHoursReadingAsOf,
                        FormTemplateId = inspection.FormTemplateId,
                        InspectionType = inspection.InspectionType,
                        TrailerNumber = inspection.TrailerNumber,
                        NeedsComponentDownload = true,
                        FromRemote = true,
                    };
                    // The new record stores InspectedOn as its UTC DateTime, so 10:00 at +02:00 is
                    // kept as 08:00. InsertAsync fills newRecord.Id, which is copied back onto the
                    // incoming inspection below.
                    await dbConnection.InsertAsync(newRecord);

                    inspection.Id = newRecord.Id;
                }
                else
                {
                    // An existing core asset id is kept, and the incoming one is used only when
                    // the stored row has none. The stage, by contrast, is overwritten
                    // unconditionally.
                    if(!previousInspection.CoreAssetId.HasValue)
                    {
                        previousInspection.CoreAssetId = inspection.CoreAssetId;
                    }
                    previousInspection.InspectionStage = inspection.InspectionStage;
                    previousInspection.NeedsComponentDownload = true;

                    await dbConnection.UpdateAsync(previousInspection);
                }               
            }            
        }
    }
}
