namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    /// <summary>
    /// Asks the server for the broker credentials of the signed-in user.
    /// </summary>
    public interface IMqttCredentialsQuery : IQuery
    {
    }
}
