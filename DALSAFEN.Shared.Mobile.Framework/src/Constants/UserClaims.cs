/*
 * Claim type strings for operator id, operator name and the MG and OU scope sets, kept as
 * constants so every lookup shares one spelling.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Constants
{
    public static class UserClaims
    {
        public const string OPERATOR_ID = "https://is.melnotor.com/ouid";
        public const string OPERATOR_NAME = "https://is.melnotor.com/dspnm";
        public const string MG_SCOPES = "https://is.melnotor.com/mgscopes";
        public const string OU_SCOPES = "https://is.melnotor.com/ouscopes";
    }
}
