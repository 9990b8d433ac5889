/*
 * The two ways a user can log in: by email or by operator PIN.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Services.Login
{
    public enum LoginType
    {
        Email,
        OperatorPin
    }
}
