/*
 * OAuth client: after SetClientSecret, GetLoginUrl yields a start Uri and a state.
 * GetTokenFromRedirect takes the redirect Uri with that same state, and RefreshToken renews
 * tokens.
 */
using System;

namespace GarraLia.RemotingSharedLib.OAuth
{
    public interface IOAuthProvider
    {
        void SetClientSecret(string clientId, string clientSecret);

        void GetLoginUrl(out Uri startUri, out string state);

        OAuthTokenCredentials GetTokenFromRedirect(Uri redirectUri, string state);

        OAuthTokenCredentials GetTokenFromCredentials(string username, string password);

        OAuthTokenCredentials RefreshToken(string refreshToken);
    }
}
