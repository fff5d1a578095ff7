/*
 * Evaluates arithmetic from a binding. The converter parameter is a composite format string whose
 * placeholders take the bound value or values, DataTable.Compute works out the expression, and the
 * result is converted to the target type.
 */
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class CalculationConverter : IValueConverter, IMultiValueConverter
    {
        public static CalculationConverter Instance { get; } = new CalculationConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var expression = string.Format(parameter.ToString(), value);
            return Calculate(expression, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values fills the format's argument array, so {0}, {1} take the bindings in order;
            // for example "{0}-{1}*2" with 10 and 3 computes 4.
            var expression = string.Format(parameter.ToString(), values);
            return Calculate(expression, targetType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private object Calculate(string expression, Type targetType)
        {
            return System.Convert.ChangeType(new DataTable().Compute(expression, null), targetType);
        }
    }
}
