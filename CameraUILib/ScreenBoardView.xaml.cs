/*
 * Annotation board for drawing over the screen: it wires only the stroke grid and eraser into
 * BaseBoard and sets isScreenBoard.
 */
using System.Windows;
using System.Windows.Controls;

namespace CameraUILib
{
    /// <summary>
    /// ScreenBoardView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenBoardView : BaseBoard
    {
        public ScreenBoardView()
        {
            InitializeComponent();
            base.gd_stroke = gd_stroke;
            base.img_eraser = img_eraser;
            base.isScreenBoard = true;
        }

    }
}
