/*
 * Final step of a password reset: takes a PIN from the caller, collects a new password twice and
 * sends both to the reset API with a GUID read from storage. The button and the return key in
 * either entry all run Submit. Entry validators are attached as delegates and checked before any
 * request is made. On success the stored GUID is cleared and saved, and PopAsync is called three
 * times.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Controls.Interface;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPasswordResetPage : FirebaseContentPage
    {
        /// <summary>
        /// Sent unchanged with the reset request.
        /// </summary>
        private string Pin { get; set; }

        public ForgotPasswordPasswordResetPage(string pin)
        {
            Title = "Forgot Password";
            Pin = pin;

            InitializeComponent();

            // The controls exist only after InitializeComponent, so the wiring must follow it.
            SubmitButton.Clicked += SubmitButton_Clicked;
            PasswordEntry.Completed += PasswordEntry_Completed;
            ConfirmPasswordEntry.Completed += PasswordEntry_Completed;

            PasswordEntry.CustomValidation = PasswordEntryValidation;
            ConfirmPasswordEntry.CustomValidation = ConfirmEntryValidation;
        }


        #region UI Methods

        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            Submit();
        }

        private void PasswordEntry_Completed(object sender, EventArgs e)
        {
            Submit();
        }

        #endregion


        #region Validation Methods

        private bool ConfirmEntryValidation(object input)
        {
            if (input is string confirm && !confirm.IsNullOrEmpty())
            {
                // Compares with the password entry's current text, so editing that entry later
                // changes this result.
                return confirm == PasswordEntry.Text;
            }
            return false;
        }

        private bool PasswordEntryValidation(object input)
        {
            // Accepts 5 to 12 characters inclusive; "abcd" fails, "abcde" passes and a
            // 13-character string fails.
            if (input is string password && !password.IsNullOrEmpty() && password.Length >= 5 && password.Length <= 12)
            {
                return true;
            }
            return false;
        }


        #endregion

        private async void Submit()
        {
            string guid = StorageHelper.GetForgotPasswordGuid();
            // With no stored GUID no request is sent and the user is told to start over.
            if (!guid.IsNullOrEmpty())
            {
                var (valid, invalidEntry) = ValidationHelper.CheckRequiredInputs(new List<IValidationInput>() { PasswordEntry, ConfirmPasswordEntry });
                if (valid)
                {
                    PopupHelper.ShowLoader("Loading...");
                    var response = await ApiHelper.CurrentAccess.ResetPassword(Pin, guid, PasswordEntry.Text);
                    // Hidden before branching so the loader goes away on both success and failure.
                    await PopupHelper.HideLoader();
                    if (response.IsSuccess)
                    {
                        // Cleared only on success, so a failed attempt can be retried with the
                        // same GUID.
                        StorageHelper.ClearForgotPasswordGuid();
                        await StorageHelper.PersistStorage();
                        await PopupHelper.Alert("Password reset successful!", "", "Close");
                        
                        NavigationHelper.PopAsync();
                        // Only the first pop is animated.
                        NavigationHelper.PopAsync(false);
                        NavigationHelper.PopAsync(false);
                    }
                    else
                    {
                        await PopupHelper.Alert(response.ErrorInfo, "", "Close");
                    }
                }
                else
                {
                    // Shows the text of the first entry that failed.
                    Helpers.MessageHelper.ShortToast(invalidEntry.ValidationText);
                }
            }
            else
            {
                await PopupHelper.Alert("Something has gone wrong validating your entry, please start over from the beginning.", "", "Close");
            }
        }
    }
}
