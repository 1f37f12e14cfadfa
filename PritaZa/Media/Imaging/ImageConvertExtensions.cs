/*
 * Converts images between GDI+ Bitmap objects and WPF bitmap types, and re-saves an image file on
 * disk. Conversions from a Bitmap go either through a GDI bitmap handle or through PNG bytes in
 * memory. Conversions from a BitmapSource encode a single frame into a memory stream, using the
 * given format's encoder or PNG by default. The returned streams are rewound so readers start at
 * the first byte.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using PritaZa.Native.Win32;
using DrawingImageFormat = System.Drawing.Imaging.ImageFormat;


namespace PritaZa.Media.Imaging
{
    public static class ImageConvertExtensions
    {

        public static BitmapSource ToImageSource(this Bitmap bitmap)
        {
            // GetHbitmap creates a new GDI handle owned by the caller, so it must be freed with
            // DeleteObject or GDI handles leak.
            var ptr = bitmap.GetHbitmap(); //obtain the Hbitmap
            // A zero palette, an empty rectangle and default options copy the whole bitmap at its
            // own size.
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                                      ptr, 
                                                             IntPtr.Zero, 
                                                            Int32Rect.Empty, 
                                         BitmapSizeOptions.FromEmptyOptions());
            // The handle is deleted only after the pixels have been copied into the BitmapSource.
            if (!Gdi32.DeleteObject(ptr)) //release the HBitmap
            {
                throw new Win32Exception("gdi32.dll error occurred when deleting Hbitmap object.");
            }
            return bitmapSource;
        }


        public static MemoryStream ToMemoryStream(this BitmapSource bitmap, ImageFormat format)
        {
            var memoryStream = new MemoryStream();
            // A null encoder means the format has no WPF encoder.
            BitmapEncoder encoder = format.CreateEncoder() 
                ?? throw new NotSupportedException(format.Name + " format is not supported.");
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// The stream is not disposed here because GDI+ needs it to stay open for as long as the
        /// Bitmap is used.
        /// </summary>
        public static Bitmap ToBitmap(this BitmapSource bitmap, ImageFormat format) =>
                                                                     new Bitmap(bitmap.ToMemoryStream(format));

        public static Bitmap ToBitmap(this BitmapSource bitmap)
        {
            var memoryStream = new MemoryStream();
            // PNG is lossless, so the pixels are kept unchanged in the round trip.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return new Bitmap(memoryStream);
        }

        public static BitmapImage ToBitmapImage(this Bitmap bitmap,bool bitmapDispose = true)
        {
            //BitmapImage类资料填充过程为Begin Init、 修改初始属性、End Init。 
            //Begin Init和End Init之间的时间为下载数据流时间，在End Init后就可为Source属性赋值。

            var memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, DrawingImageFormat.Png);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The image reads from its own copy of the bytes, which is never disposed, so the
            // first stream can be disposed right after.
            bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
            bitmapImage.EndInit();
            memoryStream.Dispose();
            // By default the caller's Bitmap is disposed and cannot be used after this call.
            if (bitmapDispose)
            {
                bitmap.Dispose();
            }
            return bitmapImage;
        }

        /// <summary>
        /// 转换影像档格式
        /// </summary>
        public static void ConvertFormat(string sourceFileName,
                                         string targetFileName)
        {
            // The whole source file is loaded into memory, and this stream stays open until the
            // save has finished.
            using var memoryStream = new MemoryStream();
            using (var fs = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);

                var img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = memoryStream;
                img.EndInit();

                img.SaveToFile(targetFileName, true);
            }
        }
    }
}
