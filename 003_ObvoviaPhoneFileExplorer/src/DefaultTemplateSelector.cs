/*
 * Picks which of three shared data templates renders a file-system entry in a C1 list. The
 * templates are read once from a generic resource dictionary when the type is first used, and each
 * SelectTemplate call then checks the item's view model and returns one of them.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using C1.Phone;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class DefaultTemplateSelector : C1DataTemplateSelector
    {
        static DefaultTemplateSelector()
        {
            // The lookups use `as`, so a key holding something other than a DataTemplate leaves
            // that template null.
            var templates = VisualsManager.GetGenericDictionary();
            FileTemplate = templates["FileTemplate"] as DataTemplate;
            PhotoTemplate = templates["PhotoTemplate"] as DataTemplate;
            DirectoryTemplate = templates["DirectoryTemplate"] as DataTemplate;
        }

        private static DataTemplate FileTemplate { get; set;}

        private static DataTemplate PhotoTemplate { get; set;}

        private static DataTemplate DirectoryTemplate { get; set;}

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var vm = item as FileSystemItemViewModel;
            if (vm != null && vm.Data != null)
            {
                var data = vm.Data;
                // Directory is tested first, so a directory that also reports a thumbnail still
                // gets the directory template.
                if (data.IsDirectory)
                {
                    return DirectoryTemplate;
                }
                else if (data.HasThumbnail)
                {
                    return PhotoTemplate;
                }
                else
                {
                    return FileTemplate;
                }
            }

            return null;
        }
    }
}
