using System;
using System.Globalization;
using System.Windows;

namespace VideoShow2.Convert2
{
    public class ImageRectConverter
    {
        public object ConvertA(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2 && values[0] is Double && values[1] is Double)
            {
                double width = (Double)values[0], height = (Double)values[1];
                return new Rect(0.0, 0.0, width, height);
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBackA(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
