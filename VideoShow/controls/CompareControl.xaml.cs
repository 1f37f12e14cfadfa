/*
 * Side panel that lists images picked from disk and cameras reported by the main window, and lets
 * the user tick entries to put them into a comparison view. Ticking or unticking a check box
 * forwards the entry's ID, plus the bitmap for pictures, to MainWindow.Instance.AddCompareItem or
 * RemoveCompareItem, then recomputes whether the exit button is shown. Image entries and camera
 * entries live in two observable collections bound to two list boxes. btnAlbum fills the camera
 * list and switches which list box is visible. A static property exposes the most recently
 * constructed instance so other code can call CloseComparItem, exit_Compare or removePics on it.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace VideoShow.controls
{
    /// <summary>
    /// Interaction logic for CompareControl.xaml
    /// </summary>
    public partial class CompareControl : UserControl
    {
        /// <summary>
        /// Set in the constructor to the last CompareControl created; btnAlbum checks the camera
        /// list through this property rather than through this.
        /// </summary>
        public static CompareControl compareControl { get;private set; }

        /// <summary>
        /// Image entries shown in listbox; each entry's ID is a fresh GUID and its index is its
        /// 1-based position at the moment it was added.
        /// </summary>
        public ObservableCollection<CompareItem> collection = new ObservableCollection<CompareItem>();

        /// <summary>
        /// Camera entries shown in listboxCam, identified by camera name rather than by GUID.
        /// </summary>
        public ObservableCollection<CamCompareItem> CamCollection = new ObservableCollection<CamCompareItem>();
        public CompareControl()
        { 
            InitializeComponent();
             
            compareControl = this;
             
            // Bound after InitializeComponent, which creates the list boxes; because the
            // collections are observable, later Add and Remove calls appear in the lists without
            // rebinding.
            listbox.ItemsSource = collection;
            listboxCam.ItemsSource = CamCollection;
        }

        private void Listbox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback as handled stops WPF from shifting the window when a touch
            // pan scrolls past the end of the list.
            e.Handled = true;
        }

        public void AddImageSource(string tempPath)
        {             
            BitmapImage bmp = new BitmapImage(new Uri(tempPath, UriKind.RelativeOrAbsolute));
             
            bmp.DecodePixelHeight = 200;
            bmp.DecodePixelWidth = 300;

            // index is Count+1 when added, so the third picture gets 3; removing entries does not
            // renumber the ones that remain.
            collection.Add(new CompareItem() { index = collection.Count + 1, Source = bmp, path = tempPath});             
        }

        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;

            CompareItem item = ck.Tag as CompareItem;  
             
             // Passes the entry's GUID and bitmap to the main window; the same GUID is what
             // CloseComparItem and RemoveCompareItem later match on.
             MainWindow.Instance.AddCompareItem(item.ID,item.Source);
             
            updateOutButtonSataus();
        }

        private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            CompareItem item = ck.Tag as CompareItem;

            // A check box whose Tag is not a CompareItem is ignored here.
            if (item == null)
                return;

            MainWindow.Instance.RemoveCompareItem(item.ID); 
            updateOutButtonSataus(); 
        }

        /// <summary>
        /// id may be either an image GUID or a camera name, so both collections are searched; only
        /// the first match in each has IsSelected cleared.
        /// </summary>
        public void CloseComparItem(string id)
        {
            foreach (CompareItem item in collection)
            {
                if (item.ID == id)
                {
                    item.IsSelected = false;
                    break;
                }
            }
            foreach (CamCompareItem item in CamCollection)
            {
                if (item.CamName == id)
                {
                    item.IsSelected = false;
                    break;
                }
            }
        }

        private void Btn_out_Click(object sender, RoutedEventArgs e)
        {
            exit_Compare();
        }

        /// <summary>
        /// Clears IsSelected on every image and camera entry, then recomputes the exit button from
        /// the image entries.
        /// </summary>
        public void exit_Compare()
        {
            foreach (CompareItem item in collection)
            {
                item.IsSelected = false;
            }
            foreach (CamCompareItem item in CamCollection)
            {
                item.IsSelected = false;
            }
            updateOutButtonSataus();
            
        }

        /// <summary>
        /// The exit button and the main window's bottom options are shown only while at least one
        /// image entry is selected; camera entries are not counted here, and because
        /// updateCamOutButtonSataus also sets btn_out, whichever of the two ran last decides its
        /// visibility.
        /// </summary>
        private void updateOutButtonSataus()
        {
            Visibility visiblity = Visibility.Collapsed;
            foreach (CompareItem item in collection)
            {
                if (item.IsSelected)
                {
                    visiblity = Visibility.Visible;
                    break;
                }
            }
            btn_out.Visibility = visiblity; 

            MainWindow.Instance.UpdateBottomOpt(visiblity== Visibility.Visible); 
        }

        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the shell's Computer folder.
            ShellContainer computerFolder = KnownFolders.Computer as ShellContainer;
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();

            dialog.InitialDirectoryShellContainer = computerFolder;
            dialog.EnsureReadOnly = true;
            dialog.IsFolderPicker = false; 
            
            dialog.Multiselect = true;
           
            // Multiselect with an image filter; the selected files are added in the order the
            // dialog returns them, and cancelling adds nothing.
            dialog.Filters.Add(new CommonFileDialogFilter("Image", "*.jpg;*.png;*.bmp"));

            if (dialog.ShowDialog(Application.Current.MainWindow) == CommonFileDialogResult.Ok)
            {
                var fileNames = dialog.FileNames;
                foreach (string str in fileNames)
                {
                    this.AddImageSource(str);
                }
            }
        }

        private void Btn_remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
             
            if (btn.Tag!=null)
            { 
                CompareItem listBoxItem = btn.Tag as CompareItem;
                if (listBoxItem != null)
                {
                    // Only the list entry is removed; no call to the main window is made here.
                    collection.Remove(listBoxItem);
                }
            }
        }

        /// <summary>
        /// Removes every list entry whose ID matches an ID in CompareItemList; null entries and
        /// null IDs are skipped with a console message, and an ID with no match is only logged.
        /// </summary>
        public void removePics(List<CompareItem> CompareItemList)
        { 
            List<CompareItem> itemsToRemove = new List<CompareItem>();

            foreach (var item in CompareItemList)
            {
                if (item == null)
                {
                    Console.WriteLine("CompareItemList contains a null item");
                    continue;
                }

                if (item.ID == null)
                {
                    Console.WriteLine("CompareItem with null ID found in CompareItemList");
                    continue;
                }

                // ToList materialises the matches now, so removing them later does not disturb a
                // query that is still enumerating collection.
                var matchingItems = collection.Where(collectItem => collectItem != null && collectItem.ID == item.ID).ToList();

                if (matchingItems.Count == 0)
                {
                    Console.WriteLine("No matching items found in collection for CompareItem ID: " + item.ID);
                }

                itemsToRemove.AddRange(matchingItems);
            } 
            
            // ItemsSource is detached during the removals and reattached at the end, so the list
            // box binds once to the final collection.
            listbox.ItemsSource=null; 
             
            foreach (CompareItem item in itemsToRemove)
            {
                if (item == null)
                {
                    Console.WriteLine("itemsToRemove contains a null item");
                    continue;
                }

                try
                {
                    // If CompareItemList names the same ID twice, the entry appears twice in
                    // itemsToRemove; the second Remove finds nothing and returns false without
                    // throwing.
                    collection.Remove(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error removing item: " + ex.Message);
                }
            }

            listbox.ItemsSource = collection;
        }

        #region 摄像头对比列表
        public void AddCamSource(string CameraName)
        {  
            // A camera with this one fixed name is never added to the camera list.
            if (CameraName == "无线展台")
            {
                return;
            }
            CamCollection.Add(new CamCompareItem() { index = CamCollection.Count + 1, CamName = CameraName }); 
        }

        private void CamCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;

            CamCompareItem item = ck.Tag as CamCompareItem;

            // Cameras are passed to the main window by name only, with no image.
            MainWindow.Instance.AddCompareItem(item.CamName);
            updateCamOutButtonSataus();
        }

        private void CamCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            CamCompareItem item = ck.Tag as CamCompareItem; 

            MainWindow.Instance.RemoveCompareItem(item.CamName);
            updateCamOutButtonSataus();
        }

        /// <summary>
        /// Same rule as updateOutButtonSataus but over camera entries only, and without touching
        /// the main window's bottom options.
        /// </summary>
        private void updateCamOutButtonSataus()
        {
            Visibility visiblity = Visibility.Collapsed;
            foreach (CamCompareItem item in CamCollection)
            {
                if (item.IsSelected)
                {
                    visiblity = Visibility.Visible;
                    break;
                }
            }
            btn_out.Visibility = visiblity;
        }

        private void btnAlbum(object sender, RoutedEventArgs e) 
        {
            // Adds each camera from the main window's list whose name is not already present, so
            // repeated clicks do not duplicate entries.
            List<CamHelper.CameraInfo> cameras = ((VideoShow.MainWindow)System.Windows.Application.Current.MainWindow).GetCameras();
            foreach (CamHelper.CameraInfo cameraInfo in cameras)
            {
                bool exists = compareControl.CamCollection.Any(item => item.CamName == cameraInfo.Name);

                if (!exists)
                {
                    AddCamSource(cameraInfo.Name);
                }
            } 
             
            // 切换面板
            Button btn = sender as Button;
            // Tag "1" shows the image list and any other Tag shows the camera list; Hidden keeps
            // the inactive list's layout space.
            if (btn.Tag.ToString() == "1")
            {
                listbox.Visibility =Visibility.Visible; 
                listboxCam.Visibility = Visibility.Hidden;
            }
            else {
                listbox.Visibility = Visibility.Hidden;
                listboxCam.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
