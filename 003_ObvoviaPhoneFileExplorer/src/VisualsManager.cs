/*
 * Chooses how file system items are displayed by wrapping each one in a view model and picking its
 * data templates from the theme dictionary. Every method classes an item in the same order:
 * directories first, then items with a thumbnail as photos, then plain files. This keeps the view
 * model and the template chosen for one item in agreement. Templates are read once into static
 * properties, and the methods are virtual so a subclass can vary the result per path or directory.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using Microsoft.Devices;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using C1.Phone;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{
    public class VisualsManager : IVisualsManager
    {
        static VisualsManager()
        {
            // This runs once, before the type is first used. Each entry is cast with as, so an
            // entry that is not a DataTemplate leaves its property null.
            var resources = GetGenericDictionary();
            FileTemplate = resources["FileTemplate"] as DataTemplate;
            PhotoTemplate = resources["PhotoTemplate"] as DataTemplate;
            DirectoryTemplate = resources["DirectoryTemplate"] as DataTemplate;

            SmallFileTemplate = resources["SmallFileTemplate"] as DataTemplate;
            SmallPhotoTemplate = resources["SmallPhotoTemplate"] as DataTemplate;
            SmallDirectoryTemplate = resources["SmallDirectoryTemplate"] as DataTemplate;

            SmallFileTemplateWithoutName = resources["SmallFileTemplateWithoutName"] as DataTemplate;
            SmallPhotoTemplateWithoutName = resources["SmallPhotoTemplateWithoutName"] as DataTemplate;
            SmallDirectoryTemplateWithoutName = resources["SmallDirectoryTemplateWithoutName"] as DataTemplate;
        }



        /// <summary>
        /// These properties are static and settable, so replacing a template affects every
        /// instance.
        /// </summary>
        public static DataTemplate FileTemplate { get; set; }
        public static DataTemplate PhotoTemplate { get; set; }
        public static DataTemplate DirectoryTemplate { get; set; }
        public static DataTemplate SmallFileTemplate { get; set; }
        public static DataTemplate SmallPhotoTemplate { get; set; }
        public static DataTemplate SmallDirectoryTemplate { get; set; }
        public static DataTemplate SmallFileTemplateWithoutName { get; set; }
        public static DataTemplate SmallPhotoTemplateWithoutName { get; set; }
        public static DataTemplate SmallDirectoryTemplateWithoutName { get; set; }

        public virtual FileSystemItemViewModel GetViewModel(string directoryId, FileSystem.FileSystemItem item)
        {
            // Directories and plain files share the base view model. Only non-directory items with
            // a thumbnail get the photo view model and its preview.
            if (item.IsDirectory)
            {
                return new FileSystemItemViewModel() { Data = item };
            }
            else if (item.HasThumbnail)
            {
                return new FileSystemPhotoViewModel() { Data = item };
            }
            else
            {
                return new FileSystemItemViewModel() { Data = item };
            }
        }

        public virtual DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            // Each call loads a fresh copy of the dictionary through GetGenericDictionary. File
            // and directory forms use the same FormTemplate entry and ignore path and isNew.
            return GetGenericDictionary()["FormTemplate"] as DataTemplate;
        }

        public virtual DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            return GetGenericDictionary()["FormTemplate"] as DataTemplate;
        }

        public virtual C1DataTemplateSelector GetTemplateSelector(string path)
        {
            return new DefaultTemplateSelector();
        }

        public virtual DataTemplate GetBackgroundTemplate(string path)
        {
            // Null means no background template, for any path.
            return null;
        }

        public virtual DataTemplate GetItemTemplate(string path, FileSystem.FileSystemItem fileSystemItem)
        {
            if (fileSystemItem.IsDirectory)
            {
                return DirectoryTemplate;
            }
            else if (fileSystemItem.HasThumbnail)
            {
                return PhotoTemplate;
            }
            else
            {
                return FileTemplate;
            }
        }

        public virtual DataTemplate GetSmallItemTemplate(string path, FileSystem.FileSystemItem item)
        {
            if (item.IsDirectory)
            {
                return SmallDirectoryTemplate;
            }
            else if (item.HasThumbnail)
            {
                return SmallPhotoTemplate;
            }
            else
            {
                return SmallFileTemplate;
            }
        }

        public virtual DataTemplate GetSmallItemTemplateWithoutName(string path, FileSystem.FileSystemItem fileSystemItem)
        {
            if (fileSystemItem.IsDirectory)
            {
                return SmallDirectoryTemplateWithoutName;
            }
            else if (fileSystemItem.HasThumbnail)
            {
                return SmallPhotoTemplateWithoutName;
            }
            else
            {
                return SmallFileTemplateWithoutName;
            }
        }

        public virtual string GetEmptyDirectoryMessage(string directoryId)
        {
            // The same message is returned for every directory; directoryId is not used.
            return Resources.GlobalResources.EmptyFolderMessage;
        }

        public static ResourceDictionary GetGenericDictionary()
        {
            var resource = new ResourceDictionary();
            // A relative component URI into the assembly's themes/generic.xaml. Assigning Source
            // loads it, and a new dictionary is built on every call.
            resource.Source = new Uri(@"/Obvovia.Phone.FileExplorer;component/themes/generic.xaml", UriKind.Relative);
            return resource;
        }

    }
}
