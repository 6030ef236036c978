/*
 * Maps a bool to a keyboard navigation mode for bindings: true gives None, which turns off
 * keyboard navigation in that scope, and false gives Contained. ConvertBack ignores its input and
 * returns None, and the value must be a boxed bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace wellevia.Converters
{
    [ValueConversion(typeof(bool), typeof(KeyboardNavigationMode))]
    public sealed class KeyboardNavigationModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? KeyboardNavigationMode.None : KeyboardNavigationMode.Contained;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return KeyboardNavigationMode.None;
        }
    }
}
