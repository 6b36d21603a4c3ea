/*
 * An empty class with only a parameterless constructor; it holds no data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obvovia.Phone.FileSystem
{
    public class FileSystemThumbUp
    {
        public FileSystemThumbUp()
        {
        }
    }
}
