// Stand-ins for the Emgu.CV structures, enumerations and vectors that Scan.Core uses. The
// enumeration values are OpenCV's own, so CvInvoke hands them on unchanged.
using System.Drawing;
using System.Linq;

namespace Emgu.CV.Structure
{
    public struct Gray
    {
        public Gray(double intensity)
        {
            this.Intensity = intensity;
        }

        public double Intensity { get; }
    }

    /// <summary>
    /// This stub has only V0 to V2; Emgu.CV's MCvScalar also has V3.
    /// </summary>
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;

        public MCvScalar(double v0) : this(v0, 0, 0)
        {
        }

        public MCvScalar(double v0, double v1, double v2)
        {
            this.V0 = v0;
            this.V1 = v1;
            this.V2 = v2;
        }
    }

    /// <summary>
    /// This stub keeps no Angle, unlike Emgu.CV's RotatedRect.
    /// </summary>
    public struct RotatedRect
    {
        public RotatedRect(PointF center, SizeF size)
        {
            this.Center = center;
            this.Size = size;
        }

        public PointF Center { get; }

        public SizeF Size { get; }
    }
}

namespace Emgu.CV.CvEnum
{
    public enum ThresholdType { Binary = 0 }

    public enum ElementShape { Rectangle = 0, Cross = 1 }

    public enum BorderType { Constant = 0, Wrap = 3, Default = 4 }

    public enum RetrType { External = 0 }

    public enum ChainApproxMethod { ChainApproxSimple = 2 }

    public enum ContoursMatchType { I1 = 1 }

    public enum TemplateMatchingType { CcoeffNormed = 5 }

    public enum Inter { Cubic = 2 }

    public enum Warp { FillOutliers = 8 }
}

namespace Emgu.CV.Util
{
    /// <summary>
    /// A contour. Points is what Newtonsoft.Json writes and hands back to the constructor.
    /// </summary>
    public class VectorOfPoint
    {
        public VectorOfPoint(Point[] points)
        {
            this.Points = points;
        }

        public Point[] Points { get; }

        public Point[] ToArray()
        {
            return (Point[])this.Points.Clone();
        }
    }

    public class VectorOfVectorOfPoint
    {
        private VectorOfPoint[] contours = new VectorOfPoint[0];

        public int Size => this.contours.Length;

        public VectorOfPoint this[int index] => this.contours[index];

        internal void Fill(OpenCvSharp.Point[][] found)
        {
            this.contours = found.Select(c => new VectorOfPoint(c.Select(p => new Point(p.X, p.Y)).ToArray())).ToArray();
        }
    }
}
