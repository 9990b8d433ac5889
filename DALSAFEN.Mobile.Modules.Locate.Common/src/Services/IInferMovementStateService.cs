using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IInferMovementStateService
    {
        /// <summary>
        /// Infers a movement state from the latest location.
        /// </summary>
        MovingState InferMovementState(ILocation mostRecent);
    }
}
