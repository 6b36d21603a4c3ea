using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Google
{
    /// <summary>
    /// Google's OAuth 2 sign-in (authorization code flow) and the GData query string shared by the
    /// Google clients. A token endpoint error reaches the callback as an exception whose Message is
    /// the OAuth error code, e.g. "invalid_grant".
    /// </summary>
    public class GoogleClient : OAuth2Client
    {
        private static readonly string AuthorizeUri = "https://accounts.google.com/o/oauth2/auth";

        private static readonly string TokenUri = "https://accounts.google.com/o/oauth2/token";

        /// <summary>
        /// The sign-in page's URL, asking for an authorization code and, for offline use, a refresh
        /// token for the space-separated scopes.
        /// </summary>
        public static string GetRequestUrl(string clientId, string scope, string callbackUrl)
        {
            return GetRequestUrl(AuthorizeUri, clientId, scope, callbackUrl, "code", null, "offline", null);
        }

        /// <summary>
        /// Exchanges the code from the sign-in page for an access token and a refresh token. The
        /// callback URL must be the one the code was asked with.
        /// </summary>
        public static void ExchangeCodeForAccessTokenAsync(string code, string clientId, string clientSecret, string callbackUrl, Action<AsyncResult<OAuth2Token>> completed)
        {
            ExchangeCodeForAccessTokenAsync(TokenUri, code, clientId, clientSecret, callbackUrl, completed);
        }

        /// <summary>
        /// Gets a new access token for the refresh token. A revoked or unknown refresh token fails
        /// with Message "invalid_grant".
        /// </summary>
        public static void RefreshAccessTokenAsync(string refreshToken, string clientId, string clientSecret, Action<AsyncResult<OAuth2Token>> completed)
        {
            RefreshAccessTokenAsync(TokenUri, refreshToken, clientId, clientSecret, completed);
        }

        /// <summary>
        /// The feed URL with the GData query parameters that are not null, each escaped: q (full
        /// text search), kind, fields (partial response), start-index (1-based), max-results and
        /// orderby.
        /// </summary>
        public static Uri BuildUri(string baseUrl, string q, string kind, string fields, int? startIndex, int? maxResults, string orderby)
        {
            var parameters = new List<string>();
            if (q != null) parameters.Add("q=" + Uri.EscapeDataString(q));
            if (kind != null) parameters.Add("kind=" + Uri.EscapeDataString(kind));
            if (fields != null) parameters.Add("fields=" + Uri.EscapeDataString(fields));
            if (startIndex.HasValue) parameters.Add("start-index=" + startIndex.Value);
            if (maxResults.HasValue) parameters.Add("max-results=" + maxResults.Value);
            if (orderby != null) parameters.Add("orderby=" + Uri.EscapeDataString(orderby));

            return new Uri(parameters.Count == 0 ? baseUrl : baseUrl + "?" + string.Join("&", parameters), UriKind.Absolute);
        }

        /// <summary>
        /// Writes the media part of a multipart/related upload, whose headers the caller wrote:
        /// the content, reporting the percentage sent, then the closing boundary.
        /// </summary>
        internal static void WriteMediaPart(Stream requestStream, Stream content, string boundary, Action<double> progressChanged)
        {
            long total = content.CanSeek ? content.Length - content.Position : 0;
            long sent = 0;
            var buffer = new byte[16384];
            int read;
            while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
            {
                requestStream.Write(buffer, 0, read);
                sent += read;
                if (progressChanged != null && total > 0)
                {
                    progressChanged(100.0 * sent / total);
                }
            }

            var tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            requestStream.Write(tail, 0, tail.Length);
        }
    }
}
