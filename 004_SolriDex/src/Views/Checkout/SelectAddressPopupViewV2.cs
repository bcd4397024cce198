/*
 * Lets the user pick a checkout ship-to address from a scrollable list inside a popup. Addresses
 * from checkout.ShipTos are ordered with non-web ones first, and each is wrapped in a tappable
 * display. Tapping a display stores its address and raises AddressSelected. A switch shows or
 * hides the web addresses, and Cancel removes either the assigned Dialog or the last popup.
 */
using ApiModels;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using AutoMapper;
using SolriDex.Services;
using SolriDex.Helpers;
using SolriDex.Pages;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using PanCardView.Controls;
using Xamarin.Essentials;
using Plugin.Geolocator;

namespace SolriDex.Views.Checkout
{
    public class SelectAddressPopupViewV2 : ContentView
    {
        public CustomAlertDialogs.AlertDialogBase Dialog { get; set; }

        /// <summary>
        /// Called with the tapped address on every tap; the view does not close itself after a
        /// selection.
        /// </summary>
        public delegate void SendResultEventHandler(object source, CheckoutAddressInfo Address);
        public SendResultEventHandler AddressSelected { get; set; }

        private CheckoutAddressInfo ReturnAddress { get; set; }

        private List<AddressInfoDisplay> AddressDisplays { get; set; }

        private StackLayout MainStackLayout { get; set; }

        private Switch LocalAddressSwitch { get; set; }

        public SelectAddressPopupViewV2(CheckoutModel checkout, string currentId)
        {
            BackgroundColor = StyleHelper.GetDefaultColor("White");

            // An empty id, "0" or "-1" all mean there is no current address, so the switch falls
            // back to looking for a default web address.
            bool selectById = !currentId.IsNullOrEmpty() && currentId != "0" && currentId != "-1";

            LocalAddressSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.Center
            };

            ReturnAddress = new CheckoutAddressInfo();

            StackLayout AddressStackLayout = new StackLayout { };

            // OrderBy on a bool puts false before true, so non-web addresses come first and web
            // addresses follow.
            AddressDisplays = checkout
                .ShipTos
                .OrderBy(a => a.IsWebAddress)
                .Select(a => new AddressInfoDisplay(a))
                .ToList();

            // With a real id, the switch starts on if any address's ID matches it. Without one, it
            // starts on if any web address is the default. Setting it here does not fire
            // LocalAddressSwitch_Toggled, which is attached only at the end of the constructor.
            LocalAddressSwitch.IsToggled = AddressDisplays.Any(a => selectById ? ((SelectedAddressInput)a.Address).ID == currentId : a.Address.IsDefault && a.Address.IsWebAddress);

            foreach (AddressInfoDisplay addressDisp in AddressDisplays)
            {
                addressDisp.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        // Each tap closure captures its own addressDisp, because foreach gives
                        // every iteration a fresh variable.
                        ReturnAddress = addressDisp.Address;

                        AddressSelected?.Invoke(this, ReturnAddress);
                    })
                });

                AddressStackLayout.Children.Add(addressDisp);
            }

            StackLayout mainLayout = new StackLayout
            {
                Children =
                {
                    PopupHelper.GetPopupHeader("Select An Address", null, new Command(HandleCancel), "Save", "Cancel"),
                    new StackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                Text = "Show Personal Addresses",
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            },

                            LocalAddressSwitch
                        },
                        Padding = new Thickness(10),
                        Orientation = StackOrientation.Horizontal
                    },
                    new HorizontalRow(),
                    new CustomScrollView
                    {
                        Padding = new Thickness(10),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = AddressStackLayout
                    }
                },

                Spacing = 0
            };

            MainStackLayout = mainLayout;

            Content = MainStackLayout;

            LocalAddressSwitch.Toggled += LocalAddressSwitch_Toggled;
        }

        /// <summary>
        /// Prefers the Dialog this view was given; without one it falls back to removing the
        /// topmost popup.
        /// </summary>
        private async void HandleCancel(object obj)
        {
            if (Dialog != null)
            {
                await PopupHelper.RemovePopup(Dialog);
            }
            else
            {
                await PopupHelper.RemoveLastPopup();
            }
        }

        private void LocalAddressSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Only web addresses follow the switch; non-web addresses are never hidden here.
            foreach (AddressInfoDisplay addressDisp in AddressDisplays)
            {
                if (addressDisp.Address.IsWebAddress)
                    addressDisp.IsVisible = e.Value;
            }
        }
    }
}
