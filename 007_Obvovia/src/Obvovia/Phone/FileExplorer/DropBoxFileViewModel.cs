namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Adds nothing to the photo view model: a file shows its thumbnail, when it has one, as the
    /// preview of its form.
    /// </summary>
    public class DropBoxFileViewModel : FileSystemPhotoViewModel
    {
    }
}
