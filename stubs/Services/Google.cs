// Stand-in for Google's sign-in (accounts.google.com, OAuth 2 authorization code flow): the
// authorize page signs the one local account in at once and redirects to the callback with a
// code; the token endpoint exchanges a code (authorization_code grant) or a refresh token
// (refresh_token grant) for an access token. The tokens it issues are kept in the token store
// (kinds google.code, google.refresh, google.access), where the YouTube, Picasa and Drive parts
// check them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Obvovia.Services
{
    // The YouTube, Picasa and Drive parts accept a bearer token when new GoogleTokens(tokens).IsAccessToken(token), else answer 401.
    /// <summary>
    /// The tokens of the Google sign-in, kept in the token store.
    /// </summary>
    public sealed class GoogleTokens
    {
        private readonly TokenStore _tokens;

        public GoogleTokens(TokenStore tokens)
        {
            _tokens = tokens;
        }

        public bool IsAccessToken(string token)
        {
            return _tokens.Get("google.access", token) != null;
        }
    }

    public sealed class Google : IService
    {
        private readonly TokenStore _tokens;

        public Google(string folder, TokenStore tokens)
        {
            _tokens = tokens;
        }

        public async Task HandleAsync(HttpContext context, Uri url)
        {
            if (url.AbsolutePath == "/o/oauth2/auth" && context.Request.Method == "GET")
            {
                Authorize(context, QueryHelpers.ParseQuery(url.Query));
            }
            else if (url.AbsolutePath == "/o/oauth2/token" && context.Request.Method == "POST")
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                await Token(context, QueryHelpers.ParseQuery(body));
            }
            else
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
            }
        }

        /// <summary>
        /// The sign-in page: with response_type=code it redirects to redirect_uri with a new code
        /// (bound to the client and the redirect); otherwise back with error=unsupported_response_type.
        /// </summary>
        private void Authorize(HttpContext context, Dictionary<string, StringValues> query)
        {
            string redirect = query.GetValueOrDefault("redirect_uri");
            string clientId = query.GetValueOrDefault("client_id");
            if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(clientId))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            string answer;
            if (query.GetValueOrDefault("response_type") == "code")
            {
                string code = TokenStore.NewToken();
                _tokens.Set("google.code", code, clientId + "\t" + redirect);
                answer = "code=" + code;
            }
            else
            {
                answer = "error=unsupported_response_type";
            }
            context.Response.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + answer);
        }

        /// <summary>
        /// The token endpoint. A code is good once, for its client and redirect; a refresh token
        /// until the data folder forgets it. Anything else is 400 {"error":"invalid_grant"}.
        /// </summary>
        private Task Token(HttpContext context, Dictionary<string, StringValues> form)
        {
            string clientId = form.GetValueOrDefault("client_id");
            string grant = form.GetValueOrDefault("grant_type");
            string refresh = null;
            if (grant == "authorization_code")
            {
                string code = form.GetValueOrDefault("code");
                string issued = _tokens.Get("google.code", code);
                if (issued != null)
                {
                    _tokens.Set("google.code", code, null);
                }
                if (issued == null || issued != clientId + "\t" + form.GetValueOrDefault("redirect_uri"))
                {
                    return Error(context, "invalid_grant");
                }
                refresh = TokenStore.NewToken();
                _tokens.Set("google.refresh", refresh, clientId);
            }
            else if (grant == "refresh_token")
            {
                string issued = _tokens.Get("google.refresh", form.GetValueOrDefault("refresh_token"));
                if (issued == null || issued != clientId)
                {
                    return Error(context, "invalid_grant");
                }
            }
            else
            {
                return Error(context, "unsupported_grant_type");
            }

            string access = TokenStore.NewToken();
            _tokens.Set("google.access", access, clientId);
            var answer = new Dictionary<string, object>
            {
                { "access_token", access },
                { "token_type", "Bearer" },
                { "expires_in", 3600 }
            };
            if (refresh != null)
            {
                answer["refresh_token"] = refresh;
            }
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(answer));
        }

        private static Task Error(HttpContext context, string code)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(new Dictionary<string, string> { { "error", code } }));
        }
    }
}
