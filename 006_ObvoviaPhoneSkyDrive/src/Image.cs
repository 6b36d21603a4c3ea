/*
 * Holds one image entry from the API's JSON; Item.Images collects these, each with a pixel size, a
 * source string and a type.
 */
namespace Obvovia.Phone.SkyDrive
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Image
    {
        [DataMember(Name = "height")]
        public int Height { get; set; }

        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }
    }
}
