/*
 * Swaps in YouTube resources: video and playlist form templates from application resources, and
 * the empty-playlist message.
 */
using System.Windows;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class YouTubeVisualsManager : VisualsManager
    {
        /// <summary>
        /// Path and isNew are ignored, so new and existing videos share one template. The as cast
        /// gives null if the resource is not a DataTemplate.
        /// </summary>
        public override DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["YouTubeVideoTemplate"] as DataTemplate;
        }

        public override DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["YouTubePlaylistTemplate"] as DataTemplate;
        }

        public override string GetEmptyDirectoryMessage(string directoryId)
        {
            return Obvovia.Phone.UI.Resources.YouTubeResources.EmptyPlaylistMessage;
        }

    }
}
