/*
 * Shows one branch's details and lets the user call it or get map directions to it. The
 * constructor fills the labels from the passed model and attaches tap handlers that open a tel:
 * URI. The directions handler adds the device's last known position as the origin when geolocation
 * is usable, and otherwise opens a destination-only URL. GetDestinationString builds the shared
 * destination part.
 */
using System;
using System.Globalization;
using System.Net;
using ApiModels;
using Plugin.Geolocator;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BranchLocationDetailPage : FirebaseContentPage
    {
        BranchLocatorModel Branch { get; set; }

        public BranchLocationDetailPage(BranchLocatorModel branch) : base("BranchLocatorDetail", branch?.BranchID.ToString())
        {
            Branch = branch;
            Title = $"Branch - {branch.BranchName}";
            // The XAML-named controls are assigned here, so the wiring and label assignments below
            // must come after this call.
            InitializeComponent();

            DirectionsButton.Clicked += DirectionsButton_Clicked;

            // The command reads the Branch property at tap time, not the constructor argument.
            PhoneLabel.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = new Command(() => OpenDialer(Branch.BranchPhone)) });

            BranchNameLabel.Text = branch.BranchName;
            CityLabel.Text = branch.BranchCity;
            AddressLabel.Text = branch.BranchAddress;
            CityStateZipLabel.Text = $"{branch.BranchCity}, {branch.BranchState} {branch.BranchZip}";
            PhoneLabel.Text = branch.BranchPhone;
            // Without a toll-free number, the whole toll-free row is hidden and no tap handler is
            // attached.
            if (!branch.TollFree.IsNullOrEmpty())
            {
                TollFreeLabel.Text = branch.TollFree;
                TollFreeLabel.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = new Command(() => OpenDialer(Branch.TollFree)) });
            }
            else
                TollFreeStack.IsVisible = false;
        }

        private async void DirectionsButton_Clicked(object sender, EventArgs e)
        {
            string link = null;

            string googleMapsLinkBase = "https://www.google.com/maps/dir/?api=1";
            if (CrossGeolocator.IsSupported)
            {
                var locator = CrossGeolocator.Current;
                if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
                {
                    Plugin.Geolocator.Abstractions.Position location = null;
                    try
                    {
                        location = await locator.GetLastKnownLocationAsync();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and swallowed, leaving location null so the
                        // destination-only link is used.
                        ex.Log("BranchLocationDetailPage", "DirectionsButton_Clicked");
                    }

                    if (location != null)
                    {
                        // InvariantCulture keeps a period as the decimal mark; in a comma-decimal
                        // culture 41.5 would otherwise become "41,5" and break the coordinate
                        // pair.
                        link = $"{googleMapsLinkBase}&origin={location.Latitude.ToString(CultureInfo.InvariantCulture)},{location.Longitude.ToString(CultureInfo.InvariantCulture)}&{GetDestinationString()}";
                    }
                }
            }
            // link is still null when geolocation is unsupported, unavailable or disabled, or no
            // position was found.
            if (link.IsNullOrEmpty())
            {
                link = $"{googleMapsLinkBase}&{GetDestinationString()}";
            }

            Device.OpenUri(new Uri(link));
        }

        private string GetDestinationString()
        {
            // Each part is encoded separately and joined with '+', an encoded space, so "12 Main
            // St" and "Springfield" become "12+Main+St+Springfield+…". A null address, city or
            // state becomes an empty segment.
            return $"destination={WebUtility.UrlEncode(Branch.BranchAddress.IfNullOrEmpty(""))}+{WebUtility.UrlEncode(Branch.BranchCity.IfNullOrEmpty(""))}+{WebUtility.UrlEncode(Branch.BranchState.IfNullOrEmpty(""))}+{WebUtility.UrlEncode(Branch.BranchZip)}";
        }

        private void CallButton_Clicked(object sender, EventArgs e)
        {
            // The toll-free number is used first; the branch phone is used only when toll-free is
            // empty.
            OpenDialer(Branch.TollFree.IfNullOrEmpty(Branch.BranchPhone));
        }

        private void OpenDialer(string number)
        {
            Device.OpenUri(new Uri($"tel:{number}"));
        }
    }
}
