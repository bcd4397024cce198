/*
 * Shows a registration step that displays the account's email and name, prefills the requested
 * username, and collects company name, password and confirmation. When these pass validation, it
 * raises ContinueToNextStep with the entered values. Continue is reached from the button or from
 * Completed on any of the four entries. The Completed path first requires every input's IsValid to
 * pass, and both paths then run ValidateStep, which can show a toast.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalInfoView : ContentView, ICarouselStep<PersonalInfoStepReturn>
    {
        public event SendResultEventHandler<PersonalInfoStepReturn> ContinueToNextStep;
        public PersonalInfoView(NewAccountDetails details)
        {
            InitializeComponent();

            EmailLabel.FormattedText = new FormattedString
            {
                Spans = {
                    new Span { Text = "Email: ", FontAttributes = FontAttributes.Bold},
                    new Span { Text = details.Email}
                }
            };

            NameLabel.FormattedText = new FormattedString
            {
                Spans = {
                    new Span { Text = "Name: ", FontAttributes = FontAttributes.Bold},
                    new Span { Text = details.Name}
                }
            };

            RequestedUsernameEntry.Completed += Entry_Completed;

            CompanyNameEntry.Completed += Entry_Completed;
            PasswordEntry.Completed += Entry_Completed;
            ConfirmPasswordEntry.Completed += Entry_Completed;

            // ConfirmPasswordValidation reads PasswordEntry.Text each time it runs, so the match
            // check follows the password as it is currently typed.
            ConfirmPasswordEntry.CustomValidation = ConfirmPasswordValidation;
            PasswordEntry.CustomValidation = PasswordValidation;

            RequestedUsernameEntry.Text = details.RequestedUserName;
            ContinueButton.Clicked += ContinueButton_Clicked;
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            // All stops at the first invalid input; in that case nothing happens and no toast is
            // shown, unlike the button path.
            if(GetInputs().All(i => i.IsValid()))
            {
                Continue();
            }
        }

        private bool PasswordValidation(object input)
        {
            if(input is string ne)
            {
                // Accepts lengths 6 to 12 inclusive: "abcde" (5) fails, "abcdef" (6) passes, and
                // 13 characters fail.
                if (!ne.IsNullOrEmpty() && ne.Length < 13 && ne.Length > 5) return true;
            }
            return false;
        }

        private bool ConfirmPasswordValidation(object input)
        {
            // A null or non-string input fails the type test before Equals runs.
            return input is string && input.Equals(PasswordEntry.Text);
        }

        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            Continue();
        }

        private void Continue()
        {
            if (ValidateStep())
            {
                // If nothing has subscribed, the step validates but raises nothing.
                ContinueToNextStep?.Invoke(this, GetStepData());
            }
        }

        private IEnumerable<IValidationInput> GetInputs()
        {
            return new List<IValidationInput>()
            {
                RequestedUsernameEntry, CompanyNameEntry, PasswordEntry, ConfirmPasswordEntry
            };
        }

        public bool ValidateStep()
        {
            var (valid, failedInput) = ValidationHelper.CheckRequiredInputs(GetInputs());

            // A toast appears only when the helper names a failed input; otherwise the step just
            // returns false.
            if(!valid && failedInput != null)
                MessageHelper.ShortToast(failedInput.ValidationText);

            return valid;
        }

        public PersonalInfoStepReturn GetStepData()
        {
            // Values are passed through as typed, untrimmed, including the confirmation text.
            return new PersonalInfoStepReturn()
            {
                RequestedUsername = RequestedUsernameEntry.Text,
                CompanyName = CompanyNameEntry.Text,
                Password = PasswordEntry.Text,
                ConfirmPassword = ConfirmPasswordEntry.Text
            };
        }
    }
}
