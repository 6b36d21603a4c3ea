namespace Obvovia.Phone.SkyDrive
{
    using System.Collections.Generic;

    /// <summary>
    /// The list property is named "data" in lowercase so that the serializer maps the JSON "data"
    /// array without a DataMember name.
    /// </summary>
    public class SkyDriveItems
    {
        public List<Item> data { get; set; }    // HACK: This is SkyDrive specific.
    }

    public class SkyDriveComments
    {
        public List<Comment> data { get; set; }    // HACK: This is SkyDrive specific.
    }
}
