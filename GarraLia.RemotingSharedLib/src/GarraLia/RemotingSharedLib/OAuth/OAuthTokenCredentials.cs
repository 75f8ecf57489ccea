/*
 * Token data read from an OAuth token response under its standard JSON field names, plus an expiry
 * time in UTC.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.OAuth
{
    [Serializable]
    public class OAuthTokenCredentials
    {
        public OAuthTokenCredentials()
        {
        }

        public OAuthTokenCredentials(string accessToken, string refreshToken, DateTime tokenExpirationDateUtc, string displayName)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            TokenExpirationDateUtc = tokenExpirationDateUtc;
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        public int _expiresIn;
        [JsonProperty("expires_in")]
        public int ExpiresIn
        {
            get { return _expiresIn; }
            set
            {
                _expiresIn = value;
                // Expiry is counted from when the setter runs, e.g. during deserialization:
                // expires_in 3600 read at 10:00 UTC gives 11:00 UTC. Whichever of this and
                // TokenExpirationDateUtc is set last decides.
                TokenExpirationDateUtc = DateTime.UtcNow.AddSeconds(_expiresIn);
            }
        }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        public DateTime TokenExpirationDateUtc { get; set; }
    }
}
