/*
 * Attached properties that carry layout sizes, references to related elements, texts and styling
 * values for templates and layout code to read. None has a change callback, so they only store
 * values. Size, ViewableSize, Header, Nav and Aside hold measurements or other elements. Text,
 * Empty, MinorFontSize, Color and VerticalAlignment carry display settings. ErrorFlag and Position
 * classify an element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ECOPES.Wpf.AttachedProperties
{
    public static class Placeholder
    {
        /// <summary>
        /// Defaults to Size.Empty, whose Width and Height are negative infinity. Callers should
        /// test IsEmpty before using the dimensions in arithmetic or assigning them to Width or
        /// Height, which reject negative infinity.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached("Size",
            typeof(Size),
            typeof(Placeholder),
            new PropertyMetadata(Size.Empty));

        public static Size GetSize(FrameworkElement frameworkElement)
        {
            return (Size)frameworkElement.GetValue(SizeProperty);
        }

        public static void SetSize(FrameworkElement frameworkElement, Size value)
        {
            frameworkElement.SetValue(SizeProperty, value);
        }

        /// <summary>
        /// Has the same Size.Empty default as Size, so an unset value can be detected through
        /// IsEmpty.
        /// </summary>
        public static readonly DependencyProperty ViewableSizeProperty = DependencyProperty.RegisterAttached("ViewableSize",
            typeof(Size),
            typeof(Placeholder),
            new PropertyMetadata(Size.Empty));

        public static Size GetViewableSize(FrameworkElement frameworkElement)
        {
            return (Size)frameworkElement.GetValue(ViewableSizeProperty);
        }

        public static void SetViewableSize(FrameworkElement frameworkElement, Size value)
        {
            frameworkElement.SetValue(ViewableSizeProperty, value);
        }

        /// <summary>
        /// Registered with type Panel, so only a Panel or null can be stored. The getter still
        /// returns object, so callers must cast the result.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header",
            typeof(Panel),
            typeof(Placeholder),
            new PropertyMetadata(null));

        public static object GetHeader(FrameworkElement frameworkElement)
        {
            return frameworkElement.GetValue(HeaderProperty);
        }

        public static void SetHeader(FrameworkElement frameworkElement, Panel panel)
        {
            frameworkElement.SetValue(HeaderProperty, panel);
        }

        /// <summary>
        /// Any FrameworkElement can be stored, but the accessors accept only a ScrollViewer as
        /// owner, so XAML can attach this only to scroll viewers. The getter returns object.
        /// </summary>
        public static readonly DependencyProperty NavProperty = DependencyProperty.RegisterAttached("Nav",
            typeof(FrameworkElement),
            typeof(Placeholder),
            new PropertyMetadata(null));

        public static object GetNav(ScrollViewer scrollViewer)
        {
            return scrollViewer.GetValue(NavProperty);
        }
        public static void SetNav(ScrollViewer scrollViewer, FrameworkElement frameworkElement)
        {
            scrollViewer.SetValue(NavProperty, frameworkElement);
        }

        public static readonly DependencyProperty AsideProperty = DependencyProperty.RegisterAttached("Aside",
            typeof(FrameworkElement),
            typeof(Placeholder),
            new PropertyMetadata(null));

        /// <summary>
        /// Unlike Header and Nav, the getter here is typed, so no cast is needed when reading it.
        /// </summary>
        public static FrameworkElement GetAside(FrameworkElement frameworkElement)
        {
            return (FrameworkElement)frameworkElement.GetValue(AsideProperty);
        }

        public static void SetAside(FrameworkElement frameworkElement, FrameworkElement value)
        {
            frameworkElement.SetValue(AsideProperty, value);
        }

        /// <summary>
        /// Text and Empty both default to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text",
            typeof(string),
            typeof(Placeholder),
            new PropertyMetadata(""));

        public static string GetText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(TextProperty);
        }

        public static void SetText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty EmptyProperty = DependencyProperty.RegisterAttached("Empty",
            typeof(string),
            typeof(Placeholder),
            new PropertyMetadata(""));

        public static string GetEmpty(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(EmptyProperty);
        }

        public static void SetEmpty(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(EmptyProperty, value);
        }

        /// <summary>
        /// Defaults to 12.0. There is no validation callback, so zero or negative values are stored
        /// as given.
        /// </summary>
        public static readonly DependencyProperty MinorFontSizeProperty = DependencyProperty.RegisterAttached("MinorFontSize",
            typeof(double),
            typeof(Placeholder),
            new PropertyMetadata(12.0));

        public static double GetMinorFontSize(FrameworkElement frameworkElement)
        {
            return (double)frameworkElement.GetValue(MinorFontSizeProperty);
        }

        public static void SetMinorFontSize(FrameworkElement frameworkElement, double value)
        {
            frameworkElement.SetValue(MinorFontSizeProperty, value);
        }


        /// <summary>
        /// This stores a Color, not a Brush, so a consumer needs a SolidColorBrush or a converter
        /// to paint with it. The default is fully transparent.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.RegisterAttached("Color", typeof(Color),
            typeof(Placeholder),
            new PropertyMetadata(Colors.Transparent));

        public static Color GetColor(FrameworkElement frameworkElement)
        {
            return (Color)frameworkElement.GetValue(ColorProperty);
        }

        public static void SetColor(FrameworkElement frameworkElement, Color value)
        {
            frameworkElement.SetValue(ColorProperty, value);
        }


        /// <summary>
        /// This is separate from FrameworkElement.VerticalAlignment; setting it does not move the
        /// element. The default is Stretch.
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.RegisterAttached("VerticalAlignment", 
            typeof(VerticalAlignment),
            typeof(Placeholder),
            new PropertyMetadata(VerticalAlignment.Stretch));

        public static VerticalAlignment GetVerticalAlignment(FrameworkElement frameworkElement)
        {
            return (VerticalAlignment)frameworkElement.GetValue(VerticalAlignmentProperty);
        }

        public static void SetVerticalAlignment(FrameworkElement frameworkElement, VerticalAlignment value)
        {
            frameworkElement.SetValue(VerticalAlignmentProperty, value);
        }

        /// <summary>
        /// An integer flag that defaults to 0; the code shown gives no meaning to other values.
        /// </summary>
        public static readonly DependencyProperty ErrorFlagProperty = DependencyProperty.RegisterAttached("ErrorFlag",
            typeof(int),
            typeof(Placeholder),
            new PropertyMetadata(0));

        public static int GetErrorFlag(FrameworkElement frameworkElement)
        {
            return (int)frameworkElement.GetValue(ErrorFlagProperty);
        }

        public static void SetErrorFlag(FrameworkElement frameworkElement, int value)
        {
            frameworkElement.SetValue(ErrorFlagProperty, value);
        }

        /// <summary>
        /// Defaults to Body, which is the zero value of the enum.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position",
            typeof(Position),
            typeof(Placeholder),
            new PropertyMetadata(Position.Body));

        public static Position GetPosition(FrameworkElement frameworkElement)
        {
            return (Position)frameworkElement.GetValue(PositionProperty);
        }

        public static void SetPosition(FrameworkElement frameworkElement, Position value)
        {
            frameworkElement.SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Head and Tail are single bits, and Only is 3, both bits at once, so an Only value also
        /// tests positive for Head and for Tail with HasFlag or a mask. Body is 0, so HasFlag(Body)
        /// is true for every value; use == to detect Body.
        /// </summary>
        [System.Flags]
        public enum Position
        {
            Body = 0, Head = 1, Tail = 2, Only = 3
        }
    }
}
