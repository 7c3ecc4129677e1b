/*
 * WPF validation rule that fails whenever a bound value's text is empty.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class RequiredValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
		{
			var result = new ValidationResult(true, null);
			if (value == null)
			{
				// Null becomes empty text, so a missing value fails too.
				value = string.Empty;
			}

			if (value.ToString()?.Length <= 0)
			{
				result = new(false, "Field validation message");
			}

			return result;
		}
	}
}
