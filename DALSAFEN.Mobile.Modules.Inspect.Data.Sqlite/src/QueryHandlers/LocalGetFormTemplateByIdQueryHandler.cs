/*
 * Rebuilds a form template and its nested structure from the SQLite tables for a given
 * FormTemplateId. HandleAsync loads the template row, then its components, then each component's
 * checkpoints. The checkpoints are split into top-level entries and the checkpoints that depend on
 * them. One checkpoint query is issued per component. A null query, a missing template or any
 * exception all produce null, and the last two are logged.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetFormTemplateByIdQueryHandler : ILocalQueryHandler<GetFormTemplateByIdQuery, IFormTemplate>
    {
        readonly IDbConnectionProvider _connectionProvider;

        public LocalGetFormTemplateByIdQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IFormTemplate> HandleAsync(GetFormTemplateByIdQuery query)
        {
            try
            {
                if(query == null)
                    return null;

                var connection = await _connectionProvider.GetConnectionAsync();
                var dbTemplate = await connection.Table<TableModels.FormTemplate>().Where(template => template.Id == query.FormTemplateId).FirstOrDefaultAsync();

                if (dbTemplate != null)
                {
                    DomainFormTemplate template = new DomainFormTemplate(dbTemplate);

                    var dbComponents = await connection.Table<TableModels.FormComponent>().Where(dbComponent => dbComponent.FormTemplateId == template.Id).ToListAsync();
                    template.Components = dbComponents.Select(component => new DomainFormComponent(component)).ToList();
                    // OfType gives the loop the concrete DomainFormComponent, whose Checkpoints
                    // can be assigned. Every item in the list was built as one.
                    foreach (DomainFormComponent component in template.Components.OfType<DomainFormComponent>())
                    {
                        var dbCheckpoints = await connection.Table<TableModels.FormCheckpoint>().Where(dbCheckpoint => dbCheckpoint.FormComponentId == component.Id).ToListAsync();
                        // Only checkpoints without a DependsOnId become top-level entries; the
                        // rest are attached below to the checkpoint they name.
                        component.Checkpoints = dbCheckpoints.Where(c => !c.DependsOnId.HasValue).Select(checkpoint => new DomainFormCheckpointWithDependencies(checkpoint)).ToList();
                        foreach (IFormTemplateCheckpointWithDependencies checkpoint in component.Checkpoints)
                        {
                            // Only direct dependants of a top-level checkpoint are attached. With
                            // A (Id 1), B depending on 1 and C depending on B's Id 2, A gets B,
                            // while C sits under no top-level entry. The Select is deferred, so
                            // Dependencies builds new objects on each enumeration.
                            var dependencies = dbCheckpoints.Where(c => c.DependsOnId == checkpoint.Id);
                            (checkpoint as DomainFormCheckpointWithDependencies).Dependencies = dependencies?.Select(cp => new DomainFormCheckpoint(cp));
                        }
                    }

                    return template;
                }

                Log.Error($"LocalGetFormTemplateByIdQueryHandler - Failed to find inspection template {query.FormTemplateId}");
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
            return null;
        }
    }
}
