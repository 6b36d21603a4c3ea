/*
 * Maps the reply of the shares call, read by GetLinkAsync. Expires stays unparsed text, and a
 * missing member stays null.
 */
using System.Runtime.Serialization;

namespace Obvovia.Phone.DropBox
{
    [DataContract]
    public class DropBoxLink
    {
        /*
         * {
              "url": "http://short.example/abc", 
              "expires": "Wed, 01 Aug 2012 20:59:59 +0000"
            }
        */

        [DataMember(Name = "url", IsRequired = false)]
        public string Url { get; set; }

        [DataMember(Name = "expires", IsRequired = false)]
        public string Expires { get; set; }    
    }
}
