/*
 * Runs the Mat-level steps of Enhance on synthetic pages: a white 1500x800 rectangle on a black
 * 1920x1080 frame, level or rotated. Each step is found by reflection as a private instance method
 * whose first parameter is a Mat. The steps are chained as scale, measure incline angle, rotate,
 * then find corner lines. Out parameters come back in the argument arrays, which is why those
 * arrays are kept and read after each call.
 */
using System;
using System.Reflection;
using OpenCvSharp;
using Xunit;
using ZalmeVo;

namespace VideoShow.Tests
{
    // Enhance.Job 的入口是 BitmapSource（WPF，Linux 上没有）：按 Job 的次序用反射调用它下面取 Mat 的私有方法。
    // ImageCorrection.Job 与 EqualizeHists 全在 BitmapSource 的方法里，这里到不了。
    public class ZalmeVoTests
    {
        // 1920x1080 黑底上 1500x800 的白纸，逆时针转 tilt 度
        private static Mat Page(float tilt)
        {
            Mat mat = new Mat(1080, 1920, MatType.CV_8UC3, Scalar.All(0));
            Point2f[] corners = new RotatedRect(new Point2f(960, 540), new Size2f(1500, 800), -tilt).Points();
            // FillConvexPoly takes integer points, so the rotated corners are truncated to int.
            Cv2.FillConvexPoly(mat, Array.ConvertAll(corners, p => new Point((int)p.X, (int)p.Y)), Scalar.All(255));
            return mat;
        }

        private static object Call(Enhance en, string name, params object[] args)
        {
            // Overloads are told apart by their first parameter being a Mat. If no method matches,
            // method is null and Invoke throws.
            MethodInfo method = Array.Find(typeof(Enhance).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance),
                m => m.Name == name && m.GetParameters()[0].ParameterType == typeof(Mat));
            return method.Invoke(en, args);
        }

        private static double InclineAngle(Enhance en, float tilt)
        {
            // A size of 480 shrinks the 1920-wide frame by a factor of four, the scale the
            // page-size checks below assume. The angle is measured on that smaller image.
            return (double)Call(en, "GetInclineAngle", Call(en, "ScaleImage", Page(tilt), 480));
        }

        [Fact]
        public void Enhance_FindsLevelAndTiltedPage_SameAnswerEachCall()
        {
            Enhance en = new Enhance();
            // Job 把 G > 0 换成 90 - G，G < 0 换成 -90 - G
            double level = InclineAngle(en, 0);
            // For a level page the measured angle must lie within one degree of ±90, which the Job
            // mapping turns into about 0.
            Assert.InRange(90 - Math.Abs(level), 0, 1);
            // 15 与 -4 度时 Canny 的阶梯边没有间隙就连不成 100 px 的线段
            foreach (float tilt in new float[] { 20, 15, -4 })
            {
                double tilted = InclineAngle(en, tilt);
                // Mapped the same way Job maps it, the measured angle must lie within one degree
                // of the tilt that was drawn.
                Assert.InRange(tilted > 0 ? 90 - tilted : -90 - tilted, tilt - 1, tilt + 1);
                // Each call must repeat its answer exactly, and the level case is checked again
                // last. So no state carried between calls may change the result.
                Assert.Equal(tilted, InclineAngle(en, tilt));
            }
            Assert.Equal(level, InclineAngle(en, 0));
        }

        [Fact]
        public void Enhance_FrameWithNoPage_CornersAreThePictureItself()
        {
            Enhance en = new Enhance();
            Mat small = (Mat)Call(en, "ScaleImage", new Mat(1080, 1920, MatType.CV_8UC3, Scalar.All(0)), 480);
            double level = (double)Call(en, "GetInclineAngle", small);
            // The third element is the angle mapped as Job maps it, and the second receives the
            // rotated Mat.
            object[] turn = { small, null, level > 0 ? 90 - level : -90 - level };
            Call(en, "ChangeInclineAngle", turn);
            object[] lines = { turn[1], null, null };
            Call(en, "GetLines", lines);
            // 没有纸：角点取图片自己的边，Job 的缩放为 1
            Enhance.PointXY lefttop = (Enhance.PointXY)lines[1];
            Enhance.PointXY rightbtom = (Enhance.PointXY)lines[2];
            // With no page found, the corners must span small exactly, so their difference equals
            // its Cols and Rows.
            Assert.Equal(small.Cols, rightbtom.X - lefttop.X);
            Assert.Equal(small.Rows, rightbtom.Y - lefttop.Y);
        }

        [Fact]
        public void Enhance_TurnsTiltedPageUprightAndCentred_CornersOnThePage()
        {
            Enhance en = new Enhance();
            Mat small = (Mat)Call(en, "ScaleImage", Page(20), 480);
            // 20.0 is what the mapping gives for a page drawn at a 20 degree tilt. It is passed as
            // a double, like the mapped angle above.
            object[] turn = { small, null, 20.0 };
            Call(en, "ChangeInclineAngle", turn);
            Mat turned = (Mat)turn[1];
            object[] lines = { turned, null, null };
            Call(en, "GetLines", lines);
            // 缩小 4 倍后纸为 375x200，应在新画布正中
            Enhance.PointXY lefttop = (Enhance.PointXY)lines[1];
            Enhance.PointXY rightbtom = (Enhance.PointXY)lines[2];
            // Each range is the centre of the rotated canvas plus or minus half the scaled page
            // (375 / 2 = 187.5 across, 200 / 2 = 100 down), with a 3 px margin. The canvas size is
            // taken from turned, which can differ from small.
            Assert.InRange(lefttop.X, turned.Cols / 2.0 - 190.5, turned.Cols / 2.0 - 184.5);
            Assert.InRange(lefttop.Y, turned.Rows / 2.0 - 103, turned.Rows / 2.0 - 97);
            Assert.InRange(rightbtom.X, turned.Cols / 2.0 + 184.5, turned.Cols / 2.0 + 190.5);
            Assert.InRange(rightbtom.Y, turned.Rows / 2.0 + 97, turned.Rows / 2.0 + 103);
        }
    }
}
