/*
 * Turns a bool binding value into window frame edges: true gives the bottom edge, false gives
 * none. Converting back always yields None, and a null or non-bool value throws on the unboxing
 * cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Shell;

namespace wellevia.Converters
{
    [ValueConversion(typeof(bool), typeof(NonClientFrameEdges))]
    public sealed class FrameEdgeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? NonClientFrameEdges.Bottom : NonClientFrameEdges.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return NonClientFrameEdges.None;
        }
    }
}
