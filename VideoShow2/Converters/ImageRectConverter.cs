/*
 * Builds a Rect at origin 0,0 from two bound doubles, width first and height second, for use in a
 * multi-binding; converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VideoShow2.Converters
{
    public class ImageRectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other count or type, such as an input that is not yet set, returns UnsetValue so
            // the binding falls back instead of throwing.
            if (values.Length == 2 && values[0] is Double && values[1] is Double)
            {
                double width = (Double)values[0], height = (Double)values[1];
                return new Rect(0.0, 0.0, width, height);
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
