/*
 * Shared values: default error folder name, inclusive label-copy range and a null-character
 * encapsulator.
 */
namespace SolriVia
{
	internal static class Constants
	{
		public const string DefaultErrorFolderName = "Error";
		public const int MinLabelCopies = 1;
		public const int MaxLabelCopies = 999;
		public const char NullEncapsulator = '\0';
	}
}
