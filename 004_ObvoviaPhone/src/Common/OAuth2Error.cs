using System.Runtime.Serialization;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// A service's error body, {"error": "..."}, as DropBox and the OAuth 2.0 token endpoints send it.
    /// </summary>
    [DataContract]
    public class OAuth2Error
    {
        [DataMember(Name = "error")]
        public string Error { get; set; }
    }
}
