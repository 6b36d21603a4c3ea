/*
 * Edits Picasa album metadata through a view model whose Data holds a PicasaAlbum, and supplies
 * localized labels and a list of access options for a picker. CommitChanges snapshots the
 * description, location and access. HasChanges compares the album with that snapshot in addition
 * to the base check, and UndoChanges writes the snapshot back. PicasaAccessViewModel compares by
 * access value, so options from separate AccessTypes calls still match each other.
 */
using System.Linq;
using System.Collections.Generic;
using Obvovia.Phone.Google.Picasa;
using Obvovia.Phone.FileSystem;


namespace Obvovia.Phone.FileExplorer
{
    public class PicasaAlbumViewModel : FileSystemItemViewModel
    {
        public PicasaAccessViewModel Access
        {
            get
            {
                var album = this.Data as PicasaAlbum;
                // Maps the album's access value to the option that carries it, or yields null if
                // no option has that value.
                return AccessTypes.FirstOrDefault(option => album.Access == option.Value);
            }
            set
            {
                var album = this.Data as PicasaAlbum;
                album.Access = value.Value;
            }
        }

        public IEnumerable<PicasaAccessViewModel> AccessTypes
        {
            get
            {
                // Each get builds a fresh list, so the options are new objects every time; the
                // overridden Equals lets them compare equal by access value.
                return new List<PicasaAccessViewModel>(){
                    new PicasaAccessViewModel(){
                        Title = Obvovia.Phone.UI.Resources.PicasaResources.AccessPublic,
                        Value = Google.Picasa.Access.Public
                    },
                new PicasaAccessViewModel(){
                        Title = Obvovia.Phone.UI.Resources.PicasaResources.AccessPrivate,
                        Value = Google.Picasa.Access.Private
                    },
                new PicasaAccessViewModel(){
                        Title = Obvovia.Phone.UI.Resources.PicasaResources.AccessProtected,
                        Value = Google.Picasa.Access.Protected
                    }
                };
            }
        }
        public string LabelTitle
        {
            get
            {
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.TitleLabel;
            }
        }
        public string LabelSummary
        {
            get
            {
                return Obvovia.Phone.UI.Resources.PicasaResources.SummaryLabel;
            }
        }
        public string LabelLocation
        {
            get
            {
                return Obvovia.Phone.UI.Resources.PicasaResources.LocationLabel;
            }
        }
        public string LabelAccess
        {
            get
            {
                return Obvovia.Phone.UI.Resources.PicasaResources.AccessLabel;
            }
        }
        /// <summary>
        /// Snapshot of the album fields as of the last CommitChanges; until that first runs, the
        /// fields hold their defaults.
        /// </summary>
        private string _oldDescription;
        private string _oldLocation;
        private Google.Picasa.Access _oldAccess;

        public override bool HasChanges()
        {
            // True when the base reports changes or when any of description, location or access
            // differs from the snapshot.
            return base.HasChanges() || _oldDescription != (this.Data as PicasaAlbum).Description || _oldLocation != (this.Data as PicasaAlbum).Location || _oldAccess != (this.Data as PicasaAlbum).Access;
        }

        public override void CommitChanges()
        {
            // The base commit runs first, then the snapshot is refreshed from the album's current
            // values.
            base.CommitChanges();
            _oldDescription = (this.Data as PicasaAlbum).Description;
            _oldLocation = (this.Data as PicasaAlbum).Location;
            _oldAccess = (this.Data as PicasaAlbum).Access;
        }

        public override void UndoChanges()
        {
            // The base undo runs first, then the album's description, location and access are
            // restored from the snapshot.
            base.UndoChanges();
            (this.Data as PicasaAlbum).Description = _oldDescription;
            (this.Data as PicasaAlbum).Location = _oldLocation;
            (this.Data as PicasaAlbum).Access = _oldAccess;
        }

    }

    public class PicasaAccessViewModel : Obvovia.Phone.Common.BaseViewModel
    {
        public string Title
        {
            get;
            set;
        }
        public Access Value
        {
            get;
            set;
        }

        /// <summary>
        /// Two options are equal when their access values match, whatever their titles; GetHashCode
        /// hashes the same value so that hashing agrees with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PicasaAccessViewModel && this.Value == (obj as PicasaAccessViewModel).Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
