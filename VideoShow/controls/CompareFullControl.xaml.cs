/*
 * Full-size overlay for one board. An item control hands over its board together with the
 * Decorator it came from, and the close button returns the board to that Decorator and hides this
 * control. A static property exposes the last instance created so item controls can reach it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoShow.controls
{
    /// <summary>
    /// Interaction logic for CompareFullControl.xaml
    /// </summary>
    public partial class CompareFullControl : UserControl
    {
        public static CompareFullControl CompareFullWidget { get; private set;}

        public CameraUILib.BaseBoard baseBoard_ = null;
        private Decorator parent = null;

        public CompareFullControl()
        {
            this.InitializeComponent();

            CompareFullWidget = this;
        }

        private void Btn_ofull_Click(object sender, RoutedEventArgs e)
        {
            CameraUILib.BaseBoard baseBoard= 
                bor.Child as CameraUILib.BaseBoard; 

            // The board must be detached from bor before it is placed in parent, because a WPF
            // element can have only one parent at a time.
            bor.Child = null;

            this.Visibility = Visibility.Hidden;

            if (parent!=null)
            {
                parent.Child = baseBoard;
                baseBoard.ReloadView();
            } 
        }

        public void SetImageBoardView(CameraUILib.BaseBoard baseBoard, Decorator parent)
        {
            this.parent = parent;
            baseBoard_ = baseBoard;
            bor.Child = baseBoard;
            baseBoard.ReloadView();
            this.Visibility = Visibility.Visible;
        }

        public void RemoveBoard(CameraUILib.BaseBoard baseBoard)
        {
            // Acts only when the given board is the one currently shown; that board is then
            // disposed and the overlay hidden.
            if (bor.Child == baseBoard)
            {
                baseBoard.Disponse();
                bor.Child = null;
                this.Visibility = Visibility.Hidden;
            }
        }
    }
}
