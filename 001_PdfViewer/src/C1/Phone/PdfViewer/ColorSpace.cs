namespace C1.Phone.PdfViewer
{
    // Represents the supported color space types.
    internal enum ColorSpace
    {
        Gray,
        RGB,
        CMYK,
        Separation,
        Pattern,
        /// <summary>
        /// Unsupported covers any color space not listed above.
        /// </summary>
        Unsupported
    }
}
