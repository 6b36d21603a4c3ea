/*
 * Data contracts for the account-info JSON reply, read by DataContractJsonSerializer in
 * GetAccountInfoAsync. Only quota_info is mapped, into DropBoxQuota's three byte counts; the
 * serializer skips the other reply members.
 */
using System;
using System.Runtime.Serialization;
namespace Obvovia.Phone.DropBox
{
    [DataContract]
    public class DropBoxAccountInfo
    {
        /*    {
         *      "display_name": "John P. User", 
         *      "uid": 12345678, 
         *      "country": "US", 
         *      "quota_info": {
         *          "shared": 253738410565, 
         *          "quota": 107374182400, 
         *          "normal": 680031877871
         *      }       
         *  }
         * */
        [DataMember(Name = "quota_info")]
        public DropBoxQuota Quota { get; set; }
    }

    [DataContract]
    public class DropBoxQuota
    {
        /// <summary>
        /// Int64 is needed here: the sample counts, such as 107374182400, are far beyond Int32's
        /// limit of about 2.1 billion.
        /// </summary>
        [DataMember(Name = "quota")]
        public Int64 Quota { get; set; }

        [DataMember(Name = "normal")]
        public Int64 Normal { get; set; }

        [DataMember(Name = "shared")]
        public Int64 Shared { get; set; }
    }
}
