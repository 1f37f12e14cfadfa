/*
 * Keeps the ink for one drawing visual as a StrokeCollection, rendering it by reopening the
 * visual's drawing content. AddPoint grows a single stroke whose recent points taper in pressure,
 * and EraserRect removes ink inside a rectangle. AddUndo and Undo keep whole-collection snapshots
 * in unStrokes so erasures can be stepped back. UndoData groups VisualCanvas objects and forwards
 * undo calls to each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace CameraUILib
{
    public class StrokeVisual : DrawingVisual
    {
        private bool hasHit = false;
        private readonly DrawingAttributes _drawingAttributes;
        /// <summary>
        /// Pen size is divided by scale so it looks the same once the visual is scaled; for
        /// example, penWidth 4 at scale 2 gives 2 units.
        /// </summary>
        public StrokeVisual(double scale, int penWidth, Color color) : this(new DrawingAttributes
        {
            Color = color,
            Width = penWidth * (1 / scale),
            Height = penWidth * (1 / scale)
        })
        {
            this.Strokes = new StrokeCollection();
        }
        //添加代码，用于保存前一步操作
        private System.Collections.Generic.List<StrokeCollection> unStrokes = new System.Collections.Generic.List<StrokeCollection>();
        public StrokeVisual(DrawingAttributes drawingAttributes)
        {
            this.Strokes = new StrokeCollection();
            _drawingAttributes = drawingAttributes;
        }
        public StrokeCollection Strokes { get; set; }


        public void TransformVisual(Matrix matrix)
        {
            // Passing false keeps the stylus tip shape, so only point positions move and pen
            // thickness stays the same.
            Strokes.Transform(matrix, false);
            Redraw(Strokes);
        }

        public bool EraserRect(Rect bound)
        {
            if (this.Strokes.Count == 0) return false;
            // A stroke counts as hit when at least 1 percent of it lies inside bound.
            if (this.Strokes.HitTest(bound, 1).Count > 0)
            {
                //当前状态笔迹状态在撤回前压入堆栈
                if (unStrokes.Count == 0)
                {
                    unStrokes.Add(new StrokeCollection(this.Strokes));
                }
                // Marks that AddUndo should snapshot the result of this erase.
                hasHit = true;
                Strokes.Erase(bound);
                Redraw(Strokes);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a level to a pressure factor; levels 7 and 8 fall through to the default and give 5
        /// and 6.
        /// </summary>
        private float Ratio(int level)
        {
            if (level == 1)
                return 1f;
            else if (level == 2)
                return 1.25f;
            else if (level == 3)
                return 1.5f;
            else if (level == 4)
                return 1.8f;
            else if (level == 5)
                return 2.3f;
            else if (level == 6)
                return 2.9f;
            else if (level == 9)
                return 10f;
            else
                return level - 2f;
        }

        public StylusPoint AddPoint(double x, double y, bool isLast = true)
        {
            if (this.Strokes.Count == 0)
            {
                this.Strokes.Add(new Stroke(new StylusPointCollection
                {
                    new StylusPoint(x, y, .5f)
                })
                { DrawingAttributes = _drawingAttributes });
            }
            // Each point's pressure ramps up as it ages. A new point starts at 0.5 / 10 = 0.05,
            // and each later call multiplies the point i places from the end by Ratio(10 - i) /
            // Ratio(9 - i). These factors telescope to Ratio(9) / Ratio(1) = 10, so after eight
            // more points the pressure reaches 0.5, and the stroke thins toward the pen.
            var ret = new StylusPoint(x, y, .5f);
            ret.PressureFactor /= this.Ratio(9);
            for (int i = 1; i <= 8; i++)
            {
                // Stops once the index would drop below 1, so the first point is never adjusted.
                if (this.Strokes.First().StylusPoints.Count - i < 1) break;
                var stylus = this.Strokes.First().StylusPoints[this.Strokes.First().StylusPoints.Count - i];
                var pf = stylus.PressureFactor / this.Ratio(9 - i) * this.Ratio(10 - i);
                // Capped at 1, the upper limit a StylusPoint accepts.
                stylus.PressureFactor = Math.Min(pf, 1f);
                this.Strokes.First().StylusPoints[this.Strokes.First().StylusPoints.Count - i] = stylus;
            }
            this.Strokes.First().StylusPoints.Add(ret);
            // Only the first stroke is drawn, and the redraw replaces all existing content of the
            // visual.
            if (isLast)
            {
                Redraw(this.Strokes.First());
            }
            return ret;
        }

        //判断当前笔迹集合是否只有一个像素
        public bool IsSinglePoint()
        {
            System.Console.WriteLine(unStrokes.Count);
            // True only when there is a single snapshot and the first stroke is made of one point.
            return unStrokes.Count == 1 && Strokes[0].StylusPoints.Count == 1;
        }

        public void Redraw(Stroke stroke)
        {
            using (var dc = RenderOpen())
            {
                stroke.DrawingAttributes = _drawingAttributes;
                stroke.Draw(dc);
            }
        }

        private void Redraw(StrokeCollection strokes)
        {
            using (var dc = RenderOpen())
            {
                foreach (Stroke s in strokes)
                {
                    s.Draw(dc);
                }
            }
        }

        public bool AddUndo()
        {
            // Call after an erase gesture: a snapshot is pushed only if something was erased since
            // the last call, and the return value says whether one was pushed.
            bool ret = hasHit;
            if (hasHit)
            {
                unStrokes.Add(new StrokeCollection(this.Strokes));
            }
            hasHit = false;
            return ret;
        }

        public bool Undo()
        {
            if (unStrokes.Count > 0)
            {
                // Drops the snapshot of the current state, then restores the one before it as a
                // clone, so later edits leave the stored copy intact. Example: with [A, B], the
                // call restores A and returns false; the next call empties the list and returns
                // true, leaving Strokes as they are.
                unStrokes.RemoveAt(unStrokes.Count - 1);
            }
            if (unStrokes.Count > 0)
            {
                this.Strokes = unStrokes[unStrokes.Count - 1].Clone();
                Redraw(this.Strokes);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 批注撤回保存的数据类
    /// </summary>
    public class UndoData
    { 
        //撤销栈，保存撤销信息
        public List<VisualCanvas> undoStrokeList = new List<VisualCanvas>();


        public UndoData()
        { 
        
        }
        //自带添加第一个撤销栈
        public UndoData(VisualCanvas vis)
        {
            undoStrokeList.Add(vis);
        }
        //撤销笔迹
        public void Undo()
        {
            // Forwards undo to every registered canvas, in the order they were added.
            foreach (var i in undoStrokeList)
            {
                i.Undo();
            }
        }

        //增加撤销笔墨记录
        public void Add(VisualCanvas vis)
        { 
            undoStrokeList.Add(vis);
        }
        //获取笔墨列表数量
        public int GetCount() { 
            return undoStrokeList.Count;
        }

        //判断下个撤回操作是否为撤回上一步笔迹
        public bool CancelLastPoint()
        {
            //遍历该画布笔迹集合，如果只存在一个笔迹，且该笔迹由单个像素点组成时返回true
            foreach (var i in undoStrokeList)
            {
                Console.WriteLine($"笔迹元素集合{undoStrokeList.Count()}");
                // Returns true at the first canvas whose IsSinglePoint check succeeds; an empty
                // list gives false.
                if (i.IsSinglePoint(i))
                {
                    return true;
                }
            }
            return false;
        }
    }

}
