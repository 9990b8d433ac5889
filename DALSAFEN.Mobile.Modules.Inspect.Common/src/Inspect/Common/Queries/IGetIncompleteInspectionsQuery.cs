using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for recent inspections whose components still have to be downloaded.
    /// </summary>
    public interface IGetIncompleteInspectionsQuery : IQuery
    {
    }
}
