using System;
using System.Globalization;
using System.Windows.Data;

namespace JalbeNex.Converts
{
    /// <summary>
    /// Checks a radio button when the bound int equals the ConverterParameter, and writes that
    /// parameter back when the button becomes checked.
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number && number.ToString(CultureInfo.InvariantCulture) == parameter?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? int.Parse(parameter.ToString(), CultureInfo.InvariantCulture) : Binding.DoNothing;
        }
    }
}
