/*
 * Loads the form templates linked to one asset from the local SQLite store and builds a nested
 * domain tree of templates, their components, each component's top-level checkpoints and the
 * checkpoints that depend on them. Templates are found through the AssetFormTemplate link rows,
 * and each level below is read with one query per parent row. Only one level of dependency is
 * attached under each top-level checkpoint.
 */
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetFormTemplatesQueryHandler : ILocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetFormTemplatesQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<IFormTemplate>> HandleAsync(IGetFormTemplatesQuery query)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // Reads the link rows for the asset first; an asset with no links gives an empty ID
            // list below and so an empty result.
            var dbAssetTemplates = await dbConnection.Table<AssetFormTemplate>().Where(aft => aft.AssetId == query.AssetId).ToListAsync();
            var dbAssetTemplateIds = dbAssetTemplates.Select(aft => aft.FormTemplateId).ToList();
            var dbFormTemplates = await dbConnection.Table<FormTemplate>().Where(template => dbAssetTemplateIds.Contains(template.Id)).ToListAsync();

            var domainFormTemplates = dbFormTemplates.Select(template => new DomainFormTemplate(template)).ToList();
            foreach (var template in domainFormTemplates)
            {
                // One query per template, and one more per component below, so round-trips grow
                // with the number of templates and components.
                var dbFormComponents = await dbConnection.Table<FormComponent>().Where(dbComponent => dbComponent.FormTemplateId == template.Id).ToListAsync();
                template.Components = dbFormComponents.Select(component => new DomainFormComponent(component)).ToList();
                // OfType gives back the concrete type so Checkpoints can be set; elements of any
                // other type are skipped.
                foreach (DomainFormComponent component in template.Components.OfType<DomainFormComponent>())
                {
                    var dbFormCheckpoints = await dbConnection.Table<FormCheckpoint>().Where(dbCheckpoint => dbCheckpoint.FormComponentId == component.Id).ToListAsync();
                    // Only checkpoints without a DependsOnId become top-level; dependents are
                    // matched from this same in-memory list, with no further query.
                    component.Checkpoints = dbFormCheckpoints.Where(c => c.DependsOnId == null).Select(checkpoint => new DomainFormCheckpointWithDependencies(checkpoint)).ToList();
                    foreach (var checkpoint in component.Checkpoints)
                    {
                        // For example, with A (DependsOnId null) and B (DependsOnId = A.Id), A
                        // becomes top-level with Dependencies [B]. The Select is deferred, so new
                        // DomainFormCheckpoint objects are built each time Dependencies is
                        // enumerated.
                        var dependentCheckpoints = dbFormCheckpoints.Where(c => c.DependsOnId == ((IFormTemplateCheckpoint)checkpoint).Id);
                        (checkpoint as DomainFormCheckpointWithDependencies).Dependencies = dependentCheckpoints?.Select(cp => new DomainFormCheckpoint(cp));
                    }
                }
            }

            return domainFormTemplates;
        }
    }
}
