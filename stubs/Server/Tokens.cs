// Stand-in for the backend's token service: signs the JWTs the app reads (claims under the app's claim prefix:
// opid/ouid operator id, dspnm name, diurl image path, mgscopes module scopes, mgid mobile group, ouscopes; plus
// "scope"), and reads the operator of a request from its bearer token (signature and expiry checked).
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static class Tokens
    {
        public const string ClaimPrefix = "https://is.melnotor.com/";
        public static readonly TimeSpan Lifetime = TimeSpan.FromHours(12);

        private static readonly SymmetricSecurityKey Key = new SymmetricSecurityKey(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());

        /// <summary>A token for an operator (a document of the "operators" collection) of a mobile group.</summary>
        public static string Issue(JObject op, string scope = "login:driver", TimeSpan? lifetime = null)
        {
            var scopes = string.Join(" ", op["Scopes"]?.Values<string>() ?? Enumerable.Empty<string>());
            var claims = new List<Claim>
            {
                new Claim(ClaimPrefix + "opid", (string)op["Id"]),
                new Claim(ClaimPrefix + "ouid", (string)op["Id"]),
                new Claim(ClaimPrefix + "dspnm", (string)op["Name"] ?? ""),
                new Claim(ClaimPrefix + "mgid", (string)op["MobileGroupId"]),
                new Claim(ClaimPrefix + "mgscopes", scopes),
                new Claim(ClaimPrefix + "ouscopes", scopes),
                new Claim("scope", scope),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N"))
            };
            if (!string.IsNullOrEmpty((string)op["ImageUrl"]))
                claims.Add(new Claim(ClaimPrefix + "diurl", (string)op["ImageUrl"]));
            var token = new JwtSecurityToken("dalsafen-stub", "dalsafen-app", claims, DateTime.UtcNow.AddMinutes(-1),
                DateTime.UtcNow.Add(lifetime ?? Lifetime), new SigningCredentials(Key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>The valid bearer token of the request, or null.</summary>
        public static JwtSecurityToken Read(HttpRequest request)
        {
            var header = (string)request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(header.Substring(7).Trim(), new TokenValidationParameters
                {
                    ValidIssuer = "dalsafen-stub",
                    ValidAudience = "dalsafen-app",
                    IssuerSigningKey = Key,
                    ClockSkew = TimeSpan.Zero
                }, out var token);
                return token as JwtSecurityToken;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A claim of the request's valid bearer token ("opid", "mgid", ... under the prefix, or "scope"), or null.</summary>
        public static string Claim(HttpRequest request, string name)
            => Read(request)?.Claims.FirstOrDefault(c => c.Type == name || c.Type == ClaimPrefix + name)?.Value;

        /// <summary>The operator id of the request's valid bearer token, or null (then answer 401).</summary>
        public static int? OperatorId(HttpRequest request)
            => int.TryParse(Claim(request, "opid"), out var id) ? id : (int?)null;

        public static int? MobileGroupId(HttpRequest request)
            => int.TryParse(Claim(request, "mgid"), out var id) ? id : (int?)null;
    }
}
