/*
 * Maps true to Visible and false to Collapsed, so a hidden element takes no layout space. Like the
 * brush converter, it supports one-way binding only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NetworkTestTool.Converter
{
    public class BooleanToVisibilityConverter : IValueConverter
    {       
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           
        // The unboxing cast throws on null or on a non-bool value, so the source must be a bool.
        if ((bool)value){

            return Visibility.Visible;
        } else { 
            return Visibility.Collapsed;                           
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
