// Stand-in for the services' token databases: the tokens they issued, kept in DIR/tokens so that
// a linked account stays linked when the program is started again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Obvovia.Services
{
    /// <summary>
    /// Tokens by kind (e.g. "dropbox.access"), each with a value (its secret, owner, ...).
    /// </summary>
    public sealed class TokenStore
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public TokenStore(string file)
        {
            _file = file;
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split('\t');
                    _tokens[fields[0] + "\t" + fields[1]] = fields[2];
                }
            }
        }

        /// <summary>
        /// A new random token (32 hex digits), not yet stored.
        /// </summary>
        public static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        /// <summary>
        /// The value stored for the token, or null for an unknown token.
        /// </summary>
        public string Get(string kind, string token)
        {
            lock (_tokens)
            {
                string value;
                return token != null && _tokens.TryGetValue(kind + "\t" + token, out value) ? value : null;
            }
        }

        /// <summary>
        /// Stores the token's value (null removes it).
        /// </summary>
        public void Set(string kind, string token, string value)
        {
            lock (_tokens)
            {
                if (value == null)
                {
                    _tokens.Remove(kind + "\t" + token);
                }
                else
                {
                    _tokens[kind + "\t" + token] = value;
                }
                File.WriteAllLines(_file, _tokens.Select(t => t.Key + "\t" + t.Value));
            }
        }
    }
}
