using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Address form: name, two address lines, city, country, state or province, postal code and
    /// phone. The state is picked from the selected country's regions, or typed when the country
    /// has none. Address line 2 and phone are optional.
    /// </summary>
    public class AddressEntryForm : ContentView
    {
        /// <summary>
        /// Raised by ValidateAddress with the first input that failed, in form order.
        /// </summary>
        public event EventHandler<IValidationInput> SendFailedValidation;

        /// <summary>
        /// Raised when the user presses Done in the last entry. Done in an earlier entry moves to
        /// the next visible one.
        /// </summary>
        public event EventHandler Completed;

        public ValidationBorderedEntry NameEntry { get; }

        public string NameLabelText
        {
            get { return NameLabel.Text; }
            set { NameLabel.Text = value; }
        }

        private Label NameLabel { get; }
        private Label StateLabel { get; }
        private Label ZipLabel { get; }
        private ValidationBorderedEntry Address1Entry { get; }
        private ValidationBorderedEntry Address2Entry { get; }
        private ValidationBorderedEntry CityEntry { get; }
        private ValidationPicker<CountryModel> CountryPicker { get; }
        private ValidationPicker<StateProvinceModel> StatePicker { get; }
        private ValidationBorderedEntry StateEntry { get; }
        private ValidationBorderedEntry ZipEntry { get; }
        private ValidationBorderedEntry PhoneEntry { get; }

        private bool CountryHasRegions => CountryPicker.SelectedItem?.Regions?.Count > 0;

        public AddressEntryForm()
        {
            NameLabel = NewLabel("Name");
            NameEntry = new ValidationBorderedEntry { Label = NameLabel, ValidationText = "Name is required" };

            var address1Label = NewLabel("Address Line 1");
            Address1Entry = new ValidationBorderedEntry { Label = address1Label, ValidationText = "Address is required" };

            var address2Label = NewLabel("Address Line 2");
            Address2Entry = new ValidationBorderedEntry { Label = address2Label };

            var cityLabel = NewLabel("City");
            CityEntry = new ValidationBorderedEntry { Label = cityLabel, ValidationText = "City is required" };

            var countryLabel = NewLabel("Country");
            CountryPicker = new ValidationPicker<CountryModel>
            {
                Label = countryLabel,
                ValidationText = "Country is required",
                DisplayPropertyName = nameof(CountryModel.Name)
            };
            CountryPicker.SelectedIndexChanged += (source, country) => UpdateStates(country);

            StateLabel = NewLabel("");
            StatePicker = new ValidationPicker<StateProvinceModel>
            {
                Label = StateLabel,
                DisplayPropertyName = nameof(StateProvinceModel.Name)
            };
            StateEntry = new ValidationBorderedEntry { Label = StateLabel };

            // Outside the US any non-empty postal code is accepted.
            ZipLabel = NewLabel("");
            ZipEntry = new ValidationBorderedEntry
            {
                Label = ZipLabel,
                CustomValidation = value => CountryPicker.SelectedItem?.Code == "US"
                    ? ValidationHelper.ValidateZipCode(value)
                    : !(value as string).IsNullOrEmpty()
            };

            var phoneLabel = NewLabel("Phone");
            PhoneEntry = new ValidationBorderedEntry { Label = phoneLabel, Keyboard = Keyboard.Telephone };

            var entries = new[] { NameEntry, Address1Entry, Address2Entry, CityEntry, StateEntry, ZipEntry, PhoneEntry };
            for (int i = 0; i < entries.Length; i++)
            {
                var nextEntries = entries.Skip(i + 1);
                entries[i].Completed += (sender, e) =>
                {
                    var next = nextEntries.FirstOrDefault(entry => entry.IsVisible);
                    if (next != null)
                    {
                        next.Focus();
                    }
                    else
                    {
                        Completed?.Invoke(this, EventArgs.Empty);
                    }
                };
            }

            UpdateStates(null);

            Content = new StackLayout
            {
                Children =
                {
                    NameLabel, NameEntry,
                    address1Label, Address1Entry,
                    address2Label, Address2Entry,
                    cityLabel, CityEntry,
                    countryLabel, CountryPicker,
                    StateLabel, StatePicker, StateEntry,
                    ZipLabel, ZipEntry,
                    phoneLabel, PhoneEntry
                }
            };
        }

        private static Label NewLabel(string text)
        {
            return new Label { Text = text, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10, 0, 0) };
        }

        /// <summary>
        /// Shows the country's regions in the state picker, or the typed state entry when it has
        /// none, clears the state, and takes the state and postal code labels from the country.
        /// </summary>
        private void UpdateStates(CountryModel country)
        {
            StateLabel.Text = country?.RegionLabel ?? "State/Province";
            ZipLabel.Text = country?.PostalLabel ?? "Postal Code";
            StatePicker.ValidationText = StateEntry.ValidationText = $"{StateLabel.Text} is required";
            ZipEntry.ValidationText = $"Valid {ZipLabel.Text} is required";

            bool hasRegions = country?.Regions?.Count > 0;
            StatePicker.IsVisible = hasRegions;
            StateEntry.IsVisible = !hasRegions;
            StateEntry.Text = null;
            if (hasRegions)
            {
                StatePicker.Items = country.Regions;
            }
            StatePicker.SelectedIndex = -1;
        }

        /// <summary>
        /// Selects the first country.
        /// </summary>
        public void FillCountries(IEnumerable<CountryModel> countries)
        {
            CountryPicker.Items = countries;
            CountryPicker.SelectedItem = countries?.FirstOrDefault();
        }

        /// <summary>
        /// Country and state are matched by code or name, ignoring case. A country that matches
        /// none keeps the current selection.
        /// </summary>
        public void FillAddress(CheckoutAddressInfo address)
        {
            NameEntry.Text = address.Name;
            Address1Entry.Text = address.Address1;
            Address2Entry.Text = address.Address2;
            CityEntry.Text = address.City;
            ZipEntry.Text = address.Zip;
            PhoneEntry.Text = address.Phone;

            var country = CountryPicker.Items?.FirstOrDefault(c =>
                c.Code.InvariantEquals(address.Country) || c.Name.InvariantEquals(address.Country) ||
                (c.AlternateCodes?.Any(code => code.InvariantEquals(address.Country)) ?? false));
            if (country != null)
            {
                CountryPicker.SelectedItem = country;
            }

            if (CountryHasRegions)
            {
                StatePicker.SelectedItem = CountryPicker.SelectedItem.Regions.FirstOrDefault(r =>
                    r.Code.InvariantEquals(address.State) || r.Name.InvariantEquals(address.State));
            }
            else
            {
                StateEntry.Text = address.State;
            }
        }

        /// <summary>
        /// Country and State hold codes; a typed state is used as it is.
        /// </summary>
        public CheckoutAddressInfo GetAddress()
        {
            return new CheckoutAddressInfo
            {
                Name = NameEntry.Text,
                Address1 = Address1Entry.Text,
                Address2 = Address2Entry.Text,
                City = CityEntry.Text,
                State = GetStateNameCodeVal()?.Code,
                Zip = ZipEntry.Text,
                Country = GetCountryNameCodeVal()?.Code,
                Phone = PhoneEntry.Text
            };
        }

        /// <summary>
        /// Null when no country is selected.
        /// </summary>
        public NameCodeVal GetCountryNameCodeVal()
        {
            var country = CountryPicker.SelectedItem;
            return country == null ? null : new NameCodeVal { Name = country.Name, Code = country.Code };
        }

        /// <summary>
        /// A typed state serves as both name and code. Null when no state is chosen or typed.
        /// </summary>
        public NameCodeVal GetStateNameCodeVal()
        {
            if (CountryHasRegions)
            {
                var state = StatePicker.SelectedItem;
                return state == null ? null : new NameCodeVal { Name = state.Name, Code = state.Code };
            }

            return StateEntry.Text.IsNullOrEmpty() ? null : new NameCodeVal { Name = StateEntry.Text, Code = StateEntry.Text };
        }

        /// <summary>
        /// The required inputs in form order, with only the state input that is shown.
        /// </summary>
        public IEnumerable<IValidationInput> GetInputs()
        {
            return new List<IValidationInput>
            {
                NameEntry,
                Address1Entry,
                CityEntry,
                CountryPicker,
                CountryHasRegions ? (IValidationInput)StatePicker : StateEntry,
                ZipEntry
            };
        }

        /// <summary>
        /// Colours each input's label by its result and reports the first failure through
        /// SendFailedValidation.
        /// </summary>
        public bool ValidateAddress()
        {
            var (valid, firstInvalid) = ValidationHelper.CheckRequiredInputs(GetInputs());

            if (!valid)
            {
                SendFailedValidation?.Invoke(this, firstInvalid);
            }

            return valid;
        }
    }
}
