/*
 * A single static RoutedCommand that bindings and invokers share by reference.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System.Windows.Input;

	public static class ExtensionCommonCommands
	{
		public static RoutedCommand NavigateToCustom = new RoutedCommand();
	}
}
