/*
 * Provides histogram-equalization filters for WPF images. Each method converts the BitmapSource to
 * an OpenCV Mat, equalizes it and converts the result back to a new BitmapSource, disposing its
 * intermediate Mats. The plain and CLAHE variants return a single-channel grayscale image. The
 * RGB, HSV and YUV variants return three channels, equalizing either every colour channel or only
 * the brightness channel.
 */
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.Windows.Media.Imaging;

namespace ZalmeVo
{
    public class EqualizeHists
    {
        /// <summary>
        /// OpenCV 中方法 ：输出图像的获取
        /// 彩色图像转化为灰度图像，直方图均衡化，然后回输出图像
        /// </summary>
        public BitmapSource EnhanceImageEqualizeHist(BitmapSource image)
        {
            Mat src = BitmapSourceConverter.ToMat(image);
            // Pre-allocated with the source type; EqualizeHist and CvtColor reallocate these to
            // single-channel 8-bit as they need.
            Mat dst = new Mat(src.Size(), src.Type());
            Mat gray = new Mat(src.Size(), src.Type());

            if (src.Channels() != 1)
            {
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
            }
            else
            {
                src.CopyTo(gray);
            }
            Cv2.EqualizeHist(gray, dst);
            // The conversion happens before Dispose because it reads dst's data.
            BitmapSource result = BitmapSourceConverter.ToBitmapSource(dst);
            src.Dispose(); gray.Dispose(); dst.Dispose();
            return result;
        }

        /// <summary>
        /// clahe算法，适应性直方图均衡化算法，基于 CL（contrast limitation），插值
        /// </summary>
        public BitmapSource EnhanceImageClahe(BitmapSource image, float beta)
        {
            Mat src = BitmapSourceConverter.ToMat(image);
            Mat dst = new Mat(src.Size(), src.Type());
            Mat gray = new Mat(src.Size(), src.Type());
            if (src.Channels() != 1)
            {
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);
            }
            else
            {
                src.CopyTo(gray);
            }
            // Clip limit 2 caps how far each tile's histogram can stretch contrast; beta sets the
            // tile grid, e.g. 8 gives 8x8 tiles.
            CLAHE clahe = Cv2.CreateCLAHE(2, new OpenCvSharp.Size(beta, beta));
            clahe.Apply(gray, dst);
            BitmapSource result = BitmapSourceConverter.ToBitmapSource(dst);
            src.Dispose(); gray.Dispose(); dst.Dispose(); clahe.Dispose();
            return result;
        }

        /// <summary>
        /// 对彩色图像的 RGB 分量直方图均衡化
        /// </summary>
        public BitmapSource EqualizeHists_RGB(BitmapSource image)
        {
            Mat src = BitmapSourceConverter.ToMat(image);
            // Only the first three planes, in OpenCV's BGR order, are equalized and merged, so a
            // fourth (alpha) plane is dropped from the result.
            Mat[] mat = Cv2.Split(src);
            Mat mat1 = new Mat();
            Mat mat2 = new Mat();
            Mat mat3 = new Mat();

            // Each channel is stretched on its own, so the balance between channels, and thus hue,
            // can shift.
            Cv2.EqualizeHist(mat[0], mat1);
            Cv2.EqualizeHist(mat[1], mat2);
            Cv2.EqualizeHist(mat[2], mat3);

            Mat mergedst = new Mat();
            Cv2.Merge(new[] { mat1, mat2, mat3 }, mergedst);
            BitmapSource result = BitmapSourceConverter.ToBitmapSource(mergedst);
            foreach (Mat m in mat) { m.Dispose(); }
            src.Dispose(); mat1.Dispose(); mat2.Dispose(); mat3.Dispose(); mergedst.Dispose();
            return result;
        }

        /// <summary>
        /// 对 HSV 中的 V 进行直方图均衡化
        /// </summary>
        public BitmapSource EqualizeHists_HSV(BitmapSource image)
        {
            //转化到HSV空间，提取V分量均衡化
            Mat src = BitmapSourceConverter.ToMat(image);
            Mat hsv = new Mat();
            Cv2.CvtColor(src, hsv, ColorConversionCodes.BGR2HSV);
            Mat v = new Mat(hsv.Rows, hsv.Cols, MatType.CV_8UC1);
            // Channel 2 is V; equalizing only brightness leaves hue and saturation as they were.
            Cv2.ExtractChannel(hsv, v, 2);
            Cv2.EqualizeHist(v, v);
            Cv2.InsertChannel(v, hsv, 2);
            Mat dst = new Mat();
            Cv2.CvtColor(hsv, dst, ColorConversionCodes.HSV2BGR);
            BitmapSource result = BitmapSourceConverter.ToBitmapSource(dst);
            src.Dispose(); hsv.Dispose(); v.Dispose(); dst.Dispose();
            return result;
        }

        /// <summary>
        /// 对 YUV 中的 Y 进行直方图均衡化
        /// </summary>
        public BitmapSource EqualizeHists_YUV(BitmapSource image)
        {
            Mat src = BitmapSourceConverter.ToMat(image);
            Mat yuv = new Mat();
            Cv2.CvtColor(src, yuv, ColorConversionCodes.BGR2YUV);
            Mat[] planes = Cv2.Split(yuv);
            // Y holds luminance, so only brightness is equalized while the U and V colour planes
            // are merged back unchanged.
            Mat y = planes[0];
            Mat u = planes[1];
            Mat v = planes[2];

            Mat y_dst = new Mat();
            Cv2.EqualizeHist(y, y_dst);
            Mat[] merge_dst = { y_dst, u, v };
            Mat mergedst = new Mat();
            Cv2.Merge(merge_dst, mergedst);

            Mat dst = new Mat();
            Cv2.CvtColor(mergedst, dst, ColorConversionCodes.YUV2BGR);
            BitmapSource result = BitmapSourceConverter.ToBitmapSource(dst);
            foreach (Mat m in planes) { m.Dispose(); }
            src.Dispose(); yuv.Dispose(); y_dst.Dispose(); mergedst.Dispose(); dst.Dispose();
            return result;
        }
    }

}
