// Stand-in for Emgu.CV's Mat, handed on to OpenCvSharp4 (see Image.cs).
using System;
using System.Drawing;

namespace Emgu.CV
{
    public class Mat : PixelArray, IDisposable
    {
        private readonly OpenCvSharp.Mat pixels;

        public Mat() : this(new OpenCvSharp.Mat())
        {
        }

        /// <summary>
        /// A view of a region: writing to it writes to the pixels of mat.
        /// </summary>
        public Mat(Mat mat, Rectangle roi) : this(new OpenCvSharp.Mat(mat.pixels, new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height)))
        {
        }

        internal Mat(OpenCvSharp.Mat pixels)
        {
            this.pixels = pixels;
        }

        public int Width => this.pixels.Width;

        public int Height => this.pixels.Height;

        public Bitmap Bitmap => GrayConvert.ToBitmap(this.pixels);

        internal override OpenCvSharp.Mat Pixels => this.pixels;

        public Mat Clone()
        {
            return new Mat(this.pixels.Clone());
        }

        /// <summary>
        /// A copy of the pixels as an image.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false) where TColor : struct
        {
            return new Image<TColor, TDepth>(this.pixels.Clone());
        }

        public void Dispose()
        {
            this.pixels.Dispose();
        }
    }
}
