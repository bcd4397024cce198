/*
 * The shipping step of a checkout gets a ship-to address in one of three ways: a saved address
 * picked in a popup, an address typed into a manual-entry popup, or the inline address form. The
 * constructor stores the checkout data, preselects the default ship-to and wires the buttons, then
 * Init fills the form's countries, adds the estimate view and sets which address controls show
 * from the anonymous, retail and entry flags. When an address changes and passes
 * ValidateAddressObject, the tax estimate is refreshed. ShowAddressForm picks the address source
 * that GetAddress and ValidateStep read, and Continue raises ContinueToNextStep with that address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Acr.UserDialogs;

using ApiModels;

using Rg.Plugins.Popup.Pages;

using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Checkout;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckoutShippingStepView : ContentView, ICheckoutStep<CheckoutShippingStepReturn>
    {
        /// <summary>
        /// Chooses the address source: true reads the inline AddressEntry form, false reads
        /// SelectedAddress; the default false means the saved-address path.
        /// </summary>
        public static readonly BindableProperty ShowAddressFormProperty =
            BindableProperty.Create(
                "ShowAddressForm",
                typeof(bool),
                typeof(CheckoutShippingStepView),
                false,
                BindingMode.TwoWay);
        
        /// <summary>
        /// Raised with this view as sender when the user taps the over-limit notifier that Init may
        /// add.
        /// </summary>
        public event SendEventHandler SpendingLimitDetailAlert;

        public static readonly BindableProperty CheckoutProperty =
            BindableProperty.Create(
                "Checkout",
                typeof(CheckoutModel),
                typeof(CheckoutShippingStepView),
                null,
                BindingMode.TwoWay);

        public CheckoutEstimateModel CheckoutEstimate { get; set; }

        public bool ShowAddressForm
        {
            get => (bool)GetValue(ShowAddressFormProperty);
            set => SetValue(ShowAddressFormProperty, value);
        }

        public CheckoutModel Checkout
        {
            get => (CheckoutModel)GetValue(CheckoutProperty);
            set => SetValue(CheckoutProperty, value);
        }

        public CheckoutEstimate EstimateView { get; set; }

        private CheckoutShippingStepReturn ReturnVal { get; }

        private IEnumerable<CountryModel> Countries { get; }

        private CountryModel SelectedCountry { get; }

        private CheckoutAddressInfo SelectedAddress { get; set; }

        public event SendResultEventHandler<CheckoutShippingStepReturn>
            ContinueToNextStep;

        private FinishCheckoutInput FinishCheckoutData { get; set; }

        public CheckoutShippingStepView(
            CheckoutModel checkout,
            FinishCheckoutInput finishCheckoutData,
            IEnumerable<CountryModel> countries,
            CheckoutEstimateModel checkoutEstimate)
        {
            // Bindings on this view resolve against the view's own properties, such as
            // ShowAddressForm and Checkout.
            BindingContext = this;
            FinishCheckoutData = finishCheckoutData;

            ReturnVal = new CheckoutShippingStepReturn();

            Checkout = checkout;

            Countries = countries;
            // FirstOrDefault gives null for an empty list, but a null countries argument would
            // throw here.
            SelectedCountry = Countries.FirstOrDefault();

            InitializeComponent();
            // Continue stays disabled until Init has finished wiring the form and estimate, and
            // Init turns it back on as its last step.
            ContinueButton.IsEnabled = false;
            CheckoutEstimate = checkoutEstimate;

            // CheckoutEstimate must already be assigned here, because SetSelectedAddressDisplay
            // can call GetUpdatedTax on it; Find returns the first entry flagged default, and with
            // none flagged no address is preselected.
            if (checkout.ShipTos != null && checkout.ShipTos.Count > 0) {
                CheckoutAddressInfo defaultAddress =
                    Checkout.ShipTos.Find(s => s.IsDefault);

                if (defaultAddress != null) {
                    SelectedAddress = defaultAddress;
                    SetSelectedAddressDisplay();
                }
            }

            SelectButton.Clicked += SelectButton_Clicked;
            SelectAddressButton.Clicked += SelectAddressButton_Clicked;
            ContinueButton.Clicked += ContinueButton_Clicked;

            Init();
        }

        private void
            SelectButton_Clicked(object sender, EventArgs e) => OpenSelectAddressPopup();

        private void Init()
        {
            AddressEntry.FillCountries(Countries);
            AddressEntry.Completed += AddressEntry_Completed;

            // On a failed form check, the failure text shows as a toast and the scroll view moves
            // to the label of the failing field.
            AddressEntry.SendFailedValidation += async (sender, validationInput) =>
            {
                MessageHelper.ShortToast(
                    validationInput.ValidationText,
                    ToastPosition.Bottom);

                await MainScrollView.ScrollToAsync(
                    validationInput.Label,
                    ScrollToPosition.Start,
                    true);
            };

            // Builds the estimate display once; it is not shown as editable, given the false
            // argument.
            if (EstimateView == null) {
                EstimateView = new CheckoutEstimate(CheckoutEstimate, false);
                CheckoutEstimateContainer.Children.Add(EstimateView);
            }

            // Anonymous checkouts cannot choose saved addresses, and both anonymous and retail
            // checkouts start on the inline form.
            if (Checkout.IsAnonymous || Checkout.IsRetail) {
                if (Checkout.IsAnonymous) {
                    SelectAddressButton.IsVisible = false;
                }

                ShowAddressForm = true;
            }

            // The manual-entry handler is attached only when entry is enabled; otherwise the
            // button is hidden and never wired.
            if (Checkout.EnableAddrEntry) {
                ManualAddressButton.Clicked += ManualAddressButton_Clicked;
            }
            else {
                ManualAddressButton.IsVisible = false;
            }

            CheckoutEstimate.UpdatePriceDisplays(Checkout);

            // The notifier is added only when over the limit and the layout is still empty, so
            // repeat calls cannot stack duplicates.
            if (Checkout.SpendingLimitInfo != null) {
                if (Checkout.SpendingLimitInfo.IsOverLimit &&
                    SpendingLimitInfoLayout.Children.Count() == 0) {
                    SpendingLimitInfoLayout.Children.Add(
                        new CartLimitExcededNotifier(
                            () =>
                            {
                                SpendingLimitDetailAlert?.Invoke(this);
                            }));
                }
            }

            ContinueButton.IsEnabled = true;
        }

        /// <summary>
        /// The tax is recalculated only for a complete form address; a null or partial address
        /// leaves the estimate unchanged.
        /// </summary>
        private void AddressEntry_Completed(object sender, EventArgs e)
        {
            CheckoutAddressInfo address = AddressEntry.GetAddress();

            if (address != null) {
                if (ValidateAddressObject(address)) {
                    CheckoutEstimate.GetUpdatedTax(address);
                }
            }
        }

        /// <summary>
        /// Shows or clears the chosen address; a shown address that fails ValidateAddressObject is
        /// displayed but does not update tax.
        /// </summary>
        private void SetSelectedAddressDisplay()
        {
            if (SelectedAddress != null) {
                SelectedAddressLabel.IsVisible = true;

                SelectedAddressContainer.Content =
                    new AddressInfoDisplay(SelectedAddress);

                if (ValidateAddressObject(SelectedAddress)) {
                    CheckoutEstimate.GetUpdatedTax(SelectedAddress);
                }
            }
            else {
                SelectedAddressLabel.IsVisible = false;
                SelectedAddressContainer.Content = null;
            }
        }

        /// <summary>
        /// The popup opens prefilled with the current SelectedAddress; the entered address replaces
        /// it and the tax is recalculated without the validity check, then the dialog closes.
        /// </summary>
        private async void ManualAddressButton_Clicked(object sender, EventArgs e)
        {
            var panel =
                new EnterAddressPopupView(Countries, SelectedAddress);

            CustomAlertDialogs.AlertDialogBase dialog =
                panel.GetAlertDialog();

            panel.AddressEntered += async (addSender, newAddress) =>
            {
                SelectedAddress = newAddress;
                SetSelectedAddressDisplay();

                CheckoutEstimate.GetUpdatedTax(SelectedAddress);

                await PopupHelper.RemovePopup(dialog);
            };

            await PopupHelper.AddPopup(dialog);
        }

        /// <summary>
        /// Only leaves form mode; choosing an address still happens through the Select button or
        /// through Continue.
        /// </summary>
        private void
            SelectAddressButton_Clicked(object sender, EventArgs e) =>
                ShowAddressForm = false;

        /// <summary>
        /// In form mode the form's own validator decides; otherwise the object check runs, so a
        /// null SelectedAddress gives false.
        /// </summary>
        public bool ValidateStep()
        {
            CheckoutAddressInfo address = GetAddress();

            return (ShowAddressForm && AddressEntry.ValidateAddress()) ||
                    (!ShowAddressForm && ValidateAddressObject(address));
        }

        /// <summary>
        /// Needs at least one address line plus City, State, Zip and Name; Country and Phone are
        /// not checked. For example, an empty Address1 with Address2 "Suite 5" still passes.
        /// </summary>
        private bool ValidateAddressObject(CheckoutAddressInfo address)
        {
            if (address == null ||
                (address.Address1.IsNullOrEmpty() &&
                address.Address2.IsNullOrEmpty()) ||
                address.City.IsNullOrEmpty() ||
                address.State.IsNullOrEmpty() ||
                address.Zip.IsNullOrEmpty() ||
                address.Name.IsNullOrEmpty()) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A failed step in form mode does nothing in this handler; in saved-address mode a missing
        /// address opens the picker and an incomplete one shows an alert.
        /// </summary>
        private async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            if (ValidateStep()) {
                ContinueToNextStep?.Invoke(this, GetStepData());
            }
            else {
                if (!ShowAddressForm) {
                    if (GetAddress() == null) {
                        OpenSelectAddressPopup();
                    }
                    else {
                        await PopupHelper.Alert(
                            "The selected address is invalid.",
                            "Invalid Address",
                            "Close");
                    }
                }
            }
        }

        /// <summary>
        /// Form mode copies the form's fields into a fresh object with IsDefault false and no ID
        /// set, while saved mode returns the selected instance itself.
        /// </summary>
        private CheckoutAddressInfo GetAddress()
        {
            if (ShowAddressForm) {
                CheckoutAddressInfo address = AddressEntry.GetAddress();

                return new CheckoutAddressInfo() {
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    City = address.City,
                    Country = address.Country,
                    Name = address.Name,
                    Phone = address.Phone,
                    State = address.State,
                    Zip = address.Zip,
                    IsDefault = false
                };
            }
            else {
                return SelectedAddress;
            }
        }

        /// <summary>
        /// The picker gets the checkout and the current address ID, which is null when nothing is
        /// selected, and holds its own dialog reference; a pick replaces SelectedAddress, updates
        /// display and tax, then closes the dialog.
        /// </summary>
        private async void OpenSelectAddressPopup()
        {
            var panel =
                new SelectAddressPopupViewV2(
                    Checkout,
                    SelectedAddress?.ID);

            CustomAlertDialogs.AlertDialogBase dialog =
                panel.GetAlertDialog();

            panel.Dialog = dialog;

            panel.AddressSelected += async (addSender, newAddress) =>
            {
                SelectedAddress = newAddress;
                SetSelectedAddressDisplay();

                await PopupHelper.RemovePopup(dialog);
            };

            await PopupHelper.AddPopup(dialog);
        }

        /// <summary>
        /// Does nothing: this step has no state to refresh when revisited.
        /// </summary>
        public void UpdateStep() { }

        /// <summary>
        /// Builds a new result on each call, so in form mode it reflects the form's contents at
        /// that moment.
        /// </summary>
        public CheckoutShippingStepReturn GetStepData() =>
            new CheckoutShippingStepReturn() {
                Address = GetAddress()
            };
    }
}
