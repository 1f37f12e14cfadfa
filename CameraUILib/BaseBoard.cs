/*
 * A WPF UserControl base class that turns mouse, stylus and touch input into freehand strokes,
 * erasing, and pan, zoom and rotation of content inside a Viewbox. The pen mode decides what the
 * mouse handlers do: PEN draws into VisualCanvas children of gd_stroke, ERASER trims those
 * canvases, and POINTER pans. Every transform method expects vbox.RenderTransform to be a
 * TransformGroup holding a TranslateTransform, ScaleTransform and RotateTransform at indexes 0, 1
 * and 2. Stylus contacts are tracked by device id. Several contacts, or one large touch, switch
 * the mode for a while, and the previous mode is kept in a static field that all boards share.
 */
using CameraUILib;
using ZalmeVo;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace CameraUILib
{
	public class BaseBoard : UserControl
	{
		#region 属性
		/// <summary>
		/// 内容偏移量
		/// </summary>
		public Vector ContentOffset { get; set; }
		/// <summary>
		/// 内容放大缩小量
		/// </summary>
		public double ContentScale = 1;
		/// <summary>
		/// 控件内部缩放量
		/// </summary>
		protected double VboxScale = 1;
		protected FrameworkElement img_eraser { get; set; }
		protected Grid gd_stroke { get; set; }
		protected Grid zhezhao { get; set; }
		protected RowDefinition zhezhaotop { get; set; }
		protected RowDefinition zhezhaobottom { get; set; }
		protected RowDefinition zhezhaohorcenter { get; set; }
		protected ColumnDefinition zhezhaovercenter { get; set; }
		protected ColumnDefinition zhezhaoleft { get; set; }
		protected ColumnDefinition zhezhaoright { get; set; }
		protected Viewbox vbox { get; set; }
		/// <summary>
		/// Read fresh from the group on every access, because other methods replace
		/// vbox.RenderTransform with a modified clone. Setting X or Y here changes the translate
		/// child of whichever group is current.
		/// </summary>
		public TranslateTransform gd_transform => (vbox.RenderTransform as TransformGroup).Children[0] as TranslateTransform;

		/// <summary>
		/// Sum of the rotations added by ImageEnhance, so that ImagenoEnhance can subtract exactly
		/// that much.
		/// </summary>
		private double enhanceangle = 0; 
		#endregion

		#region 变量
		/// <summary>
		/// 笔的宽度
		/// </summary>
		private int penWidth = 3;
		/// <summary>
		/// 笔的颜色
		/// </summary>
		private Color penColor = (Color)ColorConverter.ConvertFromString("#E02020");
		/// <summary>
		/// 画笔模式
		/// </summary>
		private PenMode penMode = PenMode.POINTER;
		/// <summary>
		/// Set on mouse down and cleared on mouse up or leave. Move events do nothing while it is
		/// false.
		/// </summary>
		private bool isMuseDown;
		/// <summary>
		/// The stroke being drawn. Null means the next point handed to initStroke starts a new
		/// stroke.
		/// </summary>
		private StrokeVisual currentStrokeVisual;
		/// <summary>
		/// Used as a stack: Undo removes and reverts the last entry. One entry can be a single new
		/// stroke or all canvases changed by one eraser pass.
		/// </summary>
		private List<UndoData> undoDatas = new List<UndoData>();
		private List<VisualCanvas> strokeCanvases = new List<VisualCanvas>();
		private Point lastPoint;
		/// <summary>
		/// Stylus device ids currently in contact. The count picks between drawing with one contact
		/// and switching to pointer with two to five.
		/// </summary>
		private List<int> touchIds = new List<int>();
		/// <summary>
		/// Static, so the constructor of any board overwrites it for all instances.
		/// </summary>
		private static int rectangleClear { get; set; } = 45;

		public bool IsSelected;
		protected bool isScreenBoard;
		/// <summary>
		/// Contact-area threshold for switching to the eraser, kept as the square of
		/// rectangleClear. For example, a configured value of 30 gives 900.
		/// </summary>
		private static double SquareRect = 45 * 45;

		// 铅笔转橡皮 当前模式保存
		private static  PenMode PrePenModeFiveFinger = PenMode.None;
		#endregion

		#region 构造
		/// <summary>
		/// Wires the input handlers and reloads the eraser threshold from the app settings. Because
		/// the threshold is static, each new board refreshes it for every board.
		/// </summary>
		public BaseBoard()
		{
			// 鼠标事件
			this.PreviewMouseDown += BaseBoard_PreviewMouseDown;
			this.PreviewMouseMove += BaseBoard_PreviewMouseMove;
			this.PreviewMouseUp += BaseBoard_PreviewMouseUp;
			this.PreviewMouseWheel += BaseBoard_PreviewMouseWheel;

			//触控笔事件
			this.PreviewStylusDown += BaseBoard_PreviewStylusDown;
			this.PreviewStylusMove += BaseBoard_PreviewStylusMove;
			this.PreviewStylusUp += BaseBoard_PreviewStylusUp;
			// 触摸事件
			this.PreviewTouchDown+=Window_TouchHandler;
			// If the "app"/"rectangle" value does not parse, rectangleClear falls back to 45 and
			// SquareRect keeps its previous value.
			string strRec = CamHelper.CameraHelper.GetInIValue("app", "rectangle");
			int rectangle = 0; 
			if ( int.TryParse(strRec, out rectangle))
			{
				rectangleClear = rectangle;
				SquareRect = rectangleClear * rectangleClear;
			}
			else
			{
				rectangleClear = 45;
			}
		}

		/// <summary>
		/// 触控笔抬起
		/// </summary>
		private void BaseBoard_PreviewStylusUp(object sender, StylusEventArgs e)
		{
			touchIds.Remove(e.StylusDevice.Id);
			isMuseDown = false;
			currentStrokeVisual = null;
			img_eraser.Visibility = Visibility.Hidden;
			// The saved mode is restored only after the last contact has lifted, and only if it
			// differs from the current mode. A saved ERASER mode is not restored here and stays
			// stored.
			if (PrePenModeFiveFinger != PenMode.None && PrePenModeFiveFinger != penMode && touchIds.Count < 1)
			{
				if (PrePenModeFiveFinger != PenMode.ERASER)
				{
					SetPenMode(PrePenModeFiveFinger);
					PrePenModeFiveFinger = PenMode.None;
				}
			}

		}

		/// <summary>
		/// 平板触控笔滑动
		/// </summary>
		private void BaseBoard_PreviewStylusMove(object sender, StylusEventArgs e)
		{
			// The id is registered on move as well as on down, so the count covers every contact
			// seen during the gesture.
			if (!touchIds.Contains(e.StylusDevice.Id))
			{
				touchIds.Add(e.StylusDevice.Id);
			}
			// With one contact in PEN mode, points are taken relative to gd_stroke. initStroke
			// creates the stroke on the first point, and AddPoint gets true only for the last
			// point of each batch.
			if (touchIds.Count == 1 && penMode == PenMode.PEN)
			{
				StylusPointCollection styluspoints = e.GetStylusPoints(gd_stroke);

				for (int i = 0; i < styluspoints.Count; i++)
				{
					StylusPoint stylusPoint = styluspoints[i];
					initStroke(stylusPoint.X, stylusPoint.Y);
					currentStrokeVisual.AddPoint(stylusPoint.X, stylusPoint.Y, i == styluspoints.Count - 1);
				}
			}
			else if (touchIds.Count >= 2 && touchIds.Count <= 5 && penMode == PenMode.PEN)
			{
				// With two to five contacts, the stroke just started is dropped and PEN is
				// remembered. The switch to POINTER lets manipulation pan and zoom, and stylus up
				// switches back.
				UndoCurrentStroke();
				PrePenModeFiveFinger = penMode;
				SetPenMode(PenMode.POINTER);
			}
		}

		/// <summary>
		/// 触控笔按下，加入记忆集合
		/// </summary>
		private void BaseBoard_PreviewStylusDown(object sender, StylusDownEventArgs e)
		{
			if (!touchIds.Contains(e.StylusDevice.Id))
			{
				touchIds.Add(e.StylusDevice.Id);
			}
		}

		/// <summary>
		/// 平板触控，切换为橡皮
		/// </summary>
		private void Window_TouchHandler(object sender, TouchEventArgs e)
		{
			TouchPoint myTouchPoint = e.GetTouchPoint(this);
			// Compares the contact's width times height with the threshold. For example, a 50×50
			// contact gives 2500, which is at least 2025 (45²), so the board switches to the
			// eraser and remembers the previous mode.
			if(myTouchPoint.Size.Width* myTouchPoint.Size.Height >= SquareRect)
			{
				if (penMode != PenMode.ERASER)
				{
					PrePenModeFiveFinger = penMode;
					SetPenMode(PenMode.ERASER);
				}
			}
		}



		/// <summary>
		/// 初始化笔画
		/// </summary>
		private void initStroke(double x, double y)
		{
			// 如果笔画为空，即点击新开始画
			if (currentStrokeVisual == null)
			{
				// Stroke width is compensated by the combined Viewbox and content scale.
				currentStrokeVisual = new StrokeVisual(VboxScale * ContentScale, penWidth, penColor);
				currentStrokeVisual.AddPoint(x, y, true);
				var visualCanvas = new VisualCanvas(currentStrokeVisual);
				// The canvas is added to gd_stroke for display, to strokeCanvases so the eraser
				// can reach it, and as its own undo entry.
				visualCanvas.RemoveSelfEvent += VisualCanvas_RemoveSelfEvent;// 绑定自删除事件---笔画快捷擦
				// 加入笔画集合
				this.strokeCanvases.Add(visualCanvas);
				gd_stroke.Children.Add(visualCanvas);
				// 记录当前用于撤销
				undoDatas.Add(new UndoData(visualCanvas));
			}
		}

		/// <summary>
		/// 来自笔画Canvas的删除事件
		/// </summary>
		private void VisualCanvas_RemoveSelfEvent(VisualCanvas canvas)
		{
			strokeCanvases.Remove(canvas);
			gd_stroke.Children.Remove(canvas);
		}

		/// <summary>
		/// 鼠标按下
		/// </summary>
		private void BaseBoard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Taking focus on press lets the control receive keyboard input.
			this.Focus();
			isMuseDown = true;

			lastPoint = e.GetPosition(this);
			Point point = e.GetPosition(gd_stroke);

			if (penMode == PenMode.PEN)
			{
				// Mouse events raised from a stylus are marked handled and not drawn, because the
				// stylus handlers already draw the same contact.
				if (e.StylusDevice != null)//stylus不为空，即由平板触控笔触发，自动屏蔽不进入绘制
				{
					e.Handled = true;
				}
				else
				{
					initStroke(point.X, point.Y);
				}
			}
			else if (penMode == PenMode.ERASER)
			{
				// The eraser image is shown at the press point. Move events then re-center it
				// under the pointer.
				TranslateTransform eraser_transform = new TranslateTransform();
				eraser_transform.X = lastPoint.X;
				eraser_transform.Y = lastPoint.Y;
				img_eraser.Visibility = Visibility.Visible;
				img_eraser.RenderTransform = eraser_transform;
			}

		}

		/// <summary>
		/// 移动
		/// </summary>
		private void BaseBoard_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (isMuseDown)
			{
				Point point_t = e.GetPosition(this);
				Point point = e.GetPosition(gd_stroke);
				if (penMode == PenMode.PEN)
				{
					// 如果检测到平板触控笔按下，触控板绘画功能不再执行。因为触控笔会自动模拟触控板按下，为了让触控笔有效，麻烦放到前面
					if (e.StylusDevice != null)//stylus不为空，即由平板触控笔触发，自动屏蔽不进入绘制
					{
						e.Handled = true;
						return;
					}
					initStroke(point.X, point.Y);
					currentStrokeVisual.AddPoint(point.X, point.Y, true);
				}
				else if (penMode == PenMode.ERASER)
				{
					TranslateTransform eraser_transform = new TranslateTransform();
					// Subtracting half the image size centers the eraser image on the pointer in
					// control coordinates.
					eraser_transform.X = point_t.X - img_eraser.Width / 2;
					eraser_transform.Y = point_t.Y - img_eraser.Height / 2;
					img_eraser.RenderTransform = eraser_transform;
					foreach (var item in strokeCanvases)
					{
						// Each stroke canvas receives a rectangle in gd_stroke coordinates the
						// size of the eraser image, together with the combined scale.
						item.EraserRect(new Rect(point.X, point.Y, img_eraser.Width, img_eraser.Height), ContentScale * VboxScale);
					}
				}
				else if (penMode == PenMode.POINTER)
				{

					// 触控笔拖动时，触控板的滑动事件不执行，这是因为触控笔会自动模拟触控板滑动，为了正常触控笔移动要求屏蔽以下功能，建议放到前面
					point = e.GetPosition(this);
					// POINTER mode pans by adding the movement since the previous point to the
					// Viewbox translate. Stylus-raised mouse moves are skipped.
					if (e.StylusDevice == null)
					{
						var deltaX = point.X - lastPoint.X;
						var deltaY = point.Y - lastPoint.Y;
						gd_transform.X += deltaX;
						gd_transform.Y += deltaY;
					}
				}
				// The stored point is the base for the next move's delta.
				lastPoint = point;
			}
		}

		/// <summary>
		///  鼠标抬起
		/// </summary>
		private void BaseBoard_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Clearing currentStrokeVisual makes the next press start a new stroke.
			isMuseDown = false;
			currentStrokeVisual = null;
			img_eraser.Visibility = Visibility.Hidden;
			// After an eraser pass, each canvas reports through AddUndo whether it changed.
			// Changed canvases are grouped into one entry so that a single Undo restores the whole
			// pass.
			if (penMode == PenMode.ERASER)
			{
				UndoData undoData = new UndoData();
				foreach (var item in strokeCanvases)
				{
					if (item.AddUndo())
					{
						undoData.Add(item);
					}
				}
				if (undoData.GetCount() > 0)
				{
					undoDatas.Add(undoData);
				}
			}
		}
		/// <summary>
		///  鼠标移除区域
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// Leaving the control runs the mouse-up logic with null arguments, so that handler
			// must not read its event args.
			BaseBoard_PreviewMouseUp(this, null);
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// 鼠标滚轮 放大 缩小
		/// </summary>
		private void BaseBoard_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// The wheel zooms only in POINTER mode.
			if (penMode != PenMode.POINTER) { return; }
			double deltalScale = 1;
			// The multiplier counts wheel notches of 120 and uses at least 1. For example, Delta
			// 240 gives a factor of 1 + 0.14 × 2 = 1.28, and Delta 60 rounds to 0 and is treated
			// as 1.
			int DeltalScaleTime = Math.Abs(e.Delta / 120) > 0 ? Math.Abs(e.Delta / 120) : 1;
			if (e.Delta > 0)
			{
				deltalScale *= 1 + ZoomFactor * DeltalScaleTime;
			}
			else if (e.Delta < 0)
			{
				deltalScale /= 1 + ZoomFactor * DeltalScaleTime;
			}
			var oldScale = ContentScale;
			var targetScale = oldScale * deltalScale;
			// The scale is clamped to the range 0.1 to 16.
			targetScale = Math.Min(Math.Max(0.1, targetScale), 16);

			// The default Point? is null, so the zoom is centered on the middle of the control.
			UpdateScaleWithOffset(ContentScale, targetScale, default, (s, v) =>
			{
				ContentScale = s;
				ContentOffset = v;
				// Edits a clone of the group's scale child and assigns it back instead of changing
				// the live transform.
				TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
				ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
				st.ScaleX = ContentScale;
				st.ScaleY = ContentScale;
				vbox.RenderTransform = transformGroup;
			});
			return;
		}
		/// <summary>
		/// Per-notch and per-step zoom increment.
		/// </summary>
		public static readonly double ZoomFactor = 0.14;
		#endregion

		#region 方法
		/// <summary>
		/// 撤销一步
		/// </summary>
		public void Undo()
		{
			if (undoDatas.Count > 0)
			{
				var undoData = undoDatas.Last();
				undoDatas.Remove(undoData);
				undoData.Undo();
			}
		}

		/// <summary>
		/// 撤销单个笔画
		/// </summary>
		public void UndoCurrentStroke()
		{
			// Reverts the last undo entry only while a stroke is in progress and that stroke's
			// Strokes count is exactly 1.
			var undoData = undoDatas.LastOrDefault();
			if (undoData != null)
			{
				if (currentStrokeVisual!=null &&currentStrokeVisual.Strokes.Count()==1)
				{
					undoData.Undo();
					undoDatas.Remove(undoData);
				}
			}
		}

		/// <summary>
		/// 清除画板所有内容
		/// </summary>
		public void Disponse()
		{
			// Removes all stroke canvases and undo history together, so neither list points at
			// removed canvases.
			gd_stroke.Children.Clear();
			strokeCanvases.Clear();
			undoDatas.Clear();
		}

		/// <summary>
		/// 重新加载控件
		/// </summary>
		public virtual void ReloadView()
		{

		}

		/// <summary>
		/// 更新缩放偏移量
		/// </summary>
		/// <param name="oldScale">原缩放比例</param>
		/// <param name="newScale">新比例</param>
		/// <param name="center">中心点位置</param>
		/// <param name="update">更新值回调</param>
		public void UpdateScaleWithOffset(double oldScale, double newScale, Point? center, Action<double, Vector> update)
		{
			// Computes the offset that keeps the point (x, y) fixed on screen while scaling. For
			// example, with x = 400, cx = 0 and a scale going from 1 to 2: 400 − 2 × (400 − 0) =
			// −400.
			var cx = ContentOffset.X;
			var cy = ContentOffset.Y;
			double x, y;
			if (!center.HasValue)
			{
				x = this.ActualWidth / 2; y = this.ActualHeight / 2;
			}
			else
			{
				x = center.Value.X; y = center.Value.Y;
			}
			var newOffset = new Vector(x - newScale / oldScale * (x - cx), y - newScale / oldScale * (y - cy));
			// The callback decides how to apply the new scale and offset. Callers here store both
			// and set only the scale child.
			update(newScale, newOffset);
		}

		/// <summary>
		/// 开始手指拖动或缩放
		/// </summary>
		protected override void OnManipulationStarting(ManipulationStartingEventArgs args)
		{
			// Manipulation values are reported relative to this control.
			args.ManipulationContainer = this;
			args.Handled = false;
			base.OnManipulationStarting(args);
		}

		/// <summary>
		/// 手指拖动或缩放
		/// </summary>
		protected override void OnManipulationDelta(ManipulationDeltaEventArgs args)
		{
			var sourceElement = args.Source as UIElement;
			var transform = sourceElement.RenderTransform;
			var delta = args.DeltaManipulation;
			Point point = args.ManipulationOrigin;

			// 手指少于3个且有缩放
			if (touchIds.Count < 3 && delta.Scale.X != 1)
			{
				Console.WriteLine("正在双手指缩放");
				// A pinch with fewer than three tracked stylus ids multiplies the current scale by
				// the gesture's scale, clamped to 0.1–16.
				var deltalScale = ContentScale * delta.Scale.X;
				deltalScale = Math.Min(Math.Max(0.1, deltalScale), 16);

				UpdateScaleWithOffset(ContentScale, deltalScale, default, (s, v) =>
				{
					ContentScale = s;
					ContentOffset = v;
					TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
					ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
					st.ScaleX = ContentScale;
					st.ScaleY = ContentScale;
					vbox.RenderTransform = transformGroup;
				});
			}
			
			{
				// Translation is applied on every delta, including deltas that also zoom.
				gd_transform.X += delta.Translation.X;
				gd_transform.Y += delta.Translation.Y;
			}

			// Marking the event handled stops it from reaching parent elements.
			args.Handled = true;
			base.OnManipulationDelta(args);
		}

		/// <summary>
		/// 设置画笔模式
		/// </summary>
		public void SetPenMode(PenMode mode)
		{
			// Manipulation is enabled only in POINTER mode. A screen board also stops hit testing
			// in POINTER mode, so input reaches whatever lies beneath it.
			this.IsManipulationEnabled = (mode == PenMode.POINTER);
			if (isScreenBoard)
			{
				this.IsHitTestVisible = !(mode == PenMode.POINTER);
			}
			penMode = mode;
		}

		/// <summary>
		/// 设置画笔宽度
		/// </summary>
		public void SetPenWidth(int w)
		{
			penWidth = w;
		}

		/// <summary>
		/// 设置画笔颜色
		/// </summary>
		public void SetPenColor(Color color)
		{
			this.penColor = color;
		}

		/// <summary>
		/// 清空画布
		/// </summary>
		public void ClearBoardData()
		{
			gd_stroke.Children.Clear();
			strokeCanvases.Clear();
			undoDatas.Clear();
		}

		/// <summary>
		/// 得到图片
		/// </summary>
		public Bitmap GetBitmap(BitmapSource bitmapSource)
		{
			try
			{
				// Creates a premultiplied 32-bit bitmap the size of the source. Raw bytes are
				// copied without conversion, so the source needs the same 32-bit layout to look
				// right.
				Bitmap bitmap = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

				// Int32Rect.Empty copies the whole source. The buffer size is Height × Stride of
				// the locked bitmap.
				bitmapSource.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);

				bitmap.UnlockBits(data);
				return bitmap;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 显示画板编辑的笔画
		/// </summary>
		/// <param name="b"></param>
		public void SetPenShow(bool b)
		{
			// Hiding gd_stroke keeps the strokes and undo history; it only stops them being shown.
			gd_stroke.Visibility = b ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// 旋转
		/// </summary>
		/// <param name="angle">角度</param>
		/// <returns>旋转后的角度</returns>
		public double Rotate(double angle)
		{
			// Adds to the cumulative angle. The rotation center is the current pan translate times
			// ContentScale, and the method returns the new total angle.
			TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
			TranslateTransform tt = transformGroup.Children[0] as TranslateTransform;
			RotateTransform rt = transformGroup.Children[2] as RotateTransform;
			rt.Angle += angle;
			rt.CenterX = tt.X * ContentScale;
			rt.CenterY = tt.Y * ContentScale;
			vbox.RenderTransform = transformGroup;
			return rt.Angle;
		}

		/// <summary>
		/// 图片增强
		/// </summary>
		public void ImageEnhance()
		{
			// Resets the zoom, then runs Enhance on the current camera snapshot to get a scale and
			// angle to apply.
			ContentScale = 1;
			BitmapSource bmp = CamHelper.CameraHelper.cameraElement.CurrentSnap;
			Enhance.Imagedatas data;
			Enhance en = new Enhance();
			en.Job(bmp, out data);

			//显示图片时，取消手动平移图片
			gd_transform.X = 0;
			// Pan is zeroed before the group is cloned, so the cloned translate is 0 and the
			// rotation center becomes (0, 0).
			gd_transform.Y = 0;
			TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
			TranslateTransform tt = transformGroup.Children[0] as TranslateTransform;
			ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
			RotateTransform rt = transformGroup.Children[2] as RotateTransform;

			rt.CenterX = tt.X * ContentScale;
			rt.CenterY = tt.Y * ContentScale;
			// The enhanced scale is ContentScale, now 1, times the returned factor.
			st.ScaleX = ContentScale * data.sacle;
			st.ScaleY = ContentScale * data.sacle;
			rt.Angle += data.angle;
			// Recorded so that ImagenoEnhance can undo this rotation.
			enhanceangle += data.angle;

			vbox.RenderTransform = transformGroup;
		}

		/// <summary>
		/// 还原图像
		/// </summary>
		public void ImagenoEnhance()
		{
			// Reverses ImageEnhance: zoom 1, pan zero, and the accumulated enhancement angle
			// removed. Rotations from Rotate stay.
			ContentScale = 1;
			//显示图片时，取消手动平移图片
			gd_transform.X = 0;
			gd_transform.Y = 0;

			TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
			TranslateTransform tt = transformGroup.Children[0] as TranslateTransform;
			ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
			RotateTransform rt = transformGroup.Children[2] as RotateTransform;
			rt.CenterX = tt.X * ContentScale;
			rt.CenterY = tt.Y * ContentScale;
			st.ScaleX = ContentScale;
			st.ScaleY = ContentScale;
			// Only the angle added by ImageEnhance is removed, and the counter is reset so a
			// repeated call does nothing more.
			rt.Angle -= enhanceangle;
			enhanceangle = 0;
			vbox.RenderTransform = transformGroup;

			//展示隔断
			zhezhao.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 放大至屏幕大小
		/// </summary>
		public void ZoomAuto()
		{
			// Resets the scale to 1 and the pan to zero. ContentOffset is left unchanged.
			ContentScale = 1;
			TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
			ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
			st.ScaleX = ContentScale;
			st.ScaleY = ContentScale;
			vbox.RenderTransform = transformGroup;
			//显示图片时，取消手动平移图片
			gd_transform.X = 0;
			gd_transform.Y = 0;
		}

		/// <summary>
		/// 放大
		/// </summary>
		public void ZoomIn()
		{
			double deltalScale = 1;
			// One step multiplies the scale by 1.14, for example 1 → 1.14, then clamps it and
			// zooms about the control's center.
			deltalScale *= 1 + ZoomFactor;
			var oldScale = ContentScale;
			var targetScale = oldScale * deltalScale;
			targetScale = Math.Min(Math.Max(0.1, targetScale), 16);

			UpdateScaleWithOffset(ContentScale, targetScale, default, (s, v) =>
			{
				ContentScale = s;
				ContentOffset = v;
				TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
				ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
				st.ScaleX = ContentScale;
				st.ScaleY = ContentScale;
				vbox.RenderTransform = transformGroup;
			});

		}

		/// <summary>
		/// 缩小
		/// </summary>
		public void ZoomOut()
		{
			double deltalScale = 1;
			// One step divides the scale by 1.14, for example 1 → about 0.877, then clamps it to
			// at least 0.1.
			deltalScale /= 1 + ZoomFactor;
			var oldScale = ContentScale;
			var targetScale = oldScale * deltalScale;
			targetScale = Math.Min(Math.Max(0.1, targetScale), 16);

			UpdateScaleWithOffset(ContentScale, targetScale, default, (s, v) =>
			{
				ContentScale = s;
				ContentOffset = v;
				TransformGroup transformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
				ScaleTransform st = transformGroup.Children[1] as ScaleTransform;
				st.ScaleX = ContentScale;
				st.ScaleY = ContentScale;
				vbox.RenderTransform = transformGroup;
			});

		}
		#endregion
	}
}
