/*
 * Board that shows a static picture or another element under the annotation layer, then
 * recalculates the stroke scale after a delay once the content is in place.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraUILib
{
    /// <summary>
    /// ImageBoardView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageBoardView : BaseBoard
    {
        public ImageBoardView()
        {
            InitializeComponent();
            base.gd_stroke = gd_stroke;
            base.vbox = vbox;
            this.zhezhao = this.zheZhao;
            base.img_eraser = img_eraser;
        }

        /// <summary>
        /// The image is shown at its native pixel size, without stretching.
        /// </summary>
        public void SetSource(BitmapSource source)
        {
            SetSource(new Image()
            {
                Source = source,
                Stretch = System.Windows.Media.Stretch.None,
            });
        }
        //对比摄像头画面（VideoShow.controls.CamGridItem）
        public void SetSource(UIElement source)
        {
            // Inserted at index 0 so it sits beneath any children already in gd_img.
            gd_img.Children.Insert(0, source);
            //强制刷新批注主线
            Task.Factory.StartNew(()=> {
                // ReloadView runs on the UI thread 1.5 s later, from a pool thread that sleeps for
                // that time.
                Thread.Sleep(1500);
                this.Dispatcher.BeginInvoke(new Action(() => {
                    ReloadView();
                }));
            });
        }
        //加载完图片源后触发批注笔迹刷新
        public override void ReloadView()
        {
            // Example: a window height of 1080 and a board height of 540 give appScale 2, and a
            // Viewbox scale of 0.5 then sets VboxScale to 1.0. VboxScale is left unchanged when
            // the Viewbox child has no ScaleTransform.
            double appScale = Application.Current.MainWindow.ActualHeight / this.ActualHeight;//计算缩放比
            var contain = VisualTreeHelper.GetChild(vbox, 0) as ContainerVisual;
            ScaleTransform trans = contain.Transform as ScaleTransform;
            if (trans != null)
            {
                VboxScale = trans.ScaleX * appScale;
            }
            ZoomAuto();
        }
    }
}
