/*
 * Compares two bound values and turns the outcome into a Visibility, a KeyboardNavigationMode or a
 * bool through BooleanSimpleConverter.ConvertBoolean; InstanceHidden hides instead of collapsing.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class CompareConverter : IMultiValueConverter
    {
        public static CompareConverter Instance { get; } = new CompareConverter();

        public static CompareConverter InstanceHidden { get; } = new CompareConverter() { IsHidden = true };

        public bool IsHidden { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two values are needed and neither may be unset; otherwise the target
            // receives UnsetValue.
            if (values.Length != 2 || Array.IndexOf(values, DependencyProperty.UnsetValue) != -1)
            {
                return DependencyProperty.UnsetValue;
            }


            // "<" and "<=" cast both values to int; any other parameter, including null, tests
            // equality.
            var result = (parameter as string) switch
            {
                "<" => (int)values[0] < (int)values[1],
                "<=" => (int)values[0] <= (int)values[1],
                _ => object.Equals(values[0], values[1])
            };

            return BooleanSimpleConverter.ConvertBoolean(result, targetType, IsHidden);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
