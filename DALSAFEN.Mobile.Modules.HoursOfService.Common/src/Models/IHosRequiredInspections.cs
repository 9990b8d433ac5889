namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Applicable to IHosCompliantMotorCarrier objects to contain what should be the applicable
    /// as required by rule IDs from the DALSAFEN Inspection module
    /// </summary>
    public interface IHosRequiredInspections
    {
        /// <summary>
        /// The rule set wide default.
        /// Usually null unless a special rule set which enforces asset level requirements
        /// but no trailer level
        /// </summary>
        int? PreTripAssetFormTemplateId { get; }
        /// <summary>
        /// Each template id is nullable. Null means no form template is set for that trip phase and
        /// asset kind.
        /// </summary>
        int? PostTripAssetFormTemplateId { get; }
        int? PreTripTrailerFormTemplateId { get; }
        int? PostTripTrailerFormTemplateId { get; }
    }
}
