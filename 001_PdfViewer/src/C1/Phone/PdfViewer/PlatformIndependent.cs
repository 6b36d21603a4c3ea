namespace C1.Phone.PdfViewer
{
    // Holds the values that differ between the platforms the viewer runs on.
    internal static class PlatformIndependent
    {
        /// <summary>
        /// Pixels per PDF point: the screen's 96 pixels per inch over PDF's 72 points per inch.
        /// </summary>
        internal static readonly double DPI = 96.0 / 72.0;
    }
}
