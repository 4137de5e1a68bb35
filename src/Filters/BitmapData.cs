using System;

namespace NGPR.Filters
{
    /// <summary>
    /// Pixels of a picture, row by row, as Float3 values.
    /// </summary>
    public sealed class BitmapData : IDisposable
    {
        public BitmapData(Float3[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
        }

        public Float3[] Pixels { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Lets the pixels go; the object holds no picture afterwards.</summary>
        public void Dispose()
        {
            Pixels = null;
        }
    }
}
