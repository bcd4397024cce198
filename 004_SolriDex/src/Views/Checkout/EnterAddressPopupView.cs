/*
 * Collects a checkout address inside a popup. The constructor builds an address form with the
 * given countries and prefills it only from an existing address with a real ID. It places the form
 * in a scroll view under a header with Save and Cancel commands. Save raises AddressEntered with
 * the form's address only when validation passes, and does not close the popup itself. A failed
 * validation shows the field's message and scrolls to that field, while Cancel removes the popup.
 */
using ApiModels;
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Views.Checkout
{
    public class EnterAddressPopupView : ContentView
    {
        #region Events

        public delegate void SendResultEventHandler(object source, CheckoutAddressInfo Address);

        public SendResultEventHandler AddressEntered { get; set; }

        #endregion

        #region Properties

        public AlertDialogBase Dialog { get; set; }
        private CheckoutAddressInfo ReturnAddress { get; set; }

        AddressEntryForm AddressEntry { get; set; }

        CustomScrollView MainScroll { get; set; }

        #endregion

        #region Constructors

        public EnterAddressPopupView(IEnumerable<CountryModel> countries, CheckoutAddressInfo existingAddress)
        {
            AddressEntry = new AddressEntryForm() { Padding = new Thickness(15) };
            AddressEntry.FillCountries(countries);

            if(existingAddress != null)
            {
                // IDs "0" and "-1", like a null or empty ID, count as no saved address, so the
                // form stays blank.
                if (!existingAddress.ID.IsNullOrEmpty() && existingAddress.ID != "0" && existingAddress.ID != "-1")
                {
                    AddressEntry.FillAddress(existingAddress);
                }
            }

            AddressEntry.SendFailedValidation += AddressEntry_FailedValidation;

            BackgroundColor = StyleHelper.GetDefaultColor("LightGray");

            MainScroll = new CustomScrollView()
            {
                Content = AddressEntry
            };

            StackLayout Headerframe = new StackLayout();

            Headerframe.Children.Add(PopupHelper.GetPopupHeader("Enter Address", new Command(() =>
            {
                HandleOk();
            }), new Command(() =>
            {
                HandleCancel();
            })
            , "Save", "Cancel", null, false));

            Headerframe.Children.Add(MainScroll);
            Content = Headerframe;
        }

        #endregion

        #region Event Handlers

        private async void AddressEntry_FailedValidation(object source, IValidationInput input)
        {
            if(input != null)
            {
                // An input without a label gets neither the toast nor the scroll, since the scroll
                // target is the label.
                if(input.Label != null)
                {
                    MessageHelper.ShortToast(input.ValidationText);
                    await MainScroll.ScrollToAsync(input.Label, ScrollToPosition.Start, true);
                }
            }
        }

        private void HandleOk()
        {
            // ValidateAddress failing is expected to report through SendFailedValidation, so
            // nothing else happens here.
            if(AddressEntry.ValidateAddress())
            {
                AddressEntered?.Invoke(this, AddressEntry.GetAddress());
            }
        }

        private async void HandleCancel()
        {
            // Dialog is set from outside; when it is null, the most recent popup is removed
            // instead, which assumes this view is on top.
            if (Dialog != null)
                await PopupHelper.RemovePopup(Dialog);
            else
                await PopupHelper.RemoveLastPopup();
        }

        #endregion

    }
}
