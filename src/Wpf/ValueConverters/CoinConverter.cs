/*
 * Maps a value to one of two options given in the converter parameter: entry 0 for a match and
 * entry 1 otherwise, while entry 2 is what counts as a match. A string parameter is split on
 * semicolons, and the chosen text is converted to the target type; a list parameter is used as it
 * is.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class CoinConverter : IValueConverter
    {
        public static CoinConverter Instance { get; } = new CoinConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list;
            bool hasConverter = false;
            if (parameter is string paraStr)
            {
                list = paraStr.Split(';');
                hasConverter = true;
            }
            else if (parameter is IList paraList)
            {
                list = paraList;
            }
            else
            {
                return Binding.DoNothing;
            }

            // A bool value picks directly. Anything else matches when its text equals the third
            // entry's text; for example, 5 against "Visible;Collapsed;5" gives Visible.
            bool isTrue = value is bool boolean ? boolean : $"{value}" == $"{list[2]}";
            var result = isTrue ? list[0] : list[1];

            return hasConverter ? TypeDescriptor.GetConverter(targetType).ConvertFrom(result!) : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes the third entry back, converted to the target type. False writes
            // the type's default for value types and null otherwise.
            if (value is bool b)
            {
                object? result = null;
                if (b)
                {
                    string? setValue = parameter.ToString()!.Split(';')[2];
                    result = TypeDescriptor.GetConverter(targetType).ConvertFrom(setValue);
                }
                else if (targetType.IsValueType)
                {
                    result = Activator.CreateInstance(targetType);
                }

                return result;
            }

            return Binding.DoNothing;
        }
    }
}
