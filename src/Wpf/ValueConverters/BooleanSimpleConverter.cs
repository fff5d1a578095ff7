/*
 * Turns a binding value into a boolean, optionally inverted, and then into a Visibility, a
 * KeyboardNavigationMode or the plain bool. A value matches when it is a true bool, when it equals
 * the converter parameter, or when both are null. ConvertBack hands back the parameter for true
 * and FalseReturn otherwise.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ECOPES.Wpf.ValueConverters
{
    public class BooleanSimpleConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public static BooleanSimpleConverter Instance { get; } = new BooleanSimpleConverter();

        public static BooleanSimpleConverter InstanceReversed { get; } = new BooleanSimpleConverter() { IsReversed = true };

        /// <summary>
        /// The default, Binding.DoNothing, leaves the source unchanged when the control turns
        /// false.
        /// </summary>
        public object FalseReturn { get; set; } = Binding.DoNothing;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result =
                value switch
                {
                    null => parameter is null,
                    bool b => b,
                    _ => value.Equals(parameter)
                };

            // XOR with IsReversed inverts the match: a false match with IsReversed gives true.
            return ConvertBoolean(result ^ IsReversed, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reversal applies here too, so a reversed instance writes the parameter back when the
            // control is false.
            return (value is bool b && b) ^ IsReversed
                    ? parameter
                    : FalseReturn;
        }

        /// <summary>
        /// isHidden picks Hidden over Collapsed, so the element keeps its layout space.
        /// </summary>
        public static object ConvertBoolean(bool result, Type targetType, bool isHidden = false)
        {
            // Shared with CompareConverter; any target type other than the two handled gets the
            // bool itself.
            if (targetType == typeof(Visibility))
            {
                return result
                        ? Visibility.Visible
                        : !isHidden
                            ? Visibility.Collapsed
                            : Visibility.Hidden;
            }

            if (targetType == typeof(KeyboardNavigationMode))
            {
                return result ? KeyboardNavigationMode.Continue : KeyboardNavigationMode.None;
            }

            return result;
        }
    }
}
