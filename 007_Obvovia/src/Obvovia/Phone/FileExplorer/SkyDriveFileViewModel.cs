using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// A file's form shares the directory's template (name and description) and adds its preview.
    /// </summary>
    public class SkyDriveFileViewModel : FileSystemPhotoViewModel
    {
        private string _oldDescription;

        public string LabelName { get { return Resources.GlobalResources.NameLabel; } }

        public string LabelDescription { get { return Resources.GlobalResources.DescriptionLabel; } }

        public override bool HasChanges()
        {
            return (base.HasChanges() || _oldDescription != (Data as SkyDriveFile).Description);
        }

        public override void CommitChanges()
        {
            base.CommitChanges();

            _oldDescription = (Data as SkyDriveFile).Description;
        }

        /// <summary>
        /// Description goes back to its value at the last commit.
        /// </summary>
        public override void UndoChanges()
        {
            base.UndoChanges();

            (Data as SkyDriveFile).Description = _oldDescription;
        }
    }
}
