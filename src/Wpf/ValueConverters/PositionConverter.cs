/*
 * Works out where an item sits in a row and rounds only the row's outer corners. For a Position
 * target, it maps an index and count to Only, Head, Tail or Body. For a CornerRadius target, it
 * takes a radius and that Position and zeroes the corners facing a neighbour, along the
 * parameter's orientation, which defaults to horizontal.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using static ECOPES.Wpf.AttachedProperties.Placeholder;

namespace ECOPES.Wpf.ValueConverters
{
    public class PositionConverter : IMultiValueConverter
    {
        public static PositionConverter Instance { get; } = new PositionConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue
                || values[1] == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            if (targetType == typeof(Position))
            {
                return ConvertToPosition((int)values[0], (int)values[1]);
            }
            else if (targetType == typeof(CornerRadius))
            {
                return ConvertToCornerRadius((CornerRadius)values[0], (Position)values[1], (Orientation)(parameter ?? Orientation.Horizontal));
            }

            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private Position ConvertToPosition(int index, int count)
        {
            // Index 0 of a one-item row is Only; with count 3, indices 0, 1 and 2 give Head, Body
            // and Tail.
            if (index == 0)
            {
                return count == 1
                        ? Position.Only
                        : Position.Head;
            }
            else if (index == count - 1)
            {
                return Position.Tail;
            }
            else
            {
                return Position.Body;
            }
        }

        private CornerRadius ConvertToCornerRadius(CornerRadius cornerRadius, Position position, Orientation orientation)
        {
            // Without the Head flag, the leading corners go: top-left plus bottom-left when
            // horizontal, or top-left plus top-right when vertical.
            if (!position.HasFlag(Position.Head))
            {
                cornerRadius.TopLeft = 0;
                // The conditional only chooses which corner to clear; the discard lets the
                // assignment stand as a statement.
                _ = orientation == Orientation.Horizontal
                        ? cornerRadius.BottomLeft = 0
                        : cornerRadius.TopRight = 0;
            }

            // Without the Tail flag, the trailing corners go: bottom-right plus top-right when
            // horizontal, or bottom-right plus bottom-left when vertical. CornerRadius is a
            // struct, so the edited copy is what gets returned.
            if (!position.HasFlag(Position.Tail))
            {
                _ = orientation == Orientation.Horizontal
                        ? cornerRadius.TopRight = 0
                        : cornerRadius.BottomLeft = 0;
                cornerRadius.BottomRight = 0;
            }

            return cornerRadius;
        }
    }
}
