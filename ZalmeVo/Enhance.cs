/*
 * Estimates how far a photographed page or frame is tilted, rotates a downscaled copy upright and
 * finds the rectangle bounded by its long horizontal and vertical edges, then maps that rectangle
 * back to original-pixel terms. Job drives the pipeline: ScaleImage shrinks the input and sets the
 * static div, GetInclineAngle picks the dominant line direction from sine buckets built by
 * GetBucketMax, ChangeInclineAngle rotates onto a larger canvas and records the canvas margins,
 * and GetLines/GetCornerPoints take the extreme edge coordinates. State is shared through statics
 * (div, move_w, move_h and both bucket dictionaries), so the steps must run in that order.
 */
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ZalmeVo
{
    public class Enhance
    {
        private string absolutePath = @"d:\aa\cc5c.jpg";
        /// <summary>
        /// Margins added on each side when ChangeInclineAngle enlarges the canvas; GetCornerPoints
        /// reads them as the fallback edge when no line was found on an axis.
        /// </summary>
        public static int move_h = 0;
        public static int move_w = 0;
        /// <summary>
        /// Approximation of pi used for the Hough angle step and the asin-to-degrees conversion,
        /// while ChangeInclineAngle uses Math.PI.
        /// </summary>
        private static double PI = 3.1415926;
        /// <summary>
        /// Shared by all instances and cleared at the start of every GetInclineAngle call; buckets2
        /// holds the same sines grouped with a half-bucket offset.
        /// </summary>
        private static Dictionary<double, List<double>> buckets1 = new Dictionary<double, List<double>>();
        private static Dictionary<double, List<double>> buckets2 = new Dictionary<double, List<double>>();

        // 画面缩放比例
        public static int div = 5;

        /// <summary>
        /// Rotated, scaled image built by Job; GetLines then overwrites it in place with the
        /// binarized edge map.
        /// </summary>
        private Mat scalerotateimg;
        /// <summary>
        /// Assigned only by the path overload of ScaleImage.
        /// </summary>
        private Mat sourceimage;

        /// <summary>
        /// Debug routine that scales a file to a longest side of at least 400 and logs the
        /// estimated angle and the time taken.
        /// </summary>
        private void RectCorrect(string absolutePath)
        {
            Mat sourceimage = ScaleImage(absolutePath, 400);
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            double angle = GetInclineAngle(sourceimage);
            stopWatch.Stop();
            Console.WriteLine("inclineangle" + angle.ToString());
            Console.WriteLine($"Method took {stopWatch.ElapsedMilliseconds} ms to run.");
            stopWatch.Stop();
            Console.WriteLine($"Method took {stopWatch.ElapsedMilliseconds} ms to run.");
        }

        /// <summary>
        /// Fills imagedatas with the rotation to apply and the detected rectangle, plus the scale
        /// and padding that fit that rectangle back into the original pixel size; x1..y2 stay in
        /// scaled, rotated coordinates.
        /// </summary>
        public void Job(BitmapSource bitmapSource, out Imagedatas imagedatas)
        {
            Mat originImg = BitmapSourceConverter.ToMat(bitmapSource);
            Mat sourceimage = ScaleImage(originImg);
            imagedatas = new Imagedatas();
            double inclineAngle = GetInclineAngle(sourceimage);
            // Turns the near-vertical angle into a small tilt, e.g. -84.26 gives -90 - (-84.26) =
            // -5.74, 84.27 gives 5.73, and the 90 returned when no lines are found gives 0.
            imagedatas.angle = inclineAngle > 0 ? 90 - GetInclineAngle(sourceimage) : -90 - GetInclineAngle(sourceimage);
            // ChangeInclineAngle must run before GetLines because it sets move_w and move_h, which
            // GetCornerPoints uses as its fallback edges.
            ChangeInclineAngle(sourceimage, out scalerotateimg, imagedatas.angle);
            GetLines(scalerotateimg, out PointXY lefttop, out PointXY rightbtom);
            imagedatas.x1 = lefttop.X;
            imagedatas.y1 = lefttop.Y;
            imagedatas.x2 = rightbtom.X;
            imagedatas.y2 = rightbtom.Y;

            // Multiplying the rectangle width by div converts it back to original pixels; e.g.
            // 2000 px wide, div 4, x2-x1 = 400 gives 2000 / 400 / 4 = 1.25.
            double sw = bitmapSource.PixelWidth / (imagedatas.x2 - imagedatas.x1) / div;
            double sh = bitmapSource.PixelHeight / (imagedatas.y2 - imagedatas.y1) / div;
            // The smaller factor is used so the scaled rectangle fits along both axes; the other
            // axis gets equal padding on both sides.
            if (sw > sh)
            {
                imagedatas.sacle = sh;
                imagedatas.top = 0;
                imagedatas.bottom = 0;
                // E.g. width 2000, rectangle width 400, div 4, sh 1.1 gives (2000 - 1760) / 2 =
                // 120 on each side.
                imagedatas.left = (bitmapSource.PixelWidth - (imagedatas.x2 - imagedatas.x1) * div * sh) / 2;
                imagedatas.right = imagedatas.left;
            }
            else
            {
                imagedatas.sacle = sw;
                imagedatas.top = (bitmapSource.PixelHeight - (imagedatas.y2 - imagedatas.y1) * div * sw) / 2;
                imagedatas.bottom = imagedatas.top;
                imagedatas.left = 0;
                imagedatas.right = 0;
            }

            // Offset from the rectangle's centre, in original pixels, to the image centre; e.g.
            // width 2000, x1 100, x2 500, div 4 gives 1000 - 1200 = -200.
            imagedatas.center_x = bitmapSource.PixelWidth / 2 - (imagedatas.x1 + imagedatas.x2) * div / 2;
            imagedatas.center_y = bitmapSource.PixelHeight / 2 - (imagedatas.y1 + imagedatas.y2) * div / 2;
            imagedatas.w = bitmapSource.PixelWidth;
            imagedatas.h = bitmapSource.PixelHeight;
        }

        /// <summary>
        /// 取直线最左上边和最右下边的点
        /// </summary>
        /// <param name="src"></param>
        private void GetLines(Mat src, out PointXY lefttop, out PointXY rightbtom)
        {
            // Every step writes back into src, so the caller's Mat ends up as an edge map.
            Cv2.CvtColor(src, src, ColorConversionCodes.BGR2GRAY);
            Cv2.Threshold(src, src, 100, 255, ThresholdTypes.Binary);
            Mat element = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(2, 2));
            Cv2.MorphologyEx(src, src, MorphTypes.Open, element, new Point(-1, -1), 1);
            Cv2.MorphologyEx(src, src, MorphTypes.Dilate, element);
            Cv2.Canny(src, src, 100, 250);
            // Keeps segments of at least 40 px, joining gaps up to 10 px, that collect at least 40
            // votes at 1 px and 1 degree resolution.
            List<LineSegmentPoint> lineSegmentPoints = Cv2.HoughLinesP(src, 1, PI / 180, 40, 40, 10).ToList();
            for (int i = 0; i < lineSegmentPoints.Count; i++)
            {
                // The lines are drawn only after detection, so they do not affect the points
                // found.
                Cv2.Line(src, lineSegmentPoints[i].P1, lineSegmentPoints[i].P2, Scalar.RandomColor(), 3, LineTypes.Link8);
                Console.WriteLine("lineSegmentPoint" + i.ToString() + lineSegmentPoints[i].ToString());
            }

            lefttop = new PointXY(0, 0);
            rightbtom = new PointXY(0, 0);
            GetCornerPoints(lineSegmentPoints, src.Size(), out lefttop, out rightbtom);
            Console.WriteLine("pointlefttop" + lefttop?.ToString());
            Console.WriteLine("pointrightbot" + rightbtom?.ToString());
        }

        /// <summary>
        /// 取直线最左上边和最右下边的点
        /// </summary>
        private void GetCornerPoints(List<LineSegmentPoint> lineSegments , OpenCvSharp.Size size, out PointXY lefttop, out PointXY rightbtom)
        {
            // MaxValue and 0 act as "not found" markers that the checks at the end of the method
            // test.
            lefttop = new PointXY(double.MaxValue, double.MaxValue);
            rightbtom = new PointXY(0, 0);
            for (int i = 0; i < lineSegments.Count; i++)
            {
                // Segments whose ends differ by under 20 px in X count as vertical edges and
                // supply the X bounds; a short segment can pass both this test and the horizontal
                // one.
                if (Math.Abs(lineSegments[i].P1.X- lineSegments[i].P2.X)<20) 
                { 
                    if (lineSegments[i].P2.X < lefttop.X) { lefttop.X = lineSegments[i].P2.X; }
                    if (lineSegments[i].P1.X < lefttop.X) { lefttop.X = lineSegments[i].P1.X; }
                }
                if (Math.Abs(lineSegments[i].P1.X - lineSegments[i].P2.X) < 20)
                {
                    if (lineSegments[i].P2.X > rightbtom.X) { rightbtom.X = lineSegments[i].P2.X; }
                    if (lineSegments[i].P1.X > rightbtom.X) { rightbtom.X = lineSegments[i].P1.X; }
                }

                // Segments whose ends differ by under 20 px in Y count as horizontal edges and
                // supply the Y bounds.
                if (Math.Abs(lineSegments[i].P1.Y - lineSegments[i].P2.Y) < 20)
                {
                    if (lineSegments[i].P2.Y < lefttop.Y) { lefttop.Y = lineSegments[i].P2.Y; }
                    if (lineSegments[i].P1.Y < lefttop.Y) { lefttop.Y = lineSegments[i].P1.Y; }
                }
                if (Math.Abs(lineSegments[i].P1.Y - lineSegments[i].P2.Y) < 20)
                {
                    if (lineSegments[i].P2.Y > rightbtom.Y) { rightbtom.Y = lineSegments[i].P2.Y; }
                    if (lineSegments[i].P1.Y > rightbtom.Y) { rightbtom.Y = lineSegments[i].P1.Y; }
                }
            }

            // 没找到的边取图片自己在画布上的边
            if (rightbtom.X == 0) { rightbtom.X = size.Width - move_w; }
            // Because 0 is the marker, an edge found exactly at coordinate 0 is also replaced by
            // the canvas-based fallback.
            if (rightbtom.Y == 0) { rightbtom.Y = size.Height - move_h; }
            if (lefttop.X == double.MaxValue) { lefttop.X = move_w; }
            if (lefttop.Y == double.MaxValue) { lefttop.Y = move_h; }
        }


        /// <summary>
        /// 缩小原图到width=480
        /// </summary>
        /// <param name="path"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        private Mat ScaleImage(String path, int num = 480)
        {
            // Loaded as single-channel grayscale, so later colour conversions see one channel.
            sourceimage = Cv2.ImRead(path, ImreadModes.Grayscale);
            Mat matdst = new Mat();
            // Creates a resizable window titled with the path; nothing is shown in it here.
            Cv2.NamedWindow(path, WindowFlags.Normal);
            if (sourceimage.Cols > sourceimage.Rows)
            {
                // div is the integer ratio of the longer side to num, at least 1; e.g. 2000x1500
                // with num 480 gives div 4 and a 500x375 result.
                div = (sourceimage.Cols / num) == 0 ? 1 : (sourceimage.Cols / num);
            }
            else
            {
                div = (sourceimage.Rows / num) == 0 ? 1 : (sourceimage.Rows / num);
            }
            // Because div is truncated, a longer side of num or more ends up between num and
            // 2*num-1, and anything shorter keeps its size.
            Cv2.Resize(sourceimage, matdst, new OpenCvSharp.Size(sourceimage.Cols / div, sourceimage.Rows / div));
            return matdst;
        }

        /// <summary>
        /// Same sizing as the path overload, but the parameter hides the sourceimage field, which
        /// stays unchanged.
        /// </summary>
        private Mat ScaleImage(Mat sourceimage, int num = 480)
        {
            Mat matdst = new Mat();
            if (sourceimage.Cols > sourceimage.Rows)
            {
                div = (sourceimage.Cols / num) == 0 ? 1 : (sourceimage.Cols / num);
            }
            else
            {
                div = (sourceimage.Rows / num) == 0 ? 1 : (sourceimage.Rows / num);
            }
            Cv2.Resize(sourceimage, matdst, new OpenCvSharp.Size(sourceimage.Cols / div, sourceimage.Rows / div));
            return matdst;
        }

        private double GetInclineAngle(Mat p)
        {
            double angle = 0.0;
            Mat dst = new Mat();
            // Only segments at least 100 px long with 100 votes are kept, so the angle comes from
            // long edges.
            Cv2.Canny(p, dst, 100, 255);
            List<LineSegmentPoint> linesP = Cv2.HoughLinesP(dst, 1, PI / 180, 100, 100, 10).ToList();
            double result = 0;
            Point2d begin = new Point2d(1, 0);
            List<double> doubles = new List<double>();
            buckets1.Clear();
            buckets2.Clear();
            if (linesP.Count != 0)
            {
                for (int i = 0; i < linesP.Count; i++)
                {
                    // With begin = (1, 0) this reduces to dy / length, the sine of the segment's
                    // angle to the X axis, in [-1, 1].
                    double n = (begin.X * (linesP[i].P2 - linesP[i].P1).Y + begin.Y * (linesP[i].P2 - linesP[i].P1).X) / Math.Sqrt((linesP[i].P2 - linesP[i].P1).X * (linesP[i].P2 - linesP[i].P1).X + (linesP[i].P2 - linesP[i].P1).Y * (linesP[i].P2 - linesP[i].P1).Y);
                    Debug.WriteLine(n.ToString());
                    doubles.Add(n);
                }
                // The second grouping is shifted by half a bucket so values near a boundary still
                // land together in one set; e.g. 0.079 and 0.081 fall in 0.04 and 0.08 without the
                // shift and both in 0.08 with it.
                double aveTopKey = GetBucketMax(doubles, buckets1, 0);
                double aveBotKey = GetBucketMax(doubles, buckets2, 0.02);
                // The fuller of the two best buckets wins; on a tie the shifted grouping is used.
                if (buckets1[aveTopKey].Count > buckets2[aveBotKey].Count)
                {
                    result = buckets1[aveTopKey].Average();
                }
                else
                {
                    result = buckets2[aveBotKey].Average();
                }
                // E.g. an average sine of 0.1 gives about 5.74 degrees, which the next step turns
                // into -84.26.
                angle = Math.Asin(result) * 180.0 / PI;
            }
            // 水平边（或无直线）得到的角度换成竖直边的角度，Job 按竖直边的角度换算倾角
            if (Math.Abs(angle) < 45) { angle += angle > 0 ? -90 : 90; }
            return angle;
        }

        /// <summary>
        /// 图像旋转
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dst"></param>
        /// <param name="angle"></param>
        private void ChangeInclineAngle(Mat source, out Mat dst, double angle)
        {
            double a = angle * Math.PI / 180;  //角度变弧度 
            // Size of the box enclosing the rotated image; e.g. 480x360 at 5.74 degrees (cos
            // 0.995, sin 0.1) gives about 513.6 by 406.2, floored to 513x406.
            double width = (source.Width * Math.Abs(Math.Cos(a)) + source.Height * Math.Abs(Math.Sin(a)));
            double height = (source.Width * Math.Abs(Math.Sin(a)) + source.Height * Math.Abs(Math.Cos(a)));//图片尺寸

            Point center = new Point(source.Width / 2, source.Height / 2);
            // The angle is negated for the rotation matrix, and the scale stays 1.
            Mat m = Cv2.GetRotationMatrix2D(center, -angle, 1f);
            dst = new Mat();
            OpenCvSharp.Size siz = new OpenCvSharp.Size(Math.Floor(width), Math.Floor(height));

            // 画布变大，旋转后平移到新画布中心
            m.Set<double>(0, 2, m.At<double>(0, 2) + (siz.Width - source.Width) / 2.0);
            m.Set<double>(1, 2, m.At<double>(1, 2) + (siz.Height - source.Height) / 2.0);
            Cv2.WarpAffine(source, dst, m, siz);

            // The cast applies before halving; e.g. 406.2 - 360 = 46.2 becomes 46, then 23.
            // Margins are negative when a side shrinks, e.g. after a 90 degree turn.
            move_h = (int)(height - source.Height) / 2;
            move_w = (int)(width - source.Width) / 2;

            var val = Cv2.GetAffineTransform(
                 new Point2f[]
                 {
                    new Point2f(0, 0),
                    new Point2f(dst.Cols-1, 0),
                    new Point2f(0, dst.Rows - 1),
                 },
                 new Point2f[]
                 {
                    new Point2f(0 + move_w, 0 + move_h),
                    new Point2f(dst.Cols-1 + move_w, 0 + move_h),
                    new Point2f(0 + move_w, dst.Rows - 1 + move_h),
                 }
             );
        }

        /// <summary>
        /// Adds each usable value to a bucket of width 0.04 and returns the key of the fullest
        /// bucket, or 0 if none has entries; it does not clear the dictionary, which
        /// GetInclineAngle does first.
        /// </summary>
        public static double GetBucketMax(List<double> doubles, Dictionary<double, List<double>> buckets, double compensate)
        {
            foreach (double value in doubles)
            {
                // Sines within 0.001 of ±0.7071 (45 degree lines) are dropped, since they cannot
                // tell horizontal from vertical edges.
                if (Math.Abs(Math.Abs(value) - 0.7071) > 0.001)
                {
                    // E.g. 0.099 gives floor(2.475) * 0.04 = 0.08 unshifted and floor(2.975) *
                    // 0.04 = 0.08 with the 0.02 shift.
                    double key = Math.Floor((value + compensate) / 0.04) * 0.04;
                    if (!buckets.ContainsKey(key))
                    {
                        buckets[key] = new List<double>();
                    }
                    buckets[key].Add(value);
                }
            }
            double max_len = 0;
            double aveKey = 0;
            foreach (KeyValuePair<double, List<double>> kvp in buckets)
            {
                // Strict comparison keeps the first bucket met among equally full ones.
                if (kvp.Value.Count > max_len)
                {
                    max_len = kvp.Value.Count;
                    aveKey = kvp.Key;
                }
            }
            return aveKey;
        }

        /// <summary>
        /// Results of Job: angle in degrees, x1..y2 in scaled and rotated coordinates, and scale,
        /// padding, centre offsets, w and h in original-pixel terms.
        /// </summary>
        public class Imagedatas
        {
            public double angle;
            public double center_x;
            public double center_y;
            public double sacle;
            public double x1;
            public double y1;
            public double x2;
            public double y2;
            public double w;
            public double h;
            public double top;
            public double bottom;
            public double left;
            public double right;
        }

        /// <summary>
        /// A mutable class, so GetCornerPoints can update X and Y in place while it scans the
        /// segments.
        /// </summary>
        public class PointXY
        {
            public double X;
            public double Y;
            public PointXY(double x, double y)
            {
                X = x;
                Y = y;
            }
            public override string ToString()
            {
                return string.Format("(x:{0} y:{1})", X, Y);
            }
        }

    }
}
