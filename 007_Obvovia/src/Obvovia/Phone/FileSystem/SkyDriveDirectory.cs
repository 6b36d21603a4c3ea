/*
 * Directory data for SkyDrive. It has a parameterless constructor and an internal one that copies
 * fields from an Item, mapping its shared-with access text onto Permissions.
 */
using System;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.SkyDrive;
using System.Xml.Serialization;

namespace Obvovia.Phone.FileSystem
{
    public class SkyDriveDirectory : FileSystemDirectory
    {
        public SkyDriveDirectory()
        {
        }

        internal SkyDriveDirectory(Item folder)
        {
            Id = folder.Id;
            Name = folder.Name;
            Description = folder.Description;
            Count = folder.Count;
            // new Uri throws if folder.Link is null or not a valid absolute URI, so the whole
            // construction fails.
            Link = new Uri(folder.Link);
            Type = folder.Type;
            ParentId = folder.ParentId;
            // Only "Public" is kept. "Just me" and every other access value map to an empty
            // string.
            switch (folder.SharedWith.Access)
            {
                case "Public":
                    Permissions = "Public";
                    break;
                case "Just me":
                default:
                    Permissions = "";
                    break;
            }
        }
        
        public string Type { get; set; }

        public string Description { get; set; }

        internal string ParentId { get; set; }
    }
}
