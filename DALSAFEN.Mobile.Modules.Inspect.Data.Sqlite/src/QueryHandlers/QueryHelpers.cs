/*
 * Builds full inspection domain objects from the local database. Each completed inspection gets
 * its components, and each component gets its root checkpoints with their dependants. The
 * component and every checkpoint also get any linked issue along with its activity. Every lookup
 * is a separate awaited query, run one after another, so the cost grows with the number of
 * components and checkpoints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using SQLite;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal static class QueryHelpers
    {
        internal static async Task<DomainInspection> PopulateInpection(this CompletedInspection dbInspection, SQLiteAsyncConnection dbConnection, IMapper mapper)
        {
            var inspection = new DomainInspection(dbInspection);

            var components = await dbConnection.Table<CompletedComponent>().Where(dbComponent => dbComponent.CompletedInspectionId == inspection.Id).ToListAsync();
            inspection.Components = components.Select(component => new DomainComponent(component)).ToList();

            // OfType yields the entries as DomainComponent so that Checkpoints and
            // IssueWithActivity can be set. Every entry was just built that way.
            foreach (var component in inspection.Components.OfType<DomainComponent>())
            {
                var checkpoints = await dbConnection.Table<CompletedCheckpoint>().Where(dbCheckpoint => dbCheckpoint.CompletedComponentId == component.Id).ToListAsync();
                // Dependants are built under their parent from the same rows.
                component.Checkpoints = checkpoints.Where(checkpoint => checkpoint.DependsOnId == null).Select(checkpoint => new DomainCheckpoint(checkpoint, checkpoints)).ToList();

                component.IssueWithActivity = await GetIssue(dbConnection, component.ExternalGuid, mapper);

               // The null guard covers a Checkpoints list that is null; dependants get their issues too.
               foreach (var checkPoint in (component.Checkpoints ?? Enumerable.Empty<DomainCheckpoint>())
                    .SelectMany(cp => new[] { (IInspectionCheckpoint)cp }.Concat(cp.Dependencies ?? Enumerable.Empty<IInspectionCheckpoint>())))
                {
                    // Only root checkpoints and their direct Dependencies are visited, so a
                    // dependant nested deeper gets no issue from this loop.
                    checkPoint.IssueWithActivity = await GetIssue(dbConnection, checkPoint.ExternalGuid, mapper);
                }
            }

            return inspection;
        }

        internal static async Task<IEnumerable<DomainInspection>> PopulateInpections(this IEnumerable<CompletedInspection> dbInspections, SQLiteAsyncConnection dbConnection, IMapper mapper)
        {
            var inspections = new List<DomainInspection>();
            // Inspections are populated one at a time and added in input order, so the result
            // keeps the caller's ordering, such as newest first.
            foreach (var dbInspection in dbInspections)
            {
                inspections.Add(await dbInspection.PopulateInpection(dbConnection, mapper));
            }

            return inspections;
        }

        private static async Task<DomainIssueWithActivity> GetIssue(SQLiteAsyncConnection dbConnection, System.Guid? parentId, IMapper mapper)
        {
            // The issue is matched by ParentGuid against the component or checkpoint ExternalGuid.
            // FindAsync returns the first match or null, so at most one issue is attached per
            // parent.
            var dbIssue = await dbConnection.FindAsync<CompletedInspectionIssue>(x => x.ParentGuid == parentId);
            if (dbIssue != null)
            {
                var dbIssueActivity = await dbConnection.Table<IssueActivity>().Where(x => x.IssueId == dbIssue.Id).ToListAsync();

                var issue = mapper.Map<DomainIssueWithActivity>(dbIssue);
                // The activity rows for that issue are mapped as a whole collection, and no rows
                // give an empty sequence.
                issue.Activity = mapper.Map<IEnumerable<DomainIssueActivity>>(dbIssueActivity);
                return issue;
            }
            return null;
        }
    }
}
