// Stand-in for IdentityModel.OidcClient.LoginResult: the outcome of an interactive sign-in.
using System;

namespace IdentityModel.OidcClient
{
    public class LoginResult
    {
        public bool IsError => !string.IsNullOrEmpty(Error);
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTimeOffset AccessTokenExpiration { get; set; }
    }
}
