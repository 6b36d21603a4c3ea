using System.Collections.Generic;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// The photo form's labels and choices, and the undo of the description, visibility and
    /// safety level beside the name.
    /// </summary>
    public class FlickrPhotoViewModel : FileSystemPhotoViewModel
    {
        private string _oldDescription;
        private bool _oldIsPublic;
        private int _oldSafetyLevel;

        public string LabelTitle { get { return GlobalResources.TitleLabel; } }

        public string DescriptionLabel { get { return GlobalResources.DescriptionLabel; } }

        public string PublicLabel { get { return FlickrResources.PublicLabel; } }

        public string SafetyLevelLabel { get { return FlickrResources.SafetyLevelLabel; } }

        /// <summary>
        /// The safety levels in their order: the level is the index plus one.
        /// </summary>
        public IEnumerable<string> SafetyLevelsList
        {
            get
            {
                return new List<string>() {
                    FlickrResources.SafeLabel,
                    FlickrResources.ModerateLabel,
                    FlickrResources.RestrictedLabel
                };
            }
        }

        /// <summary>
        /// The chosen entry of SafetyLevelsList; -1 while the photo's level is not known.
        /// </summary>
        public int SafetyLevelIndex
        {
            get { return Photo.SafetyLevel - 1; }
            set
            {
                Photo.SafetyLevel = value + 1;
                RaisePropertyChanged("SafetyLevelIndex");
            }
        }

        private FlickrPhoto Photo
        {
            get { return Data as FlickrPhoto; }
        }

        public override bool HasChanges()
        {
            return base.HasChanges() || _oldDescription != Photo.Description || _oldIsPublic != Photo.IsPublic || _oldSafetyLevel != Photo.SafetyLevel;
        }

        public override void CommitChanges()
        {
            base.CommitChanges();

            _oldDescription = Photo.Description;
            _oldIsPublic = Photo.IsPublic;
            _oldSafetyLevel = Photo.SafetyLevel;
        }

        /// <summary>
        /// The values go back to those of the last commit.
        /// </summary>
        public override void UndoChanges()
        {
            base.UndoChanges();

            Photo.Description = _oldDescription;
            Photo.IsPublic = _oldIsPublic;
            Photo.SafetyLevel = _oldSafetyLevel;
        }
    }
}
