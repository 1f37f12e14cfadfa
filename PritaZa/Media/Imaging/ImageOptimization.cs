/*
 * Prepares an image file for WPF by writing a processed copy into a target directory. GIF and SVG
 * are copied unchanged. Other files are rotated from EXIF data when small enough, decoded at a
 * reduced size when they exceed a pixel budget, and rewritten through System.Drawing when their
 * DPI differs from the standard screen DPI. New outputs get GUID file names in the target
 * directory, and null is returned when the image size cannot be read. SaveToFile encodes a
 * BitmapSource using either a given ImageFormat or one taken from the file extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace PritaZa.Media.Imaging
{
	/// <summary>
	/// 优化图片功能实现
	/// </summary>
	public static class ImageOptimization
	{
		/// <summary>
		/// 优化成32位的ARGB格式，使得能够导入到WPF项目中
		/// </summary>
		public static string Optimization(string filePath, string desDir, int maxImageWidth, int maxImageHeight, bool copyNewFile = true)
		{
			//记录图片最大的像素数，防止OOM
			double maxPixelCount = maxImageWidth * maxImageHeight;

			if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(desDir))
			{
				throw new ArgumentException("FilePath or desDir can not be null or empty.");
			}

			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(filePath + " dose not exist.");
			}

			//判断文件夹是否存在
			if (!Directory.Exists(desDir))
			{
				Directory.CreateDirectory(desDir);
			}

			var extension = Path.GetExtension(filePath);

			//如果不需要替换原始文件
			if (copyNewFile)
			{
				// With copyNewFile set, every later step works on this GUID-named copy inside
				// desDir, leaving the caller's file unchanged.
				var tempPath = Path.Combine(desDir, Guid.NewGuid() + extension);
				File.Copy(filePath, tempPath, true);
				filePath = tempPath;
			}

			var filePathToSave = Path.Combine(desDir, Guid.NewGuid() + extension);

			if (!string.IsNullOrEmpty(extension))
			{
				//faster方式，SVG $ GIF 两种格式直接返回地址
				switch (extension.ToLower(CultureInfo.InvariantCulture))
				{
				// GIF and SVG skip rotation, scaling and DPI handling; resetting attributes to
				// Normal keeps a read-only source from producing a read-only output.
				case ".gif":
				case ".svg":
					File.Copy(filePath, filePathToSave, true);
					File.SetAttributes(filePathToSave, FileAttributes.Normal);

					return filePathToSave;
				}
			}

            // Rotation is tried only below 33 * 1024 * 1024 = 34,603,008 bytes; any exception is
            // swallowed and filePath keeps its unrotated value.
            try
            {
                //文件小于33MB时，按照EXIF信息进行相应的旋转以保证图片不被变形
                if (new FileInfo(filePath).Length < 33 * 1024 * 1024)
                {
                    using (var exif = new ExifHelper(filePath, desDir))
                    {
                        filePath = exif.GetRotatedImage();
                    }
                }
            }
            catch (Exception)
            {
                //不做处理，尽量能保存图片
            }

			//获取源图片的大小
			var sourceBitmap = CreateImageWithoutColorProfile(new Uri(filePath, UriKind.RelativeOrAbsolute));

			int sourceWidth;
			int sourceHeight;
			//获取不到源图片的大小时返回空
			try
			{
				// If reading the pixel size throws, the method returns null instead of a path.
				sourceWidth = sourceBitmap.PixelWidth;
				sourceHeight = sourceBitmap.PixelHeight;
			}
			catch (Exception)
			{
				return null;
			}

			//如果所请求的像素数少于最大像素值（常量），则直接复制
			if (sourceWidth * sourceHeight <= maxPixelCount)
			{
				// When the working file already sits in the target directory, as after the
				// copyNewFile step, it becomes the result instead of being copied again.
				if (Path.GetDirectoryName(filePath) != Path.GetDirectoryName(filePathToSave))
				{
					File.Copy(filePath, filePathToSave, true);
					File.SetAttributes(filePathToSave, FileAttributes.Normal);
				}
				else
				{
					filePathToSave = filePath;
				}
			}
			else
			{
				var tempBitmapImage = new BitmapImage();
				tempBitmapImage.BeginInit();
				tempBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
				//按照长宽比按比例收缩大小
				tempBitmapImage.DecodePixelWidth = (int)Math.Sqrt(maxPixelCount * sourceWidth / sourceHeight);
				tempBitmapImage.DecodePixelHeight = (int)Math.Sqrt(maxPixelCount * sourceHeight / sourceWidth);
				tempBitmapImage.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
				tempBitmapImage.EndInit();
				if (sourceBitmap.CanFreeze)
				{
					sourceBitmap.Freeze();
				}

				// The format follows the extension of filePathToSave, with PNG used for extensions
				// ImageFormat does not know.
				tempBitmapImage.SaveToFile(filePathToSave, true);
			}

			// The DPI check reads sourceBitmap, the full-size decode of the working file, even
			// when the saved file is the downscaled one.
			return GenerateFileName(sourceBitmap, filePathToSave, desDir);
		}

		/// <summary>
		/// 读取图片数据并忽略颜色信息
		/// </summary>
		/// <param name="uri">URI地址</param>
		public static BitmapImage CreateImageWithoutColorProfile(Uri uri)
		{
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
			bitmapImage.UriSource = uri ?? throw new ArgumentNullException(nameof(uri));
			bitmapImage.EndInit();

			return bitmapImage;
		}

		/// <summary>
		/// 保存图片到指定路径
		/// </summary>
		/// <param name="bitmap">位图数据</param>
		/// <param name="format">文件格式</param>
		/// <param name="fileName">文件名</param>
		/// <param name="overwrite">覆盖重写</param>
		/// <exception cref="System.ArgumentNullException"> bitmap为空</exception>
		/// <exception cref="System.IO.IOException">如果文件存在且overwrite被设置为false时</exception>
		public static void SaveToFile([PritaZa.Diagnostics.Annotations.NotNull]this BitmapSource bitmap,
			ImageFormat format,
			string fileName,
			bool overwrite = false)
		{
			if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));

			// The check runs before encoding, so with overwrite false nothing is written; with
			// overwrite true, File.Create truncates the existing file.
			if (File.Exists(fileName) && !overwrite)
			{
				throw new IOException("File " + fileName + " already Exists.");
			}

			var encoder = format.CreateEncoder();

			if (encoder == null)
			{
				throw new NotSupportedException(format.Name + " format is not supported.");
			}

			if (encoder.Frames == null)
			{
				encoder.Frames = new List<BitmapFrame>();
			}

			// Only one frame is added, so the output always holds a single frame.
			encoder.Frames.Add(BitmapFrame.Create(bitmap));

			using (var stream = File.Create(fileName))
			{
				encoder.Save(stream);
			}
		}

		/// <summary>
		/// 保存图片到指定路径
		/// </summary>
		/// <param name="bitmap">位图数据</param>
		/// <param name="fileName">文件名</param>
		/// <param name="overwrite">覆盖重写</param>
		/// <exception cref="System.ArgumentNullException"> bitmap为空</exception>
		/// <exception cref="System.IO.IOException">如果文件存在且overwrite被设置为false时</exception>
		public static void SaveToFile(this BitmapSource bitmap, string fileName, bool overwrite = false)
		{
			var format = ImageFormat.FromFileName(fileName);

			// An unknown or missing extension still writes PNG data under the given file name.
			bitmap.SaveToFile(format ?? ImageFormat.Png, fileName, overwrite);
		}

		/// <summary>
		/// 根据源图片的DPI值和目标图片的DPI值，处理图片
		/// </summary>
		/// <param name="bitmapImage">源图片</param>
		/// <param name="filePath">源图片地址</param>
		/// <param name="directoryPath">处理后图片的临时文件地址</param>
		/// <returns>返回处理后的图片文件地址</returns>
		private static string GenerateFileName(BitmapImage bitmapImage, string filePath, string directoryPath)
		{
            //生成一个新的文件地址
            var tempPath = Path.Combine(directoryPath, Guid.NewGuid() + Path.GetExtension(filePath));

			//如果无需大改，直接返回原来的文件地址
			if (!IsNeedChangeImageDpi(bitmapImage, Windows.Dpi.ScreenStandard))
			{
				// When both DPI axes are within 0.1 of the standard screen DPI, the input path is
				// returned and the generated temp path is never created.
				return filePath;
			}
			//由于WIC 残疾，无法保持原来的图片质量格式，因此需要通过DrawingImage处理之后返回
			ChangeImageDpi(filePath, tempPath, Windows.Dpi.ScreenStandard);
			return tempPath;
		}

		/// <summary>
		/// 使用System.Drawing改变图片DPI值
		/// </summary>
		/// <param name="inputFilePath">输入文件地址</param>
		/// <param name="outputFilePath">输出文件地址</param>
		/// <param name="dpi">输出文件的DPI值</param>
		private static void ChangeImageDpi(string inputFilePath, string outputFilePath, Windows.Dpi dpi)
		{
			// FileShare.ReadWrite allows opening a file that other handles still hold; the stream
			// must stay open while the Image decoded from it is in use, hence the nesting.
			using (var tempFileStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				using (var img = Image.FromStream(tempFileStream, false, false))
				{
					// Depths above 32 bits per pixel, such as 48 or 64, are reduced to 32bpp ARGB
					// before saving; lower depths are saved in their original container format
					// through RawFormat.
					if (Image.GetPixelFormatSize(img.PixelFormat) > 32)
					{
						using (var bitmap = ConvertTo32BppArgb(img, PixelFormat.Format32bppArgb))
						{
							bitmap.SetResolution((float)dpi.X, (float)dpi.Y);
							bitmap.Save(outputFilePath);
						}
					}
					else
					{
						using (var bitmap = new Bitmap(img))
						{
							bitmap.SetResolution((float)dpi.X, (float)dpi.Y);
							bitmap.Save(outputFilePath, img.RawFormat);
						}
					}
				}
			}
		}

		/// <summary>
		/// 转换位图的格式
		/// </summary>
		/// <param name="image">图片</param>
		/// <param name="pixelFormat">转换后的格式</param>
		/// <returns>返回处理后的位图图片</returns>
		private static Bitmap ConvertTo32BppArgb(Image image, PixelFormat pixelFormat)
		{
			using (var tempBitmap = new Bitmap(image))
			{
				// Clone produces a new bitmap in the requested format that the caller must
				// dispose, while the intermediate copy is disposed here.
				return tempBitmap.Clone(new System.Drawing.Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height), pixelFormat);
			}
		}

		/// <summary>
		/// 判断图片的DPI值是否与指定的DPI值不同
		/// </summary>
		public static bool IsNeedChangeImageDpi(BitmapSource bitmap, Windows.Dpi dpiChangingTo)
		{
			// Each axis uses a 0.1 tolerance: 96.05 against 96 needs no change, while 72 against
			// 96 does.
			return Math.Abs(bitmap.DpiX - dpiChangingTo.X) > 0.1 || Math.Abs(bitmap.DpiY - dpiChangingTo.Y) > 0.1;
		}
	}
}
