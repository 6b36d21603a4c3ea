using System.Text;

namespace C1.Phone.PdfViewer
{
    // Decodes the bytes of PDF strings.
    internal static class PdfEncoding
    {
        /// <summary>
        /// Decodes a string's bytes as PDFDocEncoding, which is Latin-1 in the characters that
        /// URIs and names use.
        /// </summary>
        public static string GetString(byte[] bytes)
        {
            return Encoding.Latin1.GetString(bytes);
        }
    }
}
