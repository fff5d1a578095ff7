/*
 * Returns one of the bound values, chosen by how values[0] matches the converter parameter, so
 * values[1] onward are the candidate results.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class MatchConverter : IMultiValueConverter
    {
        public static MatchConverter Instance { get; } = new MatchConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            var index = IndexOf(values[0], parameter);
            if (index >= values.Length)//should never happen
            {
                return Binding.DoNothing;
            }

            return values[index];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("MatchConverter does not support ConvertBack.");
        }

        private static int IndexOf(object value, object parameter)
        {
            // With a list parameter, a match at list index k picks values[k + 1]. A value not in
            // the list picks values[list.Count + 1], which acts as a fallback when it is bound and
            // gives DoNothing otherwise.
            if (parameter is IList list)
            {
                var index = list.IndexOf(value);
                return index <= -1	// should never happen
                            ? list.Count + 1
                            : index + 1;
            }
            else if (!object.Equals(value, parameter))
            {
                return 2;
            }

            return 1;
        }
    }
}
