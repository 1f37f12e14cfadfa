// 替身：OpenCvSharp4.WpfExtensions 包中的 OpenCvSharp.WpfExtensions.BitmapSourceConverter（ToMat / ToBitmapSource），
// 该包在此不提供。像素逐行真实拷贝：Bgr32/Bgra32/Pbgra32 <-> CV_8UC4(Bgra32)，Bgr24 <-> CV_8UC3，Gray8 <-> CV_8UC1，96 dpi。
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        public static Mat ToMat(BitmapSource source)
        {
            PixelFormat format = source.Format;
            MatType type;
            if (format == PixelFormats.Bgr32 || format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32)
            {
                type = MatType.CV_8UC4;
            }
            else if (format == PixelFormats.Bgr24)
            {
                type = MatType.CV_8UC3;
            }
            else if (format == PixelFormats.Gray8)
            {
                type = MatType.CV_8UC1;
            }
            else
            {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
                type = MatType.CV_8UC4;
            }
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            Mat mat = new Mat(height, width, type);
            int stride = (int)mat.Step();
            source.CopyPixels(new Int32Rect(0, 0, width, height), mat.Data, stride * height, stride);
            return mat;
        }

        public static BitmapSource ToBitmapSource(Mat mat)
        {
            PixelFormat format;
            if (mat.Type() == MatType.CV_8UC4)
            {
                format = PixelFormats.Bgra32;
            }
            else if (mat.Type() == MatType.CV_8UC3)
            {
                format = PixelFormats.Bgr24;
            }
            else if (mat.Type() == MatType.CV_8UC1)
            {
                format = PixelFormats.Gray8;
            }
            else
            {
                throw new ArgumentException("Mat type not supported: " + mat.Type());
            }
            int width = mat.Cols;
            int height = mat.Rows;
            int stride = width * (int)mat.ElemSize();
            byte[] pixels = new byte[stride * height];
            // 不连续的 Mat（如 SubMat）按行拷贝
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(mat.Ptr(y), pixels, y * stride, stride);
            }
            BitmapSource bitmap = BitmapSource.Create(width, height, 96, 96, format, null, pixels, stride);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
