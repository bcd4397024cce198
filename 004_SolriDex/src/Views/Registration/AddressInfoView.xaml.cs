/*
 * Collects an address as one step of a registration carousel, prefilling the name and loading
 * countries either from the caller or from the API. Both the continue button and the entry's
 * Completed event run the same validation, and only a valid address is raised through
 * ContinueToNextStep as converted step data. A failed validation shows a short bottom toast with
 * the first failing input's text.
 */
using Acr.UserDialogs;
using ApiModels;
using System;
using System.Collections.Generic;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressInfoView : ContentView, ICarouselStep<AddressInfoStepReturn>
    {
        public event SendResultEventHandler<AddressInfoStepReturn> ContinueToNextStep;
        public AddressInfoView(IEnumerable<CountryModel> countries, string name)
        {
            InitializeComponent();
            ContinueButton.Clicked += ContinueButton_Clicked;
            AddressEntry.NameEntry.Text = name;
            AddressEntry.SendFailedValidation += AddressValidationFailed;
            AddressEntry.Completed += AddressEntry_Completed;
            if (countries != null)
            {
                AddressEntry.FillCountries(countries);
            }
            else
            {
                // With no list passed in, countries are fetched asynchronously, so the constructor
                // returns before the list is filled, and a null result leaves it unfilled.
                TryGetCountries();
            }
        }

        private void AddressEntry_Completed(object sender, EventArgs e)
        {
            // Finishing the entry acts like pressing continue, passing null event args.
            ContinueButton_Clicked(sender, null);
        }

        public async void TryGetCountries()
        {
            var countries = await ApiHelper.CurrentAccess.GetCountriesList();
            if (countries != null)
            {
                AddressEntry.FillCountries(countries);
            }
        }

        private void AddressValidationFailed(object source, SolriDex.Controls.Interface.IValidationInput firstFailedInput)
        {
            MessageHelper.ShortToast(firstFailedInput.ValidationText, position: ToastPosition.Bottom);
        }

        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            if (ValidateStep())
            {
                // Subscribers get the step data only after validation passes.
                ContinueToNextStep?.Invoke(this, GetStepData());
            }
        }

        public bool ValidateStep()
        {
            return AddressEntry.ValidateAddress();
        }

        public AddressInfoStepReturn GetStepData()
        {
            return new AddressInfoStepReturn()
            {
                Address = AddressEntry.GetAddress().ToAddressInfo()
            };
        }
    }
}
