/*
 * WPF converter that gives true when the bound value's string form has visible characters, and
 * false when it is null, empty or whitespace. It never converts back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppInstaller.Converter
{
    class NullBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(System.Convert.ToString(value));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "NullBoolConverter => Convert", App.TempPath);
                // If the conversion fails, the failure is logged and the result is true.
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
