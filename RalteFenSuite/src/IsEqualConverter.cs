/*
 * Multi-value converter that yields true when the first two bound values have the same string
 * form.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BeldeVia.Training.GUI
{
    public class IsEqualConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any extra values are ignored, and a null in either of the first two throws.
            return values[0].ToString() == values[1].ToString();
        }

        /// <summary>
        /// Only one-way bindings can use this converter.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
