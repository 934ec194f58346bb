// Part of the publisher stand-in: the sign-in service's tokens. Access tokens are HS256 JWTs with
// exp and email; refresh tokens rotate on every use.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PublisherStandIn
{
    public class TokenService
    {
        private readonly byte[] _key = Guid.NewGuid().ToByteArray();
        private readonly Dictionary<string, string> _refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();

        /// <summary>Lifetime of the access tokens it issues.</summary>
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        public int RefreshCount { get; private set; }

        /// <summary>
        /// Answers a connect/token form: the password grant signs a user in, the refresh_token grant
        /// trades a known refresh token for new tokens. Null when the grant is refused.
        /// </summary>
        public JObject Grant(IDictionary<string, string> form)
        {
            lock (_refreshTokens)
            {
                form.TryGetValue("grant_type", out var grant);
                string email = null;
                if (grant == "password")
                {
                    form.TryGetValue("username", out email);
                }
                else if (grant == "refresh_token" && form.TryGetValue("refresh_token", out var refresh) && refresh != null
                         && _refreshTokens.TryGetValue(refresh, out email))
                {
                    _refreshTokens.Remove(refresh);
                    RefreshCount++;
                }
                if (String.IsNullOrEmpty(email))
                {
                    return null;
                }
                var newRefresh = Guid.NewGuid().ToString("N");
                _refreshTokens[newRefresh] = email;
                return new JObject { ["access_token"] = Issue(email), ["refresh_token"] = newRefresh, ["token_type"] = "Bearer" };
            }
        }

        private string Issue(string email)
        {
            var expires = DateTime.UtcNow.Add(AccessTokenLifetime);
            var header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = Base64Url(Encoding.UTF8.GetBytes(new JObject
            {
                ["email"] = email,
                ["jti"] = Guid.NewGuid().ToString("N"),
                ["exp"] = (long)(expires - new DateTime(1970, 1, 1)).TotalSeconds
            }.ToString(Newtonsoft.Json.Formatting.None)));
            using (var hmac = new HMACSHA256(_key))
            {
                var token = header + "." + payload + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(header + "." + payload)));
                _accessTokens[token] = expires;
                return token;
            }
        }

        /// <summary>True for an "Authorization: Bearer" header that carries a live access token.</summary>
        public bool IsAuthorized(string authorizationHeader)
        {
            const string bearer = "Bearer ";
            if (authorizationHeader == null || !authorizationHeader.StartsWith(bearer))
            {
                return false;
            }
            lock (_refreshTokens)
            {
                return _accessTokens.TryGetValue(authorizationHeader.Substring(bearer.Length), out var expires) && expires > DateTime.UtcNow;
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
