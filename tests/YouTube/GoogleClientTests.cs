/*
 * Tests GoogleClient's OAuth 2 sign-in against a local sign-in page and token endpoint, together
 * with its query-string builder. GetCode and SignIn are internal so the YouTube tests can get a
 * code or a whole token the same way: GetCode follows the sign-in redirect to the localhost
 * callback and takes the code from its query, and SignIn exchanges that code, failing the test on
 * any error.
 */
using System;
using System.Net;
using System.Net.Browser;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.YouTube
{
    /// <summary>
    /// Google's sign-in through GoogleClient, against the local sign-in page and token endpoint.
    /// </summary>
    public class GoogleClientTests
    {
        internal const string ClientId = "youtube-tests";

        /// <summary>
        /// Opens the sign-in page of GetRequestUrl as the browser would and returns the code of
        /// the callback address it redirects to.
        /// </summary>
        internal static string GetCode(string scope)
        {
            // Called before the sign-in request, as in UnknownRefreshTokenFailsWithInvalidGrant;
            // its result is not used.
            LocalServices.Folder("google");
            string location = LocalServices.Redirect(GoogleClient.GetRequestUrl(ClientId, scope, "http://localhost"));
            var callback = new Uri(location);
            Assert.Equal("localhost", callback.Host);
            // Query starts with ?; adding 5 skips code= and the rest of the query is taken as the
            // code.
            return callback.Query.Substring(callback.Query.IndexOf("code=") + 5);
        }

        internal static OAuth2Token SignIn(string scope)
        {
            string code = GetCode(scope);
            // The redirect address is the same one given to GetRequestUrl.
            var r = LocalServices.Wait<AsyncResult<OAuth2Token>>(cb => GoogleClient.ExchangeCodeForAccessTokenAsync(code, ClientId, "secret", "http://localhost", cb));
            Assert.Null(r.Error);
            return r.Result;
        }

        [Fact]
        public void CodeIsExchangedOnceAndRefreshTokenGivesNewAccessTokens()
        {
            string code = GetCode("https://gdata.youtube.com");
            var first = LocalServices.Wait<AsyncResult<OAuth2Token>>(cb => GoogleClient.ExchangeCodeForAccessTokenAsync(code, ClientId, "secret", "http://localhost", cb));
            Assert.Null(first.Error);
            Assert.False(string.IsNullOrEmpty(first.Result.AccessToken));
            Assert.False(string.IsNullOrEmpty(first.Result.RefreshToken));
            Assert.True(first.Result.ExpiresIn > 0);

            var again = LocalServices.Wait<AsyncResult<OAuth2Token>>(cb => GoogleClient.ExchangeCodeForAccessTokenAsync(code, ClientId, "secret", "http://localhost", cb));
            // A second exchange of one code fails with invalid_grant.
            Assert.Equal("invalid_grant", again.Error.Message);

            // The refresh token still works after the code is spent, and gives a different access
            // token.
            var refreshed = LocalServices.Wait<AsyncResult<OAuth2Token>>(cb => GoogleClient.RefreshAccessTokenAsync(first.Result.RefreshToken, ClientId, "secret", cb));
            Assert.Null(refreshed.Error);
            Assert.NotEqual(first.Result.AccessToken, refreshed.Result.AccessToken);
        }

        /// <summary>
        /// The app's file systems tell a revoked sign-in by this message.
        /// </summary>
        [Fact]
        public void UnknownRefreshTokenFailsWithInvalidGrant()
        {
            LocalServices.Folder("google");
            var r = LocalServices.Wait<AsyncResult<OAuth2Token>>(cb => GoogleClient.RefreshAccessTokenAsync("no-such-token", ClientId, "secret", cb));
            Assert.Equal("invalid_grant", r.Error.Message);
        }

        [Theory]
        [InlineData(null, null, null, null, "https://gdata.youtube.com/feeds/api/users/default/uploads")]
        [InlineData("a b", "entry(title,link[@rel='alternate'])", 26, 25,
            "https://gdata.youtube.com/feeds/api/users/default/uploads?q=a%20b&fields=entry%28title%2Clink%5B%40rel%3D%27alternate%27%5D%29&start-index=26&max-results=25")]
        public void BuildUriAddsOnlyGivenParametersEscaped(string q, string fields, int? startIndex, int? maxResults, string expected)
        {
            // The expected addresses show that a null option adds nothing and that values are
            // escaped: the space becomes %20, and ( , [ @ = ' ] ) become percent codes;
            // start-index 26 with 25 per page asks for the second page.
            Uri uri = GoogleClient.BuildUri("https://gdata.youtube.com/feeds/api/users/default/uploads", q, null, fields, startIndex, maxResults, null);
            Assert.Equal(expected, uri.AbsoluteUri);
        }
    }
}
