/*
 * Three attached properties whose change callbacks run short animations on the element they are
 * set on. Setting Content swaps a UserControl into a ContentControl and fades it in, and clearing
 * it fades the host out before collapsing and emptying it. ClipWidth animates the width of a
 * rectangular clip the element already has. IsToDisplay flashes a control's opacity when it
 * becomes true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ECOPES.Wpf.AttachedProperties
{
    public static class Animated
    {
        /// <summary>
        /// 300 ms is used for opacity fades; the 500 ms value is used only by the clip animation.
        /// </summary>
        private static readonly Duration DURATION = new Duration(TimeSpan.FromMilliseconds(300));
        private static readonly Duration DURATION_LONG = new Duration(TimeSpan.FromMilliseconds(500));
        private static readonly IEasingFunction CIRCLE_EASE = new CircleEase();
        private static readonly IEasingFunction QUADRATIC_EASE = new QuadraticEase();

        /// <summary>
        /// The callback fires only when the value actually changes, so assigning the same control
        /// again does not replay the fade-in.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterAttached("Content",
            typeof(UserControl),
            typeof(Animated),
            new PropertyMetadata(null, new PropertyChangedCallback(OnContentReceived)));

        public static UserControl GetContent(ContentControl contentControl)
        {
            return (UserControl)contentControl.GetValue(ContentProperty);
        }

        public static void SetContent(ContentControl contentControl, UserControl value)
        {
            contentControl.SetValue(ContentProperty, value);
        }

        private static void OnContentReceived(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            ContentControl presenter = (ContentControl)owner;
            UserControl selected = (UserControl)e.NewValue;
            DoubleAnimation animation = null;
            if (selected == null)
            {
                // Fades to 0.4. FillBehavior.Stop drops the animated value when the fade ends,
                // which leaves Opacity at its base value once the host is collapsed.
                animation = new DoubleAnimation(1.0, 0.4, DURATION, FillBehavior.Stop);
                // Collapsing and clearing wait for the fade to finish, so the old control stays
                // visible while it dims.
                animation.Completed += (s, a) =>
                {
                    presenter.Visibility = Visibility.Collapsed;
                    presenter.Content = null;
                };
            }
            else
            {
                // Content and visibility are set first so the new control is already shown while
                // it fades in, which also undoes any earlier collapse.
                presenter.Content = selected;
                presenter.Visibility = Visibility.Visible;
                animation = new DoubleAnimation(0.2, 1.0, DURATION) { EasingFunction = QUADRATIC_EASE };
            }
            // With the default handoff this replaces any running opacity animation, so showing a
            // control right after hiding one cuts the fade-out short.
            presenter.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        public static readonly DependencyProperty ClipWidthProperty = DependencyProperty.RegisterAttached("ClipWidth",
            typeof(double),
            typeof(Animated),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnClipWidthReceived)));

        public static double GetClipWidth(FrameworkElement frameworkElement)
        {
            return (double)frameworkElement.GetValue(ClipWidthProperty);
        }

        public static void SetClipWidth(FrameworkElement frameworkElement, double value)
        {
            frameworkElement.SetValue(ClipWidthProperty, value);
        }

        /// <summary>
        /// This only resizes a RectangleGeometry clip that is already present; if the element has
        /// no clip or a different geometry, nothing happens.
        /// </summary>
        private static void OnClipWidthReceived(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            if (owner is FrameworkElement element && element.Clip != null)
            {
                if (element.Clip is RectangleGeometry rectangle)
                {
                    double width = (double)e.NewValue;
                    // The target has a fixed height of 1000 at the origin. Negative widths are
                    // clamped, so a width of -20 gives a width of 0.
                    Rect original = new Rect(0.0, 0.0, Math.Max(width, 0.0), 1000.0);
                    RectAnimation animation = new RectAnimation(original, DURATION_LONG) { EasingFunction = CIRCLE_EASE };
                    // A frozen geometry cannot be animated, so it is replaced at once by a new,
                    // unfrozen one at the target size. Later changes then animate from that new
                    // geometry.
                    if (rectangle.IsFrozen)
                    {
                        element.Clip = new RectangleGeometry(original);
                    }else
                        rectangle.BeginAnimation(RectangleGeometry.RectProperty, animation);
                }
            }
        }

        public static readonly DependencyProperty IsToDisplayProperty = DependencyProperty.RegisterAttached("IsToDisplay",
            typeof(bool?),
            typeof(Animated),
            new PropertyMetadata(null, new PropertyChangedCallback(OnIsToDisplayChanged)));

        public static bool? GetIsToDisplay(UserControl userControl)
        {
            return (bool?)userControl.GetValue(IsToDisplayProperty);
        }

        public static void SetIsToDisplay(UserControl userControl, bool? value)
        {
            userControl.SetValue(IsToDisplayProperty, value);
        }

        /// <summary>
        /// Only a change to true does anything. Because the callback needs a change, the value must
        /// leave true before another flash can run.
        /// </summary>
        private static void OnIsToDisplayChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            UserControl userControl = (UserControl)owner;
            bool? isToDisplay = (bool?)e.NewValue;
            DoubleAnimation animation = null;
            if (isToDisplay == true)
            {
                // Opacity goes from 1.0 to 0.4 in 300 ms, then AutoReverse brings it back. One
                // flash therefore takes 600 ms and ends at full opacity.
                animation = new DoubleAnimation(1.0, 0.4, DURATION) { AutoReverse = true };
                userControl.BeginAnimation(UIElement.OpacityProperty, animation);
            }
        } 
    }
}
