/*
 * Extends IViewModel with a task that completes with a result of type R.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public interface IViewModelWithResult<R> : IViewModel
    {
        /// <summary>
        /// GetResult is a property despite its verb-like name, and it yields a Task&lt;R&gt; to
        /// await.
        /// </summary>
        Task<R> GetResult { get; }
    }
}
