namespace Obvovia.Phone.SkyDrive
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One comment on an item; CreatedTime is the service's time text, parsed by the caller.
    /// </summary>
    [DataContract]
    public class Comment
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "from")]
        public User From { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
    }

    /// <summary>
    /// The author of a comment.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
