using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ProValPlugin.WebServer
{
    /// <summary>
    /// An image as an organisation's logo holds it (oLogo, through Formatter): its pixels and their layout.
    /// </summary>
    [Serializable]
    public struct ImageStruct
    {
        public int Width;
        public int Height;
        public double DpiX;
        public double DpiY;
        public string PixelFormat;
        public int Stride;
        public byte[] Pixels;

        /// <summary>
        /// The bitmap of the pixels.
        /// </summary>
        public BitmapSource CreateSource()
        {
            // The pixel format is kept as its string name and parsed back here. Stride must be at
            // least Width × bytes per pixel, e.g. 100 px of Bgra32 needs 400. Pixels must hold at
            // least Stride × Height bytes. A null palette only suits non-indexed formats.
            var format = (PixelFormat)new PixelFormatConverter().ConvertFromInvariantString(PixelFormat);
            return BitmapSource.Create(Width, Height, DpiX, DpiY, format, null, Pixels, Stride);
        }
    }
}
