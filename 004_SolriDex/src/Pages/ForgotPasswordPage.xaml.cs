/*
 * Lets a user request a password reset by email. Submit checks the entry, calls the
 * forgot-password API behind a loader and, on success, stores the returned ID, opens the PIN entry
 * page and persists storage; a failed response shows an alert and invalid input shows a toast.
 * Pressing the button or completing the entry both run Submit.
 */
using Acr.UserDialogs;
using ApiModels;
using System;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : Controls.FirebaseContentPage
    {
        public ForgotPasswordPage()
        {
            Title = "Forgot Password";

            ToolbarHelper.Initialize(this, false);

            InitializeComponent();

            SubmitButton.Clicked += SubmitButton_Clicked;

            EmailEntry.Completed += EmailEntry_Completed;

            // The skip area is made visible only when an ID from an earlier request is already
            // stored; otherwise its visibility is left as the markup sets it.
            if (!StorageHelper.GetForgotPasswordGuid().IsNullOrEmpty())
            {
                SkipEmailEntryClickArea.IsVisible = true;
            }

            SkipEmailEntryClickArea.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    await GoToPINEntry();
                })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so focus also returns here when coming back from the PIN
            // page.
            EmailEntry.Focus();
        }

        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            Submit();
        }

        private void EmailEntry_Completed(object sender, EventArgs e)
        {
            Submit();
        }

        private async void Submit()
        {
            if (ValidationHelper.CheckRequiredInput(EmailEntry))
            {
                PopupHelper.ShowLoader("Loading...");

                var response = await ApiHelper.CurrentAccess.ForgotPassword(EmailEntry.Text);

                await PopupHelper.HideLoader();

                if (response.IsSuccess)
                {
                    // The ID is set before navigating but written out only after the push
                    // completes.
                    StorageHelper.SetForgotPasswordGuid(response.IDVal);

                    await GoToPINEntry();

                    // Once an ID exists, coming back here offers the skip to PIN entry without
                    // another request.
                    SkipEmailEntryClickArea.IsVisible = true;

                    await StorageHelper.PersistStorage();
                }
                else
                {
                    await PopupHelper.Alert(response.ErrorInfo, "", "Close");
                }
            }
            else
            {
                // The entry's own validation text becomes the toast message.
                MessageHelper.ShortToast(EmailEntry.ValidationText);
            }
        }

        private async System.Threading.Tasks.Task GoToPINEntry()
        {
            await NavigationHelper.PushAsync(new ForgotPasswordPinEntryPage());
        }
    }
}
