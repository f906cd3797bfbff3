/*
 * Converts a bound value to its runtime Type, with null staying null, so XAML can choose a context
 * menu per record type; converting back throws.
 */
using System;
using System.Windows.Data;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
    internal class RecordTypeToContextMenuConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.GetType();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
