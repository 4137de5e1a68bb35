using System;
using System.Globalization;
using System.Windows.Data;

namespace NGPR.Helpers
{
    /// <summary>
    /// Converts a bool to TrueValue or FalseValue, and one of them back to the bool.
    /// </summary>
    public sealed class BoolValueConverter : IValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
