/*
 * Collects a PO number and optional instructions for a quote, then submits them through the API
 * while a loader is shown. On success it closes its popup, shows a thank-you toast and logs a
 * Submit_Quote event; on failure it shows an alert and stays open.
 */
using ApiModels;
using System;
using System.Threading.Tasks;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.MyAccount
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmitQuoteView : ContentView
	{
		/// <summary>
		/// When null, ClosePopup falls back to removing the most recent popup.
		/// </summary>
		public CustomAlertDialogs.AlertDialogBase Popup { get; set; }
		private string QuoteNumber { get; set; }

		public SubmitQuoteView(string quoteNumber)
		{
			QuoteNumber = quoteNumber;

			InitializeComponent();

			CancelButton.Clicked += CancelButton_Clicked;
			SubmitButton.Clicked += SubmitButton_Clicked;
		}

		async void SubmitButton_Clicked(object sender, EventArgs e)
		{
			if (ValidationHelper.CheckRequiredInput(POEntry))
			{
				PopupHelper.ShowLoader("Submitting...");

				// Null instructions become an empty string; the PO number has already passed the
				// required-input check.
				var quoteSubmissionModel = new QuoteSubmissionModel
				{
					Instructions = InstructionsEntry.Text ?? string.Empty,
					PONumber = POEntry.Text,
					QuoteNumber = QuoteNumber
				};

				var response = await ApiHelper.CurrentAccess.SubmitQuoteForPurchase(quoteSubmissionModel);

				// The loader is hidden before branching, so both outcomes run without it.
				await PopupHelper.HideLoader();

				if (response.IsSuccess)
				{
					await ClosePopup();

					MessageHelper.LongToast("Thank you.\nYour quote has been submitted for processing.");

					FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Submit_Quote, new System.Collections.Generic.Dictionary<string, string>
					{
						{ "QuoteNumber", QuoteNumber },
						{ "PONumber", POEntry.Text }
					});
				}
				else
				{
					await PopupHelper.Alert("Failed to submit quote for purchase.\n\nPlease try again, or contact us for assistance.", "", "Close");
				}
			}
			else
			{
				// Invalid input sends nothing; the field's validation text is shown and focus
				// returns to it.
				MessageHelper.ShortToast(POEntry.ValidationText);
				POEntry.Focus();
			}
		}

		async void CancelButton_Clicked(object sender, EventArgs e)
		{
			await ClosePopup();
		}

		// Methods

		private async Task ClosePopup()
		{
			if (Popup != null)
			{
				await PopupHelper.RemovePopup(Popup);
			}
			else
			{
				await PopupHelper.RemoveLastPopup();
			}
		}

		// Event Handlers

		public void OnAppearing(object sender, EventArgs e)
		{
			POEntry.Focus();
		}
	}
}
