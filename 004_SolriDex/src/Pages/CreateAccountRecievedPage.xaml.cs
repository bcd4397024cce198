/*
 * Runs the step after an account-creation request: the user types the emailed PIN, the API checks
 * it, and on success the app moves on to the new-account details page. The user can also resend
 * the email, or cancel the registration to change the address. Init fills the guid, name and email
 * fields, and the resend and cancel handlers reuse them. Each handler shows a loader, awaits the
 * API, and hides the loader before any alert or navigation.
 */
using ApiModels;
using System;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountRecievedPage : FirebaseContentPage
    {
        /// <summary>
        /// Identifies the pending registration for cancel and resend; it comes from the response,
        /// or from storage when the page is built without one.
        /// </summary>
        private string UserGuid { get; set; }
        private string Name { get; set; }
        private string Email { get; set; }

        public CreateAccountRecievedPage()
        {
            Init(null);
        }

        public CreateAccountRecievedPage(CreateAccountResponse response)
        {
            Init(response);
        }

        /// <summary>
        /// Both constructors route here, so InitializeComponent runs before any named control such
        /// as ToEmail or PINEntry is touched.
        /// </summary>
        private void Init(CreateAccountResponse response = null)
        {
            InitializeComponent();

            Title = "Request Received";

            SolriDex.Helpers.ToolbarHelper.Initialize(this);

            if(response != null)
            {
                UserGuid = response.UserGuid;
                Name = response.FullName;
                Email = response.ToEmail;

                ToEmail.Text = response.ToEmail;
                FromEmail.Text = response.FromEmail;
            }
            else
            {
                // With no response there are no addresses to show, so the to/from block is hidden;
                // Email is left unset in this branch and goes out as such on resend.
                ToFromStack.IsVisible = false;

                UserGuid = StorageHelper.GetNewUserGuid();
                Name = string.Empty;
            }

            // A tap recognizer lets a plain area act as a button; the handler gets this and null
            // because it ignores its arguments.
            ResendClickArea.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => ResendEmailButton_Clicked(this, null))
            });

            ChangeEmailClickArea.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => ChangeEmailButton_Clicked(this, null))
            });

            // Pressing return in the PIN field and tapping Submit both lead to SubmitPIN.
            PINEntry.Completed += PINEntry_Completed;
            SubmitButton.Clicked += SubmitButton_Clicked;
        }

        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            SubmitPIN();
        }

        private void PINEntry_Completed(object sender, EventArgs e)
        {
            SubmitPIN();
        }

        private async void SubmitPIN()
        {
            // If the check fails, the control's own ValidationText is toasted and no API call is
            // made.
            if (ValidationHelper.CheckRequiredInput(PINEntry))
            {
                PopupHelper.ShowLoader("Checking PIN...");

                // The guid is read from storage here rather than from UserGuid, so the lookup
                // follows storage even when the page was built from a response.
                var details = await ApiHelper.CurrentAccess.GetNewAccountDetails(StorageHelper.GetNewUserGuid(), PINEntry.Text);

                await PopupHelper.HideLoader();

                if (details == null || !details.IsSuccess)
                {
                    // The server's ErrorInfo is shown when present; the generic text covers a null
                    // response or missing error info.
                    await PopupHelper.Alert(details?.ErrorInfo ?? "Something has gone wrong.\n\nPlease try again, or contact us for assistance.", closeBtnText: "Close");
                    return;
                }

                LogFirebaseEvent(FirebaseHelper.EventTypes.User_Registration_Verified_PIN, StorageHelper.GetNewUserGuid());
                await NavigationHelper.PushAsync(new Registration.NewAccountDetailsPage(details.Data, PINEntry.Text));
            }
            else
            {
                MessageHelper.ShortToast(PINEntry.ValidationText);
            }
        }

        private async void ChangeEmailButton_Clicked(object sender, EventArgs e)
        {
            PopupHelper.ShowLoader("Loading...");

            ResponseInfo response = await ApiHelper.CurrentAccess.CancelUserRegistration(UserGuid);

            await PopupHelper.HideLoader();

            if (response.IsSuccess)
            {
                // Replacing the current page keeps Back from returning here; Name prefills the
                // form and is empty when no response was given.
                await NavigationHelper.ReplaceCurrentPage(new CreateAccountPage(Name), this, true);
            }
            else
            {
                await PopupHelper.Alert("Something has gone wrong.\n\nPlease try again, or contact us for assistance.",
                    closeBtnText: "Close");
            }
        }

        private async void ResendEmailButton_Clicked(object sender, EventArgs e)
        {
            PopupHelper.ShowLoader("Re-Sending");

            ResponseInfo response = await ApiHelper.CurrentAccess.ResendCreateAccountEmail(new ResendCreateAccountEmailModel
            {
                Email = Email,
                Guid = UserGuid,
                Name = Name +""
            });

            await PopupHelper.HideLoader();

            if (response.IsSuccess)
            {
                MessageHelper.ShortToast("Email re-sent");
            }
            else
            {
                await PopupHelper.Alert("Something has gone wrong.\n\nPlease try again, or contact us for assistance.",
                    closeBtnText: "Close");
            }
        }
    }
}
