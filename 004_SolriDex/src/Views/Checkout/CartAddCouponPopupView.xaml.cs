/*
 * Lets the user enter a coupon code, checks it through the API, and reports the result to the host
 * through the SendCouponInfo delegate. The footer's Apply command, the entry's Completed event and
 * ApplyButton_Clicked all run the same check in CouponEntry_Completed, while Cancel sends null. A
 * usable coupon is passed on with a toast. An unusable one shows its DisplayText as an error
 * label, and a null reply shows a failure toast. The host calls OnAppearing when the popup is
 * shown so the entry takes focus.
 */
using ApiModels;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolriDex.Helpers;
using SolriDex.Models;


using SolriDex.Controls.Interface;

namespace SolriDex.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartAddCouponPopupView : ContentView
    {
        public delegate void SendCouponInfoEventHandler(object source, CouponReturn coupon);
        /// <summary>
        /// Host callback: a null coupon means the user cancelled, and any other coupon passed here
        /// has Usable set.
        /// </summary>
        public SendCouponInfoEventHandler SendCouponInfo { get; set; }

        private CouponReturn Coupon { get; set; }
        private LoadingLayout Loader { get; set; }
        private PopupFooter _PopupFooter { get; set; }

        public CartAddCouponPopupView()
        {
            InitializeComponent();
            CouponEntry.Completed += CouponEntry_Completed;
            // The footer is added after InitializeComponent, so it sits below the children already
            // declared in MainStackLayout.
            _PopupFooter = new PopupFooter(new Command(HandleOk), new Command(HandleCancel), "Apply", "Cancel");
            MainStackLayout.Children.Add(_PopupFooter);
        }

        private void HandleCancel()
        {
            SendCouponInfo?.Invoke(this, null);
        }

        private void HandleOk()
        {
            CouponEntry_Completed(this, null);
        }

        private void ApplyButton_Clicked(object sender, EventArgs e)
        {
            CouponEntry_Completed(this, null);
        }

        public void OnAppearing()
        {
            CouponEntry.Focus();
        }

        private async void CouponEntry_Completed(object sender, EventArgs e)
        {
            // Clearing first means only the outcome of the latest attempt is shown, with no
            // leftover error label.
            ResultStackLayout.Children.Clear();
            if (!CouponEntry.Text.IsNullOrEmpty())
            {
                Loader = new LoadingLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand };
                ResultStackLayout.Children.Add(Loader);
                Coupon = await ApiHelper.CurrentAccess.ApplyCoupon(CouponEntry.Text);
                // The loader is removed before branching, so it is gone in every result case.
                ResultStackLayout.Children.Remove(Loader);
                if (Coupon != null)
                {
                    // An unusable coupon keeps the popup open and does not notify the host, so the
                    // user can correct the code.
                    if (Coupon.Usable)
                    {
                        MessageHelper.ShortToast("Your Coupon was applied!");
                        SendCouponInfo?.Invoke(this, Coupon);
                    }
                    else
                    {
                        ResultStackLayout.Children.Add(new Label()
                        {
                            Text = Coupon.DisplayText,
                            TextColor = Color.FromHex(StyleHelper.GetDefaultColorString("TextError"))
                        });
                    }
                }
                else
                {
                    MessageHelper.ShortToast("Failed to check coupon", Acr.UserDialogs.ToastPosition.Top);
                }
            }
            else
            {
                ResultStackLayout.Children.Add(new Label()
                {
                    Text = "Please enter a coupon code.",
                    TextColor = Color.FromHex(StyleHelper.GetDefaultColorString("TextError"))
                });
                CouponEntry.Focus();
            }
        }
    }
}
