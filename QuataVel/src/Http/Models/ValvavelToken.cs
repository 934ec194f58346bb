using System;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace QuataVel.Http.Models
{
    /// <summary>
    /// An access and refresh token pair; the JSON names match the OAuth token response fields.
    /// </summary>
    public class ValvavelToken
    {
        public ValvavelToken(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Reads the JWT without validating it and throws when the access token is not a JWT.
        /// </summary>
        public DateTime ExpiresIn()
        {
            var expireToken = new JwtSecurityTokenHandler().ReadJwtToken(AccessToken);

            return expireToken.ValidTo;
        }

        // close enough to the expiry time that a request arriving now could come back as a 401
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Usable only while more than two minutes of life remain; a token due at 12:00 stops
        /// counting as usable at 11:58.
        /// </summary>
        public bool IsRelevant()
        {
            if (string.IsNullOrEmpty(AccessToken))
            {
                return false;
            }

            try
            {
                return DateTimeOffset.UtcNow.Add(ExpiryMargin) <= ExpiresIn();
            }
            catch (Exception)
            {
                // a token that cannot be parsed is not usable
                return false;
            }
        }

    }
}
