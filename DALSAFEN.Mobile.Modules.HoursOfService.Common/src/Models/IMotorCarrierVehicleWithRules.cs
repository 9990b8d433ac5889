namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Contains rule overrides that are assigned to individual vehicles and are
    /// preferred over the entire motor carrier/rule set
    /// </summary>
    public interface IMotorCarrierVehicleWithRules : IMotorCarrierVehicle
    {
        /// <summary>
        /// Per-vehicle rules that take precedence over the carrier rule set. They are settable so
        /// they can be attached after loading.
        /// </summary>
        IHosRuleSetWithInspectionTemplateIds AssetRules { get; set; }
    }
}
