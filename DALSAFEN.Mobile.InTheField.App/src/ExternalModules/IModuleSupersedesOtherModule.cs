using DALSAFEN.Shared.Mobile.Framework.Models;

namespace DALSAFEN.Mobile.InTheField.App.ExternalModules
{
    /// <summary>
    /// Some modules supercede other modules such that if both are added only the higher priority one should be used
    /// implementing this interface allows the app modules used to change the lower priority modules navigation.
    /// </summary>
    public interface IModuleSupersedesOtherModule : IModule
    {
        /// <summary>
        /// Scope of the module whose navigation this module takes over when both are present.
        /// </summary>
        string LowerPriorityScope { get; }
    }
}
