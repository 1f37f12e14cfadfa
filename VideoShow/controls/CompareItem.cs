/*
 * Data for one picture in the compare list: a GUID ID made at construction, a position index, the
 * file path, the bitmap and a selection flag.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VideoShow.controls
{
    public class CompareItem : DependencyObject
    {
        public CompareItem()
        {
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Copies ID, index, path and Source; IsSelected is not copied and starts at false.
        /// </summary>
        public CompareItem(CompareItem item)
        {
            ID = item.ID;
            index = item.index;
            path = item.path;
            Source = item.Source;
        }

        public string ID { get; private set; }

        public int index { get; set; }

        public string path { get; set; }

        public BitmapSource Source { get; set; }

        /// <summary>
        /// Backed by a dependency property so bindings are notified when it changes; defaults to
        /// false.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(CompareItem), new PropertyMetadata(false));
    }
}
