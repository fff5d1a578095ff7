/*
 * Provides six attached properties, ExtA to ExtF, each typed object and registered with no
 * metadata, so any UIElement can carry up to six extra values of any kind. Each one follows the
 * Get/Set naming pair around a DependencyProperty that has Tie as its owner, which is the pattern
 * XAML needs to use them as Tie.ExtA and so on.
 */
using System.Windows;

namespace ECOPES.Wpf.AttachedProperties
{

	/// <summary>
	/// This class allow any <see cref="UIElement"/> bind any non-UIElement object to an attached property.
	/// <para>Note: All methods in this class is intented to be <c>static</c>.</para>
	/// </summary>
	public static class Tie
	{
		/// <summary>
		/// Returns the value stored on target, or null if it was never set because no default is
		/// given; a null target throws NullReferenceException.
		/// </summary>
		public static object GetExtA(UIElement target)
		{
			return target.GetValue(ExtAProperty);
		}

		/// <summary>
		/// Stores value on target through SetValue; any object is accepted because the property is
		/// typed object.
		/// </summary>
		public static void SetExtA(UIElement target, object value)
		{
			target.SetValue(ExtAProperty, value);
		}

		/// <summary>
		/// Registered with null metadata, so the default is null and no change callback runs; ExtB
		/// to ExtF below repeat this pattern unchanged.
		/// </summary>
		public static readonly DependencyProperty ExtAProperty = DependencyProperty.RegisterAttached(
			"ExtA", typeof(object), typeof(Tie), null);

		public static object GetExtB(UIElement target)
		{
			return target.GetValue(ExtBProperty);
		}

		public static void SetExtB(UIElement target, object value)
		{
			target.SetValue(ExtBProperty, value);
		}

		public static readonly DependencyProperty ExtBProperty = DependencyProperty.RegisterAttached(
			"ExtB", typeof(object), typeof(Tie), null);


		public static object GetExtC(UIElement target)
		{
			return target.GetValue(ExtCProperty);
		}

		public static void SetExtC(UIElement target, object value)
		{
			target.SetValue(ExtCProperty, value);
		}

		public static readonly DependencyProperty ExtCProperty = DependencyProperty.RegisterAttached(
			"ExtC", typeof(object), typeof(Tie), null);

		public static object GetExtD(UIElement target)
		{
			return target.GetValue(ExtDProperty);
		}

		public static void SetExtD(UIElement target, object value)
		{
			target.SetValue(ExtDProperty, value);
		}

		public static readonly DependencyProperty ExtDProperty = DependencyProperty.RegisterAttached(
			"ExtD", typeof(object), typeof(Tie), null);

		public static object GetExtE(UIElement target)
		{
			return target.GetValue(ExtEProperty);
		}

		public static void SetExtE(UIElement target, object value)
		{
			target.SetValue(ExtEProperty, value);
		}

		public static readonly DependencyProperty ExtEProperty = DependencyProperty.RegisterAttached(
			"ExtE", typeof(object), typeof(Tie), null);

		public static object GetExtF(UIElement target)
		{
			return target.GetValue(ExtFProperty);
		}

		public static void SetExtF(UIElement target, object value)
		{
			target.SetValue(ExtFProperty, value);
		}

		public static readonly DependencyProperty ExtFProperty = DependencyProperty.RegisterAttached(
			"ExtF", typeof(object), typeof(Tie), null);
	}
}
