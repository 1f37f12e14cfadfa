/*
 * Comparison area that arranges picture tiles and camera tiles in one near-square grid and lets
 * the user drag an SVG badge onto a picture tile. The AddCompareItem overloads create tiles and
 * ignore IDs already present, RemoveCompareItem drops tiles, and both rebuild the grid through
 * RefreshGrid; the control collapses once no tiles remain. Pressing a tile by mouse or stylus
 * selects it and deselects all others. A badge drag starts in SetJiangImage, follows the pointer
 * in PreviewMouseMove and ends in PreviewMouseLeftButtonUp, which gives the badge to the picture
 * tile under the pointer.
 */
using Newtonsoft.Json;
using SharpVectors.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace VideoShow.controls
{
    /// <summary>
    /// Interaction logic for CompareWidgetControl.xaml
    /// </summary>
    public partial class CompareWidgetControl : UserControl
    {
        public static CompareWidgetControl compareWidgetControl { get; private set; }

        private List<CompareItemControl> compareItems = new List<CompareItemControl>(); 
        private List<CompareItemCamControl> CamCompareItems = new List<CompareItemCamControl>(); 
        /// <summary>
        /// The badge being dragged; it is non-null only between SetJiangImage and the next
        /// left-button release.
        /// </summary>
        private SvgViewbox Image = null;
        public CompareWidgetControl()
        {
            this.InitializeComponent();
            compareWidgetControl = this;
            // Preview events reach this control before its child tiles, so the drag is tracked
            // even when a tile handles the mouse itself.
            PreviewMouseMove += CompareWidgetControl_PreviewMouseMove;
            PreviewMouseLeftButtonUp += CompareWidgetControl_PreviewMouseLeftButtonUp;
            // Gives the medal panel a reference back to this control.
            medal.CompareWidget=this;
        }

        private void CompareWidgetControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Image != null)
            {
                // The badge is removed from the overlay whether or not it lands on a tile.
                gd_user.Children.Remove(Image); 

                // Only picture tiles are hit-tested, so camera tiles never receive a badge; each
                // tile's bounds are computed in gd_main coordinates and compared with the release
                // point, and the first tile containing it wins.
                foreach(CompareItemControl item in  gd_main.Children.OfType<CompareItemControl>()){
                      

                    GeneralTransform gt = item.TransformToAncestor(gd_main);
                    Point point = gt.Transform(new Point(0,0));

                    Rect rect = new Rect(point.X, point.Y,item.ActualWidth,item.ActualHeight);
                     
                    if (rect.Contains(e.GetPosition(gd_main))) {
                        item.SetJiang(Image.Source);
                        break;
                    }
                }
                Image = null;
            }
        }

        private void CompareWidgetControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && Image!=null)
            {
                Point point = e.GetPosition(gd_user);
                // The offsets 40 and 64 are half the badge's 80 by 128 size, which keeps the badge
                // centred on the pointer.
                Image.RenderTransform = new TranslateTransform() { X= point.X-40, Y= point.Y-64 };
            }
        }

        public void SetJiangImage(Point pt, Uri uri) {
                               
            // Top-left alignment makes the TranslateTransform measure from gd_user's origin,
            // matching the coordinates from GetPosition(gd_user).
            Image =new SvgViewbox() { Source =uri, Width = 80, Height = 128, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left ,
            VerticalAlignment= VerticalAlignment.Top};
             
            gd_user.Children.Add(Image);

            Image.RenderTransform=new TranslateTransform() { X = pt.X - 40, Y = pt.Y - 64 };
        }

        /// <summary>
        /// Computes a near-square grid: columns is the ceiling of the square root of count and rows
        /// the ceiling of count divided by columns. For 5 tiles, sqrt gives 2, 2×2&lt;5 so columns
        /// becomes 3, then 5/3=1 and 1×3&lt;5 so rows becomes 2. For a count of 0 or less both
        /// outputs are 0 and -1 is returned; RefreshGrid ignores the return value and builds an
        /// empty grid.
        /// </summary>
        int countToRowColumn(int count ,out int pRows,out int pColumns)
        {
            if (count<=0)
            {
                pRows = 0;
                pColumns = 0;
                return -1;
            }

            int columns = (int)Math.Sqrt(count);
            if (columns*columns<count)
            {
                columns++;
            }
            int rows = count / columns;
            if (rows * columns < count)
            {
                rows++;
            }
            pRows = rows;
            pColumns= columns;
            return 0;
        }

        /// <summary>
        /// 添加图片对比
        /// </summary>
        /// <param name="id"></param>
        /// <param name="source"></param>
        public void AddCompareItem(string id,BitmapSource source)
        {
            // A repeated ID is ignored, so checking the same picture twice creates only one tile.
            if (compareItems.Exists(p => p.ID == id))
            {
                return;
            }
            this.Visibility = Visibility.Visible;

            // Existing picture tiles are deselected; the new tile is not selected here, and camera
            // tiles keep their state.
            foreach (CompareItemControl item2 in compareItems)
            {
                item2.SetSelected(false);
            }

            CompareItemControl item =new CompareItemControl();
            item.SetSource(id, source); 
            // Both mouse and stylus presses are hooked so that pen input also selects tiles.
            item.PreviewMouseDown += Item_PreviewMouseDown;
            item.PreviewStylusDown += Item_PreviewStylusDown;
            compareItems.Add(item); 
            RefreshGrid();
        }

        //<summary>
        //添加camera对比
        //</summary>
        public void AddCompareItem(string id)
        {
            if (CamCompareItems.Exists(p => p.ID == id))
            {
                return;
            }
            this.Visibility = Visibility.Visible;

            foreach (CompareItemCamControl item2 in CamCompareItems)
            {
                item2.SetSelected(false);
            } 
            CompareItemCamControl item = new CompareItemCamControl();
            item.SetSource(id);
            item.PreviewMouseDown += Item_PreviewMouseDown;
            item.PreviewStylusDown += Item_PreviewStylusDown;
            CamCompareItems.Add(item); 
            RefreshGrid();
        }

        /// <summary>
        /// 触碰屏事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            // Selects only the pressed tile across both lists by comparing each tile with sender.
            foreach (CompareItemControl item in compareItems)
            {
                item.SetSelected(item == sender);
            }
            foreach (CompareItemCamControl item in CamCompareItems)
            {
                item.SetSelected(item == sender);
            }
        }

        private void RefreshGrid()
        {
            // Children are cleared before being re-added because a tile can sit in only one panel;
            // clearing the definitions lets the grid shrink as well as grow.
            gd_main.Children.Clear();
            gd_main.RowDefinitions.Clear();
            gd_main.ColumnDefinitions.Clear();

            // Picture tiles come first, then camera tiles, placed row by row. With 3 pictures and
            // 2 cameras the grid is 2 rows by 3 columns: the pictures fill row 0 and the cameras
            // take row 1, columns 0 and 1, leaving the last cell empty.
            List<FrameworkElement> items = new List<FrameworkElement>(compareItems);
            items.AddRange(CamCompareItems);
            int rows;int columns;
            countToRowColumn(items.Count, out rows, out columns);
            for (int r =0;r< rows; r++)
            {
                gd_main.RowDefinitions.Add(new RowDefinition());
            }
            for (int c = 0; c < columns; c++)
            {
                gd_main.ColumnDefinitions.Add(new ColumnDefinition());
            }

            int i = 0;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    if (i< items.Count)
                    {
                        FrameworkElement item =items[i];
                        gd_main.Children.Add(item);
                        Grid.SetRow(item, r);
                        Grid.SetColumn(item, c);
                    }
                    i++;
                }
            }
        }


        private void RefreshGrid2()
        {
            int rows; int columns;
            countToRowColumn(CamCompareItems.Count+compareItems.Count, out rows, out columns);


            for (int r = 0; r < rows; r++)
            {
                 gd_main.RowDefinitions.Add(new RowDefinition());
            }
            for (int c = 0; c < columns; c++)
            {
                 gd_main.ColumnDefinitions.Add(new ColumnDefinition());
            }

            int i = 0; 

                if (i < CamCompareItems.Count)
                {
                FrameworkElement item = CamCompareItems[i];

                gd_main.Children.Add(item);

                Grid.SetRow(item, 2);
                    Grid.SetColumn(item, 2);
                }
                
            
        }

        public void RemoveCompareItem(string id)
        {
            // id is looked up in both lists, so one call can remove both a picture tile and a
            // camera tile with that ID; each removed tile's board is unregistered from the main
            // window before the grid is rebuilt.
            CompareItemControl item = compareItems.Find(p => p.ID == id);
            if (item!=null)
            {
                MainWindow.RemoveImageBoareView(item.imageView);
                compareItems.Remove(item);
                RefreshGrid();
                // A garbage collection is forced only after a picture tile is removed.
                GC.Collect();
            }
            CompareItemCamControl camItem = CamCompareItems.Find(p => p.ID == id);
            if (camItem != null)
            {
                MainWindow.RemoveImageBoareView(camItem.imageView);
                CamCompareItems.Remove(camItem);
                RefreshGrid();
            }

            // The widget collapses once both lists are empty; either AddCompareItem makes it
            // visible again.
            if (compareItems.Count==0 && CamCompareItems.Count == 0)
            {
                this.Visibility = Visibility.Collapsed;
            }
        } 
        private void Item_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            foreach (CompareItemControl item in compareItems)
            {
                item.SetSelected(item == sender);
            }
            foreach (CompareItemCamControl item in CamCompareItems)
            {
                item.SetSelected(item == sender);
            }

        }

        public void ShowJiang()
        {
            // ShowJiang and CloseJiang only toggle the medal panel's visibility;
            // CompareItemControl calls CloseJiang before going full-screen.
            medal.Visibility = Visibility.Visible;
        }

        public void CloseJiang()
        {
            medal.Visibility = Visibility.Collapsed;
        }

       
    }
}
