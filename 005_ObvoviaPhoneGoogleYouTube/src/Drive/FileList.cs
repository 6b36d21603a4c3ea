using System.Runtime.Serialization;

namespace Obvovia.Phone.Google.Drive
{
    /// <summary>
    /// The answer to a files query: {"items":[...]}.
    /// </summary>
    [DataContract]
    internal class FileList
    {
        [DataMember(Name = "items")]
        public File[] Items { get; set; }
    }

    /// <summary>
    /// The body of an error answer: {"error":{"code":409,"message":"..."}}.
    /// </summary>
    [DataContract]
    internal class ErrorResponse
    {
        [DataMember(Name = "error")]
        public ErrorDetail Error { get; set; }
    }

    [DataContract]
    internal class ErrorDetail
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
