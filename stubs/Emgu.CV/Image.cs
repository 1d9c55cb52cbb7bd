// Stand-in for Emgu.CV (not served by any registry here): the members that Scan.Core calls,
// handed on to OpenCvSharp4. Only gray images of bytes, Image<Gray, byte>, are supported.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using OpenCvSharp;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>
    /// An image or matrix whose pixels CvInvoke reads and writes.
    /// </summary>
    public abstract class PixelArray
    {
        internal abstract OpenCvSharp.Mat Pixels { get; }
    }

    /// <summary>
    /// A gray image whose Data array is itself the pixel buffer that OpenCV works on.
    /// </summary>
    public class Image<TColor, TDepth> : PixelArray, IDisposable where TColor : struct
    {
        private readonly OpenCvSharp.Mat pixels;

        private Mat mat;

        public Image(int width, int height)
        {
            this.Data = new TDepth[height, width, 1];
            this.pixels = OpenCvSharp.Mat.FromPixelData(height, width, MatType.CV_8UC1, this.Data);
        }

        public Image(System.Drawing.Size size) : this(size.Width, size.Height)
        {
        }

        public Image(Bitmap bitmap) : this(GrayConvert.FromBitmap(bitmap))
        {
        }

        public Image(string fileName) : this(GrayConvert.FromFile(fileName))
        {
        }

        /// <summary>
        /// Copies a gray matrix into a new image and disposes the matrix.
        /// </summary>
        internal Image(OpenCvSharp.Mat gray) : this(gray.Width, gray.Height)
        {
            using (gray)
            {
                gray.CopyTo(this.pixels);
            }
        }

        public TDepth[,,] Data { get; }

        public int Width => this.pixels.Width;

        public int Height => this.pixels.Height;

        public System.Drawing.Size Size => new System.Drawing.Size(this.Width, this.Height);

        /// <summary>
        /// The same pixels as a matrix; a region of it is a view of this image.
        /// </summary>
        public Mat Mat => this.mat ?? (this.mat = new Mat(this.pixels));

        public Bitmap Bitmap => GrayConvert.ToBitmap(this.pixels);

        internal override OpenCvSharp.Mat Pixels => this.pixels;

        public Image<TColor, TDepth> Clone()
        {
            return new Image<TColor, TDepth>(this.pixels.Clone());
        }

        public Image<TColor, TDepth> Resize(double scale, Inter interpolationType)
        {
            var resized = new OpenCvSharp.Mat();
            Cv2.Resize(this.pixels, resized, new OpenCvSharp.Size(), scale, scale, (InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(resized);
        }

        /// <summary>
        /// Draws the rectangle's outline, or fills it when thickness is -1.
        /// </summary>
        public void Draw(Rectangle rect, TColor color, int thickness)
        {
            Cv2.Rectangle(this.pixels, new Rect(rect.X, rect.Y, rect.Width, rect.Height), new Scalar(((Gray)(object)color).Intensity), thickness);
        }

        public void Dispose()
        {
            this.pixels.Dispose();
        }
    }

    /// <summary>
    /// Turns bitmaps of any pixel format into gray matrices and back.
    /// </summary>
    internal static class GrayConvert
    {
        public static OpenCvSharp.Mat FromFile(string fileName)
        {
            using (var bitmap = new Bitmap(fileName))
            {
                return FromBitmap(bitmap);
            }
        }

        public static OpenCvSharp.Mat FromBitmap(Bitmap bitmap)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                using (var bgra = OpenCvSharp.Mat.FromPixelData(rect.Height, rect.Width, MatType.CV_8UC4, data.Scan0, data.Stride))
                {
                    var gray = new OpenCvSharp.Mat();
                    Cv2.CvtColor(bgra, gray, ColorConversionCodes.BGRA2GRAY);
                    return gray;
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public static Bitmap ToBitmap(OpenCvSharp.Mat gray)
        {
            var bitmap = new Bitmap(gray.Width, gray.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, gray.Width, gray.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            using (var bgra = OpenCvSharp.Mat.FromPixelData(gray.Height, gray.Width, MatType.CV_8UC4, data.Scan0, data.Stride))
            {
                Cv2.CvtColor(gray, bgra, ColorConversionCodes.GRAY2BGRA);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
