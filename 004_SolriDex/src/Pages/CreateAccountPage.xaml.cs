/*
 * Runs the account-request form: the two constructors share Init, which wires a tap area, the
 * submit button, email validation and return-key submission on the three inputs. Both the button
 * and Completed on an Entry go through Submit, which validates the inputs and then calls the
 * create-account API. It then branches on the response type to go to a received page, offer a
 * password reset, or show an error.
 */
using System;
using System.Collections.Generic;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage : Controls.FirebaseContentPage
    {
        IEnumerable<IValidationInput> ValidationInputs { get; set; }

        /// <summary>
        /// name must not be null; prefills the names from its space-separated parts.
        /// </summary>
        public CreateAccountPage(string name)
        {
            Init();

            // Only the first two tokens are used, so "Ann Marie Lee" gives first name "Ann" and
            // last name "Marie", and "Lee" is dropped; an empty name gives one empty token, so the
            // first name is set to empty.
            string[] nameSplit = name.Split(' ');
            FirstNameEntry.Text = nameSplit[0];
            if (nameSplit.Length > 1)
            {
                LastNameEntry.Text = nameSplit[1];
            }
        }

        public CreateAccountPage()
        {
            Init();
        }

        /// <summary>
        /// Both constructors call this before touching any entry, since named elements are only
        /// available after InitializeComponent.
        /// </summary>
        void Init()
        {
            Title = "Create Account";

            ToolbarHelper.Initialize(this);

            InitializeComponent();

            SkipEntryClickArea.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () => await NavigationHelper.PushAsync(new CreateAccountRecievedPage()))
            });

            // The skip link is offered only when a new-user guid is already stored, as set by a
            // past successful request.
            if (!StorageHelper.GetNewUserGuid().IsNullOrEmpty())
            {
                SkipEntryClickArea.IsVisible = true;
            }

            SubmitButton.Clicked += SubmitButton_Clicked;

            EmailEntry.CustomValidation = ValidationHelper.ValidateEmail;

            ReasonListLabel.Text =
                "- Current pricing\n" +
                "- Order placement 24 hours a day, 7 days a week\n" +
                "- Personal and shared Favorites lists\n" +
                "- Purchase history and re-order form\n" +
                "- Account statements\n" +
                "- Invoice lookup and printing";

            // Submit validates these inputs, so an input missing from this list is neither checked
            // nor submitted on return.
            ValidationInputs = new List<IValidationInput> { FirstNameEntry, LastNameEntry, EmailEntry };

            foreach(IValidationInput input in ValidationInputs)
            {
                // Only inputs that are Entry controls get the return-key handler.
                if(input is Entry entry)
                {
                    entry.Completed += Entry_Completed;
                }
            }
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            Submit();
        }

        void SubmitButton_Clicked(object sender, EventArgs e)
        {
            Submit();
        }

        /// <summary>
        /// async void, so a thrown exception is not returned to the button or entry handler that
        /// called it.
        /// </summary>
        async void Submit()
        {
            // When result is false, i supplies the ValidationText shown in the toast below.
            var (result, i) = ValidationHelper.CheckRequiredInputs(ValidationInputs);

            if (result)
            {
                PopupHelper.ShowLoader("Loading...");

                var response = await ApiHelper.CurrentAccess.CreateAccount(new ApiModels.CreateAccountModel
                {
                    EmailAddress = EmailEntry.Text,
                    FirstName = FirstNameEntry.Text,
                    LastName = LastNameEntry.Text
                });

                // The loader is hidden before any page change or popup, on both the null and
                // non-null paths.
                await PopupHelper.HideLoader();

                if (response != null)
                {
                    switch (response.Type)
                    {
                        case ApiModels.CreateAccountResponseType.Successful:

                            StorageHelper.SetNewUserGuid(response.UserGuid);

                            // The guid is saved before leaving the page, and the skip link is
                            // shown after, so going back to this page offers it.
                            await NavigationHelper.ReplaceCurrentPage(new CreateAccountRecievedPage(response), this);

                            SkipEntryClickArea.IsVisible = true;

                            await StorageHelper.PersistStorage();

                            LogFirebaseEvent(FirebaseHelper.EventTypes.Started_User_Registration, EmailEntry.Text);

                            break;

                        case ApiModels.CreateAccountResponseType.EmailAddressTaken:

                            bool choice = await PopupHelper.Confirm("The email you entered already exists in our system.", "", "Forgot Password", "Close");

                            if (choice)
                            {
                                await NavigationHelper.ReplaceCurrentPage(new ForgotPasswordPage(), this);
                            }

                            break;

                        case ApiModels.CreateAccountResponseType.ErrorEmailingPassword:

                            await PopupHelper.Alert("Something has gone wrong requesting your account.\n\nPlease try again, or contact us for assistance.", "", "Close");

                            break;
                    }
                }
                else
                {
                    await PopupHelper.Alert("Something has gone wrong requesting your account.\n\nPlease try again, or contact us for assistance.", "", "Close");
                }
            }
            else
            {
                MessageHelper.ShortToast(i.ValidationText);
            }
        }
    }
}
