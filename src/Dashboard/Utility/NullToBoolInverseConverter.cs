using System;
using System.Globalization;
using System.Windows.Data;

namespace miraLor.Dashboard.Utility
{
    /// <summary>
    /// One-way converter that yields true for any non-null value.
    /// </summary>
    public class NullToBoolInverseConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If there's nothing selected(null) -> false -> ReadOnly = true
            // If something is selected (not null) -> true  -> ReadOnly = false
            return value != null;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back to the source is not supported.
            throw new NotSupportedException();
        }
    }

}
