using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PritaZa.Media.Imaging
{
	/// <summary>
	/// 按照图片 EXIF 的 Orientation 信息把图片转正
	/// </summary>
	public sealed class ExifHelper : IDisposable
	{
		private const int OrientationId = 0x0112;

		private readonly string filePath;
		private readonly string destDir;
		private Image image;

		public ExifHelper(string filePath, string destDir)
		{
			this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
			this.destDir = destDir ?? throw new ArgumentNullException(nameof(destDir));
		}

		/// <summary>
		/// 返回转正后的图片地址（保存在 destDir），不需要旋转时返回原地址
		/// </summary>
		public string GetRotatedImage()
		{
			// Reading the bytes into memory first keeps GDI+ from locking the source file while
			// the image is alive.
			image = Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath)));
			var item = image.PropertyItems.FirstOrDefault(p => p.Id == OrientationId);
			// If the tag is absent or its value is outside 2–8, the image is left unrotated and
			// the original path is returned.
			var flip = item == null ? RotateFlipType.RotateNoneFlipNone : ToRotateFlip(BitConverter.ToUInt16(item.Value, 0));
			if (flip == RotateFlipType.RotateNoneFlipNone)
			{
				return filePath;
			}

			// RawFormat is read before RotateFlip, which can change it to an in-memory bitmap
			// format.
			var format = image.RawFormat;
			image.RotateFlip(flip);
			// The tag is removed so viewers do not rotate the already upright output a second
			// time.
			image.RemovePropertyItem(OrientationId);
			Directory.CreateDirectory(destDir);
			// A GUID name avoids clashes in destDir, and the source extension is kept.
			var rotatedPath = Path.Combine(destDir, Guid.NewGuid() + Path.GetExtension(filePath));
			image.Save(rotatedPath, format);
			return rotatedPath;
		}

		private static RotateFlipType ToRotateFlip(int orientation)
		{
			switch (orientation)
			{
			case 2: return RotateFlipType.RotateNoneFlipX;
			case 3: return RotateFlipType.Rotate180FlipNone;
			case 4: return RotateFlipType.Rotate180FlipX;
			case 5: return RotateFlipType.Rotate90FlipX;
			case 6: return RotateFlipType.Rotate90FlipNone;
			case 7: return RotateFlipType.Rotate270FlipX;
			case 8: return RotateFlipType.Rotate270FlipNone;
			default: return RotateFlipType.RotateNoneFlipNone;
			}
		}

		/// <summary>
		/// image is only set by GetRotatedImage, so disposing earlier does nothing.
		/// </summary>
		public void Dispose()
		{
			image?.Dispose();
			image = null;
		}
	}
}
