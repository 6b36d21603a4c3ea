namespace Obvovia.Phone.SkyDrive
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Maps an item's "shared_with" object; Access is, for example, "Just me" or "Public".
    /// </summary>
    [DataContract]
    public class ItemAccess
    {
        [DataMember(Name = "access")]
        public string Access { get; set; }
    }
}
