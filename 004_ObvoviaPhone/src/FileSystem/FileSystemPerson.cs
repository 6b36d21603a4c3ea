/*
 * Describes a person by id, name and thumbnail, with a flag for whether this is the authenticated
 * user.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Obvovia.Phone.FileSystem;



namespace Obvovia.Phone.FileSystem
{
    public class FileSystemPerson
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Thumbnail { get; set; }

        public bool IsAuthenticatedUser { get; set; }
    }
}
