/*
 * Turns a double into half of what remains after subtracting the numeric parameter, e.g. value 800
 * with parameter 200 gives 300; a value that is not a boxed double throws, and converting back is
 * unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VideoShow2.Converters
{
    public class CenterConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Double dObj = (Double)value;
            var pm = System.Convert.ToDouble(parameter);
            return (dObj - pm) / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
