using System;
using System.Linq;
using System.Text;
using GarraLia.Communication.OAuth;
using GarraLia.RemotingSharedLib.Business.Preferences;
using Unity;
using Xunit;

namespace GarraLia.Communication.Tests
{
    public class OAuthTests
    {
        [Fact]
        public void GetTokenFromCredentials_PostsPasswordGrantAndReadsTokens()
        {
            using (var server = new LocalServer(r => (200,
                "{\"access_token\":\"a-1\",\"refresh_token\":\"r-1\",\"expires_in\":3600,\"token_type\":\"bearer\"}")))
            {
                var oauth = Fake.Container(server.Uri, new LocalApplicationPref { UserWorkspace = "acme" }).Resolve<OAuthServiceProvider>();

                var tokens = oauth.GetTokenFromCredentials("me@acme.test", "p&ss=1");

                var seen = server.Requests.Single();
                Assert.Equal("POST /auth/oauth/token?workspace=acme", seen.Method + " " + seen.Path + seen.Query);
                Assert.StartsWith("application/x-www-form-urlencoded", seen.Headers["Content-Type"]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(":")), seen.Headers["Authorization"]);
                Assert.Equal("grant_type=password&username=me%40acme.test&password=p%26ss%3D1&scope=&client_id=&client_secret=", seen.Text);
                Assert.Equal("a-1", tokens.AccessToken);
                Assert.Equal("r-1", tokens.RefreshToken);
                Assert.True(tokens.TokenExpirationDateUtc > DateTime.UtcNow.AddMinutes(59));
            }
        }

        [Fact]
        public void RefreshToken_ErrorReplyBecomesOAuthException()
        {
            using (var server = new LocalServer(r => (400, "{\"error\":\"invalid_grant\",\"error_description\":\"Invalid refresh token\"}")))
            {
                var oauth = Fake.Container(server.Uri, new LocalApplicationPref()).Resolve<OAuthServiceProvider>();

                var ex = Assert.Throws<OAuthException>(() => oauth.RefreshToken("old"));

                Assert.Equal(OAuthError.InvalidGrant, ex.Error);
                Assert.Equal("Invalid refresh token", ex.Message);
                Assert.Equal("grant_type=refresh_token&refresh_token=old", server.Requests.Single().Text);
            }
        }
    }
}
