/*
 * Turns true into false and anything else, including null or a non-bool value, into true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalbeNex.Converts
{
    /// <summary>
    /// Negates a bool both ways.
    /// </summary>
    public class NegConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack is the same negation, so a two-way binding writes the flipped value back
            // to its source.
            return !(value is true);
        }
    }
}
