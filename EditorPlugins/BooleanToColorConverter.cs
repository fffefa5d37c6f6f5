/*
 * Turns a boolean binding value into one of two brushes set as properties, for use in WPF
 * bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace EditorPlugins
{
    class BooleanToColorConverter : IValueConverter
    {
        public SolidColorBrush DefaultBrush { get; set; }

        public SolidColorBrush EnabledBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-boolean value makes the cast throw; true picks EnabledBrush and false
            // picks DefaultBrush.
            return (bool)value ? EnabledBrush : DefaultBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
