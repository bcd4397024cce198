/*
 * Shows a checkout form for credit card and billing address details, validates it, and reports the
 * result through the CardDataSaved callback. The constructor wires the card number and CVV
 * validators, adds a Save/Cancel header, builds the pickers, then calls Init, which loads the
 * allowed card types and pre-fills the form from the passed CCDataInput. Save raises the callback
 * only when every required input passes. Cancel always raises it, passing a validity flag computed
 * without any toast or scrolling. Card number and CVV rules depend on the selected card type, so
 * both validators read CardTypePicker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Controls.Interface;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace SolriDex.Views.Checkout
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EnterCCardInfoPopupView : ContentView
	{
        public SendResultEventHandler CardDataSaved { get; set; }
        /// <summary>
        /// validData is true from HandleSave; from HandleCancel it is whatever Validate(true)
        /// returned.
        /// </summary>
        public delegate void SendResultEventHandler(object source, CCDataInput ccData, bool validData);

        private CCDataInput CCData { get; set; }
        private IEnumerable<CreditCardModel> AllowedCreditCards { get; set; }
        ValidationPicker<CreditCardModel> CardTypePicker { get; set; }
        ValidationPicker<KeyValuePair<string, string>> ExpMonthPicker { get; set; }
        ValidationPicker<int> ExpYearPicker { get; set; }
        CheckoutModel Checkout { get; set; }

        List<int> ExpYearList { get; set; }

        /// <summary>
        /// Keys are the two-digit values stored in ExpMonth.Val, and values are the picker text,
        /// e.g. "03" shows as "Mar (03)".
        /// </summary>
        private Dictionary<string, string> MonthDictionary { get; set; } = new Dictionary<string, string>()
        {
            { "01", "Jan (01)" },
            { "02", "Feb (02)" },
            { "03", "Mar (03)" },
            { "04", "Apr (04)" },
            { "05", "May (05)" },
            { "06", "Jun (06)" },
            { "07", "Jul (07)" },
            { "08", "Aug (08)" },
            { "09", "Sep (09)" },
            { "10", "Oct (10)" },
            { "11", "Nov (11)" },
            { "12", "Dec (12)" }
        };

        public EnterCCardInfoPopupView(CheckoutModel checkout, CCDataInput ccData, IEnumerable<CountryModel> countries)
        {
            CCData = ccData;
            Checkout = checkout;
            InitializeComponent();

            // These delegates read CardTypePicker when they run, so they depend on
            // InitializePickers having created it.
            CreditCardNumberEntry.CustomValidation = ValidateCardNumber;
            CreditCardCVVEntry.CustomValidation = ValidateSecurityCode;

            // Inserted at index 0 so the header sits above every other child of the layout.
            MainStackLayout.Children.Insert(0, PopupHelper.GetPopupHeader("Credit Card", new Command(HandleSave), new Command(HandleCancel), "Save", "Cancel"));
            
            AddressEntry.FillCountries(countries);

            SameAsShippingCheckbox.Toggled += SameAsShippingCheckbox_Toggled;

            // Must come before Init, which fills CardTypePicker and looks saved years up in
            // ExpYearList.
            InitializePickers();
            // Init is async void, so the constructor returns before card types are loaded or the
            // form is pre-filled.
            Init();
        }

        /// <summary>
        /// Validates the card number.
        /// </summary>
        /// <param name="input">Input.</param>
        private bool ValidateCardNumber(object input)
        {
            // Stays false for a non-string or empty input, when no card type is selected, or for a
            // card type outside the four cases below.
            bool isValid = false;

            if (input is string cardNumber && !cardNumber.IsNullOrEmpty() && CardTypePicker.SelectedItem != null) {
                Regex cardNumberRegex = null;

                switch (CardTypePicker.SelectedItem.IndexValue.ToUpper()) {
                    case "VISA":
                        // Starts with 4 and has 13 or 16 digits; the captured separator (space,
                        // dash or none) must repeat via \1, so "4111 1111 1111 1111" matches but
                        // mixed separators do not.
                        cardNumberRegex = new Regex(@"^4\d{3}([\ \-]?)(?:\d{4}\1){2}\d(?:\d{3})?$");
                        break;
                    case "MASTERCARD":
                        // Prefix 51 to 55, then 16 digits in groups of four.
                        cardNumberRegex = new Regex(@"^5[1-5]\d{2}([\ \-]?)\d{4}\1\d{4}\1\d{4}$");
                        break;
                    case "DISCOVER":
                        // Prefixes 6011, 622126 to 622925 (enforced by the lookaheads), 644 to 649
                        // and 65, each 16 digits long.
                        cardNumberRegex = new Regex(@"^6(?:011|22(?:1(?=[\ \-]?(?:2[6-9]|[3-9]))|[2-8]|9(?=[\ \-]?(?:[01]|2[0-5])))|4[4-9]\d|5\d\d)([\ \-]?)\d{4}\1\d{4}\1\d{4}$");
                        break;
                    case "AMEX":
                        // Prefix 34 or 37, 15 digits grouped 4-6-5.
                        cardNumberRegex = new Regex(@"^3[47]\d\d([\ \-]?)\d{6}\1\d{5}$");
                        break;
                }

                if (cardNumberRegex != null) {
                    isValid = cardNumberRegex.IsMatch(cardNumber);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks length only, 4 for AMEX and 3 for other types; the characters themselves are not
        /// checked.
        /// </summary>
        private bool ValidateSecurityCode(object input)
        {
            bool isValid = false;

            if (input is string cardCode && !cardCode.IsNullOrEmpty() && CardTypePicker.SelectedItem != null) {
                if(CardTypePicker.SelectedItem.IndexValue.ToUpper() == "AMEX") {
                    isValid = cardCode.Length == 4;
                } else {
                    isValid = cardCode.Length == 3;
                }
            }

            return isValid;
        }

        private void HandleSave()
        {
            // On failure Validate shows a toast and scrolls to the field, and no callback is
            // raised.
            if (Validate()) {
                CardDataSaved?.Invoke(this, GetCCData(), true);
            }
        }

        private void HandleCancel()
        {
            // Passing true suppresses the toast and scroll, so cancelling with an incomplete form
            // still returns the entered data quietly.
            CardDataSaved?.Invoke(this, GetCCData(), Validate(true));
        }

        private CCDataInput GetCCData() 
        {
            var address = AddressEntry.GetAddress();
            var selectedCCType = CardTypePicker.SelectedItem;

            // With no card type selected, the ?. operators leave both CardType fields null.
            return new CCDataInput() {
                Name = address.Name,
                Address = address.Address1,
                Address2 = address.Address2,
                City = address.City,
                Country = AddressEntry.GetCountryNameCodeVal(),
                Phone = address.Phone,
                State = AddressEntry.GetStateNameCodeVal(),
                Zip = address.Zip,
                CardNo = CreditCardNumberEntry.Text,
                CardType = new CardTypeInput { 
                    Display = selectedCCType?.FriendlyName,
                    Val = selectedCCType?.IndexValue
                },
                Cvv = CreditCardCVVEntry.Text,
                ExpMonth = new DateSelectionInput {
                    Display = ExpMonthPicker.SelectedItem.Value,
                    Val = ExpMonthPicker.SelectedItem.Key
                },
                ExpYear = new DateSelectionInput {
                    Display = ExpYearPicker.SelectedItem.ToString(),
                    Val = ExpYearPicker.SelectedItem.ToString()
                }
            };
        }

        private bool Validate(bool skipScroll = false)
        {
            var inputList = new List<IValidationInput>
            {
                CardTypePicker,
                CreditCardNumberEntry,
                ExpMonthPicker,
                ExpYearPicker,
                CreditCardCVVEntry
            };
            inputList.AddRange(AddressEntry.GetInputs());

            var valid = true;
            IValidationInput firstFailedInput = null;

            // Every input is checked, not just up to the first failure; only the first failing
            // one, in list order (card fields, then address inputs), is kept for the message.
            foreach (var input in inputList) {
                if (!ValidationHelper.CheckRequiredInput(input)) {
                    if (valid == true) {
                        valid = false;
                        firstFailedInput = input;
                    }
                }
            }

            if (!skipScroll && valid == false && firstFailedInput != null)
            {
                MessageHelper.ShortToast(firstFailedInput.ValidationText);
                // The scroll runs on the main thread and is not awaited, so Validate returns
                // before it finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await MainScroll.ScrollToAsync(firstFailedInput.Label, ScrollToPosition.Start, true);
                });
            };

            return valid;
        }

        async void Init() 
        {
            // Loading is skipped if the card type picker already has items.
            if (CardTypePicker.Items == null || CardTypePicker.Items.Count() == 0) {
                AllowedCreditCards = await ApiHelper.CurrentAccess.GetCheckoutAllowedCreditCards();
                if (AllowedCreditCards != null)
                {
                    // If the API returns null, the picker stays empty and the card type
                    // preselection below sets null.
                    CardTypePicker.Items = AllowedCreditCards;
                }

                if (CCData != null) {
                    if (CCData.CardType != null && CCData.CardType.Val != null) {
                        // Match is by exact IndexValue equality, whereas the validators compare
                        // upper-cased values.
                        CardTypePicker.SelectedItem = AllowedCreditCards?.FirstOrDefault(c => c.IndexValue == CCData.CardType.Val);
                    }

                    if (CCData.ExpMonth != null && CCData.ExpMonth.Val != null) {
                        // If the saved month is not a key, FirstOrDefault yields a default pair
                        // with a null key.
                        ExpMonthPicker.SelectedItem = MonthDictionary.FirstOrDefault(e => e.Key == CCData.ExpMonth.Val);
                    }

                    if (CCData.ExpYear != null && CCData.ExpYear.Val != null) {
                        // A saved year outside the ten-year list gives index -1; a non-numeric Val
                        // makes Convert.ToInt32 throw.
                        ExpYearPicker.SelectedIndex = ExpYearList.IndexOf(Convert.ToInt32(CCData.ExpYear.Val));
                    }

                    CreditCardNumberEntry.Text = CCData.CardNo.IfNullOrEmpty("");
                    CreditCardCVVEntry.Text = CCData.Cvv.IfNullOrEmpty("");

                    var address = new CheckoutAddressInfo() {
                        Name = CCData.Name.IfNullOrEmpty(""),
                        Address1 = CCData.Address.IfNullOrEmpty(""),
                        Address2 = CCData.Address2.IfNullOrEmpty(""),
                        City = CCData.City.IfNullOrEmpty(""),
                        Country = CCData.Country?.Code.IfNullOrEmpty(""),
                        Phone = CCData.Phone.IfNullOrEmpty(""),
                        State = CCData.State?.Code.IfNullOrEmpty(""),
                        Zip = CCData.Zip.IfNullOrEmpty("")
                    };
                    AddressEntry.FillAddress(address);
                }
            }
        }

        void InitializePickers()
        {
            // The month and year pickers share ExpirationLabel, so a failure in either scrolls to
            // the same label.
            CardTypePicker = new ValidationPicker<CreditCardModel>
            {
                Label = CartTypeLabel,
                ValidationText = "Card Type is required",
                Placeholder = "Select Credit Card Type",
                DisplayPropertyName = "FriendlyName"
            };
            CardOptionsLayout.Children.Add(CardTypePicker);

            ExpMonthPicker = new ValidationPicker<KeyValuePair<string, string>>
            {
                Label = ExpirationLabel,
                ValidationText = "Expiration Month is required",
                Placeholder = "Month",
                Items = MonthDictionary,
                DisplayPropertyName = "Value"
            };
            ExpirationMonthOptionsLayout.Children.Add(ExpMonthPicker);

            ExpYearPicker = new ValidationPicker<int>
            {
                Label = ExpirationLabel,
                ValidationText = "Expiration Year is required",
                Placeholder = "Year",
                DisplayPropertyName = "."
            };
            ExpirationYearOptionsLayout.Children.Add(ExpYearPicker);

            ExpYearList = new List<int>();
            // If the current year is Y, the list holds Y through Y+9, ten entries.
            var currentYear = DateTime.Now.Year;
            for (int i = currentYear; i < currentYear + 10; i++)
            {
                ExpYearList.Add(i);
            }
            ExpYearPicker.Items = ExpYearList;
        }

        private void SameAsShippingCheckbox_Toggled(object source)
        {
            // Turning the switch off fills an empty address, which clears any billing address
            // already entered.
            CheckoutAddressInfo address = new CheckoutAddressInfo();
            if (SameAsShippingCheckbox.IsToggled) {
                // Uses the order's shipping address object itself as the source for the address
                // fields.
                address = this.Checkout.Head.ShipAddress;
            }
            AddressEntry.FillAddress(address);
        }
    }
}
