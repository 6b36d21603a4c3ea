/*
 * Checks the explorer's resources: the text of one label, and that the embedded generic theme
 * defines each template key the explorer looks up.
 */
using System.Linq;
using System.Xml.Linq;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Xunit;

namespace Obvovia.Tests.FileExplorer
{
    public class ResourcesTests
    {
        [Fact]
        public void A_label_reads_the_designers_text()
        {
            Assert.Equal("Do you want to delete the file {0}?", GlobalResources.DeleteFileQuestion);
        }

        [Fact]
        public void The_theme_is_embedded_with_the_templates_the_explorer_reads()
        {
            // The theme is read from the assembly that holds VisualsManager, under the manifest
            // name themes/generic.xaml.
            var stream = typeof(VisualsManager).Assembly.GetManifestResourceStream("themes/generic.xaml");
            var keys = XDocument.Load(stream).Root.Elements()
                .Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml")));

            // Only the x:Key values of top-level elements count; the theme may define more keys
            // than these ten.
            Assert.Subset(keys.ToHashSet(), new[] { "FileTemplate", "PhotoTemplate", "DirectoryTemplate", "SmallFileTemplate", "SmallPhotoTemplate",
                "SmallDirectoryTemplate", "SmallFileTemplateWithoutName", "SmallPhotoTemplateWithoutName", "SmallDirectoryTemplateWithoutName", "FormTemplate" }.ToHashSet());
        }
    }
}
