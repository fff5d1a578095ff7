/*
 * Scales a control's size, keeping its aspect ratio, so it covers the window: values[0] is the
 * window Size, and values[1] and values[2] are the control's width and height.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ECOPES.Wpf.ValueConverters
{
    public class ViewportConverter : IMultiValueConverter
    {
        public static ViewportConverter Instance { get; } = new ViewportConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var window = (Size)values[0];
            if (window.IsEmpty)
            {
                return Binding.DoNothing;
            }

            var control = new Size((double)values[1], (double)values[2]);
            // The smaller ratio is used, so a 800 x 600 control in a 400 x 400 window gives ratios
            // 2 and 1.5, scale 1.5, and a result of about 533 x 400.
            double scale = GetRatio(control.Width, control.Height, window);

            // A zero scale, as when the control has zero width or height, yields NaN width and
            // infinite height.
            return scale != 0
                ? new Size(control.Width / scale, control.Height / scale)
                : new Size(double.NaN, double.PositiveInfinity);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private double GetRatio(double width, double height, Size window)
        {
            return Math.Min(width / window.Width, height / window.Height);
        }
    }
}
