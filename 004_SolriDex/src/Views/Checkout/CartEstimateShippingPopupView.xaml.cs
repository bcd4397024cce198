/*
 * Asks for a zip code, requests a shipping estimate from the API for it, and shows the returned
 * ship options in a picker. The constructor prefills the zip from the cart and wires up the zip
 * entry, the estimate button and the footer. Each estimate replaces the result area with a loader,
 * then with a picker. Picking an option writes its Uid into the stored estimate, and the footer
 * passes that estimate, or null on cancel, to SendShippingInfo.
 */
using ApiModels;
using System;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartEstimateShippingPopupView : ContentView
    {
        #region Events

        /// <summary>
        /// Both footer actions invoke this directly, so the host must set it before Ok or Cancel
        /// can be pressed.
        /// </summary>
        public SendShippingInfoEventHandler SendShippingInfo { get; set; }

        public delegate void SendShippingInfoEventHandler(object source, ShipChargeModel shipping);

        #endregion Events

        #region Members

        //Parent members
        public ShopCart Cart { get; set; }

        //Local members
        private CustomPicker<ShipCharges> ShipPicker { get; set; }

        private LoadingLayout Loader { get; set; }
        private ShipChargeModel ShippingInfo { get; set; }
        /// <summary>
        /// Each estimate takes the next number; after the await, only the response whose number
        /// still matches updates the UI.
        /// </summary>
        private int _estimateRequestId;

        //Bottom area
        private PopupFooter _PopupFooter { get; set; }

        #endregion Members

        #region Constructors

        public CartEstimateShippingPopupView(ShopCart cart)
        {
            InitializeComponent();

            ZipEntry.Text = cart.ShipZip;
            ZipEntry.Completed += ZipEntry_Completed;

            // The footer's Ok and Cancel commands reuse the click handlers; the sender and args
            // they pass are not read.
            _PopupFooter = new PopupFooter(new Command(() => this.SaveButton_Clicked(this, null)), new Command(() => this.CancelButton_Clicked(this, null)), "Ok", "Cancel");
            MainStackLayout.Children.Add(_PopupFooter);

            EstimateButton.Clicked += this.EstimateButton_Clicked;

            WeightDisplayLabel.Text = $"{cart.CartWeight} lbs";
        }

        #endregion Constructors

        #region Popup Action Events

        private void CancelButton_Clicked(object sender, EventArgs e) => SendShippingInfo(this, null);

        /// <summary>
        /// Sends the latest estimate, which is null until an estimate succeeds; a later failed
        /// estimate resets it to null.
        /// </summary>
        private void SaveButton_Clicked(object sender, EventArgs e) => SendShippingInfo(this, ShippingInfo);

        public void OnAppearing() => ZipEntry.Focus();

        #endregion Popup Action Events

        #region Content Button Events

        /// <summary>
        /// Pressing return in the zip entry runs the same path as the estimate button.
        /// </summary>
        private void ZipEntry_Completed(object sender, EventArgs e) => EstimateButton_Clicked(sender, null);

        private async void EstimateButton_Clicked(object sender, EventArgs e)
        {
            if (ValidationHelper.CheckRequiredInput(ZipEntry))
            {
                // Example: two quick taps give ids 1 and 2; if response 1 arrives after the second
                // tap, 1 != 2, so it is dropped.
                int requestId = ++_estimateRequestId;
                ResultStackLayout.Children.Clear();
                Loader = new LoadingLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand };
                ResultStackLayout.Children.Add(Loader);

                var shippingInfo = await ApiHelper.CurrentAccess.EstimateShipping(new EstimateShippingModel()
                {
                    Address = new AddressInfo()
                    {
                        Zip = ZipEntry.Text
                    }
                });

                // A newer estimate started during the await, so this response must not replace its
                // loader or results.
                if (requestId != _estimateRequestId)
                    return;

                ShippingInfo = shippingInfo;

                ResultStackLayout.Children.Remove(Loader);

                // A null result leaves the result area empty and only shows a toast.
                if (ShippingInfo != null)
                {
                    ShipPicker = new CustomPicker<ShipCharges>(CustomPickerHelper.ShipPickerOptionTextModifier, CustomPickerHelper.ShipPickerOptionTextModifier)
                    {
                        Items = ShippingInfo.ShipOptions,
                        DisplayPropertyName = "DisplayText",
                        Placeholder = "Select Shipping Type"
                    };

                    this.ShipPicker.SelectedIndexChanged += this.ShipPicker_SelectedIndexChanged;

                    ResultStackLayout.Children.Add(ShipPicker);
                }
                else
                {
                    MessageHelper.ShortToast("Could not retrieve shipping information.\n\nPlease try again, or contact us for assistance.");
                }
            }
        }

        #endregion Content Button Events

        #region Popup Control Events

        /// <summary>
        /// Ok then sends the estimate with this selection; until a pick is made, SelectedUid keeps
        /// the value the API returned.
        /// </summary>
        private void ShipPicker_SelectedIndexChanged(object sender, ShipCharges selectedItem) => ShippingInfo.SelectedUid = ShipPicker.SelectedItem.Uid;

        #endregion Popup Control Events
    }
}
