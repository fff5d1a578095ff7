/*
 * Four general-purpose attached properties that only store values on elements, for bindings,
 * styles or code to read back. None has a change callback, so setting one has no effect by itself.
 * They are registered with plain PropertyMetadata, so values are not inherited by child elements.
 * Each element reports the default until a value is set on it directly.
 */
using ECOPES.Entity;
using System.Windows;

namespace ECOPES.Wpf.AttachedProperties
{
    public static class Common
    {
        /// <summary>
        /// Any element on which this was never set reads LanguageCode.ZH.
        /// </summary>
        public static readonly DependencyProperty LanguageCodeProperty = DependencyProperty.RegisterAttached("LanguageCode",
            typeof(LanguageCode),
            typeof(Common),
            new PropertyMetadata(LanguageCode.ZH));

        public static LanguageCode GetLanguageCode(FrameworkElement frameworkElement)
        {
            return (LanguageCode)frameworkElement.GetValue(LanguageCodeProperty);
        }

        public static void SetLanguageCode(FrameworkElement frameworkElement, LanguageCode value)
        {
            frameworkElement.SetValue(LanguageCodeProperty, value);
        }

        /// <summary>
        /// This holds a reference to another element, separate from the visual or logical parent,
        /// and keeps that element reachable while the value stays set.
        /// </summary>
        public static readonly DependencyProperty ParentProperty = DependencyProperty.RegisterAttached("Parent",
            typeof(FrameworkElement),
            typeof(Common),
            new PropertyMetadata(null));

        public static FrameworkElement GetParent(FrameworkElement frameworkElement)
        {
            return (FrameworkElement)frameworkElement.GetValue(ParentProperty);
        }

        public static void SetParent(FrameworkElement frameworkElement, FrameworkElement value)
        {
            frameworkElement.SetValue(ParentProperty, value);
        }

        /// <summary>
        /// The default is true, so readers see true on elements that were never touched.
        /// </summary>
        public static readonly DependencyProperty BooleanProperty = DependencyProperty.RegisterAttached("Boolean", 
            typeof(bool),
            typeof(Common),
            new PropertyMetadata(true));

        public static bool GetBoolean(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(BooleanProperty);
        }

        public static void SetBoolean(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(BooleanProperty, value);
        }

        /// <summary>
        /// An untyped slot that accepts any object; it is null until set.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter",
            typeof(object),
            typeof(Common),
            new PropertyMetadata(null));

        public static object GetCommandParameter(FrameworkElement frameworkElement)
        {
            return frameworkElement.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(FrameworkElement frameworkElement, object value)
        {
            frameworkElement.SetValue(CommandParameterProperty, value);
        }
    }
}
