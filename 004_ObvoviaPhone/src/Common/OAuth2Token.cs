using System.Runtime.Serialization;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// The token endpoint's answer: the access token, its lifetime in seconds and, for a code
    /// exchange, the refresh token to keep.
    /// </summary>
    [DataContract]
    public class OAuth2Token
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
