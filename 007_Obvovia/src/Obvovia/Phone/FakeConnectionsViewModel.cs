/*
 * Gives a connections screen fixed data: the application name, a Spanish prompt asking the user to
 * pick an account, and seven provider entries. Each entry has a name, an icon template taken from
 * MainViewModel's resources, and IsLoaded set to true.
 */
using System.Collections.Generic;
using System.Windows;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone
{
    public class FakeConnectionsViewModel
    {
        public string ApplicationName
        {
            get { return "Obvovia"; }
        }

        public string ConnectMessage
        {
            get { return "Por favor seleccione una de las cuentas para ver y administrar sus archivos."; }
        }

        private ResourceDictionary Resources
        {
            get { return MainViewModel.Instance.Resources; }
        }

        /// <summary>
        /// Each read builds a new list and looks up the icons again. If a resource is not a
        /// DataTemplate, the as cast leaves that Icon null.
        /// </summary>
        public List<FakeProviderViewmodel> Providers
        {
            get
            {
                var facebookIcon = Resources["FacebookIcon"] as DataTemplate;
                var flickrIcon = Resources["FlickrIcon"] as DataTemplate;
                var picasaIcon = Resources["PicasaIcon"] as DataTemplate;
                var dropboxIcon = Resources["DropBoxIcon"] as DataTemplate;
                var youtubeIcon = Resources["YouTubeIcon"] as DataTemplate;
                var skydriveIcon = Resources["SkyDriveIcon"] as DataTemplate;
                var googleDriveIcon = Resources["GoogleDriveIcon"] as DataTemplate;

                return new List<FakeProviderViewmodel>() { 
                    new FakeProviderViewmodel() { Name = "Facebook", Icon = facebookIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "Flickr", Icon = flickrIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "Picasa", Icon = picasaIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "DropBox", Icon = dropboxIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "YouTube", Icon = youtubeIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "SkyDrive", Icon = skydriveIcon, IsLoaded = true },
                    new FakeProviderViewmodel() { Name = "GoogleDrive", Icon = googleDriveIcon, IsLoaded = true },
                };
            }
        }
    }

    /// <summary>
    /// Plain holder for one provider row's name, icon template and loaded flag.
    /// </summary>
    public class FakeProviderViewmodel
    {
        public string Name { get; set; }
        public DataTemplate Icon { get; set; }
        public bool IsLoaded { get; set; }
    }
}
