/*
 * Bindable camera state: each setter stores its value and raises PropertyChanged with the
 * property's name. The two resolution lists are filled by CameraHelper.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace CamHelper
{
    public class GeneralCameraInfo : INotifyPropertyChanged
    {
        private string _displayName;
        private bool _isMainCamera;
        /// <summary>
        /// Defaults: battery 100, with FluentFirst and AutoFocus on.
        /// </summary>
        private int _batteryInfo = 100;
        private bool _fluentFirst = true;
        private bool _autoFocus = true;
        /// <summary>
        /// Starts as 0x0; CameraHelper.GetCurrentInitResolution treats a zero Width as no size
        /// chosen yet.
        /// </summary>
        private CamResolution _currentResolution;

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public bool IsMainCamera
        {
            get { return _isMainCamera; }
            // Only this assembly can set the flag, and unlike the other setters it raises no event
            // when the value is unchanged.
            internal set
            {
                if (_isMainCamera == value) return;
                _isMainCamera = value;
                OnPropertyChanged(nameof(IsMainCamera));
            }
        }

        public int BatteryInfo
        {
            get { return _batteryInfo; }
            set
            {
                _batteryInfo = value;
                OnPropertyChanged(nameof(BatteryInfo));
            }
        }
        public bool FluentFirst
        {
            get { return _fluentFirst; }
            set
            {
                _fluentFirst = value;
                OnPropertyChanged(nameof(FluentFirst));
            }
        }


        public bool AutoFocus
        {
            get { return _autoFocus; }
            set
            {
                _autoFocus = value;
                OnPropertyChanged(nameof(AutoFocus));
            }
        }
        public CamResolution CurrentResolution
        {
            get { return _currentResolution; }
            set
            {
                _currentResolution = value;
                OnPropertyChanged(nameof(CurrentResolution));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
           PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Sizes offered to the user; CameraHelper adds to it only while it is empty, and replacing
        /// the whole collection raises no notification.
        /// </summary>
        public ObservableCollection<CamResolution> Resolutions { get; set; } = new ObservableCollection<CamResolution>();

        /// <summary>
        /// Every size the device reported, cleared and refilled by
        /// CameraHelper.GetSpecifiedResolutions and read as a cache by TryGetFitestResolution.
        /// </summary>
        public List<CamResolution> AllResolutions { get; } =new List<CamResolution>();
    }
}
