/*
 * Maps a bool binding value to a new SolidColorBrush: #00A599 for true and #DC5034 for false, the
 * same pair that BaseTestVM.UpdateStatusColor uses for passed and error. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace NetworkTestTool.Converter
{
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A null value or a non-bool value makes this unboxing cast throw, so the bound
            // property must be a bool.
            if ((bool)value)
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00A599"));
            }
            else
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC5034")); 
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
