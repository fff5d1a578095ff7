/*
 * Combines bound booleans by a rule in the converter parameter: ALL or ANY over every value, or a
 * semicolon list with one instruction per value. The result becomes a Visibility or a bool. When
 * more values are bound than there are instructions, the result instead selects one of the two
 * values after them.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class LogicalConverter : IMultiValueConverter
    {
        public static LogicalConverter Instance { get; } = new LogicalConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Contains(DependencyProperty.UnsetValue))
            {
                return Binding.DoNothing;
            }

            bool result = false;
            // ALL and ANY cast every value to bool, so each binding must produce a bool.
            switch (parameter?.ToString().ToUpper())
            {
                case "ALL":
                    result = values.Cast<bool>().All(b => b);
                    return ChangeType(result, targetType);
                case "ANY":
                    result = values.Cast<bool>().Any(b => b);
                    return ChangeType(result, targetType);
            }

            var list = parameter.ToString().Split(';');
            int count = list.Length;

            bool orBit = false;
            bool andBit = false;
            for (int i = 0; i < count; i++)
            {
                bool current = (bool)values[i];
                string instruction = list[i];
                // An instruction ending in NOT negates its value before use; matching ignores
                // case.
                if (instruction.EndsWith("NOT", true, CultureInfo.InvariantCulture))
                {
                    current = !current;
                }

                // AND folds into the running group, and OR closes that group into orBit, so AND
                // binds tighter. For example, "OR;AND;OR" over true, true, false gives (true AND
                // true) OR false = true. Since andBit starts false, a list opening with AND leaves
                // its first group false. An unknown instruction returns DoNothing.
                if (instruction.StartsWith("AND", true, CultureInfo.InvariantCulture))
                {
                    andBit &= current;
                }
                else if (instruction.StartsWith("OR", true, CultureInfo.InvariantCulture))
                {
                    orBit |= andBit;
                    andBit = current;
                }
                else
                {
                    return Binding.DoNothing;
                }
            }

            result = orBit | andBit;
            // With extra values, true returns values[count] and false returns values[count + 1];
            // for example, three instructions and five values pick values[3] or values[4].
            if (values.Length != count)
            {
                return values[result ? count : count + 1];
            }
            else
            {
                return ChangeType(result, targetType);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static object ChangeType(bool result, Type targetType)
        {
            if (targetType == typeof(Visibility))
            {
                return result ? Visibility.Visible : Visibility.Collapsed;
            }

            return result;
        }
    }
}
