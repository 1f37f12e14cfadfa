using CamHelper;
using CameraControl;
using System.Windows.Controls;

namespace VideoShow.controls
{
    /// <summary>
    /// 对比网格中的摄像头画面：reg() 开启 byCamera 的实时预览
    /// </summary>
    public class CamGridItem : Border
    {
        private readonly CameraElement camera = new CameraElement();

        public CameraInfo byCamera { get; set; }

        public CamGridItem()
        {
            Child = camera;
        }

        /// <summary>
        /// Does nothing when byCamera is null or no fitting resolution is found. On success the
        /// element is sized to the chosen resolution.
        /// </summary>
        public void reg()
        {
            if (byCamera == null)
            {
                return;
            }
            CamResolution resolution;
            if (CameraHelper.TryGetFitestResolution(byCamera, CameraHelper.GetCurrentInitResolution(byCamera), out resolution))
            {
                camera.StartPreview(byCamera.DevicePath, resolution.Width, resolution.Height, 20, false);
                camera.Camera.Width = resolution.Width;
                camera.Camera.Height = resolution.Height;
            }
        }
    }
}
