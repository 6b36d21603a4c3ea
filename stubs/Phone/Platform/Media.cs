// Stand-in for the phone platform's media types (System.Windows.Media, .Imaging): colours,
// brushes and images as values; nothing is drawn or decoded beyond what the app reads.
using System.IO;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }

        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }

        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }

        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }

        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }

        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
        /// <summary>
        /// Opacity starts at 0 in this stub, unlike the platform's brushes, whose default is 1.
        /// </summary>
        public double Opacity { get; set; }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }
}

namespace System.Windows
{
    public struct FontWeight
    {
        internal int Weight { get; set; }

        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }

        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }

        public override bool Equals(object obj) { return obj is FontWeight && ((FontWeight)obj).Weight == Weight; }

        public override int GetHashCode() { return Weight; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }

        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }
}

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        /// <summary>
        /// Keeps the image's bytes (the stand-in decodes nothing).
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var content = new MemoryStream();
            streamSource.CopyTo(content);
            Content = content.ToArray();
        }

        internal byte[] Content { get; private set; }

        /// <summary>
        /// PixelWidth and PixelHeight stay 0 after SetSource here, since nothing decodes the bytes;
        /// the platform sets them from the decoded image.
        /// </summary>
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        /// <summary>
        /// CreateOptions starts as None in this stub, unlike Silverlight, where it defaults to
        /// DelayCreation.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
    }
}
