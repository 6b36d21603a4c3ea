/*
 * Extends the base view model's change tracking to the Description of a SkyDriveDirectory.
 * CommitChanges snapshots Description, HasChanges compares against the snapshot, and UndoChanges
 * writes it back.
 */
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class SkyDriveDirectoryViewModel : FileSystemItemViewModel
    {
        /// <summary>
        /// Null until the first CommitChanges, so before that any non-null Description counts as a
        /// change.
        /// </summary>
        private string _oldDescription;

        public string LabelName { get { return Resources.GlobalResources.NameLabel; } }

        public string LabelDescription { get { return Resources.GlobalResources.DescriptionLabel; } }
        
        public override bool HasChanges()
        {
            // Data must be a SkyDriveDirectory, or the as-cast yields null and the property read
            // throws.
            return (base.HasChanges() || _oldDescription != (Data as SkyDriveDirectory).Description);
        }

        public override void CommitChanges()
        {
            base.CommitChanges();

            _oldDescription = (Data as SkyDriveDirectory).Description;
        }

        public override void UndoChanges()
        {
            base.UndoChanges();

            (Data as SkyDriveDirectory).Description = _oldDescription;
        }
    }
}
