namespace TORVOVO.Common.Components.CustomApp
{
	using System;
	using System.Windows;

	/// <summary>
	/// Attached flag with default false; callers set it true while an animation runs and back to
	/// false when it ends.
	/// </summary>
	[Serializable]
	public static class ExtensionAnimation
	{
		/// <summary>
		/// Toggle this flag on and off to indicate that an animation is ongoing or that the animation is done.
		/// </summary>
		public static bool GetIsAnimated(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsAnimatedProperty);
		}

		/// <summary>
		/// Toggle this flag on and off to indicate that an animation is ongoing or that the animation is done.
		/// </summary>
		public static void SetIsAnimated(DependencyObject obj, bool value)
		{
			obj.SetValue(IsAnimatedProperty, value);
		}

		/// <summary>
		/// Toggle this flag on and off to indicate that an animation is ongoing or that the animation is done.
		/// </summary>
		public static readonly DependencyProperty IsAnimatedProperty =
			DependencyProperty.RegisterAttached(
				"IsAnimated",
				typeof(bool),
				typeof(ExtensionAnimation),
				new PropertyMetadata(false));
	}
}
