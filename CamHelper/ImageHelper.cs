/*
 * Image file helpers for WPF BitmapSource and GDI+ Bitmap. They save as PNG or JPEG by extension,
 * with optional rotate or flip before a JPEG save, and turn an ImageSource into a bitmap with an
 * optional quarter turn. They also convert WPF bitmaps to GDI+, load images fully into memory,
 * make thumbnails and export Base64. Thumbnails sit beside their source as name_thumb.ext, and
 * GetThumbName and GetTargetPathFromThumb map between the two names. The typed save helpers reject
 * a wrong extension and add one when missing, while SaveBitmapSource ignores unknown ones.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Drawing.Imaging;
using PritaZa.Media.Imaging;

namespace CamHelper
{
    public static class ImageHelper
    {
        /// <summary>
        /// Lower-case and dotted, matching what Path.GetExtension returns.
        /// </summary>
        private static readonly string pngFormat = ".png";
        private static readonly string jpgFormat = ".jpg";
        private static readonly string jpegFormat = ".jpeg";
        #region save image
        /// <summary>
        /// save image to path
        /// </summary>
        /// <param name="image"></param>
        /// <param name="path"></param>
        public static void SaveBitmapSource(BitmapSource image, string path)
        {
            // .png goes to SaveBitmapSourceAsPng, and .jpg or .jpeg goes through a temporary GDI+
            // Bitmap to SaveBitmapAsJpg. Any other extension, or none, writes nothing, as do an
            // empty path and a null image.
            if (string.IsNullOrEmpty(path) || null == image)
            {
                return;
            }
            // Lower-cased with the current culture, so .PNG or .JPEG also match.
            string extension = Path.GetExtension(path).ToLower(Thread.CurrentThread.CurrentCulture);
            if (extension.Equals(pngFormat))
            {
                ImageHelper.SaveBitmapSourceAsPng(image, path);
            }
            if (extension.Equals(jpgFormat) || extension.Equals(jpegFormat))
            {
                // The converted Bitmap is disposed once the JPEG is written.
                using (System.Drawing.Bitmap bitmap = ImageHelper.BitmapFromSource(image))
                {
                    ImageHelper.SaveBitmapAsJpg(bitmap, path);
                }
            }
        }
        /// <summary>
        /// Save BitmapSource to png
        /// </summary>
        /// <param name="image">source data</param>
        /// <param name="path">png path</param>
        public static void SaveBitmapSourceAsPng(BitmapSource image, string path)
        {
            // Writes a single-frame PNG, overwriting any existing file.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            string extension = Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture);
            // Any extension other than .png is rejected; a path without one gets .png appended, so
            // photo becomes photo.png.
            if ((!string.IsNullOrEmpty(extension) && extension != ".png"))
            {
                throw new ArgumentException("path must have a extension of png");
            }
            if (string.IsNullOrEmpty(extension))
            {
                path = $"{path}.png";
            }

            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(image));
                    pngEncoder.Save(stream);
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new UnauthorizedAccessException();
            }
            catch (OutOfMemoryException)
            {
                throw new OutOfMemoryException();
            }
        }
        /// <summary>
        ///  Save BitmapSource to JPG
        /// </summary>
        /// <param name="bitmapSource">source data</param>
        /// <param name="type">tranform</param>
        /// <param name="path">jpg path</param>
        public static void SaveBitmapSourceAsJpg(BitmapSource bitmapSource, System.Drawing.RotateFlipType type, string path)
        {
            // Turns a RotateFlipType into WPF transforms and saves the transformed image with the
            // SaveToFile extension, passing true as its second argument.
            if (bitmapSource == null)
            {
                throw new ArgumentNullException("bitmapSource");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            try
            {
                TransformGroup transformGroup = new TransformGroup();
                // Rotation is added before the horizontal mirror. The Y and XY members of
                // RotateFlipType share values with these cases (RotateNoneFlipY equals
                // Rotate180FlipX), so they land here. RotateNoneFlipNone and values outside 1 to 7
                // reach default and save the image unchanged.
                switch (type)
                {
                    case System.Drawing.RotateFlipType.Rotate90FlipNone:
                        transformGroup.Children.Add(new RotateTransform(90));
                        break;

                    case System.Drawing.RotateFlipType.Rotate180FlipNone:
                        transformGroup.Children.Add(new RotateTransform(180));
                        break;

                    case System.Drawing.RotateFlipType.Rotate270FlipNone:
                        transformGroup.Children.Add(new RotateTransform(270));
                        break;

                    case System.Drawing.RotateFlipType.RotateNoneFlipX:
                        transformGroup.Children.Add(new ScaleTransform(-1, 1));
                        break;

                    case System.Drawing.RotateFlipType.Rotate90FlipX:
                        transformGroup.Children.Add(new RotateTransform(90));
                        transformGroup.Children.Add(new ScaleTransform(-1, 1));
                        break;

                    case System.Drawing.RotateFlipType.Rotate180FlipX:
                        transformGroup.Children.Add(new RotateTransform(180));
                        transformGroup.Children.Add(new ScaleTransform(-1, 1));
                        break;

                    case System.Drawing.RotateFlipType.Rotate270FlipX:
                        transformGroup.Children.Add(new RotateTransform(270));
                        transformGroup.Children.Add(new ScaleTransform(-1, 1));
                        break;

                    default:
                        transformGroup.Children.Add(Transform.Identity);
                        break;
                }
                // Only a missing extension gets .jpg; unlike the other save helpers, an existing
                // extension is kept as given.
                if (string.IsNullOrEmpty(Path.GetExtension(path)))
                {
                    path = path + ".jpg";
                }
                new TransformedBitmap(bitmapSource, transformGroup).SaveToFile(path, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion



        /// <summary>  
        /// ImageSource转 BitmapSource  
        /// </summary>  
        /// <param name="imageSource"></param>  
        /// <returns></returns>  
        public static BitmapSource ImageSourceToBitmapSource(ImageSource imageSource, int angle = 0)
        {
            // A source that already is a BitmapSource is returned as is, and angle is ignored. Any
            // other source, such as a DrawingImage, is rendered into a new 96-DPI Pbgra32 bitmap,
            // rotated by angle degrees about its centre.
            BitmapSource bitmapSource = imageSource as BitmapSource;
            if (bitmapSource == null)
            {

                int x = (int)imageSource.Width;
                int y = (int)imageSource.Height;
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    var drawingGroup = new DrawingGroup();
                    var transformGroup = new TransformGroup();
                    // Rotation pivots on the centre, computed with integer halves of the size.
                    transformGroup.Children.Add(new RotateTransform(angle, x / 2, y / 2));
                    if (angle == 90 || angle == 270)
                    {
                        // For quarter turns the rotated picture is shifted back into the swapped
                        // canvas. Example: 400x300 at 90 degrees, rotated about (200,150), covers
                        // x 50..350 and y -50..350. The shift (-50, 50) moves it to 0..300 by
                        // 0..400, which matches the 300x400 bitmap below.
                        transformGroup.Children.Add(new TranslateTransform(-(x - y) / 2.0, (x - y) / 2));
                    }
                    drawingGroup.Transform = transformGroup;
 
                    drawingGroup.Children.Add(new ImageDrawing(imageSource, new Rect(0, 0, x, y)));
  
                    dc.DrawDrawing(drawingGroup);
                }
                // Width and height swap for 90 and 270; other angles keep the source size.
                int w, h;
                //设置相反的高宽
                if (angle == 90 || angle == 270)
                {
                    h = x;
                    w = y;
                }
                else
                {
                    h = y;
                    w = x;
                }

                RenderTargetBitmap rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(dv);
                bitmapSource = BitmapFrame.Create(rtb);
            }
            return bitmapSource;

        }

        /// <summary>
        /// save bitmap to jpg
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="path"></param>
        public static void SaveBitmapAsJpg(System.Drawing.Bitmap bitmap, string path)
        {
            // Converts the Bitmap with the ToImageSource extension and writes it with WPF's JPEG
            // encoder, overwriting any existing file. The path must end in .jpg or .jpeg, or have
            // no extension, in which case .jpg is appended.
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            string extension = Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture);
            if ((!string.IsNullOrEmpty(extension) && (extension != jpgFormat && extension != jpegFormat)))
            {
                throw new ArgumentException("path must have a extension of jpg");
            }
            if (string.IsNullOrEmpty(extension))
            {
                path = $"{path}.jpg";
            }

            try
            {
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                    jpegEncoder.Frames.Add(BitmapFrame.Create(bitmap.ToImageSource()));
                    jpegEncoder.Save(stream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// BitmapSource to Bitmap
        /// </summary>
        /// <param name="bitmapsource"></param>
        public static System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            // Encodes the BitmapSource as BMP in memory and decodes that with GDI+; the caller
            // owns the returned Bitmap and must dispose it.
            System.Drawing.Bitmap bitmap;
            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // ToArray copies the bytes, so outStream can be disposed while the Bitmap keeps
                // reading the new stream.
                bitmap = new System.Drawing.Bitmap(new MemoryStream(outStream.ToArray()));//Bitmap 用到流的整个生命周期
            }
            return bitmap;
        }
        /// <summary>
        /// load image from  file
        /// </summary>
        /// <param name="imagePath">image file path</param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage BitmapImageFromFile(string imagePath)
        {
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException("找不到图片文件");
            }
            System.Windows.Media.Imaging.BitmapImage resultImage;
            // ReadWrite sharing lets the file open even while another handle has it open for
            // writing.
            using (Stream stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the result stays usable after
                // the stream closes and the file is not held open.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
                resultImage = bmp;
            }
            return resultImage;
        }
        /// <summary>
        /// delete image file
        /// </summary>
        /// <param name="imageInfo">image delete info</param>
        public static void DeleteImage(ImageModel imageInfo)
        {
            // Deletes the original and then its compressed copy, but only when the original
            // exists; a missing original is not an error.
            if (null == imageInfo)
            {
                throw new ArgumentNullException("imageInfo");
            }
            if (string.IsNullOrWhiteSpace(imageInfo.OriginalImagePath))
            {
                throw new ArgumentNullException("OriginalImagePath");
            }
            if (File.Exists(imageInfo.OriginalImagePath))
            {
                try
                {
                    // If the original cannot be deleted, the compressed copy is not tried. Any
                    // failure, including an empty or null CompressImagePath, is logged to the
                    // console and swallowed.
                    File.Delete(imageInfo.OriginalImagePath);
                    File.Delete(imageInfo.CompressImagePath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Image delete exception\r\n{ex.Message}");
                    return;
                }
            }
        }
        #region  generate thumb

        /// <summary>
        /// Makes a 200-pixel-wide thumbnail that keeps the source aspect ratio; an empty thumbfile
        /// or missing source does nothing, and errors are logged to the console.
        /// </summary>
        public static void CreateThumbnailCache(string thumbfile, string sourceFile)
        {
            if (!string.IsNullOrEmpty(thumbfile) && File.Exists(sourceFile))
            {
                try
                {

                    BitmapImage sourceImage = new BitmapImage(new Uri(sourceFile));
                    if (sourceImage.Width > 0 && sourceImage.Height > 0)
                    {

                        // Example: a 4000x3000 source gives a ratio of 1.333, so the thumbnail is
                        // 200x150 after truncation to int.
                        double aspectRatio = sourceImage.Width / sourceImage.Height;
                        int desWidth = 200;
                        double desHeight = desWidth / aspectRatio;

                        //generate Thumb image
                        CreateThumbPicture(sourceFile, thumbfile, desWidth, (int)desHeight);//create thumb picture
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CreateThumbnailCache Occur exception" + ex.Message);
                }
            }
        }

        public static void CreateThumbPicture(string sourcePath, string desPath, int width, int heigt)
        {
            // The path returned by ExifHelper.GetRotatedImage replaces sourcePath; the thumbnail's
            // folder is passed as the helper's second argument.
            using (var imageHelper = new PritaZa.Media.Imaging.ExifHelper(sourcePath, System.IO.Path.GetDirectoryName(desPath)))
            {

                sourcePath = imageHelper.GetRotatedImage();
            }
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // Setting both decode sizes scales to exactly width by heigt; keeping the aspect ratio
            // relies on CreateThumbnailCache passing matching values.
            bitmapImage.DecodePixelWidth = width;
            bitmapImage.DecodePixelHeight = heigt;
            bitmapImage.UriSource = new Uri(sourcePath, UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            bitmapImage.SaveToFile(desPath, true);

            // The written thumbnail is marked hidden, and its other attributes are kept.
            if (File.Exists(desPath))
            {
                //设置文件属性为隐藏
                File.SetAttributes(desPath, File.GetAttributes(desPath) | FileAttributes.Hidden);
            }
        }
        #endregion

        /// <summary>
        /// 获取缩略图名字GetThumbName
        /// </summary>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public static string GetThumbName(string sourceName)
        {
            // Inserts _thumb before the extension, so C:\pics\a.jpg becomes C:\pics\a_thumb.jpg;
            // without a folder the bare name is returned.
            string path = Path.GetDirectoryName(sourceName);
            string fileName = Path.GetFileNameWithoutExtension(sourceName);
            if (!string.IsNullOrEmpty(path))
            {
                return Path.Combine(path, fileName + "_thumb" + Path.GetExtension(sourceName));
            }
            return fileName + "_thumb" + Path.GetExtension(sourceName);
        }
        /// <summary>
        /// 通过缩略图 获取目标图地址
        /// </summary>
        /// <param name="thumbName"></param>
        /// <returns></returns>
        public static string GetTargetPathFromThumb(string thumbName)
        {
            string target = thumbName;
            if (!string.IsNullOrEmpty(thumbName))
            {
                // Cuts at the last _thumb and re-attaches the extension, so a_thumb.jpg becomes
                // a.jpg. A name starting with _thumb (index 0) or lacking it comes back unchanged.
                int index = thumbName.LastIndexOf("_thumb", StringComparison.InvariantCulture);
                if (index > 0)
                {
                    target = thumbName.Substring(0, index) + Path.GetExtension(thumbName);
                }
            }
            return target;
        }

        /// <summary>
        /// 图片转Base64编码格式
        /// </summary>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public static string ImageToBase64(string imageFileName)
        {
            // Re-encodes any image GDI+ can load as JPEG and returns its Base64 text, or null on
            // any failure such as a missing or unreadable file.
            string result;
            try
            {

                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(imageFileName))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        byte[] arr = new byte[ms.Length];
                        ms.Position = 0;
                        // Reads from position 0 because Save left the stream at its end.
                        ms.Read(arr, 0, (int)ms.Length);
                        ms.Close();
                        result = Convert.ToBase64String(arr);
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }
    }
}
