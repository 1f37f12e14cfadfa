/*
 * Renders a WPF Visual or Brush into a frozen bitmap. A visual is wrapped in a VisualBrush and
 * painted as a rectangle into a DrawingVisual. RenderTargetBitmap renders that, and the result is
 * decoded again from a PNG stream into a BitmapImage. The shorter overloads supply size and DPI,
 * using a fixed 96, the system DPI, or the visual's bounds scaled to a maximum side.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PritaZa.Mathematics;
using PritaZa.Windows;
using Annotations = PritaZa.Diagnostics.Annotations;

namespace PritaZa.Media.Imaging
{
	/// <summary>
	///     用于将任意 Visual 对象转换为 BitmapSource 的扩展方法
	/// </summary>
	public static class VisualBitmapExtensions
	{
		private const int dpiX = 96;
		private const int dpiY = 96;

		public static BitmapSource ToImageSource(this Visual visual, Size size, double dpiX, double dpiY)
		{
			return new VisualBrush(visual).ToImageSource(size, dpiX, dpiY);
		}

		public static BitmapSource ToImageSource(this Brush brush, Size size, double dpiX, double dpiY)
		{
			var drawingVisual = new DrawingVisual();
			using (var drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.DrawRectangle(brush, null, new Rect(size));
			}

			var bitmap = new BitmapImage();

			// The pixel size is the device-independent size times dpi/96, truncated: 200 x 100 at
			// 144 DPI gives 300 x 150 pixels. If either side is 0.001 or less, rendering is
			// skipped and an uninitialised, unfrozen BitmapImage is returned.
			if (Math.Abs(size.Width) > 0.001 && Math.Abs(size.Height) > 0.001)
			{
				var renderTargetBitmap = new RenderTargetBitmap(
					(int)(size.Width * dpiX / 96), (int)(size.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);

				renderTargetBitmap.Render(drawingVisual);

				bitmap.BeginInit();
				bitmap.DecodePixelWidth = (int)(size.Width * dpiX / 96);
				bitmap.DecodePixelHeight = (int)(size.Height * dpiY / 96);
				bitmap.StreamSource = renderTargetBitmap.ToMemoryStream(ImageFormat.Png);
				bitmap.EndInit();
				// Freezing makes the result read-only so it can be used from other threads.
				bitmap.Freeze();
			}

			return bitmap;
		}

		/// <summary>
		///     将 <see cref="Visual" /> 对象转换为 <see cref="BitmapSource" /> 对象并指定渲染目标的大小
		/// </summary>
		/// <param name="visual">该实例的扩展方法所附属的 UI 对象</param>
		/// <param name="size">渲染的大小</param>
		public static BitmapSource ToImageSource([Annotations.NotNull]this Visual visual, Size size)
		{
			if (visual == null) throw new System.ArgumentNullException(nameof(visual));
			return visual.ToImageSource(size, dpiX, dpiY);
		}

		/// <summary>
		///     将 <see cref="Visual" /> 对象转换为 <see cref="BitmapSource" /> 对象
		/// </summary>
		/// <param name="visual">渲染的UI对象</param>
		public static BitmapSource ToImageSource([Annotations.NotNull]this Visual visual)
		{
			if (visual == null) throw new ArgumentNullException(nameof(visual));

			Rect rect = VisualTreeHelper.GetDescendantBounds(visual);

			// Empty bounds, as for a visual with no rendered content, yield null rather than an
			// empty bitmap.
			return rect != Rect.Empty ? visual.ToImageSource(rect.Size, Dpi.System.X, Dpi.System.Y) : null;
		}

		/// <summary>
		///     用于摘要将 <see cref="Visual" /> 转换为 <see cref="BitmapSource" />，并限制绘制的最大长度大小
		/// </summary>
		/// <param name="maxDimension">绘制区域的最大边的大小</param>
		public static BitmapSource ToImageSource([Annotations.NotNull]this Visual visual, double maxDimension)
		{
			if (visual == null) throw new ArgumentNullException(nameof(visual));
			if (maxDimension <= 0d) throw new ArgumentOutOfRangeException(nameof(maxDimension));

			Rect bound = VisualTreeHelper.GetDescendantBounds(visual);

			//控制图片大小并保持长宽比不变
			var size = bound.Height > bound.Width
				? Geometry2D.UniformSetHeight(bound, maxDimension)
				: Geometry2D.UniformSetWidth(bound, maxDimension);

			// The longer side of the bounds is set to maxDimension through Geometry2D, and the
			// result is rendered at the fixed 96 DPI.
			return visual.ToImageSource(size.Size);
		}
	}
}
