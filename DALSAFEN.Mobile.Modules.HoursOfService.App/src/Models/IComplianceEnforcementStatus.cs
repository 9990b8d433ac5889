namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Models
{
    /// <summary>
    /// Tells whether edits of the log must keep to the compliance rules; a user with the
    /// bypass scope may edit more entries.
    /// </summary>
    public interface IComplianceEnforcementStatus
    {
        bool IsComplianceEnforced { get; }
    }
}
