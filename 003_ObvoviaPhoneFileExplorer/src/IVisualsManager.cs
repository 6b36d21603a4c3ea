/*
 * Declares what a file explorer asks for to draw items for a given path: form templates for files
 * and directories, background and item templates, a template selector, item view models and the
 * empty-directory text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Phone;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public interface IVisualsManager
    {
        DataTemplate GetFileFormTemplate(String path, bool isNew);
        DataTemplate GetDirectoryFormTemplate(String path, bool isNew);
        /// <summary>
        /// Takes a directory id rather than a path, as GetEmptyDirectoryMessage does.
        /// </summary>
        FileSystemItemViewModel GetViewModel(String directoryId, FileSystemItem item);
        C1DataTemplateSelector GetTemplateSelector(String path);
        DataTemplate GetBackgroundTemplate(String path);
        DataTemplate GetItemTemplate(String path, FileSystemItem fileSystemItem);
        DataTemplate GetSmallItemTemplate(String path, FileSystemItem item);
        DataTemplate GetSmallItemTemplateWithoutName(String path, FileSystemItem item);
        String GetEmptyDirectoryMessage(String directoryId);
    }
}
