/*
 * A set of attached properties that let templates and styles pick up extra brushes, sizes, text,
 * flags and content slots without subclassing controls. None registers a change callback, so each
 * value has an effect only where a template, trigger or binding reads it back. The brushes are
 * grouped by state: focused, checked, disabled, read-only and default. Most accessors take a
 * FrameworkElement, but MainHeight and MainWidth accept any UIElement and IsDisabled only a
 * TextBox, which limits where XAML can attach each one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ECOPES.Wpf.AttachedProperties
{
    public static class Extend
    {
        /// <summary>
        /// Like every brush here, this defaults to null. A template that reads it gets no brush
        /// unless one was set, so the template should supply its own fallback.
        /// </summary>
        public static readonly DependencyProperty FocusedForegroundProperty = DependencyProperty.RegisterAttached("FocusedForeground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetFocusedForeground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(FocusedForegroundProperty);
        }

        public static void SetFocusedForeground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(FocusedForegroundProperty, value);
        }

        /// <summary>
        /// The background counterpart of FocusedForeground, also null by default.
        /// </summary>
        public static readonly DependencyProperty FocusedBackgroundProperty = DependencyProperty.RegisterAttached("FocusedBackground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetFocusedBackground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(FocusedBackgroundProperty);
        }

        public static void SetFocusedBackground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(FocusedBackgroundProperty, value);
        }

        /// <summary>
        /// The border brush for the focused state, null until set.
        /// </summary>
        public static readonly DependencyProperty FocusedBorderProperty = DependencyProperty.RegisterAttached("FocusedBorder",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetFocusedBorder(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(FocusedBorderProperty);
        }

        public static void SetFocusedBorder(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(FocusedBorderProperty, value);
        }

        /// <summary>
        /// The checked-state brushes follow the same null-default rule as the focused ones. They do
        /// not watch any IsChecked value themselves; a trigger must decide when they apply.
        /// </summary>
        public static readonly DependencyProperty CheckedForegroundProperty = DependencyProperty.RegisterAttached("CheckedForeground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetCheckedForeground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(CheckedForegroundProperty);
        }

        public static void SetCheckedForeground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(CheckedForegroundProperty, value);
        }

        /// <summary>
        /// Background for the checked state, null until set.
        /// </summary>
        public static readonly DependencyProperty CheckedBackgroundProperty = DependencyProperty.RegisterAttached("CheckedBackground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetCheckedBackground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(CheckedBackgroundProperty);
        }

        public static void SetCheckedBackground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(CheckedBackgroundProperty, value);
        }

        /// <summary>
        /// Nothing here ties the disabled brushes to IsEnabled, so the template that reads them
        /// decides when they are used.
        /// </summary>
        public static readonly DependencyProperty DisabledForegroundProperty = DependencyProperty.RegisterAttached("DisabledForeground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetDisabledForeground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(DisabledForegroundProperty);
        }

        public static void SetDisabledForeground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(DisabledForegroundProperty, value);
        }

        /// <summary>
        /// Background for the disabled state, null until set.
        /// </summary>
        public static readonly DependencyProperty DisabledBackgroundProperty = DependencyProperty.RegisterAttached("DisabledBackground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetDisabledBackground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(DisabledBackgroundProperty);
        }

        public static void SetDisabledBackground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(DisabledBackgroundProperty, value);
        }

        /// <summary>
        /// The read-only state has only a background, with no matching foreground property.
        /// </summary>
        public static readonly DependencyProperty ReadonlyBackgroundProperty = DependencyProperty.RegisterAttached("ReadonlyBackground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetReadonlyBackground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(ReadonlyBackgroundProperty);
        }

        public static void SetReadonlyBackground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(ReadonlyBackgroundProperty, value);
        }

        /// <summary>
        /// The default-state brushes are null until set, like the other state brushes.
        /// </summary>
        public static readonly DependencyProperty DefaultForegroundProperty = DependencyProperty.RegisterAttached("DefaultForeground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetDefaultForeground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(DefaultForegroundProperty);
        }

        public static void SetDefaultForeground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(DefaultForegroundProperty, value);
        }

        /// <summary>
        /// The background counterpart of DefaultForeground.
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty = DependencyProperty.RegisterAttached("DefaultBackground",
            typeof(Brush),
            typeof(Extend),
            new PropertyMetadata(null));

        public static Brush GetDefaultBackground(FrameworkElement frameworkElement)
        {
            return (Brush)frameworkElement.GetValue(DefaultBackgroundProperty);
        }

        public static void SetDefaultBackground(FrameworkElement frameworkElement, Brush value)
        {
            frameworkElement.SetValue(DefaultBackgroundProperty, value);
        }

        /// <summary>
        /// Defaults to a uniform radius of 0, which gives square corners wherever a template binds
        /// it to a Border.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius",
            typeof(CornerRadius),
            typeof(Extend),
            new PropertyMetadata(new CornerRadius(0.0)));

        public static CornerRadius GetCornerRadius(FrameworkElement frameworkElement)
        {
            return (CornerRadius)frameworkElement.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(FrameworkElement frameworkElement, CornerRadius value)
        {
            frameworkElement.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Defaults to NaN; a binding that passes this value to Height or Width leaves that size on
        /// Auto. The accessors take any UIElement, not only a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty MainHeightProperty = DependencyProperty.RegisterAttached("MainHeight",
            typeof(double),
            typeof(Extend),
            new PropertyMetadata(double.NaN));

        public static double GetMainHeight(UIElement uiElement)
        {
            return (double)uiElement.GetValue(MainHeightProperty);
        }

        public static void SetMainHeight(UIElement uiElement, double value)
        {
            uiElement.SetValue(MainHeightProperty, value);
        }

        /// <summary>
        /// Has the same NaN default and UIElement accessors as MainHeight.
        /// </summary>
        public static readonly DependencyProperty MainWidthProperty = DependencyProperty.RegisterAttached("MainWidth",
            typeof(double),
            typeof(Extend),
            new PropertyMetadata(double.NaN));

        public static double GetMainWidth(UIElement uiElement)
        {
            return (double)uiElement.GetValue(MainWidthProperty);
        }

        public static void SetMainWidth(UIElement uiElement, double value)
        {
            uiElement.SetValue(MainWidthProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so readers need no null check unless null
        /// is set explicitly.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty = DependencyProperty.RegisterAttached("MainText",
            typeof(string),
            typeof(Extend),
            new PropertyMetadata(""));

        public static string GetMainText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(MainTextProperty);
        }

        public static void SetMainText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(MainTextProperty, value);
        }

        /// <summary>
        /// A plain flag, false by default. It does not change a TextBox's own IsReadOnly.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.RegisterAttached("ReadOnly",
            typeof(bool),
            typeof(Extend),
            new PropertyMetadata(false));

        public static bool GetReadOnly(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ReadOnlyProperty);
        }

        public static void SetReadOnly(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(ReadOnlyProperty, value);
        }

        /// <summary>
        /// Defaults to true. It is stored apart from UIElement.IsEnabled, so an element can read as
        /// enabled here while it is actually disabled, or the other way round.
        /// </summary>
        public static readonly DependencyProperty IsDeemedEnabledProperty = DependencyProperty.RegisterAttached("IsDeemedEnabled",
            typeof(bool),
            typeof(Extend),
            new PropertyMetadata(true));

        public static bool GetIsDeemedEnabled(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsDeemedEnabledProperty);
        }

        public static void SetIsDeemedEnabled(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(IsDeemedEnabledProperty, value);
        }

        /// <summary>
        /// The registration allows any DependencyObject, but the accessors take a TextBox, so XAML
        /// can attach this only to text boxes. The default is false.
        /// </summary>
        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.RegisterAttached("IsDisabled",
            typeof(bool),
            typeof(Extend),
            new PropertyMetadata(false));

        public static bool GetIsDisabled(TextBox textBox)
        {
            return (bool)textBox.GetValue(IsDisabledProperty);
        }

        public static void SetIsDisabled(TextBox textBox, bool value)
        {
            textBox.SetValue(IsDisabledProperty, value);
        }

        /// <summary>
        /// A DataTemplate slot, null by default, that a template can apply when it renders the
        /// selected item.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxItemTemplateProperty = DependencyProperty.RegisterAttached("SelectionBoxItemTemplate",
            typeof(DataTemplate),
            typeof(Extend),
            new PropertyMetadata(null));

        public static DataTemplate GetSelectionBoxItemTemplate(FrameworkElement frameworkElement)
        {
            return (DataTemplate)frameworkElement.GetValue(SelectionBoxItemTemplateProperty);
        }

        public static void SetSelectionBoxItemTemplate(FrameworkElement frameworkElement, DataTemplate value)
        {
            frameworkElement.SetValue(SelectionBoxItemTemplateProperty, value);
        }

        /// <summary>
        /// Prefix, Suffix and Indicator are untyped object slots that default to null, so a string,
        /// an element or a data object can be stored in them. When an element instance is stored, a
        /// template can show it in only one place at a time, because a WPF element has a single
        /// parent.
        /// </summary>
        public static readonly DependencyProperty PrefixProperty = DependencyProperty.RegisterAttached("Prefix",
            typeof(object),
            typeof(Extend),
            new PropertyMetadata(null));

        public static object GetPrefix(FrameworkElement frameworkElement)
        {
            return frameworkElement.GetValue(PrefixProperty);
        }

        public static void SetPrefix(FrameworkElement frameworkElement, object value)
        {
            frameworkElement.SetValue(PrefixProperty, value);
        }

        /// <summary>
        /// Any object can be stored here, with the same null default as Prefix.
        /// </summary>
        public static readonly DependencyProperty SuffixProperty = DependencyProperty.RegisterAttached("Suffix",
            typeof(object),
            typeof(Extend),
            new PropertyMetadata(null));

        public static object GetSuffix(FrameworkElement frameworkElement)
        {
            return frameworkElement.GetValue(SuffixProperty);
        }

        public static void SetSuffix(FrameworkElement frameworkElement, object value)
        {
            frameworkElement.SetValue(SuffixProperty, value);
        }

        /// <summary>
        /// A third untyped slot, also null until set.
        /// </summary>
        public static readonly DependencyProperty IndicatorProperty = DependencyProperty.RegisterAttached("Indicator",
            typeof(object),
            typeof(Extend),
            new PropertyMetadata(null));

        public static object GetIndicator(FrameworkElement frameworkElement)
        {
            return frameworkElement.GetValue(IndicatorProperty);
        }

        public static void SetIndicator(FrameworkElement frameworkElement, object value)
        {
            frameworkElement.SetValue(IndicatorProperty, value);
        }
    }
}
