/*
 * Represents a named bitmap encoding format and hands out one shared instance per format name and
 * per WPF dispatcher thread. A static table maps upper-case names to encoder factories. The
 * constructor checks a name against that table, and CreateEncoder builds a fresh encoder after
 * checking the calling thread. A nested provider keeps weak references to created instances in a
 * locked list, so the static properties and FromFileName return a cached instance while it is
 * still alive and create a new one otherwise. Equality and hashing compare only Name.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Threading;

#endregion

#region using PritaZa
using Annotations = PritaZa.Diagnostics.Annotations;
#endregion

namespace PritaZa.Media.Imaging
{
	/// <summary>
	///     图片编码功能类
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("ImageFormat Name={Name}")]
	public sealed class ImageFormat : DispatcherObject
	{
		/// <summary>
		/// Names are upper-cased before the lookup, so "png" and "Png" both become PNG; a leading
		/// dot is rejected, which keeps strings such as ".png" out, and FromFileName strips the dot
		/// itself.
		/// </summary>
		public ImageFormat([Annotations.NotNull]string name)
		{
			if (name == null) throw new ArgumentNullException("name");

			if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("不能使用空字符串作为文件格式。", "name");

			if (name.StartsWith(".")) throw new ArgumentException("输入是 name 是图片编码格式，不能使用“.”形式的扩展名。");

			name = name.ToUpperInvariant();

			// This check uses the encoder table, which holds JPEG as well as JPG, so a directly
			// constructed instance accepts either spelling.
			if (!BitmapEncoderCreatorList.ContainsKey(name))
			{
				throw new NotSupportedException("暂时不支持" + name + "格式，现在能支持的格式有" + string.Join(" ", BitmapEncoderCreatorList.Select(x => x.Key)));
			}
			this.name = name;
		}

		#region Static
		private static Dictionary<string, Func<BitmapEncoder>> BitmapEncoderCreatorList
		{
			get
			{
				return bitmapEncoderCreatorList;
			}
		}
		private const string PngName = "PNG";

		private const string JpgName = "JPG";

		private const string JpegName = "JPEG";

		private const string BmpName = "BMP";

		private const string GifName = "GIF";

		private const string TiffName = "TIFF";

		private const string WmpName = "WMP";
		#region Static Constructors
		static ImageFormat()
		{
			Func<BitmapEncoder> createJpgEncoder = () => new JpegBitmapEncoder();

			bitmapEncoderCreatorList = new Dictionary<string, Func<BitmapEncoder>>
			{
				{PngName, ()=>new PngBitmapEncoder()},
				{JpgName, createJpgEncoder},
				{JpegName, createJpgEncoder},
				{BmpName,()=>new BmpBitmapEncoder()},
				{GifName,()=>new GifBitmapEncoder()},
				{TiffName,()=>new TiffBitmapEncoder()},
				{WmpName,()=>new WmpBitmapEncoder()}
			};
		}
		#endregion Static Constructors

		#region Static ImageFormat Class
		/// <summary>
		/// Cache entry pairing a format name with a weak reference to the instance created for it,
		/// so an instance no longer referenced elsewhere can be collected and its entry later
		/// pruned.
		/// </summary>
		private class ImageFormatProvider
		{
			private readonly WeakReference<ImageFormat> imageFormatReference;
			private static readonly Dictionary<string, Func<ImageFormat>> imageFormatCreatorList;
			private static readonly List<ImageFormatProvider> cachedImageFormatProviderList;

			private readonly string name;

			#region Static Constructors
			/// <summary>
			/// Six names are registered here and JPEG is not among them, so GetImageFormat rejects
			/// it; FromFileName maps JPEG to JPG before calling it.
			/// </summary>
			static ImageFormatProvider()
			{
				imageFormatCreatorList = new Dictionary<string, Func<ImageFormat>>();
				cachedImageFormatProviderList = new List<ImageFormatProvider>();
				Register(PngName);
				Register(JpgName);
				Register(BmpName);
				Register(GifName);
				Register(TiffName);
				Register(WmpName);
			}
			#endregion Static Constructors

			public static ImageFormat GetImageFormat(string formatName)
			{
				// Instances derive from DispatcherObject and belong to the thread that created
				// them, so the cache is searched per dispatcher: the same name requested from two
				// threads yields two instances.
				var currentDispatcher = Dispatcher.CurrentDispatcher;

				if (!ImageFormatCreatorList.ContainsKey(formatName))
				{
					throw new NotSupportedException("暂时不支持" + formatName + "格式，现在能支持的格式有" + string.Join(" ", ImageFormatCreatorList.Select(y => y.Key)));
				}

				if (formatName == JpegName)
				{
					formatName = JpgName;
				}

				// Dead weak references are removed during the same scan. After RemoveAt the index
				// is stepped back because the next entry shifts into the freed slot: with [dead,
				// PNG], index 0 is removed, index returns to 0, and PNG is checked next.
				lock (CachedImageFormatProviderList)
				{
					for (var index = 0; index < CachedImageFormatProviderList.Count; index++)
					{
						var cachedProvider = CachedImageFormatProviderList[index];
						ImageFormat target;
						if (!cachedProvider.ImageFormat.TryGetTarget(out target))
						{
							CachedImageFormatProviderList.RemoveAt(index);
							index--;
						}
						else if (target.Dispatcher == currentDispatcher && target.Name == formatName)
						{
							return target;
						}
					}

					ImageFormat temp;

					// The new instance goes back through the out parameter while the provider
					// keeps only a weak reference, so the caller's strong reference is what keeps
					// the cached entry alive.
					var formatProvider = new ImageFormatProvider(formatName, out temp);
					CachedImageFormatProviderList.Add(formatProvider);

					return temp;
				}
			}

			public static Dictionary<string, Func<ImageFormat>> ImageFormatCreatorList
			{
				get
				{
					return imageFormatCreatorList;
				}
			}

			private WeakReference<ImageFormat> ImageFormat
			{
				get
				{
					return imageFormatReference;
				}
			}

			/// <summary>
			///     存储所有已经创建、还未失效的 ImageFormat 对象
			/// </summary>
			private static List<ImageFormatProvider> CachedImageFormatProviderList
			{
				get
				{
					return cachedImageFormatProviderList;
				}
			}

			private ImageFormatProvider(string name, out ImageFormat imageFormat)
			{
				if (name == JpegName)
				{
					name = JpgName;
				}

				imageFormat = ImageFormatCreatorList[name]();
				imageFormatReference = new WeakReference<ImageFormat>(imageFormat);
				this.name = name;
			}

			public virtual string GetName()
			{
				return "ImageFormat.ImageFormatProvider Name=" + name;
			}

			/// <summary>
			/// The lambda captures formatName, so each factory builds an instance for its own name;
			/// Dictionary.Add throws if the same name is registered twice.
			/// </summary>
			internal static void Register(string formatName)
			{
				ImageFormatCreatorList.Add(formatName, () => new ImageFormat(formatName));
			}
		}
		#endregion Static ImageFormat Class
		#endregion Static

		#region Static ImageFormat Class
		private static readonly Dictionary<string, Func<BitmapEncoder>> bitmapEncoderCreatorList;

		private readonly string name;
		#endregion Static ImageFormat Class

		public static ImageFormat Png
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(PngName);
			}
		}

		public static ImageFormat Jpg
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(JpgName);
			}
		}

		public static ImageFormat Bmp
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(BmpName);
			}
		}

		public static ImageFormat Gif
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(GifName);
			}
		}

		public static ImageFormat Tiff
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(TiffName);
			}
		}

		public static ImageFormat Wmp
		{
			get
			{
				return ImageFormatProvider.GetImageFormat(WmpName);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// VerifyAccess throws on any thread other than the creating one; each call returns a new
		/// encoder, so frames from separate saves are not mixed.
		/// </summary>
		public BitmapEncoder CreateEncoder()
		{
			Dispatcher.VerifyAccess();
			return BitmapEncoderCreatorList[Name]();
		}

		/// <summary>
		///     将文件扩展名转换为 name 并创建 ImageFormat
		/// </summary>
		public static ImageFormat FromFileName(string fileName)
		{
			// GetExtension keeps the dot, which Substring(1) drops: "photo.jpeg" gives JPEG, which
			// is then mapped to JPG. A missing or unknown extension returns null instead of
			// throwing.
			var extension = System.IO.Path.GetExtension(fileName);

			if (!string.IsNullOrEmpty(extension))
			{
				var key = extension.Substring(1).ToUpperInvariant();

				if (key == JpegName)
				{
					key = JpgName;
				}
				if (ImageFormatProvider.ImageFormatCreatorList.ContainsKey(key))
				{
					return ImageFormatProvider.GetImageFormat(key);
				}
			}
			return null;
		}

		private static bool Equals(ImageFormat x, ImageFormat y)
		{
			if (x == null && y == null)
			{
				return true;
			}

			if (x != null && y != null)
			{
				return x.Name == y.Name;
			}
			return false;
		}

		private static bool Equals(ImageFormat x, object y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			var o = y as ImageFormat;

			return o != null && Equals(x, o);
		}

		/// <summary>
		///     比较两个ImageFormat是否拥有相同的 Name
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(this, obj);
		}

		/// <summary>
		/// Hashing by Name matches Equals, so same-named instances from different dispatchers are
		/// equal and hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
	}
}
