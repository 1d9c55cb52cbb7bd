/*
 * Aligns scanned answer-sheet images against a template and measures how dark small regions are.
 * On the template side, CorrectImage deskews the page, and FindShapeAnchor, FindImageAnchor and
 * FindBoundary record reference data on each Graph: anchor centre, contour, area, a binarized
 * pixel string and a tight rectangle. On a scan, Location reads that stored data to find three
 * reference points through FinderPattern or FinderImage. It then warps the scan so those points
 * land on the template anchors. Compute then scores a region's darkness. The Graph objects are the
 * shared state, so the template data must be recorded before Location runs.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Scan.Core.Control;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Scan.Core
{
    public static class ImageProcessing
    {
        /// <summary>
        /// Thresholds the shape's region and collects every black pixel as (column, row). MinSquare
        /// fits a least-squares line through those points, and src is rotated in place by the
        /// resulting angle about the whole image's centre, with exposed corners filled white. The
        /// points are region-local, which does not affect the slope. A mark that rises one row
        /// every 100 columns gives slope 0.01, or about 0.57 degrees.
        /// </summary>
        public static void CorrectImage(Image<Gray, byte> src, Graph shape, double threshold)
        {
            var region = new Mat(src.Mat, shape.Rectangle);
            var binary = new Mat();
            var darkPoints = new List<PointF>();
            CvInvoke.Threshold(region, binary, threshold, 255.0, ThresholdType.Binary);
            using (Image<Gray, byte> image = binary.ToImage<Gray, byte>(false))
            {
                for (int i = 0; i < binary.Height; i++)
                {
                    for (int j = 0; j < binary.Width; j++)
                    {
                        if (image.Data[i, j, 0] == 0)
                        {
                            darkPoints.Add(new PointF(j, i));
                        }
                    }
                }
            }
            double rotation = MinSquare(darkPoints);
            var rotationMatrix = new Mat();
            region.Dispose();
            binary.Dispose();
            // Without dark pixels, or with all of them in one column, no slope can be fitted, and
            // the page is left as it is.
            if (double.IsNaN(rotation))
            {
                rotationMatrix.Dispose();
                return;
            }
            CvInvoke.GetRotationMatrix2D(new PointF(Convert.ToSingle(src.Width) / 2f, Convert.ToSingle(src.Height) / 2f), rotation, 1.0, rotationMatrix);
            CvInvoke.WarpAffine(src, src, rotationMatrix, src.Size, Inter.Cubic, Warp.FillOutliers, BorderType.Constant, new MCvScalar(255.0));
            rotationMatrix.Dispose();
        }

        /// <summary>
        /// For each shape, thresholds its region at 150 and dilates the white areas with a 5x5
        /// cross, which thins dark strokes. It then looks at contours that have a parent in the
        /// contour tree. The first such contour whose rotated bounding box exceeds square in area
        /// becomes the anchor, stored in full-image coordinates. Square stores the contour's own
        /// area, and Contour is kept for later shape matching. On the first shape with no match, a
        /// message is shown and false is returned. Earlier shapes keep their new values, and later
        /// shapes are left untouched.
        /// </summary>
        public static bool FindShapeAnchor(Image<Gray, byte> src, Graph[] shapes, float square = 100f)
        {
            for (int i = 0; i < shapes.Length; i++)
            {
                var anchor = PointF.Empty;
                var rectangle = shapes[i].Rectangle;
                var image = new Mat(src.Mat, rectangle).Clone();
                var contours = new Emgu.CV.Util.VectorOfVectorOfPoint();
                CvInvoke.Threshold(image, image, 150.0, 255.0, ThresholdType.Binary);
                var kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new Size(5, 5), new Point(-1, -1));
                CvInvoke.Dilate(image, image, kernel, new Point(-1, -1), 1, BorderType.Default, new MCvScalar(0.0, 0.0, 0.0));
                CvInvoke.FindContours(image, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple, default(Point));
                int[,] hierarchy = CvInvoke.FindContourTree(image, contours, ChainApproxMethod.ChainApproxSimple, default(Point));
                image.Dispose();
                kernel.Dispose();
                for (int j = 0; j < contours.Size; j++)
                {
                    if (hierarchy[j, 3] >= 0)
                    {
                        var rotatedRect = CvInvoke.MinAreaRect(contours[j]);
                        if (rotatedRect.Size.Height * rotatedRect.Size.Width > square)
                        {
                            anchor = new PointF(rectangle.X + rotatedRect.Center.X, rectangle.Y + rotatedRect.Center.Y);
                            shapes[i].Anchor = anchor;
                            shapes[i].Flag = anchor;
                            shapes[i].Square = Convert.ToSingle(CvInvoke.ContourArea(contours[j], false));
                            shapes[i].Contour = contours[j];
                            break;
                        }
                    }
                }
                if (anchor.IsEmpty)
                {
                    MessageBox.Show("特征元素" + shapes[i].Property.Index + "未找到定位特征！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Anchors each image-type graph at its rectangle centre using integer division, so a width
        /// of 41 at X 100 gives 120. It also stores the region's binarized pixels for FinderImage.
        /// It always returns true.
        /// </summary>
        public static bool FindImageAnchor(Image<Gray, byte> src, IEnumerable<Graph> shapes, int pointLocateMinGray)
        {
            foreach (Graph graph in shapes)
            {
                var rectangle = graph.Rectangle;
                graph.Anchor = new PointF(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
                graph.ImageBase64 = GetImageString(src, graph, pointLocateMinGray);
                graph.Flag = graph.Anchor;
            }
            return true;
        }

        /// <summary>
        /// Runs Canny edge detection on the region, merges the points of all external contours and
        /// takes their bounding box. The box is shrunk by one pixel on each side and offset into
        /// full-image coordinates. For example, a box of (5,6,40,30) in a region at (100,200)
        /// becomes (106,207,38,28).
        /// </summary>
        public static void FindBoundary(Image<Gray, byte> src, Graph shape)
        {
            var rectangle = shape.Rectangle;
            var mat = new Mat(src.Mat, rectangle).Clone();

            var contours = new Emgu.CV.Util.VectorOfVectorOfPoint();
            var points = new List<Point>();
            CvInvoke.Canny(mat, mat, 120.0, 180.0, 3, false);
            CvInvoke.FindContours(mat, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple, default(Point));
            mat.Dispose();
            for (int i = 0; i < contours.Size; i++)
            {
                points.AddRange(contours[i].ToArray());
            }
            var bounds = CvInvoke.BoundingRectangle(new Emgu.CV.Util.VectorOfPoint(points.ToArray()));
            shape.RectangleF = new Rectangle(rectangle.X + bounds.X + 1, rectangle.Y + bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
        }

        /// <summary>
        /// Returns "code:message", where 0 means success and negative codes name the failed step.
        /// Only the first three graphs are used. Each is located in the scan, and an affine
        /// transform maps the found points onto the template anchors. The warped result, of
        /// template size, replaces src through the ref parameter.
        /// </summary>
        public static string Location(ref Image<Gray, byte> src, Graph[] graphs, Size size, float ratio, float minRatio, float maxRatio, float picLocateMinMatch, int pointLocateMinGray, Graph[] graphOuts)
        {
            // Compares width/height ratios. A 2480x3508 template (about 0.707) and a 2500x3600
            // scan (about 0.694) differ by about 0.013, which must not exceed ratio.
            float sizeRatio = size.Width / (float)size.Height;
            float srcRatio = src.Width / (float)src.Height;
            if (Math.Abs(sizeRatio - srcRatio) > ratio)
            {
                return "-1:图像长宽比异常";
            }
            if (graphs.Length < 3)
            {
                return "-2:定位元素少于3个";
            }
            var pointRegions = new Rectangle[3];
            var imageRegions = new Rectangle[3];
            for (int i = 0; i < 3; i++)
            {
                // Each search rectangle is clipped to the scan's bounds, so a search area entirely
                // outside the image fails here rather than later.
                var rectangle = new RectangleF(new PointF(0f, 0f), src.Size);
                if (graphs[i].Type == "LocationPoint")
                {
                    rectangle.Intersect(graphs[i].RectangleF);
                    if (rectangle.IsEmpty)
                    {
                        return "-3:识别区域[超出]目标图形范围,在定位点" + graphs[i].Property.Index;
                    }
                    pointRegions[i] = Rectangle.Round(rectangle);
                }
                else
                {
                    rectangle.Intersect(graphOuts[i].RectangleF);
                    // Image references are searched within graphOuts[i]. The clipped area must be
                    // at least the graph's Width and Height, or there is no room for the template
                    // to slide over it.
                    if (rectangle.IsEmpty || rectangle.Width < graphs[i].Width || rectangle.Height < graphs[i].Height)
                    {
                        return "-3:识别区域[超出]目标图像范围,在定位点" + graphs[i].Property.Index;
                    }
                    imageRegions[i] = Rectangle.Round(rectangle);
                }
            }
            var found = new PointF[3];
            // A point that cannot be found stops the whole alignment, because the affine transform
            // needs all three pairs.
            for (int j = 0; j < 3; j++)
            {
                if (graphs[j].Type == "LocationPoint")
                {
                    found[j] = FinderPattern(src, graphs[j], pointRegions[j], minRatio, maxRatio, pointLocateMinGray);
                }
                else
                {
                    double max;
                    found[j] = FinderImage(src, graphs[j], graphOuts[j], imageRegions[j], picLocateMinMatch, pointLocateMinGray, out max);
                }
                if (found[j].IsEmpty)
                {
                    return "-4:未找到定位点" + graphs[j].Property.Index;
                }
            }
            // Order matters: found[k] is mapped onto anchors[k], so both arrays follow the order
            // of graphs.
            var anchors = new[]
            {
                graphs[0].Anchor,
                graphs[1].Anchor,
                graphs[2].Anchor
            };
            var affineTransform = CvInvoke.GetAffineTransform(found, anchors);
            var image = new Image<Gray, byte>(size);
            CvInvoke.WarpAffine(src, image, affineTransform, size, Inter.Cubic, Warp.FillOutliers, BorderType.Constant, new MCvScalar(255.0));
            affineTransform.Dispose();
            src = image;
            return "0:完成";
        }

        /// <summary>
        /// Turns mean brightness into a darkness score. A white region (mean 255) gives -1, a black
        /// one gives 254, and a mean of 200 gives 54.
        /// </summary>
        public static int Compute(Image<Gray, byte> src, Rectangle region)
        {
            var image = new Mat(src.Mat, region).Clone();
            var mean = CvInvoke.Mean(image, null);
            image.Dispose();
            return Convert.ToInt32(255.0 - mean.V0 - 1.0);
        }

        /// <summary>
        /// Least-squares slope of y on x, computed as (nΣxy − ΣxΣy) / (nΣx² − (Σx)²) and returned
        /// as an angle in degrees. For points (0,0), (1,1) and (2,2), the sums are Σx=3, Σy=3,
        /// Σxy=5 and Σx²=5, so the slope is (15−9)/(15−9)=1, or 45°. An empty set gives 0/0, which
        /// is NaN.
        /// </summary>
        private static double MinSquare(ICollection<PointF> points)
        {
            double sumXX = 0.0;
            double sumX = 0.0;
            double sumY = 0.0;
            double sumXY = 0.0;
            double count = points.Count;
            foreach (PointF pointF in points)
            {
                sumX += pointF.X;
                sumY += pointF.Y;
                sumXY += pointF.X * pointF.Y;
                sumXX += Math.Pow(pointF.X, 2.0);
            }
            double slope = (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
            return Math.Atan(slope) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Serializes the thresholded region row by row, with '1' for white and '0' for dark,
        /// followed by "|width,height". A 2x2 region with a white top row gives "1100|2,2".
        /// FinderImage parses exactly this layout.
        /// </summary>
        private static string GetImageString(Image<Gray, byte> src, Graph graph, int pointLocateMinGray)
        {
            var mat = new Mat(src.Mat, graph.Rectangle).Clone();
            CvInvoke.Threshold(mat, mat, pointLocateMinGray, 255.0, ThresholdType.Binary);
            using (Image<Gray, byte> image = mat.ToImage<Gray, byte>(false))
            {
                var stringBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < mat.Height; i++)
                {
                    for (int j = 0; j < mat.Width; j++)
                    {
                        stringBuilder.Append((image.Data[i, j, 0] == 255) ? "1" : "0");
                    }
                }
                stringBuilder.Append("|" + mat.Width.ToString() + "," + mat.Height.ToString());
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Binarizes the search area with pointLocateMinGray and dilates it with a 3x3 cross. It
        /// then tests contours that have a parent. A contour is accepted if its rotated-box area
        /// divided by the stored Square lies strictly between the two ratios, and its Hu-moment
        /// distance to the stored contour is at most 0.1. Without a stored contour the distance
        /// defaults to 0.01, so only area decides. For example, with Square 400, a 20x22 box gives
        /// a ratio of 1.1. The first accepted contour's centre is returned in full-image
        /// coordinates. Otherwise Flag is cleared and PointF.Empty signals failure.
        /// </summary>
        private static PointF FinderPattern(Image<Gray, byte> src, Graph graph, Rectangle location, float minSquareRatio, float maxSquareRatio, int pointLocateMinGray)
        {
            var image = new Mat(src.Mat, location).Clone();
            var contours = new Emgu.CV.Util.VectorOfVectorOfPoint();
            CvInvoke.Threshold(image, image, pointLocateMinGray, 255.0, ThresholdType.Binary);
            var kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new Size(3, 3), new Point(-1, -1));
            CvInvoke.Dilate(image, image, kernel, new Point(-1, -1), 1, BorderType.Default, new MCvScalar(0.0, 0.0, 0.0));
            int[,] hierarchy = CvInvoke.FindContourTree(image, contours, ChainApproxMethod.ChainApproxSimple, default(Point));
            image.Dispose();
            kernel.Dispose();
            for (int i = 0; i < contours.Size; i++)
            {
                if (hierarchy[i, 3] >= 0)
                {
                    var rotatedRect = CvInvoke.MinAreaRect(contours[i]);
                    float areaRatio = rotatedRect.Size.Height * rotatedRect.Size.Width / graph.Square;
                    double shapeDistance = 0.01;
                    if (graph.Contour != null)
                    {
                        shapeDistance = CvInvoke.MatchShapes(graph.Contour, contours[i], ContoursMatchType.I1, 0.0);
                    }
                    if (areaRatio > minSquareRatio && areaRatio < maxSquareRatio && shapeDistance <= 0.1)
                    {
                        float x = location.X + rotatedRect.Center.X;
                        float y = location.Y + rotatedRect.Center.Y;
                        graph.Flag = graph.Anchor;
                        return new PointF(x, y);
                    }
                }
            }
            graph.Flag = PointF.Empty;
            return PointF.Empty;
        }

        /// <summary>
        /// Rebuilds the binary template from the string made by GetImageString, thresholding the
        /// search area the same way. It then runs normalized correlation matching. The best score
        /// is reported through max even on failure. A match must be strictly above matchRatio, and
        /// the result is the centre of the matched window. For example, a region at (50,60), a best
        /// position of (10,5) and a 40x20 template give (80,75).
        /// </summary>
        public static PointF FinderImage(Image<Gray, byte> src, Graph graph, Graph graphOut, Rectangle matchRect, double matchRatio, int pointLocateMinGray, out double max)
        {
            string imageBase = graph.ImageBase64;
            var image = new Mat(src.Mat, matchRect).Clone();
            char[] pixels = imageBase.Split('|')[0].ToCharArray();
            var size = imageBase.Split('|')[1];
            int width = Convert.ToInt32(size.Split(',')[0]);
            int height = Convert.ToInt32(size.Split(',')[1]);
            var template = new Image<Gray, byte>(width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // i * width + j follows the row-major order in which GetImageString wrote the
                    // pixels.
                    template.Data[i, j, 0] = (byte)((pixels[i * width + j] == '1') ? 255 : 0);
                }
            }
            var matches = new Mat();
            CvInvoke.Threshold(image, image, pointLocateMinGray, 255.0, ThresholdType.Binary);
            CvInvoke.MatchTemplate(image, template, matches, TemplateMatchingType.CcoeffNormed);
            double minValue = 0.0;
            double maxValue = 0.0;
            var minLocation = default(Point);
            var maxLocation = default(Point);
            CvInvoke.MinMaxLoc(matches, ref minValue, ref maxValue, ref minLocation, ref maxLocation, null);
            max = maxValue;
            image.Dispose();
            template.Dispose();
            matches.Dispose();
            if (matchRatio < maxValue)
            {
                float x = matchRect.X + maxLocation.X + width / 2f;
                float y = matchRect.Y + maxLocation.Y + height / 2f;
                graphOut.Flag = graph.Anchor;
                return new PointF(x, y);
            }
            graphOut.Flag = PointF.Empty;
            return PointF.Empty;
        }

        private static readonly Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(-1, -1));
    }
}
