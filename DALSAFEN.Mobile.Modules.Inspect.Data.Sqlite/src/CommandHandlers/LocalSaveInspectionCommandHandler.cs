/*
 * Writes a finished inspection into the local SQLite tables. It creates one CompletedInspection
 * row, one CompletedComponent row per component, and CompletedCheckpoint rows for each checkpoint
 * and its dependents. Inserts are awaited one at a time because each child row needs the Id of its
 * parent, read back after the parent's insert and copied onto the command's model objects. Nothing
 * is wrapped in a transaction or try block, so an exception propagates to the caller and rows
 * inserted before it remain.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveInspectionCommandHandler : ILocalCommandHandler<ISaveInspectionCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly ISecurityContextAccessor _securityAccessor;

        public LocalSaveInspectionCommandHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityAccessor)
        {
            _connectionProvider = connectionProvider;
            _securityAccessor = securityAccessor;
        }

        public async Task HandleAsync(ISaveInspectionCommand command)
        {
            if (command.Inspection == null)
                return;

            var dbConnection = await _connectionProvider.GetConnectionAsync();

            // InspectedOn is the device's current UTC time at save, not a value from the command.
            // ServerInspectionId starts at 0 and NeedsComponentDownload at true, whatever the
            // command holds.
            var completedInspectionRecord = new CompletedInspection()
            {
                ServerInspectionId = 0,
                MobileInspectionId = command.Inspection.MobileInspectionId,
                FormTemplateName = command.Inspection.FormTemplateName,
                InspectedOn = DateTimeOffset.Now.UtcDateTime,
                InspectedBy = command.Inspection.InspectedBy,
                OperatorId = command.Inspection.OperatorId,
                AssetId = command.Inspection.AssetId,
                CoreAssetId = command.Inspection.CoreAssetId,
                HoursOfServiceAssetTripId = command.Inspection.HoursOfServiceAssetTripId,
                AssetText = command.Inspection.AssetText,
                AssetBranch = command.Inspection.AssetBranch,
                Odometer = command.Inspection.Odometer,
                OdometerReadingAsOf = command.Inspection.OdometerReadingAsOf,
                EngineHours = command.Inspection.EngineHours,
                EngineHoursReadingAsOf = command.Inspection.EngineHoursReadingAsOf,
                FormTemplateId = command.Inspection.FormTemplateId,
                InspectionType = command.Inspection.InspectionType,
                TrailerNumber = command.Inspection.TrailerNumber,
                NeedsComponentDownload = true
            };
            await dbConnection.InsertAsync(completedInspectionRecord);

            // Copying the new key onto the command's inspection lets the caller address the stored
            // row. For example, an insert that assigns Id 42 leaves Inspection.Id at 42.
            command.Inspection.Id = completedInspectionRecord.Id;

            foreach (var component in command.Inspection.Components)
            {
                // Each component row points at the inspection through CompletedInspectionId, so
                // this must follow the inspection insert above.
                var completedComponentRecord = new CompletedComponent()
                {
                    CompletedInspectionId = completedInspectionRecord.Id,
                    ServerComponentId = 0,
                    ExternalGuid = component.ExternalGuid,
                    Name = component.Name,
                    IconId = component.IconId,
                    IconUrl = component.IconUrl,
                    SortOrder = component.SortOrder,
                    FormTemplateComponentId = component.FormTemplateComponentId
                };
                // The log line reports ServerInspectionId from the command's inspection, not the
                // local Id just assigned.
                Log.Info($"IS-28640 Inserting component ({completedComponentRecord.ExternalGuid}) for Inspection {command.Inspection.ServerInspectionId} with ServerComponentId 0");
                await dbConnection.InsertAsync(completedComponentRecord);

                // The component's key is written back like the inspection key, so the checkpoints
                // below and the caller see the component's local Id.
                component.Id = completedComponentRecord.Id;

                foreach (var checkpoint in component.Checkpoints)
                {

                    // Id is set to 0 so the insert assigns a new key. ServerImageUrl and both
                    // image timestamps start empty, while the uploaded flag is copied from the
                    // checkpoint. The upload, required and alert flags are stored as 1 or 0,
                    // whereas IsFailure and IsCritical are assigned directly.
                    var completedCheckpointRecord = new CompletedCheckpoint()
                    {
                        Id = 0,
                        CompletedComponentId = completedComponentRecord.Id,
                        ExternalGuid = checkpoint.ExternalGuid,
                        ParentExternalGuid = checkpoint.ParentExternalGuid,
                        Prompt = checkpoint.Prompt,
                        Value = checkpoint.Value,
                        TypeId = checkpoint.TypeId,
                        IsFailure = checkpoint.IsFailed,
                        SortOrder = checkpoint.SortOrder,
                        LocalImageFile = checkpoint.LocalImageFile,
                        ServerImageUrl = null,
                        IsImageUploaded = checkpoint.IsImageUploaded ? 1 : 0,
                        IsRequired = checkpoint.IsRequired ? 1 : 0,
                        FormTemplateComponentCheckpointId = checkpoint.FormTemplateComponentCheckpointId,
                        ShouldAlertOnFailure = checkpoint.ShouldAlertOnFailure ? 1 : 0,
                        ImageUploadedOn = null,
                        ImageDeletedOn = null,
                        IsCritical = checkpoint.IsCritical,
                        DependencyResponse = checkpoint.DependencyResponse
                    };
                    await dbConnection.InsertAsync(completedCheckpointRecord);

                    // The Id is written back so the caller can match each checkpoint model to its
                    // stored row.
                    checkpoint.Id = completedCheckpointRecord.Id;

                    // Dependent checkpoints are stored as flat rows under the same component, linked
                    // by ParentExternalGuid and by DependsOnId (the parent's template checkpoint id).
                    var childCheckpoints = checkpoint.Dependencies ?? Enumerable.Empty<Common.Models.Inspections.IInspectionCheckpoint>();

                    // Children carry no DependencyResponse, unlike their parent, and a null
                    // Dependencies collection adds no rows. The loop reads no further level of
                    // dependents below these children.
                    foreach (var childCheckpoint in childCheckpoints)
                    {
                        var completedChildCheckpointRecord = new CompletedCheckpoint()
                        {
                            Id = 0,
                            CompletedComponentId = completedComponentRecord.Id,
                            ExternalGuid = childCheckpoint.ExternalGuid,
                            ParentExternalGuid = childCheckpoint.ParentExternalGuid,
                            Prompt = childCheckpoint.Prompt,
                            Value = childCheckpoint.Value,
                            TypeId = childCheckpoint.TypeId,
                            IsFailure = childCheckpoint.IsFailed,
                            SortOrder = childCheckpoint.SortOrder,
                            LocalImageFile = childCheckpoint.LocalImageFile,
                            ServerImageUrl = null,
                            IsImageUploaded = childCheckpoint.IsImageUploaded ? 1 : 0,
                            IsRequired = childCheckpoint.IsRequired ? 1 : 0,
                            FormTemplateComponentCheckpointId = childCheckpoint.FormTemplateComponentCheckpointId,
                            ShouldAlertOnFailure = childCheckpoint.ShouldAlertOnFailure ? 1 : 0,
                            ImageUploadedOn = null,
                            ImageDeletedOn = null,
                            IsCritical = childCheckpoint.IsCritical,
                            DependsOnId = checkpoint.FormTemplateComponentCheckpointId
                        };
                        await dbConnection.InsertAsync(completedChildCheckpointRecord);
                        // Each child's local Id is copied back the same way as the parent's.
                        childCheckpoint.Id = completedChildCheckpointRecord.Id;
                    }
                }
            }
        }
    }
}
