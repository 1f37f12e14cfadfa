/*
 * Wraps a single StrokeVisual in a UIElement so it can be placed, transformed and hit in the
 * visual tree. Erase and undo calls are passed on to that visual. When the visual's undo reports
 * true, the canvas raises RemoveSelfEvent so its owner can take it away.
 */
using System.Windows;
using System.Windows.Media;

namespace CameraUILib
{
    public class VisualCanvas : UIElement
    {
        public delegate void RemoveSelfHandler(VisualCanvas canvas);
        public event RemoveSelfHandler RemoveSelfEvent;

        protected override Visual GetVisualChild(int index)
        {
            // The stroke visual is the only child, so it is returned for any index.
            return Visual;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        public VisualCanvas(StrokeVisual visual)
        {
            Visual = visual;
            AddVisualChild(visual);

            // 设置中心默认为中心点，否则旋转会出现问题
            this.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public StrokeVisual Visual { get; private set; }

        public bool IsSinglePoint(Visual vis)
        {
            return true;
        }

        public bool EraserRect(Rect rect, double scale)
        {
            var mat = new Matrix();
            // Divides the rectangle by the view scale about its top-left corner, then centers it
            // on that corner. For example, (100,50,20,20) at scale 2 becomes (100,50,10,10), then
            // (95,45,10,10).
            mat.ScaleAt(1 / scale, 1 / scale, rect.X, rect.Y);
            rect.Transform(mat);

            rect = new Rect(rect.X - rect.Width / 2, rect.Y - rect.Height / 2, rect.Width, rect.Height);
            return Visual.EraserRect(rect);
        }

        public bool AddUndo()
        {
            return Visual.AddUndo();
        }

        public void Undo()
        {
            if (Visual.Undo())
            {
                // Raised only when Visual.Undo returns true, so the owner can remove this canvas.
                if (RemoveSelfEvent != null)
                {
                    RemoveSelfEvent(this);
                }
            }
        }
    }
}
