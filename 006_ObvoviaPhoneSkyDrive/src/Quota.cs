namespace Obvovia.Phone.SkyDrive
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The storage of the signed-in user, in bytes: the total and what is still free.
    /// </summary>
    [DataContract]
    public class Quota
    {
        [DataMember(Name = "quota")]
        public long Total { get; set; }

        [DataMember(Name = "available")]
        public long Available { get; set; }
    }
}
