/*
 * Camera settings popup. Each time it opens, it rebuilds the camera list from MainWindow, selects
 * the camera whose DevicePath matches the current one, fills that camera's resolution list and
 * registers any new camera name with CompareControl. The selection and radio handlers push changes
 * back to MainWindow (switching camera, changing resolution, restarting for the quality setting)
 * and persist choices through CameraHelper. Both selection handlers compare against the current
 * state first, so refilling the lists does not by itself restart or reconfigure the camera.
 */
using CamHelper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoShow.controls;

namespace VideoShow.menu
{
    /// <summary>
    /// CameraMenu.xaml 的交互逻辑
    /// </summary>
    public partial class CameraMenu : PopupEx
    {
        /// <summary>
        /// Mirrors the persisted high-resolution setting as read at construction. The quality radio
        /// handlers act only when the choice differs from it, so checking the option that is
        /// already active does nothing.
        /// </summary>
        private bool isHightQua = CameraHelper.checkSettingResoution();
        private bool t = false;
        public CameraMenu()
        {
            InitializeComponent();
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // Clearing and refilling on every open keeps the list in step with what GetCameras
            // reports now. A cleared list reports SelectedItem as null, which the selection
            // handler ignores.
            this.com_cameras.Items.Clear();
            var cameras = ((MainWindow)Application.Current.MainWindow).GetCameras();
            foreach (var cameraInfo in cameras)
            {
                ComboBoxItem item = new ComboBoxItem();

                item.Content = cameraInfo.Name;
                item.Tag = cameraInfo;

                this.com_cameras.Items.Add(item);


                // Devices are matched by DevicePath, not by name. If selecting the item raises
                // SelectionChanged, the handler sees the same DevicePath and does not switch
                // camera.
                if (((MainWindow)Application.Current.MainWindow).currentCameraInfo != null && cameraInfo.DevicePath == ((MainWindow)Application.Current.MainWindow).currentCameraInfo.DevicePath)
                {
                    item.IsSelected = true;
                    updateResolution(cameraInfo);

                }
                // Matched by camera name, so a name already in CamCollection is not added again.
                var ismatch = CompareControl.compareControl.CamCollection.Any(compareItem => compareItem.CamName == cameraInfo.Name);
                if (!ismatch)
                {
                    //如果设备为空
                    CompareControl.compareControl.AddCamSource(cameraInfo.Name);
                }

            }
        }





        private void Rad_focus_auto_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.SetToAutoFocus();
        }

        private void Rad_focus_lock_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.LockFocus();
        }

        private void Rad_fip_normal_Checked(object sender, RoutedEventArgs e)
        {
            if (isHightQua)
            {
                isHightQua = false;
                // Persisted as "0" in the app section; the camera is restarted so the setting
                // takes effect, then the resolution list is rebuilt for the restarted camera.
                CameraHelper.SetInIValue("app", "showHighResolution", "0");
                ((MainWindow)Application.Current.MainWindow).RestartCamera();
                updateResolution(((MainWindow)Application.Current.MainWindow).currentCameraInfo);
            }






        }

        private void Rad_fip_hight_Checked(object sender, RoutedEventArgs e)
        {
            if (!isHightQua)
            {
                isHightQua = true;
                // Same sequence as the normal-quality handler, storing "1" instead.
                CameraHelper.SetInIValue("app", "showHighResolution", "1");
                ((MainWindow)Application.Current.MainWindow).RestartCamera();
                updateResolution(((MainWindow)Application.Current.MainWindow).currentCameraInfo);
            }
        }

        private void Com_cameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (com_cameras.SelectedItem != null)
            {
                ComboBoxItem item = com_cameras.SelectedItem as ComboBoxItem;
                if (item.Tag != null)
                {
                    // Switching only when the device differs, or when no camera is current, keeps
                    // the reselection in OnOpened from restarting the active camera. The saved
                    // index is the position in this list, which follows GetCameras order.
                    if (((MainWindow)Application.Current.MainWindow).currentCameraInfo == null || ((CameraInfo)item.Tag).DevicePath != ((MainWindow)Application.Current.MainWindow).currentCameraInfo.DevicePath)
                    {

                        CameraHelper.SetLastCameraIndex(com_cameras.SelectedIndex);
                        ((MainWindow)Application.Current.MainWindow).ChangeCamera((CameraInfo)item.Tag);
                        updateResolution((CameraInfo)item.Tag);
                    }


                }
            }
        }
        /// <summary>
        /// Rebuilds the resolution list as Width*Height strings, such as 1920*1080, and tags each
        /// item with its CamResolution. It selects the entry equal to the camera's current initial
        /// resolution; if none matches, nothing is selected.
        /// </summary>
        private void updateResolution(CameraInfo cameraInfo)
        {

            this.com_resulton.Items.Clear();
            var resolutions = CameraHelper.GetSpecifiedResolutions(cameraInfo);
            var current = CameraHelper.GetCurrentInitResolution(cameraInfo);
            foreach (var res in resolutions)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = res.Width.ToString() + "*" + res.Height.ToString();
                comboBoxItem.Tag = res;
                this.com_resulton.Items.Add(comboBoxItem);

                if (res.Width == current.Width && res.Height == current.Height)
                {
                    comboBoxItem.IsSelected = true;
                }

            }
        }
        private void Com_resulton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (com_cameras.SelectedItem != null && com_resulton.SelectedItem != null)
            {
                CameraInfo cameraInfo = (com_cameras.SelectedItem as ComboBoxItem).Tag as CameraInfo;
                var current = CameraHelper.GetCurrentInitResolution(cameraInfo);
                CamResolution camResolution = (CamResolution)(com_resulton.SelectedItem as ComboBoxItem).Tag;
                // Only a resolution that differs from the camera's current one is applied, so the
                // selection made by updateResolution does not trigger a change.
                if (camResolution.Width != current.Width || camResolution.Height != current.Height)
                {
                    ((MainWindow)Application.Current.MainWindow).ChangeCamreaResolution(camResolution);
                }
            }
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
