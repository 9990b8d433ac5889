/*
 * Stores a batch of form templates from a save command in the local SQLite database by flattening
 * each template into FormTemplate, FormComponent and FormCheckpoint rows. When the originating
 * query carries a nonzero asset id, it first deletes the stored rows of affected templates and
 * rewrites that asset's AssetFormTemplate links. It then upserts every template tree inside one
 * transaction. DeleteInChunks and InsertInChunksAsync split id and row lists through the Chunk
 * extension, so no statement carries more than ChunkSize items. Exceptions are logged and not
 * rethrown, so the caller's task completes normally whether or not anything was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveFormTemplateListCommandHandler : ILocalCommandHandler<SaveEntityCommand<IEnumerable<Common.Models.FormTemplates.IFormTemplate>>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        /// <summary>
        /// Upper bound on items per chunk. For deletes it is also the largest number of ?
        /// placeholders in one IN list: 1200 ids become statements with 500, 500 and 200
        /// parameters.
        /// </summary>
        private const int ChunkSize = 500;

        public LocalSaveFormTemplateListCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(SaveEntityCommand<IEnumerable<Common.Models.FormTemplates.IFormTemplate>> command)
        {
            try
            {
                // A null or empty list returns before any connection is opened, so existing rows,
                // including the asset links, stay as they were.
                if (command.Entity == null || !command.Entity.Any())
                    return;

                var inputTemplates = command.Entity.ToList();
                // The asset id comes only from the query that produced the list. Any other query
                // type, or none, gives 0, which skips all asset-specific deletes and links below
                // while the upsert still runs.
                var assetId = (command.OriginalQuery as Common.Queries.IGetFormTemplatesQuery)?.AssetId ?? 0;
                var dbConnection = await _connectionProvider.GetConnectionAsync();

                List<int> templatesToDelete = new List<int>();

                if (assetId != 0)
                {
                    // Reads the template ids currently linked to this asset. The Where runs in
                    // SQL, and the projection to ids runs in memory after ToListAsync.
                    var existingTemplateIds = (await dbConnection.Table<AssetFormTemplate>()
                        .Where(aft => aft.AssetId == assetId)
                        .ToListAsync())
                        .Select(aft => aft.FormTemplateId)
                        .ToList();

                    // Identify templates to delete
                    var incomingTemplateDict = inputTemplates.ToDictionary(t => t.Id);

                    // An existing template is chosen only when the incoming list also holds it
                    // with at least one component, so its old components and checkpoints are
                    // cleared before being written again. For example, stored links 1, 2 and 3
                    // with input {2 with components, 3 with none} select only template 2.
                    // Duplicate incoming ids make ToDictionary throw before any write.
                    templatesToDelete = existingTemplateIds
                        .Where(id =>
                            incomingTemplateDict.TryGetValue(id, out var t) &&
                            t.Components != null &&
                            t.Components.Any())
                        .ToList();

                    // Delete old data in chunks
                    if (templatesToDelete.Any())
                    {
                        // The three deletes share one transaction and run children first.
                        // Checkpoints are found through a subquery on FormComponent, so deleting
                        // components earlier would leave those checkpoints unmatched.
                        await dbConnection.RunInTransactionAsync(conn =>
                        {
                            DeleteInChunks(conn, "DELETE FROM FormCheckpoint WHERE FormComponentId IN (SELECT Id FROM FormComponent WHERE FormTemplateId", templatesToDelete, isSubquery: true);
                            DeleteInChunks(conn, "DELETE FROM FormComponent WHERE FormTemplateId", templatesToDelete);
                            DeleteInChunks(conn, "DELETE FROM FormTemplate WHERE Id", templatesToDelete);
                        });
                    }

                    // Remove stale assetFormTemplate rows
                    await dbConnection.ExecuteAsync("DELETE FROM AssetFormTemplate WHERE AssetId = ?", assetId);

                    // Insert new AssetFormTemplate rows in chunks
                    var newAssetFormTemplates = inputTemplates
                        .Select(t => new AssetFormTemplate { AssetId = assetId, FormTemplateId = t.Id })
                        .ToList();

                    // All links for the asset were removed just before, so these plain inserts
                    // recreate one link per incoming template. They run outside the delete
                    // transaction and are committed before the upsert below.
                    await InsertInChunksAsync(dbConnection, newAssetFormTemplates);
                }

                // Prepare insert data
                var formTemplates = new List<FormTemplate>();
                var formComponents = new List<FormComponent>();
                var formCheckpoints = new List<FormCheckpoint>();

                // Flattens each template tree into three row lists. A null Components, Checkpoints
                // or Dependencies collection counts as empty.
                foreach (var template in inputTemplates)
                {
                    formTemplates.Add(new FormTemplate
                    {
                        Id = template.Id,
                        Name = template.Name,
                        Description = template.Description,
                        ExpectedComponentCount = template.ExpectedComponentCount,
                        IsComplianceTemplate = template.IsComplianceTemplate,
                        ShouldBlockInspectionsForOngoingIssues = template.ShouldBlockInspectionsForOngoingIssues
                    });

                    foreach (var component in template.Components ?? Enumerable.Empty<Common.Models.FormTemplates.IFormTemplateComponent>())
                    {
                        formComponents.Add(new FormComponent
                        {
                            Id = component.Id,
                            FormTemplateId = template.Id,
                            Name = component.Name,
                            IconId = component.IconId,
                            IconUrl = component.IconUrl,
                            SortOrder = component.SortOrder
                        });

                        foreach (var checkpoint in component.Checkpoints ?? Enumerable.Empty<Common.Models.FormTemplates.IFormTemplateCheckpointWithDependencies>())
                        {
                            formCheckpoints.Add(new FormCheckpoint
                            {
                                Id = checkpoint.Id,
                                FormComponentId = component.Id,
                                TypeId = checkpoint.TypeId,
                                Prompt = checkpoint.Prompt,
                                SortOrder = checkpoint.SortOrder,
                                IsRequired = checkpoint.IsRequired ? 1 : 0,
                                ShouldAlertOnFailure = checkpoint.ShouldAlertOnFailure ? 1 : 0,
                                IsCritical = checkpoint.IsCritical,
                                DependencyResponse = checkpoint.DependencyResponse
                            });

                            // Dependent checkpoints become ordinary FormCheckpoint rows under the
                            // same component, linked back through DependsOnId set to the parent
                            // checkpoint's Id. Only top-level rows carry DependencyResponse.
                            foreach (var dep in checkpoint.Dependencies ?? Enumerable.Empty<Common.Models.FormTemplates.IFormTemplateCheckpoint>())
                            {
                                formCheckpoints.Add(new FormCheckpoint
                                {
                                    Id = dep.Id,
                                    FormComponentId = component.Id,
                                    TypeId = dep.TypeId,
                                    Prompt = dep.Prompt,
                                    SortOrder = dep.SortOrder,
                                    IsRequired = dep.IsRequired ? 1 : 0,
                                    ShouldAlertOnFailure = dep.ShouldAlertOnFailure ? 1 : 0,
                                    IsCritical = dep.IsCritical,
                                    DependsOnId = checkpoint.Id
                                });
                            }
                        }
                    }
                }

                // Bulk insert in chunks
                try
                {
                    // Every row is written with InsertOrReplace in one transaction, in the order
                    // templates, components, checkpoints. Rows whose keys already exist are
                    // therefore overwritten rather than duplicated. Chunking here only groups the
                    // loop and does not split the transaction.
                    await dbConnection.RunInTransactionAsync(conn =>
                    {
                        foreach (var chunk in formTemplates.Chunk(ChunkSize))
                            foreach (var item in chunk)
                                conn.InsertOrReplace(item);

                        foreach (var chunk in formComponents.Chunk(ChunkSize))
                            foreach (var item in chunk)
                                conn.InsertOrReplace(item);

                        foreach (var chunk in formCheckpoints.Chunk(ChunkSize))
                            foreach (var item in chunk)
                                conn.InsertOrReplace(item);
                    });
                }
                catch (Exception exSqlite)
                {
                    // A failed transaction is logged and swallowed. The AssetFormTemplate rows
                    // inserted earlier are outside this transaction and are not undone by it.
                    Log.Error(exSqlite, "LocalSaveFormTemplateListCommandHandler SQLite RunInTransactionAsync failed Exception");
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the reads, deletes and link inserts, including a
                // duplicate-id error from ToDictionary. All of them are logged, and HandleAsync
                // still completes normally.
                Log.Error(ex, "LocalSaveFormTemplateListCommandHandler Exception");
            }
        }

        /// <summary>
        /// Runs baseSql once per chunk of ids, appending an IN list with one placeholder per id and
        /// binding the ids as parameters. When isSubquery is true, baseSql has opened a parenthesis
        /// for a SELECT, so an extra ')' closes it: three ids give "... WHERE FormTemplateId IN
        /// (?,?,?))". It executes synchronously on the connection handed in by the transaction
        /// callback.
        /// </summary>
        private void DeleteInChunks<T>(SQLite.SQLiteConnection dbConnection, string baseSql, IEnumerable<T> ids, bool isSubquery = false)
        {
            foreach (var chunk in ids.Chunk(ChunkSize))
            {
                if (chunk.Any())
                {
                    var placeholders = string.Join(",", chunk.Select(_ => "?"));
                    var sql = isSubquery ? $"{baseSql} IN ({placeholders}))" : $"{baseSql} IN ({placeholders})";
                    dbConnection.Execute(sql, chunk.Cast<object>().ToArray());
                }
            }
        }

        /// <summary>
        /// Inserts rows through InsertAllAsync one chunk at a time. Each call is a separate write,
        /// so rows from an earlier chunk stay if a later chunk fails.
        /// </summary>
        private async Task InsertInChunksAsync<T>(SQLite.SQLiteAsyncConnection dbConnection, IEnumerable<T> items)
        {
            foreach (var chunk in items.Chunk(ChunkSize))
            {
                if (chunk.Any())
                {
                    await dbConnection.InsertAllAsync(chunk);
                }
            }
        }
    }

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Splits a sequence into consecutive lists of up to size items, keeping order: 1200 items
        /// with size 500 yield 500, 500 and 200, and an empty source yields nothing. A fresh list
        /// is started after each yield, so lists already handed out are never changed. The sequence
        /// is lazy, so the source is read only as chunks are requested.
        /// </summary>
        public static IEnumerable<List<T>> Chunk<T>(this IEnumerable<T> source, int size)
        {
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    chunk = new List<T>(size);
                }
            }

            if (chunk.Count > 0)
                yield return chunk;
        }
    }
}
