/*
 * Chooses the visuals for the tree that joins linked accounts. At the root it supplies its own
 * view models, templates and messages. For any path inside an account it asks
 * GlobalFileSystem.GetConnection to split the path, then passes the path within the account to
 * that provider's visuals manager. The per-provider item templates are static: they are read once
 * from MainViewModel.Instance.Resources and are also used by GlobalDirTemplateSelector through
 * GetTemplate. Form and icon fallbacks come from Application.Current.Resources instead.
 */
using System.Windows;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class GlobalVisualsManager : VisualsManager
    {
        /// <summary>
        /// Used only to split paths into an account and a path within it; no other per-instance
        /// state is kept.
        /// </summary>
        private GlobalFileSystem _globalFileSystem;

        public GlobalVisualsManager(GlobalFileSystem globalFileSystem)
        {
            _globalFileSystem = globalFileSystem;
        }

        /// <summary>
        /// There is one large and one small template per provider type. The static constructor
        /// reads them with as, so a missing resource, or one that is not a DataTemplate, leaves the
        /// property null.
        /// </summary>
        private static DataTemplate FacebookTemplate { get; set; }
        private static DataTemplate FlickrTemplate { get; set; }
        private static DataTemplate GoogleDriveTemplate { get; set; }
        private static DataTemplate PicasaTemplate { get; set; }
        private static DataTemplate YouTubeTemplate { get; set; }
        private static DataTemplate DropBoxTemplate { get; set; }
        private static DataTemplate SkyDriveTemplate { get; set; }
        private static DataTemplate SmallFacebookTemplate { get; set; }
        private static DataTemplate SmallFlickrTemplate { get; set; }
        private static DataTemplate SmallGoogleDriveTemplate { get; set; }
        private static DataTemplate SmallPicasaTemplate { get; set; }
        private static DataTemplate SmallYouTubeTemplate { get; set; }
        private static DataTemplate SmallDropBoxTemplate { get; set; }
        private static DataTemplate SmallSkyDriveTemplate { get; set; }


        /// <summary>
        /// Runs once, before the type is first used, so MainViewModel.Instance must already exist
        /// with its resources loaded. If it throws, every later use of the type fails.
        /// </summary>
        static GlobalVisualsManager()
        {
            var coll = MainViewModel.Instance.Resources;
            FacebookTemplate = coll["FacebookTemplate"] as DataTemplate;
            FlickrTemplate = coll["FlickrTemplate"] as DataTemplate;
            GoogleDriveTemplate = coll["GoogleDriveTemplate"] as DataTemplate;
            PicasaTemplate = coll["PicasaTemplate"] as DataTemplate;
            YouTubeTemplate = coll["YouTubeTemplate"] as DataTemplate;
            DropBoxTemplate = coll["DropBoxTemplate"] as DataTemplate;
            SkyDriveTemplate = coll["SkyDriveTemplate"] as DataTemplate;

            SmallFacebookTemplate = coll["SmallFacebookTemplate"] as DataTemplate;
            SmallFlickrTemplate = coll["SmallFlickrTemplate"] as DataTemplate;
            SmallGoogleDriveTemplate = coll["SmallGoogleDriveTemplate"] as DataTemplate;
            SmallPicasaTemplate = coll["SmallPicasaTemplate"] as DataTemplate;
            SmallYouTubeTemplate = coll["SmallYouTubeTemplate"] as DataTemplate;
            SmallDropBoxTemplate = coll["SmallDropBoxTemplate"] as DataTemplate;
            SmallSkyDriveTemplate = coll["SmallSkyDriveTemplate"] as DataTemplate;
        }

        /// <summary>
        /// For example, the root "" finds no account, so each listed account becomes a
        /// GlobalDirectoryViewModel. "3\Photos", with account 3 loaded, goes to its provider's
        /// visuals manager as "Photos".
        /// </summary>
        public override FileSystemItemViewModel GetViewModel(string directoryId, FileSystemItem item)
        {
            directoryId = Path.NormalizePath(directoryId);
            string connectionId, providerDir;
            GlobalDirectory globalDir = _globalFileSystem.GetConnection(directoryId, out connectionId, out providerDir);
            if (globalDir != null)
            {
                // An account whose provider made a file system delegates with the path within the
                // account. One without a file system falls back to the base view model with the
                // full path.
                if (globalDir.FileSystem != null)
                    return globalDir.Provider.GetVisualsManager().GetViewModel(providerDir, item);
                return base.GetViewModel(directoryId, item);
            }
            // Reached outside any account, including for an unknown first segment. An item that is
            // not a GlobalDirectory gives a view model with null Data.
            return new GlobalDirectoryViewModel() { Data = item as GlobalDirectory };
        }

        public override DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            path = Path.NormalizePath(path);
            string connectionId, providerDir;
            var globalDir = _globalFileSystem.GetConnection(path, out connectionId, out providerDir);
            // Delegates when creating, or when editing anything below the account itself. For
            // example, path "3" with isNew false gives a blank providerDir, so renaming the
            // account uses GlobalDirectoryFormTemplate. Path "3" with isNew true uses the
            // account's own form for a new folder at its top.
            if (globalDir != null && (isNew || !string.IsNullOrWhiteSpace(providerDir)))
            {
                return globalDir.Provider.GetVisualsManager().GetDirectoryFormTemplate(providerDir, isNew);
            }
            return Application.Current.Resources["GlobalDirectoryFormTemplate"] as DataTemplate;
        }

        public override DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            path = Path.NormalizePath(path);
            string connectionId, providerDir;
            var globalDir = _globalFileSystem.GetConnection(path, out connectionId, out providerDir);
            // Same rule as GetDirectoryFormTemplate, but the fallback is the base class's file
            // form.
            if (globalDir != null && (isNew || !string.IsNullOrWhiteSpace(providerDir)))
            {
                return globalDir.Provider.GetVisualsManager().GetFileFormTemplate(providerDir, isNew);
            }
            return base.GetFileFormTemplate(path, isNew);
        }

        public override DataTemplate GetBackgroundTemplate(string path)
        {
            path = Path.NormalizePath(path);
            string connectionId, providerDir;
            var globalDir = _globalFileSystem.GetConnection(path, out connectionId, out providerDir);
            // Any path in an account, the account itself included, shows that provider's icon. The
            // root and unknown ids show the application icon.
            if (globalDir != null)
            {
                return globalDir.Provider.Icon;
            }
            return Application.Current.Resources["ObvoviaIcon"] as DataTemplate;
        }

        public override C1.Phone.C1DataTemplateSelector GetTemplateSelector(string path)
        {
            // Only the root list, whose items are accounts, needs a selector that picks a template
            // by provider; deeper levels use the base selector.
            if (string.IsNullOrWhiteSpace(path))
                return new FileSystem.GlobalDirTemplateSelector();
            return base.GetTemplateSelector(path);
        }

        public override DataTemplate GetSmallItemTemplate(string path, FileSystemItem item)
        {
            // The root holds accounts, so the small template depends on the item's provider.
            if (string.IsNullOrWhiteSpace(path))
                return GetSmallTemplate(item as GlobalDirectory);
            string connectionId, providerDir;
            // Only providerDir is used: the base class gets the path within the account rather
            // than the global path, and the account found is not kept.
            _globalFileSystem.GetConnection(path, out connectionId, out providerDir);
            return base.GetSmallItemTemplate(providerDir, item);
        }

        /// <summary>
        /// The checks run in order and the first matching provider type wins. A provider of none of
        /// these types gets null, which leaves the selector without a template.
        /// </summary>
        internal static DataTemplate GetTemplate(GlobalDirectory fileSystemItem)
        {
            if (fileSystemItem.Provider is FacebookProvider)
                return FacebookTemplate;
            if (fileSystemItem.Provider is FlickrProvider)
                return FlickrTemplate;
            if (fileSystemItem.Provider is DropBoxProvider)
                return DropBoxTemplate;
            if (fileSystemItem.Provider is GoogleDriveProvider)
                return GoogleDriveTemplate;
            if (fileSystemItem.Provider is PicasaProvider)
                return PicasaTemplate;
            if (fileSystemItem.Provider is YouTubeProvider)
                return YouTubeTemplate;
            if (fileSystemItem.Provider is SkyDriveProvider)
                return SkyDriveTemplate;
            return null;
        }

        /// <summary>
        /// Same order and fallback as GetTemplate, but returns the small variants used by
        /// GetSmallItemTemplate at the root.
        /// </summary>
        internal static DataTemplate GetSmallTemplate(GlobalDirectory fileSystemItem)
        {
            if (fileSystemItem.Provider is FacebookProvider)
                return SmallFacebookTemplate;
            if (fileSystemItem.Provider is FlickrProvider)
                return SmallFlickrTemplate;
            if (fileSystemItem.Provider is DropBoxProvider)
                return SmallDropBoxTemplate;
            if (fileSystemItem.Provider is GoogleDriveProvider)
                return SmallGoogleDriveTemplate;
            if (fileSystemItem.Provider is PicasaProvider)
                return SmallPicasaTemplate;
            if (fileSystemItem.Provider is YouTubeProvider)
                return SmallYouTubeTemplate;
            if (fileSystemItem.Provider is SkyDriveProvider)
                return SmallSkyDriveTemplate;
            return null;
        }

        public override string GetEmptyDirectoryMessage(string directoryId)
        {
            directoryId = Path.NormalizePath(directoryId);
            // The root's only content is accounts, so an empty root means no account is linked.
            if (string.IsNullOrWhiteSpace(directoryId))
                return Phone.UI.Resources.ApplicationResources.NoLinkedAccountsMessage;
            string connectionId, providerDir;
            var globalDir = _globalFileSystem.GetConnection(directoryId, out connectionId, out providerDir);
            // Inside an account, the provider's message is asked for with the path within the
            // account; unknown ids get the base message.
            if (globalDir != null)
            {
                return globalDir.Provider.GetVisualsManager().GetEmptyDirectoryMessage(providerDir);
            }
            return base.GetEmptyDirectoryMessage(directoryId);
        }
    }
}
