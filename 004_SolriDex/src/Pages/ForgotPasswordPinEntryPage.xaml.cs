/*
 * Runs the PIN step of a password reset. Pressing the button or finishing the PIN field sends the
 * entered PIN to the server, together with a reset identifier stored by an earlier step. On
 * success, the server's returned identifier replaces the stored one, and the reset page opens with
 * the same PIN. Otherwise, an alert or a toast explains what went wrong.
 */
using ApiModels;
using Acr.UserDialogs;
using System;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordPinEntryPage : FirebaseContentPage
	{
		public ForgotPasswordPinEntryPage()
		{
			Title = "Forgot Password";
			InitializeComponent();
			PINEntry.Completed += PINEntry_Completed;
			SubmitButton.Clicked += SubmitButton_Clicked;
		}

		void SubmitButton_Clicked(object sender, EventArgs e)
		{
			Submit();
		}

		void PINEntry_Completed(object sender, EventArgs e)
		{
			Submit();
		}

		async void Submit()
		{
			string forgotPasswordGuid = StorageHelper.GetForgotPasswordGuid();
			// Without a stored identifier, the server can't be asked, so the user is told to start
			// over instead.
			if (!forgotPasswordGuid.IsNullOrEmpty())
			{
				if (ValidationHelper.CheckRequiredInput(PINEntry))
				{
					PopupHelper.ShowLoader("Loading...");
					ResponseInfo response = await ApiHelper.CurrentAccess.ForgotPasswordPinTest(PINEntry.Text, forgotPasswordGuid);
					await PopupHelper.HideLoader();
					if (response.IsSuccess)
					{
						StorageHelper.SetForgotPasswordGuid(response.IDVal);
						await NavigationHelper.PushAsync(new ForgotPasswordPasswordResetPage(PINEntry.Text));
					}
					else
					{
						await PopupHelper.Alert(response.ErrorInfo, "", "Close");
					}
				}
				else
				{
					MessageHelper.ShortToast(PINEntry.ValidationText);
				}
			}
			else
			{
				await PopupHelper.Alert("Something has gone wrong validating your entry, please start over from the beginning.", "", "Close");
			}
		}
	}
}
