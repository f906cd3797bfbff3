using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records;
using BeldeVia.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
    /// <summary>
    ///     Converter to hide the Record Types the user should not be able to set from the Combo box in the Record Settings
    /// </summary>
    public class RecordTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Types are matched exactly, so subclasses of these types are not hidden.
        /// </summary>
        private IList<Type> _hiddenTypes;
        public RecordTypeToVisibilityConverter()
        {
            _hiddenTypes =
                     new List<Type>()
                    {
                        typeof(FeatureRecord),
                        typeof(ModelRecord),
                        typeof(RegionRecord),
                        typeof(TagRecord)
                    };

        }
        /// <summary>
        ///     Converter for record ComboBox
        /// </summary>
        /// <param name="value">ICollection of RecordViewModels as input</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>
        ///     Returns collection of RecordViewModels with visibility as output
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var recordViewModels = value as ICollection<DeepLearningRecordViewModel>;
            // Any other input, null included, throws ArgumentException.
            if (!(value is ICollection<DeepLearningRecordViewModel>)) throw new ArgumentException("records");


            // Filters the list rather than producing a Visibility. The result is a lazy sequence,
            // evaluated again each time it is enumerated.
            return recordViewModels.Where(record => !_hiddenTypes.Contains(record.DeepLearningRecord.GetType()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
