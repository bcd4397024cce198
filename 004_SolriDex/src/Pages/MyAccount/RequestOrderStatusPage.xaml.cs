/*
 * Lets a user ask about the status of one order line. The constructor fills the order number and
 * item code from the given line, then fills the contact fields from the current user without
 * waiting for it. When the button is pressed, the required fields are checked, and valid input is
 * sent as an expedite request. On success a toast shows and the page closes; on failure an alert
 * shows; invalid input shows a toast and scrolls to the field.
 */
using ApiModels;
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestOrderStatusPage : Controls.FirebaseContentPage
    {
        public RequestOrderStatusPage(OrdInfoLineViewModel orderInfo)
        {
            Title = "Request Order Status";
            // The named entries exist only after this call, so it must run before they are filled.
            InitializeComponent();

            OrderNumberEntry.Text = orderInfo.OrderNo;
            PartNoDesc1Entry.Text = orderInfo.ItemCode;

            // Async void, so the constructor returns before the user lookup ends, and the loader
            // covers that wait.
            FillUserInfo();

            RequestButton.Clicked += RequestButton_Clicked;
        }

        private async void FillUserInfo()
        {
            PopupHelper.ShowLoader("Getting Info...");

            var user = await AccountHelper.GetUser();

            // A null user leaves the fields empty instead of throwing.
            NameEntry.Text = user?.FullName ?? string.Empty;
            EmailEntry.Text = user?.Email ?? string.Empty;
            PhoneEntry.Text = user?.PhoneNumber ?? string.Empty;

            await PopupHelper.HideLoader();
        }

        private async void RequestButton_Clicked(object sender, EventArgs e)
        {
            // Only these four fields are required; comments and part fields may be blank.
            var check = ValidationHelper.CheckRequiredInputs(NameEntry, EmailEntry, PhoneEntry, OrderNumberEntry);
            if (check.Valid)
            {
                PopupHelper.ShowLoader("Requesting...");

                var response = await ApiHelper.CurrentAccess.ExpediteOrder(new ExpediteRequestInfo
                {
                    Comments = CommentsEditor.Text,
                    Email = EmailEntry.Text,
                    Misc1 = PartNoDesc1Entry.Text,
                    Misc2 = PartNoDesc2Entry.Text,
                    Misc3 = PartNoDesc3Entry.Text,
                    Name = NameEntry.Text,
                    OrderNumber = OrderNumberEntry.Text,
                    Phone = PhoneEntry.Text
                });

                await PopupHelper.HideLoader();

                // A null response counts as a failure.
                if (response?.IsSuccess ?? false)
                {
                    MessageHelper.ShortToast("Successfully submitted request!");
                    await NavigationHelper.PopAsync();
                }
                else
                {
                    await PopupHelper.Alert("Could not submit request at this time.\n\nPlease try again, or contact us if the issue persists.");
                }
            }
            else
            {
                var invalidInput = check.Input;
                // A failed check with no input to point at shows nothing.
                if (invalidInput != null)
                {
                    MessageHelper.ShortToast(check.Input.ValidationText, ToastPosition.Top);
                    await MainScrollView.ScrollToAsync(invalidInput.Label, ScrollToPosition.Start, true);
                }
            }
        }
    }
}
