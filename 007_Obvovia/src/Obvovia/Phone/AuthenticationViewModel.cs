/*
 * Holds shared state for a browser sign-in flow: one lazily created instance carries the start
 * URL, callback URL, script settings and allowed notify URIs, turns the start host into a short
 * redirect message, and parses fragment or query strings into key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone
{
    public class AuthenticationViewModel
    {
        private static AuthenticationViewModel _instance;
        public static AuthenticationViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AuthenticationViewModel();
                return _instance;
            }
        }

        public Uri Url { get; set; }
        public bool IsScriptEnabled { get; set; }
        public Uri CallbackUrl { get; set; }
        public IList<Uri> AllowedScriptNotifyUris { get; set; }

        public string RedirectingMessage
        {
            get
            {
                // Get the top 2 levels - eg, "xyz.com" from "oauth.xyz.com"
                var host = Url.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped);
                // A host with fewer than two labels comes back unchanged.
                host = string.Join(".", host.Split('.').Reverse().Take(2).Reverse());
                return string.Format(ApplicationResources.RedirectMessage, host);
            }
        }

        public static Dictionary<string, string> ProcessFragments(string fragment)
        {
            var result = new Dictionary<string, string>();

            // Strips one leading '#' or '?' so fragments and queries parse alike; an empty string
            // yields an empty dictionary.
            if (fragment.Length > 0 && (fragment[0] == '#' || fragment[0] == '?'))
                fragment = fragment.Substring(1);
            var baseSplit = fragment.Split('&');

            foreach (var str in baseSplit)
            {
                var pair = str.Split('=');
                // Pieces without exactly one '=', such as "flag" or "a=b=c", are dropped; only
                // values are decoded, and a repeated key makes Add throw.
                if (pair.Length == 2)
                    result.Add(pair[0], HttpUtility.UrlDecode(pair[1]));
            }
            return result;
        }
    }
}
