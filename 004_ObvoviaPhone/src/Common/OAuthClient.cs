using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// OAuth 1.0a signing (HMAC-SHA1). The oauth parameters and the signature go in the query
    /// string, so a signed URL can be handed out as it is.
    /// </summary>
    public class OAuthClient
    {
        /// <summary>
        /// Signs url for httpMethod and returns it with the query string: oauth_consumer_key,
        /// oauth_nonce, oauth_signature_method, oauth_timestamp, oauth_version, oauth_token (when
        /// given), oauth_callback and oauth_verifier (when given), the extra parameters, and
        /// oauth_signature. The key is the consumer secret and the token secret joined with '&amp;'.
        /// url's path must already be escaped.
        /// </summary>
        public static string CreateOAuthUrl(string url, string consumerKey, string consumerSecret,
                                            string token = null, string tokenSecret = null,
                                            string callback = null, string verifier = null,
                                            string httpMethod = "GET",
                                            IDictionary<string, string> extraParameters = null)
        {
            var parameters = new Dictionary<string, string>
            {
                { "oauth_consumer_key", consumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                { "oauth_version", "1.0" }
            };
            if (token != null)
            {
                parameters.Add("oauth_token", token);
            }
            if (callback != null)
            {
                parameters.Add("oauth_callback", callback);
            }
            if (verifier != null)
            {
                parameters.Add("oauth_verifier", verifier);
            }
            if (extraParameters != null)
            {
                foreach (var parameter in extraParameters)
                {
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }

            string query = string.Join("&", parameters
                .Select(p => new { Key = EscapeUriString(p.Key), Value = EscapeUriString(p.Value) })
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string signature = Sign(httpMethod + "&" + EscapeUriString(url) + "&" + EscapeUriString(query),
                                    EscapeUriString(consumerSecret) + "&" + EscapeUriString(tokenSecret ?? ""));
            return url + "?" + query + "&oauth_signature=" + EscapeUriString(signature);
        }

        /// <summary>
        /// The HMAC-SHA1 signature of a base string, in Base64.
        /// </summary>
        private static string Sign(string baseString, string key)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            }
        }

        /// <summary>
        /// Percent-encodes a value as OAuth does (RFC 3986): letters, digits and "-._~" stay,
        /// every other UTF-8 byte becomes %XX. "my pic.jpg" gives "my%20pic.jpg".
        /// </summary>
        public static string EscapeUriString(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
