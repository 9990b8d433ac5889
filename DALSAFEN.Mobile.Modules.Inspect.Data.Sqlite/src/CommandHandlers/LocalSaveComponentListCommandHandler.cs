/*
 * Copies the components, checkpoints and issues of a downloaded inspection into the local SQLite
 * store, and does so only while the stored inspection record is flagged as needing its component
 * download. HandleAsync loads that record and matches each incoming component to a local row, by
 * ExternalGuid when one is present and otherwise by ServerComponentId. Unmatched components are
 * inserted together with their checkpoints. For matched components, only missing local image paths
 * are filled in. SaveIssue then upserts the issue attached to each component and checkpoint, and
 * the flag is cleared so the download runs once per inspection.
 */
using AutoMapper;
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;
using CompletedComponent = DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels.CompletedComponent;
using CompletedCheckpoint = DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels.CompletedCheckpoint;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// Handles SaveEntityCommand for an IInspection on the local side, writing through one shared
    /// async SQLite connection.
    /// </summary>
    internal class LocalSaveComponentListCommandHandler : ILocalCommandHandler<SaveEntityCommand<IInspection>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        /// <summary>
        /// Used only by SaveIssue, to turn issue and activity models into table records.
        /// </summary>
        private readonly IMapper _mapper;

        public LocalSaveComponentListCommandHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        /// <summary>
        /// Does nothing unless the stored inspection's NeedsComponentDownload is true. The entity's
        /// Id must refer to an existing CompletedInspection row.
        /// </summary>
        public async Task HandleAsync(SaveEntityCommand<IInspection> command)
        {
            SQLiteAsyncConnection dbConnection = await _connectionProvider.GetConnectionAsync();
            CompletedInspection inspectionRecord = await dbConnection.Table<CompletedInspection>()
                .FirstOrDefaultAsync(x => x.Id == command.Entity.Id);

            // Every write inside this block runs without a transaction. If an exception escapes
            // partway through, the flag below stays set, and the next call processes all
            // components again.
            if (inspectionRecord.NeedsComponentDownload)
            {
                foreach (IInspectionComponent component in command.Entity.Components)
                {
                    Log.Info(
                        $"Sync Component: Insp[{inspectionRecord.ServerInspectionId}] Ext. Comp=[{component.ServerComponentId}] Ext Guid=[{component.ExternalGuid}]");

                    Expression<Func<CompletedComponent, bool>> componentFilter;
                    // A component without an ExternalGuid can only be recognised by its server id.
                    // The lookup is made across the whole component table, not only this
                    // inspection's rows.
                    if (!component.ExternalGuid.HasValue)
                        componentFilter = comp => comp.ServerComponentId == (int?)component.ServerComponentId;
                    else
                        componentFilter = comp => comp.ExternalGuid == component.ExternalGuid;

                    CompletedComponent existingComponentRecord =
                        await dbConnection.Table<CompletedComponent>().FirstOrDefaultAsync(componentFilter);

                    Log.Info(
                        $"Sync Component: Insp[{inspectionRecord.ServerInspectionId}] Lcl. Comp=[{existingComponentRecord?.ServerComponentId}] lcl Guid=[{existingComponentRecord?.ExternalGuid}]");
                    Log.Info($"IS-28640 Updating component ({existingComponentRecord?.ExternalGuid})" +
                             $" for Inspection {command?.Entity?.ServerInspectionId} with ServerComponentId {component?.ServerComponentId}" +
                             $" from {(existingComponentRecord?.ServerComponentId?.ToString() ?? "NULL")}");
                    // With no local row, the component and all its checkpoints are new and are
                    // inserted as given.
                    if (existingComponentRecord == null)
                    {
                        existingComponentRecord = new CompletedComponent
                        {
                            CompletedInspectionId = command.Entity.Id,
                            ServerComponentId = (int?)component.ServerComponentId,
                            ExternalGuid = component.ExternalGuid,
                            Name = component.Name,
                            IconId = component.IconId,
                            IconUrl = component.IconUrl,
                            SortOrder = component.SortOrder,
                            FormTemplateComponentId = component.FormTemplateComponentId
                        };
                        await dbConnection.InsertAsync(existingComponentRecord);
                        // InsertAsync fills in the generated key. Copying it back lets later code,
                        // and the caller's entity, refer to the stored row.
                        component.Id = existingComponentRecord.Id;

                        // save the checkpoints
                        foreach (IInspectionCheckpointWithDependencies checkpoint in component.Checkpoints)
                        {
                            // Id 0 leaves key assignment to the database on insert, and the
                            // generated Id is copied back to the incoming checkpoint below.
                            CompletedCheckpoint completedCheckpoint = new CompletedCheckpoint
                            {
                                Id = 0,
                                CompletedComponentId = existingComponentRecord.Id,
                                ExternalGuid = checkpoint.ExternalGuid,
                                ParentExternalGuid = checkpoint.ParentExternalGuid,
                                Prompt = checkpoint.Prompt,
                                Value = checkpoint.Value,
                                TypeId = checkpoint.TypeId,
                                IsFailure = checkpoint.IsFailed,
                                SortOrder = checkpoint.SortOrder,
                                LocalImageFile = checkpoint.LocalImageFile,
                                ServerImageUrl = checkpoint.ServerImageUrl,
                                IsImageUploaded = 1, // downloaded images do not need to be uploaded
                                IsRequired = checkpoint.IsRequired ? 1 : 0,
                                FormTemplateComponentCheckpointId = checkpoint.FormTemplateComponentCheckpointId,
                                ShouldAlertOnFailure = checkpoint.ShouldAlertOnFailure ? 1 : 0,
                                ImageUploadedOn = DateTimeOffset.Now.UtcDateTime,
                                ImageDeletedOn = null
                            };
                            await dbConnection.InsertAsync(completedCheckpoint);
                            checkpoint.Id = completedCheckpoint.Id;
                        }
                    }
                    else
                    {
                        // An existing component keeps its stored checkpoint values. Only image
                        // paths that are missing are repaired.
                        var checkpoints = await dbConnection.Table<CompletedCheckpoint>()
                            .Where(cp => cp.CompletedComponentId == existingComponentRecord.Id).ToArrayAsync();
                        // Picks out checkpoints that have a server image but no local file. The
                        // incoming checkpoint with the same ExternalGuid supplies the path. If
                        // none matches, the path stays null and is written back unchanged.
                        IEnumerable<CompletedCheckpoint> checkpointsMissingImages = checkpoints?.Where(cp => !string.IsNullOrEmpty(cp.ServerImageUrl) && string.IsNullOrEmpty(cp.LocalImageFile));
                        if (checkpointsMissingImages != null && checkpointsMissingImages.Any())
                        {
                            foreach (CompletedCheckpoint checkpoint in checkpointsMissingImages)
                            {
                                checkpoint.LocalImageFile =
                                    component.Checkpoints?.FirstOrDefault(cp => cp.ExternalGuid == checkpoint.ExternalGuid)?.
                                        LocalImageFile;
                                await dbConnection.UpdateAsync(checkpoint);
                            }   
                        }
                    }

                    // A ServerComponentId of 0 is replaced with the server's id. Any other stored
                    // id, including null, is kept.
                    if (existingComponentRecord.ServerComponentId == 0)
                        existingComponentRecord.ServerComponentId = (int?)component.ServerComponentId;
                    // The signature URL is always taken from the incoming component, even for rows
                    // that were just inserted. That is why the update below also runs after an
                    // insert.
                    existingComponentRecord.MechanicSignatureUrl = component.MechanicSignatureUrl;
                    await dbConnection.UpdateAsync(existingComponentRecord);

                    // Issues are linked by ExternalGuid. A component or checkpoint without one
                    // gets no issue saved.
                    await SaveIssue(dbConnection, component.IssueWithActivity, component.ExternalGuid);

                    foreach (IInspectionCheckpointWithDependencies cp in component.Checkpoints)
                    {
                        await SaveIssue(dbConnection, cp.IssueWithActivity, cp.ExternalGuid);
                    }
                }
                // Cleared only after every component has been handled, so a completed download is
                // not repeated on the next save.
                inspectionRecord.NeedsComponentDownload = false;
                await dbConnection.UpdateAsync(inspectionRecord);
            }
        }

        /// <summary>
        /// Inserts or updates one issue under parentId and replaces its activity rows. Any
        /// exception is logged and swallowed, so one bad issue does not stop the sync. Writes made
        /// before the failure are not rolled back.
        /// </summary>
        private async Task SaveIssue(SQLiteAsyncConnection dbConnection, IIssueWithActivity? issue, Guid? parentId)
        {
            try
            {
                if (issue == null || !parentId.HasValue)
                    return;

                CompletedInspectionIssue issueRecord = _mapper.Map<CompletedInspectionIssue>(issue);
                issueRecord.ParentGuid = parentId.Value;
                // The issue's primary key decides between insert and update, so the same issue
                // arriving again is overwritten instead of duplicated.
                if (await dbConnection.FindAsync<CompletedInspectionIssue>(issueRecord.Id) == null)
                {
                    await dbConnection.InsertAsync(issueRecord);
                }
                else
                {
                    await dbConnection.UpdateAsync(issueRecord);
                    // Old activity rows are deleted before the current list is inserted. Otherwise
                    // repeated downloads would pile up duplicate activities.
                    await dbConnection.Table<IssueActivity>().DeleteAsync(x => x.IssueId == issueRecord.Id);
                }
                // A null activity list is treated as empty, so the issue is saved with no
                // activities.
                foreach (IIssueActivity activity in issue.Activity ?? Enumerable.Empty<IIssueActivity>())
                {
                    IssueActivity activityRecord = _mapper.Map<IssueActivity>(activity);
                    // Each activity is tied to the incoming issue's Id, not read from the mapped
                    // record.
                    activityRecord.IssueId = issue.Id;
                    await dbConnection.InsertAsync(activityRecord);
                }
            }
            catch (Exception e)
            {
                // Only logging happens here. The caller keeps going and still clears the download
                // flag.
                Log.Error(e, "Error saving issues");
            }
        }
    }
}
