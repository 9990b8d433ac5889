/*
 * Read-only authentication settings: domain, client id, scope and audience, each a string.
 */
namespace DALSAFEN.Mobile.InTheField.Common.Config
{
    public interface IAuthConfig
    {
        string Domain { get; }
        string ClientId { get; }
        string Scope { get; }
        string Audience { get; }
    }
}
