using ApiModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models.Registration;
using SolriDex.Views.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Registration
{
    /// <summary>
    /// The second page of the NewAccount signup process.
    /// This page contains a carousel about the new user's personal info, address info, and miscellaneous info.
    /// The last step is for confirmation, where the new account is finalized.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class NewAccountDetailsPage : CarouselBasePage
    {
        //Keeps track of all info gathered in the signup process
        private NewAccountDetails AccountDetails { get; set; }
        //The pincode generated from the previous page
        private string PINCode { get; set; }

        //The different steps of the new account signup process
        public enum Steps { Personal, Address, Misc, Finish };

        public NewAccountDetailsPage(NewAccountDetails details, string pinCode) : base("Account Details", "NewAccountDetailsPage", Enum.GetNames(typeof(Steps)), "Loading...") {
            this.AccountDetails = details;
            this.PINCode = pinCode;

            // Init is async and not awaited, so the constructor returns while the countries list
            // is still loading and the "Loading..." state stays up until Init hides it.
            this.Init();
        }

        /// <summary>
        /// This function sets up the steps that the user can jump to and the views for each step
        /// </summary>
        private async void Init() {
            // There is one entry for each value in Steps, so a new step needs another call here
            // and another view in ViewList.
            AddStepClick(1);
            AddStepClick(2);
            AddStepClick(3);
            AddStepClick(4);

            PersonalInfoView personalView = new PersonalInfoView(AccountDetails);
            personalView.ContinueToNextStep += GoToAddressStep;

            // The step views are only built once the countries list arrives, so no step can be
            // shown before this call returns.
            AddressInfoView addressView = new AddressInfoView(await ApiHelper.CurrentAccess.GetCountriesList(), AccountDetails.Name);
            addressView.ContinueToNextStep += GoToPasswordStep;

            MiscInfoView miscView = new MiscInfoView(AccountDetails);
            miscView.ContinueToNextStep += GoToMiscStep;

            ViewList = new List<View> { personalView, addressView, miscView };

            FinishInfoView finishView = new FinishInfoView();
            finishView.ContinueToNextStep += FinishNewUserSetup;

            // The view order must follow the Steps order, because each continue handler only
            // advances to the next step.
            ViewList = new List<View> { personalView, addressView, miscView, finishView };

            this.Loader.IsVisible = false;
            // The carousel is started only after ViewList holds all four views.
            this.InitCarousel(false);
        }

        /// <summary>
        /// Executed when the hardware back button is pressed.  While the signup isn't finished and a later step is shown,
        /// it goes back one step instead of leaving the page.
        /// </summary>
        /// <returns>true to stay on page, false to go back to previous page.</returns>
        protected override bool OnBackButtonPressed() {
            // On the first step, or once the signup is finished, back falls through to the default
            // navigation.
            if (this.Step > 0 && !Finished) {
                this.SetStep(this.Step - 1);
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private void GoToAddressStep(object source, PersonalInfoStepReturn data) {
            UpdateData(data);

            this.NextStep();
        }

        private void GoToPasswordStep(object source, AddressInfoStepReturn data) {
            UpdateData(data);

            this.NextStep();
        }

        private void GoToMiscStep(object source, MiscInfoStepReturn data) {
            UpdateData(data);

            this.NextStep();
        }

        private async void FinishNewUserSetup(object source, FinishInfoStepReturn data) {
            //Gather the legal guff and add it to the carried over data
            AccountDetails.MarketingOptIn = data.MarketingOptIn;
            AccountDetails.AcceptTerms = data.AcceptTerms;

            PopupHelper.ShowLoader("Submitting...");

            //Finally send the form off to taldatro to complete the registration process
            ResponseInfo<UserSetupResponse> finishResponse = await ApiHelper.CurrentAccess.FinalizeAccount(AccountDetails, StorageHelper.GetNewUserGuid(), PINCode);

            await PopupHelper.HideLoader();

            // A null response is treated as a failure just like an unsuccessful one.
            if (finishResponse != null && finishResponse.IsSuccess) {
                // Clear the guid!  We don't need it anymore
                StorageHelper.ClearNewUserGuid();
                // The cleared guid is written to storage before this page is replaced.
                await StorageHelper.PersistStorage();
                await NavigationHelper.ReplaceCurrentPage(new UserSetupSuccessPage(finishResponse.Data, AccountDetails.Email, AccountDetails.Password), this, true);
            } else {
                await PopupHelper.Alert("Something went wrong completing your registration.\n\nPlease try again, or contact us for assistance.", "", "Close");
            }            
        }

        /// <summary>
        /// Each overload copies only its own step's fields, so revisiting a step overwrites just
        /// those values.
        /// </summary>
        private void UpdateData(PersonalInfoStepReturn data) {
            AccountDetails.RequestedUserName = data.RequestedUsername;
            AccountDetails.CompanyName = data.CompanyName;
            AccountDetails.Password = data.Password;
            AccountDetails.PasswordConfirm = data.ConfirmPassword;
        }

        private void UpdateData(AddressInfoStepReturn data) {
            AccountDetails.StateProvince = data.Address.State;
            AccountDetails.Address1 = data.Address.Address1;
            AccountDetails.Address2 = data.Address.Address2;
            AccountDetails.Country = data.Address.Country;
            AccountDetails.PostalCode = data.Address.Zip;
            AccountDetails.Phone = data.Address.Phone;
            AccountDetails.City = data.Address.City;
        }

        private void UpdateData(MiscInfoStepReturn data) {
            AccountDetails.Answer2 = data.Answer2;
            AccountDetails.Answer3 = data.Answer3;
            AccountDetails.MiscFields = data.Fields;
        }
    }
}
