namespace SolriDex.Helpers
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using SolriDex.Controls.Interface;
	using SolriDex.Models;
	using Xamarin.Forms;

	/// <summary>
	/// Checks form inputs and colours their labels green or red.
	/// </summary>
	public class ValidationHelper
	{
		private static readonly Color ValidLabelColor = StyleHelper.GetDefaultColor("TextSuccess");
		private static readonly Color InvalidLabelColor = StyleHelper.GetDefaultColor("TextError");

		private static Regex EmailRegex { get; } = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$", RegexOptions.Compiled);
		/// <summary>
		/// Accepts five digits, or five plus four digits joined by a hyphen or whitespace, e.g.
		/// "12345-6789".
		/// </summary>
		private static Regex ZipRegex { get; } = new Regex(@"^\d{5}(?:[-\s]\d{4})?$", RegexOptions.Compiled);

		public static bool ValidateEmail(object input)
		{
			var retVal = false;

			// Returns false for non-strings, null and empty input; it never throws.
			if (input is string entryString && !entryString.IsNullOrEmpty())
			{
				retVal = EmailRegex.IsMatch(entryString);
			}

			return retVal;
		}

		public static bool ValidateZipCode(object input)
		{
			var retVal = false;

			if (input is string entryString && !entryString.IsNullOrEmpty())
			{
				retVal = ZipRegex.IsMatch(entryString);
			}

			return retVal;
		}

		public static bool CheckRequiredInput(IValidationInput input)
		{
			var isValid = input.IsValid();
			SetLabelColor(input.Label, isValid);
			return isValid;
		}

		/// <summary>
		/// Returns the first invalid input in order, or null when all inputs pass. An empty
		/// sequence gives (true, null).
		/// </summary>
		public static (bool valid, IValidationInput firstInvalid) CheckRequiredInputs(IEnumerable<IValidationInput> inputs)
		{
			var isValid = true;
			IValidationInput firstInvalid = null;

			var completeLabelList = new List<KeyValuePair<Label, bool>>();

			foreach (var input in inputs)
			{
				var inputValid = input.IsValid();
				if (!inputValid)
				{
					if (isValid)
					{
						isValid = false;
						firstInvalid = input;
					}
				}

				completeLabelList.Add(new KeyValuePair<Label, bool>(input.Label, inputValid));
			}

			foreach (var labelPair in completeLabelList)
			{
				// This ensures we color the label based on all labels associated with it.
				// (example: if there are 2 subjects inputs, sending the same Label, they should both
				// be valid in order for it to be colored 'valid'.
				//
				// Because we'll attempt to color all of the same label, and the last subject will see it as 'valid'
				// because the other input will be more recent in the list (therefore long be colored 'invalid').
				// So if any single input is invalid, they should all be colored invalid. This checks for that scenario
				SetLabelColor(labelPair.Key, completeLabelList.Where((lp) => lp.Key == labelPair.Key).All((lp) => lp.Value));
			}

			return (isValid, firstInvalid);
		}

		/// <summary>
		/// The same check for inputs listed one by one.
		/// </summary>
		public static (bool Valid, IValidationInput Input) CheckRequiredInputs(params IValidationInput[] inputs)
		{
			return CheckRequiredInputs((IEnumerable<IValidationInput>)inputs);
		}

		public static void SetLabelColor(Label label, bool isSuccess)
		{
			// Inputs without a label are validated but leave nothing to colour.
			if (label != null)
			{
				label.TextColor = isSuccess ? ValidLabelColor : InvalidLabelColor;
			}
		}
	}
}
