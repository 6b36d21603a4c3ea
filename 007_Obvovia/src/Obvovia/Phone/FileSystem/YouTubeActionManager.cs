using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// The actions on videos and playlists: exactly what YouTubeFileSystem carries out. Videos open
    /// their page (their content type is empty, so no player opens them), and there is no move.
    /// </summary>
    public class YouTubeActionManager : FileSystemActionManager
    {
        public YouTubeActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem,
            IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
            : base(appService, currencyManager, fileSystem, visualsManager, selectionManager)
        {
        }

        /// <summary>
        /// Rebuilt on every call: open, upload and create, delete, properties, refresh.
        /// </summary>
        public override IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
        {
            var actions = new List<FileSystemAction>();

            AddOpenDirectoryAction(context, actions);
            AddOpenFileLinkAction(context, actions, YouTubeResources.OpenVideoLabel, true);

            // A new video takes the picked file's name as its title.
            AddUploadFiles<FileSystemItemViewModel>(context, actions, () => new YouTubeVideo(),
                (item, name, file) =>
                {
                    item.Name = name;
                    return new FileSystemItemViewModel { Data = item };
                },
                YouTubeResources.UploadVideosLabel);

            AddCreateDirectory<FileSystemItemViewModel>(context, actions, () => new YoutubePlaylist(),
                (item, name) =>
                {
                    item.Name = name;
                    return new FileSystemItemViewModel { Data = item };
                },
                YouTubeResources.CreatePlaylistLabel,
                YouTubeResources.PlaylistLabel);

            AddDeleteFiles(context, actions, null, YouTubeResources.DeleteVideoQuestion, YouTubeResources.DeleteVideosQuestion);
            AddDeleteDirectories(context, actions, null, null, YouTubeResources.DeletePlaylistQuestion, YouTubeResources.DeletePlaylistsQuestion);

            AddFileProperties<FileSystemItemViewModel>(context, actions, item => new FileSystemItemViewModel { Data = item });
            AddDirectoryProperties<FileSystemItemViewModel>(context, actions, item => new FileSystemItemViewModel { Data = item });

            AddRefreshAction(context, actions);

            return actions;
        }
    }
}
