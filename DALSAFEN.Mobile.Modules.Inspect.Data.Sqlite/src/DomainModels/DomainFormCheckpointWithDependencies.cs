/*
 * Adds a dependency response and a settable list of dependent checkpoints to the form checkpoint;
 * the constructor fills only DependencyResponse, and Dependencies stays null until a caller
 * assigns it.
 */
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainFormCheckpointWithDependencies : DomainFormCheckpoint, IFormTemplateCheckpointWithDependencies
    {
        public string DependencyResponse { get; set; }

        public IEnumerable<IFormTemplateCheckpoint> Dependencies { get; set; }

        public DomainFormCheckpointWithDependencies(FormCheckpoint dbFormCheckpoint)
            : base(dbFormCheckpoint)
        {
            // Whichever branch runs, the value comes from the same row passed in.
            if (dbFormCheckpoint is IFormTemplateCheckpointWithDependencies dep)
            {
                DependencyResponse = dep.DependencyResponse;
            }
            else
            {
                DependencyResponse = dbFormCheckpoint.DependencyResponse;
            }
        }
    }
}
