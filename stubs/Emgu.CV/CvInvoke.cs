// Stand-in for Emgu.CV's CvInvoke: each call does the OpenCV operation through OpenCvSharp4.
using System.Drawing;
using System.Linq;
using OpenCvSharp;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        public static double Threshold(PixelArray src, PixelArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return Cv2.Threshold(src.Pixels, dst.Pixels, threshold, maxValue, (ThresholdTypes)thresholdType);
        }

        public static Mat GetStructuringElement(ElementShape shape, System.Drawing.Size ksize, System.Drawing.Point anchor)
        {
            return new Mat(Cv2.GetStructuringElement((MorphShapes)shape, ToCv(ksize), ToCv(anchor)));
        }

        public static void Dilate(PixelArray src, PixelArray dst, Mat element, System.Drawing.Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv2.Dilate(src.Pixels, dst.Pixels, element.Pixels, ToCv(anchor), iterations, (BorderTypes)borderType, ToCv(borderValue));
        }

        /// <summary>
        /// Fills contours with the contours found; no hierarchy is written.
        /// </summary>
        public static void FindContours(PixelArray image, VectorOfVectorOfPoint contours, PixelArray hierarchy, RetrType mode, ChainApproxMethod method, System.Drawing.Point offset)
        {
            // This stub discards the hierarchy and leaves the hierarchy argument untouched, unlike
            // Emgu.CV, which writes the contour hierarchy into it.
            Cv2.FindContours(image.Pixels, out OpenCvSharp.Point[][] found, out HierarchyIndex[] unused, (RetrievalModes)mode, (ContourApproximationModes)method, ToCv(offset));
            contours.Fill(found);
        }

        /// <summary>
        /// Fills contours with every contour found and returns their tree: for each contour its
        /// next, previous, first child and parent, -1 where there is none.
        /// </summary>
        public static int[,] FindContourTree(PixelArray image, VectorOfVectorOfPoint contours, ChainApproxMethod method, System.Drawing.Point offset)
        {
            Cv2.FindContours(image.Pixels, out OpenCvSharp.Point[][] found, out HierarchyIndex[] hierarchy, RetrievalModes.Tree, (ContourApproximationModes)method, ToCv(offset));
            contours.Fill(found);
            var tree = new int[hierarchy.Length, 4];
            for (int i = 0; i < hierarchy.Length; i++)
            {
                tree[i, 0] = hierarchy[i].Next;
                tree[i, 1] = hierarchy[i].Previous;
                tree[i, 2] = hierarchy[i].Child;
                tree[i, 3] = hierarchy[i].Parent;
            }
            return tree;
        }

        public static Structure.RotatedRect MinAreaRect(VectorOfPoint points)
        {
            var box = Cv2.MinAreaRect(ToCv(points));
            // The box's angle is dropped here, whereas Emgu.CV's MinAreaRect returns it in
            // RotatedRect.Angle.
            return new Structure.RotatedRect(new PointF(box.Center.X, box.Center.Y), new SizeF(box.Size.Width, box.Size.Height));
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented)
        {
            return Cv2.ContourArea(ToCv(contour), oriented);
        }

        public static double MatchShapes(VectorOfPoint contour1, VectorOfPoint contour2, ContoursMatchType method, double parameter)
        {
            return Cv2.MatchShapes(ToCv(contour1), ToCv(contour2), (ShapeMatchModes)method, parameter);
        }

        public static void Canny(PixelArray image, PixelArray edges, double threshold1, double threshold2, int apertureSize, bool l2Gradient)
        {
            Cv2.Canny(image.Pixels, edges.Pixels, threshold1, threshold2, apertureSize, l2Gradient);
        }

        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            var rect = Cv2.BoundingRect(ToCv(points));
            return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Mat GetAffineTransform(PointF[] src, PointF[] dest)
        {
            return new Mat(Cv2.GetAffineTransform(src.Select(p => new Point2f(p.X, p.Y)), dest.Select(p => new Point2f(p.X, p.Y))));
        }

        public static void GetRotationMatrix2D(PointF center, double angle, double scale, Mat mapMatrix)
        {
            using (var rotation = Cv2.GetRotationMatrix2D(new Point2f(center.X, center.Y), angle, scale))
            {
                rotation.CopyTo(mapMatrix.Pixels);
            }
        }

        public static void WarpAffine(PixelArray src, PixelArray dst, Mat mapMatrix, System.Drawing.Size dsize, Inter interpMethod, Warp warpMethod, BorderType borderMode, MCvScalar borderValue)
        {
            Cv2.WarpAffine(src.Pixels, dst.Pixels, mapMatrix.Pixels, ToCv(dsize), (InterpolationFlags)((int)interpMethod | (int)warpMethod), (BorderTypes)borderMode, ToCv(borderValue));
        }

        public static void MatchTemplate(PixelArray image, PixelArray templ, PixelArray result, TemplateMatchingType method)
        {
            Cv2.MatchTemplate(image.Pixels, templ.Pixels, result.Pixels, (TemplateMatchModes)method);
        }

        public static void MinMaxLoc(PixelArray arr, ref double minVal, ref double maxVal, ref System.Drawing.Point minLoc, ref System.Drawing.Point maxLoc, PixelArray mask)
        {
            Cv2.MinMaxLoc(arr.Pixels, out minVal, out maxVal, out OpenCvSharp.Point min, out OpenCvSharp.Point max, mask == null ? null : (InputArray)mask.Pixels);
            minLoc = new System.Drawing.Point(min.X, min.Y);
            maxLoc = new System.Drawing.Point(max.X, max.Y);
        }

        public static MCvScalar Mean(PixelArray src, PixelArray mask)
        {
            Scalar mean = Cv2.Mean(src.Pixels, mask == null ? null : (InputArray)mask.Pixels);
            // Only three channels come back; in Emgu.CV the MCvScalar from Mean also carries the
            // fourth channel in V3.
            return new MCvScalar(mean.Val0, mean.Val1, mean.Val2);
        }

        private static OpenCvSharp.Point ToCv(System.Drawing.Point point)
        {
            return new OpenCvSharp.Point(point.X, point.Y);
        }

        private static OpenCvSharp.Size ToCv(System.Drawing.Size size)
        {
            return new OpenCvSharp.Size(size.Width, size.Height);
        }

        private static Scalar ToCv(MCvScalar scalar)
        {
            return new Scalar(scalar.V0, scalar.V1, scalar.V2);
        }

        private static OpenCvSharp.Point[] ToCv(VectorOfPoint points)
        {
            return points.Points.Select(p => new OpenCvSharp.Point(p.X, p.Y)).ToArray();
        }
    }
}
