/*
 * Shows the result of account registration and, for approved accounts, signs the new user in. The
 * constructor logs a completed-registration Firebase event, then turns on one message panel from
 * the setup response flags and starts Init without awaiting it. Unapproved users may also get a
 * tappable company phone number from stored site settings.
 */
using System;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using Acr.UserDialogs;
using SolriDex.Controls;

namespace SolriDex.Pages.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSetupSuccessPage : FirebaseContentPage
    {
        readonly ApiModels.UserSetupResponse SetupResponse;

        public UserSetupSuccessPage(ApiModels.UserSetupResponse setupReponse, string username, string password)
        {
            Title = "Account Created";

            InitializeComponent();

            LogFirebaseEvent(FirebaseHelper.EventTypes.Completed_User_Registration, username);
            SetupResponse = setupReponse;

            // Branches are exclusive and approval is checked first, so an approved response with
            // neither flag set turns on no panel here.
            if (!SetupResponse.IsApproved)
            {
                IsUnapprovedStack.IsVisible = true;

                var settings = StorageHelper.GetSiteSettings(false);

                if (settings != null && !settings.CompanyPhone.IsNullOrEmpty())
                {
                    PhoneLabel.Text = settings.CompanyPhone;
					// A single tap dials the stored number, and any exception from opening the URI
					// is logged rather than thrown.
					PhoneLabel.GestureRecognizers.Add(new TapGestureRecognizer
					{
						NumberOfTapsRequired = 1,
						Command = new Command(() =>
						{
							try
							{
								Device.OpenUri(LinkHelper.BuildPhoneUri(settings.CompanyPhone));
							}
							catch (Exception ex) { ex.Log(nameof(UserSetupSuccessPage), "PhoneClick"); }
						})
					});
				}
				else
				{
                    PhoneStack.IsVisible = false;
                }
            }
            else if (setupReponse.IsContactFound)
            {
                ContactFoundStack.IsVisible = true;
            }
            else if (setupReponse.IsRetail)
            {
                IsRetailStack.IsVisible = true;
            }

            StartShoppingButton.Clicked += StartShoppingButton_Clicked;

            // Init is async void, so the constructor returns before login finishes and its errors
            // are not caught here.
            Init(username, password);
        }

        private async void StartShoppingButton_Clicked(object sender, EventArgs e)
        {
            // On iOS the first pop is not awaited, so switching to the HomePage tab runs at once;
            // the awaited pop below runs on every platform.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _ = NavigationHelper.PopToRootAsync();

                NavigationHelper.GetMainTabbedPage().SetTab(typeof(HomePage));
            }
            
            await NavigationHelper.PopToRootAsync();
        }

        private async void Init(string username, string password)
        {
            if (SetupResponse.IsApproved)
            {
                // Only approved accounts are logged in, using the same username and password
                // entered at registration.
                await AccountHelper.Login(new ApiModels2.Helpers.UserCredentials
                {
                    Password = password,
                    Username = username
                }, true);
            }
        }
    }
}
