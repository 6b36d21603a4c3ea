using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// Base of the OAuth 2 clients: builds the address of the service's sign-in page and trades an
    /// authorization code or a refresh token for an access token at its token endpoint.
    /// </summary>
    public class OAuth2Client
    {
        /// <summary>
        /// Gives authorizeUrl?client_id=..&amp;redirect_uri=..&amp;response_type=..&amp;scope=..,
        /// each value escaped; state, access_type and display are added only when given.
        /// </summary>
        public static string GetRequestUrl(string authorizeUrl, string clientId, string scope, string callbackUrl, string responseType, string state, string accessType, string display)
        {
            var parameters = new Dictionary<string, string>
            {
                { "client_id", clientId },
                { "redirect_uri", callbackUrl },
                { "response_type", responseType },
                { "scope", scope },
                { "state", state },
                { "access_type", accessType },
                { "display", display }
            };
            return authorizeUrl + "?" + BuildQuery(parameters);
        }

        /// <summary>
        /// POSTs the code with grant_type=authorization_code to the token endpoint.
        /// </summary>
        public static void ExchangeCodeForAccessTokenAsync(string tokenUrl, string code, string clientId, string clientSecret, string callbackUrl, Action<AsyncResult<OAuth2Token>> completed)
        {
            var parameters = new Dictionary<string, string>
            {
                { "code", code },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "redirect_uri", callbackUrl },
                { "grant_type", "authorization_code" }
            };
            RequestTokenAsync(tokenUrl, parameters, completed);
        }

        /// <summary>
        /// POSTs the refresh token with grant_type=refresh_token; no redirect_uri is sent.
        /// </summary>
        public static void RefreshAccessTokenAsync(string tokenUrl, string refreshToken, string clientId, string clientSecret, Action<AsyncResult<OAuth2Token>> completed)
        {
            var parameters = new Dictionary<string, string>
            {
                { "refresh_token", refreshToken },
                { "client_id", clientId },
                { "client_secret", clientSecret },
                { "grant_type", "refresh_token" }
            };
            RequestTokenAsync(tokenUrl, parameters, completed);
        }

        #region Internal methods

        private static string BuildQuery(IDictionary<string, string> parameters)
        {
            return string.Join("&", parameters.Where(pair => pair.Value != null)
                .Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)).ToArray());
        }

        /// <summary>
        /// The callback runs on a background thread. A rejected request whose body is an OAuth
        /// error ({"error":"invalid_grant"}) fails with an exception whose Message is that code;
        /// any other failure is passed on as it is.
        /// </summary>
        private static void RequestTokenAsync(string tokenUrl, IDictionary<string, string> parameters, Action<AsyncResult<OAuth2Token>> completed)
        {
            var request = System.Net.Browser.WebRequestCreator.ClientHttp.Create(new Uri(tokenUrl)) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(r =>
            {
                try
                {
                    var body = Encoding.UTF8.GetBytes(BuildQuery(parameters));
                    using (var stream = request.EndGetRequestStream(r))
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception e)
                {
                    completed(new AsyncResult<OAuth2Token>(ProcessException(e)));
                    return;
                }

                request.BeginGetResponse(r2 =>
                {
                    AsyncResult<OAuth2Token> result;
                    try
                    {
                        var response = request.EndGetResponse(r2);
                        var ser = new DataContractJsonSerializer(typeof(OAuth2Token));
                        result = new AsyncResult<OAuth2Token>((OAuth2Token)ser.ReadObject(response.GetResponseStream()));
                    }
                    catch (Exception e)
                    {
                        result = new AsyncResult<OAuth2Token>(ProcessException(e));
                    }
                    completed(result);
                }, null);
            }, null);
        }

        private static Exception ProcessException(Exception exc)
        {
            var webException = exc as WebException;
            if (webException != null && webException.Response != null)
            {
                try
                {
                    var ser = new DataContractJsonSerializer(typeof(OAuth2Error));
                    var error = ser.ReadObject(webException.Response.GetResponseStream()) as OAuth2Error;
                    if (!string.IsNullOrEmpty(error.Error))
                    {
                        return new Exception(error.Error);
                    }
                }
                catch { }
            }
            return exc;
        }

        #endregion
    }
}
