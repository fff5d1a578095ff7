/*
 * Converts bound values for a few target types: a non-negative double into a pixel GridLength, an
 * int into text, and several values joined into one string. Any other combination leaves the
 * target unchanged.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ECOPES.Model.Utility;

namespace ECOPES.Wpf.ValueConverters
{
    public class GeneralTypeConverter : IValueConverter, IMultiValueConverter
    {
        public static GeneralTypeConverter Instance { get; } = new GeneralTypeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A negative double is not converted and falls through to DoNothing.
            if (targetType == typeof(GridLength) && value is double d and >= 0)
            {
                return new GridLength(d, GridUnitType.Pixel);
            }

            if (targetType == typeof(string) && value is int i)
            {
                // The "schoolYear" parameter formats the int through
                // DateHelper.AsSchoolYearDescription; any other parameter gives the plain number.
                if (parameter is string format
                    && format == "schoolYear")
                {
                    return DateHelper.AsSchoolYearDescription(i);
                }
                else
                {
                    return $"{i}";
                }
            }

            return Binding.DoNothing;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // "STRING" joins every value's text with no separator, so "A" and 1 give "A1", and a
            // null value adds nothing.
            if (parameter.ToString() == "STRING")
            {
                return string.Join("", values.Select(v => $"{v}"));
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
