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
        /// Estimates page skew from the dark pixels inside the shape's rectangle, then rotates the
        /// whole source image in place about its centre.
        /// </summary>
        public static void CorrectImage(Image<Gray, byte> src, Graph shape, double threshold)
        {
            var mat = new Mat(src.Mat, shape.Rectangle);
            var mat2 = new Mat();
            var list = new List<PointF>();
            CvInvoke.Threshold(mat, mat2, threshold, 255.0, ThresholdType.Binary);
            using (Image<Gray, byte> image = mat2.ToImage<Gray, byte>(false))
            {
                for (int i = 0; i < mat2.Height; i++)
                {
                    for (int j = 0; j < mat2.Width; j++)
                    {
                        // After binary thresholding, zero marks a pixel at or below the threshold,
                        // so only dark pixels feed the line fit.
                        if (image.Data[i, j, 0] == 0)
                        {
                            list.Add(new PointF(j, i));
                        }
                    }
                }
            }
            double rotation = MinSquare(list);
            var mat3 = new Mat();
            mat.Dispose();
            mat2.Dispose();
            // Without dark pixels, or with all of them in one column, no slope can be fitted, and
            // the page is left as it is.
            if (double.IsNaN(rotation))
            {
                mat3.Dispose();
                return;
            }
            // The rotation centre is the centre of the full image, not of the sampled rectangle,
            // so the fitted angle is applied page-wide.
            CvInvoke.GetRotationMatrix2D(new PointF(Convert.ToSingle(src.Width) / 2f, Convert.ToSingle(src.Height) / 2f), rotation, 1.0, mat3);
            CvInvoke.WarpAffine(src, src, mat3, src.Size, Inter.Cubic, Warp.FillOutliers, BorderType.Constant, new MCvScalar(255.0));
            mat3.Dispose();
        }

        /// <summary>
        /// Every shape must yield an anchor. The first shape without one shows a message and stops
        /// the search, leaving earlier shapes already updated.
        /// </summary>
        public static bool FindShapeAnchor(Image<Gray, byte> src, Graph[] shapes, float square = 100f)
        {
            for (int i = 0; i < shapes.Length; i++)
            {
                var empty = PointF.Empty;
                var rectangle = shapes[i].Rectangle;
                var image = new Mat(src.Mat, rectangle).Clone();
                var vectorOfVectorOfPoint = new Emgu.CV.Util.VectorOfVectorOfPoint();
                CvInvoke.Threshold(image, image, 150.0, 255.0, ThresholdType.Binary);
                var kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new Size(5, 5), new Point(-1, -1));
                CvInvoke.Dilate(image, image, kernel, new Point(-1, -1), 1, BorderType.Default, new MCvScalar(0.0, 0.0, 0.0));
                CvInvoke.FindContours(image, vectorOfVectorOfPoint, null, RetrType.External, ChainApproxMethod.ChainApproxSimple, default(Point));
                int[,] array = CvInvoke.FindContourTree(image, vectorOfVectorOfPoint, ChainApproxMethod.ChainApproxSimple, default(Point));
                image.Dispose();
                kernel.Dispose();
                for (int j = 0; j < vectorOfVectorOfPoint.Size; j++)
                {
                    // Column 3 of the contour tree is the parent index, so only contours nested
                    // inside another contour are considered.
                    if (array[j, 3] >= 0)
                    {
                        var rotatedRect = CvInvoke.MinAreaRect(vectorOfVectorOfPoint[j]);
                        // The minimum-area check rejects specks. With the default square of 100, a
                        // 10 by 10 box fails because the comparison is strict.
                        if (rotatedRect.Size.Height * rotatedRect.Size.Width > square)
                        {
                            // Rectangle-relative centres are offset by the crop origin to give
                            // page coordinates.
                            empty = new PointF(rectangle.X + rotatedRect.Center.X, rectangle.Y + rotatedRect.Center.Y);
                            shapes[i].Anchor = empty;
                            shapes[i].Flag = empty;
                            shapes[i].Square = Convert.ToSingle(CvInvoke.ContourArea(vectorOfVectorOfPoint[j], false));
                            shapes[i].Contour = vectorOfVectorOfPoint[j];
                            break;
                        }
                    }
                }
                // An anchor that falls exactly at (0,0) is also treated as not found.
                if (empty.IsEmpty)
                {
                    MessageBox.Show("特征元素" + shapes[i].Property.Index + "未找到定位特征！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;
        }

        public static bool FindImageAnchor(Image<Gray, byte> src, IEnumerable<Graph> shapes, int pointLocateMinGray)
        {
            foreach (Graph graph in shapes)
            {
                var rectangle = graph.Rectangle;
                // Integer division: a 15 by 9 rectangle at (10,20) gives an anchor of (17,24).
                graph.Anchor = new PointF(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
                graph.ImageBase64 = GetImageString(src, graph, pointLocateMinGray);
                graph.Flag = graph.Anchor;
            }
            return true;
        }

        public static void FindBoundary(Image<Gray, byte> src, Graph shape)
        {
            var rectangle = shape.Rectangle;
            var mat = new Mat(src.Mat, rectangle).Clone();

            var vectorOfVectorOfPoint = new Emgu.CV.Util.VectorOfVectorOfPoint();
            var list = new List<Point>();
            CvInvoke.Canny(mat, mat, 120.0, 180.0, 3, false);
            CvInvoke.FindContours(mat, vectorOfVectorOfPoint, null, RetrType.External, ChainApproxMethod.ChainApproxSimple, default(Point));
            mat.Dispose();
            for (int i = 0; i < vectorOfVectorOfPoint.Size; i++)
            {
                list.AddRange(vectorOfVectorOfPoint[i].ToArray());
            }
            var rectangle2 = CvInvoke.BoundingRectangle(new Emgu.CV.Util.VectorOfPoint(list.ToArray()));
            // The one-pixel inset on every side trims the edge detected by Canny, so the stored
            // rectangle lies just inside the boundary.
            var rectangle3 = new Rectangle(rectangle.X + rectangle2.X + 1, rectangle.Y + rectangle2.Y + 1, rectangle2.Width - 2, rectangle2.Height - 2);
            shape.RectangleF = rectangle3;
        }

        /// <summary>
        /// Returns a code-prefixed status string, with "0:" on success. On success src is replaced
        /// by an image of the given size, warped so the three found marks land on their stored
        /// anchors.
        /// </summary>
        public static string Location(ref Image<Gray, byte> src, Graph[] graphs, Size size, float ratio, float minRatio, float maxRatio, float picLocateMinMatch, int pointLocateMinGray, Graph[] graphOuts)
        {
            float num = size.Width / (float)size.Height;
            float num2 = src.Width / (float)src.Height;
            // Aspect ratios are compared as width over height. For example, 0.707 against 0.75
            // differs by 0.043, which passes only when ratio is at least that.
            if (Math.Abs(num - num2) > ratio)
            {
                return "-1:图像长宽比异常";
            }
            if (graphs.Length < 3)
            {
                return "-2:定位元素少于3个";
            }
            var array = new Rectangle[3];
            var array2 = new Rectangle[3];
            // Only the first three graphs are used. Point marks search their own rectangle, while
            // image marks search the matching graphOuts entry, which must be large enough to hold
            // the template.
            for (int i = 0; i < 3; i++)
            {
                var rectangle = new RectangleF(new PointF(0f, 0f), src.Size);
                if (graphs[i].Type == "LocationPoint")
                {
                    rectangle.Intersect(graphs[i].RectangleF);
                    if (rectangle.IsEmpty)
                    {
                        return "-3:识别区域[超出]目标图形范围,在定位点" + graphs[i].Property.Index;
                    }
                    array[i] = Rectangle.Round(rectangle);
                }
                else
                {
                    rectangle.Intersect(graphOuts[i].RectangleF);
                    if (rectangle.IsEmpty || rectangle.Width < graphs[i].Width || rectangle.Height < graphs[i].Height)
                    {
                        return "-3:识别区域[超出]目标图像范围,在定位点" + graphs[i].Property.Index;
                    }
                    array2[i] = Rectangle.Round(rectangle);
                }
            }
            var array3 = new PointF[3];
            for (int j = 0; j < 3; j++)
            {
                if (graphs[j].Type == "LocationPoint")
                {
                    array3[j] = FinderPattern(src, graphs[j], array[j], minRatio, maxRatio, pointLocateMinGray);
                }
                else
                {
                    double num3;
                    array3[j] = FinderImage(src, graphs[j], graphOuts[j], array2[j], picLocateMinMatch, pointLocateMinGray, out num3);
                }
                if (array3[j].IsEmpty)
                {
                    return "-4:未找到定位点" + graphs[j].Property.Index;
                }
            }
            var src2 = new[]
            {
                graphs[0].Anchor,
                graphs[1].Anchor,
                graphs[2].Anchor
            };
            // The order matters: the i-th found point maps to the i-th graph's anchor, so both
            // arrays must list the marks in the same sequence.
            var affineTransform = CvInvoke.GetAffineTransform(array3, src2);
            var image = new Image<Gray, byte>(size);
            CvInvoke.WarpAffine(src, image, affineTransform, size, Inter.Cubic, Warp.FillOutliers, BorderType.Constant, new MCvScalar(255.0));
            affineTransform.Dispose();
            src = image;
            return "0:完成";
        }

        public static int Compute(Image<Gray, byte> src, Rectangle region)
        {
            var image = new Mat(src.Mat, region).Clone();
            var mCvScalar = CvInvoke.Mean(image, null);
            image.Dispose();
            // Converts mean brightness into darkness. Pure black gives 254 and pure white gives
            // -1.
            return Convert.ToInt32(255.0 - mCvScalar.V0 - 1.0);
        }

        /// <summary>
        /// Least-squares slope of y on x, returned in degrees. The result is undefined when all
        /// points share one x value, or when the collection is empty.
        /// </summary>
        private static double MinSquare(ICollection<PointF> points)
        {
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 0.0;
            double count = points.Count;
            foreach (PointF pointF in points)
            {
                num2 += pointF.X;
                num3 += pointF.Y;
                num4 += pointF.X * pointF.Y;
                num += Math.Pow(pointF.X, 2.0);
            }
            double num5 = (count * num4 - num2 * num3) / (count * num - num2 * num2);
            return Math.Atan(num5) * 180.0 / 3.1415926535897931;
        }

        /// <summary>
        /// Serialises the thresholded region row by row as '1' for white and '0' for black,
        /// followed by "|width,height". FinderImage reads this format back.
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

        private static PointF FinderPattern(Image<Gray, byte> src, Graph graph, Rectangle location, float minSquareRatio, float maxSquareRatio, int pointLocateMinGray)
        {
            var image = new Mat(src.Mat, location).Clone();
            var vectorOfVectorOfPoint = new Emgu.CV.Util.VectorOfVectorOfPoint();
            CvInvoke.Threshold(image, image, pointLocateMinGray, 255.0, ThresholdType.Binary);
            var kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new Size(3, 3), new Point(-1, -1));
            CvInvoke.Dilate(image, image, kernel, new Point(-1, -1), 1, BorderType.Default, new MCvScalar(0.0, 0.0, 0.0));
            int[,] array = CvInvoke.FindContourTree(image, vectorOfVectorOfPoint, ChainApproxMethod.ChainApproxSimple, default(Point));
            image.Dispose();
            kernel.Dispose();
            for (int i = 0; i < vectorOfVectorOfPoint.Size; i++)
            {
                if (array[i, 3] >= 0)
                {
                    var rotatedRect = CvInvoke.MinAreaRect(vectorOfVectorOfPoint[i]);
                    // Area is compared as a ratio to the reference contour area saved by
                    // FindShapeAnchor, so it must have run first.
                    float num = rotatedRect.Size.Height * rotatedRect.Size.Width / graph.Square;
                    double num2 = 0.01;
                    // Without a stored contour, shape similarity defaults to 0.01, which always
                    // passes the 0.1 limit, so only area is checked.
                    if (graph.Contour != null)
                    {
                        num2 = CvInvoke.MatchShapes(graph.Contour, vectorOfVectorOfPoint[i], ContoursMatchType.I1, 0.0);
                    }
                    if (num > minSquareRatio && num < maxSquareRatio && num2 <= 0.1)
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

        public static PointF FinderImage(Image<Gray, byte> src, Graph graph, Graph graphOut, Rectangle matchRect, double matchRatio, int pointLocateMinGray, out double max)
        {
            string imageBase = graph.ImageBase64;
            var image = new Mat(src.Mat, matchRect).Clone();
            // Rebuilds the template from the serialised string. Its length must be at least width
            // times height.
            char[] array = imageBase.Split('|')[0].ToCharArray();
            var strArray = imageBase.Split('|')[1];
            int num = Convert.ToInt32(strArray.Split(',')[0]);
            int num2 = Convert.ToInt32(strArray.Split(',')[1]);
            var image2 = new Image<Gray, byte>(num, num2);
            for (int i = 0; i < num2; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    image2.Data[i, j, 0] = (byte)((array[i * num + j] == '1') ? 255 : 0);
                }
            }
            var mat = new Mat();
            CvInvoke.Threshold(image, image, pointLocateMinGray, 255.0, ThresholdType.Binary);
            // The search region must be at least as large as the template, which Location enforces
            // before calling this.
            CvInvoke.MatchTemplate(image, image2, mat, TemplateMatchingType.CcoeffNormed);
            double num3 = 0.0;
            double num4 = 0.0;
            var point = default(Point);
            var point2 = default(Point);
            CvInvoke.MinMaxLoc(mat, ref num3, ref num4, ref point, ref point2, null);
            max = num4;
            image.Dispose();
            image2.Dispose();
            mat.Dispose();
            if (matchRatio < num4)
            {
                // MinMaxLoc gives the template's top-left corner, so half its size is added to
                // return the centre in page coordinates.
                float num5 = matchRect.X + point2.X + num / 2f;
                float num6 = matchRect.Y + point2.Y + num2 / 2f;
                var pointF = new PointF(num5, num6);
                graphOut.Flag = graph.Anchor;
                return pointF;
            }
            graphOut.Flag = PointF.Empty;
            return PointF.Empty;
        }

        private static readonly Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(-1, -1));
    }
}
