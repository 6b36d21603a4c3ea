/*
 * Builds a directory entry from a Drive file by copying its id, title, parents and web link, and
 * sets permissions to "Shared" or to an empty string.
 */
using Obvovia.Phone.Google.Drive;

namespace Obvovia.Phone.FileSystem
{
  public class GoogleDriveDirectory : FileSystemDirectory
  {
    public GoogleDriveDirectory()
    {
    }

    internal GoogleDriveDirectory(File file)
    {
      Id = file.Id;
      Name = file.Title;
      Parents = file.Parents;
      Link = new System.Uri(file.AlternateLink);
      Permissions = file.Shared ? "Shared" : "";
    }

    internal Parent[] Parents { get; set; }
  }
}
