using System.Runtime.Serialization;

namespace Obvovia.Phone.Google.Drive
{
    /// <summary>
    /// A folder that holds a file; IsRoot marks the drive's top folder.
    /// </summary>
    [DataContract]
    public class Parent
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "isRoot", EmitDefaultValue = false)]
        public bool IsRoot { get; set; }
    }
}
