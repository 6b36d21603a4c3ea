namespace Obvovia.Phone.SkyDrive
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The "error" object of a failed call: a code such as "resource_already_exists" and a text
    /// for the user.
    /// </summary>
    [DataContract]
    public class Error
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The body of every failed call: {"error":{"code":..,"message":..}}.
    /// </summary>
    [DataContract]
    public class ErrorResponse
    {
        [DataMember(Name = "error")]
        public Error Error { get; set; }
    }
}
