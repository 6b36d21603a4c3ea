/*
 * Extends the base view model's change tracking to cover the Summary of a PicasaPhoto, and adds
 * label strings from resources. CommitChanges snapshots Summary after the base commit. HasChanges
 * compares against that snapshot, and UndoChanges restores it after the base undo.
 */
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileExplorer
{
    public class PicasaPhotoViewModel : FileSystemPhotoViewModel
    {
        /// <summary>
        /// Stays null until the first CommitChanges. Before that, HasChanges is true whenever
        /// Summary is non-null.
        /// </summary>
        private string _oldSummary;

        public string LabelTitle { get { return Obvovia.Phone.FileExplorer.Resources.GlobalResources.TitleLabel; } }

        public string LabelSummary { get { return PicasaResources.SummaryLabel; } }

        public string LabelLocation { get { return PicasaResources.LocationLabel; } }

        public string LabelAccess { get { return PicasaResources.AccessLabel; } }

        public string LabelKeywords { get { return PicasaResources.KeywordsLabel; } }

        public override bool HasChanges()
        {
            // Data must be a PicasaPhoto: the as-cast gives null for any other type, and reading
            // Summary then throws.
            return (base.HasChanges() || _oldSummary != (Data as PicasaPhoto).Summary);
        }

        public override void CommitChanges()
        {
            base.CommitChanges();

            _oldSummary = (Data as PicasaPhoto).Summary;
        }

        public override void UndoChanges()
        {
            base.UndoChanges();

            (Data as PicasaPhoto).Summary = _oldSummary;
        }
    }
}
