namespace DALSAFEN.Shared.XamarinForms.Models
{
    /// <summary>
    /// A notification being shown; Key holds what the caller raised it for.
    /// </summary>
    public interface ILocalNotification
    {
        object Key { get; set; }
    }
}
