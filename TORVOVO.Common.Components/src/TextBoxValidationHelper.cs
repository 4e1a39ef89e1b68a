using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
	/// <summary>
	/// Helper class to reuse a little UI validation code between controls.
	/// </summary>
	internal static class TextBoxValidationHelper
	{
		/// <summary>
		/// Checks the text in the <paramref name="textBox"/>.  If value holds it's valid.
		/// </summary>
		/// <param name="textBox">The textbox to be verified.</param>
		/// <param name="min">Min value that is valid.</param>
		/// <param name="max">Max value that is valid.</param>
		/// <returns></returns>
		public static bool? IsTextBoxIntegerValueValid(TextBox textBox, int min, int max)
		{
			bool valid = true;
			// Null means nothing could be checked, which is kept apart from false, meaning checked
			// and invalid.
			if (textBox == null) return null;
			BindingExpression binding = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
			BindingExpressionBase bindingBase = BindingOperations.GetBindingExpressionBase(textBox, TextBox.TextProperty);
			// One error object serves both failure branches; the rule passed in only tags the
			// error and is not run.
			ValidationError error = new ValidationError(new ExceptionValidationRule(), binding);
			// Always clear invalid marker because it seems to remember the old state from the last textbox if the data is bound through a single property.
			Validation.ClearInvalid(binding);
			// Integer parsing rejects empty text, decimals and values beyond int range, so "" and
			// "3.5" are both invalid.
			if (int.TryParse(textBox.Text, out int valueToCheck))
			{
				// Both bounds are inclusive: with min 1 and max 100, 1 and 100 pass while 0 and
				// 101 fail.
				if (valueToCheck < min || valueToCheck > max)
				{
					Validation.MarkInvalid(bindingBase, error);
					valid = false;
				}
			}
			else
			{
				// Could not parse as number OR empty string
				Validation.MarkInvalid(bindingBase, error);
				valid = false;

			}
			return valid;
		}
	}
}
