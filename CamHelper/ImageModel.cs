/*
 * Wraps an image file on disk together with a compressed copy and checks that both exist before
 * storing their paths. For every source except Video, it also writes a copy scaled to 640 by 360
 * into the system temp folder through ImageOptimization. IsSelected raises PropertyChanged so
 * bound views can update.
 */
using System;
using System.ComponentModel;
using System.IO;
using PritaZa.Media.Imaging;

namespace CamHelper
{
    public class ImageModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageModel(string originalImagePath, ImageOriginalSource source) : this(originalImagePath, originalImagePath, source)
        {
        }

        /// <summary>
        /// Contructor
        /// </summary>
        public ImageModel(string originalImagePath, string compressImagePath, ImageOriginalSource source)
        {
            if (!File.Exists(originalImagePath)) throw new FileNotFoundException("Can not find the original image", originalImagePath);
            if (!File.Exists(compressImagePath)) throw new FileNotFoundException("Can not find the compress image", compressImagePath);
            OriginalImagePath = originalImagePath;
            CompressImagePath = compressImagePath;
            // The compressed copy counts as created only when its path differs from the original;
            // the single-path constructor passes the same path twice, so this ends false.
            HasCompressImageCreated = originalImagePath != compressImagePath;
            OriginalSource = source;

            try
            {
                // Video sources get no scaled copy, so UploadToLycheeImagePath stays null for
                // them.
                if (source != ImageOriginalSource.Video)
                {
                    var temp = Path.GetTempPath();
                    UploadToLycheeImagePath = ImageOptimization.Optimization(originalImagePath, temp, 640, 360, true);
                }
            }
            catch (Exception e)
            {
                // A failure is only logged and the model is still built; UploadToLycheeImagePath
                // stays null, so the message shows no path.
                Console.WriteLine("Create " + UploadToLycheeImagePath + " fail." + e.Message);
            }
          
        }

        public ImageOriginalSource OriginalSource { get; }
        public bool HasCompressImageCreated { get; }
        public string OriginalImagePath { get; }
        public string CompressImagePath { get; }
        public string UploadToLycheeImagePath { get; }

        /// <summary>
        /// IsSaved and IsShowed raise no change notification, unlike IsSelected.
        /// </summary>
        public bool IsSaved { get; set; }

        public bool IsShowed { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises the
                // event once.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    if( PropertyChanged == null) return;
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

      

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
