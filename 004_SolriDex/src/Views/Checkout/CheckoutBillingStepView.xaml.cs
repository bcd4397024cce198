using ApiModels;
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolriDex.Controls.Interface;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Checkout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Checkout
{
    /// <summary>
    /// Checkout Billing Info: Contains shipping info, payment form/info, etc.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckoutBillingStepView : ContentView, ICheckoutStep<CheckoutBillingStepReturn>
    {
        /// <summary>
        /// Event used to Alert Customer on spending limit to allow additional purchases
        /// </summary>
        public event SendEventHandler SpendingLimitDetailAlert;

        /// <summary>
        /// Triggered when the step is valid and checkout should advance
        /// </summary>
        public event SendResultEventHandler<CheckoutBillingStepReturn> ContinueToNextStep;

        /// <summary>
        /// Holds to main data relating to anything Estimate based: Totals, Taxes, Shipping, etc.
        /// </summary>
        public CheckoutEstimateModel CheckoutEstimate { get; set; }

        /// <summary>
        /// Display Control for estimate data
        /// </summary>
        private CheckoutEstimate EstimateView { get; set; }
        
        /// <summary>
        /// Checkout data
        /// </summary>
        private CheckoutModel Checkout { get; set; }

        /// <summary>
        /// Countries for country picker
        /// </summary>
        private IEnumerable<CountryModel> Countries { get; set; }

        /// <summary>
        /// Currently Selected Country: Will be Checkout's Ship Country
        /// </summary>
        private CountryModel SelectedCountry { get; set; }

        /// <summary>
        /// Stores existing ship info to use after data update
        /// </summary>
        private ShipCharges ExistingSelectedShip { get; set; }

        /// <summary>
        /// Stores existing pickup option to use after data update
        /// </summary>
        private PickupLocations ExistingSelectedPickup { get; set; }

        /// <summary>
        /// Payment method to use after data update
        /// </summary>
        private PaymentOptions OldPaymentMethod { get; set; }

        /// <summary>
        /// Stores existing ship to Address to use to update data (if necessary)
        /// </summary>
        private CheckoutAddressInfo OldShipToAddress { get; set; }

        /// <summary>
        /// Holds ShippingPicker Control
        /// </summary>
        private ValidationPicker<ShipCharges> ShippingPicker { get; set; }

        /// <summary>
        /// Holds Pickup Location Selection
        /// </summary>
        private ValidationPicker<PickupLocations> PickupLocationPicker { get; set; }

        /// <summary>
        /// Holds PaymentMethodPicker Control
        /// </summary>
        private ValidationPicker<PaymentOptions> PaymentMethodPicker { get; set; }

        /// <summary>
        /// If payment method is CC, this is the data (card num only appears masked)
        /// </summary>
        private CCDataInput CCData { get; set; }

        /// <summary>
        /// Checks if CCInfo is filled out (or used type other than CC)
        /// </summary>
        private bool CCDataValid { get; set; }

        /// <summary>
        /// Have the data/controls been initialized - used for updates/return from other steps
        /// </summary>
        private bool Initialized { get; set; }

        /// <summary>
        /// To carry over customer entered checkout data efficiently. Manipulate values directly from controls/vars on VM.
        /// </summary>
        private FinishCheckoutInput FinishCheckoutData { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="checkout">Data Model</param>
        /// <param name="finishCheckoutData">Customer entered data (anonymous checkout)</param>
        /// <param name="countries"></param>
        /// <param name="checkoutEstimate">Holds the Shipping/Tax Totals Data</param>
        /// <param name="shipping">Selected Shipping Option</param>
        public CheckoutBillingStepView(CheckoutModel checkout, FinishCheckoutInput finishCheckoutData, IEnumerable<CountryModel> countries, CheckoutEstimateModel checkoutEstimate, ShipCharges shipping = null)
        {
            FinishCheckoutData = finishCheckoutData;
            ExistingSelectedShip = shipping;
            ExistingSelectedPickup = null;
            Checkout = checkout;
            Countries = countries;
            SelectedCountry = countries.FirstOrDefault();
            InitializeComponent();
            EmailEntry.CustomValidation = ValidateEmail;
            InitializePickers();
            ContinueButton.IsEnabled = false;
            ContinueButton.Clicked += ContinueButton_Clicked;
            CheckoutEstimate = checkoutEstimate;
            CCEditStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(HandleCreditCardEdit)
            });
        }

        /// <summary>
        /// Initializes View(s) with/or data - init
        /// </summary>
        /// <returns></returns>
        private async void Init(bool updateShipping)
        {
            ContinueButton.IsEnabled = false;
            if (EstimateView == null)
            {
                EstimateView = new CheckoutEstimate(CheckoutEstimate, canShipToday: false);
                CheckoutEstimateContainer.Children.Add(EstimateView);
            }
            if (!Checkout.Head.PONumber.IsNullOrEmpty())
            {
                POEntry.Text = Checkout.Head.PONumber;
            }
            HandleSpendingLimitInfo();
            //determine if anonymous or not - not add email if not anonymous
            if (Checkout.IsAnonymous)
            {
                EmailEntryStack.IsVisible = true;
            }
            if (updateShipping)
            {
                // Only a reload clears the current shipping choice; on first load the picker
                // already shows the "Loading..." state it was built with.
                if (Initialized)
                {
                    ShippingPicker.IsEnabled = false;
                    ShippingPicker.SelectedIndex = -1;
                    ShippingPicker.Placeholder = "Loading...";
                }
                //shipping info
                var shipInfo = await ApiHelper.CurrentAccess.EstimateShipping(new EstimateShippingModel { Address = Checkout.Head.ShipAddress.ToAddressInfo() });
                // The picker is enabled even when the estimate comes back null, so it then shows
                // the error placeholder with no options and ValidateStep keeps returning false.
                ShippingPicker.IsEnabled = true;
                if (shipInfo != null)
                {
                    ShippingPicker.Items = shipInfo.ShipOptions;
                    ShippingPicker.DisplayPropertyName = "DisplayText";
                    ShippingPicker.IsEnabled = true;
                    ShippingPicker.Placeholder = "Select";
                    if (ExistingSelectedShip != null)
                    {
                        // The old choice is matched by Uid because the reloaded options are new
                        // objects; if no option matches, the selection is cleared.
                        ShippingPicker.SelectedItem = shipInfo.ShipOptions.FirstOrDefault(s => s.Uid == ExistingSelectedShip.Uid);
                    }
                }
                else
                {
                    ShippingPicker.Placeholder = "Error Getting Shipping Info";
                }
                //pickup info
                var pickupLocations = await ApiHelper.CurrentAccess.GetPickupLocations();
                if (pickupLocations != null)
                {
                    PickupLocationPicker.Items = pickupLocations;
                    PickupLocationPicker.DisplayPropertyName = "BranchName";
                    PickupLocationPicker.IsEnabled = true;
                    PickupLocationPicker.Placeholder = "Select a Pickup Location";
                    if (ExistingSelectedPickup != null)
                    {
                        PickupLocationPicker.SelectedItem = pickupLocations.FirstOrDefault(p => p.Uid == ExistingSelectedPickup.Uid);
                    }
                }
                else
                {
                    PickupLocationPicker.Placeholder = "Error retrieving locations";
                }
            }
            // Continue is held off for the whole load, including both network calls, so validation
            // never runs against a half-filled picker.
            ContinueButton.IsEnabled = true;
        }

        /// <summary>
        /// Validator anon email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public bool ValidateEmail(object email)
        {
            bool response = false;
            if (email is string emailAddress && !emailAddress.IsNullOrEmpty())
            {
                var expression = "\\w[^\\@]+@[^\\@]+\\w";
                var regex = new Regex(expression);
                response = regex.IsMatch(emailAddress);
            }
            return response;
        }

        /// <summary>
        /// Builds/Displays Alert(s) for different cart scenarios
        /// </summary>
        private void HandleSpendingLimitInfo()
        {
            // The child count check keeps repeated Init calls from adding a second notifier; the
            // Clear inside only runs on an already empty layout.
            if (Checkout.SpendingLimitInfo != null && Checkout.SpendingLimitInfo.IsOverLimit && SpendingLimitInfoLayout.Children.Count() == 0)
            {
                SpendingLimitInfoLayout.Children.Clear();
                // The notifier raises SpendingLimitDetailAlert from this view so the host page
                // decides how to show the limit details.
                SpendingLimitInfoLayout.Children.Add(new CartLimitExcededNotifier(() => SpendingLimitDetailAlert?.Invoke(this)));
            }
        }

        /// <summary>
        /// Initiliaze pickers & related data events
        /// </summary>
        private void InitializePickers()
        {
            //shipping picker
            ShippingPicker = new ValidationPicker<ShipCharges>(CustomPickerHelper.ShipPickerOptionTextModifier, CustomPickerHelper.ShipPickerOptionTextModifier)
            {
                Label = ShippingLabel,
                ValidationText = "Delivery Method is required",
                Placeholder = "Loading...",
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ShippingPicker.SelectedIndexChanged += ShippingPicker_SelectedIndexChanged;
            ShippingOptionsLayout.Children.Add(ShippingPicker);

            //pickup location picker
            PickupLocationPicker = new ValidationPicker<PickupLocations>(null, null)
            {
                Label = PickupLocationLabel,
                ValidationText = "Pickup Location is required",
                Placeholder = "Loading...",
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            PickupLocationPicker.SelectedIndexChanged += PickupLocationPicker_SelectedIndexChanged;
            WillCallOptionsLayout.Children.Add(PickupLocationPicker);

            //payment method picker
            PaymentMethodPicker = new ValidationPicker<PaymentOptions>(null, null)
            {
                Label = PaymentMethodLabel,
                ValidationText = "Payment Method is required",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Items = Checkout.PmtOptions,
                DisplayPropertyName = "DisplayText"
            };
            // A stored payment method other than cash on delivery or PayPal is selected again; for
            // those two the over-limit rule and then the option flagged IsSelected decide the
            // default.
            if (Checkout.Head.PaymentMethod != PaymentTypes.CashOnDelivery && Checkout.Head.PaymentMethod != PaymentTypes.PayPal)
            {
                PaymentMethodPicker.SelectedItem = Checkout.PmtOptions.Find(p => p.PmtType == Checkout.Head.PaymentMethod);
            }
            else if (Checkout.SpendingLimitInfo != null && Checkout.SpendingLimitInfo.IsOverLimit)
            {
                PaymentMethodPicker.SelectedItem = Checkout.PmtOptions.Find(p => p.PmtType == PaymentTypes.OnAccount);
            }
            else if (Checkout.PmtOptions.Any(p => p.IsSelected))
            {
                PaymentMethodPicker.SelectedItem = Checkout.PmtOptions.Find(p => p.IsSelected);
            }
            // The handler is attached after the default selection is made, so the initial choice
            // does not show the over-limit alert or open the card popup.
            PaymentMethodPicker.SelectedIndexChanged += PaymentMethodPicker_SelectedIndexChanged;
            PaymentOptionsLayout.Children.Add(PaymentMethodPicker);
        }

        /// <summary>
        /// Triggered after Cart gets data for the new pickup option selection - used to update estimate(s)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selectedItem"></param>
        private void PickupLocationPicker_SelectedIndexChanged(object source, PickupLocations selectedItem)
        {
            // Pickup changes only update the tax while pickup is the active delivery method, so a
            // pickup chosen earlier does not override delivery-address tax.
            if (WillCallOptionsLayout.IsVisible && selectedItem != null)
            { 
                CheckoutEstimate.UpdateTaxEstimate(selectedItem);
            }
        }
        
        /// <summary>
        /// Carries out actions to keep UI in sync and validate user input after new selected ship method event triggered
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selectedItem"></param>
        private void ShippingPicker_SelectedIndexChanged(object source, ShipCharges selectedItem)
        {
            // With no selection the shipping estimate drops to zero, so totals never keep the
            // charge of a cleared option.
            CheckoutEstimate.SetEstimatedShipping(selectedItem?.TotalShip ?? 0M);
            // Pickup orders are taxed by the chosen branch, while delivery orders are taxed by the
            // ship-to address.
            if (selectedItem != null && selectedItem.ShipType == ShipTypes.WillCall)
            {
                WillCallOptionsLayout.IsVisible = true;
                // This can pass a null pickup location when no branch has been chosen yet.
                CheckoutEstimate.UpdateTaxEstimate(PickupLocationPicker.SelectedItem);
            }
            else
            {
                WillCallOptionsLayout.IsVisible = false;
                CheckoutEstimate.GetUpdatedTax(Checkout?.Head?.ShipAddress);
            }
        }

        /// <summary>
        /// Gets the currently selected item(s)
        /// </summary>
        /// <returns></returns>
        private PaymentOptions GetCurrentPaymentMethod()
        {
            return PaymentMethodPicker.SelectedItem;
        }

        /// <summary>
        /// Carries out actions to keep UI in sync and validate user input after new selected payment method event triggered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="selectedOption"></param>
        private async void PaymentMethodPicker_SelectedIndexChanged(object sender, PaymentOptions selectedOption)
        {
            //close any sub forms
            PaypalForm.IsVisible = false;
            ContinueButton.IsEnabled = true;
            CreditCardDisplay.IsVisible = false;
            
            if (selectedOption != null)
            {
                // Over the spending limit only On Account is accepted; any other choice shows an
                // alert and clears the picker, which raises this handler again with a null option.
                if (Checkout.SpendingLimitInfo != null && Checkout.SpendingLimitInfo.IsOverLimit && selectedOption.PmtType != PaymentTypes.OnAccount)
                {
                    await PopupHelper.Alert("This purchase requires approval and must use the On Account payment method.", "", "Close");
                    PaymentMethodPicker.SelectedIndex = -1;
                }
                else
                {
                    switch (selectedOption.PmtType)
                    {
                        case PaymentTypes.CreditCard:
                            HandleCreditCardEdit();
                            break;
                        case PaymentTypes.PayPal:
                            PaypalForm.IsVisible = true;
                            // PayPal disables Continue while its form is shown; choosing any other
                            // method enables it again at the top of this handler.
                            ContinueButton.IsEnabled = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set Card Data for display
        /// </summary>
        private void SetCCDataDisplay()
        {
            if (CCData != null)
            {
                CCDescLabel.FormattedText = GetCCDescText(CCData);
                CCExpiresLabel.Text = $"Expires: {CCData.ExpMonth.Val}/{CCData.ExpYear.Val}";
                CCNameLabel.Text = CCData.Name;
                // Card types that are not listed leave the previous image unchanged.
                switch (CCData.CardType.Val.ToUpper())
                {
                    case "VISA":
                        CCImage.Source = ImageSource.FromFile("creditVisa.png");
                        break;
                    case "MASTERCARD":
                        CCImage.Source = ImageSource.FromFile("creditMastercard.png");
                        break;
                    case "DISCOVER":
                        CCImage.Source = ImageSource.FromFile("creditDiscover.png");
                        break;
                    case "AMEX":
                        CCImage.Source = ImageSource.FromFile("creditAmex.png");
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Get CC Desc Formatted Span
        /// </summary>
        /// <param name="ccData"></param>
        /// <returns></returns>
        private FormattedString GetCCDescText(CCDataInput ccData)
        {
            // Only the last four characters of the card number are shown, for example "VISA ending
            // in 1234".
            return new FormattedString
            {
                Spans = {
                    new Span { Text = ccData.CardType.Val.ToUpper(), FontAttributes = FontAttributes.Bold },
                    new Span { Text = " ending in " + ccData.CardNo.Right(4) }
                }
            };

        }

        /// <summary>
        /// Handles opening card information modal
        /// </summary>
        private async void HandleCreditCardEdit()
        {
            //get CC data
            var ccView = new EnterCCardInfoPopupView(Checkout, CCData, Countries);

            var dialog = ccView.GetInputAlertDialog<bool>();
            // The popup result is completed from the save callback, so PageClosedTask only
            // finishes once the card form reports that it was saved.
            EnterCCardInfoPopupView.SendResultEventHandler cardDataSavedDel = async (addSender, newCCData, valid) =>
            {
                CCData = newCCData;
                // The card panel is shown even for invalid data, but its labels are refreshed only
                // when the data is valid.
                CreditCardDisplay.IsVisible = true;
                dialog.PageClosedTaskCompletionSource.SetResult(valid);
                await PopupHelper.RemovePopup(dialog);
                if (valid)
                {
                    SetCCDataDisplay();
                }
            };
            ccView.CardDataSaved += cardDataSavedDel;
            await PopupHelper.AddPopup(dialog);
            var valid = await dialog.PageClosedTask;
            CCDataValid = valid;
            if(!valid)
            {
                // When the card popup ends without valid data, the payment choice is cleared so
                // the step cannot continue with credit card and no card.
                PaymentMethodPicker.SelectedItem = null;
            }
        }

        /// <summary>
        /// Validate step
        /// </summary>
        /// <returns></returns>
        public bool ValidateStep()
        {
            // With no shipping options loaded, for example while loading or after an estimate
            // error, the step is always invalid.
            if (ShippingPicker.Items != null && ShippingPicker.Items.Count() > 0)
            {
                var inputsToCheck = new List<IValidationInput>();
                if (Checkout.IsAnonymous)
                {
                    inputsToCheck.Add(EmailEntry);
                }
                //show pickup location section?
                if (ShippingPicker.SelectedItem != null && ShippingPicker.SelectedItem.ShipType == ShipTypes.WillCall)
                {
                    inputsToCheck.Add(PickupLocationPicker);
                }
                else
                {
                    inputsToCheck.Add(ShippingPicker);
                }
                if (Checkout.PORequired)
                {
                    inputsToCheck.Add(POEntry);
                }
                // Payment is checked last, so its message appears only once every earlier required
                // input has passed.
                inputsToCheck.Add(PaymentMethodPicker);

                var (valid, failedInput) = ValidationHelper.CheckRequiredInputs(inputsToCheck);
                if (!valid && failedInput != null)
                {
                    MessageHelper.ShortToast(failedInput.ValidationText);
                    // The scroll runs on the main thread so the failed input's label is brought
                    // into view alongside the toast.
                    Device.BeginInvokeOnMainThread(async () => await MainScrollView.ScrollToAsync(failedInput.Label, ScrollToPosition.Start, true));
                }
                return valid;
            }
            return false;
        }

        /// <summary>
        /// On Clicked, attempts to advance checkout step
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            // Items stays unset when the shipping estimate failed, so it is checked for null
            // before it is counted.
            if (ShippingPicker.Items != null && ShippingPicker.Items.Count() > 0)
            {
                if (ValidateStep())
                {
                    ContinueToNextStep?.Invoke(this, GetStepData());
                }
            }
        }

        /// <summary>
        /// Get properly formatted PickupLocation Data for server
        /// </summary>
        /// <returns></returns>
        private PickupLocationInput GetPickupLocationInfo()
        {
            PickupLocationInput response = null;
            // Pickup data is sent only for pickup delivery with a branch chosen; otherwise the
            // server receives null.
            if (ShippingPicker.SelectedItem != null && ShippingPicker.SelectedItem.ShipType == ShipTypes.WillCall && PickupLocationPicker.SelectedItem != null)
            {
                response = new PickupLocationInput
                {
                    BranchId = PickupLocationPicker.SelectedItem.BranchID,
                    Uid = PickupLocationPicker.SelectedItem.Uid
                };
            }
            return response;
        }

        /// <summary>
        /// Gets Ship Info Object Holding UID
        /// </summary>
        /// <returns></returns>
        private SelectedShipMethodInput GetShipInfo()
        {
            var currentShip = ShippingPicker.SelectedItem;
            return new SelectedShipMethodInput
            {
                ShipType = (int)currentShip?.ShipType,
                Uid = currentShip?.Uid ?? 0
            };
        }

        /// <summary>
        /// Get Payment Info Object Holding UID and pmt type
        /// </summary>
        /// <returns></returns>
        private SelectedPmtTypeInput GetPaymentInfo()
        {
            var currentPayment = GetCurrentPaymentMethod();
            return new SelectedPmtTypeInput
            {
                PmtType = (int)currentPayment.PmtType,
                UID = currentPayment.UID
            };
        }

        /// <summary>
        /// Gets card data if pmt type CC
        /// </summary>
        /// <returns></returns>
        private CCDataInput GetCCData()
        {
            return CCData;
        }

        /// <summary>
        /// Initialize/update data for display when navigating back.  // DO NOT INIT IN CONSTRUCTOR
        /// </summary> 
        public void UpdateStep()
        {
            // On first display the shipping and pickup lists must be loaded, so updateShipping
            // starts true only when the step has not been initialized yet.
            var updateShipping = !Initialized;
            if (Initialized)
            {
                // This compares references, so a new address object triggers a reload even when
                // its fields are unchanged.
                if (OldShipToAddress != Checkout.Head.ShipAddress)
                {
                    // The current pickup and ship choices are kept so Init can select the same
                    // options again by Uid once the lists are reloaded for the new address.
                    ExistingSelectedPickup = PickupLocationPicker.SelectedItem;
                    ExistingSelectedShip = ShippingPicker.SelectedItem;
                    updateShipping = true;
                }
            }
            OldShipToAddress = Checkout.Head.ShipAddress;
            // Init is async void and runs later on the main thread, so Initialized is already true
            // when it starts and a reload shows "Loading..." while the estimate call is in flight.
            Device.BeginInvokeOnMainThread(() => Init(updateShipping));
            Initialized = true;
        }

        /// <summary>
        /// Triggered when Checkout Step Continue button is clicked - gets step's data to carry over to next step
        /// </summary>
        /// <returns></returns>
        public CheckoutBillingStepReturn GetStepData()
        {
            var currentPayment = GetCurrentPaymentMethod();
            // Card data goes out only when credit card is the selected payment method, so details
            // kept from an earlier card choice are dropped once another method is picked.
            var useCCData = currentPayment?.PmtType == PaymentTypes.CreditCard;
            return new CheckoutBillingStepReturn
            {
                CCData = useCCData ? GetCCData() : null,
                Payment = GetPaymentInfo(),
                Email = EmailEntry.Text,
                PO = POEntry.Text,
                SelectedShipMethod = GetShipInfo(),
                ShipComplete = CompleteOrderSwitch.IsToggled,
                ShipInstruction = SpecialInstructionsEditor.Text,
                PickupLocationData = GetPickupLocationInfo()
            };
        }
    }
}
