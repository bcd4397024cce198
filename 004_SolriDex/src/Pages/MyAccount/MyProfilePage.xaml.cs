/*
 * Loads the account once from the constructor and fills the labels, entries and three pickers from
 * it. AccountInfo is the shared state: Init sets it before FillProfile, which also reads its
 * CompanyName. FillDefaults creates the pickers only after a successful load, and the save handler
 * reads both AccountInfo and those pickers, so it needs that load to have completed. Saving edits
 * the loaded UserProfile in place, sends it, and on success copies the sent defaults back into
 * AccountInfo.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    /// <summary>
    /// The signed-in user's profile and checkout defaults (payment method, ship type and ship-to).
    /// Saving sends the edited profile together with the chosen defaults in one update.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : FirebaseContentPage
    {
        #region Controls

        private CustomPicker<PaymentOptions> PaymentPicker { get; set; }

        private CustomPicker<ShipCharges> ShipTypePicker { get; set; }

        private CustomPicker<AddressInfo> ShipToPicker { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Set once by Init. The save handler edits its UserProfile and falls back to its stored
        /// defaults.
        /// </summary>
        private MyAccountAcctInfoModel AccountInfo { get; set; }

        #endregion

        public MyProfilePage()
        {
            Title = "My Profile";

            InitializeComponent();

            EmailEntry.CustomValidation = ValidationHelper.ValidateEmail;
            SaveButton.Clicked += SaveButton_Clicked;

            Init();
        }

        #region Data

        /// <summary>
        /// Runs from the constructor without being awaited; the loader shows until it ends.
        /// </summary>
        private async void Init()
        {
            AccountInfo = await ApiHelper.CurrentAccess.GetAccountInfo();

            // A missing profile counts as a failure, because both FillProfile and the save handler
            // dereference it.
            if (AccountInfo != null && AccountInfo.UserProfile != null)
            {
                FillProfile(AccountInfo.UserProfile);
                FillDefaults(AccountInfo);

                MainLayout.IsVisible = true;
            }
            else
            {
                await NavigationHelper.HandlePageFailure("Failed to retrieve your profile.", true);
            }

            Loader.IsVisible = false;
        }

        private void FillProfile(SimpleUser profile)
        {
            FullNameLabel.Text = profile.FullName;
            UserNameLabel.Text = profile.UserName;
            // An empty profile company falls back to the account's company, and a customer code is
            // appended in parentheses; for example, company "A" with code "12" reads "A (12)".
            CompanyLabel.Text = profile.CompanyName.IfNullOrEmpty(AccountInfo.CompanyName) +
                profile.CustomerCode.IfNotNullOrEmpty(() => $" ({profile.CustomerCode})");

            FirstNameEntry.Text = profile.FirstName;
            LastNameEntry.Text = profile.LastName;
            EmailEntry.Text = profile.Email;
            PhoneEntry.Text = profile.PhoneNumber;
        }

        /// <summary>
        /// Each picker starts on the option its default names: the payment method by its payment
        /// type's number, the ship type by the shipping option's Uid and the ship-to by its ID. A
        /// default that matches no option leaves the picker empty.
        /// </summary>
        private void FillDefaults(MyAccountAcctInfoModel info)
        {
            // A null option list becomes an empty one so FindIndex and the picker still work.
            // Sorting first makes the found index match the order shown.
            var payments = info.PaymentOptions?.OrderBy(p => p.SortOrder).ToList() ?? new List<PaymentOptions>();
            PaymentPicker = new CustomPicker<PaymentOptions>() { Items = payments, DisplayPropertyName = nameof(PaymentOptions.DisplayText) };
            // Defaults are stored as strings, so each option is compared through the same key
            // function that the save handler uses to write it back.
            PaymentPicker.SelectedIndex = payments.FindIndex(p => PaymentKey(p) == info.DefaultPaymentMethod);
            PaymentPickerContainer.Content = PaymentPicker;

            var shipTypes = info.ShippingOptions?.ToList() ?? new List<ShipCharges>();
            ShipTypePicker = new CustomPicker<ShipCharges>() { Items = shipTypes, DisplayPropertyName = nameof(ShipCharges.DisplayText) };
            ShipTypePicker.SelectedIndex = shipTypes.FindIndex(s => ShipTypeKey(s) == info.DefaultShipType);
            ShipTypePickerContainer.Content = ShipTypePicker;

            var shipTos = info.ShipToOptions?.ToList() ?? new List<AddressInfo>();
            // Picker rows hold one line, so the address lines are joined with commas.
            ShipToPicker = new CustomPicker<AddressInfo>(a => a.FormatAddressMultiline().Replace("\n", ", "), a => a.FormatAddressMultiline().Replace("\n", ", ")) { Items = shipTos };
            ShipToPicker.SelectedIndex = shipTos.FindIndex(a => a.ID == info.DefaultShipTo);
            ShipToPickerContainer.Content = ShipToPicker;
        }

        /// <summary>
        /// The payment type enum is keyed by its number, so a PmtType with value 2 becomes "2".
        /// </summary>
        private static string PaymentKey(PaymentOptions option) => ((int)option.PmtType).ToString();

        private static string ShipTypeKey(ShipCharges option) => option.Uid.ToString();

        #endregion

        #region Event Handlers

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Phone is not among the required inputs. The first failing input gets focus, and
            // nothing is sent.
            var (valid, firstInvalid) = ValidationHelper.CheckRequiredInputs(new List<IValidationInput> { FirstNameEntry, LastNameEntry, EmailEntry });

            if (!valid)
            {
                firstInvalid.FocusInput();
                return;
            }

            var profile = AccountInfo.UserProfile;
            // These edits go into AccountInfo.UserProfile before the request, so they stay in
            // memory even if the save fails. Only the required fields are trimmed; the phone is
            // kept as typed.
            profile.FirstName = FirstNameEntry.Text.Trim();
            profile.LastName = LastNameEntry.Text.Trim();
            // Rebuilt from the trimmed parts, so "Ann " and " Lee" give "Ann Lee".
            profile.FullName = $"{profile.FirstName} {profile.LastName}";
            profile.Email = EmailEntry.Text.Trim();
            profile.PhoneNumber = PhoneEntry.Text;

            // An empty picker keeps the default as it came, so a default that matched no option is
            // not cleared.
            var update = new MyAccountProfileUpdateModel
            {
                UserProfile = profile,
                DefaultPaymentMethod = PaymentPicker.SelectedItem != null ? PaymentKey(PaymentPicker.SelectedItem) : AccountInfo.DefaultPaymentMethod,
                DefaultShipType = ShipTypePicker.SelectedItem != null ? ShipTypeKey(ShipTypePicker.SelectedItem) : AccountInfo.DefaultShipType,
                DefaultShipTo = ShipToPicker.SelectedItem?.ID ?? AccountInfo.DefaultShipTo
            };

            PopupHelper.ShowLoader("Saving...");

            var response = await ApiHelper.CurrentAccess.SetAccountInfo(update);

            // Awaited, so the loader is gone before the toast or alert appears.
            await PopupHelper.HideLoader();

            if (response != null && response.IsSuccess)
            {
                // Keeps the in-memory defaults in step with the server, so a later save whose
                // picker is empty falls back to these values.
                AccountInfo.DefaultPaymentMethod = update.DefaultPaymentMethod;
                AccountInfo.DefaultShipType = update.DefaultShipType;
                AccountInfo.DefaultShipTo = update.DefaultShipTo;

                FullNameLabel.Text = profile.FullName;

                MessageHelper.ShortToast("Profile saved.");
            }
            else
            {
                // The null-conditional keeps the alert showing when no response came back, with an
                // empty error detail.
                await PopupHelper.Alert($"There has been an error saving your profile.\n\n{response?.ErrorInfo}", "", "Close");
            }
        }

        #endregion
    }
}
