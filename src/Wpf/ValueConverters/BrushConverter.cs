/*
 * Turns an int colour code from a binding into a SolidColorBrush, with 0 giving a transparent
 * brush and non-int values leaving the target unchanged.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ECOPES.Wpf.ValueConverters
{
    public class BrushConverter : IValueConverter
    {
        private static readonly bool isLittleEndian = BitConverter.IsLittleEndian;

        public static BrushConverter Instance { get; } = new BrushConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not int formattedRGB)
            {
                return Binding.DoNothing;
            }

            if (formattedRGB == 0)
            {
                return Brushes.Transparent;
            }

            // After the reverse on little-endian machines, the bytes run from most to least
            // significant. So 0x00RRGGBB gives alpha ~0x00 = 255, fully opaque, and a top byte of
            // 0x80 gives alpha 0x7F.
            var bytes = BitConverter.GetBytes(formattedRGB);
            if (isLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return new SolidColorBrush
            (
                Color.FromArgb
                (
                    a: (byte)~bytes[0],
                    r: bytes[1],
                    g: bytes[2],
                    b: bytes[3]
                )
            );
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
