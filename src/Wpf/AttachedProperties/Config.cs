/*
 * Two boolean attached properties with no change callbacks, used as plain per-element flags that
 * styles or code read back. IsPrevious defaults to false and IsParticipationShown to true.
 */
using System.Windows;

namespace ECOPES.Wpf.AttachedProperties
{
    public static class Config
    {
        public static readonly DependencyProperty IsPreviousProperty = DependencyProperty.RegisterAttached("IsPrevious",
            typeof(bool),
            typeof(Config),
            new PropertyMetadata(false));

        public static bool GetIsPrevious(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsPreviousProperty);
        }

        public static void SetIsPrevious(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(IsPreviousProperty, value);
        }

        /// <summary>
        /// Because the default is true, every element where this was never set to false reads as
        /// shown.
        /// </summary>
        public static readonly DependencyProperty IsParticipationShownProperty = DependencyProperty.RegisterAttached("IsParticipationShown",
            typeof(bool),
            typeof(Config),
            new PropertyMetadata(true));

        public static bool GetIsParticipationShown(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsParticipationShownProperty);
        }

        public static void SetIsParticipationShown(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(IsParticipationShownProperty, value);
        }
    }
}
